/*
 * Owns every live creature: regular ones come from one object pool per type and fill up to
 * CrittersData.MaxCritters numbered slots, while each bonus type has one prebuilt instance, and at
 * most one of these is active. All changing state, including slot types, timers, rates and the
 * three random streams, lives in a CrittersData object so it can be saved and later rebuilt by
 * Reload. Configure must run before Reset or Reload, and Awake must have allocated the slot and
 * overlap arrays first. Each playing frame, Update first tries a bonus spawn, then counts down the
 * regular timer, raises difficulty and places a walker or faller; the Kill methods end creatures,
 * which go back to their pools through ReleaseCritter.
 */
using UnityEngine;
using UnityEngine.Pool;

public class Critters : MonoBehaviour {
    [Header("Prefabs")]
    public Critter[] critterPrefabs;
    /// <summary>
    /// One instance is built per entry and stored at its type's index; bonusGenerator draws indexes
    /// into this array.
    /// </summary>
    public Critter[] bonusPrefabs;
    public Mesh[] parachutes;
    /// <summary>
    /// Serves as both the number of critters created up front per type and the cap on live critters
    /// of one type in SpawnCritter.
    /// </summary>
    public int poolSize;
    /// <summary>
    /// Z spacing between slots: slot i sits at i times depth, and the bonus sits past all of them
    /// at MaxCritters times depth.
    /// </summary>
    public float depth;

    [Header("Spawning")]
    public Vector2 fallHeight;
    public Vector2 fallPosition;
    public Vector2 fallPositionGain;
    public Vector2 fallPositionMax;
    /// <summary>
    /// x and y bound the random gap between regular spawns; the gain is added after each spawn, and
    /// the limits act as floors.
    /// </summary>
    public Vector2 spawnRateBase;
    public Vector2 spawnRateGain;
    public Vector2 spawnRateLimit;
    /// <summary>
    /// x is the starting chance that a spawn falls from above, and y caps that chance as it grows
    /// by fallProbabilityGain.
    /// </summary>
    public Vector2 fallProbability;
    public float   fallProbabilityGain;

    [Header("Bonus Critters")]
    public Vector2Int bonusScoreRange;
    public Vector2    bonusRateBase;
    public Vector2    bonusRateGain;
    public Vector2    bonusRateLimit;
    public Vector2    bonusFlierHeight;
    public Vector2    bonusJumperHeight;

    [Header("Mechanics")]
    public float   dyingTimeout;
    /// <summary>
    /// A spawn's speed scale is drawn from this range; the gain raises both ends after each
    /// successful regular spawn.
    /// </summary>
    public Vector2 speedScaleBase;
    public Vector2 speedScaleGain;

    private World _world;
    private ObjectPool<Critter>[] _critterPools;
    /// <summary>
    /// Filled by the overlap query in KillRadius; Awake sizes it for every critter, every powerup
    /// and one more collider.
    /// </summary>
    private Collider[] _radiusResults;
    private Critter[] _bonusCritters;
    /// <summary>
    /// Live regular critters by slot; null marks a free slot, and each index matches the same index
    /// in _data.instances.
    /// </summary>
    private Critter[] _activeCritters;
    /// <summary>
    /// Number of non-null slots, kept in step by SpawnCritter and ReleaseCritter.
    /// </summary>
    private int _activeCount;

    /// <summary>
    /// For a new game this is the SaveData object itself, so everything written here is what gets
    /// saved.
    /// </summary>
    private CrittersData _data;

