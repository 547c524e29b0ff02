/*
 * Spawns, tracks and recycles pickups on two countdown timers: a general one for bonus pickups and
 * an optional one for coins. Configure must run first, because it picks the persisted PowerupsData
 * and builds one pool per prefab type. After that, Reset starts a fresh run from a seed and Reload
 * rebuilds the scene from saved data. A fixed slot array mirrors PowerupsData.instances
 * one-to-one, so a slot's index names both the live object and its saved record. While the world
 * is playing, Update ticks the timers. Spawning fills the first free slot, and releasing empties
 * it and marks the saved record Invalid.
 */
using UnityEngine;
using UnityEngine.Pool;

public class Powerups : MonoBehaviour
{
    // ------------------------------------------ private ------------------------------------------

    private World _world;

    /// <summary>
    /// Read once in Configure; it supplies the spawn ranges, probabilities and coin settings for
    /// every later call.
    /// </summary>
    private GameMode _mode;

    /// <summary>
    /// Indexed by (int)PowerupType. A type with no matching prefab leaves its entry null.
    /// </summary>
    private ObjectPool<Powerup>[] _pools;

    /// <summary>
    /// Slot i holds the live pickup whose saved record is _data.instances[i], or null when the slot
    /// is free.
    /// </summary>
    private Powerup[] _activePowerups;

    private int _activeCount;

    /// <summary>
    /// For Standard worlds this is the shared save-data object, so timers and slots carry over
    /// between sessions; any other world type gets its own throwaway instance.
    /// </summary>
    private PowerupsData _data;

    // ------------------------------------------ public ------------------------------------------

    public Powerup[] prefabs;

    /// <summary>
    /// Both the default pool capacity and the most instances of one type that SpawnPowerup lets be
    /// active at once.
    /// </summary>
    public int poolSize;

    /// <summary>
    /// Every spawned pickup has its z forced to this value, whatever position the caller passes.
    /// </summary>
    public float depth;

    public int NumActive => _activeCount;

    /// <summary>
    /// _world must be set before CreatePool runs, since each pooled instance is configured with it
    /// as it is created.
    /// </summary>
    public void Configure(World world)
    {
        _world = world;
        _mode = world.CurrentMode;
        if (_world.type == WorldType.Regular)
            _data = SaveData.Instance.powerups;
        else if (_data == null)
            _data = new PowerupsData();

        _pools = new ObjectPool<Powerup>[(int)PowerupType.Count]; // We have a static number of powerups

        for (var i = 0; i < prefabs.Length; i++) _pools[(int)prefabs[i].type] = CreatePool(prefabs[i].gameObject);

        for (var i = 0; i < _mode.powerupProbabilities.Length; i++)
            _data.powerupGenerator.SetBase(i, _mode.powerupProbabilities[i].probability);
    }

    public void Reset(uint seed)
    {
        // XOR with a different fixed constant per stream gives the quasi-random type picker and
        // the plain random stream distinct sequences from one seed, and the same seed reproduces
        // both.
        _data.powerupGenerator.Reset(seed ^ PowerupsData.SeedPowerup);
        _data.random.Reset(seed ^ PowerupsData.SeedRandom);
 
        // Recycle active instances so we don't sample the pool exposed beyond it's max size (should cause no errors but pointless)
        for (var i = 0; i < PowerupsData.MaxPowerups; i++)
            if (_activePowerups[i] != null)
                ReleasePowerup(i);
            else _data.instances[i].type = PowerupType.Invalid;


        // The first spawn wait is drawn from the mode's starting range; e.g. a range of (4, 8)
        // gives a wait somewhere in 4–8 seconds.
        _activeCount = 0;
        _data.spawnRate = _mode.powerupSpawnTimeout;
        _data.powerupRemaining = _data.random.Range(_data.spawnRate.x, _data.spawnRate.y);

        if (_mode.enableMoney) _data.goldRemaining = _data.random.Range(_mode.powerupGoldTimeout.x, _mode.powerupGoldTimeout.y);
    }

    /// <summary>
    /// Restores live pickups from the saved slots. The type generator is reseeded only when it
    /// holds no state, so a generator loaded from saved data keeps its place in the sequence.
    /// </summary>
    public void Reload(uint seed)
    {
        if (!_data.powerupGenerator.Initialized) _data.powerupGenerator.Reset(seed ^ PowerupsData.SeedPowerup);

        _activeCount = 0;
        
        // Each non-Invalid slot gets a pooled object of its saved type, placed back at the same
        // index so slot and record stay paired.
        for (var i = 0; i < PowerupsData.MaxPowerups; i++)
        {
            if (_data.instances[i].type == PowerupType.Invalid) continue;

            var powerup = _pools[(int)_data.instances[i].type].Get();
            powerup.Reload(_data.instances[i].data, i);

            _activePowerups[i] = powerup;
            _activeCount++;
        }
    }

    /// <summary>
    /// Calls Consume on every live pickup without releasing any slot here.
    /// </summary>
    public void ActivateAll()
    {
        for (var i = 0; i < PowerupsData.MaxPowerups; i++)
        {
            if (_activePowerups[i] == null) continue;

            _activePowerups[i].Consume();
        }
    }

