/*
 * Simulates one nut from the moment it waits on the sling until its fragments fade out, as a small
 * state machine kept in a NutData object that the slingshot also saves. SetDynamic launches it.
 * Each Update then applies gravity in x and y, sweeps a sphere along the step to knock out
 * critters and take powerups, and bounces the nut off those hits or off the baseline. When the
 * bounce limit is reached, or the world's Number moves past the value captured at launch, the nut
 * hides its mesh, scatters fragments, and may leave an obstacle or explode. The fragments then
 * fade, and the nut asks the slingshot to return it to its pool.
 */
using UnityEngine;

public class Nut : MonoBehaviour
{
    /// <summary>
    /// Shader property ID for the fragment material's alpha, looked up once and shared by all nuts.
    /// </summary>
    private static readonly int _VarAlpha = Shader.PropertyToID("_Alpha");

    [Header("Nut")]
    public NutType type;
    public float nutRadius;
    public MeshRenderer nutMesh;
    public MeshRenderer[] nutFragments;
    public Material nutFragmentMaterial;
    public ParticleSystem nutParticles;
    public ObstacleType nutObstacle;
    public float nutExplosion;

    [Header("Physics")]
    public float baseline;
    public float gravity;
    public float loss;
    public float timeScale;
    public float expireTime;
    public float expireFadetime;
    public Vector2 expireVelocity;
    public Vector2 angularVelocity;
    public int maxBounces;

    [Header("Audio")]
    public AudioClip endClip;
    public AudioClip bounceClip;

    private World         _world;
    private Material      _fragmentMaterial;
    private AudioSource   _source;
    private Settings      _settings;
    /// <summary>
    /// Reused buffer for sphere-cast results, so one step registers at most 16 hits.
    /// </summary>
    private RaycastHit[]  _hitResults;
    private NutData       _data;
    /// <summary>
    /// Restitution and bounce limit for this flight: the inspector values as adjusted by upgrades
    /// in Reset and Reload.
    /// </summary>
    private float         _lossBounce;
    /// <summary>
    /// World Number captured at launch or reload; Update shatters a flying nut once the world's
    /// Number grows past it.
    /// </summary>
    private int           _generation;
    private int           _maxBounces;
    /// <summary>
    /// Slot in the slingshot's active array and saved instances; it is handed back to ReleaseNut
    /// when the nut expires.
    /// </summary>
    private int           _activeIndex;
    /// <summary>
    /// False under KnittingNeedles: the nut still kills critters and consumes powerups but does not
    /// bounce off them.
    /// </summary>
    private bool          _canBounce;

    public void Configure(World world)
    {
        _world = world;
    }

    /// <summary>
    /// Prepares a pooled nut to wait on the sling. Position data is not cleared because SetDynamic
    /// overwrites it at launch. RustySpring adds 0.1 to the restitution and allows one extra
    /// bounce, so with loss 0.5 each bounce keeps 60 percent of the speed.
    /// </summary>
    public void Reset(NutData data, int active_index)
    {
        _data = data;
        _data.state = NutState.Static;
        _activeIndex = active_index;
        transform.localRotation = Quaternion.identity;

        nutMesh.gameObject.SetActive(true);
        for (int i = 0; i < nutFragments.Length; i++)
            nutFragments[i].gameObject.SetActive(false);

        _lossBounce = loss;
        _maxBounces = maxBounces;
        _canBounce = !_world.HasUpgrade(UpgradeType.KnittingNeedles);
        if (_world.HasUpgrade(UpgradeType.RustySpring))
        {
            _lossBounce += 0.1f;
            _maxBounces++;
        }
    }

