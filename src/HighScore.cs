/*
 * Defines a single score record, a ranked table of records with PlayerPrefs and JSON persistence,
 * and coroutines for an online scoreboard. HighScores stays sorted best-first because AddScore
 * inserts by HighScore.Compare and drops the last entry. Its loading falls back from the mode's
 * file to the unprefixed file to PlayerPrefs, then saves the result to the mode's file, as
 * GameStats does. The scoreboard coroutines run only while the caller iterates them. They report
 * through an optional IScoreboardHandler and sign posts and resets with an uppercase hex SHA-256
 * of dot-joined fields ending in a shared secret.
 */
using System;
using System.IO;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using System.Text;
using System.Security.Cryptography;

[Serializable]
public struct HighScore
{
    public int score;
    public int time;
    public uint seed;
    public string name;
    public bool self;
    public bool seeded;

    /// <summary>
    /// Stamps the record with the current Unix time in seconds and marks it as the local player's
    /// own entry.
    /// </summary>
    public HighScore(string name, uint seed, int score, bool seeded)
    {
        this.seed = seed;
        this.score = score;
        this.time = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        this.name = name;
        this.self = true;
        this.seeded = seeded;
    }

    /// <summary>
    /// Comparer for best-first order: a higher score ranks first, and for equal scores the later
    /// time ranks first; -1 means a goes ahead of b. For example, two 200-point scores at times
    /// 1500 and 1000 give Compare(first, second) = -1.
    /// </summary>
    public static int Compare(HighScore a, HighScore b)
    {
    if(a.score > b.score)
        return -1;
    else if(a.score == b.score)
    {
        if(a.time > b.time)
        return -1;
        if(a.time == b.time)
        return 0;
        return 1;
    }

    return 1;
    }
}

[Serializable]
public class HighScores
{
    public HighScore[] scores;

    private static string _ScoreValueKeyFormat = "scoreValue{0}";
    private static string _ScoreTimeKeyFormat = "scoreTime{0}";
    private static string _ScoreSeedKeyFormat = "scoreSeed{0}";
    private static string _ScoreSeededKeyFormat = "scoreSeeded{0}";

    public HighScores(int max_scores)
    {
        this.scores = new HighScore[max_scores];
    }

    /// <summary>
    /// Returns the rank the score was inserted at, or -1 when it beats no entry. Because Compare
    /// must return strictly below zero, a score tied with an entry in both score and time goes
    /// after it. Example: with {300, 200, 100} and a new 250, i is 1; 200 shifts to slot 2, 100
    /// drops off, and 1 is returned.
    /// </summary>
    public int AddScore(HighScore score)
    {
    for(int i = 0; i < scores.Length; ++i)
    {
        if(HighScore.Compare(score, scores[i]) < 0)
        {
        // Copies entries down from the end, so the last entry is overwritten and lost.
        for(int j = scores.Length - 1; j > i; --j)
        {
            scores[j] = scores[j - 1];
        }

        scores[i] = score;

        return i;
        }
    }

        return -1;
    }

    /// <summary>
    /// Writes the first PageSize entries; name and self are not kept in PlayerPrefs.
    /// </summary>
    public void SavePrefs(string prefix)
    {
        for(int i = 0; i < Scoreboard.PageSize; ++i)
        {
            Stats.SavePrefixedPref(prefix, string.Format(_ScoreValueKeyFormat, i), scores[i].score);
            Stats.SavePrefixedPref(prefix, string.Format(_ScoreTimeKeyFormat, i), scores[i].time);
            // The uint seed goes through an int cast, so seeds above int.MaxValue are stored as
            // negative ints and come back through the uint cast in LoadPrefs.
            Stats.SavePrefixedPref(prefix, string.Format(_ScoreSeedKeyFormat, i), (int)scores[i].seed);
            Stats.SavePrefixedPref(prefix, string.Format(_ScoreSeededKeyFormat, i), scores[i].seeded ? 1 : 0);
        }
    }

    public void SaveFile(string prefix, string base_name)
    {
    string file_path = Stats.FormatFilePath(prefix, base_name);
    File.WriteAllText(file_path, JsonUtility.ToJson(this));
    }

