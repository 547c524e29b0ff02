/*
 * Holds the saved part of World: the game's state, mode and seed, the score, money, lives and
 * round, the counters reported at game over, the shop's timer and reroll price, the Talisman timer
 * and the running time stop. World reads and changes these fields every frame, and the whole object
 * goes to and from JSON so a game can be continued from the menu. A new object holds the values
 * World.Reset gives a new game before its inspector settings are applied.
 */

public class WorldData : IJSONWriteable, IJSONReadable
{
    /// <summary>
    /// The underlying play state (Playing, Shop or RoundOver); overlays such as Paused stay in
    /// World.
    /// </summary>
    public WorldState state;
    public GameModeType mode;
    /// <summary>
    /// seeded is true when the player chose the seed, which keeps the score from being shared.
    /// </summary>
    public uint seed;
    public bool seeded;

    public int score;
    public int money;
    public int lives;
    public int round;

    /// <summary>
    /// Seconds played, nuts fired, critters hit, the best bounce chain and parachuters hit, as
    /// reported to the stats at game over.
    /// </summary>
    public float time;
    public int nuts;
    public int hits;
    public int bounces;
    public int parachuters;
    /// <summary>
    /// Coins added at the end of the last round, shown again on a reloaded round-over page.
    /// </summary>
    public int bonus;

    public ShopType shopType;
    /// <summary>
    /// Seconds left in the round before the shop opens.
    /// </summary>
    public float shopRemaining;
    public int shopReroll;
    public int shopRerollIndex;
    public float talismanRemaining;

    public TimeStopType timeStopType;
    public float timeStopDuration;
    public float timeStopRemaining;
    public float timeStopTotal;
    /// <summary>
    /// Drain rate of the time stop; 1 is real time.
    /// </summary>
    public float timeStopVelocity;

    public WorldData()
    {
        state = WorldState.Playing;
        mode = GameModeType.Endless;
        seed = RandomSeed.InvalidSeed;
        round = 1;
        shopType = ShopType.Starter;
        timeStopType = TimeStopType.None;
        timeStopVelocity = 1.0f;
        talismanRemaining = 7.0f;
    }

    public bool ShouldWriteJSON()
    {
        return true;
    }

    /// <summary>
    /// The keys and defaults here must match ReadJSON's one for one.
    /// </summary>
    public void WriteJSON(JSONWriter writer)
    {
        writer.KeyValue("state", state, WorldState.Playing);
        writer.KeyValue("mode", mode, GameModeType.Endless);
        writer.KeyValue("seed", seed, RandomSeed.InvalidSeed);
        writer.KeyValue("seeded", seeded, false);

        writer.KeyValue("score", score, 0);
        writer.KeyValue("money", money, 0);
        writer.KeyValue("lives", lives, 0);
        writer.KeyValue("round", round, 0);

        writer.KeyValue("time", time, 0.0f);
        writer.KeyValue("nuts", nuts, 0);
        writer.KeyValue("hits", hits, 0);
        writer.KeyValue("bounces", bounces, 0);
        writer.KeyValue("parachuters", parachuters, 0);
        writer.KeyValue("bonus", bonus, 0);

        writer.KeyValue("shopType", shopType, ShopType.Starter);
        writer.KeyValue("shopRemaining", shopRemaining, 0.0f);
        writer.KeyValue("shopReroll", shopReroll, 0);
        writer.KeyValue("shopRerollIndex", shopRerollIndex, 0);
        writer.KeyValue("talismanRemaining", talismanRemaining, 0.0f);

        writer.KeyValue("timeStopType", timeStopType, TimeStopType.None);
        writer.KeyValue("timeStopDuration", timeStopDuration, 0.0f);
        writer.KeyValue("timeStopRemaining", timeStopRemaining, 0.0f);
        writer.KeyValue("timeStopTotal", timeStopTotal, 0.0f);
        writer.KeyValue("timeStopVelocity", timeStopVelocity, 0.0f);
    }

    /// <summary>
    /// Reads the keys in the order WriteJSON writes them and stops at the first one that fails.
    /// </summary>
    public bool ReadJSON(JSONReader reader)
    {
        if (!reader.KeyValue("state", out state, WorldState.Playing)) return false;
        if (!reader.KeyValue("mode", out mode, GameModeType.Endless)) return false;
        if (!reader.KeyValue("seed", out seed, RandomSeed.InvalidSeed)) return false;
        if (!reader.KeyValue("seeded", out seeded, false)) return false;

        if (!reader.KeyValue("score", out score, 0)) return false;
        if (!reader.KeyValue("money", out money, 0)) return false;
        if (!reader.KeyValue("lives", out lives, 0)) return false;
        if (!reader.KeyValue("round", out round, 0)) return false;

        if (!reader.KeyValue("time", out time, 0.0f)) return false;
        if (!reader.KeyValue("nuts", out nuts, 0)) return false;
        if (!reader.KeyValue("hits", out hits, 0)) return false;
        if (!reader.KeyValue("bounces", out bounces, 0)) return false;
        if (!reader.KeyValue("parachuters", out parachuters, 0)) return false;
        if (!reader.KeyValue("bonus", out bonus, 0)) return false;

        if (!reader.KeyValue("shopType", out shopType, ShopType.Starter)) return false;
        if (!reader.KeyValue("shopRemaining", out shopRemaining, 0.0f)) return false;
        if (!reader.KeyValue("shopReroll", out shopReroll, 0)) return false;
        if (!reader.KeyValue("shopRerollIndex", out shopRerollIndex, 0)) return false;
        if (!reader.KeyValue("talismanRemaining", out talismanRemaining, 0.0f)) return false;

        if (!reader.KeyValue("timeStopType", out timeStopType, TimeStopType.None)) return false;
        if (!reader.KeyValue("timeStopDuration", out timeStopDuration, 0.0f)) return false;
        if (!reader.KeyValue("timeStopRemaining", out timeStopRemaining, 0.0f)) return false;
        if (!reader.KeyValue("timeStopTotal", out timeStopTotal, 0.0f)) return false;
        if (!reader.KeyValue("timeStopVelocity", out timeStopVelocity, 0.0f)) return false;

        return true;
    }
}