    /// <summary>
    /// Restores a nut from saved data. Capturing the current world Number here stops Update from
    /// shattering a restored flying nut on its first frame. Each saved state gets matching visuals:
    /// a static nut is left for the slingshot to place, a flying one takes its saved pose, and an
    /// expiring one shows its fragments at their saved poses.
    /// </summary>
    public void Reload(NutData data, int active_index)
    {
        _data = data;
        _activeIndex = active_index;
        _generation = _world.Number;

        bool expiring = (_data.state == NutState.Expiring);

        nutMesh.gameObject.SetActive(!expiring);
        for (int i = 0; i < nutFragments.Length; i++)
            nutFragments[i].gameObject.SetActive(expiring);

        _lossBounce = loss;
        _maxBounces = maxBounces;
        _canBounce = !_world.HasUpgrade(UpgradeType.KnittingNeedles);
        if (_world.HasUpgrade(UpgradeType.RustySpring))
        {
            _lossBounce += 0.1f;
            _maxBounces++;
        }

        if (_data.state == NutState.Static)
        {
            transform.localRotation = Quaternion.identity;
        }
        else if (_data.state == NutState.Dynamic)
        {
            transform.position = _data.position[0];
            transform.localRotation = _data.rotation[0];
        }
        else if (_data.state == NutState.Expiring)
        {
            transform.localRotation = Quaternion.identity;
            for (int i = 0; i < nutFragments.Length; i++)
            {
                nutFragments[i].gameObject.transform.position = _data.position[i];
                nutFragments[i].gameObject.transform.rotation = _data.rotation[i];
                nutFragments[i].sharedMaterial = _fragmentMaterial;
            }
            // Uses the same fade as UpdateExpiring, so a restored nut resumes at the alpha it had.
            // For example, fading from 1 s, expiring at 2 s, and a duration of 1.5 s give 0.5.
            float alpha = 1.0f;
            if (_data.duration > expireFadetime)
                alpha -= (_data.duration - expireFadetime) / (expireTime - expireFadetime);
            _fragmentMaterial.SetFloat(_VarAlpha, alpha);
        }
    }

    /// <summary>
    /// Launches the nut from the sling; the slingshot passes the same value for vx0 and vy0. Z
    /// stays fixed for the whole flight because only x and y are integrated. The spin is random
    /// within angularVelocity, and the per-flight counters restart at zero.
    /// </summary>
    public void SetDynamic(Vector3 position, float vx0, float vy0)
    {
        _generation = _world.Number;

        _data.position[0].x  = position.x;
        _data.position[0].y  = position.y;
        _data.position[0].z  = position.z;
        _data.velocity[0].x  = vx0;
        _data.velocity[0].y  = vy0;
        _data.velocity[0].z  = 0.0f;
        _data.rotation[0]    = Quaternion.identity;
        _data.angular[0]     = Random.Range(angularVelocity.x, angularVelocity.y);
        _data.state          = NutState.Dynamic;
        _data.bounces        = 0;
        _data.critters       = 0;
        _data.duration       = 0.0f;

        transform.position = _data.position[0];
        transform.localRotation = _data.rotation[0];
    }

    /// <summary>
    /// Nothing moves unless the world is playing, so pausing freezes nuts mid-air; static nuts are
    /// left for the slingshot to position.
    /// </summary>
    private void Update()
    {
        if (_world == null || _world.State != WorldState.Playing)
            return;

        if (_data.state == NutState.Dynamic)
        {
            // A flight that began under an earlier world Number shatters instead of continuing.
            if (_generation < _world.Number)
            {
                CreateFragments();
                _data.state = NutState.Expiring;
            }
            else
                UpdateDynamic();
        }
        else if (_data.state == NutState.Expiring)
        {
            UpdateExpiring();
        }
    }