    /// <summary>
    /// A full configure builds the pools and bonus instances; with rebuild_inplace it only
    /// refreshes outfits on what already exists, so an earlier full configure is required.
    /// </summary>
    public void Configure(World world, bool rebuild_inplace)
    {
        _world = world;

        // A new game binds to the saved critter data; other world types keep their existing data,
        // or create fresh data the first time.
        if (_world.type == WorldType.Regular)
        {
            _data = SaveData.Instance.critters;
        }
        else if (_data == null)
        {
            _data = new CrittersData();
        }

        if (rebuild_inplace)
        {
            for (int i = 0; i < CrittersData.MaxCritters; ++i)
            {
                if (_activeCritters[i] != null)
                {
                    _activeCritters[i].UpdateOutfit(true);
                }
            }
            if (_data.bonus.type != CritterType.Invalid)
            {
                _bonusCritters[(int)_data.bonus.type].UpdateOutfit(true);
            }
            return;
        }

        // CritterType.Count is the upper bound on any type value used as an index.
        _critterPools = new ObjectPool<Critter>[(int)CritterType.Count];
        for (int i = 0; i < critterPrefabs.Length; ++i)
        {
            _critterPools[(int)critterPrefabs[i].type] = CreatePool(critterPrefabs[i].gameObject);
        }

        _bonusCritters = new Critter[(int)CritterType.Count];
        for (int i = 0; i < bonusPrefabs.Length; ++i)
        {
            // Bonus instances are not pooled: each is created inactive and reused by switching it
            // on and off.
            GameObject bonus_obj = GameObject.Instantiate(bonusPrefabs[i].gameObject);
            bonus_obj.transform.parent = transform;

            bonus_obj.SetActive(false);

            Critter critter = bonus_obj.GetComponent<Critter>();
            critter.Configure(_world, false);

            _bonusCritters[(int)bonusPrefabs[i].type] = critter;
        }

        // Runs on every full configure, before Reset or Reload seeds the generators.
        _data.critterGenerator.SetBaseUniform();
        _data.bonusGenerator.SetBaseUniform();
    }

    /// <summary>
    /// Starts a fresh run from one seed: rates go to their base values, or to late-game values for
    /// special seed index 5, and every slot and the bonus are emptied.
    /// </summary>
    public void Reset(uint seed)
    {
        // XOR with a different constant per stream gives three separate sequences from the one
        // seed.
        _data.critterGenerator.Reset(seed ^ CrittersData.SeedRegular);
        _data.bonusGenerator.Reset(seed ^ CrittersData.SeedBonus);
        _data.random.Reset(seed ^ CrittersData.SeedRandom);

        if (_world.SpecialSeedIndex == 5)
        {
            _data.spawnRate = spawnRateLimit;
            // Equals the speed scale reached after 100 successful spawns' worth of gain.
            _data.speedScale = speedScaleBase + speedScaleGain * 100.0f;
            _data.bonusRate = bonusRateLimit;
            _data.fallProbability = fallProbability.y;
            // Midpoint of the start and max fall ranges, e.g. start (-2,2) and max (-6,6) give
            // (-4,4).
            _data.fallPosition = (fallPositionMax + fallPosition) * 0.5f;
        }
        else
        {
            _data.spawnRate = spawnRateBase;
            _data.speedScale = speedScaleBase;
            _data.bonusRate = bonusRateBase;
            _data.fallProbability = fallProbability.x;
            _data.fallPosition = fallPosition;
        }

        // The first regular spawn comes after a quarter of the base minimum gap, e.g. 4 s gives 1
        // s; the bonus countdown starts at three quarters of its base minimum.
        _data.spawnRemaining = spawnRateBase.x * 0.25f;
        _data.bonusRemaining = bonusRateBase.x * 0.75f;

        // Occupied slots go back to their pools; free slots still get their saved type cleared, so
        // stale save data cannot bring them back in Reload.
        for (int i = 0; i < CrittersData.MaxCritters; ++i)
        {
            if (_activeCritters[i] != null)
            {
                ReleaseCritter(i);
            }
            else
            {
                _data.instances[i].type = CritterType.Invalid;
            }
        }
        // Every bonus instance is switched off whether active or not, and each call also clears
        // the saved bonus type.
        for (int i = 0; i < _bonusCritters.Length; ++i)
        {
            if (_bonusCritters[i] != null)
            {
                ReleaseBonusCritter(i);
            }
        }

        // ReleaseCritter lowered the count once per occupied slot; zeroing it here matches the
        // now-empty slot array.
        _activeCount = 0;
    }