    public static HighScores LoadPrefs(string prefix, bool fallback)
    {
        HighScores scores = new HighScores(Scoreboard.PageSize);
        for(int i = 0; i < Scoreboard.PageSize; ++i)
        {
            scores.scores[i].score = Stats.LoadPrefixedPref(prefix, string.Format(_ScoreValueKeyFormat, i), fallback);
            scores.scores[i].time = Stats.LoadPrefixedPref(prefix, string.Format(_ScoreTimeKeyFormat, i), fallback);
            // Seed and seeded never use the unprefixed fallback keys, so they read 0 and false
            // when missing.
            scores.scores[i].seed = (uint)Stats.LoadPrefixedPref(prefix, string.Format(_ScoreSeedKeyFormat, i), false);
            scores.scores[i].seeded = Stats.LoadPrefixedPref(prefix, string.Format(_ScoreSeededKeyFormat, i), false) != 0;
        }
        return scores;
    }

    public static HighScores LoadFile(string prefix, string base_name, bool fallback)
    {
    string file_path = Stats.FormatFilePath(prefix, base_name);
    if(!System.IO.File.Exists(file_path))
    {
        Debug.Log("Missing scores file <" + file_path + ">");
        if(fallback)
        {
        string fallback_path = Stats.FormatFilePath(null, base_name);
        if(System.IO.File.Exists(fallback_path))
        {
            Debug.Log(" -- Falling back to file <" + fallback_path + ">");
            HighScores fallback_scores = LoadJSONFile(fallback_path);
            fallback_scores.SaveFile(prefix, base_name);
            return fallback_scores;
        }
        }

        Debug.Log(" -- Falling back to Unity prefs");
        HighScores prefs_scores = LoadPrefs(prefix, fallback);
        prefs_scores.SaveFile(prefix, base_name);
        return prefs_scores;
    }

    Debug.Log("Loading scores file <" + file_path + ">");
    return LoadJSONFile(file_path);
    }

    private static HighScores LoadJSONFile(string file_path)
    {
       // The result has PageSize slots whatever the file's length. A shorter file leaves the
       // remaining slots zeroed, and extra entries are ignored. Only score, seed, time and seeded
       // are copied, so names and self flags from the file are dropped.
       HighScores scores = new HighScores(Scoreboard.PageSize);
        try
        {
            HighScores loaded = JsonUtility.FromJson<HighScores>(File.ReadAllText(file_path));
            for(int i = 0; i < Scoreboard.PageSize; ++i)
            {
            if(i >= loaded.scores.Length)
                break;

                scores.scores[i].score = loaded.scores[i].score;
            scores.scores[i].seed = loaded.scores[i].seed;
                scores.scores[i].time = loaded.scores[i].time;
            scores.scores[i].seeded = loaded.scores[i].seeded;
            }

            return scores;
        } catch (Exception) {}

        return scores;
    }

}

public class Scoreboard
{
    public static int PageSize = 8;

    private static string _ContentType = "application/json";
    private static string _ScoreGET = "https://scores.example/api/v1/scores/{0}/{1}/{2}";
    private static string _PlayerScoreGET = "https://scores.example/api/v1/player_scores/{0}/{1}";
    private static string _ScorePOST = "https://scores.example/api/v1/record";
    private static string _ScoreRESET = "https://scores.example/api/v1/reset";
    private static string _ScoreSecret = "YOUR_SCORE_SECRET";

    [Serializable]
    private struct JsonScoreSubmit
    {
        public string id;
        public string name;
        public string mode;
        public int score;
        public string checksum;
    }

    [Serializable]
    private struct JsonScoreReset
    {
        public string id;
        public string checksum;
    }

    [Serializable]
    private struct JsonResponse
    {
        public HighScore[] scores;
        public int page;

    public static JsonResponse FromJSON(string json)
    {
        return JsonUtility.FromJson<JsonResponse>(json);
    }
    }

