/*
 * Serializable encyclopedia entry: image, preview, name, description and point value.
 */
using System;

using UnityEngine;

[Serializable]
public struct NutopediaEntry
{
     public Sprite image;
     public Sprite preview;

     public string name;
     public string description;

     public int points;
}
