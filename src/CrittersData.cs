/*
 * Holds the saveable state of the critter system: one CritterInstance per slot plus the bonus,
 * three random streams, and the spawn rates and timers. Critters reads and changes these fields
 * every frame, and the whole object goes to and from JSON so a game can resume with the same slots
 * and random sequences.
 */
using UnityEngine;

/// <summary>
/// Pairs a slot's critter state with its type; Invalid marks an empty slot.
/// </summary>
public class CritterInstance : IJSONWriteable, IJSONReadable
{
    public CritterData data;
    public CritterType type;

    public CritterInstance()
    {
        data = new CritterData();
        type = CritterType.Invalid;
    }

    /// <summary>
    /// Empty slots report that they need not be written.
    /// </summary>
    public bool ShouldWriteJSON()
    {
        return type != CritterType.Invalid;
    }

    public void WriteJSON(JSONWriter writer)
    {
        writer.KeyValue("data", data);
        // The type is written with Invalid as its default and read back with the same default.
        writer.KeyValue("type", type, CritterType.Invalid);
    }

    public bool ReadJSON(JSONReader reader)
    {
        // Reading stops at the first key that fails and leaves later fields unchanged.
        if (!reader.KeyValue("data", data))
        {
            return false;
        }
        if (!reader.KeyValue("type", out type, CritterType.Invalid))
        {
            return false;
        }

        return true;
    }
}

public class CrittersData : IJSONWriteable, IJSONReadable
{
    /// <summary>
    /// Sizes the instances array at construction and bounds the slot loops and z depth in Critters.
    /// </summary>
    public static int MaxCritters = 16;
    public CritterInstance[] instances;
    public CritterInstance bonus;

    /// <summary>
    /// These generators index the prefab arrays, so critterPrefabs and bonusPrefabs need at least
    /// NumRegularTypes and NumBonusTypes entries.
    /// </summary>
    public QuasiRandomInt critterGenerator;
    public QuasiRandomInt bonusGenerator;
    public RandomInt random;

    public Vector2 speedScale;
    public Vector2 spawnRate;
    public Vector2 bonusRate;
    public Vector2 fallPosition;
    /// <summary>
    /// Countdowns in seconds to the next regular spawn and the next bonus attempt.
    /// </summary>
    public float spawnRemaining;
    public float bonusRemaining;
    public float fallProbability;
    public static int NumRegularTypes = 5;
    public static int NumBonusTypes = 3;

    /// <summary>
    /// Each is XORed with the run seed to keep the three random streams separate.
    /// </summary>
    public static uint SeedRegular = 3405705365u;
    public static uint SeedBonus = 2578493554u;
    public static uint SeedRandom = 1107729901u;

    public CrittersData()
    {
        bonus = new CritterInstance();

        // Every slot gets an object up front, so reading can fill them in place.
        instances = new CritterInstance[MaxCritters];
        for (int i = 0; i < MaxCritters; ++i)
        {
            instances[i] = new CritterInstance();
        }

        critterGenerator = new QuasiRandomInt(NumRegularTypes, 0.2f);
        bonusGenerator = new QuasiRandomInt(NumBonusTypes, 0.3f);
        random = new RandomInt();
    }

    public bool ShouldWriteJSON()
    {
        return true;
    }

    public void WriteJSON(JSONWriter writer)
    {
        writer.KeyValue("instances", instances);
        writer.KeyValue("bonus", bonus);

        writer.KeyValue("speedScale", speedScale);
        writer.KeyValue("spawnRate", spawnRate);
        writer.KeyValue("bonusRate", bonusRate);
        writer.KeyValue("fallPosition", fallPosition);
        // The three floats are written with 0 as their default, matching the defaults used when
        // reading.
        writer.KeyValue("spawnRemaining", spawnRemaining, 0.0f);
        writer.KeyValue("bonusRemaining", bonusRemaining, 0.0f);
        writer.KeyValue("fallProbability", fallProbability, 0.0f);

        writer.KeyValue("critterGenerator", critterGenerator);
        writer.KeyValue("bonusGenerator", bonusGenerator);
        writer.KeyValue("random", random);
    }

    public bool ReadJSON(JSONReader reader)
    {
        // Any failing key ends the read, so fields after it keep their earlier values.
        if (!reader.KeyValue("instances", instances))
        {
            return false;
        }
        if (!reader.KeyValue("bonus", bonus))
        {
            return false;
        }

        if (!reader.KeyValue("speedScale", ref speedScale))
        {
            return false;
        }
        if (!reader.KeyValue("spawnRate", ref spawnRate))
        {
            return false;
        }
        if (!reader.KeyValue("bonusRate", ref bonusRate))
        {
            return false;
        }
        if (!reader.KeyValue("fallPosition", ref fallPosition))
        {
            return false;
        }
        if (!reader.KeyValue("spawnRemaining", out spawnRemaining, 0.0f))
        {
            return false;
        }
        if (!reader.KeyValue("bonusRemaining", out bonusRemaining, 0.0f))
        {
            return false;
        }
        if (!reader.KeyValue("fallProbability", out fallProbability, 0.0f))
        {
            return false;
        }

        if (!reader.KeyValue("critterGenerator", critterGenerator))
        {
            return false;
        }
        if (!reader.KeyValue("bonusGenerator", bonusGenerator))
        {
            return false;
        }
        if (!reader.KeyValue("random", random))
        {
            return false;
        }

        return true;
    }
}
