/*
 * Holds one visual theme's tuning, set in the inspector: colors, hills, trees, foliage, clutter,
 * clouds and critter accessories. Its methods pick random accessory meshes and cover sprites. The
 * accessory pickers take the chosen index by ref, so a caller can keep it and get the same mesh
 * back later without rolling again.
 */
using UnityEngine;
using System;
using Random = UnityEngine.Random;

[Serializable]
public class Theme
{
    [Header("Info")]
    public ThemeType type;
    public string name;
    public ThemeWeatherType weather;
    public Sprite[] covers;
    public bool bloom;
    public bool enabled;

    [Header("Colors")]
    public Color skyColor;
    public Color skylineColor;
    public Gradient cloudGradient;
    public Gradient hillGradient;
    public Gradient treeGradient;
    public Color[] grassColors;
    public Color flowerColor;
    public Color groundTopColor;
    public Color groundBottomColor;
    public float sunTemperature;
    public float sunIntensity;

    [Header("Hills")]
    public Vector2 hillA;
    public Vector2 hillB;
    public Vector2 hillC;
    public Vector2 hillD;
    public Vector2 hillE;
    public float hillScale;
    public int hillLayers;

    [Header("Trees")]
    public Mesh[] treeMeshes;
    public Vector2Int treeCount;
    public Vector2 treeScale;
    public float treeProbability;
    public int treeGap;
    public float treeBlend;

    [Header("Foliage")]
    public int grassCount;
    public Vector2 grassScale;
    public Vector2Int grassClusterSize;
    public Vector2Int grassClusterRadius;
    public Vector2 grassClusterStretch;
    public int flowerCount;
    public Vector2 flowerScale;
    public Vector2Int flowerClusterSize;
    public Vector2 flowerClusterRadius;
    public Vector2 flowerClusterStretch;

    [Header("Clutter")]
    public int clutterMax;
    public float clutterBase;
    public float clutterIncrement;
    public int clutterGap;
    public MeshInfo[] clutterMeshes;

    [Header("Skyline")]
    public Mesh skylineMesh;
    public Mesh skylineGlowMesh;

    [Header("Clouds")]
    public int cloudCount;
    public Vector2 cloudSpeed;
    public Vector2 cloudScale;
    public Vector2 cloudRange;

    [Header("Critters")]
    public Mesh[] critterHatMeshes;
    public float critterHatProbability;
    public Mesh[] critterScarfMeshes;
    public float critterScarfProbability;
    public Mesh[] critterBootMeshes;
    public float critterBootProbability;
    public Mesh[] critterGoggleMeshes;

    [Header("Slingshot")]
    public Mesh stumpMesh;

    /// <summary>
    /// Rolls only when asked, or when the stored index is out of range for this theme's list, such
    /// as one kept from a theme with more hats. The roll gives a hat with chance
    /// critterHatProbability (0.3 gives a hat about 30% of the time) and otherwise stores -1. A
    /// negative index without a roll returns null.
    /// </summary>
    public Mesh CritterHatMesh(ref int index, bool randomize)
    {
        if (randomize || index >= critterHatMeshes.Length)
        {
            // An empty list always gives -1, so it is never indexed.
            if (Random.value >= critterHatProbability || critterHatMeshes.Length == 0)
            {
                index = -1;
            }
            else
            {
                index = Random.Range(0, critterHatMeshes.Length);
            }
        }
        if (index >= 0)
        {
            return critterHatMeshes[index];
        }
        return null;
    }

    /// <summary>
    /// Same scheme as CritterHatMesh, using the scarf list and its probability.
    /// </summary>
    public Mesh CritterScarfMesh(ref int index, bool randomize)
    {
        if (randomize || index >= critterScarfMeshes.Length)
        {
            if (Random.value >= critterScarfProbability || critterScarfMeshes.Length == 0)
            {
                index = -1;
            }
            else
            {
                index = Random.Range(0, critterScarfMeshes.Length);
            }
        }
        if (index >= 0)
        {
            return critterScarfMeshes[index];
        }
        return null;
    }

    /// <summary>
    /// Same scheme as CritterHatMesh, using the boot list and its probability.
    /// </summary>
    public Mesh CritterBootMesh(ref int index, bool randomize)
    {
        if (randomize || index >= critterBootMeshes.Length)
        {
            if (Random.value >= critterBootProbability || critterBootMeshes.Length == 0)
            {
                index = -1;
            }
            else
            {
                index = Random.Range(0, critterBootMeshes.Length);
            }
        }
        if (index >= 0)
        {
            return critterBootMeshes[index];
        }
        return null;
    }

    /// <summary>
    /// Same scheme as the other pickers, but with a fixed 0.5 chance instead of a theme field.
    /// </summary>
    public Mesh CritterGoggleMesh(ref int index, bool randomize)
    {
        if (randomize || index >= critterGoggleMeshes.Length)
        {
            if (Random.value >= 0.5f || critterGoggleMeshes.Length == 0)
            {
                index = -1;
            }
            else
            {
                index = Random.Range(0, critterGoggleMeshes.Length);
            }
        }
        if (index >= 0)
        {
            return critterGoggleMeshes[index];
        }
        return null;
    }

    /// <summary>
    /// covers needs at least one sprite; the integer Random.Range picks any index from 0 to Length
    /// - 1.
    /// </summary>
    public Sprite Cover()
    {
        return covers[Random.Range(0, covers.Length)];
    }
}
