/*
 * Procedurally builds a layered 2D backdrop and redraws it every frame. Configure sizes the hill
 * buffers for the current theme, allocates tree slots and picks up skyline meshes. Reset then
 * regenerates the geometry in a fixed order: GenerateHills places the trees in _treeLayers, and
 * GenerateTrees merges them into one mesh. GenerateClutter scatters props along the ground into a
 * combined mesh. Awake must run before Configure, because it creates the meshes, render parameters
 * and private material copies that the later steps fill. LateUpdate draws every piece with an
 * identity transform, except the skyline, which is pushed back to skylineDepth.
 */
using UnityEngine;

public class Backdrop : MonoBehaviour
{
    /// <summary>
    /// Number of columns across each hill layer, one unit apart and centred on x = 0. It also sets
    /// the length of _treeFill and the range of clutter positions.
    /// </summary>
    [Header("Hill Geometry")]
    public int vertexCount;

    /// <summary>
    /// y value of every vertex on the flat bottom edge of each hill band.
    /// </summary>
    public float minimumHeight;

    /// <summary>
    /// Hill layer i sits at z = depthScale * (i + 1).
    /// </summary>
    public float depthScale;

    [Header("Hill Rendering")]
    public Material hillMaterial;

    /// <summary>
    /// Trees get a random vertical offset in treeOffset and are capped at treeOffsetMax. Each
    /// deeper layer raises them by treeOffsetLayer and enlarges them by treeScaleLayer.
    /// </summary>
    [Header("Tree Geometry")]
    public Vector2 treeOffset;

    public float treeOffsetMax;

    public float treeOffsetLayer;

    public float treeScaleLayer;

    [Header("Tree Rendering")]
    public Material treeMaterial;

    /// <summary>
    /// Clutter sits at clutterDepth plus each mesh's own depth offset, except a unique mesh added
    /// after the placement loop, which sits at clutterDepth exactly.
    /// </summary>
    [Header("Clutter Rendering")]
    public float clutterDepth;

    public Material clutterMaterial;

    [Header("Skyline Rendering")]
    public float skylineDepth;

    public Material skylineMaterial;
    public Material skylineGlowMaterial;

    /// <summary>
    /// Cached property ID, used to tint the private skyline material copy.
    /// </summary>
    private static readonly int _VarColor = Shader.PropertyToID("_Color");

    // ReSharper disable NotAccessedField.Local

    private World _world;

    // Hills

    private Mesh _hillMesh;

    private RenderParams _hillParams;

    private Vector3[] _hillVertices;

    private Vector3[] _hillNormals;

    private Color[] _hillColors;

    private int[] _hillIndices;

    // ReSharper restore NotAccessedField.Local

    // Trees

    private TreeLayer[] _treeLayers;

    /// <summary>
    /// One flag per hill column. The flags are cleared once per GenerateHills and shared by all
    /// layers, so a column claimed by a tree in one layer stays blocked in later layers.
    /// </summary>
    private bool[] _treeFill; // Forces a minimum tree separation

    private Mesh _treeMesh;

    private RenderParams _treeParams;

    // Clutter

    private ClutterEntry[] _clutterEntries;

    private Mesh _clutterMesh;

    private RenderParams _clutterParams;

    // Skyline

    private Material _skylineMaterial;

    private Material _skylineGlowMaterial;

    private Mesh _skylineMesh;

    private Mesh _skylineGlowMesh;

    private RenderParams _skylineParams;

    private RenderParams _skylineGlowParams;

    private Matrix4x4 _skylineGlowMatrix;

    private Matrix4x4 _skylineMatrix;

