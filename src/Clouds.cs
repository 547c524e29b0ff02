/*
 * Draws a set of drifting clouds straight to the renderer, each with its own mesh and color,
 * without a GameObject per cloud. Configure sizes the set from the current theme and must run
 * before the first LateUpdate. Update moves every cloud along x and respawns it at the left edge
 * once it passes the right one. LateUpdate submits each cloud's cached matrix every frame.
 */
using UnityEngine;
using UnityEngine.Rendering;

public class Clouds : MonoBehaviour
{
    struct CloudLayer
    {
        public RenderParams render;
        public Mesh mesh;

        public Matrix4x4 transform;
        public Vector3 position;
        public Vector3 scale;

        public float speed;
    }

    [Header("Generation")]
    public float xBuffer;
    public Vector2 zRange;

    [Header("Rendering")]
    public Material material;
    public Mesh[] meshes;

    static readonly int _VarColor = Shader.PropertyToID("_Color");

    private World _world;
    private CloudLayer[] _clouds;
    private float _range;

    public void Configure(World world, bool rebuild)
    {
        _world = world;
        // Clouds live between -_range and +_range on x, so xBuffer widens the span past world.size
        // on both sides.
        _range = world.size + xBuffer;
        if (_clouds == null || !rebuild)
        {
            _clouds = new CloudLayer[_world.CurrentTheme.cloudCount];
            for (int i = 0; i < _clouds.Length; i++)
            {
                // Each cloud gets its own property block, so one shared material can show a
                // different color per cloud.
                _clouds[i].render = new RenderParams(material);
                _clouds[i].render.matProps = new MaterialPropertyBlock();
                _clouds[i].render.receiveShadows = false;
                _clouds[i].render.shadowCastingMode = ShadowCastingMode.Off;
                // Passing false scatters x over the whole span, so the sky starts filled rather
                // than empty.
                Generate(i, false);
            }
        }
        else
        {
            // Rebuild keeps the existing clouds where they are and only recolors them from the new
            // theme. With 6 old clouds and a count of 4, the first 4 are kept and the method
            // returns. With 4 old and 6 new, the last 2 are generated below.
            CloudLayer[] oldClouds = _clouds;
            _clouds = new CloudLayer[_world.CurrentTheme.cloudCount];
            for (int i = 0; i < oldClouds.Length; i++)
            {
                if (i >= _world.CurrentTheme.cloudCount) return;
                _clouds[i].render = oldClouds[i].render;
                _clouds[i].mesh = oldClouds[i].mesh;
                _clouds[i].transform = oldClouds[i].transform;
                _clouds[i].position = oldClouds[i].position;
                _clouds[i].scale = oldClouds[i].scale;
                _clouds[i].speed = oldClouds[i].speed;
                GenerateColor(i);
            }
            for (int i = oldClouds.Length; i < _clouds.Length; i++)
            {
                _clouds[i].render = new RenderParams(material);
                _clouds[i].render.matProps = new MaterialPropertyBlock();
                _clouds[i].render.receiveShadows = false;
                _clouds[i].render.shadowCastingMode = ShadowCastingMode.Off;
                Generate(i, false);
            }
        }
    }

    private void Update()
    {
        if (_world == null || _world.State == WorldState.Over) return;
        if (_world.TimeStopped) return;

        for (int i = 0; i < _clouds.Length; i++)
        {
            // Speed is in units per second. A wrapped cloud gets a fresh mesh, height, depth,
            // speed and scale.
            _clouds[i].position.x += _clouds[i].speed * Time.deltaTime;
            if (_clouds[i].position.x > _range)
            {
                Generate(i, true);
            }
            else
            {
                _clouds[i].transform = Matrix4x4.TRS(_clouds[i].position, Quaternion.identity, _clouds[i].scale);
            }
        }
    }

    void LateUpdate()
    {
        // Runs even while Update is paused, so stopped or game-over clouds still draw at their
        // last matrix.
        for (int i = 0; i < _clouds.Length; i++)
        {
            Graphics.RenderMesh(ref _clouds[i].render, _clouds[i].mesh, 0, _clouds[i].transform);
        }
    }

    private void Generate(int index, bool regenerate)
    {
        Theme theme = _world.CurrentTheme;
        _clouds[index].mesh = meshes[Random.Range(0, meshes.Length)];
        if (regenerate)
        {
            _clouds[index].position.x = -_range;
        }
        else
        {
            _clouds[index].position.x = Random.Range(-_range, _range);

        }
        _clouds[index].position.y = Random.Range(theme.cloudRange.x, theme.cloudRange.y);
        _clouds[index].position.z = Random.Range(zRange.x, zRange.y);
        _clouds[index].speed = Random.Range(theme.cloudSpeed.x, theme.cloudSpeed.y);
        _clouds[index].scale = Vector3.one * Random.Range(theme.cloudScale.x, theme.cloudScale.y);
        _clouds[index].transform = Matrix4x4.TRS(_clouds[index].position, Quaternion.identity, _clouds[index].scale);

        GenerateColor(index);
    }

    private void GenerateColor(int index)
    {
        // Maps z into 0..1 across zRange: with zRange (10, 30) and z 15, the depth is 0.25, a
        // quarter of the way into the gradient. zRange.x must differ from zRange.y.
        float depth = (_clouds[index].position.z - zRange.x) / (zRange.y - zRange.x);
        _clouds[index].render.matProps.SetColor(_VarColor, _world.CurrentTheme.cloudGradient.Evaluate(depth));
    }
}
