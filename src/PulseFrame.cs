/*
 * Serializable keyframe pairing a scale value with a time.
 */
using System;

[Serializable]
public struct PulseFrame
{
     public float scale;
     public float time;
}
