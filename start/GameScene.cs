/*
 * The Game and Tutorial scenes' UI: GameUI with its display, pause, shop, upgrade, round-over and
 * game-over screens, and the tutorial guide.
 */
using UnityEngine;

public static partial class Scenes
{
    static GameUI BuildGameUI(World world, Transform canvas)
    {
        return null;
    }

    static Tutorial BuildTutorial(World world, Transform canvas)
    {
        return null;
    }
}
