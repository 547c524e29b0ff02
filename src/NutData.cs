/*
 * Holds the saveable state of one nut and its fragments and reads and writes it as JSON. The same
 * object is held by the flying Nut and by the slingshot's saved instance, so changes made in
 * flight are saved directly.
 */
using UnityEngine;

public class NutData : IJSONWriteable, IJSONReadable
{
    /// <summary>
    /// Slot 0 holds the whole nut in flight; while the nut is expiring, each slot holds one
    /// fragment.
    /// </summary>
    public Vector3[]    position;
    public Vector3[]    velocity;
    public Quaternion[] rotation;        
    public float[]      angular;        
    public NutState     state;
    public float        duration;
    public int          bounces;
    public int          critters;

    /// <summary>
    /// Length of every per-fragment array. Nut indexes these arrays by fragment, so a nut may have
    /// at most this many fragments.
    /// </summary>
    public static int   MaxFragments = 3;

    public NutData()
    {
        position = new Vector3[MaxFragments];
        velocity = new Vector3[MaxFragments];
        rotation = new Quaternion[MaxFragments];
        angular = new float[MaxFragments];
    }

    // ------------------------------------------------------------
    // IJSONWriteable / IJSONReadable
    // ------------------------------------------------------------

    public bool ShouldWriteJSON()
    {
        return true;
    }

    public void WriteJSON(JSONWriter writer)
    {
        writer.KeyValue("position", position);
        writer.KeyValue("velocity", velocity);
        writer.KeyValue("rotation", rotation);
        writer.KeyValue("angular", angular);
        writer.KeyValue("state", state, NutState.Static);
        writer.KeyValue("duration", duration, 0.0f);
        writer.KeyValue("bounces", bounces, 0);
        writer.KeyValue("critters", critters, 0);
    }

    /// <summary>
    /// Arrays are passed by value, so the reader fills the arrays the constructor allocated.
    /// Reading stops at the first failing key, and fields read before it stay changed. The scalar
    /// defaults match those given in WriteJSON.
    /// </summary>
    public bool ReadJSON(JSONReader reader)
    {
        if (!reader.KeyValue("position", position)) return false;
        if (!reader.KeyValue("velocity", velocity)) return false;
        if (!reader.KeyValue("rotation", rotation)) return false;
        if (!reader.KeyValue("angular", angular)) return false;
        if (!reader.KeyValue("state", out state, NutState.Static)) return false;
        if (!reader.KeyValue("duration", out duration, 0.0f)) return false;
        if (!reader.KeyValue("bounces", out bounces, 0)) return false;
        if (!reader.KeyValue("critters", out critters, 0)) return false;
        return true;
    }
}