    /// <summary>
    /// rebuild is not read here, and no geometry is generated; Reset must follow to fill the
    /// buffers sized here.
    /// </summary>
    public void Configure(World world, bool rebuild)
    {
        var theme = world.CurrentTheme;
        _world = world;

        // Each layer has a top row and a bottom row of vertexCount points, with two triangles per
        // column gap. For example, 64 columns and 2 layers give 256 vertices and 63 * 6 * 2 = 756
        // indices.
        _hillVertices = new Vector3[vertexCount * 2 * theme.hillLayers];
        _hillNormals = new Vector3[vertexCount * 2 * theme.hillLayers];
        _hillColors = new Color[vertexCount * 2 * theme.hillLayers];
        _hillIndices = new int[(vertexCount - 1) * 2 * 3 * theme.hillLayers];

        // Tree slots are allocated only when both bounds of treeCount are positive; a null array
        // turns off tree generation, merging and drawing.
        if (theme.treeCount.x > 0 && theme.treeCount.y > 0)
            _treeLayers = new TreeLayer[theme.treeCount.y];
        else _treeLayers = null;

        if (theme.skylineMesh != null)
        {
            // The tint goes onto the copy made in Awake, so the shared material asset keeps its
            // color.
            _skylineMaterial.SetColor(_VarColor, theme.skylineColor);
            _skylineMesh = theme.skylineMesh;
            _skylineGlowMesh = theme.skylineGlowMesh;
            _skylineMatrix = Matrix4x4.TRS(new Vector3(0.0f, 0.0f, skylineDepth), Quaternion.identity, Vector3.one);
            _skylineGlowMatrix = Matrix4x4.TRS(new Vector3(0.0f, 0.0f, skylineDepth), Quaternion.identity, Vector3.one);
        }
        else
        {
            _skylineMesh = null;
            _skylineGlowMesh = null;
        }
    }

    /// <summary>
    /// GenerateHills must run before GenerateTrees, because it fills the tree slots that
    /// GenerateTrees merges.
    /// </summary>
    public void Reset()
    {
        GenerateHills(_world.CurrentTheme);
        GenerateTrees(_world.CurrentTheme);
        GenerateClutter(_world.CurrentTheme);
    }

    /// <summary>
    /// Walks the columns left to right, rolls at each one whether to place a prop, and merges the
    /// chosen meshes into _clutterMesh. At most clutterMax entries come from the loop, plus
    /// possibly one unique mesh appended afterwards.
    /// </summary>
    private void GenerateClutter(Theme theme)
    {
        var i = 0;
        var center = vertexCount / 2;
        // The chance to place grows by clutterIncrement at each column that is passed over. With
        // base 0.1 and increment 0.05, the odds go 10%, 15%, 20% and so on until a prop lands,
        // then drop back to the base.
        var placeChance = theme.clutterBase;

        // We sift through the meshes for a "unique" one to be placed at the back of the clutter
        MeshInfo unique = null;
        // When several meshes are marked unique, the last one in the list is used.
        for (var j = 0; j < theme.clutterMeshes.Length; j++)
            if (theme.clutterMeshes[j].unique)
                unique = theme.clutterMeshes[j];

        // We don't need to do this, but to avoid alloc later we just do it now
        if (_clutterEntries == null || theme.clutterMax >= _clutterEntries.Length)
            _clutterEntries = new ClutterEntry[theme.clutterMax];

        // placeUnique records whether the unique mesh has been placed; lastClassification keeps
        // the same classification from appearing twice in a row.
        var placeUnique = false;
        var lastClassification = -1;
        for (var j = 0; j < vertexCount; j++)
        {
            if (Random.value > placeChance)
            {
                placeChance += theme.clutterIncrement;
                continue;
            }

            // Column index becomes an x centred on zero; with 64 columns, x runs from -32 to 31.
            float x = j - center;
            MeshInfo info = null;

            // Do we need to place the unique one now?
            if (!placeUnique && unique != null && i + 1 == theme.clutterMax)
            {
                // The unique mesh takes the last slot of the loop, so it comes after every other
                // prop from the loop.
                info = unique;
                // Force the object to the minimum point, this is a bit crude but whatever
                if (x < info.minimum) x = info.minimum;
            }
            else
            {
                // Sample a random mesh
                info = theme.clutterMeshes[Random.Range(0, theme.clutterMeshes.Length)];
                // Redraws up to four times the mesh count while the pick needs more room than x
                // allows, is a second unique, or repeats the previous classification.
                var tries = theme.clutterMeshes.Length * 4;
                while ((info.minimum > x ||
                        (placeUnique && info.unique) ||
                        (lastClassification != -1 && info.classification == lastClassification)) &&
                       tries > 0)
                {
                    info = theme.clutterMeshes[Random.Range(0, theme.clutterMeshes.Length)];
                    tries--;
                }

                // When the tries run out, the first mesh that fits at x and is not a repeated
                // unique is taken, ignoring classification. If none fits, the last random pick
                // stays.
                if (tries == 0)
                {
                    for (var k = 0; k < theme.clutterMeshes.Length; k++)
                    {
                        var candidate = theme.clutterMeshes[k];
                        if (candidate.minimum > x) continue; // Can't be placed there
                        // Intentionally don't limit the classification
                        if (placeUnique && candidate.unique) continue; // Not allowed
                        info = candidate;
                        break;
                    }
                }

                lastClassification = info.classification;
            }

            // Any unique mesh placed through the random path also counts, so the final append is
            // skipped.
            placeUnique |= info.unique;

            _clutterEntries[i].mesh = info.mesh;
            _clutterEntries[i].position.x = x;
            _clutterEntries[i].position.y = 0;
            _clutterEntries[i].position.z = clutterDepth + info.depth;

            placeChance = theme.clutterBase; // Reset place chance

            // Skip ahead
            j += theme.clutterGap + info.size;

            // The skip adds to the loop's own increment, so after a size-3 prop with gap 2 the
            // next candidate column is j + 6.
            if (++i == theme.clutterMax)
                break;
        }

        if (!placeUnique && unique != null)
        {
            _clutterEntries[i].mesh = unique.mesh;
            // The fallback unique is centred just inside the right edge; with 64 columns and size
            // 4 it sits at x = 64 - 32 - 2 = 30.
            _clutterEntries[i].position.x = vertexCount - center - unique.size * 0.5f;
            _clutterEntries[i].position.y = 0.0f;
            _clutterEntries[i].position.z = clutterDepth;
            i++;
        }

        var infos = new CombineInstance[i];
        for (var j = 0; j < i; j++)
        {
            infos[j].mesh = _clutterEntries[j].mesh;
            infos[j].subMeshIndex = 0;
            infos[j].transform = Matrix4x4.TRS(_clutterEntries[j].position, Quaternion.identity, Vector3.one);
        }

        // Every entry keeps its own translation; CombineMeshes bakes these into one mesh that
        // replaces the previous contents.
        _clutterMesh.CombineMeshes(infos);
    }

