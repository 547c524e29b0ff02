/*
 * A lazily created singleton that holds HighScores and GameStats for each game-mode string, plus
 * shared helpers for prefixed PlayerPrefs keys and file paths. Load creates the dictionaries and
 * fills a mode from file or PlayerPrefs according to Platform.StorageFile. It must run before the
 * beginner checks and before AddGame for that mode. AddGame records a result and saves that mode
 * at once, while Save writes every loaded mode.
 */
using System.Collections.Generic;
using UnityEngine;

public class Stats
{
    private static string _ScoresFile = "scores.json";
    private static string _StatsFile = "stats.json";

    private Dictionary<string, HighScores> _scores;
    private Dictionary<string, GameStats> _stats;

    private static Stats _Instance;

    public static Stats Instance
    {
    get
    {
            if(_Instance == null)
            {
                _Instance = new Stats();
            }

            return _Instance;
    }
    }

    /// <summary>
    /// A player is a beginner when every loaded mode has fewer than 3 games and a best score under
    /// 150. This is not the inverse of IsAdvanced: 2 games with a best of 200 is neither.
    /// </summary>
    public bool IsBeginner()
    {
        foreach(KeyValuePair<string, GameStats> game in _stats)
        {
            if(game.Value.games >= 3)
                return false;
        }

        foreach(KeyValuePair<string, HighScores> score in _scores)
        {
            // Slot 0 holds the best score because HighScores keeps entries sorted best-first.
            if(score.Value.scores[0].score >= 150)
                return false;
        }

        return true;
    }

    public bool IsAdvanced()
    {
        foreach(KeyValuePair<string, GameStats> game in _stats)
        {
            if(game.Value.games >= 3)
                return true;
        }

        foreach(KeyValuePair<string, HighScores> score in _scores)
        {
            if(score.Value.scores[0].score >= 300)
                return true;
        }

        return false;
    }

    /// <summary>
    /// An unknown mode gets a fresh object that is not stored, so changes made to it are lost.
    /// </summary>
    public GameStats StatsForMode(string game_mode)
    {
        if(!_stats.ContainsKey(game_mode)) {
            return new GameStats();
        }

    return _stats[game_mode];
    }

    public HighScores ScoresForMode(string game_mode)
    {
        if(!_scores.ContainsKey(game_mode))
        {
            return new HighScores(Scoreboard.PageSize);
        }

    return _scores[game_mode];
    }

    public void Save()
    {
    foreach(KeyValuePair<string, HighScores> score in _scores)
    {
        if(Platform.StorageFile)
        {
        score.Value.SaveFile(score.Key, _ScoresFile);
        }
        else
        {
        score.Value.SavePrefs(score.Key);
        }
    }

    foreach(KeyValuePair<string, GameStats> stat in _stats)
    {
        if(Platform.StorageFile)
        {
        stat.Value.SaveFile(stat.Key, _StatsFile);
        }
        else
        {
        stat.Value.SavePrefs(stat.Key);
        }
    }

        if(!Platform.StorageFile)
    {
            PlayerPrefs.Save();
    }
    }

    public void Load(string game_mode, bool fallback)
    {
    if(_scores == null)
    {
        _scores = new Dictionary<string, HighScores>();
    }

        if(_stats == null)
    {
        _stats = new Dictionary<string, GameStats>();
    }

        // A mode that is already present is not reloaded, so repeated calls keep the in-memory
        // changes.
        if(_scores.ContainsKey(game_mode) || _stats.ContainsKey(game_mode))
    {
        return;
    }

    if(Platform.StorageFile)
    {
            _stats[game_mode] = GameStats.LoadFile(game_mode, _StatsFile, fallback);
            _scores[game_mode] = HighScores.LoadFile(game_mode, _ScoresFile, fallback);
    }
    else
    {
            _stats[game_mode] = GameStats.LoadPrefs(game_mode, fallback);
            _scores[game_mode] = HighScores.LoadPrefs(game_mode, fallback);
    }
    }

    public int AddGame(string game_mode, HighScore score, int nuts, int hits, int bounces, int duration)
    {
    // Both lookups need Load for this mode to have run first; otherwise the dictionaries are null
    // or lack the key.
    int rank = _scores[game_mode].AddScore(score);
        _stats[game_mode].AddGame(nuts, hits, bounces, duration);

    if(Platform.StorageFile)
    {
            _scores[game_mode].SaveFile(game_mode, _ScoresFile);
        _stats[game_mode].SaveFile(game_mode, _StatsFile);
    }
    else
    {
            _scores[game_mode].SavePrefs(game_mode);
            _stats[game_mode].SavePrefs(game_mode);
        PlayerPrefs.Save();
    }

    return rank;
    }

    /// <summary>
    /// A null or empty prefix gives "&lt;data&gt;/scores.json"; prefix "m" gives
    /// "&lt;data&gt;/m.scores.json".
    /// </summary>
    public static string FormatFilePath(string prefix, string base_name)
    {
        if(prefix == null || prefix == "")
        return string.Format("{0}/{1}", Application.persistentDataPath, base_name);

        return string.Format("{0}/{1}.{2}", Application.persistentDataPath, prefix, base_name);
    }

    public static void SavePrefixedPref(string prefix, string name, int value)
    {
        PlayerPrefs.SetInt(string.Format("{0}.{1}", prefix, name), value);
    }

    /// <summary>
    /// With fallback and no prefixed key, the unprefixed key's value (or 0) is copied into the
    /// prefixed key and returned, so each key migrates once. PlayerPrefs.Save is left to the
    /// callers.
    /// </summary>
    public static int LoadPrefixedPref(string prefix, string name, bool fallback)
    {
        string key = string.Format("{0}.{1}", prefix, name);
        if(fallback && !PlayerPrefs.HasKey(key))
    {
            int value = PlayerPrefs.GetInt(name, 0);
            PlayerPrefs.SetInt(key, value);
            return value;
    }

        return PlayerPrefs.GetInt(key, 0);
    }
}