    /// <summary>
    /// Rebuilds live critters from saved data; the generators keep their restored state and are
    /// seeded only if the save left them uninitialized.
    /// </summary>
    public void Reload(uint seed)
    {
        if (!_data.critterGenerator.Initialized)
        {
            _data.critterGenerator.Reset(seed ^ CrittersData.SeedRegular);
        }
        if (!_data.bonusGenerator.Initialized)
        {
            _data.bonusGenerator.Reset(seed ^ CrittersData.SeedBonus);
        }

        _activeCount = 0;
        for (int i = 0; i < CrittersData.MaxCritters; ++i)
        {
            // A non-negative saved type marks an occupied slot; each one gets a pooled critter
            // that restores its own state from the saved data.
            if ((int)_data.instances[i].type >= 0)
            {
                Critter critter = _critterPools[(int)_data.instances[i].type].Get();
                critter.Reload(_data.instances[i].data, i);

                _activeCritters[i] = critter;
                ++_activeCount;
            }
        }
        // The bonus is restored using its type as its index, the same value SpawnBonus passes to
        // Reset.
        if ((int)_data.bonus.type >= 0)
        {
            _bonusCritters[(int)_data.bonus.type].gameObject.SetActive(true);
            _bonusCritters[(int)_data.bonus.type].Reload(_data.bonus.data, (int)_data.bonus.type);
        }
    }

    /// <summary>
    /// Returns the slot's critter to its pool, which switches it off, and marks the slot free in
    /// both the live array and the save data; the slot must be occupied.
    /// </summary>
    public void ReleaseCritter(int active_index)
    {
        Critter critter = _activeCritters[active_index];
        _critterPools[(int)critter.type].Release(critter);
        _activeCritters[active_index] = null;
        --_activeCount;

        _data.instances[active_index].type = CritterType.Invalid;
    }

    /// <summary>
    /// The index is taken to be the active bonus type; the saved bonus type is cleared either way.
    /// </summary>
    public void ReleaseBonusCritter(int bonus_index)
    {
        _data.bonus.type = CritterType.Invalid;
        _bonusCritters[bonus_index].gameObject.SetActive(false);
    }

    /// <summary>
    /// With ignore_dead, slots are counted one by one, skipping Dying critters; otherwise the
    /// cached count is used. The active bonus is added under the same rule.
    /// </summary>
    public int CountActive(bool ignore_dead)
    {
        int count = 0;
        if (ignore_dead)
        {
            for (int i = 0; i < CrittersData.MaxCritters; ++i)
            {
                if (_activeCritters[i] == null)
                {
                    continue;
                }
                if (_activeCritters[i].State == CritterState.Dying)
                {
                    continue;
                }

                count += 1;
            }
        }
        else
        {
            count = _activeCount;
        }

        if (_data.bonus.type != CritterType.Invalid)
        {
            if (!ignore_dead || _bonusCritters[(int)_data.bonus.type].State != CritterState.Dying)
            {
                count += 1;
            }
        }

        return count;
    }

    /// <summary>
    /// Kills one random living creature, with the bonus as the last candidate after all slots, and
    /// returns whether a kill happened.
    /// </summary>
    public bool KillRandom(Sprite effect, int bonus)
    {
        int count = CountActive(true);
        if (count == 0)
        {
            return false;
        }

        // pick is a zero-based position among the candidates, e.g. with three candidates, pick 2
        // selects the third occupied slot, or the bonus if only two slots are occupied.
        int pick = _data.random.Range(0, count);
        // With PaperStraw, each kill leaves a puddle obstacle at the victim's x.
        bool special = _world.HasUpgrade(UpgradeType.PaperStraw);

        for (int i = 0; i < CrittersData.MaxCritters; ++i)
        {
            if (_activeCritters[i] == null)
            {
                continue;
            }

            // Once pick reaches zero, each following occupied slot is tried in turn until one
            // accepts the kill.
            if (pick > 0)
            {
                pick -= 1;
                continue;
            }

            if (_activeCritters[i].Kill(Vector3.zero, bonus, true, true, false))
            {
                _activeCritters[i].SetKillEffect(effect);
                if (special)
                {
                    _world.obstacles.SpawnObstacle(ObstacleType.Puddle, _activeCritters[i].transform.position.x);
                }

                return true;
            }
        }

        // pick is zero here either because it equalled the number of occupied slots or because
        // every slot from the chosen one onward refused; the bonus is then tried last.
        if (pick > 0 || _data.bonus.type == CritterType.Invalid)
        {
            return false;
        }

        Critter critter = _bonusCritters[(int)_data.bonus.type];

        if (critter.Kill(Vector3.zero, bonus, true, true, false))
        {
            critter.SetKillEffect(effect);
            if (special)
            {
                _world.obstacles.SpawnObstacle(ObstacleType.Puddle, critter.transform.position.x);
            }

            return true;
        }
        return false;
    }