    /// <summary>
    /// Merges every valid tree slot into one vertex-colored mesh. The first pass counts vertices
    /// and indices so that each buffer is allocated once at its exact size.
    /// </summary>
    private void GenerateTrees(Theme theme)
    {
        if (_treeLayers == null) return;

        // Initialize our pool of vertices
        var numVertices = 0;
        uint numIndices = 0;
        for (var i = 0; i < _treeLayers.Length; i++)
            if (_treeLayers[i].valid)
            {
                numVertices += _treeLayers[i].mesh.vertexCount;
                numIndices += _treeLayers[i].mesh.GetIndexCount(0);
            }

        var vertices = new Vector3[numVertices];
        var normals = new Vector3[numVertices];
        var colors = new Color[numVertices];
        var indices = new int[numIndices];

        // Combine our mesh instances
        var j = 0;
        var k = 0;
        for (var i = 0; i < _treeLayers.Length; i++)
            if (_treeLayers[i].valid)
            {
                var vert = _treeLayers[i].mesh.vertices;
                var col = _treeLayers[i].mesh.colors;
                var tris = _treeLayers[i].mesh.triangles;

                // Indices of each tree mesh are shifted by the number of vertices written before
                // it, so they point into the merged buffer.
                var vertexIndex = j;

                for (var l = 0; l < vert.Length; l++)
                {
                    vertices[j] = vert[l] * _treeLayers[i].scale + _treeLayers[i].position;
                    normals[j] = Vector3.back;
                    // The mesh's own colors are scaled by treeBlend and the slot's gradient color
                    // is added, then alpha is forced to opaque.
                    colors[j] = col[l] * theme.treeBlend + _treeLayers[i].color;
                    colors[j].a = 1.0f;
                    j++;
                }

                for (var l = 0; l < tris.Length; l++)
                {
                    indices[k] = tris[l] + vertexIndex;
                    k++;
                }
            }

        // Create a mesh from the processed data
        _treeMesh.Clear();
        _treeMesh.vertices = vertices;
        _treeMesh.normals = normals;
        _treeMesh.colors = colors;
        _treeMesh.triangles = indices;
    }

