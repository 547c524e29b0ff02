/*
 * Serializable pairing of a world position with an ArrowType display mode.
 */
using System;

using UnityEngine;

[Serializable]
public struct ArrowState
{
     public Vector3 position;
     public ArrowType type;
}
