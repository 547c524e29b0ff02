/*
 * Serializable record holding an achievement's display text, images, color, increment count and
 * per-platform achievement IDs, set as a component field.
 */
using System;

using UnityEngine;

[Serializable]
public struct AchievementDefinition
{
     public string title;
     public string description;

     public int increments;

     public Sprite imageComplete;
     public Sprite imageIncomplete;

     public Color color;

     // Platform achievement IDs:
     public string android;
     public string ios;
     public string steam;
     public string steamStat;
}
