/*
 * These tests drive the start program with typed commands such as press, type, choose, wait and
 * action, and check the text that Program.Screen returns. Each test begins with Play.Open or
 * Play.NewPlayer. Those point GAME_DATA_DIR at a new temp folder and clear the cached SaveData,
 * Settings, Stats and Platform statics. Since those statics and the variable are shared by the
 * whole process, the assembly attribute turns parallel test runs off. The restart test reopens the
 * folder it got back, so settings must come from disk.
 */
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The menu as the player meets it from the start program.
public class MenuTests
{
    [Fact]
    public void NameModalThenPagesOpenAndCloseByTypedCommands()
    {
        // A new folder has no saved name, so the name modal opens first.
        Play.Open();
        // Controls show in brackets; leaving off the closing bracket matches a control that also
        // shows a label after a colon.
        Assert.Contains("[NameOkay", Program.Screen());
        // A landscape screen hangs the top buttons from the top from the first frame.
        MainMenuUI menu = Play.Find<MainMenuUI>();
        RectTransform top = menu.topButtons.GetComponent<RectTransform>();
        Assert.Equal(1f, top.anchorMin.y);
        // A negative anchored y moves the row down from the top edge by topButtonsPosition.
        Assert.Equal(-menu.topButtonsPosition, top.anchoredPosition.y);

        Assert.Equal("ok", Program.Run("type NameInput Ada"));
        Assert.Equal("ok", Program.Run("press NameOkay"));
        Assert.DoesNotContain("[NameOkay", Program.Screen());

        Program.Run("press Progress");
        // Waiting lets the page change finish before the screen is read.
        Program.Run("wait 1");
        string progress = Program.Screen();
        Assert.Contains("Subtitle: Progress", progress);
        Assert.Contains("Fire 100 nuts. (0/100)", progress);

        Program.Run("press Back");
        Assert.Contains("[Play]", Program.Screen());
        // An unknown control name gives a "no control" reply instead of "ok".
        Assert.StartsWith("no control", Program.Run("press NoSuchButton"));
    }

    [Fact]
    public void NameAndEverySettingAreKeptAfterARestart()
    {
        // The folder is kept so the game can be reopened on the same saved files.
        string dir = Play.NewPlayer();
        // A theme whose tree count may be zero still builds its backdrop.
        Play.Find<World>().themes[1].treeCount = new Vector2Int(0, 100);
        string screen = Play.Run("press Settings", "wait 1", "type PlayerName Bea",
            "choose Theme 1", "choose Quality 0", "press Weather", "press Fullscreen", "choose Sound 1", "press Music", "press ShareScores");
        // The last press leaves a confirmation open, and ResetNo declines it.
        Assert.Contains("[ResetYes: Remove]", screen);
        string before = Play.Run("press ResetNo", "wait 1");

        // Reopening clears the cached statics, so every value must be read back from the folder.
        Play.Open(dir);
        string after = Play.Run("press Settings", "wait 1");
        // The first line holds the scene and selection header, so only the text after it must
        // match exactly.
        Assert.Equal(before.Substring(before.IndexOf('\n')), after.Substring(after.IndexOf('\n')));
        // Checking the changed values makes sure the match is not two screens showing defaults.
        foreach (string setting in new[] { "[PlayerName: Bea]", "[Theme: France]", "[Quality: Low]", "[Weather: off]", "[Fullscreen: off]", "[Sound: Minimal]", "[Music: off]", "[ShareScores: off]" })
            Assert.Contains(setting, after);
    }

    [Fact]
    public void NutopediaReleaseNotesAndCreditsAreBrowsed()
    {
        Play.NewPlayer();
        string screen = Play.Run("press Nutopedia", "wait 1");
        Assert.Contains("EntryName: Acorn", screen);
        Assert.Contains("EntryName: Hamster", Play.Run("action pageright", "wait 1"));
        Assert.Contains("EntryName: Squirrel", Play.Run("action navigate right", "wait 1"));

        screen = Play.Run("action back", "press Updates", "wait 1");
        Assert.Contains("Header: 1.0.0", screen);
        Assert.Contains("Desktop build", screen);
        // Paging left twice from the release notes reaches the credits.
        screen = Play.Run("action pageleft", "action pageleft", "wait 1");
        Assert.Contains("TeamText: Design, code, art and sound", screen);
    }

    [Fact]
    public void KeyboardMovesThroughTheMenuAndTheQuitModalCloses()
    {
        Play.NewPlayer();
        // The first move down selects Play, and a second one moves on to Progress.
        Assert.StartsWith("scene menu, selected Play", Play.Run("action navigate down"));
        Assert.StartsWith("scene menu, selected Progress", Play.Run("action navigate down"));
        Assert.StartsWith("scene menu, selected Play", Play.Run("action navigate up"));
        Assert.StartsWith("scene menu, selected Settings", Play.Run("action navigate down", "action navigate down"));
        string screen = Play.Run("action submit", "wait 1");
        Assert.Contains("Subtitle: Settings", screen);
        // Inside Settings, the first move down selects Quality.
        Assert.StartsWith("scene menu, selected Quality", Play.Run("action navigate down"));
        Assert.DoesNotContain("[Back]", Play.Run("action back", "wait 1"));

        // Back on the main menu opens the quit modal instead of leaving a page.
        Assert.Contains("Message: Quit the game?", Play.Run("action back"));
        Assert.DoesNotContain("Quit the game?", Play.Run("press QuitNo"));
        // Play.Open resets quitRequested, so only QuitYes may set it.
        Assert.False(Application.quitRequested);
        Play.Run("press Quit", "press QuitYes");
        Assert.True(Application.quitRequested);
    }
}
