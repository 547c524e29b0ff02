/*
 * These tests cover saving and the JSON text code. Fresh points GAME_DATA_DIR at a folder and
 * clears SaveData's cached instance, so SaveData.Instance reads from disk again, as a new process
 * would. A changed or unparseable save file loads as invalid. Text full of escapes is written,
 * parsed by System.Text.Json and read back unchanged.
 */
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
        // The variable must be set before the instance is rebuilt, or the old folder would be
        // read.
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", dir);
        typeof(SaveData).GetField("_Instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        return SaveData.Instance;
    }

    [Fact]
    public void SaveReloadsAndEditedFileIsRefused()
    {
        // A new folder has no save, so the first load is invalid.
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
        // Changing the score without the fingerprint makes the load refuse the file.
        File.WriteAllText(file, File.ReadAllText(file).Replace("1234", "9999"));
        Assert.False(Fresh(dir).valid);

        // A broken file also loads as invalid instead of throwing.
        File.WriteAllText(file, "{ not json");
        Assert.False(Fresh(dir).valid);
    }
}

// Text with quotes, backslashes and line breaks, as a key, a value and an element of a list.
public class JSONTextTests
{
    /// <summary>
    /// The text holds a quote, a backslash, a line break and braces.
    /// </summary>
    private const string Text = "a \"b\" c:\\d\n{e}";

    private class Note : IJSONWriteable, IJSONReadable
    {
        public string text;
        public string[] list = new string[1];

        public bool ShouldWriteJSON() => true;

        public void WriteJSON(JSONWriter writer)
        {
            writer.KeyValue(Text, text);
            writer.KeyValue("list", list);
        }

        public bool ReadJSON(JSONReader reader)
        {
            // The list is read only if the text key was read.
            return reader.KeyValue(Text, out text, null, true) && reader.KeyValue("list", list, true);
        }
    }

    [Fact]
    public void TextIsWrittenAsJsonAndReadBackAsItWas()
    {
        var writer = new JSONWriter();
        writer.Value(new Note { text = Text, list = new[] { Text } });
        // A separate parser checks that the escaping is standard JSON.
        using (var json = System.Text.Json.JsonDocument.Parse(writer.ToString()))
        {
            Assert.Equal(Text, json.RootElement.GetProperty(Text).GetString());
            Assert.Equal(Text, json.RootElement.GetProperty("list")[0].GetString());
        }

        var read = new Note();
        Assert.True(new JSONReader(writer.ToString()).Value(read));
        Assert.Equal(Text, read.text);
        Assert.Equal(Text, read.list[0]);
    }
}
