/*
 * Runs the catapult. It pools nuts by type, keeps up to SlingshotData.MaxNuts live nuts in slots
 * that mirror the saved instances, and drives an Idle, Drawing, Firing, Recoiling cycle from
 * hold-and-release input. Configure must run first to bind the world, choose the data and build
 * pools; Reset then starts a fresh round, while Reload rebuilds nuts and the arm pose from saved
 * data. Each nut shares its NutData with its save slot, and an expiring nut calls ReleaseNut to
 * free that slot. A seeded generator supplies the current and next nut types.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using UnityEngine.Pool;
using UnityEngine.EventSystems;

public class Slingshot : MonoBehaviour
{
    [Header("Controls")]
    public InputAction  inputAction;
    public Canvas       canvas;
    public Image        promptGamepad;
    public Image        promptTouch;
    public Image        promptDesktop;
    public Color        promptBase;
    public float        promptFade;

    [Header("Physics")]
    public Vector2 velocityRange;
    public float velocityGain;
    public float drawGain;
    public float depth;

    [Header("Nuts")]
    public int poolSize;
    public Nut[] prefabs;
    public Obstacles obstacles;

    [Header("Animation")]
    public GameObject animationBone;
    public GameObject nutBone;
    public Vector3 fireOffset;
    public float baseAngle;
    public float drawAngleScale;
    public float fireSpeed;
    public float fireTimeout;

    [Header("Components")]
    public Guide guide;
    public MeshFilter hat;
    public MeshFilter scarf;
    public MeshFilter goggles;
    public SlingshotUpgrade[] upgrades;

    private World                   _world;
    private GameMode                _mode;
    /// <summary>
    /// Indexed by the integer value of NutType.
    /// </summary>
    private ObjectPool<Nut>[]       _nutPools;
    /// <summary>
    /// Slot i holds the nut for _data.instances[i], or null when the slot is free.
    /// </summary>
    private Nut[]                   _activeNuts;
    private int                     _activeCount;
    private Image                   _prompt;
    private SlingshotData           _data;
    /// <summary>
    /// Working copies of the inspector values that bonuses add to; Reset and Reload restore the
    /// base values.
    /// </summary>
    private float                   _velocityGain;
    private float                   _fireTimeout;
    private bool                    _enabled;
    /// <summary>
    /// Set by ShowPrompt; if true, the next shot fades the prompt once.
    /// </summary>
    private bool                    _fadePrompt;

    public float FireTimeout { get => _fireTimeout; }

    /// <summary>
    /// Campaign worlds use the shared save data so that slingshot state persists. Other worlds keep
    /// one private SlingshotData across calls. Menu worlds return before any pools are built, and
    /// Update ignores them.
    /// </summary>
    public void Configure(World world)
    {
        _world = world;
        _mode = world.CurrentMode;

        if (_world.type == WorldType.Regular)
            _data = SaveData.Instance.slingshot;
        else if (_data == null)
            _data = new SlingshotData();

        if (_world.type == WorldType.Menu)
            return;

        // One pool for each nut type, so every prefab's type value must be below NutType.Count.
        _nutPools = new ObjectPool<Nut>[(int)NutType.Count];
        for (int i = 0; i < prefabs.Length; i++)
            _nutPools[(int)prefabs[i].type] = CreateNutPool(prefabs[i].gameObject);

        // Generator weights follow the order of the mode's nut table, so a generated index maps
        // back into that table.
        for (int i = 0; i < _mode.nutProbabilities.Length; i++)
            _data.nutGenerator.SetBase(i, _mode.nutProbabilities[i].probability);
    }

    public void Reset(uint seed)
    {
        UpdateOutfit(true);

        if (_world.type == WorldType.Menu)
            return;

        // Generate nuts
        _data.nutGenerator.Reset(seed ^ SlingshotData.Seed);
        // The tutorial and special seed 3 always use acorns.
        if (_world.type == WorldType.Tutorial)
        {
            _data.current = NutType.Acorn;
            _data.next = NutType.Acorn;
        }
        else if (_world.SpecialSeedIndex == 3)
        {
            _data.current = NutType.Acorn;
            _data.next = NutType.Acorn;
        }
        else
        {
            _data.current = _mode.nutProbabilities[_data.nutGenerator.Generate()].type;
            _data.next = _mode.nutProbabilities[_data.nutGenerator.Generate()].type;
        }

        for (int i = 0; i < upgrades.Length; i++)
            upgrades[i].obj.SetActive(false);

        // Frees a nut left waiting on the sling from the previous round. Fired nuts have already
        // set currentIndex to -1 and expire on their own.
        if (_data.currentIndex >= 0 && _activeNuts[_data.currentIndex] != null)
            ReleaseNut(_data.currentIndex);

        _data.state = SlingshotState.Idle;
        guide.gameObject.SetActive(false);
        animationBone.transform.localRotation = Quaternion.Euler(baseAngle, -90.0f, 0.0f);

        // With every slot in flight the sling recoils, and the nut comes once a slot frees.
        if (_activeCount < SlingshotData.MaxNuts)
            _data.currentIndex = SpawnNut(_data.current);
        else
            _data.state = SlingshotState.Recoiling;
        _data.recoil = 0.0f;
        _velocityGain = velocityGain;
        _fireTimeout = fireTimeout;
        _world.gameUI.UpdateNuts(_data.current, _data.next, false);
    }
        
    /// <summary>
    /// Rebuilds state from saved data without randomizing the outfit. The generator is reseeded
    /// only if it was never initialized, so a restored sequence continues.
    /// </summary>
    public void Reload(uint seed)
    {
        UpdateOutfit(false);

        if (!_data.nutGenerator.Initialized)
            _data.nutGenerator.Reset(seed ^ SlingshotData.Seed);

        // Upgrades
        for (int i = 0; i < upgrades.Length; i++)
            upgrades[i].obj.SetActive(false);

        // Nuts
        _activeCount = 0;
        // Each saved slot with a valid type gets a pooled nut of that type, bound to the same
        // saved data and slot index. The nut waiting on the sling is put back at the fire point.
        for (int i = 0; i < SlingshotData.MaxNuts; i++)
        {
            if (_data.instances[i].type != NutType.Invalid)
            {
                Nut nut = _nutPools[(int)_data.instances[i].type].Get();
                nut.Reload(_data.instances[i].data, i);
                if (i == _data.currentIndex)
                {
                    nut.transform.position = nutBone.transform.position + fireOffset;
                    nut.transform.localRotation = Quaternion.identity;
                }
                _activeNuts[i] = nut;
                _activeCount++;
            }
        }

        _velocityGain = velocityGain;
        _fireTimeout = fireTimeout;

        // The arm pose is rebuilt from the saved state and draw velocity; the guide shows only
        // while drawing.
        if (_data.state == SlingshotState.Idle)
        {
            guide.gameObject.SetActive(false);
            animationBone.transform.localRotation = Quaternion.Euler(baseAngle, -90.0f, 0.0f);
        }
        else if (_data.state == SlingshotState.Drawing)
        {
            guide.gameObject.SetActive(true);
            animationBone.transform.localRotation = Quaternion.Euler(baseAngle + _data.velocity * drawAngleScale, -90.0f, 0.0f);
        }
        else if (_data.state == SlingshotState.Firing)
        {
            guide.gameObject.SetActive(false);
            animationBone.transform.localRotation = Quaternion.Euler(baseAngle + _data.velocity * drawAngleScale, -90.0f, 0.0f);
        }
        else if (_data.state == SlingshotState.Recoiling)
        {
            guide.gameObject.SetActive(false);
            animationBone.transform.localRotation = Quaternion.Euler(baseAngle, -90.0f, 0.0f);
        }

        _world.gameUI.UpdateNuts(_data.current, _data.next, false);
    }

    /// <summary>
    /// Bonuses accumulate until the next Reset or Reload restores the base value.
    /// </summary>
    public void AddBonusSpeed(float bonus)
    {
        _velocityGain += bonus;
    }

    public void AddBonusTimeout(float bonus)
    {
        _fireTimeout += bonus;
    }

    public void EnableUpgrade(UpgradeType type)
    {
        for (int i = 0; i < upgrades.Length; i++)
        {
            if (type == upgrades[i].type)
                upgrades[i].obj.SetActive(true);
        }
    }

    /// <summary>
    /// Picks the prompt for the active input: gamepad first, then touch, then desktop. A gamepad
    /// may get a platform sprite for the fire action, and the default sprite stays when none is
    /// returned.
    /// </summary>
    public void ShowPrompt(bool fade)
    {
        _fadePrompt = fade;
        canvas.gameObject.SetActive(true);
        if (Platform.HasGamepadInput)
            _prompt = promptGamepad;
        else if (Platform.HasTouchInput)
            _prompt = promptTouch;
        else
            _prompt = promptDesktop;
        _prompt.gameObject.SetActive(true);
        if (Platform.HasGamepadInput)
        {
            Sprite sprite = SteamManager.GetPrompt(Platform.ActiveControllerType, ActionType.Fire, false);
            if (sprite != null)
                _prompt.sprite = sprite;
        }
    }

    /// <summary>
    /// Enabling shows the nut waiting on the sling, and disabling leaves it as it is. The canvas
    /// follows the flag only when prompt is true.
    /// </summary>
    public void SetEnabled(bool enabled, bool prompt)
    {
        if (prompt)
        {
            canvas.gameObject.SetActive(enabled);
        }

        _enabled = enabled;
        if (_data.currentIndex >= 0 && enabled)
            _activeNuts[_data.currentIndex].gameObject.SetActive(enabled);

    }

    public void SetNextNut(NutType nut_type)
    {
        _data.next = nut_type;
        _world.gameUI.UpdateNuts(_data.current, _data.next, false);
    }

    /// <summary>
    /// Returns the nut to the pool for its type and frees the slot. The Invalid type keeps the slot
    /// out of saves and out of Reload.
    /// </summary>
    public void ReleaseNut(int active_index)
    {
        Nut nut = _activeNuts[active_index];
        _nutPools[(int)nut.type].Release(nut);
        _activeNuts[active_index] = null;
        _activeCount--;
        _data.instances[active_index].type = NutType.Invalid;
    }

    /// <summary>
    /// Outfit choices live in the save data and are passed by ref, so whatever the theme writes
    /// back persists. Reset randomizes the outfit and Reload does not.
    /// </summary>
    public void UpdateOutfit(bool randomize)
    {
        Theme theme  = _world.CurrentTheme;
        hat.sharedMesh = theme.CritterHatMesh(ref _data.outfitHat, randomize);
        scarf.sharedMesh = theme.CritterScarfMesh(ref _data.outfitScarf, randomize);
        goggles.sharedMesh = theme.CritterGoggleMesh(ref _data.outfitGoggles, randomize);
    }

    /// <summary>
    /// Takes the first free slot, binds a pooled nut to that slot's saved data, and places it at
    /// the fire point. Recoiling spawns only once _activeCount is below MaxNuts.
    /// </summary>
    private int SpawnNut(NutType type)
    {
        int active_index = -1;
        for (int i = 0; i < SlingshotData.MaxNuts; i++)
        {
            if (_activeNuts[i] == null)
            {
                active_index = i;
                break;
            }
        }

        Nut nut = _nutPools[(int)type].Get();
        nut.Reset(_data.instances[active_index].data, active_index);
        nut.transform.position = nutBone.transform.position + fireOffset;
        _activeNuts[active_index] = nut;
        _activeCount++;
        _data.instances[active_index].type = type;

        return active_index;
    }

    /// <summary>
    /// Returns true while fire is held. The platform action is checked only when no Unity gamepad
    /// is present; otherwise the input action must be Started. Presses over UI are ignored, using
    /// the mouse when one exists and otherwise the touchscreen.
    /// </summary>
    private bool ChargeInput()
    {
        if (!_enabled)
            return false;

        if (Platform.HasSteamInput && !Platform.HasUnityGamepadInput)
        {
            if (SteamManager.CheckAction(ActionType.Fire, true))
                return true;
        }

        if (inputAction.phase != InputActionPhase.Started)
            return false;

        if (Mouse.current != null)
            return !EventSystem.current.IsPointerOverGameObject(Mouse.current.deviceId);

        return Touchscreen.current == null || !EventSystem.current.IsPointerOverGameObject(Touchscreen.current.deviceId);
    }

    /// <summary>
    /// Returns true once nothing holds fire: the action is back in Waiting and the platform fire
    /// action is not active. During Drawing, this makes the release the moment of launch.
    /// </summary>
    private bool FireInput()
    {
        if (!_enabled)
            return false;

        bool fire = false;

        if (Platform.HasSteamInput && !Platform.HasUnityGamepadInput)
        {
            fire |= SteamManager.CheckAction(ActionType.Fire, true);
        }

        fire |= (inputAction.phase != InputActionPhase.Waiting);

        return !fire;
    }

    private void Update()
    {
        if (_world == null || _world.State != WorldState.Playing || _world.type == WorldType.Menu)
            return;

        if (_data.state == SlingshotState.Idle)
        {
            if (ChargeInput())
            {
                // Drawing starts at the minimum launch speed.
                _data.velocity = velocityRange.x;
                _data.state = SlingshotState.Drawing;
                guide.gameObject.SetActive(true);
            }
        }
        else if (_data.state == SlingshotState.Drawing)
        {
            if (ChargeInput())
            {
                // For example, with a range of 5 to 15 and a gain of 10 per second, full draw is
                // reached after 1 second, and holding longer stays at 15.
                _data.velocity += _velocityGain * Time.deltaTime;
                if (_data.velocity > velocityRange.y)
                    _data.velocity = velocityRange.y;
                Nut nut = _activeNuts[_data.currentIndex];
                nut.transform.position = nutBone.transform.position + fireOffset;
                // The same value goes to both axes, matching the equal vx and vy passed to
                // SetDynamic.
                guide.SetPositions(nut.transform.position.x, nut.transform.position.y, _data.velocity, _data.velocity);
                animationBone.transform.localRotation = Quaternion.Euler(baseAngle + _data.velocity * drawAngleScale, -90.0f, 0.0f);
            }

            if (FireInput())
            {
                if (_fadePrompt)
                {
                    _fadePrompt = false;
                    StartCoroutine(FadePrompt());
                }
                guide.gameObject.SetActive(false);
                Nut nut = _activeNuts[_data.currentIndex];
                Vector3 start = nut.transform.position;
                start.z = depth;
                // The nut launches from the sling point at the fixed play depth.
                nut.SetDynamic(start, _data.velocity, _data.velocity);
                _data.state = SlingshotState.Firing;
                // The queued nut becomes current and a new one is queued. currentIndex is cleared
                // because the fired nut no longer sits on the sling.
                _data.current = _data.next;
                if (_world.type == WorldType.Tutorial)
                {
                    _data.next = _world.tutorial.NutFired(nut, start, _data.velocity);
                }
                else if (_world.SpecialSeedIndex == 3)
                {
                    _data.next = NutType.Acorn;
                }
                else
                {
                    _data.next = _mode.nutProbabilities[_data.nutGenerator.Generate()].type;
                }
                _data.currentIndex = -1;
                _world.gameUI.UpdateNuts(_data.current, _data.next, true);
                _world.UpdateNuts(1);
            }
        }
        else if (_data.state == SlingshotState.Firing)
        {
            // After launch, velocity only drives the arm, which swings back at fireSpeed until it
            // reaches zero.
            _data.velocity -= fireSpeed * Time.deltaTime;

            if (_data.velocity < 0.0f)
            {
                _data.velocity = 0.0f;
                _data.state = SlingshotState.Recoiling;
                // The recoil time includes any timeout bonuses.
                _data.recoil = _fireTimeout;
            }

            animationBone.transform.localRotation = Quaternion.Euler(baseAngle + _data.velocity * drawAngleScale, -90.0f, 0.0f);
        }
        else if (_data.state == SlingshotState.Recoiling)
        {
            _data.recoil -= Time.deltaTime;

            // A new nut appears only after the timeout and once a slot is free, so with every slot
            // in flight the sling waits for a nut to expire.
            if (_data.recoil < 0.0f && _activeCount < SlingshotData.MaxNuts)
            {
                _data.state = SlingshotState.Idle;
                _data.currentIndex = SpawnNut(_data.current);
                _data.recoil = 0.0f;
                // A nut spawned while disabled stays hidden until SetEnabled shows it.
                if (!_enabled)
                    _activeNuts[_data.currentIndex].gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Nuts are activated on Get and deactivated on Release, and the pool keeps at most 100,
    /// destroying any extras released beyond that. The pool starts filled with poolSize nuts, each
    /// parented under the slingshot and bound to the world.
    /// </summary>
    private ObjectPool<Nut> CreateNutPool(GameObject prefab)
    {
        void OnGet(Nut nut)
        {
            nut.gameObject.SetActive(true);
        }

        void OnRelease(Nut nut)
        {
            nut.gameObject.SetActive(false);
        }

        void OnDestroy(Nut nut)
        {
            Destroy(nut.gameObject);
        }

        Nut Spawn()
        {
            GameObject go = Instantiate(prefab);
            go.transform.parent = this.transform;
            Nut nut = go.GetComponent<Nut>();
            nut.Configure(_world);
            return nut;
        }

        var pool = new ObjectPool<Nut>(Spawn, OnGet, OnRelease, OnDestroy, true, poolSize, 100);

        for (int i = 0; i < poolSize; i++)
            pool.Release(Spawn());

        return pool;
    }

    /// <summary>
    /// Fades the prompt's alpha linearly from promptBase.a to zero over promptFade seconds, then
    /// hides the canvas.
    /// </summary>
    private IEnumerator FadePrompt()
    {
        Color color = promptBase;
        _prompt.color = color;
        float time = 0.0f;
        while (time < promptFade)
        {
            color.a = promptBase.a * (1.0f - (time / promptFade));
            time += Time.deltaTime;
            _prompt.color = color;
            yield return null;
        }
        canvas.gameObject.SetActive(false);
    }

    /// <summary>
    /// The input action is enabled here; without this its phase never reaches Started, so no draw
    /// could begin.
    /// </summary>
    private void Awake()
    {
        _activeNuts  = new Nut[SlingshotData.MaxNuts];
        _activeCount = 0;
        _enabled     = true;
        _velocityGain = velocityGain;
        _fireTimeout = fireTimeout;

        if (guide != null)
            guide.gameObject.SetActive(false);

        inputAction.Enable();
    }
}
