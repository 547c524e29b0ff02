/*
 * Holds the persisted state of the pickup system and reads and writes it as JSON. PowerupInstance
 * pairs one slot's pickup data with its type. PowerupsData owns the fixed array of those slots,
 * both random generators, the spawn range and the two countdowns. The constructor fills every slot
 * with an Invalid instance, so a new object already has the full slot layout that the reader
 * fills.
 */
using UnityEngine;

public class PowerupInstance : IJSONWriteable, IJSONReadable
{
    public PowerupData data;
    public PowerupType type;

    public PowerupInstance()
    {
        data = new PowerupData();
        type = PowerupType.Invalid;
    }

    /// <summary>
    /// Empty slots are left out of the written JSON.
    /// </summary>
    public bool ShouldWriteJSON() => type != PowerupType.Invalid;

    public void WriteJSON(JSONWriter writer)
    {
        writer.KeyValue("data", data);
        writer.KeyValue("type", type, PowerupType.Invalid);
    }

    /// <summary>
    /// Stops at the first key that fails to read and reports failure, leaving any fields already
    /// read in place.
    /// </summary>
    public bool ReadJSON(JSONReader reader)
    {
        if (!reader.KeyValue("data", data))
            return false;
        if (!reader.KeyValue("type", out type, PowerupType.Invalid))
            return false;

        return true;
    }
}

public class PowerupsData : IJSONWriteable, IJSONReadable
{
    public PowerupInstance[] instances;

    public QuasiRandomInt powerupGenerator;
    public RandomInt random;

    public Vector2 spawnRate;
    public float powerupRemaining;
    public float goldRemaining;

    /// <summary>
    /// These statics set the slot count and generator size for every instance built afterwards.
    /// </summary>
    public static int MaxPowerups = 4;
    public static int NumPowerupTypes = 3;

    /// <summary>
    /// Reset XORs the run seed with these two constants to seed the generator and the random stream
    /// separately.
    /// </summary>
    public static uint SeedPowerup = 0x1337FACE;
    public static uint SeedRandom = 0x71771E51;

    public PowerupsData()
    {
        instances = new PowerupInstance[MaxPowerups];
        for (var i = 0; i < MaxPowerups; i++) instances[i] = new PowerupInstance();
        powerupGenerator = new QuasiRandomInt(NumPowerupTypes, 0.3f);
        random = new RandomInt();
    }

    public bool ShouldWriteJSON() => true;

    public void WriteJSON(JSONWriter writer)
    {
        writer.KeyValue("instances", instances);
        writer.KeyValue("spawnRate", spawnRate);
        writer.KeyValue("powerupRemaining", powerupRemaining, 0.0f);
        writer.KeyValue("goldRemaining", goldRemaining, 0.0f);
        writer.KeyValue("powerupGenerator", powerupGenerator);
        writer.KeyValue("random", random);
    }

    /// <summary>
    /// Reads the keys in the same order WriteJSON writes them and fails on the first one missing or
    /// malformed.
    /// </summary>
    public bool ReadJSON(JSONReader reader)
    {
        if (!reader.KeyValue("instances", instances))
            return false;
        if (!reader.KeyValue("spawnRate", ref spawnRate))
            return false;
        if (!reader.KeyValue("powerupRemaining", out powerupRemaining, 0.0f))
            return false;
        if (!reader.KeyValue("goldRemaining", out goldRemaining, 0.0f))
            return false;
        if (!reader.KeyValue("powerupGenerator", powerupGenerator))
            return false;
        if (!reader.KeyValue("random", random))
            return false;

        return true;
    }
}

/// <summary>
/// One pickup's changing state, which Powerup updates while it is live: whether it is still falling
/// or has been activated, where it is, and the bonus it carries (extra coins for a gold pickup).
/// Powerups hands the same object to the pickup on every spawn, so it must stay a reference type.
/// </summary>
public class PowerupData : IJSONWriteable, IJSONReadable
{
    public PowerupState state;
    public Vector3 position;
    public int bonus;

    public bool ShouldWriteJSON() => true;

    public void WriteJSON(JSONWriter writer)
    {
        writer.KeyValue("state", state, PowerupState.Falling);
        writer.KeyValue("position", position);
        writer.KeyValue("bonus", bonus, 0);
    }

    /// <summary>
    /// Reads the keys in the order WriteJSON writes them and stops at the first one that fails.
    /// </summary>
    public bool ReadJSON(JSONReader reader)
    {
        if (!reader.KeyValue("state", out state, PowerupState.Falling))
            return false;
        if (!reader.KeyValue("position", ref position))
            return false;
        if (!reader.KeyValue("bonus", out bonus, 0))
            return false;

        return true;
    }
}
