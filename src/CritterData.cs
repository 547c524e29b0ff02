/*
 * Holds one creature's changing state, which Critter updates every frame and which is saved to and
 * restored from JSON. WriteJSON gives each key a default value, and ReadJSON reads the same keys
 * in the same order with the same defaults, so a saved record restores the same values. Reading
 * stops with false at the first key that fails, leaving that field and all later fields unchanged.
 */
using UnityEngine;

public class CritterData : IJSONWriteable, IJSONReadable
{
    /// <summary>
    /// Defaults to Dying in both write and read.
    /// </summary>
    public CritterState state;
    /// <summary>
    /// The world position that Critter copies to the transform and rigidbody each frame.
    /// </summary>
    public Vector3 position;
    public float angle;

    public float baseSpeed;
    public float baseSpeedScale;
    public float bounceSpeed;
    public float fallSpeed;
    /// <summary>
    /// The final score of the kill, including pointsFalling, bonus and any doubling.
    /// </summary>
    public int points;

    public Vector3 parachutePosition;
    public float parachuteAngle;
    /// <summary>
    /// Index into the world's parachute meshes; -1 is the serialization default.
    /// </summary>
    public int parachuteMesh;
    public bool parachuteDir;

    public float jumpSpeed;
    public float jumpRemaining;

    /// <summary>
    /// Its alpha holds the popup's fade.
    /// </summary>
    public Color scoreColor;
    public Vector2 scorePosition;
    public float scoreDuration;

    /// <summary>
    /// Theme outfit indices, kept so a reload shows the same outfit; -1 is the serialization
    /// default.
    /// </summary>
    public int outfitScarf;
    public int outfitHat;
    public int outfitBoot;

    public bool blocked;
    public bool slowed;
    /// <summary>
    /// Puddle time added up over the whole life and checked against 15 seconds on release.
    /// </summary>
    public float slowedDuration;

    public bool ShouldWriteJSON()
    {
        return true; // always write
    }

    /// <summary>
    /// The keys and defaults here must match ReadJSON's one for one, or saved values read back
    /// wrong.
    /// </summary>
    public void WriteJSON(JSONWriter writer)
    {
        writer.KeyValue("state", state, CritterState.Dying);
        writer.KeyValue("position", position);
        writer.KeyValue("angle", angle, 0.0f);
        writer.KeyValue("baseSpeed", baseSpeed, 0.0f);
        writer.KeyValue("baseSpeedScale", baseSpeedScale, 0.0f);
        writer.KeyValue("bounceSpeed", bounceSpeed, 0.0f);
        writer.KeyValue("fallSpeed", fallSpeed, 0.0f);
        writer.KeyValue("points", points, 0);
        writer.KeyValue("parachutePosition", parachutePosition);
        writer.KeyValue("parachuteAngle", parachuteAngle, 0.0f);
        writer.KeyValue("parachuteMesh", parachuteMesh, -1);
        writer.KeyValue("parachuteDir", parachuteDir, false);
        writer.KeyValue("jumpSpeed", jumpSpeed, 0.0f);
        writer.KeyValue("jumpRemaining", jumpRemaining, 0.0f);
        writer.KeyValue("scoreColor", scoreColor);
        writer.KeyValue("scorePosition", scorePosition);
        writer.KeyValue("scoreDuration", scoreDuration, 0.0f);
        writer.KeyValue("outfitScarf", outfitScarf, -1);
        writer.KeyValue("outfitHat", outfitHat, -1);
        writer.KeyValue("outfitBoot", outfitBoot, -1);
        writer.KeyValue("blocked", blocked, false);
        writer.KeyValue("slowed", slowed, false);
        writer.KeyValue("slowedDuration", slowedDuration, 0.0f);
    }

    /// <summary>
    /// Returns true only if every key reads; a failure part way through leaves earlier fields
    /// already changed.
    /// </summary>
    public bool ReadJSON(JSONReader reader)
    {
        if (!reader.KeyValue("state", out state, CritterState.Dying, false))
        {
            return false;
        }
        if (!reader.KeyValue("position", ref position, false))
        {
            return false;
        }
        if (!reader.KeyValue("angle", out angle, 0.0f, false))
        {
            return false;
        }
        if (!reader.KeyValue("baseSpeed", out baseSpeed, 0.0f, false))
        {
            return false;
        }
        if (!reader.KeyValue("baseSpeedScale", out baseSpeedScale, 0.0f, false))
        {
            return false;
        }
        if (!reader.KeyValue("bounceSpeed", out bounceSpeed, 0.0f, false))
        {
            return false;
        }
        if (!reader.KeyValue("fallSpeed", out fallSpeed, 0.0f, false))
        {
            return false;
        }
        if (!reader.KeyValue("points", out points, 0, false))
        {
            return false;
        }
        if (!reader.KeyValue("parachutePosition", ref parachutePosition, false))
        {
            return false;
        }
        if (!reader.KeyValue("parachuteAngle", out parachuteAngle, 0.0f, false))
        {
            return false;
        }
        if (!reader.KeyValue("parachuteMesh", out parachuteMesh, -1, false))
        {
            return false;
        }
        if (!reader.KeyValue("parachuteDir", out parachuteDir, false, false))
        {
            return false;
        }
        if (!reader.KeyValue("jumpSpeed", out jumpSpeed, 0.0f, false))
        {
            return false;
        }
        if (!reader.KeyValue("jumpRemaining", out jumpRemaining, 0.0f, false))
        {
            return false;
        }
        if (!reader.KeyValue("scoreColor", ref scoreColor, false))
        {
            return false;
        }
        if (!reader.KeyValue("scorePosition", ref scorePosition, false))
        {
            return false;
        }
        if (!reader.KeyValue("scoreDuration", out scoreDuration, 0.0f, false))
        {
            return false;
        }
        if (!reader.KeyValue("outfitScarf", out outfitScarf, -1, false))
        {
            return false;
        }
        if (!reader.KeyValue("outfitHat", out outfitHat, -1, false))
        {
            return false;
        }
        if (!reader.KeyValue("outfitBoot", out outfitBoot, -1, false))
        {
            return false;
        }
        if (!reader.KeyValue("blocked", out blocked, false, false))
        {
            return false;
        }
        if (!reader.KeyValue("slowed", out slowed, false, false))
        {
            return false;
        }
        if (!reader.KeyValue("slowedDuration", out slowedDuration, 0.0f, false))
        {
            return false;
        }
        return true;
    }
}
