/*
 * Serializable pairing of a PowerupType with a float probability.
 */
using System;

[Serializable]
public struct PowerupProbability
{
     public PowerupType type;
     public float probability;
}
