/*
 * Plain serialized containers edited in the inspector: a game mode's labels, mechanics switches,
 * and nut, powerup and leaderboard tuning, plus the clutter mesh entry type.
 */
using UnityEngine;
using System;

/// <summary>
/// Element type of Theme.clutterMeshes.
/// </summary>
[Serializable]
public class MeshInfo
{
    public Mesh mesh;
    public int size;
    public int classification;
    public float minimum;
    public float depth;
    public bool unique;
}

[Serializable]
public class GameMode
{
    [Header("Info")]
    public GameModeType type;

    public string name;
    public string label;

    public string description;

    [Header("Graphics")]
    public Sprite[] previews;

    [Header("Mechanics")]
    public bool enableMoney;
    public bool enableRounds;

    [Header("Nuts")]
    public NutProbability[] nutProbabilities;

    [Header("Powerups")]
    public Vector2 powerupSpawnX;
    public Vector2 powerupSpawnY;
    public Vector2 powerupSpawnTimeout;
    public Vector2 powerupSpawnIncrease;

    public Vector2 powerupGoldTimeout;
    public float powerupGoldDistribution;
    public int powerupGoldMaxBonus = 0;
    public PowerupProbability[] powerupProbabilities;

    [Header("Leaderboards")]
    public string[] leaderboardNames;
}