    private void GenerateHills(Theme theme)
    {
        // Invalidate trees
        if (_treeLayers != null)
            for (var i = 0; i < theme.treeCount.y; i++)
                _treeLayers[i].valid = false;

        // _treeFill has length vertexCount, so it must have been allocated in Awake with the same
        // vertexCount used here.
        for (var i = 0; i < vertexCount; i++)
            _treeFill[i] = false;

        var origin = vertexCount / 2;
        // The upper bound is exclusive, and placement stops at treeLimit - 1. treeIndex is not
        // reset per layer, so this cap counts trees from all layers together.
        var treeLimit = Random.Range(theme.treeCount.x, theme.treeCount.y);
        var indexCount = 0;
        var pointCount = 0;
        var treeIndex = 0;
        var last = 0.0f;
        for (var i = 0; i < theme.hillLayers; i++)
        {
            var scaleA = Random.Range(theme.hillA.x, theme.hillA.y);
            var scaleB = Random.Range(theme.hillB.x, theme.hillB.y);
            // Base height rises by hillScale with each layer, so later layers sit higher as well
            // as further back.
            var offset = Random.Range(theme.hillC.x, theme.hillC.y) + theme.hillScale * (i + 1);
            var shift = Random.Range(theme.hillD.x, theme.hillD.y);
            var slope = Random.Range(theme.hillE.x, theme.hillE.y);

            // The gradient position climbs 0.25–0.5 per layer, so layer 0 samples 0.25–0.5 and
            // layer 1 samples 0.5–1.0.
            last = Random.Range(last + 0.25f, last + 0.5f);

            var point = Vector3.zero;
            point.z = depthScale * (i + 1);

            var color = theme.hillGradient.Evaluate(last);

            for (var j = 0; j < vertexCount; j++)
            {
                point.x = j - origin;
                // Cosine ridge with a linear tilt. With A = 2, B = 0.1, shift = 0, slope = 0 and
                // offset = 5, x = 0 gives y = 7, and x = 10π gives y = 3.
                point.y = scaleA * Mathf.Cos(scaleB * (point.x - shift)) * (1 + slope * point.x) + offset;

                _hillVertices[pointCount] = point;
                _hillNormals[pointCount] = Vector3.back;
                _hillColors[pointCount] = color;

                // We try to fill gaps in the "terrain" with objects
                if (j > theme.treeGap && j < vertexCount - theme.treeGap)
                {
                    // Place a tree?
                    if (_treeLayers != null && treeIndex < treeLimit - 1)
                    {
                        // Columns strictly more than treeGap from each end are the only ones
                        // allowed, so the buffer j ± treeGap stays inside _treeFill.
                        if (!_treeFill[j] && Random.value < theme.treeProbability)
                        {
                            // Force an empty buffer
                            for (var k = -theme.treeGap; k <= theme.treeGap; k++)
                                _treeFill[k + j] = true;

                            var choice = Random.Range(0, theme.treeMeshes.Length);
                            _treeLayers[treeIndex].mesh = theme.treeMeshes[choice];

                            _treeLayers[treeIndex].color = theme.treeGradient.Evaluate(last);
                            _treeLayers[treeIndex].scale = Random.Range(theme.treeScale.x, theme.treeScale.y);
                            _treeLayers[treeIndex].scale += i * treeScaleLayer;
                            _treeLayers[treeIndex].position.x = point.x;
                            // The y offset is clamped to treeOffsetMax, then raised per layer,
                            // then clamped again so the tree never sits above the hill surface at
                            // that column.
                            _treeLayers[treeIndex].position.y = point.y + Random.Range(treeOffset.x, treeOffset.y);

                            if (_treeLayers[treeIndex].position.y > treeOffsetMax)
                                _treeLayers[treeIndex].position.y = treeOffsetMax;
                            _treeLayers[treeIndex].position.y += i * treeOffsetLayer;

                            if (_treeLayers[treeIndex].position.y > point.y)
                                _treeLayers[treeIndex].position.y = point.y;
                            // One unit behind the hill surface it stands on.
                            _treeLayers[treeIndex].position.z = point.z + 1.0f;

                            _treeLayers[treeIndex].valid = true;
                            treeIndex++;
                        }
                    }
                }

                pointCount++;
            }

            // Build lower bound
            for (var j = 0; j < vertexCount; j++)
            {
                // The bottom row repeats the same x values at minimumHeight, so each layer forms a
                // closed band.
                point.x = j - origin;
                point.y = minimumHeight;

                _hillVertices[pointCount] = point;
                _hillNormals[pointCount] = Vector3.back;
                _hillColors[pointCount] = color;
                pointCount++;
            }

            // Each layer occupies a block of 2 * vertexCount vertices: the top row first, then the
            // bottom row.
            var index = i * vertexCount * 2;
            // Each column gap gets two triangles, top j / top j+1 / bottom j and top j+1 / bottom
            // j+1 / bottom j, which fill the strip between the two rows.
            for (var j = 0; j < vertexCount - 1; j++)
            {
                _hillIndices[indexCount++] = index + j;
                _hillIndices[indexCount++] = index + j + 1;
                _hillIndices[indexCount++] = index + j + vertexCount;
                _hillIndices[indexCount++] = index + j + 1;
                _hillIndices[indexCount++] = index + j + 1 + vertexCount;
                _hillIndices[indexCount++] = index + j + vertexCount;
            }
        }

        // Build mesh
        _hillMesh.Clear();
        _hillMesh.vertices = _hillVertices;
        _hillMesh.normals = _hillNormals;
        _hillMesh.colors = _hillColors;
        _hillMesh.triangles = _hillIndices;
    }