    /// <summary>
    /// Tries to kill every slot and the bonus, returning how many Kill calls succeeded, with a
    /// puddle per success under PaperStraw.
    /// </summary>
    public int KillAll(int bonus)
    {
        int killed = 0;
        bool special = _world.HasUpgrade(UpgradeType.PaperStraw);

        for (int i = 0; i < CrittersData.MaxCritters; ++i)
        {
            if (_activeCritters[i] == null)
            {
                continue;
            }

            if (_activeCritters[i].Kill(Vector3.zero, bonus, false, true, false))
            {
                killed += 1;
                if (special)
                {
                    _world.obstacles.SpawnObstacle(ObstacleType.Puddle, _activeCritters[i].transform.position.x);
                }
            }
        }

        if (_data.bonus.type != CritterType.Invalid)
        {
            Critter critter = _bonusCritters[(int)_data.bonus.type];

            if (critter.Kill(Vector3.zero, bonus, false, true, false))
            {
                killed += 1;
                if (special)
                {
                    _world.obstacles.SpawnObstacle(ObstacleType.Puddle, critter.transform.position.x);
                }
            }
        }

        return killed;
    }

    /// <summary>
    /// Kills every critter whose collider overlaps the sphere and consumes powerups inside it,
    /// returning the number of critters hit.
    /// </summary>
    public int KillRadius(Vector3 position, float radius, int bonus)
    {
        if (_world.HasUpgrade(UpgradeType.NutCracker))
        {
            // For example, a radius of 2 becomes 3.
            radius *= 1.5f;
        }

        // The non-allocating query fills at most the buffer's length, so extra hits beyond the
        // size set in Awake are dropped.
        int num = Physics.OverlapSphereNonAlloc(position, radius, _radiusResults);

        // Firecracker adds one to the bonus per critter in range before any kill, so every victim
        // gets the same total, e.g. base 1 with three critters gives 4.
        if (_world.HasUpgrade(UpgradeType.Firecracker))
        {
            for (int i = 0; i < num; ++i)
            {
                if (_radiusResults[i].gameObject.TryGetComponent<Critter>(out _))
                {
                    bonus += 1;
                }
            }
        }

        int kills = 0;
        for (int i = 0; i < num; ++i)
        {
            GameObject obj = _radiusResults[i].gameObject;
            if (obj.TryGetComponent<Critter>(out Critter critter))
            {
                // Counted whether or not Kill succeeds, so critters already dying still add to the
                // total and to the achievement check.
                kills += 1;
                critter.Kill(Vector3.zero, bonus, true, true, false);
            }
            else if (obj.TryGetComponent<Powerup>(out Powerup powerup))
            {
                powerup.Consume();
            }
        }

        if (kills >= 5)
        {
            Platform.ReportAchievement(AchievementType.BigBoom, true);
        }

        return kills;
    }

    /// <summary>
    /// Places a pooled critter of the given type in the lowest free slot, or returns null when that
    /// type already has poolSize active or every slot is full.
    /// </summary>
    public Critter SpawnCritter(CritterType type, Vector3 origin, float speed, CritterState state)
    {
        ObjectPool<Critter> pool = _critterPools[(int)type];

        if (pool.CountActive >= poolSize)
        {
            return null;
        }

        if (_activeCount >= CrittersData.MaxCritters)
        {
            return null;
        }
        // The count is raised before the slot search; the check above means a free slot exists.
        ++_activeCount;

        int active_index = 0;
        for (int i = 0; i < CrittersData.MaxCritters; ++i)
        {
            if (_activeCritters[i] == null)
            {
                active_index = i;
                break;
            }
        }
        // Each slot has its own depth, e.g. slot 3 with depth 0.1 gives z 0.3, so overlapping
        // critters never share a z.
        origin.z = active_index * depth;

        Critter critter = pool.Get();
        // The critter keeps its state in the slot's saved data, so later saves capture it.
        critter.Reset(_data.instances[active_index].data, state, origin, active_index, speed);
        _activeCritters[active_index] = critter;
        _data.instances[active_index].type = type;

        return critter;
    }