    private void UpdateDynamic()
    {
        // Time is scaled by timeScale, and velocity is updated before position, so each step moves
        // with the new velocity.
        float dt = Time.deltaTime * timeScale;
        _data.rotation[0]   *= Quaternion.AngleAxis(_data.angular[0] * dt, Vector3.back);
        transform.localRotation = _data.rotation[0];
        _data.velocity[0].y += gravity * dt;
        _data.position[0].x  += _data.velocity[0].x * dt;
        _data.position[0].y  += _data.velocity[0].y * dt;

        // At this point transform.position still holds last frame's position, so the cast sweeps
        // from there to the new position and catches critters passed between frames.
        Vector3 delta = _data.position[0] - transform.position;
        float   dist = delta.magnitude;
        bool    falling = (_data.velocity[0].y < 0.0f);
        int     hits = 0;

        // A near-zero step is skipped so that delta is never divided by a tiny dist.
        if (dist > 0.0001f)
            hits = Physics.SphereCastNonAlloc(transform.position, nutRadius, delta / dist, _hitResults, dist);

        // Whenever the sweep hits anything, the baseline check is skipped for this frame.
        if (hits > 0)
        {
            // Limits the nut to one bounce per frame, however many colliders the sweep returns.
            bool can_bounce = true;

            for (int i = 0; i < hits; i++)
            {
                if (_hitResults[i].collider == null)
                    continue;

                GameObject obj = _hitResults[i].collider.gameObject;

                if (obj == null)
                    continue;

                bool hit = false;

                if (obj.TryGetComponent<Critter>(out Critter critter))
                {
                    hit = true;
                    // A zero distance means the sphere already overlapped the collider at the
                    // start of the sweep, so the nut's own position is used instead of the hit
                    // point.
                    Vector3 position = (_hitResults[i].distance <= 0.0f) ? transform.position : _hitResults[i].point;
                    critter.Kill(position, _data.critters, true, true, true);
                    _data.critters++;
                    if (_data.critters == 6)
                        Platform.ReportAchievement(AchievementType.HotPotato, true);
                    // With Burrito, an exploding nut also kills within half its explosion radius
                    // around itself at each critter hit, passing the updated chain count.
                    if (nutExplosion > 0.0f && _world.HasUpgrade(UpgradeType.Burrito))
                    {
                        nutParticles.Play();
                        _world.critters.KillRadius(transform.position, nutExplosion * 0.5f, _data.critters);
                    }
                }
                else if (obj.TryGetComponent<Powerup>(out Powerup powerup)) 
                {
                    hit = true;
                    powerup.Consume();
                }

                // Bounces only while falling, so a rising nut passes through what it hits. The nut
                // is moved back along the sweep to the hit distance, then flipped upward with loss
                // applied.
                if (hit && (can_bounce && falling && _canBounce))
                {
                    _data.angular[0]    *= _lossBounce;
                    _data.velocity[0].x *= _lossBounce;
                    _data.velocity[0].y  = -_data.velocity[0].y * _lossBounce;
                    Vector3 p = transform.position + ((delta / dist) * _hitResults[i].distance);
                    _data.position[0].x  = p.x;
                    _data.position[0].y  = p.y;
                    can_bounce           = false;
                }
            }
        }
        else if (falling && _data.position[0].y <= baseline)
        {
            // Ground bounce: with loss 0.5, a vy of -4 becomes 2, and horizontal speed and spin
            // are halved. Y is clamped to the baseline so the nut never sinks below it.
            _data.angular[0]     *= _lossBounce;
            _data.velocity[0].x  *= _lossBounce;
            _data.velocity[0].y   = -_data.velocity[0].y * _lossBounce;
            _data.position[0].y   = baseline;

            if (_world.type == WorldType.Tutorial)
                _world.tutorial.HitGround(_data.position[0], _data.bounces);

            // Incremented after the tutorial has seen the previous count.
            _data.bounces ++;

            // The final bounce plays no bounce clip, because the end clip plays instead.
            if (_settings.Sound != SoundLevel.None && bounceClip != null && _data.bounces < _maxBounces)
                _source.PlayOneShot(bounceClip, 0.85f);
        }

        // Applied after all checks, so the next frame's sweep starts from this position.
        transform.position = _data.position[0];

        // Out of bounces: the nut shatters where it lies, may leave an obstacle at its x, explodes
        // with its full radius, and switches to expiring.
        if (_data.bounces >= _maxBounces)
        {
            CreateFragments();
            if (nutObstacle != ObstacleType.Invalid)
                _world.obstacles.SpawnObstacle(nutObstacle, _data.position[0].x);
            if (nutExplosion > 0.0f)
                _world.critters.KillRadius(transform.position, nutExplosion, _data.critters);
            if (nutParticles != null)
            {
                nutParticles.Play();
                // Points the burst straight up whatever the nut's spin.
                nutParticles.transform.up = Vector3.up;
            }
            if (_settings.Sound != SoundLevel.None && endClip != null)
                _source.PlayOneShot(endClip, 0.85f);
            _data.state = NutState.Expiring;
            transform.localRotation = Quaternion.identity;
            if (_world.type == WorldType.Tutorial)
                _world.tutorial.NutExpiring();
        }
    }

