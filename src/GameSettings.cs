/*
 * Holds the player's game options and saves them either as separate PlayerPrefs integers or as one
 * JSON file under the persistent data path. LoadFile prefers the file. When the file is absent, it
 * reads PlayerPrefs through LoadPrefs and writes the file at once, so later loads use the file. A
 * file that cannot be read or parsed yields hard-coded defaults that match the PlayerPrefs
 * defaults, and those defaults are not written back.
 */
using System;
using UnityEngine;

[Serializable]
public struct GameSettings
{
    /// <summary>
    /// PlayerPrefs key names; each bool is stored as 1 or 0 and each enum as its integer value.
    /// </summary>
    private static string _WeatherKey = "weather";
    private static string _ThemeKey = "theme";
    private static string _ShareScoresKey = "shareScores";
    private static string _ShareScoresConsentKey = "shareScoresConsent";
    private static string _SoundLevelKey = "soundLevel";
    private static string _SoundMusicKey = "soundMusic";
    private static string _TutorialKey = "tutorial";

    public ThemeType theme;
    public SoundLevel soundLevel;
    public bool music;
    public bool weather;
    public bool tutorial;
    public bool share;
    public bool shareConsent;

    public void SavePrefs()
    {
    PlayerPrefs.SetInt(_WeatherKey, weather ? 1 : 0);
    PlayerPrefs.SetInt(_ThemeKey, (int)theme);
    PlayerPrefs.SetInt(_SoundMusicKey, music ? 1 : 0);
    PlayerPrefs.SetInt(_SoundLevelKey, (int)soundLevel);
    PlayerPrefs.SetInt(_TutorialKey, tutorial ? 1 : 0);
    PlayerPrefs.SetInt(_ShareScoresKey, share ? 1 : 0);
    PlayerPrefs.SetInt(_ShareScoresConsentKey, shareConsent ? 1 : 0);
    }

    public void SaveFile(string file_name)
    {
    string file_path = Application.persistentDataPath + "/" + file_name;
    System.IO.File.WriteAllText(file_path, JsonUtility.ToJson(this));
    }

    /// <summary>
    /// Missing keys take the defaults given here: weather and music on, the Park theme, full sound,
    /// and tutorial and sharing off. Any stored nonzero value reads as true.
    /// </summary>
    public static GameSettings LoadPrefs()
    {
    return new GameSettings{
        weather = PlayerPrefs.GetInt(_WeatherKey, 1) > 0,
        theme = (ThemeType)PlayerPrefs.GetInt(_ThemeKey, (int)ThemeType.Park),
        music = PlayerPrefs.GetInt(_SoundMusicKey, 1) > 0,
        soundLevel = (SoundLevel)PlayerPrefs.GetInt(_SoundLevelKey, (int)SoundLevel.Full),
        tutorial = PlayerPrefs.GetInt(_TutorialKey, 0) > 0,
        share = PlayerPrefs.GetInt(_ShareScoresKey, 0) > 0,
        shareConsent = PlayerPrefs.GetInt(_ShareScoresConsentKey, 0) > 0
    };
    }

    public static GameSettings LoadFile(string file_name)
    {
    string file_path = Application.persistentDataPath + "/" + file_name;

    // On the first run with file storage, this branch copies the PlayerPrefs values into a new
    // settings file.
    if(!System.IO.File.Exists(file_path))
    {
        Debug.Log("Missing settings file <" + file_path + ">, loading from Unity prefs instead.");
        GameSettings from_prefs = LoadPrefs();
        from_prefs.SaveFile(file_name);
        return from_prefs;
    }

    Debug.Log("Loading settings file <" + file_path + ">");

        try
        {
            // Any read or parse exception is swallowed, and control falls through to the defaults
            // below.
            return JsonUtility.FromJson<GameSettings>(System.IO.File.ReadAllText(file_path));
        } catch (Exception) {}

    GameSettings default_settings = new GameSettings
    {
            theme = ThemeType.Park,
            soundLevel = SoundLevel.Full,
            music = true,
            weather = true,
            tutorial = false,
            share = false,
            shareConsent = false
        };

    return default_settings;
    }
}
