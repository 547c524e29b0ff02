/*
 * Serializable record pairing a hint string with an auto flag.
 */
using System;

[Serializable]
public struct HintInfo
{
     public string hint;
     public bool auto;
}