    public static IEnumerator PostScore(IScoreboardHandler handler, string game_mode, string id, HighScore score)
    {
        // For mode "m", id "a", name "P1" and score 120, the hashed text is "m.a.P1.120." followed
        // by the secret. Each hash byte is appended as two uppercase hex characters.
        string message = string.Format("{0}.{1}.{2}.{3}.{4}", game_mode, id, score.name, score.score, _ScoreSecret);
    var hashString = new StringBuilder();
    using (var sha = new SHA256Managed())
    {
        byte[] checksum = sha.ComputeHash(Encoding.UTF8.GetBytes(message));
        foreach (byte b in checksum)
        {
            hashString.Append(b.ToString("X2"));
        }
    }

    JsonScoreSubmit submit = new JsonScoreSubmit
    {
        id = id,
        mode = game_mode,
        name = score.name,
        score = score.score,
        checksum = hashString.ToString()
    };

        using (var request = UnityWebRequest.Post(_ScorePOST, JsonUtility.ToJson(submit), _ContentType))
        {
        yield return request.SendWebRequest();

    // Any other result value reaches no case, and no handler method is called.
    switch(request.result)
    {
        case UnityWebRequest.Result.Success:
        {
        if(handler != null)
        {
            JsonResponse response = JsonResponse.FromJSON(request.downloadHandler.text);
            handler.ScoreboardPostSuccess(game_mode, response.scores, response.page);
        }
        }
        break;
        case UnityWebRequest.Result.ConnectionError:
        case UnityWebRequest.Result.DataProcessingError:
        case UnityWebRequest.Result.ProtocolError:
        {
        if(handler != null)
        {
            handler.ScoreboardPostFail();
        }
        }
        break;
    }
        }
    }

    /// <summary>
    /// The URL takes mode, page and id in that order. On success the handler receives the page
    /// number that was requested, not the one in the response.
    /// </summary>
    public static IEnumerator GetScores(IScoreboardHandler handler, string game_mode, int page, string id)
    {
        string url = string.Format(_ScoreGET, game_mode, page, id);
        using (var request = UnityWebRequest.Get(url))
        {
        yield return request.SendWebRequest();

        switch(request.result)
        {
        case UnityWebRequest.Result.Success:
        {
        if(handler != null)
        {
            JsonResponse response = JsonResponse.FromJSON(request.downloadHandler.text);
            handler.ScoreboardLoadSuccess(response.scores, page);
        }
        }
            break;
        case UnityWebRequest.Result.ConnectionError:
        case UnityWebRequest.Result.DataProcessingError:
        case UnityWebRequest.Result.ProtocolError:
        {
        if(handler != null)
        {
            handler.ScoreboardLoadFail();
        }
        }
            break;
    }
        }
    }

    public static IEnumerator GetPlayerScores(IScoreboardHandler handler, string game_mode, string id)
    {
        string url = string.Format(_PlayerScoreGET, game_mode, id);
        using (var request = UnityWebRequest.Get(url))
        {
        yield return request.SendWebRequest();

        switch(request.result)
        {
        case UnityWebRequest.Result.Success:
        {
        if(handler != null)
        {
            JsonResponse response = JsonResponse.FromJSON(request.downloadHandler.text);
            // Unlike GetScores, the reported page number comes from the server response.
            handler.ScoreboardLoadSuccess(response.scores, response.page);
        }
        }
            break;
        case UnityWebRequest.Result.ConnectionError:
        case UnityWebRequest.Result.DataProcessingError:
        case UnityWebRequest.Result.ProtocolError:
        {
        if(handler != null)
        {
            handler.ScoreboardLoadFail();
        }
        }
            break;
    }
        }
    }

    /// <summary>
    /// Sends a reset for id, signed with the hash of the id and secret joined by a dot; the result
    /// is not inspected and no handler is told.
    /// </summary>
    public static IEnumerator ResetScores(string id)
    {
        string message = string.Format("{0}.{1}", id, _ScoreSecret);
    var hashString = new StringBuilder();
    using (var sha = new SHA256Managed())
    {
        byte[] checksum = sha.ComputeHash(Encoding.UTF8.GetBytes(message));
        foreach (byte b in checksum)
        {
            hashString.Append(b.ToString("X2"));
        }
    }

    JsonScoreReset reset = new JsonScoreReset
    {
        id = id,
        checksum = hashString.ToString()
    };

        using (var request = UnityWebRequest.Post(_ScoreRESET, JsonUtility.ToJson(reset), _ContentType))
        {
        yield return request.SendWebRequest();
        }
    }
}
