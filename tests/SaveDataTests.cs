using System;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

// The saved game: written with its fingerprint, read back, and refused once edited.
public class SaveDataTests
{
    private static SaveData Fresh(string dir)
    {
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", dir);
        typeof(SaveData).GetField("_Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        return SaveData.Instance;
    }

    [Fact]
    public void SaveReloadsAndEditedFileIsRefused()
    {
        string dir = Path.Combine(Path.GetTempPath(), "save-test-" + Guid.NewGuid().ToString("N"));
        SaveData save = Fresh(dir);
        Assert.False(save.valid);
        save.valid = true;
        save.world.score = 1234;
        save.world.seed = 42;
        save.world.mode = GameModeType.Scavenger;
        save.Save();

        SaveData loaded = Fresh(dir);
        Assert.True(loaded.valid);
        Assert.Equal(1234, loaded.world.score);
        Assert.Equal(42u, loaded.world.seed);
        Assert.Equal(GameModeType.Scavenger, loaded.world.mode);

        string file = Path.Combine(dir, "save.json");
        File.WriteAllText(file, File.ReadAllText(file).Replace("1234", "9999"));
        Assert.False(Fresh(dir).valid);

        File.WriteAllText(file, "{ not json");
        Assert.False(Fresh(dir).valid);
    }
}
