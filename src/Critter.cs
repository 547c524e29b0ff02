/*
 * Runs one creature frame by frame from a CritterData record that holds its changing state, so the
 * creature can be saved and restored. After Awake, Configure must bind the world before Reset
 * starts a fresh creature or Reload restores a saved one. Update picks a step by state: falling,
 * parachute ditching, walking or rolling past puddles and walls, or dying. Kill switches to Dying,
 * hides the body and shows the score popup, which UpdateDying floats and fades until a timeout
 * releases the creature. Walking past _edge releases it as an escape, which costs a life.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class Critter : MonoBehaviour
{
    [Header("Critter")]
    public CritterType type;

    [Header("Movement")]
    public float baseSpeed;
    /// <summary>
    /// Scales puddle effects down: with puddleSlow 0.5 and slowResistance 0.2 the slow fraction is
    /// 0.4, and the speed cap is puddleMaxSpeed divided by 0.8.
    /// </summary>
    public float slowResistance;

    [Header("Falling")]
    public float fallSpeed;
    public float parachuteSpeed;
    public float parachuteRotationSpeed;
    /// <summary>
    /// x is the stowed local height, below which a ditched parachute is hidden; y is the deployed
    /// height while falling.
    /// </summary>
    public Vector2 parachuteHeight;
    /// <summary>
    /// Lower and upper swing limits in degrees about Z; the swing starts at a random angle between
    /// them.
    /// </summary>
    public Vector2 parachuteAngle;
    /// <summary>
    /// Ground height: falling stops here, and every non-airborne spawn is placed at this y.
    /// </summary>
    public float targetHeight;

    [Header("Scoring")]
    public Image scoreEffect;
    public TextMeshProUGUI scoreText;
    /// <summary>
    /// Font size range: x for 0 points, y for 6 or more points.
    /// </summary>
    public Vector2 scoreSize;
    public Gradient scoreColor;
    /// <summary>
    /// Upward speed of the score popup's anchored position, per second.
    /// </summary>
    public float scoreSpeed;
    /// <summary>
    /// Seconds for the popup's alpha to fall from 1 to 0.
    /// </summary>
    public float scoreFade;
    public int points;
    /// <summary>
    /// Extra points added on top of points when a creature starts Falling or Jumping.
    /// </summary>
    public int pointsFalling;
    public bool bird;

    [Header("Sounds")]
    public AudioClip[] deathSounds;
    public AudioClip[] deathMinimal;

    [Header("Components")]
    public MeshFilter hat;
    public MeshFilter scarf;
    public MeshFilter[] boots;
    public MeshFilter parachute;
    public GameObject goggles;
    /// <summary>
    /// Hidden on death and shown again by Reset; while rolling each one gets the rolling rotation.
    /// </summary>
    public GameObject[] bodyParts;
    public ParticleSystem deathParticles;

    protected Animator _animator;
    protected AudioSource _audioSource;
    protected Rigidbody _body;
    protected Collider _collider;
    protected RectTransform _scoreTransform;

    protected Settings _settings;
    /// <summary>
    /// Null until Configure; Update does nothing while it is null.
    /// </summary>
    protected World? _world;
    /// <summary>
    /// Set by Reset or Reload and cleared on release, so State and the update steps work only in
    /// between.
    /// </summary>
    protected CritterData? _data;

    /// <summary>
    /// Full-path hashes in the Base layer, computed once so Play calls don't hash strings.
    /// </summary>
    protected static readonly int _AnimFall = Animator.StringToHash("Base.Fall");
    protected static readonly int _AnimFly = Animator.StringToHash("Base.Fly");
    protected static readonly int _AnimIdle = Animator.StringToHash("Base.Idle");
    protected static readonly int _AnimJump = Animator.StringToHash("Base.Jump");
    protected static readonly int _AnimLand = Animator.StringToHash("Base.Land");
    protected static readonly int _AnimWalk = Animator.StringToHash("Base.Walk");

    /// <summary>
    /// The world's size plus the collider's half-width, so the whole body has crossed before it
    /// counts as escaped.
    /// </summary>
    private float _edge;
    /// <summary>
    /// Slot passed back to the critter manager on release; -1 when not in use.
    /// </summary>
    private int _activeIndex;
    private bool _pooled;
    /// <summary>
    /// Set only in Awake, so the achievement is reported at most once per object, even when a
    /// pooled object is reused.
    /// </summary>
    private bool _checkSandwich;

    public CritterState State { get { return _data!.state; } }

    /// <summary>
    /// Reads _collider, so it must run after Awake; it must also run before Reset or Reload, which
    /// use _world.
    /// </summary>
    public void Configure(World world, bool pooled)
    {
        _world = world;
        _pooled = pooled;
        _edge = _collider.bounds.extents.x + _world.size;
    }

    /// <summary>
    /// speed_scale multiplies both baseSpeed and the animation rate, and a scale of 0 makes a
    /// standing, idle creature. Example: points 2 and pointsFalling 3 give a falling creature 5
    /// points.
    /// </summary>
    public virtual void Reset(CritterData data, CritterState state, Vector3 origin, int active_index, float speed_scale)
    {
        _data = data;
        // Points start again from the prefab value each time, so a reused object never carries
        // over an earlier total.
        _data.points = points;

        if (state == CritterState.Falling)
        {
            if (_animator != null)
            {
                _animator.Play(_AnimFall);
                _animator.speed = 0.5f;
            }

            if (parachute != null)
            {
                // Keeps the parachute's resting x and z, lifts it to the deployed height, and
                // stores the angle and direction so Reload can restore the swing.
                _data.parachutePosition = parachute.gameObject.transform.localPosition;
                _data.parachutePosition.y = parachuteHeight.y;
                _data.parachuteAngle = Random.Range(parachuteAngle.x, parachuteAngle.y);
                _data.parachuteDir = Random.value >= 0.5f;

                parachute.gameObject.SetActive(true);
                parachute.gameObject.transform.localPosition = _data.parachutePosition;

                // The mesh index is kept in the record so a reload shows the same parachute.
                _data.parachuteMesh = Random.Range(0, _world.critters.parachutes.Length);
                parachute.sharedMesh = _world.critters.parachutes[_data.parachuteMesh];
            }

            if (goggles != null)
            {
                goggles.SetActive(true);
            }

            _data.fallSpeed = fallSpeed;
            if (_world.HasUpgrade(UpgradeType.BugSpray))
            {
                // Example: a fallSpeed of 2 becomes 1.3.
                _data.fallSpeed *= 0.65f;
            }

            _data.points += pointsFalling;
        }
        else if (state == CritterState.Jumping)
        {
            if (_animator != null)
            {
                _animator.Play(_AnimJump);
                _animator.speed = 1.0f;
            }

            _data.points += pointsFalling;
        }
        else if (state == CritterState.Flying)
        {
            if (_animator != null)
            {
                _animator.Play(_AnimFly);
                _animator.speed = speed_scale;
            }
        }
        else
        {
            // Ground-bound states ignore the given origin's height.
            origin.y = targetHeight;

            if (_animator != null)
            {
                // A zero scale plays idle at normal rate, so the creature is not frozen in a walk
                // pose.
                if (speed_scale == 0.0f)
                {
                    _animator.Play(_AnimIdle);
                    _animator.speed = 1.0f;
                }
                else
                {
                    _animator.Play(_AnimWalk);
                    _animator.speed = speed_scale;
                }
            }

            if (parachute != null)
            {
                // Stores the parachute at its stowed height, then hides it.
                _data.parachutePosition = parachute.gameObject.transform.localPosition;
                _data.parachutePosition.y = parachuteHeight.x;
                parachute.gameObject.SetActive(false);
            }

            if (goggles != null)
            {
                goggles.SetActive(state == CritterState.Rolling);
            }
        }

        // A pooled object may still have its body hidden from an earlier death.
        for (int ii = 0; ii < bodyParts.Length; ++ii)
        {
            bodyParts[ii].SetActive(true);
        }

        // Kill disables the collider, so a reused object must turn it back on.
        _collider.enabled = true;

        _data.state = state;
        _activeIndex = active_index;
        _data.angle = 0.0f;
        _data.baseSpeed = baseSpeed * speed_scale;
        _data.baseSpeedScale = speed_scale;

        _data.blocked = false;
        _data.slowed = false;
        _data.slowedDuration = 0;
        // A bounceSpeed of zero still takes UpdateMovement's knockback branch for one frame, and
        // the decay then makes it negative; normal walking applies only while it is negative.
        _data.bounceSpeed = 0.0f;

        transform.position = origin;
        _body.position = origin;
        // _data.position is the value Update copies to the transform and body each frame.
        _data.position = origin;

        // Hides a popup left over from an earlier death.
        scoreText.gameObject.SetActive(false);
        scoreEffect.gameObject.SetActive(false);

        UpdateOutfit(true);
    }

    /// <summary>
    /// Rebuilds the visuals from a saved record without choosing new random values: points, speeds,
    /// parachute and outfit all come from the record.
    /// </summary>
    public virtual void Reload(CritterData data, int active_index)
    {
        _data = data;

        if (_data.state == CritterState.Falling)
        {
            if (_animator != null)
            {
                _animator.Play(_AnimFall);
                _animator.speed = 0.5f;
            }

            if (parachute != null)
            {
                parachute.gameObject.SetActive(true);
                parachute.gameObject.transform.localPosition = _data.parachutePosition;
                parachute.sharedMesh = _world.critters.parachutes[_data.parachuteMesh];
            }

            if (goggles != null)
            {
                goggles.SetActive(true);
            }
        }
        else if (_data.state == CritterState.Jumping)
        {
            if (_animator != null)
            {
                _animator.Play(_AnimJump);
                _animator.speed = 1.0f;
            }
        }
        else if (_data.state == CritterState.Flying)
        {
            if (_animator != null)
            {
                _animator.Play(_AnimFly);
                _animator.speed = _data.baseSpeedScale;
            }
        }
        else if (_data.state == CritterState.WalkingDitching)
        {
            if (_animator != null)
            {
                if (_data.baseSpeedScale == 0.0f)
                {
                    _animator.Play(_AnimIdle);
                }
                else
                {
                    _animator.Play(_AnimWalk);
                }
            }

            if (parachute != null)
            {
                parachute.gameObject.SetActive(true);
                parachute.gameObject.transform.localPosition = _data.parachutePosition;
                parachute.sharedMesh = _world.critters.parachutes[_data.parachuteMesh];
            }

            if (goggles != null)
            {
                goggles.SetActive(true);
            }
        }
        else
        {
            if (_animator != null)
            {
                if (_data.baseSpeedScale == 0.0f)
                {
                    _animator.Play(_AnimIdle);
                    _animator.speed = 1.0f;
                }
                else
                {
                    _animator.Play(_AnimWalk);
                    _animator.speed = _data.baseSpeedScale;
                }
            }

            if (parachute != null)
            {
                parachute.gameObject.SetActive(false);
            }

            if (goggles != null)
            {
                goggles.SetActive(_data.state == CritterState.Rolling);
            }
        }

        // A saved dying creature comes back mid-popup, with its body hidden, its collider off and
        // its score text rebuilt; its colour comes back on the next UpdateDying, which reapplies
        // _data.scoreColor.
        bool death = _data.state == CritterState.Dying;
        for (int ii = 0; ii < bodyParts.Length; ++ii)
        {
            bodyParts[ii].SetActive(!death);
        }

        if (death)
        {
            // Example: 3 points give a ratio of 0.5, so the font size is halfway between
            // scoreSize.x and scoreSize.y; 6 or more points give the largest size.
            float ratio = Mathf.Clamp(_data.points / 6.0f, 0.0f, 1.0f);

            scoreText.gameObject.SetActive(true);
            scoreText.SetText("+{0}", _data.points);
            scoreText.fontSize = Mathf.Lerp(scoreSize.x, scoreSize.y, ratio);
            _scoreTransform.anchoredPosition = _data.scorePosition;
        }
        else
        {
            scoreText.gameObject.SetActive(false);
        }

        _collider.enabled = !death;
        _activeIndex = active_index;

        transform.position = _data.position;
        _body.position = _data.position;

        // The kill sprite is not in the record, so it stays hidden after a reload.
        scoreEffect.gameObject.SetActive(false);

        // false keeps the outfit indices stored in the record.
        UpdateOutfit(false);
    }

    /// <summary>
    /// Each theme call gets the stored index by reference, so any index it picks is written back
    /// into _data and survives a save. All boots share one mesh.
    /// </summary>
    public void UpdateOutfit(bool randomize)
    {
        Theme theme = _world.CurrentTheme;
        if (hat != null)
        {
            hat.sharedMesh = theme.CritterHatMesh(ref _data.outfitHat, randomize);
        }

        if (scarf != null)
        {
            scarf.sharedMesh = theme.CritterScarfMesh(ref _data.outfitScarf, randomize);
        }

        if (boots.Length > 0)
        {
            Mesh boot_mesh = theme.CritterBootMesh(ref _data.outfitBoot, randomize);
            for (int ii = 0; ii < boots.Length; ++ii)
            {
                boots[ii].sharedMesh = boot_mesh;
            }
        }
    }

    /// <summary>
    /// Stays visible until the next Reset or Reload; Kill sets its colour to match the score.
    /// </summary>
    public void SetKillEffect(Sprite effect)
    {
        scoreEffect.sprite = effect;
        scoreEffect.gameObject.SetActive(true);
    }

    /// <summary>
    /// Returns false without effect if the creature is already dying, so a second hit scores
    /// nothing. set_position false leaves the particles where they were placed before.
    /// </summary>
    public bool Kill(Vector3 origin, int bonus, bool play_sound, bool update_score, bool set_position)
    {
        if (_data.state == CritterState.Dying)
        {
            return false;
        }

        // Must run before the state changes, because it reports whether the creature was hit while
        // falling.
        _world.UpdateHits(_data.state == CritterState.Falling);

        _data.state = CritterState.Dying;
        _data.scoreDuration = 0;

        if (_world.type == WorldType.Tutorial)
        {
            _world.tutorial.HitCritter();
        }

        _collider.enabled = false;
        for (int ii = 0; ii < bodyParts.Length; ++ii)
        {
            bodyParts[ii].SetActive(false);
        }

        if (deathParticles != null)
        {
            // On mobile the particles are skipped at Low render quality.
            if (!Platform.IsMobilePlatform() || _settings.RenderQuality != QualityLevel.Low)
            {
                if (set_position)
                {
                    deathParticles.transform.position = origin;
                }
                deathParticles.Play();
            }
        }

        if (play_sound)
        {
            SoundLevel level = _settings.Sound;
            if (level == SoundLevel.Minimal)
            {
                AudioClip clip = deathMinimal[Random.Range(0, deathMinimal.Length)];
                _audioSource.PlayOneShot(clip, 0.35f);
            }
            else if (level == SoundLevel.Full)
            {
                AudioClip clip = deathSounds[Random.Range(0, deathSounds.Length)];
                _audioSource.PlayOneShot(clip, 0.50f);
            }
        }

        if (update_score)
        {
            // BananaPeel doubles the whole total, bonus included, and only if the creature was in
            // a puddle on its last movement step. Example: 5 + 1 = 6, doubled to 12, and the ratio
            // clamps to 1.
            _data.points += bonus;
            if (_data.slowed && _world.HasUpgrade(UpgradeType.BananaPeel))
            {
                _data.points *= 2;
            }

            // The popup starts at the anchor origin, and the start is also stored so a save keeps
            // it.
            _scoreTransform.anchoredPosition = _data.scorePosition = Vector2.zero;
            float ratio = Mathf.Clamp(_data.points / 6.0f, 0.0f, 1.0f);

            scoreText.gameObject.SetActive(true);
            scoreText.SetText("+{0}", _data.points);
            scoreText.fontSize = Mathf.Lerp(scoreSize.x, scoreSize.y, ratio);
            // Stored so UpdateDying can fade the alpha while keeping the hue.
            scoreText.color = scoreEffect.color = _data.scoreColor = scoreColor.Evaluate(ratio);

            _world.UpdateScore(_data.points);
        }

        // LooseChange pays money for a kill made while time is stopped.
        if (_world.TimeStopped && _world.HasUpgrade(UpgradeType.LooseChange))
        {
            _world.UpdateMoney(1, 0.25f);
        }

        return true;
    }

    /// <summary>
    /// Runs even while time is stopped. The popup rises and fades: with scoreFade 1, the alpha is
    /// 0.75 after 0.25 s and is clamped at 0 once past 1 s.
    /// </summary>
    protected virtual void UpdateDying()
    {
        _data.scoreDuration += Time.deltaTime;

        _data.scorePosition.y += Time.deltaTime * scoreSpeed;
        _scoreTransform.anchoredPosition = _data.scorePosition;

        float alpha = (scoreFade - _data.scoreDuration) / scoreFade;
        if (alpha < 0.0f)
        {
            alpha = 0.0f;
        }

        _data.scoreColor.a = alpha;
        scoreEffect.color = scoreText.color = _data.scoreColor;

        // The timeout is measured by the same timer as the fade, so a timeout shorter than
        // scoreFade releases the creature before the popup is fully faded.
        if (_data.scoreDuration > _world.critters.dyingTimeout)
        {
            ReleaseCritter(true);
            return;
        }

        // A parachute still above its stowed height sinks at 1.5 times the ditching speed.
        if (parachute != null && _data.parachutePosition.y > parachuteHeight.x)
        {
            _data.parachutePosition.y -= parachuteSpeed * Time.deltaTime * 1.5f;
            parachute.gameObject.transform.localPosition = _data.parachutePosition;
        }
    }

    /// <summary>
    /// Always returns false, so Update writes the new position. A falling creature needs a
    /// parachute, because its rotation is set without a null check.
    /// </summary>
    protected virtual bool UpdateFalling()
    {
        _data.position.y -= _data.fallSpeed * Time.deltaTime;

        if (_data.position.y <= targetHeight)
        {
            _data.position.y = targetHeight;
            // Landing starts ditching, and from the next frame Update runs both UpdateDitching and
            // UpdateMovement.
            _data.state = CritterState.WalkingDitching;

            if (_animator != null)
            {
                if (_data.baseSpeedScale == 0.0f)
                {
                    _animator.Play(_AnimIdle);
                }
                else
                {
                    _animator.Play(_AnimWalk);
                }
            }
        }

        // The swing goes back and forth between parachuteAngle.x and parachuteAngle.y, clamping
        // and turning round at each limit.
        if (_data.parachuteDir)
        {
            _data.parachuteAngle += parachuteRotationSpeed * Time.deltaTime;
            if (_data.parachuteAngle > parachuteAngle.y)
            {
                _data.parachuteAngle = parachuteAngle.y;
                _data.parachuteDir = false;
            }
        }
        else
        {
            _data.parachuteAngle -= parachuteRotationSpeed * Time.deltaTime;
            if (_data.parachuteAngle < parachuteAngle.x)
            {
                _data.parachuteAngle = parachuteAngle.x;
                _data.parachuteDir = true;
            }
        }

        if (_animator != null)
        {
            _animator.speed = 0.5f;
        }
        parachute.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, _data.parachuteAngle);
        return false;
    }

    /// <summary>
    /// The base version leaves a jumping creature in place; it is virtual, so a subclass can move
    /// it and return true to skip Update's position write.
    /// </summary>
    protected virtual bool UpdateJumping()
    {
        return false;
    }

    /// <summary>
    /// Called before the time-stop check, so the parachute keeps sinking while time is stopped. It
    /// goes from the deployed height down to just below parachuteHeight.x, then the creature
    /// becomes plain Walking.
    /// </summary>
    protected virtual void UpdateDitching()
    {
        if (_data.parachutePosition.y < parachuteHeight.x)
        {
            _data.state = CritterState.Walking;
            parachute.gameObject.SetActive(false);
            return;
        }

        _data.parachutePosition.y -= parachuteSpeed * Time.deltaTime;
        parachute.gameObject.transform.localPosition = _data.parachutePosition;
    }

    /// <summary>
    /// Returns true when a wall stops or kills the creature, so Update skips the position write and
    /// the escape check for that frame.
    /// </summary>
    protected virtual bool UpdateMovement()
    {
        float speed = _data.baseSpeed;
        float speed_scale = _data.baseSpeedScale;
        float dst;

        if (_world.obstacles.CheckObstacle(ObstacleType.Puddle, _data.position.x))
        {
            float slow = _world.obstacles.puddleSlow * (1.0f - slowResistance);
            float max_speed = _world.obstacles.puddleMaxSpeed / (1.0f - slowResistance);
            speed -= speed * slow;
            // speed_scale is slowed too, so the walk animation matches the slower pace.
            speed_scale -= speed_scale * slow;
            if (speed > max_speed)
            {
                speed = max_speed;
            }

            _data.slowedDuration += Time.deltaTime;
            _data.slowed = true;
        }
        else
        {
            _data.slowed = false;
        }

        if (_animator != null)
        {
            // A scale of zero or less, as for an idle creature, plays at normal rate instead of
            // freezing.
            if (speed_scale <= 0.0f)
            {
                _animator.speed = 1.0f;
            }
            else
            {
                _animator.speed = speed_scale;
            }
        }

        dst = _data.position.x;
        // While bouncing, the creature moves back toward lower x as the knockback decays, and does
        // not walk forward.
        if (_data.bounceSpeed >= 0.0f)
        {
            dst -= _data.bounceSpeed * Time.deltaTime;
            _data.bounceSpeed -= _world.obstacles.knockbackDecay * Time.deltaTime;
        }
        else
        {
            dst += speed * Time.deltaTime;
        }

        if (_checkSandwich && _world.obstacles.CheckSandwich(_data.position.x))
        {
            Platform.ReportAchievement(AchievementType.ChickenSandwich, true);
            _checkSandwich = false;
        }

        // The wall is tested at the destination, so the creature stops before it enters the wall.
        if (_world.obstacles.CheckObstacle(ObstacleType.Wall, dst))
        {
            if (_world.HasUpgrade(UpgradeType.ElectricFence))
            {
                if (_settings.Sound == SoundLevel.Full)
                {
                    Upgrade upgrade = _world.upgrades[(int)UpgradeType.ElectricFence];
                    if (upgrade.clip != null)
                    {
                        _audioSource.PlayOneShot(upgrade.clip, 0.25f);
                    }
                }

                // No bonus and no particle move; returning true keeps the dead creature where it
                // was.
                Kill(Vector3.zero, 0, true, true, false);
                return true;
            }
            else if (_data.bounceSpeed <= 0.0f)
            {
                if (_world.HasUpgrade(UpgradeType.SillyPutty))
                {
                    _data.bounceSpeed = _world.obstacles.knockbackSpeed;

                    if (_settings.Sound == SoundLevel.Full)
                    {
                        Upgrade upgrade = _world.upgrades[(int)UpgradeType.SillyPutty];
                        if (upgrade.clip != null)
                        {
                            _audioSource.PlayOneShot(upgrade.clip, 0.25f);
                        }
                    }
                }

                // The DartBoard point and the idle pose happen once per stop, not every frame the
                // creature waits at the wall.
                if (!_data.blocked)
                {
                    if (_world.HasUpgrade(UpgradeType.DartBoard))
                    {
                        _world.UpdateScore(1);
                    }

                    _data.blocked = true;
                    if (_animator != null)
                    {
                        _animator.Play(_AnimIdle);
                    }
                }
                return true;
            }
        }

        // Leaving the wall, by a wall clearing or a bounce, brings back the walk animation.
        if (_data.blocked)
        {
            _data.blocked = false;
            if (_animator != null)
            {
                _animator.Play(_AnimWalk);
            }
        }

        _data.position.x = dst;
        if (_data.state == CritterState.Rolling)
        {
            // 57.29578 is degrees per radian, so the body turns through speed * 0.5 radians per
            // second, with the angle decreasing as the creature moves.
            _data.angle -= 57.29578f * speed * 0.5f * Time.deltaTime;
        }
        return false;
    }

    /// <summary>
    /// death true means the popup timed out after a kill, and false means the creature escaped,
    /// which costs one life. The manager gets _activeIndex before it is cleared.
    /// </summary>
    private void ReleaseCritter(bool death)
    {
        if (!death)
        {
            _world.UpdateLives(-1, false);
        }

        if (_world.type == WorldType.Tutorial)
        {
            if (death)
            {
                _world.tutorial.TimeoutCritter();
            }
            else
            {
                _world.tutorial.EscapeCritter();
            }
        }

        if (_pooled)
        {
            _world.critters.ReleaseCritter(_activeIndex);
        }
        else
        {
            _world.critters.ReleaseBonusCritter(_activeIndex);
        }

        // slowedDuration adds up all puddle time over the creature's life.
        if (_data.slowedDuration >= 15.0f)
        {
            Platform.ReportAchievement(AchievementType.Sluggish, true);
        }

        _data = null;
        _activeIndex = -1;
    }

    private void Update()
    {
        // A paused or unconfigured world freezes the animation in place.
        if (_world == null || _world.State != WorldState.Playing)
        {
            if (_animator != null)
            {
                _animator.speed = 0.0f;
            }
            return;
        }

        // Dying and ditching are handled before the time-stop check, so popups and parachutes keep
        // moving while time is stopped.
        if (_data.state == CritterState.Dying)
        {
            UpdateDying();
            return;
        }
        else if (_data.state == CritterState.WalkingDitching)
        {
            UpdateDitching();
        }

        if (_world.TimeStopped)
        {
            if (_animator != null)
            {
                _animator.speed = 0.0f;
            }
            return;
        }

        if (_data.state == CritterState.Falling)
        {
            if (UpdateFalling())
            {
                return;
            }
        }
        else if (_data.state == CritterState.Jumping)
        {
            if (UpdateJumping())
            {
                return;
            }
        }
        else
        {
            if (UpdateMovement())
            {
                return;
            }
        }

        transform.position = _data.position;
        _body.position = _data.position;

        if (_data.state == CritterState.Rolling)
        {
            for (int ii = 0; ii < bodyParts.Length; ++ii)
            {
                bodyParts[ii].transform.rotation = Quaternion.Euler(0.0f, 0.0f, _data.angle);
            }
        }

        // Checked after the move, so an escape releases the creature on the frame it crosses.
        if (_data.position.x > _edge)
        {
            ReleaseCritter(false);
        }
    }

    /// <summary>
    /// The score transform comes from the text's own object; _world stays null so Update does
    /// nothing until Configure.
    /// </summary>
    private void Awake()
    {
        _animator = GetComponent<Animator>();
        _audioSource = GetComponent<AudioSource>();
        _body = GetComponent<Rigidbody>();
        _collider = GetComponent<Collider>();
        _scoreTransform = scoreText.GetComponent<RectTransform>();
        _settings = Settings.Instance;

        _world = null;
        _activeIndex = -1;
        _pooled = false;

        _checkSandwich = bird;
    }
}