    /// <summary>
    /// Builds a pool whose callbacks switch critters on and off, filled up front with poolSize
    /// inactive critters.
    /// </summary>
    private ObjectPool<Critter> CreatePool(GameObject prefab)
    {
        void OnGet(Critter critter)
        {
            critter.gameObject.SetActive(true);
        }

        void OnRelease(Critter critter)
        {
            critter.gameObject.SetActive(false);
        }

        void OnDestroy(Critter critter)
        {
            Destroy(critter.gameObject);
        }

        Critter CreateCritter()
        {
            GameObject obj = GameObject.Instantiate(prefab);
            obj.transform.parent = transform;

            Critter critter = obj.GetComponent<Critter>();
            critter.Configure(_world, true);

            return critter;
        }

        // Collection checks are on; the pool starts with room for poolSize and keeps at most 100
        // released critters, destroying any beyond that.
        ObjectPool<Critter> pool = new ObjectPool<Critter>(CreateCritter, OnGet, OnRelease, OnDestroy,
                                                           true, poolSize, 100);

        // Releasing freshly made critters fills the pool and runs OnRelease, so they start
        // switched off.
        for (int i = 0; i < poolSize; ++i)
        {
            pool.Release(CreateCritter());
        }

        return pool;
    }

    /// <summary>
    /// At most one bonus is alive; special seed indexes 0, 1 and 4 force a fixed type with no
    /// timer, so a new one appears on the first frame after the last is released.
    /// </summary>
    private void SpawnBonus()
    {
        if ((int)_data.bonus.type >= 0)
        {
            return;
        }

        CritterType type = CritterType.Invalid;

        if (_world.SpecialSeedIndex == 0)
        {
            type = CritterType.Grasshopper;
        }
        else if (_world.SpecialSeedIndex == 1)
        {
            type = CritterType.Mangolin;
        }
        else if (_world.SpecialSeedIndex == 4)
        {
            type = CritterType.Hawk;
        }
        else
        {
            // Otherwise spawning waits until the score reaches bonusScoreRange.x, then runs a
            // countdown.
            if (_world.Score < bonusScoreRange.x)
            {
                return;
            }

            _data.bonusRemaining -= Time.deltaTime;
            if (_data.bonusRemaining > 0.0f)
            {
                return;
            }

            // The next gap is drawn from the current range before the gain changes that range.
            _data.bonusRemaining = _data.random.Range(_data.bonusRate.x, _data.bonusRate.y);

            // Between the two scores, a random threshold decides skips: a score below the
            // threshold skips this spawn, so skips grow rarer as the score nears
            // bonusScoreRange.y.
            bool skip = false;
            if (_world.Score < bonusScoreRange.y)
            {
                int threshold = _data.random.Range(bonusScoreRange.x, bonusScoreRange.y);
                skip = _world.Score < threshold;
            }

            // A skipped spawn still advances the rate, but by only half the gain.
            if (skip)
            {
                _data.bonusRate += bonusRateGain * 0.5f;
            }
            else
            {
                _data.bonusRate += bonusRateGain;
            }
            // Limits are floors on each end, e.g. rate (10,20) with gain (-1,-2) becomes (9,18),
            // and it stops falling at the limit.
            if (_data.bonusRate.x < bonusRateLimit.x)
            {
                _data.bonusRate.x = bonusRateLimit.x;
            }
            if (_data.bonusRate.y < bonusRateLimit.y)
            {
                _data.bonusRate.y = bonusRateLimit.y;
            }

            if (skip)
            {
                return;
            }

            // The generator yields an index into bonusPrefabs, which needs at least as many
            // entries as the generator has outcomes.
            int bonus_index = _data.bonusGenerator.Generate();
            type = bonusPrefabs[bonus_index].type;
        }

        float speed = _data.random.Range(_data.speedScale.x, _data.speedScale.y);
        Vector3 pos = Vector3.zero;
        // Bonus creatures enter at the left edge, x equal to the world's negative size, placed
        // past every regular slot in z.
        pos.x = -_world.size;
        pos.z = CrittersData.MaxCritters * depth;

        _bonusCritters[(int)type].gameObject.SetActive(true);
        _data.bonus.type = type;

        CritterState state = CritterState.Walking;

        // Jumpers and fliers start at a random height from their own range; other types stay at y
        // 0, and only their state differs.
        if (type == CritterType.Grasshopper)
        {
            pos.y = _data.random.Range(bonusJumperHeight.x, bonusJumperHeight.y);
            state = CritterState.Jumping;
        }
        else if (type == CritterType.Hawk)
        {
            pos.y = _data.random.Range(bonusFlierHeight.x, bonusFlierHeight.y);
            state = CritterState.Flying;
        }
        else if (type == CritterType.Mangolin)
        {
            state = CritterState.Rolling;
        }

        _bonusCritters[(int)type].Reset(_data.bonus.data, state, pos, (int)type, speed);
    }

