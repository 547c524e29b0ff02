/*
 * Serializable record tying an upgrade type to a mesh, a duration and a scale.
 */
using System;

using UnityEngine;

[Serializable]
public struct ObstacleUpgrade
{
     public UpgradeType type;

     public Mesh mesh;
     public float duration;

     public float scale;
}
