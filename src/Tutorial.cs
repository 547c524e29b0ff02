/*
 * Guides a new player through the Tutorial scene one hint at a time, in TutorialState order. Each
 * state shows its hint and sets up what it teaches: firing the slingshot, hitting a still, a
 * walking and a running critter, each kind of nut, a pickup and a coin. The game pieces report
 * their events here (a nut fired, landing or expiring, a critter hit, escaping or timing out) and
 * the event a state waits for moves the player on; a hint marked auto moves on by itself after
 * autoTime. The last state, or a skip, ends the tutorial: it is marked as seen in the settings and
 * the menu is loaded. Declining goes back to the menu and leaves it unseen.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Tutorial : MonoBehaviour
{
    [Header("Components")]
    /// <summary>
    /// One hint per TutorialState, in enum order.
    /// </summary>
    public HintInfo[] hints;
    public TextMeshProUGUI hintText;
    public Image fadeImage;

    [Header("Setup")]
    public float autoTime = 4.0f;
    public Vector3 critterOrigin = new Vector3(-1.0f, 0.0f, 0.0f);
    /// <summary>
    /// Walking and running critters come in from the edge, so a nut still in the air after the
    /// last hit does not knock them out at once.
    /// </summary>
    public Vector3 walkerOrigin = new Vector3(-10.0f, 0.0f, 0.0f);
    public float critterSpeed = 0.0f;
    public float walkSpeed = 1.0f;
    public float runSpeed = 2.5f;
    public Vector3 powerupPosition = new Vector3(0.0f, 3.0f, 0.0f);

    private World _world;
    private Settings _settings;
    private TutorialState _state;
    private float _autoRemaining;
    private bool _ending;

    public void Configure(World world)
    {
        _world = world;
        _settings = Settings.Instance;
        _ending = false;
        SetState(TutorialState.Slingshot);
    }

    /// <summary>
    /// Gives the nut to queue after this shot: the nut a nut state teaches, otherwise an acorn.
    /// </summary>
    public NutType NutFired(Nut nut, Vector3 start, float velocity)
    {
        NutType type = StateNut(_state);
        return type == NutType.Invalid ? NutType.Acorn : type;
    }

    public void HitGround(Vector3 position, int bounces)
    {
        if (_state == TutorialState.Slingshot)
            Next();
    }

    public void NutExpiring()
    {
        if (StateNut(_state) != NutType.Invalid)
            Next();
    }

    public void HitCritter()
    {
        if (_state == TutorialState.Critter || _state == TutorialState.Walking || _state == TutorialState.Running)
            Next();
    }

    /// <summary>
    /// A critter that got away is sent again, so the step can still be done.
    /// </summary>
    public void EscapeCritter()
    {
        SpawnStateCritter();
    }

    public void TimeoutCritter()
    {
        SpawnStateCritter();
    }

    public void ButtonSkip()
    {
        End(true);
    }

    public void ButtonDecline()
    {
        End(false);
    }

    private static NutType StateNut(TutorialState state)
    {
        switch (state)
        {
            case TutorialState.Acorn: return NutType.Acorn;
            case TutorialState.Coconut: return NutType.Coconut;
            case TutorialState.Walnut: return NutType.Walnut;
            case TutorialState.Pistachio: return NutType.Pistachio;
            default: return NutType.Invalid;
        }
    }

    private void Next()
    {
        SetState(_state + 1);
    }

    private void SetState(TutorialState state)
    {
        _state = state;
        if (state == TutorialState.Done)
        {
            End(true);
            return;
        }

        HintInfo hint = hints[(int)state];
        hintText.text = hint.hint;
        _autoRemaining = hint.auto ? autoTime : -1.0f;

        SpawnStateCritter();
        NutType nut = StateNut(state);
        if (nut != NutType.Invalid)
            _world.slingshot.SetNextNut(nut);
        if (state == TutorialState.Powerup)
            _world.powerups.SpawnPowerup(PowerupType.Life, powerupPosition);
        else if (state == TutorialState.Coin)
            _world.powerups.SpawnPowerup(PowerupType.Coin, powerupPosition);
    }

    private void SpawnStateCritter()
    {
        if (_state == TutorialState.Critter)
            _world.critters.SpawnCritter(CritterType.Hamster, critterOrigin, critterSpeed, CritterState.Walking);
        else if (_state == TutorialState.Walking)
            _world.critters.SpawnCritter(CritterType.Hamster, walkerOrigin, walkSpeed, CritterState.Walking);
        else if (_state == TutorialState.Running)
            _world.critters.SpawnCritter(CritterType.Squirrel, walkerOrigin, runSpeed, CritterState.Walking);
    }

    /// <summary>
    /// Only the first end counts; seen marks the tutorial as done in the settings.
    /// </summary>
    private void End(bool seen)
    {
        if (_ending)
            return;
        _ending = true;
        if (seen)
        {
            _settings.TutorialSeen = true;
            _settings.Save();
        }
        StartCoroutine(_world.ChangeScene("menu", fadeImage, GameModeType.Endless, RandomSeed.InvalidSeed, false));
    }

    private void Update()
    {
        if (_world == null || _ending || _world.State != WorldState.Playing || _autoRemaining < 0.0f)
            return;
        _autoRemaining -= Time.deltaTime;
        if (_autoRemaining <= 0.0f)
            Next();
    }
}
