/*
 * Serializable Steam input action with a name, action set, prompt sprites and repeat flag.
 * SteamInputState lacks [Serializable], so Unity does not save it.
 */
using System;

using UnityEngine;

[Serializable]
public struct SteamInputAction
{
     public string name;
     public ActionSetType actionSet;

     public Sprite[] prompts;

     public bool repeatable;
}

public struct SteamInputState
{
     public float time;
     public int count;

     public bool blocked;
}
