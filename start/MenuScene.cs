/*
 * The menu scene's UI: MainMenuUI with its pages and modals.
 */
using UnityEngine;

public static partial class Scenes
{
    static MainMenuUI BuildMenu(World world, Transform canvas)
    {
        return null;
    }
}
