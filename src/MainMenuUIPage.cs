/*
 * Serializable menu page record: name, PageUI, initial and last selected objects, and an
 * orientable flag.
 */
using System;

using UnityEngine;

[Serializable]
public struct MainMenuUIPage
{
     public string name;

     public PageUI pageUI;
     public GameObject initialSelection;
     public GameObject lastSelection;

     public bool orientable;
}
