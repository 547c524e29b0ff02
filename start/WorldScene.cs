/*
 * The world of each scene: World with its gameplay components, modes, upgrades and themes, and
 * the critter, nut and powerup prefabs they instantiate.
 */
using UnityEngine;

public static partial class Scenes
{
    static World BuildWorld(WorldType type, Transform canvas)
    {
        var world = new GameObject("World").AddComponent<World>();
        world.type = type;
        return world;
    }
}