    /// <summary>
    /// Moves each fragment like a nut, with gravity and baseline bounces, but with no collisions
    /// and no bounce counting.
    /// </summary>
    private void UpdateExpiring()
    {
        // Duration advances by unscaled deltaTime, so fade and expiry timing ignore timeScale.
        _data.duration += Time.deltaTime;

        float dt = Time.deltaTime * timeScale;

        for (int i = 0; i < nutFragments.Length; i++)
        {
            _data.velocity[i].y += gravity * dt;
            _data.position[i].x  += _data.velocity[i].x * dt;
            _data.position[i].y  += _data.velocity[i].y * dt;

            if (_data.velocity[i].y < 0.0f && _data.position[i].y <= baseline)
            {
                _data.angular[i] *= _lossBounce;
                _data.velocity[i].x *= _lossBounce;
                _data.velocity[i].y = -_data.velocity[i].y * _lossBounce;
                _data.position[i].y = baseline;
            }

            GameObject go = nutFragments[i].gameObject;
            _data.rotation[i] *= Quaternion.AngleAxis(_data.angular[i] * dt, Vector3.back);
            go.transform.localRotation = _data.rotation[i];
            go.transform.position = _data.position[i];
        }

        // On expiry the flight's critter count goes to the world, and the slingshot returns the
        // nut to its pool. The pool deactivates the nut, so Update does not run again on the
        // cleared data.
        if (_data.duration > expireTime)
        {
            _world.UpdateBounces(_data.critters);
            _world.slingshot.ReleaseNut(_activeIndex);
            _data = null;
            _activeIndex = -1;
        }
        else if (_data.duration > expireFadetime)
        {
            float alpha = 1.0f - (_data.duration - expireFadetime) / (expireTime - expireFadetime);
            _fragmentMaterial.SetFloat(_VarAlpha, alpha);
        }
        else
        {
            _fragmentMaterial.SetFloat(_VarAlpha, 1.0f);
        }
    }

    /// <summary>
    /// Fragment 0 keeps the nut's flight state in slot 0. Each later fragment copies the one before
    /// it, spins the opposite way, and gets extra random velocity, so the jitter accumulates down
    /// the chain. All fragments start at the same point and share the fading material.
    /// </summary>
    private void CreateFragments()
    {
        nutMesh.gameObject.SetActive(false);
        for (int i = 0; i < nutFragments.Length; i++)
        {
            nutFragments[i].gameObject.SetActive(true);
            nutFragments[i].sharedMaterial = _fragmentMaterial;
            if (i > 0)
            {
                _data.rotation[i] = _data.rotation[i - 1];
                _data.angular[i] = -_data.angular[i - 1];
                _data.velocity[i] = _data.velocity[i - 1];
                _data.velocity[i].x += Random.Range(expireVelocity.x, expireVelocity.y);
                _data.velocity[i].y += Random.Range(expireVelocity.x, expireVelocity.y);
                _data.position[i] = _data.position[i - 1];
            }
        }
    }

    /// <summary>
    /// Each nut gets its own copy of the fragment material, so fading one nut leaves the others
    /// opaque; OnDestroy frees that copy.
    /// </summary>
    private void Awake()
    {
        _source = GetComponent<AudioSource>();
        _settings = Settings.Instance;
        _fragmentMaterial = new Material(nutFragmentMaterial);
        _hitResults       = new RaycastHit[16];
    }

    private void OnDestroy()
    {
        if (_fragmentMaterial != null)
            Destroy(_fragmentMaterial);
    }
}
