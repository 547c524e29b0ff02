/*
 * Plays the game end to end through the Play helper. Each test creates or reopens a player and
 * sends text commands such as press, wait, action, fire and type through Play.Run or Play.Until,
 * then checks the returned screen text with substring, number and regex asserts. Some tests reach
 * into live objects found with Play.Find, or into SaveData.Instance and Settings.Instance, to set
 * up states that play would take long to reach or to read values the screen does not show.
 * Play.Open on the directory that Play.NewPlayer returned reopens the same player, which is how
 * saving is checked. Steps run in order, each relying on the screen the last one left.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

// The game's jobs as the player meets them from the start program.
public class GameTests
{
    [Fact]
    public void EndlessGameShowsTheDisplayThenEntersTheScoreStatsAndAchievements()
    {
        string dir = Play.NewPlayer();
        string screen = Play.Start("Endless");
        Assert.Contains("Lives: 3", screen);
        Assert.Contains("Mode: Endless", screen);
        // After a spawn the fall range has widened by its gain, not jumped to its widest.
        Critters critters = Play.Find<World>().critters;
        // The component's fallPosition serves as the starting edge and fallPositionMax as the
        // widest. The saved x must lie strictly between them with 0.01 to spare, so an x that
        // never moved or one that reached the widest both fail.
        Assert.InRange(SaveData.Instance.critters.fallPosition.x, critters.fallPositionMax.x + 0.01f, critters.fallPosition.x - 0.01f);

        screen = Play.Until("Game Over");
        int score = Play.Number(screen, "OverScore");
        int nuts = Play.Number(screen, "OverNuts");
        Assert.True(score > 0);
        Assert.Contains("Rank: 1\nHeading: ", screen);
        Assert.Contains("Score: " + score, screen);
        Assert.Contains("Achievement: That's Nuts", screen);
        // Three seconds later the notice must be gone, so the achievement is announced once rather
        // than staying on screen.
        Assert.DoesNotContain("That's Nuts", Play.Run("wait 3"));

        screen = Play.Run("press Quit", "wait 3", "press Progress", "wait 1");
        Assert.Contains("Finish a game. (completed)", screen);
        // The nut count is read from the game-over screen, so the achievement's progress must
        // match the game just played, for example (37/100) after 37 nuts.
        Assert.Contains($"Fire 100 nuts. ({nuts}/100)", screen);
        screen = Play.Run("action pageright", "wait 1");
        Assert.Contains("Score: " + score, screen);
        // One finished game, and the nuts of that game, must already show on the stats page.
        Assert.Contains("StatsLeft: 1 / ", screen);
        Assert.Contains($"StatsRight: {nuts} / ", screen);

        // Opened again, the score is still listed, and the next game over keeps both in order.
        Play.Open(dir);
        screen = Play.Run("press Progress", "wait 1", "action pageright", "wait 1");
        // The heading line must have three slash-separated numbers, and the score must be read
        // back after the player was opened again.
        Assert.Matches($@"Rank: 1\nHeading: \d+/\d+/\d+\nScore: {score}\n", screen);
        Play.Run("action back", "wait 1");
        Play.Start("Endless");
        int next = Play.Number(Play.Until("Game Over"), "OverScore");
        // The higher score must be ranked first. When both games score the same, both lines carry
        // that one number.
        Assert.Matches($@"Rank: 1\n[^\n]+\nScore: {Math.Max(score, next)}\nRank: 2\n[^\n]+\nScore: {Math.Min(score, next)}\n", Program.Screen());
    }

    [Fact]
    public void PauseSwitchesSoundAndMusicResumesAndQuitsToTheMenu()
    {
        Play.NewPlayer();
        Play.Start("Endless");
        AudioSource music = Play.Find<Music>().GetComponent<AudioSource>();
        Assert.True(music.isPlaying);

        string screen = Play.Run("action pause", "wait 2");
        Assert.Contains("PauseTitle: Paused", screen);
        Assert.Equal(WorldState.Paused, Play.Find<World>().State);
        Assert.Contains("Sound: None", Play.Run("press Sound"));
        Play.Run("press Music");
        // Turning music off must stop the music source and also change the stored setting, not
        // only the screen.
        Assert.False(music.isPlaying);
        Assert.False(Settings.Instance.SoundMusic);

        screen = Play.Run("press Resume");
        Assert.DoesNotContain("Paused", screen);
        Assert.Equal(WorldState.Playing, Play.Find<World>().State);

        screen = Play.Run("action pause", "press Quit", "wait 3");
        Assert.StartsWith("scene menu", screen);
        // Quitting from pause leaves the game resumable, so the Play menu offers Resume.
        Assert.Contains("[Resume]", Play.Run("press Play", "wait 1"));
    }

    [Fact]
    public void ScavengerRoundEndsInTheShopWhichBuysRerollsAndDeclines()
    {
        Play.NewPlayer();
        // The fixed seed makes the first screen's card offer repeatable, and that offer comes
        // before the round starts.
        string screen = Play.StartSeeded(Play.ScavengerSeed);
        Assert.Contains("[Card1: ", screen);
        screen = Play.Run("press Card2", "wait 1");
        Assert.Contains("Mode: Scavenger - Round 1", screen);
        Assert.Equal(1, Play.Find<World>().NumActiveUpgrades);

        screen = Play.Until("[Continue]");
        Assert.Contains("RoundTitle: Round 1", screen);
        int total = Play.Number(screen, "Total");
        // Round pay is the sum of the two parts shown, for example 8 collected plus 3 bonus gives
        // a total of 11.
        Assert.Equal(Play.Number(screen, "Collected") + Play.Number(screen, "Bonus"), total);

        screen = Play.Run("press Continue", "wait 1");
        Assert.Equal(total, Play.Number(screen, "ShopMoney"));
        Assert.Contains("Reroll $<size=43>1</size>", screen);
        screen = Play.Run("press Reroll", "wait 1");
        Assert.Equal(total - 1, Play.Number(screen, "ShopMoney"));
        // One reroll costs the old price of 1 and raises the next price to 2.
        Assert.Contains("Reroll $<size=43>2</size>", screen);

        // Buys the first card, rerolls at the rising price while the money lasts, then buys what is
        // left until a card costs more than the money and is declined.
        int money = total - 1 - int.Parse(Regex.Match(screen, @"\[Card1: [^\]]*\$(\d+)\]").Groups[1].Value);
        screen = Play.Run("press Card1", "wait 1");
        Assert.Equal(money, Play.Number(screen, "ShopMoney"));
        Assert.DoesNotContain("[Card1: ", screen);
        Assert.Equal(2, Play.Find<World>().NumActiveUpgrades);
        // Each pass reads the current reroll price from the screen and stops once the money is
        // below it, so the money that is left is always less than a reroll.
        for (int reroll; money >= (reroll = Play.Number(screen, @"Reroll \$<size=43>")); )
        {
            money -= reroll;
            screen = Play.Run("press Reroll", "wait 1");
            Assert.Equal(money, Play.Number(screen, "ShopMoney"));
        }
        bool declined = false;
        foreach (Match card in Regex.Matches(screen, @"\[(Card\d): [^\]]*\$(\d+)\]"))
        {
            bool afford = int.Parse(card.Groups[2].Value) <= money;
            declined |= !afford;
            money -= afford ? int.Parse(card.Groups[2].Value) : 0;
            screen = Play.Run("press " + card.Groups[1].Value, "wait 1");
            Assert.Equal(money, Play.Number(screen, "ShopMoney"));
            // An affordable card leaves the shop once bought. A card that costs too much stays on
            // screen and leaves the money unchanged.
            Assert.Equal(!afford, screen.Contains(card.Value));
        }
        Assert.True(declined);

        screen = Play.Run("press Close", "wait 1");
        Assert.Contains("Mode: Scavenger - Round 2", screen);
        // The money carried into round two must equal the amount the shop left.
        Assert.Contains("Money: $" + money, screen);
        screen = Play.Run("action pause", "press Upgrades", "wait 1");
        Assert.Contains("[Upgrade1: ", screen);
    }

    [Fact]
    public async Task AShopTierOfConsumablesAloneIsPassedOver()
    {
        Play.NewPlayer();
        Play.StartSeeded(Play.ScavengerSeed);
        Play.Run("press Card1", "wait 1");
        // Every slot rolls the common tier, where one unique upgrade is left among consumables.
        World world = Play.Find<World>();
        world.upgradeProbabilities = new[] { 1f, 1f };
        bool kept = false;
        foreach (Upgrade upgrade in world.upgrades)
            if (upgrade.rarity == UpgradeRarity.Common && upgrade.unique)
            {
                // The first common unique upgrade the world does not yet hold stays unique. Every
                // later one, and any already held, has unique cleared, so exactly one unique
                // remains in that tier.
                upgrade.unique = !kept && !world.HasUpgrade(upgrade.type);
                kept |= upgrade.unique;
            }
        // The shop is reached on a worker task with a one-minute limit, so a shop roll that never
        // settles fails as a timeout instead of stalling the run.
        string shop = await Task.Run(() =>
        {
            Play.Until("[Continue]");
            return Play.Run("press Continue", "wait 1");
        }).WaitAsync(TimeSpan.FromMinutes(1));
        // Only the single unique card may be offered; the rest of the tier is not offered.
        Assert.Single(Regex.Matches(shop, @"\[Card\d: "));
    }

    [Fact]
    public void ContinueRestoresTheSaveANewGameReplacesItAndAnEditedOneIsRefused()
    {
        string dir = Play.NewPlayer();
        Play.StartSeeded(Play.ScavengerSeed);
        string played = Play.Run("press Card1", "fire 0.4", "wait 1", "fire 0.7", "wait 1");
        Play.Run("action pause", "press Quit", "wait 3");

        Play.Open(dir);
        string resume = Play.Run("press Play", "wait 1");
        Assert.Contains("ResumeMode: Scavenger", resume);
        Assert.Contains("ResumeSeed: " + Play.ScavengerSeed, resume);
        string continued = Play.Run("press Continue", "wait 3");
        foreach (string line in new[] { "Score", "Money", "Lives", "Nuts", "Mode", "Seed" })
            Assert.Equal(Regex.Match(played, line + ": .*").Value, Regex.Match(continued, line + ": .*").Value);

        Play.Run("action pause", "press Quit", "wait 3");
        // A game saved with a nut in flight in every slot restarts, and the sling loads once one
        // of them has gone.
        foreach (NutInstance nut in SaveData.Instance.slingshot.instances)
        {
            nut.type = NutType.Acorn;
            nut.data.state = NutState.Dynamic;
            nut.data.position[0] = new Vector3(0f, 5f, 0f);
        }
        SaveData.Instance.slingshot.currentIndex = -1;
        SaveData.Instance.slingshot.state = SlingshotState.Recoiling;
        SaveData.Instance.Save();
        Play.Run("press Play", "wait 1", "press Continue");
        // Polls with zero-length waits until the game scene has loaded.
        while (!Program.Screen().StartsWith("scene Game"))
            Play.Run("wait 0");
        Play.Run("wait 0", "action pause", "press Restart", "wait 1");
        Play.Run("press Card1", "wait 2", "fire 0.4");
        // After a restart, one shot must count as the only nut of the new game.
        Assert.Equal(1, SaveData.Instance.world.nuts);
        Play.Run("action pause", "press Quit", "wait 3");

        Play.Start("Endless");
        // Starting a new game replaces the saved Scavenger game.
        Assert.Equal(GameModeType.Endless, SaveData.Instance.world.mode);
        Play.Run("action pause", "press Quit", "wait 3");

        string file = Path.Combine(dir, "save.json");
        // The Replace needs the file's exact "lives": 3 text. Once edited, the save must be
        // refused, so Resume is shown disabled.
        File.WriteAllText(file, File.ReadAllText(file).Replace("\"lives\": 3", "\"lives\": 9"));
        Play.Open(dir);
        Assert.Contains("[Resume disabled]", Play.Run("press Play", "wait 1"));
    }

    [Fact]
    public void TheSeedOfASavedGameReplaysTheSameGame()
    {
        Play.NewPlayer();
        Play.Start("Endless");
        string first = Play.Run(Play.Volley);
        Play.Run("action pause", "press Quit", "wait 3", "press Play", "wait 1", "press CopySeed");

        string seeded = Play.Run("press Seeded", "press PasteSeed", "wait 1");
        Assert.Contains("SeededMode: Endless", seeded);
        Play.Run("press PlaySeed", "wait 3");
        string second = Play.Run(Play.Volley);
        // The replay must give the same screen text, except that the seed line names the seeded
        // entry instead of the first one.
        Assert.Equal(first.Replace("Seed: Seed ", "Seed: Seeded "), second);
    }

    [Fact]
    public void TutorialWalksHintByHintToTheEndAndSkipMarksItSeen()
    {
        Play.Open();
        string screen = Play.Run("type NameInput Ada", "press NameOkay", "press Play", "wait 2");
        string hint = Regex.Match(screen, "Hint: .*").Value;
        Assert.StartsWith("scene Tutorial", screen);
        screen = Play.Run("fire 0.5", "wait 2");
        Assert.NotEqual(hint, Regex.Match(screen, "Hint: .*").Value);
        // At most 30 shots, so a tutorial that never ends fails instead of looping.
        for (int i = 0; i < 30 && !screen.StartsWith("scene menu"); i++)
            screen = Play.Run("fire 0.5", "wait 2");
        Assert.StartsWith("scene menu", screen);
        Assert.Contains("[Endless: ", Play.Run("press Play", "wait 1"));

        Play.Open();
        screen = Play.Run("type NameInput Bo", "press NameOkay", "press Play", "wait 2", "press Decline", "wait 2");
        Assert.StartsWith("scene menu", screen);
        // Declining returns to the menu without marking the tutorial seen, so the next Play starts
        // it again.
        Assert.StartsWith("scene Tutorial", Play.Run("press Play", "wait 2"));
        Play.Run("press Skip", "wait 2");
        // Skip does mark it seen: Play then shows the mode choice.
        Assert.Contains("[Endless: ", Play.Run("press Play", "wait 1"));
    }

    [Fact]
    public void SharedScoresReachTheOnlineBoardAndTheResetModalRemovesThem()
    {
        Play.NewPlayer("Cy");
        Play.Start("Endless");
        int score = Play.Number(Play.Until("Game Over"), "OverScore");
        // The second page right, past the local scores, is the online board.
        string board = Play.Run("press Quit", "wait 3", "press Progress", "action pageright", "action pageright", "wait 2");
        Assert.Contains("Heading: Cy\nScore: " + score, board);

        // Turning sharing off asks through the reset modal; ResetYes removes the shared scores.
        Play.Run("action back", "press Settings", "wait 1", "press ShareScores", "press ResetYes", "wait 1");
        board = Play.Run("action back", "press Progress", "action pageright", "action pageright", "wait 2");
        Assert.DoesNotContain("Heading: Cy", board);
    }

    [Fact]
    public void PickupsChangeLivesMoneyAndTimeAndKnockOutTheField()
    {
        Play.NewPlayer();
        Play.StartSeeded(Play.ScavengerSeed);
        Play.Run("press Card1", "wait 1");
        World world = Play.Find<World>();
        int money = Play.Number(Program.Screen(), "Money");
        world.powerups.SpawnPowerup(PowerupType.Coin, new Vector3(0f, 5f, 0f)).Consume();
        // The coin's money shows after a one-second wait.
        Assert.Equal(money + 1, Play.Number(Play.Run("wait 1"), "Money"));

        world.powerups.SpawnPowerup(PowerupType.Clock, new Vector3(0f, 5f, 0f)).Consume();
        Assert.True(world.TimeStopped);

        // Waits out the stopped time, then polls until a life has been lost, so there is room for
        // the life pickup to add one.
        string screen = Play.Run("wait 6");
        while (Play.Number(screen, "Lives") == 3)
            screen = Play.Run("wait 1");
        int lives = Play.Number(screen, "Lives");
        world.powerups.SpawnPowerup(PowerupType.Life, new Vector3(0f, 5f, 0f)).Consume();
        Assert.Equal(lives + 1, Play.Number(Play.Run("wait 0"), "Lives"));

        Play.Run("wait 2");
        Assert.True(world.critters.CountActive(true) > 0);
        world.powerups.SpawnPowerup(PowerupType.Death, new Vector3(0f, 5f, 0f)).Consume();
        // The death pickup must clear every active critter at once.
        Assert.Equal(0, world.critters.CountActive(true));

        // With every slot taken, no more pickups are laid, whatever their kind.
        PowerupType[] kinds = { PowerupType.Coin, PowerupType.Clock, PowerupType.Life, PowerupType.Death };
        for (int i = 0; i < 8; i++)
            world.powerups.SpawnPowerup(kinds[i % 4], new Vector3(0f, 5f, 0f));
        // Eight spawn attempts over four kinds must leave the count at the cap rather than above
        // it.
        Assert.Equal(PowerupsData.MaxPowerups, world.powerups.NumActive);
    }

    [Fact]
    public void WallsComeWithTheirUpgradeAndStopCrittersAndPuddlesSlowThem()
    {
        Play.NewPlayer();
        Play.StartSeeded(Play.ScavengerSeed);
        World world = Play.Find<World>();
        // Before its upgrade is taken, a wall cannot be placed.
        Assert.False(world.obstacles.SpawnObstacle(ObstacleType.Wall, 0f));
        Assert.Contains("Dart Board", Play.Run("press Card2", "wait 1", "action pause", "press Upgrades"));
        Play.Run("action back", "press Resume");

        Critter walker = null;
        float free = 0f, x = 0f;
        // Each try takes the last active critter found, waits half a second and measures how far
        // it moved in x. A positive result means it walks toward +x freely.
        for (int i = 0; i < 20 && free <= 0f; i++)
        {
            walker = null;
            foreach (GameObject go in Engine.AllObjects)
                if (go.activeInHierarchy && go.GetComponent<Critter>() != null)
                    walker = go.GetComponent<Critter>();
            x = walker == null ? 0f : walker.transform.position.x;
            Play.Run("wait 0.5");
            free = walker == null ? 0f : walker.transform.position.x - x;
        }
        Assert.True(free > 0f);

        world.obstacles.AddGlobalSlow(1f);
        x = walker.transform.position.x;
        Play.Run("wait 0.5");
        // Under a global slow of 1, the same half second must move the critter more than 0.01 but
        // at most three quarters of its free distance.
        Assert.InRange(walker.transform.position.x - x, 0.01f, free * 0.75f);

        x = walker.transform.position.x;
        Assert.True(world.obstacles.SpawnObstacle(ObstacleType.Wall, x + 0.5f));
        Play.Run("wait 2");
        // With a wall half a unit ahead, the critter must not get more than 0.2 past its start
        // over two seconds.
        Assert.InRange(walker.transform.position.x, x - 2f, x + 0.2f);
    }
}