    /// <summary>
    /// A placed tree from GenerateHills. valid tells GenerateTrees whether to merge the slot.
    /// </summary>
    private struct TreeLayer
    {
        public Mesh mesh;
        public Vector3 position;
        public Color color;
        public float scale;
        public bool valid;
    }

    /// <summary>
    /// One chosen clutter mesh and its translation before merging.
    /// </summary>
    private struct ClutterEntry
    {
        public Vector3 position;
        public Mesh mesh;
    }

    // ------------------------------------------ Unity ------------------------------------------

    private void LateUpdate()
    {
        // All of these CAN be static, but this implementation allows dynamically updating the meshes (probably not
        // going to be used, but it's nice to have).

        /* Clutter */
        Graphics.RenderMesh(ref _clutterParams, _clutterMesh, 0, Matrix4x4.identity);

        /* Hills */
        Graphics.RenderMesh(ref _hillParams, _hillMesh, 0, Matrix4x4.identity);

        /* Tree */
        if (_treeLayers != null) Graphics.RenderMesh(ref _treeParams, _treeMesh, 0, Matrix4x4.identity);

        /* Skyline */
        if (_skylineMesh != null) Graphics.RenderMesh(ref _skylineParams, _skylineMesh, 0, _skylineMatrix);

        // The glow mesh is drawn after the skyline with its own material copy, at the same depth.
        if (_skylineGlowMesh != null)
            Graphics.RenderMesh(ref _skylineGlowParams, _skylineGlowMesh, 0, _skylineGlowMatrix);
    }

    /// <summary>
    /// Creates the meshes and render parameters that Configure, Reset and LateUpdate rely on. The
    /// skyline materials are copied here so later tint changes affect only this component.
    /// </summary>
    private void Awake()
    {
        /* Instance Hill */

        _hillMesh = new Mesh();
        _hillParams = new RenderParams(hillMaterial);
        _hillParams.receiveShadows = false;
        _hillParams.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

        /* Instance Tree */

        _treeFill = new bool[vertexCount];
        _treeMesh = new Mesh();
        _treeParams = new RenderParams(treeMaterial);
        _treeParams.receiveShadows = false;
        _treeParams.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

        /* Instance Clutter */

        _clutterMesh = new Mesh();
        _clutterParams = new RenderParams(clutterMaterial);
        // Clutter is the only layer that receives shadows; no layer casts them.
        _clutterParams.receiveShadows = true;
        _clutterParams.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

        /* Instance Skyline */

        _skylineMaterial = new Material(skylineMaterial);
        _skylineGlowMaterial = new Material(skylineGlowMaterial);
        _skylineMesh = null;
        _skylineGlowMesh = null;
        _skylineParams = new RenderParams(_skylineMaterial);
        _skylineParams.receiveShadows = false;
        _skylineParams.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;

        _skylineGlowParams = new RenderParams(_skylineGlowMaterial);
        _skylineGlowParams.receiveShadows = false;
        _skylineGlowParams.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
    }

    /// <summary>
    /// Destroys only the meshes and material copies created in Awake; skyline meshes come from the
    /// theme and are left alone.
    /// </summary>
    private void OnDestroy()
    {
        if (_hillMesh != null) Destroy(_hillMesh);
        if (_treeMesh != null) Destroy(_treeMesh);
        if (_clutterMesh != null) Destroy(_clutterMesh);

        if (_skylineMaterial != null) Destroy(_skylineMaterial);
        if (_skylineGlowMaterial != null) Destroy(_skylineGlowMaterial);
    }
}