    /// <summary>
    /// Runs only while a non-tutorial world is playing and time is flowing; the bonus attempt runs
    /// every such frame, before the regular timer.
    /// </summary>
    private void Update() {
        if (_world == null || _world.State != WorldState.Playing || _world.type == WorldType.Tutorial)
        {
            return;
        }
        if (_world.TimeStopped)
        {
            return;
        }

        SpawnBonus();

        _data.spawnRemaining -= Time.deltaTime;
        // With all slots full, the timer keeps running down, so a spawn follows on the first frame
        // a slot frees.
        if (_data.spawnRemaining > 0 || _activeCount >= CrittersData.MaxCritters)
        {
            return;
        }

        // Difficulty rises only when a spawn is due, so a full board pauses it.
        _data.fallProbability += fallProbabilityGain;
        if (_data.fallProbability > fallProbability.y)
        {
            _data.fallProbability = fallProbability.y;
        }

        // The range widens on its own ends: the left is capped from below and the right from above,
        // e.g. (-2,2) plus gain (-0.5,0.5) with max (-3,4) goes to (-2.5,2.5), then (-3,3), then
        // (-3,3.5).
        _data.fallPosition += fallPositionGain;
        if (_data.fallPosition.x <= fallPositionMax.x)
        {
            _data.fallPosition.x = fallPositionMax.x;
        }
        if (_data.fallPosition.y >= fallPositionMax.y)
        {
            _data.fallPosition.y = fallPositionMax.y;
        }

        // The gap is drawn before the gain is applied, so the new rate takes effect from the
        // following spawn.
        _data.spawnRemaining = _data.random.Range(_data.spawnRate.x, _data.spawnRate.y);

        _data.spawnRate += spawnRateGain;
        // x is floored at its limit, then y is kept at least 0.05 above x, then y is floored at
        // its own limit, in that order.
        if (_data.spawnRate.x < spawnRateLimit.x)
        {
            _data.spawnRate.x = spawnRateLimit.x;
        }
        if (_data.spawnRate.y <= _data.spawnRate.x)
        {
            _data.spawnRate.y = _data.spawnRate.x + 0.05f;
        }
        if (_data.spawnRate.y < spawnRateLimit.y)
        {
            _data.spawnRate.y = spawnRateLimit.y;
        }

        CritterState state = CritterState.Walking;
        Vector3 pos = Vector3.zero;
        float speed = _data.random.Range(_data.speedScale.x, _data.speedScale.y);

        // A faller starts at a random x within the current fall range and a random height; a
        // walker enters on the ground at the left edge.
        if (_data.random.Value() < _data.fallProbability)
        {
            state = CritterState.Falling;
            pos.x = _data.random.Range(_data.fallPosition.x, _data.fallPosition.y);
            pos.y = _data.random.Range(fallHeight.x, fallHeight.y);
        }
        else
        {
            pos.x = -_world.size;
        }

        // Special seed index 2 spawns only Hamster critters.
        if (_world.SpecialSeedIndex == 2)
        {
            if (SpawnCritter(CritterType.Hamster, pos, speed, state) != null)
            {
                _data.speedScale += speedScaleGain;
            }
        }
        else
        {
            // Makes up to one attempt per prefab, each with a freshly generated type, so a full
            // pool for one type can fall back to another; speed scale rises only after a success.
            for (int i = 0; i < critterPrefabs.Length; ++i)
            {
                int type_index = _data.critterGenerator.Generate();
                CritterType type = critterPrefabs[type_index].type;

                if (SpawnCritter(type, pos, speed, state) != null)
                {
                    _data.speedScale += speedScaleGain;
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Reset, Reload and SpawnCritter rely on these arrays already existing.
    /// </summary>
    private void Awake() {
        _radiusResults = new Collider[CrittersData.MaxCritters + PowerupsData.MaxPowerups + 1];
        _activeCritters = new Critter[CrittersData.MaxCritters];
    }
}