    /// <summary>
    /// Returns null when this type already has poolSize instances out or every slot is taken.
    /// Otherwise it takes the first null slot and hands the instance that slot's data object and
    /// index, then records the type so the slot is saved.
    /// </summary>
    public Powerup SpawnPowerup(PowerupType type, Vector3 position)
    {
        var pool = _pools[(int)type];
        if (pool.CountActive >= poolSize) return null;

        var index = -1;
        for (var i = 0; i < PowerupsData.MaxPowerups; i++)
        {
            if (_activePowerups[i] != null) continue;
            index = i;
            break;
        }
        if (index < 0) return null;

        position.z = depth;

        var instance = pool.Get();
        instance.Reset(_data.instances[index].data, position, index);

        _data.instances[index].type = instance.type;
        _activePowerups[index] = instance;
        _activeCount++;

        return instance;
    }

    /// <summary>
    /// Marking the record Invalid makes PowerupInstance skip it on save and makes Reload skip it on
    /// load.
    /// </summary>
    public void ReleasePowerup(int active_index)
    {
        var powerup = _activePowerups[active_index];
        _pools[(int)powerup.type].Release(powerup);

        _activePowerups[active_index] = null;
        _activeCount--;

        _data.instances[active_index].type = PowerupType.Invalid;
    }

    private void TrySpawnPowerup()
    {
        if (_data.powerupRemaining > 0.0f)
            _data.powerupRemaining -= Time.deltaTime;
        else
        {
            // spawnRate is a (min, max) range that shifts by powerupSpawnIncrease each time a
            // spawn fires, and the next wait is drawn from the shifted range.
            _data.spawnRate += _mode.powerupSpawnIncrease;
            _data.powerupRemaining = _data.random.Range(_data.spawnRate.x, _data.spawnRate.y);

            // The generator returns an index into powerupProbabilities, whose base weights
            // Configure loaded, and that entry gives the type to spawn.
            var type = _mode.powerupProbabilities[_data.powerupGenerator.Generate()].type;

            var spawn = Vector3.zero;

            spawn.x = _data.random.Range(_mode.powerupSpawnX.x, _mode.powerupSpawnX.y);
            spawn.y = _data.random.Range(_mode.powerupSpawnY.x, _mode.powerupSpawnY.y);
            var powerup = SpawnPowerup(type, spawn);

            if (powerup == null) return; // No powerups available

            // With the Pacemaker upgrade a bonus pickup gets bonus 1 when Value() is at most 0.5,
            // otherwise 0.
            if (powerup.type == PowerupType.Life && _world.HasUpgrade(UpgradeType.Pacemaker))
                // Use a 50% chance for the bonus
                powerup.SetBonus(_data.random.Value() <= 0.5 ? 1 : 0);
        }
    }

    private void TrySpawnGold()
    {
        if (_data.goldRemaining > 0.0f)
        {
            _data.goldRemaining -= Time.deltaTime;
            return;
        }

        _data.goldRemaining = _data.random.Range(_mode.powerupGoldTimeout.x, _mode.powerupGoldTimeout.y);

        var spawn = Vector3.zero;
        spawn.x = _data.random.Range(_mode.powerupSpawnX.x, _mode.powerupSpawnX.y);
        spawn.y = _data.random.Range(_mode.powerupSpawnY.x, _mode.powerupSpawnY.y);

        // Compute our bonus value, in this case return the largest value from a tight distribution
        var bonus = 0;
        // Each draw at or above powerupGoldDistribution adds one. The break comes only after bonus
        // exceeds powerupGoldMaxBonus, so with a max of 2 the largest result is 3.
        while (_data.random.Value() >= _mode.powerupGoldDistribution)
        {
            bonus++;
            if (bonus > _mode.powerupGoldMaxBonus) break;
        }

        var powerup = SpawnPowerup(PowerupType.Coin, spawn);
        if (powerup == null) return;

        powerup.SetBonus(bonus);
    }

    // ------------------------------------------ Unity ------------------------------------------

    private ObjectPool<Powerup> CreatePool(GameObject prefab)
    {
        void OnGet(Powerup powerup)
        {
            powerup.gameObject.SetActive(true);
        }

        void OnRelease(Powerup powerup)
        {
            powerup.gameObject.SetActive(false);
        }

        void OnDestroy(Powerup powerup)
        {
            Destroy(powerup.gameObject);
        }

        Powerup Create()
        {
            var instance = Instantiate(prefab);
            instance.transform.parent = transform;
            var powerup = instance.GetComponent<Powerup>();

            powerup.Configure(_world);

            return powerup;
        }

        // Collection checks are on, capacity is poolSize and the pool keeps at most 100 released
        // objects.
        var result = new ObjectPool<Powerup>(Create, OnGet, OnRelease, OnDestroy, true, poolSize, 100);

        // Pre-load instances so they are all configured (and don't end up configured mid-game)
        for (var i = 0; i < poolSize; i++) result.Release(Create()); 

        return result;
    }

    /// <summary>
    /// Slot storage is sized once from the static MaxPowerups and reused across Reset and Reload.
    /// </summary>
    private void Awake()
    {
        // We use a container that matches the indices of the PowerupData 1-1, but can be used to quickly reference powerup instances directly
        _activePowerups = new Powerup[PowerupsData.MaxPowerups];
        _activeCount = 0;
    }

    private void Update()
    {
        if (_world == null ||
            _world.State != WorldState.Playing ||
            _world.type == WorldType.Tutorial) return;
        // When every slot is full, both timers stop ticking until a slot frees up.
        if (_activeCount >= PowerupsData.MaxPowerups) return;
        TrySpawnPowerup();
        if (_mode.enableMoney)
            TrySpawnGold();
    }
}
