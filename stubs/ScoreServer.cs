// Stand-in for the game's online score server (the host named in HighScore.cs), reached only
// through the UnityWebRequest stand-in. It keeps, in memory, each player's best score per game mode
// and answers as JSON in the shape HighScore.cs reads: {"scores":[{score,time,seed,name,self,
// seeded}...],"page":N}, a page being PageSize scores ranked highest score first (newer first on a
// tie). Routes:
//   GET  /api/v1/scores/{mode}/{page}/{id}     that page of the mode; "self" marks the id's entry
//   GET  /api/v1/player_scores/{mode}/{id}     the page holding the id's rank (page 0 if none)
//   POST /api/v1/record  {id,name,mode,score,checksum}   keeps the score if it beats the id's best,
//        answers the page holding the id's rank
//   POST /api/v1/reset   {id,checksum}         forgets the id's scores in every mode
// A posted checksum must be the upper-case hex SHA-256 of "mode.id.name.score.secret" (record) or
// "id.secret" (reset), as HighScore.cs computes it; otherwise the answer is 403.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

public static class ScoreServer
{
    public const string Host = "scores.example";
    public const int PageSize = 8;

    // The secret shared with the game's client.
    private const string Secret = "YOUR_SCORE_SECRET";

    private class Entry
    {
        public string id;
        public string name;
        public int score;
        public int time;
    }

    private static readonly Dictionary<string, List<Entry>> _boards = new Dictionary<string, List<Entry>>();

    // Answers one request; returns the HTTP status and sets the response body.
    public static int Handle(string method, Uri uri, string body, out string response)
    {
        string[] parts = uri.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
        response = "";
        if (parts.Length < 3 || parts[0] != "api" || parts[1] != "v1")
            return 404;

        if (method == "GET" && parts[2] == "scores" && parts.Length == 6 && int.TryParse(parts[4], out int page) && page >= 0)
        {
            response = Page(parts[3], page, parts[5]);
            return 200;
        }
        if (method == "GET" && parts[2] == "player_scores" && parts.Length == 5)
        {
            response = Page(parts[3], PageOf(parts[3], parts[4]), parts[4]);
            return 200;
        }
        if (method == "POST" && parts.Length == 3 && (parts[2] == "record" || parts[2] == "reset"))
        {
            JsonElement json;
            try
            {
                json = JsonDocument.Parse(body ?? "").RootElement;
            }
            catch (JsonException)
            {
                return 400;
            }
            return parts[2] == "record" ? Record(json, out response) : Reset(json);
        }
        return 404;
    }

    private static int Record(JsonElement json, out string response)
    {
        response = "";
        if (!TryString(json, "id", out string id) || !TryString(json, "name", out string name) ||
            !TryString(json, "mode", out string mode) || !TryString(json, "checksum", out string checksum) ||
            !json.TryGetProperty("score", out JsonElement scoreElement) || !scoreElement.TryGetInt32(out int score))
            return 400;
        if (!string.Equals(checksum, Hash(string.Format("{0}.{1}.{2}.{3}.{4}", mode, id, name, score, Secret)), StringComparison.OrdinalIgnoreCase))
            return 403;

        if (!_boards.TryGetValue(mode, out List<Entry> board))
            _boards[mode] = board = new List<Entry>();
        Entry entry = board.Find(e => e.id == id);
        if (entry == null)
            board.Add(entry = new Entry { id = id, score = int.MinValue });
        entry.name = name;
        if (score > entry.score)
        {
            entry.score = score;
            entry.time = (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }
        response = Page(mode, PageOf(mode, id), id);
        return 200;
    }

    private static int Reset(JsonElement json)
    {
        if (!TryString(json, "id", out string id) || !TryString(json, "checksum", out string checksum))
            return 400;
        if (!string.Equals(checksum, Hash(id + "." + Secret), StringComparison.OrdinalIgnoreCase))
            return 403;
        foreach (List<Entry> board in _boards.Values)
            board.RemoveAll(e => e.id == id);
        return 200;
    }

    private static List<Entry> Ranked(string mode)
    {
        if (!_boards.TryGetValue(mode, out List<Entry> board))
            return new List<Entry>();
        return board.OrderByDescending(e => e.score).ThenByDescending(e => e.time).ToList();
    }

    private static int PageOf(string mode, string id)
    {
        int rank = Ranked(mode).FindIndex(e => e.id == id);
        return rank < 0 ? 0 : rank / PageSize;
    }

    private static string Page(string mode, int page, string id)
    {
        var scores = Ranked(mode).Skip(page * PageSize).Take(PageSize).Select(e => new Dictionary<string, object>
        {
            ["score"] = e.score,
            ["time"] = e.time,
            ["seed"] = 0,
            ["name"] = e.name,
            ["self"] = e.id == id,
            ["seeded"] = false
        });
        return JsonSerializer.Serialize(new Dictionary<string, object> { ["scores"] = scores.ToArray(), ["page"] = page });
    }

    private static bool TryString(JsonElement json, string key, out string value)
    {
        value = null;
        if (json.ValueKind != JsonValueKind.Object || !json.TryGetProperty(key, out JsonElement e) || e.ValueKind != JsonValueKind.String)
            return false;
        value = e.GetString();
        return true;
    }

    private static string Hash(string message)
    {
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(message)));
    }
}
