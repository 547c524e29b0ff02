/*
 * Keeps the puddles and walls on the field. A nut that shatters, or a critter knocked out with the
 * PaperStraw, asks for an obstacle at an x position; it is only laid when the player holds an
 * upgrade that brings that kind of obstacle, and that upgrade's ObstacleUpgrade entry gives its
 * mesh, how long it stays and how wide it is. Critters ask CheckObstacle as they move: puddles slow
 * them down to a bounded speed and walls knock them back with knockbackSpeed, which decays by
 * knockbackDecay. AddGlobalSlow covers the whole field in a puddle for a while. Obstacles are not
 * saved, so Reset and Reload both start with a clear field.
 */
using System.Collections.Generic;
using UnityEngine;

public class Obstacles : MonoBehaviour
{
    private struct Obstacle
    {
        public ObstacleType type;
        public float position;
        public float width;
        public float remaining;
        public Mesh mesh;
    }

    // ------------------------------------------ private ------------------------------------------

    private World _world;
    private readonly List<Obstacle> _obstacles = new List<Obstacle>();
    private float _globalSlow;
    private RenderParams _renderParams;

    // ------------------------------------------ public ------------------------------------------

    [Header("Upgrades")]
    public ObstacleUpgrade[] puddleUpgrades;
    public ObstacleUpgrade[] wallUpgrades;

    [Header("Effects")]
    public float knockbackSpeed = 4.0f;
    public float knockbackDecay = 8.0f;
    /// <summary>
    /// Fraction of a critter's speed taken away while it stands in a puddle.
    /// </summary>
    public float puddleSlow = 0.5f;
    public float puddleMaxSpeed = 1.0f;

    [Header("Render")]
    public Material material;
    public float height = 0.0f;
    public float depth = 0.0f;

    public void Configure(World world, bool rebuild_inplace)
    {
        _world = world;
        if (material != null)
            _renderParams = new RenderParams(material);
    }

    public void Reset(uint seed)
    {
        _obstacles.Clear();
        _globalSlow = 0.0f;
    }

    public void Reload(uint seed)
    {
        Reset(seed);
    }

    /// <summary>
    /// Lays an obstacle centred at x when a held upgrade brings that kind; the last held entry of
    /// the list wins.
    /// </summary>
    public bool SpawnObstacle(ObstacleType type, float x)
    {
        ObstacleUpgrade[] upgrades = type == ObstacleType.Puddle ? puddleUpgrades : wallUpgrades;
        if (upgrades == null || _world == null)
            return false;

        int found = -1;
        for (int i = 0; i < upgrades.Length; i++)
        {
            if (_world.HasUpgrade(upgrades[i].type))
                found = i;
        }
        if (found < 0)
            return false;

        _obstacles.Add(new Obstacle
        {
            type = type,
            position = x,
            width = upgrades[found].scale,
            remaining = upgrades[found].duration,
            mesh = upgrades[found].mesh
        });
        return true;
    }

    public bool CheckObstacle(ObstacleType type, float x)
    {
        if (type == ObstacleType.Puddle && _globalSlow > 0.0f)
            return true;
        foreach (Obstacle obstacle in _obstacles)
        {
            if (obstacle.type == type && Mathf.Abs(x - obstacle.position) <= obstacle.width * 0.5f)
                return true;
        }
        return false;
    }

    /// <summary>
    /// True when x stands between two walls, one on each side.
    /// </summary>
    public bool CheckSandwich(float x)
    {
        bool behind = false;
        bool ahead = false;
        foreach (Obstacle obstacle in _obstacles)
        {
            if (obstacle.type != ObstacleType.Wall)
                continue;
            behind |= obstacle.position < x;
            ahead |= obstacle.position > x;
        }
        return behind && ahead;
    }

    public void AddGlobalSlow(float seconds)
    {
        _globalSlow += seconds;
    }

    // ------------------------------------------ Unity ------------------------------------------

    private void Update()
    {
        if (_world == null || _world.State != WorldState.Playing)
            return;

        _globalSlow = Mathf.Max(0.0f, _globalSlow - Time.deltaTime);
        for (int i = _obstacles.Count - 1; i >= 0; i--)
        {
            Obstacle obstacle = _obstacles[i];
            obstacle.remaining -= Time.deltaTime;
            if (obstacle.remaining <= 0.0f)
            {
                _obstacles.RemoveAt(i);
                continue;
            }
            _obstacles[i] = obstacle;
            if (obstacle.mesh != null && material != null)
            {
                Matrix4x4 matrix = Matrix4x4.TRS(new Vector3(obstacle.position, height, depth), Quaternion.identity,
                    Vector3.one * obstacle.width);
                Graphics.RenderMesh(_renderParams, obstacle.mesh, 0, matrix);
            }
        }
    }
}
