/*
 * Serializable pairing of a NutType with a float probability.
 */
using System;

[Serializable]
public struct NutProbability
{
     public NutType type;
     public float probability;
}
