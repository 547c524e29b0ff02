/*
 * Accumulates play statistics for each mode. It saves them as prefixed PlayerPrefs integers or as
 * a JSON file named by the mode prefix, with key and path formatting done by Stats. LoadFile tries
 * the mode's own file first. With fallback set it then tries the unprefixed file, and otherwise
 * PlayerPrefs. Whichever source is used is written back to the mode's file.
 */
using System;
using System.IO;
using UnityEngine;

[Serializable]
public class GameStats
{
    private static string _StatGamesValueKey = "statGames";
    private static string _StatLongestValueKey = "statLongest";
    private static string _StatNutsValueKey = "statNuts";
    private static string _StatHitsValueKey = "statHits";
    private static string _StatBouncesValueKey = "statBounces";

    public int games;
    public int longest;
    public int nuts;
    public int hits;
    public int bounces;

    /// <summary>
    /// games, nuts and hits are running totals, while longest and bounces keep only the largest
    /// single-game value; for example, a prior longest of 40 and a game_duration of 25 leaves
    /// longest at 40.
    /// </summary>
    public void AddGame(int game_nuts, int game_hits, int game_bounces, int game_duration)
    {
        ++games;
        nuts += game_nuts;
        hits += game_hits;
        longest = Mathf.Max(longest, game_duration);
        bounces = Mathf.Max(bounces, game_bounces);
    }

    public void SavePrefs(string prefix)
    {
        Stats.SavePrefixedPref(prefix, _StatGamesValueKey, games);
        Stats.SavePrefixedPref(prefix, _StatLongestValueKey, longest);
        Stats.SavePrefixedPref(prefix, _StatNutsValueKey, nuts);
        Stats.SavePrefixedPref(prefix, _StatHitsValueKey, hits);
        Stats.SavePrefixedPref(prefix, _StatBouncesValueKey, bounces);
    }

    public void SaveFile(string prefix, string base_name)
    {
    string file_path = Stats.FormatFilePath(prefix, base_name);
    File.WriteAllText(file_path, JsonUtility.ToJson(this));
    }

    /// <summary>
    /// With fallback, each missing prefixed key is seeded from the matching unprefixed key (see
    /// Stats.LoadPrefixedPref); without it, missing keys read as 0.
    /// </summary>
    public static GameStats LoadPrefs(string prefix, bool fallback)
    {
        return new GameStats{
            games = Stats.LoadPrefixedPref(prefix, _StatGamesValueKey, fallback),
            longest = Stats.LoadPrefixedPref(prefix, _StatLongestValueKey, fallback),
            nuts = Stats.LoadPrefixedPref(prefix, _StatNutsValueKey, fallback),
            hits = Stats.LoadPrefixedPref(prefix, _StatHitsValueKey, fallback),
            bounces = Stats.LoadPrefixedPref(prefix, _StatBouncesValueKey, fallback)
        };
    }

    public static GameStats LoadFile(string prefix, string base_name, bool fallback)
    {
    string file_path = Stats.FormatFilePath(prefix, base_name);
    if(!File.Exists(file_path))
    {
        Debug.Log("Missing stats file <" + file_path + ">");
        if(fallback)
        {
        string fallback_path = Stats.FormatFilePath(null, base_name);
        if(File.Exists(fallback_path))
        {
            Debug.Log(" -- Falling back to file <" + fallback_path + ">");
            GameStats fallback_stats = LoadJSONFile(fallback_path);
            // Copying into the mode's own file means later loads find that file and skip the
            // fallback sources.
            fallback_stats.SaveFile(prefix, base_name);
            return fallback_stats;
        }
        }

        Debug.Log(" -- Falling back to Unity prefs");
        GameStats prefs_stats = LoadPrefs(prefix, fallback);
        prefs_stats.SaveFile(prefix, base_name);
        return prefs_stats;
    }

    Debug.Log("Loading stats file <" + file_path + ">");
    return LoadJSONFile(file_path);
    }

    private static GameStats LoadJSONFile(string file_path)
    {
        try
        {
            // A missing or unparsable file gives a zeroed GameStats instead of an exception.
            return JsonUtility.FromJson<GameStats>(File.ReadAllText(file_path));
        } catch (Exception) {}

        return new GameStats();
    }
}
