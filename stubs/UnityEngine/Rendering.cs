// Stand-in for Unity's rendering types (UnityEngine Mesh, Material, Shader, Graphics, RenderParams,
// MaterialPropertyBlock, MeshFilter, Renderer, MeshRenderer, LineRenderer, Light, Camera, Canvas,
// Sprite, Gradient, Animator, ParticleSystem; UnityEngine.Rendering ShadowCastingMode, Volume,
// VolumeProfile, VolumeComponent; UnityEngine.Rendering.Universal Bloom). There is no renderer:
// these keep the values they are given. Mesh keeps its buffers and CombineMeshes merges them for
// real; Gradient.Evaluate interpolates its keys.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Mesh : Object
    {
        private Vector3[] _vertices = new Vector3[0];
        private Vector3[] _normals = new Vector3[0];
        private Color[] _colors = new Color[0];
        private int[] _triangles = new int[0];

        // Getters hand out copies and setters take copies, as Unity's do.
        public Vector3[] vertices { get { return (Vector3[])_vertices.Clone(); } set { _vertices = (Vector3[])value.Clone(); } }
        public Vector3[] normals { get { return (Vector3[])_normals.Clone(); } set { _normals = (Vector3[])value.Clone(); } }
        public Color[] colors { get { return (Color[])_colors.Clone(); } set { _colors = (Color[])value.Clone(); } }
        public int[] triangles { get { return (int[])_triangles.Clone(); } set { _triangles = (int[])value.Clone(); } }
        public int vertexCount { get { return _vertices.Length; } }

        /// <summary>
        /// The submesh argument is ignored in this stub and the count of every index is returned,
        /// whereas Unity returns the index count of the named submesh only.
        /// </summary>
        public uint GetIndexCount(int submesh) { return (uint)_triangles.Length; }

        public void Clear()
        {
            _vertices = new Vector3[0];
            _normals = new Vector3[0];
            _colors = new Color[0];
            _triangles = new int[0];
        }

        // Replaces this mesh with the given meshes, each moved by its matrix, indices shifted to
        // the merged vertex buffer. Normals and colors are kept when any part has them (parts
        // without get zero normals and white).
        public void CombineMeshes(CombineInstance[] combine)
        {
            var verts = new List<Vector3>();
            var norms = new List<Vector3>();
            var cols = new List<Color>();
            var tris = new List<int>();
            bool hasNormals = false, hasColors = false;
            foreach (var c in combine)
            {
                if (c.mesh == null) continue;
                hasNormals |= c.mesh._normals.Length > 0;
                hasColors |= c.mesh._colors.Length > 0;
            }
            foreach (var c in combine)
            {
                Mesh m = c.mesh;
                if (m == null) continue;
                int offset = verts.Count;
                for (int i = 0; i < m._vertices.Length; i++)
                {
                    verts.Add(c.transform.MultiplyPoint3x4(m._vertices[i]));
                    if (hasNormals)
                        norms.Add(i < m._normals.Length ? c.transform.MultiplyVector(m._normals[i]).normalized : Vector3.zero);
                    if (hasColors)
                        cols.Add(i < m._colors.Length ? m._colors[i] : Color.white);
                }
                // This stub takes every triangle of each mesh and never reads subMeshIndex,
                // whereas Unity combines only the submesh that subMeshIndex names.
                foreach (int t in m._triangles) tris.Add(t + offset);
            }
            _vertices = verts.ToArray();
            _normals = norms.ToArray();
            _colors = cols.ToArray();
            _triangles = tris.ToArray();
        }
    }

    public struct CombineInstance
    {
        public Mesh mesh;
        public int subMeshIndex;
        public Matrix4x4 transform;
    }

    public class Shader : Object
    {
        private static readonly Dictionary<string, int> _ids = new Dictionary<string, int>();

        public static int PropertyToID(string name)
        {
            if (!_ids.TryGetValue(name, out int id))
            {
                id = _ids.Count + 1;
                _ids[name] = id;
            }
            return id;
        }

        /// <summary>
        /// This stub always returns a new Shader with the given name, so an unknown name never
        /// gives null, unlike Unity's Find, which returns null for a shader it cannot find.
        /// </summary>
        public static Shader Find(string name) { return new Shader { name = name }; }
    }

    public class Material : Object
    {
        private readonly Dictionary<int, Color> _colors = new Dictionary<int, Color>();
        private readonly Dictionary<int, float> _floats = new Dictionary<int, float>();

        public Shader shader;

        public Material(Shader shader) { this.shader = shader; }

        // Copies the shader and property values of the source.
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            foreach (var kv in source._colors) _colors[kv.Key] = kv.Value;
            foreach (var kv in source._floats) _floats[kv.Key] = kv.Value;
        }

        public void SetColor(int nameID, Color value) { _colors[nameID] = value; }
        public Color GetColor(int nameID) { return _colors.TryGetValue(nameID, out Color c) ? c : default(Color); }
        public void SetFloat(int nameID, float value) { _floats[nameID] = value; }
        public float GetFloat(int nameID) { return _floats.TryGetValue(nameID, out float f) ? f : 0f; }
    }

    public class MaterialPropertyBlock
    {
        private readonly Dictionary<int, Color> _colors = new Dictionary<int, Color>();
        private readonly Dictionary<int, Vector4[]> _vectorArrays = new Dictionary<int, Vector4[]>();

        public void SetColor(int nameID, Color value) { _colors[nameID] = value; }
        public Color GetColor(int nameID) { return _colors.TryGetValue(nameID, out Color c) ? c : default(Color); }
        public void SetVectorArray(int nameID, Vector4[] values) { _vectorArrays[nameID] = (Vector4[])values.Clone(); }
        public Vector4[] GetVectorArray(int nameID) { return _vectorArrays.TryGetValue(nameID, out Vector4[] v) ? v : null; }
    }

    public struct RenderParams
    {
        public Material material;
        public MaterialPropertyBlock matProps;
        public Rendering.ShadowCastingMode shadowCastingMode;
        public bool receiveShadows;
        public int layer;

        public RenderParams(Material mat)
        {
            material = mat;
            matProps = null;
            shadowCastingMode = Rendering.ShadowCastingMode.On;
            receiveShadows = true;
            layer = 0;
        }
    }

    // Draw calls: nothing is drawn here.
    public static class Graphics
    {
        public static void RenderMesh(in RenderParams rparams, Mesh mesh, int submeshIndex, Matrix4x4 objectToWorld, Matrix4x4? prevObjectToWorld = null) { }
        public static void RenderMeshInstanced(in RenderParams rparams, Mesh mesh, int submeshIndex, Matrix4x4[] instanceData, int instanceCount = -1, int startInstance = 0) { }
    }

    public class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class Renderer : Component
    {
        public Material sharedMaterial;
    }

    public class MeshRenderer : Renderer { }

    public class LineRenderer : Renderer
    {
        private Vector3[] _positions = new Vector3[0];

        public int positionCount
        {
            get { return _positions.Length; }
            set
            {
                var resized = new Vector3[value];
                Array.Copy(_positions, resized, Math.Min(value, _positions.Length));
                _positions = resized;
            }
        }

        // Sets as many positions as both positionCount and the array allow.
        public void SetPositions(Vector3[] positions)
        {
            var copy = (Vector3[])_positions.Clone();
            Array.Copy(positions, copy, Math.Min(positions.Length, copy.Length));
            _positions = copy;
        }

        public Vector3 GetPosition(int index) { return _positions[index]; }
    }

    public class Light : Behaviour
    {
        public float intensity = 1f;
        public float colorTemperature = 6570f;
        public bool useColorTemperature;
    }

    public class Camera : Behaviour
    {
        public float orthographicSize = 5f;
        public Color backgroundColor;

        // The first enabled camera on an active object tagged MainCamera.
        public static Camera main
        {
            get
            {
                foreach (GameObject go in Engine.AllObjects)
                {
                    if (!go.activeInHierarchy || go.tag != "MainCamera") continue;
                    foreach (Camera cam in go.GetComponents<Camera>())
                        if (cam.enabled) return cam;
                }
                return null;
            }
        }
    }

    public class Canvas : Behaviour
    {
        public float scaleFactor = 1f;

        /// <summary>
        /// Does nothing in this stub, whereas Unity brings all canvases up to date here.
        /// </summary>
        public static void ForceUpdateCanvases() { }
    }

    public class Sprite : Object { }

    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    public class Gradient
    {
        private GradientColorKey[] _colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        private GradientAlphaKey[] _alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientColorKey[] colorKeys
        {
            get { return (GradientColorKey[])_colorKeys.Clone(); }
            set { _colorKeys = (GradientColorKey[])value.Clone(); Array.Sort(_colorKeys, (a, b) => a.time.CompareTo(b.time)); }
        }

        public GradientAlphaKey[] alphaKeys
        {
            get { return (GradientAlphaKey[])_alphaKeys.Clone(); }
            set { _alphaKeys = (GradientAlphaKey[])value.Clone(); Array.Sort(_alphaKeys, (a, b) => a.time.CompareTo(b.time)); }
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        // Colour and alpha are each interpolated linearly between the keys around time, and held
        // at the first/last key outside them.
        public Color Evaluate(float time)
        {
            Color rgb = Color.white;
            int n = _colorKeys.Length;
            if (n > 0)
            {
                rgb = _colorKeys[n - 1].color;
                if (time <= _colorKeys[0].time) rgb = _colorKeys[0].color;
                else
                    for (int i = 1; i < n; i++)
                        if (time <= _colorKeys[i].time)
                        {
                            GradientColorKey a = _colorKeys[i - 1], b = _colorKeys[i];
                            float t = b.time > a.time ? (time - a.time) / (b.time - a.time) : 1f;
                            rgb = Color.Lerp(a.color, b.color, t);
                            break;
                        }
            }
            float alpha = 1f;
            n = _alphaKeys.Length;
            if (n > 0)
            {
                alpha = _alphaKeys[n - 1].alpha;
                if (time <= _alphaKeys[0].time) alpha = _alphaKeys[0].alpha;
                else
                    for (int i = 1; i < n; i++)
                        if (time <= _alphaKeys[i].time)
                        {
                            GradientAlphaKey a = _alphaKeys[i - 1], b = _alphaKeys[i];
                            float t = b.time > a.time ? (time - a.time) / (b.time - a.time) : 1f;
                            alpha = a.alpha + (b.alpha - a.alpha) * t;
                            break;
                        }
            }
            return new Color(rgb.r, rgb.g, rgb.b, alpha);
        }
    }

    public class Animator : Behaviour
    {
        public float speed = 1f;

        // Stand-in only: the hash of the state last passed to Play.
        public int playedStateHash { get; private set; }

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            playedStateHash = stateNameHash;
        }

        // A fixed hash of the name (FNV-1a), the same for the same name every run.
        public static int StringToHash(string name)
        {
            uint hash = 2166136261;
            foreach (char c in name)
            {
                hash ^= c;
                hash *= 16777619;
            }
            return (int)hash;
        }
    }

    public enum ParticleSystemStopBehavior
    {
        StopEmittingAndClear = 0,
        StopEmitting = 1
    }

    public class ParticleSystem : Component
    {
        public bool isPlaying { get; private set; }
        public bool isPaused { get; private set; }

        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Affected(withChildren)) { ps.isPlaying = true; ps.isPaused = false; }
        }

        /// <summary>
        /// stopBehavior is ignored in this stub: both values leave the system stopped and not
        /// paused. In Unity, StopEmittingAndClear also removes live particles, while StopEmitting
        /// lets them finish.
        /// </summary>
        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (ParticleSystem ps in Affected(withChildren)) { ps.isPlaying = false; ps.isPaused = false; }
        }

        public void Pause(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Affected(withChildren))
                if (ps.isPlaying) { ps.isPlaying = false; ps.isPaused = true; }
        }

        private ParticleSystem[] Affected(bool withChildren)
        {
            return withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1,
        TwoSided = 2,
        ShadowsOnly = 3
    }

    public class VolumeComponent : Object
    {
        public bool active { get; set; } = true;
    }

    public class VolumeProfile : Object
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        /// <summary>
        /// The overrides argument is ignored in this stub, and a second component of a type already
        /// present is simply appended. Unity uses overrides to set the override state of all the
        /// component's parameters and throws when the profile already has that type.
        /// </summary>
        public T Add<T>(bool overrides = false) where T : VolumeComponent, new()
        {
            var component = new T();
            components.Add(component);
            return component;
        }

        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            foreach (VolumeComponent c in components)
                if (c is T found)
                {
                    component = found;
                    return true;
                }
            component = null;
            return false;
        }
    }

    public class Volume : MonoBehaviour
    {
        public VolumeProfile profile;
    }
}

namespace UnityEngine.Rendering.Universal
{
    public class Bloom : VolumeComponent { }
}
