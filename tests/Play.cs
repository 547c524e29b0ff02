using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;

// Opens the start program as a player would, each time in a data folder of its own, with what an
// earlier run in this process kept in memory forgotten, as a new process would.
static class Play
{
    public const string ScavengerSeed = "9ZXNH3";
    public static readonly string[] Volley = { "fire 0.4", "wait 1", "fire 0.7", "wait 1" };

    public static string Open(string dir = null)
    {
        dir ??= Path.Combine(Path.GetTempPath(), "game-test-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("GAME_DATA_DIR", dir);
        Forget(typeof(SaveData), "_Instance");
        Forget(typeof(Settings), "_Instance");
        Forget(typeof(Stats), "_Instance");
        Forget(typeof(Platform), "_Account");
        Forget(typeof(Platform), "_Achievements");
        typeof(Application).GetProperty("quitRequested").SetValue(null, false);
        Program.Start();
        return dir;
    }

    private static void Forget(Type type, string field)
    {
        type.GetField(field, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
    }

    // Runs the commands and gives the screen after them.
    public static string Run(params string[] commands)
    {
        foreach (string command in commands)
            Program.Run(command);
        return Program.Screen();
    }

    // A new player who skips the tutorial, back on the main menu.
    public static string NewPlayer(string name = "Ada")
    {
        string dir = Open();
        Run("type NameInput " + name, "press NameOkay", "press Play", "wait 1", "press Skip", "wait 2");
        return dir;
    }

    public static string Start(string mode)
    {
        return Run("press Play", "wait 1", "press NewGame", "press " + mode, "wait 3");
    }

    public static string StartSeeded(string seed)
    {
        return Run("press Play", "wait 1", "press Seeded", "type Seed " + seed, "press PlaySeed", "wait 3");
    }

    // Fires volleys until the screen shows the text.
    public static string Until(string text)
    {
        for (int i = 0; i < 60; i++)
        {
            string screen = Run(Volley);
            if (screen.Contains(text))
                return screen;
        }
        return Program.Screen();
    }

    public static int Number(string screen, string label)
    {
        return int.Parse(Regex.Match(screen, label + @"(?:: \$?)?(\d+)").Groups[1].Value);
    }

    public static T Find<T>() where T : Component
    {
        foreach (GameObject go in Engine.AllObjects)
            if (go.GetComponent<T>() != null)
                return go.GetComponent<T>();
        return null;
    }
}
