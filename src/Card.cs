/*
 * Serializable bundle of references to a card's object, its TextMeshPro title and description,
 * border images and cover image.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

using TMPro;

[Serializable]
public struct Card
{
     public GameObject gameObject;

     public TextMeshProUGUI title;
     public TextMeshProUGUI description;

     public Image[] borders;
     public Image cover;
}
