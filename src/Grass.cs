/*
 * Draws one foliage type, grass or flowers, as a single instanced batch of randomly clustered
 * meshes. Configure takes the instance count from the theme, scales it by the quality and platform
 * tables, allocates the matrix and color arrays, and picks the mesh and material. Reset then fills
 * those arrays through Generate, and LateUpdate draws them every frame. Awake must run before
 * Configure, because Configure reads the settings Awake caches.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class Grass : MonoBehaviour
{
    [Header("Geometry")]
    public float width;
    public Vector2 rotation;
    public float zDepth;

    [Header("Render")]
    public Material materialNormal;
    public Material materialLow;
    public Mesh[] mesh;

    /// <summary>
    /// These tables are indexed by quality level, so each needs one entry per level. The same holds
    /// for the mesh array and the two cluster tables.
    /// </summary>
    public float[] qualityScale;
    public float[] qualityScaleMobile;

    public float[] clusterSizeScale;
    public float[] clusterRadiusScale;

    private Settings _settings;
    private World _world;

    private Matrix4x4[] _transforms;
    private Vector4[] _colors;

    private RenderParams _renderParams;
    private MaterialPropertyBlock _materialProperties;
    private Mesh _mesh;
    private int _foliageCount;

    static readonly int _VarColor = Shader.PropertyToID("_Color");
    static readonly int _VarColors = Shader.PropertyToID("_Colors");

    public void Configure(World world, FoliageType type, bool rebuild)
    {
        _world = world;

        // Determine max number of foliage objects in scene from theme and quality setting
        if (type == FoliageType.Grass)
        {
            _foliageCount = world.CurrentTheme.grassCount;
        }
        else
        {
            _foliageCount = world.CurrentTheme.flowerCount;
        }
        QualityLevel quality = _settings.RenderQuality;
        float factor = qualityScale[(int)quality];
        if (Platform.IsMobilePlatform())
        {
            factor = qualityScaleMobile[(int)quality];
        }
        // Truncated toward zero: a count of 400 with factor 0.35 gives 140. A result of 0 skips
        // allocation, and Generate and LateUpdate then do nothing.
        _foliageCount = (int)(_foliageCount * factor);

        // Allocate rendering data
        if (_foliageCount != 0)
        {
            _materialProperties = new MaterialPropertyBlock();
            _renderParams.matProps = _materialProperties;
            // Matrices stay zero until Reset runs Generate, so every Configure needs a following
            // Reset before foliage shows.
            _transforms = new Matrix4x4[_foliageCount];
            _colors = new Vector4[_foliageCount];

            _mesh = mesh[(int)quality];
            if (quality == QualityLevel.Low)
            {
                _renderParams.material = materialLow;
            }
            else
            {
                _renderParams.material = materialNormal;
            }
        }
    }

    public void Reset(FoliageType type)
    {
        Generate(_world.CurrentTheme, type);
    }

    private void Generate(Theme theme, FoliageType type)
    {
        if (_foliageCount <= 0)
        {
            return;
        }

        QualityLevel quality = _settings.RenderQuality;

        Vector3 center = transform.position;
        Vector3 scale = Vector3.one;
        int i = 0;
        while (i < _foliageCount)
        {
            // Each cluster gets a new random x center in [-width, width]; y stays at this object's
            // height.
            center.x = Random.Range(-width, width);

            // Generate color and cluster info for this patch of foliage
            int colorIndex = Random.Range(0, theme.grassColors.Length);
            int numInCluster = 0;
            float clusterRadius = 0f;
            if (type == FoliageType.Grass)
            {
                // These use the integer Random.Range, which excludes the upper bound, so a size of
                // (3, 6) yields 3 to 5. The grass radius is an integer range too, while the flower
                // radius is a float range.
                numInCluster = Random.Range(theme.grassClusterSize.x, theme.grassClusterSize.y);
                clusterRadius = Random.Range(theme.grassClusterRadius.x, theme.grassClusterRadius.y);
            }
            else
            {
                numInCluster = Random.Range(theme.flowerClusterSize.x, theme.flowerClusterSize.y);
                clusterRadius = Random.Range(theme.flowerClusterRadius.x, theme.flowerClusterRadius.y);
            }
            // Quality scales the cluster: 5 items at 0.5 become 2. A result of 0 is raised to 1,
            // so every cluster places something.
            numInCluster = (int)(numInCluster * clusterSizeScale[(int)quality]);
            if (numInCluster <= 0)
            {
                numInCluster = 1;
            }
            clusterRadius *= clusterRadiusScale[(int)quality];

            // Add number of allowed clumps to this batch
            if (type == FoliageType.Grass)
            {
                scale.y = Random.Range(theme.grassClusterStretch.x, theme.grassClusterStretch.y);
            }
            else
            {
                scale.y = Random.Range(theme.flowerClusterStretch.x, theme.flowerClusterStretch.y);
            }
            // The cluster is cut short once the total count is reached, so the last cluster may be
            // partial.
            while (numInCluster-- > 0 && i < _foliageCount)
            {
                // Randomize size, center of clump based on theme parameters
                float distanceFromCenter = clusterRadius * Mathf.Sqrt(Random.value);
                // The square root of the distance spreads points evenly over a disc's area. Only
                // the x part of the offset is applied, because z is set from depth below.
                float angle = Random.value * Mathf.PI * 2.0f;
                Vector3 position = center;
                position.x += distanceFromCenter * Mathf.Cos(angle);
                position.z = transform.position.z + zDepth;

                // Calculate position and scale before adding to transform cache
                // This is a little clunky, but allows this method to calc params
                // in theme independent way
                float pScale = 0f;
                if (type == FoliageType.Grass)
                {
                    pScale = Random.Range(theme.grassScale.x, theme.grassScale.y);
                    // Bigger items sit further back in z: with grassScale (0.5, 1.5), an item of
                    // scale 1.0 moves 1.0 deeper.
                    position.z += (pScale - theme.grassScale.x) * 2f;
                }
                else
                {
                    pScale = Random.Range(theme.flowerScale.x, theme.flowerScale.y);
                    position.z += (pScale - theme.flowerScale.x) * 2f;
                }
                float pRotate = Random.Range(rotation.x, rotation.y);
                _transforms[i] = Matrix4x4.TRS(position, 
                    Quaternion.AngleAxis(pRotate, Vector3.forward),
                    scale * pScale);

                // Set material property from color gen.
                _colors[i] = theme.grassColors[colorIndex];
                ++i;
            }
        }

        // Flowers also set one shared _Color. Both types take per-instance colors from
        // grassColors, with one color for all items of a cluster.
        if (type == FoliageType.Flower)
        {
            _materialProperties.SetColor(_VarColor, theme.flowerColor);
        }
        _materialProperties.SetVectorArray(_VarColors, _colors);
    }

    private void LateUpdate()
    {
        if (_foliageCount > 0)
        {
            // Draws all instances in one call per frame from the arrays Generate filled.
            Graphics.RenderMeshInstanced(_renderParams, _mesh, 0, _transforms);
        }
    }

    private void Awake()
    {
        // Starts with the normal material and shadow casting; Configure replaces the material per
        // quality level.
        _renderParams = new RenderParams(materialNormal);
        _renderParams.shadowCastingMode = ShadowCastingMode.On;
        _renderParams.layer = gameObject.layer;
        _settings = Settings.Instance;

    }
}
