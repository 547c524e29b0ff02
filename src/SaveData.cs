/*
 * Holds the saved game: the saved parts of World, Critters, Powerups, Slingshot and Upgrades, and
 * whether they hold a game that can be continued. The pieces are written as one JSON file with a
 * SHA-256 fingerprint of their values. The instance is loaded from that file the first time it is
 * asked for; a file that is missing, unreadable or whose fingerprint does not match gives a save
 * that is not valid, so the menu offers only a new game.
 */
using System;
using System.IO;
using UnityEngine;

public class SaveData : IJSONWriteable, IJSONReadable
{
    private static string _FileName = "save.json";
    /// <summary>
    /// Appended to the recorded values before hashing, on writing and on reading alike.
    /// </summary>
    private static string _HashKey = "SaveData";

    private static SaveData _Instance;

    public static SaveData Instance
    {
        get
        {
            if (_Instance == null)
                _Instance = Load();
            return _Instance;
        }
    }

    public bool valid;
    public WorldData world;
    public CrittersData critters;
    public PowerupsData powerups;
    public SlingshotData slingshot;
    public UpgradesData upgrades;

    public SaveData()
    {
        valid = false;
        world = new WorldData();
        critters = new CrittersData();
        powerups = new PowerupsData();
        slingshot = new SlingshotData();
        upgrades = new UpgradesData();
    }

    private static string FilePath()
    {
        return Path.Combine(Application.persistentDataPath, _FileName);
    }

    public void Save()
    {
        JSONWriter writer = new JSONWriter();
        writer.Value(this);
        try
        {
            File.WriteAllText(FilePath(), writer.ToString());
        }
        catch (Exception e)
        {
            Debug.LogWarning("Failed to write save <" + FilePath() + ">: " + e.Message);
        }
    }

    private static SaveData Load()
    {
        string file_path = FilePath();
        if (File.Exists(file_path))
        {
            try
            {
                SaveData save = new SaveData();
                if (new JSONReader(File.ReadAllText(file_path)).Value(save))
                    return save;
                Debug.Log("Refused save file <" + file_path + ">");
            }
            catch (Exception e)
            {
                Debug.Log("Unreadable save file <" + file_path + ">: " + e.Message);
            }
        }
        // A refused file may have filled some pieces, so a new game starts from fresh ones.
        return new SaveData();
    }

    public bool ShouldWriteJSON() { return true; }

    public void WriteJSON(JSONWriter writer)
    {
        writer.StartHashing();
        writer.KeyValue("valid", valid);
        writer.KeyValue("world", world);
        writer.KeyValue("critters", critters);
        writer.KeyValue("powerups", powerups);
        writer.KeyValue("slingshot", slingshot);
        writer.KeyValue("upgrades", upgrades);
        writer.KeyValue("hash", writer.EndHashing(_HashKey));
    }

    /// <summary>
    /// Fails on the first missing piece, and when the stored fingerprint is not the one the read
    /// values give.
    /// </summary>
    public bool ReadJSON(JSONReader reader)
    {
        reader.StartHashing();
        if (!reader.KeyValue("valid", out valid, false, true)) return false;
        if (!reader.KeyValue("world", world, true)) return false;
        if (!reader.KeyValue("critters", critters, true)) return false;
        if (!reader.KeyValue("powerups", powerups, true)) return false;
        if (!reader.KeyValue("slingshot", slingshot, true)) return false;
        if (!reader.KeyValue("upgrades", upgrades, true)) return false;
        string expected = reader.EndHashing(_HashKey);
        string hash;
        if (!reader.KeyValue("hash", out hash, "", true)) return false;
        return hash == expected;
    }
}
