/*
 * Serializable pairing of an upgrade type with a GameObject.
 */
using System;

using UnityEngine;

[Serializable]
public struct SlingshotUpgrade
{
     public UpgradeType type;
     public GameObject obj;
}
