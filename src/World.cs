/*
 * Runs one scene's game world from a single MonoBehaviour. Awake caches the settings and stats
 * singletons and an instanced ground material. Start picks the theme and mode, then calls
 * Configure to light the scene and hand this object to every component, and finally either Reload
 * restores the saved WorldData or Reset seeds a new game. Each frame, Update advances the play
 * clock, time stops, talisman kills and the timed shop rounds, while other components report
 * score, money, lives and kills through the public Update and Kill methods. Two state values are
 * kept: _state may hold overlay states such as Paused, Modal, Upgrade or Over, while _data.state
 * holds only the underlying state that is saved and that Resume restores. Input arriving through
 * Input System callbacks or polled SteamManager actions is routed to either the main menu UI or
 * the game UI, and ChangeScene fades out and passes mode and seed to the next scene through static
 * fields.
 */
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
using UnityEngine.InputSystem;
using UnityEngine.EventSystems;

// Provides the top-level management of our game world. Stores a ton of
// variables for the world state, game mode rules, and contained game objects.
// The game is admittedly fairly monolithic around here, but it turns out that
// oversharing the majority of the data around here generally works for us as
// long as we're vigilant about cleanup and updating dependencies. In addition
// to that, some things simply are available at this scope, really make me
// think about decoupling the variables from this, though.
public class World : MonoBehaviour
{
  // The following sections are specified for the world component in the
  // inspector in the Unity editor. They address configuing each component
  // used by the world, fixed constants and static materials, the game mode
  // definitions, and the shop upgrade types available.
  [Header("Components")]
  public Backdrop backdrop;
  public Clouds clouds;
  public Critters critters;
  public Grass flowers;
  public Grass grass;
  public Obstacles obstacles;
  public Powerups powerups;
  public Slingshot slingshot;
  /// <summary>
  /// Awake replaces this renderer's sharedMaterial with a private copy of groundMaterial, so the
  /// theme gradient set in Configure never touches the shared asset.
  /// </summary>
  public MeshRenderer ground;
  /// <summary>
  /// Configure swaps this filter's mesh for the current theme's stumpMesh.
  /// </summary>
  public MeshFilter stump;
  public Music music;
  public Tutorial tutorial;
  /// <summary>
  /// Configure sets color temperature and intensity from the theme; useColorTemperature is switched
  /// on there so the temperature takes effect.
  /// </summary>
  public Light sun;
  /// <summary>
  /// Optional: Awake reads a Bloom override from its profile only when this is assigned, and
  /// ConfigureBloom does nothing without one.
  /// </summary>
  public Volume volume;
  public GameUI gameUI;
  public MainMenuUI mainMenuUI;

  /// <summary>
  /// The type field below selects the scene's role. Menu skips score, lives, powerups and the game
  /// UI. Tutorial keeps the UI, but has no weather and cannot drop below one life. Only Game runs
  /// the clock and shop logic in Update and writes saves.
  /// </summary>
  [Header("Constants")]
  public WorldType type;
  public int size;
  /// <summary>
  /// Upper bound that UpdateLives clamps lives to, unless the Stethoscope upgrade is held.
  /// </summary>
  public int maxLives;
  /// <summary>
  /// Assigned to lives on every Reset; Reload keeps the saved count instead.
  /// </summary>
  public int startingLives;
  /// <summary>
  /// Per-second growth of the time-stop drain rate, applied only while no powerups and no critters
  /// are active, so an empty field burns the remaining stop faster.
  /// </summary>
  public float timeStopAcceleration;

  /// <summary>
  /// groundMaterial below is only a template; Awake copies it and every change goes to the copy.
  /// </summary>
  [Header("Materials")]
  public Material groundMaterial;

  /// <summary>
  /// Indexed by casting GameModeType in Start, so the array order must follow the enum; the menu
  /// and tutorial scenes always use entry 0.
  /// </summary>
  [Header("Modes")]
  public GameMode[] modes;

  /// <summary>
  /// Indexed by casting UpgradeType, which is how shop card types are mapped back to their
  /// definitions in PurchaseUpgrade and LoadShopUpgrades.
  /// </summary>
  [Header("Upgrades")]
  public Upgrade[] upgrades;
  /// <summary>
  /// Rarity weights passed to Upgrades.Generate for regular shops and for every reroll.
  /// </summary>
  public float[] upgradeProbabilities;
  /// <summary>
  /// Rarity weights for the starter shop that Reset opens in money modes.
  /// </summary>
  public float[] starterProbabilities;
  /// <summary>
  /// Reroll cost by reroll count within one shop; entry 0 is read on every Reset and round end, so
  /// it must exist. Past the last entry, RerollShopUpgrades adds 2 per reroll instead.
  /// </summary>
  public int[] upgradeRerolls;
  /// <summary>
  /// Coins granted when a round's timer expires, read at round minus one; rounds beyond the table
  /// reuse the last entry.
  /// </summary>
  public int[] upgradeBonus;
  /// <summary>
  /// Seconds of play per round before the regular shop opens; also the denominator of the shop
  /// timer fraction shown in the UI.
  /// </summary>
  public float upgradeTimeout;

  /// <summary>
  /// themes below: Start falls back to entry 0 when no entry matches the saved theme setting.
  /// </summary>
  [Header("Themes")]
  public Theme[] themes;
  /// <summary>
  /// At most one of these three weather systems plays at a time, as chosen by ConfigureWeather.
  /// </summary>
  public ParticleSystem flowerWeather;
  public ParticleSystem rainWeather;
  public ParticleSystem snowWeather;

  [Header("Sounds")]
  public AudioClip startSound;
  /// <summary>
  /// Entry 0 plays on a loss of lives, entry 1 on a gain or a zero change.
  /// </summary>
  public AudioClip[] lifeSounds;
  /// <summary>
  /// One clip is picked at random for each successful purchase.
  /// </summary>
  public AudioClip[] upgradeSound;
  public AudioClip killSound;
  public AudioClip timeStopSound;
  public AudioClip moneySound;
  public AudioClip declineSound;

  [Header("SceneChange")]
  public Color fadeColor;
  /// <summary>
  /// ChangeScene fades from zero alpha up to this value over fadeTime seconds; the alpha of
  /// fadeColor itself is overwritten.
  /// </summary>
  public float fadeAlpha;
  public float fadeTime;

  // Properties state about the "current" game instance. Other than it's sort
  // of weird to track the number of game instances, the state is relatively
  // trivial and obvious to understand as we're in a single-scene mutation
  // setup. The important bits to track besides the seeding are explicit bits.
  // Most of the imporant datea is nested under a single structure, but lets us
  // cache properties to make fast lookups, but the properties are also generally
  // wrappers for a couple of internal types.
  private int _number;
  /// <summary>
  /// Live state, including overlay states that are never saved: Paused, Modal, Upgrade and Over.
  /// </summary>
  private WorldState _state;
  /// <summary>
  /// The saved part of the game; in the Game scene it is taken from SaveData.Instance.world, so
  /// SaveData.Instance.Save persists what is written here.
  /// </summary>
  private WorldData _data;
  private Theme _theme;
  private GameMode _mode;
  private Upgrades _upgrades;

  // Additional properties necessary to track the current game instance.
  // Mostly miscellaneous side things we need to manage outside of the core
  // mode interactions above.
  private AudioSource _source;
  /// <summary>
  /// Owned copy of groundMaterial, destroyed in OnDestroy.
  /// </summary>
  private Material _groundMaterial;
  /// <summary>
  /// Currently playing weather system, or null when weather is off; every Play and Pause call on it
  /// checks for null first.
  /// </summary>
  private ParticleSystem _particles;
  private Settings _settings;
  private Stats _stats;
  /// <summary>
  /// Created once in Start against the current EventSystem and reused each frame for synthesized
  /// Steam submit and move events.
  /// </summary>
  private BaseEventData _baseEvent;
  private AxisEventData _axisEvent;
  /// <summary>
  /// Remains null when there is no volume or its profile has no Bloom override.
  /// </summary>
  private Bloom _bloom;
  /// <summary>
  /// -1 for unseeded games, otherwise whatever RandomSeed.SpecialSeedIndex returns for the seed.
  /// </summary>
  private int _specialIndex;
  /// <summary>
  /// When false, score, money and lives updates are not animated; Configure turns it off on
  /// low-quality mobile outside the tutorial.
  /// </summary>
  private bool _pulseUI;
  /// <summary>
  /// When set, Update polls the keyboard's escape key directly as a back press; Awake starts it
  /// false.
  /// </summary>
  private bool _manualBackPolling;

  // Finally some static bits to help carry scene state in alongside the initial
  // scene load. This only gets relevant when switching between scenes, and is
  // generally read and carried over to the current game instance and our actual
  // type and associated data.
  private static GameModeType _GameMode = GameModeType.Endless;
  /// <summary>
  /// Static, so these survive SceneManager.LoadScene: ChangeScene writes them and the next scene's
  /// Start reads them. The defaults, Endless and InvalidSeed, mean a randomly seeded Endless game.
  /// </summary>
  private static uint _Seed = RandomSeed.InvalidSeed;

  // We cache the shader properties off here, so we're not constantly recomputing
  // so useful for a possibly slow editor path, and zero negative effects to us.
  private static readonly int _VarBottom = Shader.PropertyToID("_Bottom");
  private static readonly int _VarTop = Shader.PropertyToID("_Top");

  // Properties to access underlying data. Need these hookups just to access the
  // active upgrades right now for the shop card data creation.
  public Upgrade[] ActiveUpgrades => _upgrades.Active;
  public int NumActiveUpgrades => _upgrades.NumActive;
  public int[] UpgradeCategories => _upgrades.Categories;
  public Theme CurrentTheme => _theme;
  public GameMode CurrentMode => _mode;
  public WorldState State => _state;
  /// <summary>
  /// True from the first StopTime call until Update drains timeStopRemaining below zero and clears
  /// the type.
  /// </summary>
  public bool TimeStopped => _data.timeStopType != TimeStopType.None;
  public int Number => _number;
  public int Score => _data.score;
  public int Money => _data.money;
  public int Round => _data.round;
  /// <summary>
  /// -1 unless the current game was given an explicit seed.
  /// </summary>
  public int SpecialSeedIndex => _specialIndex;

  // Overall theme setters to bootstrap from our existing theme type on
  // initialization, but also the option to toggle as part of renders in
  // the editor (not users due to pausing).
  public void SetTheme(ThemeType theme_type)
  {
    // Attempt to configure our theme type in the loaded list.
    for (int theme_index = 0; theme_index < themes.Length; theme_index++)
    {
      // Linear search by type; when no theme matches, nothing is changed or rebuilt.
      if (themes[theme_index].type == theme_type)
      {
        // Configure the theme and bail out. We don't need to mutate the
        // world seed or positions, but need to force a full rebuild of
        // all of the background elements to be replaced.
        _theme = themes[theme_index];
        // Rebuilding in place reuses the component objects. Reset then draws a fresh random seed
        // without rebuilding critters, and in the money modes of a Game scene it opens the starter
        // shop again.
        Configure(true);
        Reset(true, RandomSeed.InvalidSeed);
        break;
      }
    }
  }

  // Scene change coroutine to wrap the change in our fade rendering and asynchronous
  // scene loading path. We override the game mode and seed if needed, and also need
  // to accommodate for main menu load without a save file is actually what we have
  // as the state after loading for main_menu.
  public System.Collections.IEnumerator ChangeScene(string scene, Image fade_image,
    GameModeType mode, uint seed, bool load_save)
  {
    // New local variables to hold on to the state in the image elements. Initial tween
    // logic is with the image's alpha start from 0, until we hit the fade alpha.
    Color colorFade = fadeColor;
    // Start fully transparent so the tween below begins from a clear overlay.
    colorFade.a = 0.0f;
    fade_image.gameObject.SetActive(true);
    fade_image.color = colorFade;
    // Seconds elapsed in the fade, clamped to fadeTime inside the loop.
    float time = 0.0f;

    // Lerp through our time until it completes, skipping work until we have
    // the transition complete. Also lerp the music volume to 0 on the transition.
    float volumeScale = music.VolumeScale;
    // With fadeTime of zero or less the loop never runs, and the overlay jumps straight to
    // fadeAlpha below.
    while (time < fadeTime)
    {
      time += Time.deltaTime;
      if (time >= fadeTime)
      {
        // Clamping makes the last tween exactly 1, so the loop exits with the full fade applied.
        time = fadeTime;
      }
      // Example: with fadeTime 0.5 and frames of 0.2 seconds, tween runs 0.4, 0.8, then 1.0 after
      // clamping, and the alpha reaches fadeAlpha on the third frame.
      float tween = time / fadeTime;

      // Fade in the section from clear to opache, and fade the music too.
      colorFade.a = Mathf.Lerp(0.0f, fadeAlpha, tween);
      fade_image.color = colorFade;
      music.SetVolumeScale(Mathf.Lerp(volumeScale, 0.0f, tween));
      // Yields once per frame, so each step uses the next frame's deltaTime.
      yield return null;
    }

    // Ensure we finish at the end of the fade, and cascade the world through
    // our scenes. We reset the volume to make our handling of the first level
    // be the indicator if we need to slow the music in.
    colorFade.a = fadeAlpha;
    fade_image.color = colorFade;
    // Called after the volume scale has reached zero, with true, before the new scene starts.
    music.Configure(true);
    // Drops the Platform handlers registered by this scene before the scene is replaced.
    Platform.ClearHandlers();
    // Read by Start of the next Game scene to pick the mode and seed.
    World._GameMode = mode;
    World._Seed = seed;
    // Can only clear validity: false sends the next Game scene to Reset instead of Reload, while
    // true leaves the existing validity as it was.
    SaveData.Instance.valid &= load_save;
    // Loading the scene destroys this world, and OnDestroy then frees the ground material copy.
    SceneManager.LoadScene(scene);
  }

  // Have a method to resolve internal upgrade objects from the known game modes
  // types. We're dependent on upgrades to run the games currently, so this
  // is a pretty central and useful.
  public bool HasUpgrade(UpgradeType type)
  {
    // Thin pass-through so other components can query held upgrades without reaching into
    // Upgrades.
    return _upgrades.HasUpgrade(type);
  }

  // Helper routine to determin the numebr of bonus seconds to apply to the
  // time multiplier with the current game state. We need this for the pills,
  // but could easily except this out into the pause modal, but would just
  // complicate things there instead of here, so we also get a single blob.
  public int ClockBonus()
  {
    // Without PocketWatch there is no bonus at all.
    if (!_upgrades.HasUpgrade(UpgradeType.PocketWatch))
    {
      return 0;
    }
    // Example: with PocketWatch and CountActive(true) returning 3, a PillBottle stop in
    // UpdateLives lasts 1 + 3 = 4 seconds.
    return critters.CountActive(true);
  }

  // Wrapper on our event to toggle any upgrade purchased to freely either
  // increment or decrement lives or money in our save data, and then we
  // reload our tray contents if needed; so this one is an interesting
  // circle to bridge to do it all.
  public PurchaseResult PurchaseUpgrade(int index)
  {
    // Poll the upgrade, and try to consume the cost. It will just need to
    // be updated on our return path with the active info.
    if (!_mode.enableMoney)
    {
      // No charge or state change happens in modes without money.
      return PurchaseResult.Unknown;
    }
    // Card indices run from 0 to UpgradesData.ShopSize - 1; anything else is rejected before any
    // array is read.
    if (index < 0 || index >= UpgradesData.ShopSize)
    {
      return PurchaseResult.Unknown;
    }
    Upgrade upgrade = upgrades[(int)_upgrades.ShopUpgrades[index]];
    // Prices is parallel to ShopUpgrades, one entry per card slot.
    UpgradePrice price = _upgrades.Prices[index];
    // Coins take precedence: a price charges lives only when its coin cost is zero. These flags
    // collect which shop displays need a refresh at the end.
    bool updateMoney = false;
    bool updateLives = false;

    // Consume the cost and update the UI state after we are done. These require
    // us to manage our own UI and sound state explicitly again.
    if (price.coins > 0)
    {
      // Equal coins and money is affordable; a declined purchase returns before anything is
      // charged or added.
      if (price.coins > _data.money)
      {
        if (_settings.Sound != SoundLevel.None)
        {
          _source.PlayOneShot(declineSound, 0.5f);
        }
        return PurchaseResult.Coins;
      }
      _data.money -= price.coins;
      updateMoney = true;
    }
    else if (price.lifes > 0)
    {
      // The life cost must be strictly below the current lives, so buying can never cause a game
      // over. With 3 lives, a 3-life price is declined and a 2-life price leaves 1.
      if (price.lifes >= _data.lives)
      {
        if (_settings.Sound != SoundLevel.None)
        {
          _source.PlayOneShot(declineSound, 0.5f);
        }
        return PurchaseResult.Lives;
      }
      // Passing shop true stops UpdateLives from pulsing the game UI and from firing PillBottle or
      // Aspirin on this loss.
      UpdateLives(-price.lifes, true);
      updateLives = true;
    }

    // Add our upgrade, and refresh the rest of the upgrade state for us.
    if (_upgrades.AddUpgrade(upgrade, index))
    {
      // After AddUpgrade succeeds, every card still on offer has its price repainted from Prices,
      // which may have changed. Cards already taken are Invalid and are skipped.
      for (int slot = 0; slot < UpgradesData.ShopSize; slot++)
      {
        if (_upgrades.ShopUpgrades[slot] != UpgradeType.Invalid)
        {
          gameUI.shop.SetCardPrice(slot, _upgrades.Prices[slot]);
        }
      }
    }

    // Check for upgrades we'll be nice and re-apply immediately.
    if (upgrade.lives > 0)
    {
      // Lives, coins and points from the upgrade are granted at once, through the same update
      // methods as normal play, so caps, sounds and achievements apply.
      UpdateLives(upgrade.lives, true);
      updateLives = true;
    }
    if (upgrade.coins > 0)
    {
      UpdateMoney(upgrade.coins, 0.5f);
      updateMoney = true;
    }
    if (upgrade.points > 0)
    {
      UpdateScore(upgrade.points);
    }

    // Do a few upgrades that have odd behaviors that will need to fork into
    // different paths. We don't generally support slots affecting shop contents
    // so special handling should be explicitly written here.
    if (upgrade.type == UpgradeType.LotteryTicket)
    {
      // Doubles current money, capped at 30 extra: 12 coins become 24, and 50 coins become 80.
      UpdateMoney(_data.money > 30 ? 30 : _data.money, 0.5f);
      updateMoney = true;
    }
    else if (upgrade.type == UpgradeType.DiceBag)
    {
      // Stepping the index back and zeroing the cost makes the next reroll free. That reroll
      // increments the index back, so the one after it costs the same table entry as before the
      // purchase. Example: at index 1, the next reroll costs 0 and the following one costs
      // upgradeRerolls[1].
      _data.shopRerollIndex--;
      _data.shopReroll = 0;
      gameUI.shop.SetReroll(_data.shopReroll);
    }

    // Update the UI and save associted pieces before we return, regardless
    // of the result of our purchase request.
    if (_data.round == 1)
    {
      // Round 1 can only be the starter shop, because Update increments the round right after
      // opening a regular shop. A starter purchase therefore closes the shop immediately, allowing
      // one pick, while regular shops stay open and just save.
      CloseShopUpgrades();
    }
    else
    {
      SaveData.Instance.Save();
    }
    if (updateMoney)
    {
      // Shop money and lives are refreshed only after all charges and grants above, so one repaint
      // shows the final totals.
      gameUI.shop.SetMoney(_data.money, true);
    }
    if (updateLives)
    {
      gameUI.shop.SetLives(_data.lives, true);
    }

    // Play random purchasing sound for ourselves.
    if (_settings.Sound != SoundLevel.None)
    {
      // Only reached on success; declines return earlier with the decline sound instead.
      _source.PlayOneShot(upgradeSound[Random.Range(0, upgradeSound.Length)], 0.5f);
    }
    return PurchaseResult.Success;
  }

  // Handle our rerolling logic for the actual purchases reset. We just
  // need to update the shop contents too, and the actual FX rendering
  // for explicit requests is done manually outside of our upgrades.
  public bool RerollShopUpgrades()
  {
    // Rerolls exist only in modes with money; returning false tells the caller nothing changed.
    if (!_mode.enableMoney)
    {
      return false;
    }

    // Cut early and trigger a sound if we cannola afford to reroll. We
    // don't need anything else in terms of explosion FX.
    if (_data.shopReroll > _data.money)
    {
      // A cost above current money is declined with no state change.
      if (_settings.Sound != SoundLevel.None)
      {
        _source.PlayOneShot(declineSound, 0.5f);
      }
      return false;
    }
    // Reaching here means the cost is at most money. A zero cost, as after DiceBag or at the start
    // of a DiceBag round, charges nothing.
    if (_data.shopReroll > 0)
    {
      _data.money -= _data.shopReroll;
    }

    // Get our new count, and then increment our number not so bad
    _data.shopRerollIndex++;
    // Example: with three table entries, the first reroll costs entry 0, the next two read entries
    // 1 and 2, and from index 3 on each reroll costs 2 more than the previous one.
    if (_data.shopRerollIndex < upgradeRerolls.Length)
    {
      _data.shopReroll = upgradeRerolls[_data.shopRerollIndex];
    }
    else
    {
      _data.shopReroll += 2;
    }

    // Generate and reload our upgrades and UI state from there, and then
    // we have nothing else to do but to return to caller.
    _upgrades.Generate(ShopType.Regular, upgradeProbabilities);
    // Generate above replaced ShopUpgrades and Prices; passing true lets SetCard treat the repaint
    // as a reroll.
    LoadShopUpgrades(true);
    gameUI.shop.SetReroll(_data.shopReroll);
    gameUI.shop.SetMoney(_data.money, true);
    // Saving here means a reload cannot undo a paid reroll.
    SaveData.Instance.Save();
    return true;
  }

  // Helper routine to close the upgrades UI, and update our state under it.
  // Either we've read cached in our slickly embedded upgrade data.
  public void CloseShopUpgrades()
  {
    // Configure our steam input to point at our in-game action set,
    // pepper in our steam status update to point back at our status.
    if (Platform.HasSteamInput)
    {
      // Control returns to gameplay, so the in-game action set replaces the menu set used by the
      // shop.
      SteamManager.SetActionSet(ActionSetType.InGame);
    }
    // The round is always included here, regardless of enableRounds, unlike in Reset and Reload.
    SteamManager.SetStatusInGame(_theme.name, _mode.label, _data.round);

    // Toggle the UI, update the money indicate without its pulse. We should
    // always be on the last round then.
    gameUI.UpdateMode(_mode, _data.round);
    // The game UI is shown before the shop UI is hidden; true is passed as the second argument to
    // ToggleShopUI.
    gameUI.ToggleGameUI(true);
    gameUI.ToggleShopUI(false, true);
    // Shop purchases updated only the shop's money display, so the in-game counter is brought up
    // to date here.
    gameUI.UpdateMoney(_data.money, _pulseUI);

    // Mutate to the playing state.
    _state = WorldState.Playing;
    // Both states are set so the save and any later Resume return to Playing.
    _data.state = WorldState.Playing;
    SaveData.Instance.Save();
  }

  // Set the game state to the reset condition, including in our world
  // data, Unity objects, and our state. We allow you to reset the game
  // state in-place, meaning that we keep the same object instances but
  // purge their state. This is much more efficient than a full rebuild
  // path (which we used to have), and only is not fully generalized;
  // since we don't want to mutate the critters, etc.
  public bool Reset(bool rebuild_inplace, uint seed)
  {
    // Update our working random state here, and store what our actual seed
    // is so we can communicate that out accordingly.
    if (seed != RandomSeed.InvalidSeed)
    {
      // An explicit seed marks the game as seeded, which later keeps its score from being shared
      // in UpdateLives.
      _data.seed = seed;
      _data.seeded = true;
      _specialIndex = RandomSeed.SpecialSeedIndex(_data.seed);
    }
    else
    {
      // Note that we never override the game mode as part of our base
      // seed; it is always part of the part of the save, or directly
      // assigned in our data structure above.
      _data.seed = RandomSeed.GenerateIntSeed(_data.mode);
      // Generated seeds depend on the game mode, which Start assigned to _data.mode before the
      // first Reset.
      _data.seeded = false;
      _specialIndex = -1;
    }

    // Clear the game state and set our explicit world data to the default
    // state for the game. We'll generally be setting most of these here.
    _state = WorldState.Playing;
    // Both states are written so a Reset from pause, over or shop leaves no overlay state behind;
    // a money mode then switches them to Shop when the starter shop opens below.
    _data.state = WorldState.Playing;
    _data.lives = startingLives;
    _data.score = 0;
    _data.money = 0;
    _data.round = 1;
    _data.nuts = 0;
    _data.hits = 0;
    _data.parachuters = 0;
    _data.bounces = 0;
    _data.time = 0.0f;
    _data.timeStopType = TimeStopType.None;
    _data.timeStopRemaining = 0.0f;
    _data.timeStopVelocity = 1.0f;
    _data.timeStopDuration = 0.0f;
    _data.timeStopTotal = 0.0f;
    _data.shopRemaining = upgradeTimeout;
    _data.shopRerollIndex = 0;
    // Each game starts at the first reroll cost; upgradeRerolls must therefore have at least one
    // entry.
    _data.shopReroll = upgradeRerolls[0];
    // Seconds until the first Talisman kill; Update resets it to the same value after each kill.
    _data.talismanRemaining = 7.0f;

    // Start weather particles (since those pause during time stop), and
    // update our internal object and scene count (to track generations).
    if (_particles != null)
    {
      // Resumes weather that a time stop may have paused in the previous game.
      _particles.Play();
    }
    // Counts the games started or reloaded in this scene since Awake set it to zero; exposed as
    // Number.
    _number++;

    // Immediately Reinitialize the random state to the seed we use, and then
    // reset all of the components; basically all in-place except for critters.
    Random.InitState(unchecked((int)_data.seed));
    // The generator was just seeded with the seed cast unchecked to int, so seeds above
    // int.MaxValue wrap to negative values rather than throwing, and one uint always gives the
    // same sequence. These resets run after seeding so their random draws follow only from the
    // seed, in this fixed order.
    backdrop.Reset();
    flowers.Reset(FoliageType.Flower);
    grass.Reset(FoliageType.Grass);
    _upgrades.Reset(_data.seed);
    obstacles.Reset(_data.seed);
    slingshot.Reset(_data.seed);

    // When rebuilding everything, we need to let critters rebuild as well as
    // we have painted over the UI alpha channel in all cases, and need to
    // rebuild our current state still.
    if (!rebuild_inplace)
    {
      // Critters are rebuilt only on a full reset; in-place rebuilds keep their existing
      // instances.
      critters.Reset(_data.seed);
    }

    // Ignore our powerups, game UI, and audio cues if we're on the main menu.
    if (type != WorldType.Menu)
    {
      // Configure our steam input to point at our in-game action set,
      // ensure we're not filtering out gamepad as we are starting.
      if (Platform.HasSteamInput)
      {
        SteamManager.SetActionSet(ActionSetType.InGame);
      }
      if (Platform.HasGamepadInput)
      {
        // Clears a disconnect flag left over from the previous game, so Update does not pause the
        // new one immediately.
        Platform.HasGamepadDisconnected = false;
      }

      // Reset explicit game elements that we need to reload and phase in.
      powerups.Reset(_data.seed);

      // Reset UI elements to the default state for this game mode.
      gameUI.SetLives(_data.lives);
      // Passing false sets the score without animation, since a new game starts from zero.
      gameUI.UpdateScore(_data.score, false);
      gameUI.UpdateClock(false, 0.0f);
      gameUI.UpdateMode(_mode, _data.round);
      gameUI.UpdateSeed(_data.seed, _data.seeded);

      // Update our status based on our game mode, and label we'll be running.
      if (_mode.enableRounds)
      {
        // Round-based modes include the round number in the platform status; others report only
        // theme and mode.
        SteamManager.SetStatusInGame(_theme.name, _mode.label, _data.round);
      }
      else
      {
        SteamManager.SetStatusInGame(_theme.name, _mode.label);
      }

      // We always want to play our start sound to signal the seed.
      if (_settings.Sound != SoundLevel.None)
      {
        // Plays even when the starter shop is about to open, to signal the new seed.
        _source.PlayOneShot(startSound, 0.5f);
      }

      // Generate the initial upgrades if we can, and load them too. We don't
      // want to pulse in the initial display for the UI, so reset is part of
      // our update here. We'll do this regardless of UI state in game now.
      if (_mode.enableMoney)
      {
        gameUI.UpdateMoney(_data.money, false);
        // The starter shop opens straight away in money modes and sets both states to Shop.
        OpenShopUpgrades(ShopType.Starter, starterProbabilities, 0);
        // Returning false tells Restart not to show the game UI, because the starter shop now
        // covers it.
        return false;
      }
    }
    else
    {
      // Explicitly clear our status to the main menu, and switch our
      // steam input to the main menu action set. This can be restarting
      // our main menu while it's cached in as the current scene.
      if (Platform.HasSteamInput)
      {
        // Only the menu scene reaches here; it switches input to the menu action set and returns
        // true.
        SteamManager.SetActionSet(ActionSetType.MainMenu);
      }
    }
    return true;
  }

  // Helper method to reload a scene from saved state, which we'll generally
  // do to reconstruct scene contents from a choice of states as noted here.
  // Most of the time, we load a partial state from our extrapolated data.
  public void Reload()
  {
    // Cache our current state back into our world.
    _state = _data.state;

    // Resume particle weathers, if we're rendering per our configuration.
    if (_particles != null)
    {
      // _state was just restored from _data.state, which this class only ever sets to Playing,
      // Shop or RoundOver, so the branches at the end cover every saved state. Weather is
      // restarted here, and if a stop was saved in progress it keeps playing until that stop ends.
      _particles.Play();
    }
    // Reloading counts as a new game instance, just like Reset.
    _number++;

    // Reload our seed state for our random number generator, and then go
    // back into our backdrop and ground components too.
    Random.InitState(unchecked((int)_data.seed));
    // The generator was reseeded above with the saved seed, cast unchecked as in Reset, so
    // seed-driven components rebuild the same layout they had when saved.
    if (!_data.seeded)
    {
      _specialIndex = -1;
    }
    else
    {
      _specialIndex = RandomSeed.SpecialSeedIndex(_data.seed);
    }
    // These three are reset rather than reloaded, so they are regenerated from the freshly seeded
    // generator.
    backdrop.Reset();
    flowers.Reset(FoliageType.Flower);
    grass.Reset(FoliageType.Grass);

    // Reload definitions for our critters, ground obstacles, slingshot
    // components, and finally our power up pieces (used for shields).
    obstacles.Reload(_data.seed);
    // Obstacles, slingshot and critters go through their Reload paths with the saved seed, unlike
    // the Reset path used for new games.
    slingshot.Reload(_data.seed);
    critters.Reload(_data.seed);

    // When resuming, ensure we're not filtering out gamepad as we are
    // reloading the current game state into the prior state.
    if (Platform.HasGamepadInput)
    {
      // Clears a stale disconnect flag so the restored game is not paused as soon as Update runs.
      Platform.HasGamepadDisconnected = false;
    }
    powerups.Reload(_data.seed);
    // Upgrades are reloaded last, after powerups, from the same seed.
    _upgrades.Reload(_data.seed);

    // Update all of our state in our base world UI component.
    gameUI.SetLives(_data.lives);
    gameUI.UpdateScore(_data.score, false);
    gameUI.UpdateMode(_mode, _data.round);
    gameUI.UpdateSeed(_data.seed, _data.seeded);
    if (_data.timeStopType != TimeStopType.None)
    {
      // A stop saved mid-flight reopens the clock at its saved fraction: 1.5 seconds remaining of
      // a 3-second duration shows half.
      gameUI.ConfigureClock(_data.timeStopType);
      gameUI.UpdateClock(true, _data.timeStopRemaining / _data.timeStopDuration);
    }
    else
    {
      gameUI.UpdateClock(false, 0.0f);
    }

    // Update our status based on our game mode, and label we'll be running.
    if (_mode.enableRounds)
    {
      SteamManager.SetStatusInGame(_theme.name, _mode.label, _data.round);
    }
    else
    {
      SteamManager.SetStatusInGame(_theme.name, _mode.label);
    }

    // We want to play our start sound to signal that we've resumed.
    if (_settings.Sound != SoundLevel.None)
    {
      // The start sound signals the resume, just as it signals a new seed in Reset.
      _source.PlayOneShot(startSound, 0.5f);
    }

    // Explicitly update the money in our UI as needed as well.
    if (_mode.enableMoney)
    {
      // Money is shown only in modes that use it.
      gameUI.UpdateMoney(_data.money, false);
    }

    // Build out our state for the remaining bits, based on whatever we're loading
    // back into the game as the separate states; most logic above is game resets.
    if (_state == WorldState.Playing)
    {
      // Configure our steam input to point at our in-game action set,
      // pepper in our steam status update to point back at our status.
      if (Platform.HasSteamInput)
      {
        // Reached when the save was taken during normal play.
        SteamManager.SetActionSet(ActionSetType.InGame);
      }

      gameUI.ToggleGameUI(true);
    }
    else if (_state == WorldState.Shop)
    {
      // Configure our steam input to point at our main menu action set,
      // since we are in a UI overlay-ish component.
      if (Platform.HasSteamInput)
      {
        SteamManager.SetActionSet(ActionSetType.MainMenu);
      }
      // Cards are repainted from the saved shop contents without the reroll flag.
      LoadShopUpgrades(false);
      // Passes round minus one because the round counter was already advanced when the regular
      // shop opened.
      gameUI.shop.ConfigureShop(_data.round - 1, _data.shopType);
      // Money, lives and reroll cost are shown only for regular shops, mirroring OpenShopUpgrades.
      if (_data.shopType == ShopType.Regular)
      {
        gameUI.shop.SetMoney(_data.money, false);
        gameUI.shop.SetLives(_data.lives, false);
        gameUI.shop.SetReroll(_data.shopReroll);
      }
      gameUI.ToggleShopUI(true, false);
    }
    else if (_state == WorldState.RoundOver)
    {
      // Configure our steam input to point at our main menu action set,
      // since we are in a UI overlay-ish component.
      if (Platform.HasSteamInput)
      {
        SteamManager.SetActionSet(ActionSetType.MainMenu);
      }
      // Same shop rebuild as above, but the round-over card is also restored.
      LoadShopUpgrades(false);
      gameUI.shop.ConfigureShop(_data.round - 1, _data.shopType);
      gameUI.shop.SetMoney(_data.money, false);
      gameUI.shop.SetLives(_data.lives, false);
      gameUI.shop.SetReroll(_data.shopReroll);
      // The saved money already includes the round bonus, so subtracting it shows the pre-bonus
      // total with the bonus beside it, the same figures OpenShopUpgrades displayed. Example: 25
      // saved with a bonus of 5 shows 20 plus 5.
      gameUI.roundOver.SetRound(_data.round - 1, _data.money - _data.bonus, _data.bonus);
      // Passing false as the second argument differs from OpenShopUpgrades, which passes true for
      // a freshly opened round.
      gameUI.ToggleRoundOverUI(true, false);
    }
  }

  // Helper method to resume the past state, and transition ourselves from
  // the paused state back into the playing state, using the game UI method
  // to accomplish part of the transition. State is track in this method here.
  public void Resume()
  {
    // Restore the cached state, either a paused world state. Note that our
    // modal state was also stored in order to accomdoate steam overlay. We
    // don't worry about saving for critical moments, as if we do force
    // termination for controllers, this will just reload.
    if (_state == WorldState.Paused || _state == WorldState.Modal)
    {
      // Pause never writes _data.state, so this restores whatever was underneath the pause or
      // overlay. Other states, such as Upgrade or Over, are left unchanged.
      _state = _data.state;

      // Halt if we're a tutorial, to avoid the tutorial messages.
      if (type != WorldType.Tutorial)
      {
        // In the tutorial the state is restored, but no UI is changed.
        gameUI.TogglePauseUI(false, false);
        // Reopens the UI that matches the restored underlying state.
        if (_data.state == WorldState.Playing)
        {
          // Configure our steam input to point at our in-game action set.
          if (Platform.HasSteamInput)
          {
            SteamManager.SetActionSet(ActionSetType.InGame);
          }

          gameUI.ToggleGameUI(true);
          if (_data.timeStopType != TimeStopType.None)
          {
            // The clock is hidden while paused, so it is redrawn at the current fraction of the
            // stop.
            gameUI.UpdateClock(true, _data.timeStopRemaining / _data.timeStopDuration);
          }
          else
          {
            gameUI.UpdateClock(false, 0.0f);
          }
        }
        else if (_data.state == WorldState.Shop)
        {
          // Configure our steam input to point at our main menu action set,
          // since we are in the shop UI overlay state.
          if (Platform.HasSteamInput)
          {
            SteamManager.SetActionSet(ActionSetType.MainMenu);
          }
          // True is passed here, while the round-over branch below passes false.
          gameUI.ToggleShopUI(true, true);
        }
        else if (_data.state == WorldState.RoundOver)
        {
          // Configure our steam input to point at our main menu action set,
          // since we are in the round over UI overlay state.
          if (Platform.HasSteamInput)
          {
            SteamManager.SetActionSet(ActionSetType.MainMenu);
          }
          // The saved round-over card is shown again without further changes.
          gameUI.ToggleRoundOverUI(true, false);
        }
      }
    }
  }

  // We always have the capability of pausing at any point, so toggle
  // the pause UI and mutate our state from playing to paused. This will
  // pause the clock simulation, and cascade down. Also, we can pause
  // during the shop now, which toggles the pause button down. It's just
  // cleaner to not pulse the individual UI elements from the shop state.
  public void Pause(WorldState state, bool disconnect)
  {
    // Cache for later reload, and clean up our UI's for any overlaying flavor.
    _state = state;

    // Configure our steam input to point at our main menu action set as
    // we are entering a pause state.
    if (Platform.HasSteamInput)
    {
      // Every pause switches to menu controls, including in the menu and tutorial scenes.
      SteamManager.SetActionSet(ActionSetType.MainMenu);
    }
    // Outside the Game scene, only the state and the action set change; no UI changes and no save
    // is made.
    if (type != WorldType.Regular)
    {
      return;  // Don't update any UI elements outside of the main game.
    }
    else
    {
      // Shop and round-over overlays exist only in money modes and are hidden so the pause UI sits
      // alone; Resume reopens them from _data.state.
      if (_mode.enableMoney)
      {
        gameUI.ToggleShopUI(false, false);
        gameUI.ToggleRoundOverUI(false, false);
      }
    }

    // Save our state if we've halted, and then toggle the pause UI.
    SaveData.Instance.Save();
    // The save runs while _data.state still holds the underlying state, so quitting from pause
    // restores the state beneath the pause. The game UI is then hidden.
    gameUI.ToggleGameUI(false);
    // disconnect is forwarded so the pause UI can tell a controller loss from a normal pause.
    gameUI.TogglePauseUI(true, disconnect);
    // Hides the time-stop clock while paused; Resume redraws it.
    gameUI.UpdateClock(false, 0.0f);
  }

  // Toggle UI going in and out of the state for the shop, primarily
  // resetting any associated state as described in our branch logic.
  // This applies for both starter and regular styles of the shop.
  public void ToggleShopUpgrades(bool show)
  {
    // Configure our state as an overlay state for the shop. We don't
    // restore till we turn the shop back off.
    if (show)
    {
      // Upgrade is an overlay state set only here, and it is never saved.
      _state = WorldState.Upgrade;
    }
    else
    {
      // Closing always returns to Paused rather than to the earlier state; HandleBackPause sends
      // the Upgrade state here.
      _state = WorldState.Paused;
    }
    gameUI.ToggleUpgradeUI(show);
  }

  // Change the state of our shop UI elements by updating the texture matching to the
  // upgrade type, and also passing through our UI element.
  public void LoadShopUpgrades(bool reroll)
  {
    // Assign all three elements to their configurations directly in the UI layout. We
    // suppress the empty indeicators in favor of the theming indicating we're empty.
    for (int index = 0; index < UpgradesData.ShopSize; index++)
    {
      // Set the card empty in the shop and continue lower because we used
      // to conver an empty set of upgrades.
      if (_upgrades.ShopUpgrades[index] == UpgradeType.Invalid)
      {
        // An Invalid slot shows an empty card; nothing else is drawn for it.
        gameUI.shop.SetEmpty(index);
        continue;
      }

      // Load the upgrade from the upgrades library and assign it to the UI
      // shop card index.
      Upgrade instance = upgrades[(int)_upgrades.ShopUpgrades[index]];
      // Maps the slot's UpgradeType back to its definition and draws it with the theme's cover,
      // the slot's price and the reroll flag.
      gameUI.shop.SetCard(index, instance, _theme.Cover(), _upgrades.Prices[index], reroll);
    }
  }

  // Open a new upgrade store for the player, and pause the game in place,
  // or in order to show players the shop in a grandiose fashion. Also, we
  // can toggle on the lives and round stuff for the regular type (starter
  // does not need this information rendered).
  public void OpenShopUpgrades(ShopType type, float[] rarities, int bonus)
  {
    // Generate the upgrades and load them into our store images. Update
    // them immediately in the UI too, since we won't tween the contents.
    // Skip if we have no upgrades for a store (complete, highly unlikely).
    _upgrades.Generate(type, rarities);
    // Generate has already run, since LoadShopUpgrades reads ShopUpgrades and Prices. The shop
    // type is kept so Reload knows how to rebuild the shop.
    _data.shopType = type;
    LoadShopUpgrades(false);

    // Configure our steam input to point at our main menu action set,
    // since we are entering the UI upgrade menu state.
    if (Platform.HasSteamInput)
    {
      // Shop and round-over screens are driven with menu controls.
      SteamManager.SetActionSet(ActionSetType.MainMenu);
    }

    // Switch to our overlapping UI, and then to our shop state; with explicit
    // overlaps on the UI to toggle them in and out as well.
    gameUI.shop.ConfigureShop(_data.round, type);
    // The game UI is hidden for both shop types; the matching overlay is shown below.
    gameUI.ToggleGameUI(false);

    // Toggle our money bits on our shop UI, and round sprites on that
    // as well, per the store type (starter is a freebie, so no round).
    if (type == ShopType.Regular)
    {
      // The bonus is added for display only; Update adds it to _data.money after this call
      // returns. Example: with 10 money and a bonus of 5, the shop shows 15.
      gameUI.shop.SetMoney(_data.money + bonus, false);
      gameUI.shop.SetLives(_data.lives, false);
      gameUI.shop.SetReroll(_data.shopReroll);
    }

    // Activate the overlay UI state, but don't actually pause as we are somewhat
    // under attack. The shop just adds upgrades if they are affordable, along
    // with a couple of other routines to support us.
    if (type == ShopType.Starter)
    {
      // The starter upgrades are just mutations to the underlying state, where
      // we pause the world and our stats wont kill us off on us.
      gameUI.ToggleShopUI(true, true);
      // The starter shop is a plain overlay in round 1; a purchase or CloseShopUpgrades returns to
      // Playing.
      _state = WorldState.Shop;
      _data.state = WorldState.Shop;
    }
    else
    {
      // Display the round over card style UI state, which includes our
      // bonus calculations and other visual cues for the UI state.
      gameUI.roundOver.SetRound(_data.round, _data.money, bonus);
      // The round-over card shows the round that just finished, because Update increments the
      // round only after this call.
      gameUI.ToggleRoundOverUI(true, true);
      _state = WorldState.RoundOver;
      // Saved as RoundOver so Reload shows the bonus card again.
      _data.state = WorldState.RoundOver;
    }
  }

  // Cosmetic wrapper to mutate the state, for editor rebuilds open states,
  // so the resumed UI elements properly overlay the backdrop.
  public void SetShopping()
  {
    // Sets both states to Shop without touching any UI; the caller is responsible for what is
    // displayed.
    _state = WorldState.Shop;
    _data.state = WorldState.Shop;
  }

  // Reset the game state from the pause modal, not the standard Reset call. Also,
  // we only reload if we also have valid save data, we can hit this and not have a
  // game running, which just resets the seed in Reset otherwise.
  public void Restart()
  {
    // UpdateLives clears validity on game over; it is set back so the fresh game saved below
    // counts as resumable.
    SaveData.Instance.valid = true;
    gameUI.TogglePauseUI(false, false);
    // Both the pause and game-over overlays are hidden, since Restart can be reached from either.
    gameUI.ToggleOverUI(false);
    // A full Reset, including critters, with a freshly generated seed. It returns false when the
    // starter shop opened, and then the game UI stays hidden beneath it.
    if (Reset(false, RandomSeed.InvalidSeed))
    {
      gameUI.ToggleGameUI(true);
    }
    // Saves the new game right away.
    SaveData.Instance.Save();
  }

  // Update the underlying score state in this class, including the game
  // UI component pieces. We want the ability to also report our score
  // to the platform's leaderboards, as appropriate.
  public void UpdateScore(int score)
  {
    // Ignore our score if we're on the menu.
    if (type == WorldType.Menu)
    {
      // Score never changes in the menu scene.
      return;
    }

    // Update our score and report it accordingly.
    int score_old = _data.score;
    _data.score += score;
    // Passing both the old and new values lets the platform act on the change as well as on the
    // total.
    Platform.ReportScore(score_old, _data.score);
    gameUI.UpdateScore(_data.score, _pulseUI);
  }

  // Update the underlying money state in this class, including the game's
  // UI component pieces. This mutes from the starter upgrades too.
  public void UpdateMoney(int money, float volume)
  {
    // Cut out if we are not going to be enabling money, we can skip it
    // for the main menu and other enable-disable type cases.
    if (!_mode.enableMoney && type != WorldType.Tutorial)
    {
      // The tutorial accepts money even when its mode has money disabled.
      return;
    }

    // Play a coin clink sound at a particular volume, mutate the money
    // state, and then update the game UI component.
    if (_settings.Sound != SoundLevel.None)
    {
      _source.PlayOneShot(moneySound, volume);
    }
    // Negative amounts are added as they are; this method does not clamp money.
    _data.money += money;
    gameUI.UpdateMoney(_data.money, _pulseUI);
  }

  // Update the underlying lives state, including the UI component and
  // crossing around any thresholds we have for lives in the game worlds.
  // We need the ability to cover the main menu, too. We have repeated some
  // code here on updating the transition, but its kind of neeeded to manage
  // all of the time transitions and UI updates.
  public void UpdateLives(int change, bool shop)
  {
    // Silence any changes if we're on any main menu.
    if (type == WorldType.Menu)
    {
      // Lives never change in the menu scene.
      return;
    }

    // Play a buzz or hit sound by the amount of change.
    if (_settings.Sound != SoundLevel.None)
    {
      // Only a negative change plays the loss sound; a change of zero plays the gain sound.
      if (change < 0)
      {
        _source.PlayOneShot(lifeSounds[0], 0.5f);
      }
      else
      {
        _source.PlayOneShot(lifeSounds[1], 0.5f);
      }
    }

    // Ignore it all if we have one life silenced to prevent failures.
    if (type == WorldType.Tutorial && _data.lives == 1 && change < 0)
    {
      // At one life the tutorial only pulses the last life and returns, so it can never reach zero
      // and end.
      gameUI.PulseLife(0);
      return;
    }

    // Update our lives, canary it against extremes, and update the UI.
    int lives_old = _data.lives;
    _data.lives += change;
    // Reports only when the count crosses up to 6 or more: 5 plus 2 reaching 7 reports, while 6 to
    // 7 does not.
    if (lives_old < 6 && _data.lives >= 6)
    {
      Platform.ReportAchievement(AchievementType.Robust, true);
    }

    // Bound our bounds applicable to zero/max, skipping applying the max limits
    // if we have the stethoscope upgrade, which enables banking them.
    if (_data.lives < 0)
    {
      // The floor is applied first. Example with maxLives 5: 4 plus 3 becomes 5, unless
      // Stethoscope is held, in which case 7 is kept.
      _data.lives = 0;
    }
    else if (_data.lives > maxLives &&
      !_upgrades.HasUpgrade(UpgradeType.Stethoscope))
    {
      _data.lives = maxLives;
    }

    // Update the lives UI and our state, including blocking all the
    // pulse updates if we're in the shop area.
    if (lives_old != _data.lives)
    {
      // The UI is updated only when the clamped count actually changed, and shop changes are never
      // pulsed.
      gameUI.UpdateLives(lives_old, _data.lives, true,
        _pulseUI && !shop);
    }

    // Execute an upgrades (elsewhere might need to shun the shop,
    // we'll same that pass to the secondary branch if we have lives)
    if (change < 0 && _data.lives > 0 && !shop)
    {
      // Only a real loss during play that leaves at least one life triggers these, since the lives
      // count was already clamped above.
      if (_upgrades.HasUpgrade(UpgradeType.PillBottle))
      {
        // Stops time for one second plus the PocketWatch bonus.
        StopTime(1 + ClockBonus(), 0.25f, TimeStopType.Pills);
      }
      if (_upgrades.HasUpgrade(UpgradeType.Aspirin))
      {
        gameUI.PulseUpgrade(upgrades[(int)UpgradeType.Aspirin].effect);
        // Clears the field at quarter volume after pulsing the effect taken from the upgrades
        // array.
        KillAll(0.25f);
      }
    }

    // Wrap a lot of potty path with handling our over state when we
    // drop down to having zero lives.
    if (_data.lives == 0)
    {
      // Explicitly mutate our current state, cache our reload data into our
      // save structure (for the main menu), but don't record it, we only do
      // that with our outcome state. Afterwards, show the over scene UI and
      // hide the game UI, and post the score to Steamworks as needed.
      _state = WorldState.Over;
      // Invalidating and saving means a Game scene loaded later starts fresh instead of reloading
      // a finished game; _state is now Over, which SaveWorld also refuses to save.
      SaveData.Instance.valid = false;
      SaveData.Instance.Save();

      // Configure our steam input to point at our main menu action set,
      // since we are in the over state here.
      if (Platform.HasSteamInput)
      {
        // The game-over screen is driven with menu controls.
        SteamManager.SetActionSet(ActionSetType.MainMenu);
      }

      // Gather a high score object to stint around the place, as we'll
      // need to name it and other useful metrics.
      Account account = Platform.CurrentAccount();
      // The record carries the account name, seed, score and whether the game was seeded.
      HighScore high = new HighScore(account.Name, _data.seed,
        _data.score, _data.seeded);

      // Add our game to our statistics, which gives back the rank of its score
      // in the mode's table (or -1) for the game over screen to highlight.
      int rank = _stats.AddGame(_mode.name, high, _data.nuts,
        _data.hits, _data.bounces, (int)_data.time);

      // Report to online services if we have on; this will do Steam, among
      // other things. Enables our upload too for the rerporting later.
      bool post = _settings.ShareScores && !_data.seeded;
      // Scores are shared only when the setting allows it and the game was not seeded. The flag
      // passed here is true for any theme other than Park, and the leaderboard name is picked
      // by the account type's index.
      Platform.ReportGame(_data.nuts, _data.parachuters,
        _theme.type != ThemeType.Park, high,
        _mode.leaderboardNames[(int)account.Type], post);

      // Post our score to the server in the background, right away, and
      // halt any other scoreboard pollers that might be in flight.
      if (post && account.Authenticated)
      {
        // Posting runs as a coroutine on this object, and the over-screen score UI receives its
        // handle.
        Coroutine poster = StartCoroutine(Scoreboard.PostScore(gameUI.overScoreUI,
          _mode.name, account.ID, high));
        gameUI.overScoreUI.PostScore(poster);
      }
      else
      {
        // A null handle tells the score UI that no post is in flight.
        gameUI.overScoreUI.PostScore(null);
      }

      // Set the stats for the UI, and flip our lid in the UI too!
      gameUI.SetGameStats(_data.score, _data.nuts, _data.time,
        _data.seed, rank);
      // Final statistics are shown on the game-over screen while the game UI is hidden.
      gameUI.ToggleOverUI(true);
      gameUI.ToggleGameUI(false);
    }
  }

  // Update the underlying nut state of the game, counting hits and bounces
  // per the nut as well. We save on UI overhead, if we're just stop checking
  // state in the update loop for the UI state (definitely worth it).
  public void UpdateNuts(int count)
  {
    // Only the count changes here; it is shown and recorded when the game ends.
    _data.nuts += count;
  }

  // Update our record of our maximum bounces in this game instance state,
  // by configuring our maxima based on the input bounces mostly.
  public void UpdateBounces(int bounces)
  {
    // Keeps the highest bounce count reported in this game, not a sum.
    _data.bounces = Mathf.Max(_data.bounces, bounces);
  }

  // Poll the world state on a hit, which is useful in the case we've
  // got a parachute, we need to actually track the parachuters count.
  public void UpdateHits(bool parachuting)
  {
    // Every hit is counted; parachuting hits are also counted separately for ReportGame.
    _data.hits++;
    if (parachuting)
    {
      _data.parachuters++;
    }
  }

  // Kill a random critter, baked down into our critter routine with
  // the hashtag kill tag and our upgrade powerup check routine.
  public bool KillRandom()
  {
    // Rosary passes 2 to the critters, otherwise 0.
    int rosary = _upgrades.HasUpgrade(UpgradeType.Rosary) ?
      2 : 0;
    // Returns false when no critter was killed; Update then leaves the talisman timer expired and
    // retries every frame.
    if (!critters.KillRandom(upgrades[(int)UpgradeType.Talisman].effect, rosary))
    {
      return false;
    }

    // Apply a ballcap if in play, there can only ever be a single
    // instance of these; so we check it and handle it once here.
    if (_upgrades.HasUpgrade(UpgradeType.BallCap))
    {
      // Use the power-up check, and then activate our stuff, we
      // don't expect it to get moved as part of our random trigger.
      powerups.ActivateAll();
    }
    // BallCap activates the powerups only after a successful kill.
    return true;
  }

  // Kill all of the critters, just a dummy wrapper, bound to the
  // slingshot mechanic, works for all destroys the screen types.
  public int KillAll(float volume)
  {
    // Stream a sound as appropiate for the player destroy. We need
    // an output for the count to package into a summary stat.
    if (_settings.Sound != SoundLevel.None)
    {
      // The sound plays before anything is checked, even if no critters are present.
      _source.PlayOneShot(killSound, volume);
    }

    // Apply a ballcap if in play, there can only ever be a single
    // instance of these; so we check it and handle it once here.
    if (_upgrades.HasUpgrade(UpgradeType.BallCap))
    {
      // Unlike KillRandom, BallCap activates the powerups here regardless of how many critters
      // die.
      powerups.ActivateAll();
    }

    // Now we can kill the critters
    int rosary = _upgrades.HasUpgrade(UpgradeType.Rosary) ?
      2 : 0;
    // Returns the count reported by the critters for this wipe.
    return critters.KillAll(rosary);
  }

  // Execute a stop in time, which stores contextual state and slowly ticks
  // down here in the clock, updating things as we move in time. The time here
  // will mutate the cumulative total, and can exceed a new level of time.
  public void StopTime(int seconds, float volume, TimeStopType type)
  {
    // Play a freezing time sound only if we aren't already frozen, which
    // is useful for our mutations, and only apply when in spirit.
    if (_data.timeStopRemaining <= 0.0f)
    {
      // The freeze sound plays only when no stop is running, so stacked stops stay silent.
      if (_settings.Sound != SoundLevel.None)
      {
        _source.PlayOneShot(timeStopSound, volume);
      }
    }

    // Now store our mutations, both as a separate value and resetting
    // the stop time state.
    _data.timeStopRemaining += seconds;
    // Stops stack: remaining time and duration grow by the same amount, and any drain acceleration
    // is dropped. Example: halfway through a 2-second stop, with 1 of 2 left, another 2 seconds
    // gives 3 of 4 and the clock shows 0.75.
    _data.timeStopVelocity = 1.0f;
    _data.timeStopDuration += seconds;
    // The latest caller's type replaces any earlier one, which changes the clock style.
    _data.timeStopType = type;

    // Pause particles, as these are pounded at the moment
    if (_particles != null)
    {
      // Weather freezes during the stop; Update plays it again when the stop ends.
      _particles.Pause();
    }

    // Update the UI clock transitions.
    gameUI.ConfigureClock(_data.timeStopType);
    // A new stop always redraws the clock as full, even when stacking.
    gameUI.UpdateClock(true, 1.0f);
  }

  // Given our current world, toggle between particles for the current
  // current active in the world; it will be dependent on the current
  // theme settings in the world.
  public void ConfigureWeather()
  {
    // Determine if we're enabling it at all, then adapt our method if we're
    // not going to enable weather partiicles at all.
    bool weather = _settings.Weather;
    // The tutorial never shows weather, whatever the setting.
    if (type == WorldType.Tutorial)  // Tutorial never has weather.
    {
      weather = false;
    }
    // Low render quality on mobile also disables weather.
    if (weather && Platform.IsMobilePlatform() &&
      _settings.RenderQuality == QualityLevel.Low)
    {
      weather = false;  // Disables on globe presence (too intensive).
    }
    // Clearing all three systems and nulling _particles makes every later Play or Pause call a
    // no-op.
    if (!weather || _theme.weather == ThemeWeatherType.None)
    {
      flowerWeather.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
      rainWeather.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
      snowWeather.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
      _particles = null;
      return;
    }

    // Now locate the properly configured particle effects, and ony
    // enable the active one, cache it off for later in our local state.
    if (_theme.weather == ThemeWeatherType.Rainy)
    {
      // The chosen system plays and the other two are stopped and cleared.
      rainWeather.Play();
      _particles = rainWeather;
      flowerWeather.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
      snowWeather.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
    }
    else if (_theme.weather == ThemeWeatherType.Snowy)
    {
      snowWeather.Play();
      _particles = snowWeather;
      flowerWeather.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
      rainWeather.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
    }
    else if (_theme.weather == ThemeWeatherType.Flower)
    {
      flowerWeather.Play();
      _particles = flowerWeather;
      rainWeather.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
      snowWeather.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
    }
  }

  // Input system binding vectors to the user input system, which triggers on
  // a user acting on the system. We should remap keys here where appropriate.
  public void OnNavigateAction(InputAction.CallbackContext context)
  {
    // Wait until we get our input before executing.
    if (context.performed)
    {
      // Only the performed phase is handled, so a press acts once.
      HandleNavigation(context.ReadValue<Vector2>());
    }
  }

  // Input system binding buttons to the user input system, which triggers on
  // a user acting on the system. We should remap keys here where appropriate.
  public void OnSubmitAction(InputAction.CallbackContext context)
  {
    // Wait until we get our input before executing.
    if (context.performed)
    {
      // Submit is routed as a zero navigation vector, the same value the Steam select path uses.
      HandleNavigation(new Vector2(0.0f, 0.0f));
    }
  }

  // Input system binding buttons to the user input system, which triggers on
  // a user acting on the system. We should remap keys here where appropriate.
  public void OnBackAction(InputAction.CallbackContext context)
  {
    // Wait until we get our input before executing.
    if (context.performed)
    {
      // Back goes through the same handler as the Steam back and pause actions and the manual
      // escape polling.
      HandleBackPause();
    }
  }

  // Input system binding buttons to the user input system, which triggers on
  // a user acting on the system. We should remap keys here where appropriate.
  public void OnPageLeftAction(InputAction.CallbackContext context)
  {
    // Wait until we get our input before executing.
    if (context.performed)
    {
      // Page, menu, sound and music actions are routed by scene type in the Handle methods below.
      HandlePageLeft();
    }
  }

  // Input system binding buttons to the user input system, which triggers on
  // a user acting on the system. We should remap keys here where appropriate.
  public void OnPageRightAction(InputAction.CallbackContext context)
  {
    // Wait until we get our input before executing.
    if (context.performed)
    {
      HandlePageRight();
    }
  }

  // Input system binding buttons to the user input system, which triggers on
  // a user acting on the system. We should remap keys here where appropriate.
  public void OnMenuSecondary(InputAction.CallbackContext context)
  {
    // Wait until we get our input before executing.
    if (context.performed)
    {
      HandleMenuSecondary();
    }
  }

  // Input system binding buttons to the user input system, which triggers on
  // a user acting on the system. We should remap keys here where appropriate.
  public void OnMenuTertiary(InputAction.CallbackContext context)
  {
    // Wait until we get our input before executing.
    if (context.performed)
    {
      HandleMenuTertiary();
    }
  }

  // Input system binding buttons to the user input system, which triggers on
  // a user acting on the system. We should remap keys here where appropriate.
  public void OnSoundAction(InputAction.CallbackContext context)
  {
    // Wait until we get our input before executing.
    if (context.performed)
    {
      HandleSound();
    }
  }

  // Input system binding buttons to the user input system, which triggers on
  // a user acting on the system. We should remap keys here where appropriate.
  public void OnMusicAction(InputAction.CallbackContext context)
  {
    // Wait until we get our input before executing.
    if (context.performed)
    {
      // Music toggling is ignored in the menu scene by HandleMusic.
      HandleMusic();
    }
  }

  // Input system binding buttons to the user input system, which triggers on
  // a user acting on the system. Intentionally does nothing here.
  public void OnScreenshotAction(InputAction.CallbackContext context)
  {
  }

  // Configure the bloom values for our post-processing rendering effect in the
  // amorphous volume profile for the camera. We also book keep the rendering fidelity
  // as well if it's on mobile so it's not too impactful (ARM, Adreno still is though).
  private void ConfigureBloom()
  {
    // Cut if we don't happen to work, likely a template editor (how not in prod?).
    if (_bloom == null)
    {
      // Without a Bloom override there is nothing to configure.
      return;
    }

    // Start with our theme, and then potentially restrict it in our settings if we
    // need it to be lower fidelity as part of our rendering settings.
    bool bloom = _theme.bloom;
    // The theme decides whether bloom is used, but low-quality mobile always turns it off.
    if (Platform.IsMobilePlatform() &&
      _settings.RenderQuality == QualityLevel.Low)
    {
      bloom = false;
    }

    // Actually apply the setting to the active field.
    _bloom.active = bloom;
  }

  // Perform our core configuration to reset the world into the actual game
  // environment that we'll be executing under, including seeding the actual
  // game state and generating the rest of the game state from that seeding.
  private void Configure(bool rebuild_inplace)
  {
    // Setup and configure the sun positioning and our shader based on
    // the shader light positions, as well as the shading and other effects.
    Camera.main.backgroundColor = _theme.skyColor;
    // Color temperature must be enabled for the theme's temperature to change the light.
    sun.useColorTemperature = true;
    sun.colorTemperature = _theme.sunTemperature;
    sun.intensity = _theme.sunIntensity;

    // Set the global shader constants for our lighting gradient effects and
    // configure the stump to receive the correct shadow stuff as well.
    _groundMaterial.SetColor(_VarBottom, _theme.groundBottomColor);
    // Written to the private material copy through the cached property IDs, so only this world's
    // ground changes.
    _groundMaterial.SetColor(_VarTop, _theme.groundTopColor);
    stump.sharedMesh = _theme.stumpMesh;

    // Configure our background weather and our bloom parameters, all of which
    // are configured under our post processing stack.
    ConfigureWeather();
    // Weather and bloom come first so rendering matches the theme before the components are
    // configured.
    ConfigureBloom();

    // Setup our world-time components, this is mostly generating what we
    // need to activate their defaults state of the world, they are self
    // contained and summarize their state in relation to the world.
    backdrop.Configure(this, rebuild_inplace);
    // Each component receives this world and the rebuild flag; the slingshot and the upgrades get
    // only the world.
    clouds.Configure(this, rebuild_inplace);
    critters.Configure(this, rebuild_inplace);
    flowers.Configure(this, FoliageType.Flower, rebuild_inplace);
    grass.Configure(this, FoliageType.Grass, rebuild_inplace);
    obstacles.Configure(this, rebuild_inplace);
    slingshot.Configure(this);

    // Configure our upgrade stuff under world as well, which everything does
    // support as they might need us to be here and be explicit.
    _upgrades.Configure(this);

    // Configure the game UI too, so our UI is ready to be tween in appropriately
    // on any partial character moves. This contains some sound, so we don't
    // overload on the sounds upon startup while lerping the alpha channel.
    if (type != WorldType.Menu)
    {
      // Powerups and the game UI exist only outside the menu scene; the menu scene only updates
      // its platform status.
      powerups.Configure(this);
      gameUI.Configure(this);
    }
    else
    {
      // Update our steam console for the main menu only.
     SteamManager.SetStatusMenu();
    }

    // Show our controller information if we have a controller and are the main
    // game action (not tutorial, where we don't have use for it still).
    if (type == WorldType.Regular)
    {
      // The controller prompt is shown in the Game scene only to beginners playing with a gamepad.
      if (Platform.HasGamepadInput && _stats.IsBeginner())
      {
        slingshot.ShowPrompt(true);
      }
    }
    else if (type == WorldType.Tutorial)
    {
      // The tutorial always hides the prompt and configures its own flow.
      slingshot.ShowPrompt(false);
      tutorial.Configure(this);
    }

    // Update our UI state accordingly based on the player settings. We don't
    // pulse the UI elements if we're on a mobile device and on a low fidelity
    // setting, thus ignoring all of our mutations, but also leaving in our tutorial.
    _pulseUI = true;
    // Pulsing stays on in the tutorial even on low-quality mobile.
    if (Platform.IsMobilePlatform() &&
      _settings.RenderQuality == QualityLevel.Low &&
      type != WorldType.Tutorial)
    {
      _pulseUI = false;
    }
  }

  // Main loop to update our state, handling the time clocking and other arbitrary
  // state that we need to manage. This lets us handle the clock mechanic, and other
  // aspects of our game under a paused state.
  private void Update()
  {
    // Only do this route on platforms which do not have Unity-side supported
    // gamepad events, specifically Windows, but for flexibility, everything.
    if (Platform.HasSteamInput && !Platform.HasUnityGamepadInput)
    {
      // Steam input is polled only where Unity cannot see the gamepad itself.
      UpdateSteamInput();
    }

    // Manually poll for our back or escape key on Linux, as we won't let our
    // pause be overidden by the legacy setup code, as it's pretty not great.
    if (_manualBackPolling && Keyboard.current.escapeKey.wasPressedThisFrame)
    {
      // Escape triggers the same back-or-pause logic as the Back action.
      HandleBackPause(); // Use back overlay pause for primary here.
    }

    // Short circuit on the gameover screen, our flag is on here, through
    // one of our managed properties, this just halts updating. Nothing else
    // here really is relevant anymore, and everything is fully managed.
    if (_state == WorldState.Over || type != WorldType.Regular)
    {
      // Menu, tutorial and game-over scenes skip everything below, including clock, time stops and
      // shop timers.
      return;
    }

    // Allocate all of the rest of our time to our state and world mutations,
    // which is exclusively the above state, and many bits we need to mutate.
    if (_state == WorldState.Playing)
    {
      // Pause our time update if the steam overlay is open and we are not
      // paused already, so we don't get updates for steam from our input.
      if (SteamManager.OverlayOpen)
      {
        // An open Steam overlay pauses play in the Modal state, which the branch at the end of
        // Update undoes automatically.
        Pause(WorldState.Modal, false);
        return;
      }

      // Check for controller disconnections, and pause the game; this is
      // heavy handed, but we'll want to trigger on disconnect warnings.
      if (Platform.HasGamepadDisconnected)
      {
        Platform.HasGamepadDisconnected = false;
        // The flag is cleared first so the disconnect pauses the game only once; the pause UI is
        // told it was a disconnect.
        Pause(WorldState.Paused, true);
        return;
      }

      // Update our world clock, including managing our time stop configuration
      // and hit detections, so we can express synchronized updates to the boss
      // key. Note that we can also trigger our hawkeye power-up here too, and
      // need to poll the frequently importantly update the UI rendering state.
      _data.time += Time.deltaTime;

      // Handle talisman pulsing, as we need to time our destroy here in the
      // update loop for updating the critters.
      if (_upgrades.HasUpgrade(UpgradeType.Talisman))
      {
        _data.talismanRemaining -= Time.deltaTime;
        // The play clock was already advanced above. The talisman then counts down only during
        // play, while time stops also drain it.
        if (_data.talismanRemaining <= 0.0f)
        {
          if (KillRandom())
          {
            // The timer restarts only after a successful kill; otherwise it stays at or below zero
            // and tries again next frame.
            _data.talismanRemaining = 7.0f;
          }
        }
      }

      // Update our current stoppage state, pausing everything but the
      // slingshot capabilities during our stopping state. We stop time
      // changes here, and always decay them versus tween.
      if (_data.timeStopType != TimeStopType.None)
      {
        // Partially mutate our velocity from each time update, including
        // a single second for any anti-consecutive power up one hits; this
        // is what we also capped in our accumulation, or at least mirrored.
        float drain = Time.deltaTime * _data.timeStopVelocity;

        // Update our time-out acceleration if we're still playing in a
        // valid state, otherwise set our velocity to our default constant.
        if (powerups.NumActive == 0 && critters.CountActive(false) == 0)
        {
          // The drain amount for this frame was taken before the velocity is updated. Example:
          // with acceleration 2, after half a second of an empty field the velocity is 2 and the
          // stop drains twice as fast; any active powerup or critter resets it to 1.
          _data.timeStopVelocity += Time.deltaTime * timeStopAcceleration;
        }
        else
        {
          _data.timeStopVelocity = 1.0f;
        }

        // Advance our timing methods, so we can assert our advancement
        // consistently all in the handlers. Also record our accumulation
        // progress for statistics and achievements later.
        _data.timeStopRemaining -= drain;
        // Accumulates across all stops in this game (Reset clears it); the achievement reports on
        // every frame once the total reaches 30 seconds.
        _data.timeStopTotal += drain;
        if (_data.timeStopTotal >= 30.0f)
        {
          Platform.ReportAchievement(AchievementType.Timelord, true);
        }

        // Close down our state handler, and clean up our UI
        // accordingly once we complete the elapse for this update.
        if (_data.timeStopRemaining < 0.0f)
        {
          // Ending the stop clears all its fields, so TimeStopped turns false.
          _data.timeStopRemaining = 0.0f;
          _data.timeStopVelocity = 1.0f;
          _data.timeStopDuration = 0.0f;
          _data.timeStopType = TimeStopType.None;

          // Apply the movie ticket upgrade as part of the trailing state if
          // we need to slow our obstacles momentarily.
          if (_upgrades.HasUpgrade(UpgradeType.MovieTicket))
          {
            // MovieTicket gives the obstacles a slow of 2.0 as the stop ends.
            obstacles.AddGlobalSlow(2.0f);
          }

          // Statt our weather particles, these pause while time stoped,
          // as noted in the start method above, so configure and stop it.
          if (_particles != null)
          {
            _particles.Play();
          }
          gameUI.UpdateClock(false, 0.0f);
          // Returning here, and after the clock update below, means the shop timer does not
          // advance during any frame spent in a time stop.
          return;
        }
        gameUI.UpdateClock(true, _data.timeStopRemaining / _data.timeStopDuration);
        return;
      }

      // Update our shop-related state, but only in the event that we're within
      // the shop display mode of things.
      if (_mode.enableMoney)
      {
        // Update our timing metrics, and our UI wrapper to encompass updates.
        _data.shopRemaining -= Time.deltaTime;
        // The fraction runs from 1 down to 0 over upgradeTimeout seconds.
        gameUI.UpdateShopTimer(_data.shopRemaining / upgradeTimeout);

        // Gain a little extra after this upgrade ends, but skip any increments
        // if we have any reroll state branches going. Saving our ticket with the
        // dice bag state retains the zero count from the last mutation below.
        if (_data.shopRemaining <= 0.0f)
        {
          // At each round end the reroll counter restarts; with DiceBag the first reroll of the
          // new shop is free.
          if (_upgrades.HasUpgrade(UpgradeType.DiceBag))
          {
            _data.shopRerollIndex = -1;
            _data.shopReroll = 0;
          }
          else
          {
            _data.shopRerollIndex = 0;
            _data.shopReroll = upgradeRerolls[0];
          }

          // Get our bonus, which should be within the domain of our vougher
          // later as we aren't configuring multiple shops here.
          if (_data.round <= upgradeBonus.Length)
          {
            // Bonus for the round that just ended, clamped to the last entry. Example: with three
            // entries, round 5 uses upgradeBonus[2].
            _data.bonus = upgradeBonus[_data.round - 1];
          }
          else
          {
            _data.bonus = upgradeBonus[upgradeBonus.Length - 1];
          }

          // Provide the shop with the capability of generating items, we'll
          // analyze the rarity vector against it for the spin.
          OpenShopUpgrades(ShopType.Regular, upgradeProbabilities, _data.bonus);
          // The shop just opened above already displayed money plus bonus; the money and round are
          // advanced only now, which is why Reload subtracts the bonus and uses round minus one.
          _data.money += _data.bonus;
          _data.round++;
          // The next round gets a full timer; playing resumes when the shop is closed.
          _data.shopRemaining = upgradeTimeout;
          // Saved in the RoundOver state with the bonus and the new round already applied.
          SaveData.Instance.Save();
        }
      }
    }
    else if (_state == WorldState.Modal)
    {
      // Force resume on steam overlay exit, as we might hit buttons under
      // the overlay, which will break state of things on the return path.
      if (!SteamManager.OverlayOpen)
      {
        // Leaving the overlay resumes automatically, restoring _data.state.
        Resume();
      }
    }
  }

  // Handle polling Steam input into our game, and then mapping it to our various events.
  // We are manually importing the navigation paths around here, and then we'll synthesize
  // inputs from the axis events, since Steam uses two different paths for them.
  private void UpdateSteamInput()
  {
    // If our state update fails, we can skip out on our checking state,
    // which is really more efficient than a constant check of state.
    if (!SteamManager.UpdateInput())
    {
      // When SteamManager has no fresh input state, every action check is skipped for this frame.
      return;
    }

    // Update our state on navigation and trigger a fake tick on it. This gets
    // a little trickier, because we really want our event manager to resolve
    // the next logical control target (since we trigger none of the auto-nav).
    bool navMode = false;
    // Only one direction is taken per frame, in the order up, down, left, right. The event object
    // is reset and refilled each time.
    if (SteamManager.CheckAction(ActionType.MenuUp, false))
    {
      _axisEvent.Reset();
      _axisEvent.moveDir = MoveDirection.Up;
      _axisEvent.moveVector = Vector2.up;
      navMode = true;
    }
    else if (SteamManager.CheckAction(ActionType.MenuDown, false))
    {
      _axisEvent.Reset();
      _axisEvent.moveDir = MoveDirection.Down;
      _axisEvent.moveVector = Vector2.down;
      navMode = true;
    }
    else if (SteamManager.CheckAction(ActionType.MenuLeft, false))
    {
      _axisEvent.Reset();
      _axisEvent.moveDir = MoveDirection.Left;
      _axisEvent.moveVector = Vector2.left;
      navMode = true;
    }
    else if (SteamManager.CheckAction(ActionType.MenuRight, false))
    {
      _axisEvent.Reset();
      _axisEvent.moveDir = MoveDirection.Right;
      _axisEvent.moveVector = Vector2.right;
      navMode = true;
    }

    // Check for a Steam select mapping, which we'll treat like a click input
    // for the game UI engine management, and jump over overloading the user.
    // We intentionally don't want to relay the move state here as this would
    // not hyperlink up to the appropriate paths in the UI method chains.
    if (SteamManager.CheckAction(ActionType.MenuSelect, false))
    {
      // We'll route our main navigation routine before invocation, but
      // still use our page overrides as we need them for messaging to
      // work out on these menus in a more primitive approach.
      HandleNavigation(new Vector2(0.0f, 0.0f));

      // Not only find the object for our select target, which might require
      // invoking the event system directly, but also do our submit system so
      // our callbacks get exercised as expected when we hit select.
      _baseEvent.Reset();
      // The submit handler runs on the currently selected UI object, taken from _baseEvent, after
      // the zero-vector navigation has been routed.
      _baseEvent.selectedObject = EventSystem.current.currentSelectedGameObject;
      ExecuteEvents.Execute(_baseEvent.selectedObject, _axisEvent,
        ExecuteEvents.submitHandler);
    }

    // Pepper in all of our other single-button mappings to relay here
    // for rendering menus straight from the source here.
    if (SteamManager.CheckAction(ActionType.MenuBack, false))
    {
      // Both MenuBack and Pause map to the same back-or-pause handler.
      HandleBackPause();
    }
    if (SteamManager.CheckAction(ActionType.MenuPageLeft, false))
    {
      HandlePageLeft();
    }
    if (SteamManager.CheckAction(ActionType.MenuPageRight, false))
    {
      HandlePageRight();
    }
    if (SteamManager.CheckAction(ActionType.MenuSecondary, false))
    {
      HandleMenuSecondary();
    }
    if (SteamManager.CheckAction(ActionType.MenuTertiary, false))
    {
      HandleMenuTertiary();
    }
    if (SteamManager.CheckAction(ActionType.Sound, false))
    {
      HandleSound();
    }
    if (SteamManager.CheckAction(ActionType.Music, false))
    {
      HandleMusic();
    }
    if (SteamManager.CheckAction(ActionType.Pause, false))
    {
      HandleBackPause();
    }

    // We finally want to hook our our navigational information, mostly the hotkey
    // state, and then using our axis event to trigger this in our event system.
    if (navMode)
    {
      // The direction is routed to the active UI first, then a move event is sent to the selected
      // object so the event system picks the next target.
      HandleNavigation(_axisEvent.moveVector);

      // Find our selection object and evalaute rendering state from there,
      // and use our event handlers to bind the navigation paths appropriately.
      _axisEvent.selectedObject = EventSystem.current.currentSelectedGameObject;
      ExecuteEvents.Execute(_axisEvent.selectedObject, _axisEvent,
        ExecuteEvents.moveHandler);
    }
  }

  // Handle our primary logic on the game (or main menu) in response to an arrow
  // key input, which we'll mutate the world state for, and do nothing more.
  private void HandleNavigation(Vector2 direction)
  {
    // In the menu scene, navigation goes to the main menu UI; otherwise it goes to the game UI.
    if (type == WorldType.Menu)
    {
      mainMenuUI.OnNavigateAction(direction);
    }
    else
    {
      gameUI.OnNavigateAction(direction);
    }
  }

  // Render a page change on our left slotting navigation heuristic, which we'll
  // mutate as a toggle in the main menu or mirror into our back overlay. Avoid
  // relying on this primarily, it's more of a hack if we only need an auxilliary.
  private void HandlePageLeft()
  {
    // Same routing rule as navigation: the menu scene goes to the main menu UI, any other scene to
    // the game UI.
    if (type == WorldType.Menu)
    {
      mainMenuUI.OnPageLeftAction();
    }
    else
    {
      gameUI.OnPageLeftAction();
    }

  }

  // Render a page change on our left slotting navigation heuristic, which we'll
  // mutate as a toggle in the main menu or mirror into our back overlay. Avoid
  // relying on this primarily, it's more of a hack if we only need an auxilliary.
  private void HandlePageRight()
  {
    if (type == WorldType.Menu)
    {
      mainMenuUI.OnPageRightAction();
    }
    else
    {
      gameUI.OnPageRightAction();
    }
  }

  // Render a page change on our left slotting navigation heuristic, which we'll
  // mutate as a toggle in the main menu or mirror into our back overlay. Avoid
  // relying on this primarily, it's more of a hack if we only need an auxilliary.
  private void HandleMenuSecondary()
  {
    // Same menu-or-game routing as the page handlers.
    if (type == WorldType.Menu)
    {
      mainMenuUI.OnMenuSecondaryAction();
    }
    else
    {
      gameUI.OnMenuSecondaryAction();
    }
  }

  // Render a page change on our left slotting navigation heuristic, which we'll
  // mutate as a toggle in the main menu or mirror into our back overlay. Avoid
  // relying on this primarily, it's more of a hack if we only need an auxilliary.
  private void HandleMenuTertiary()
  {
    if (type == WorldType.Menu)
    {
      mainMenuUI.OnMenuTertiaryAction();
    }
    else
    {
      gameUI.OnMenuTertiaryAction();
    }
  }

  // Handle our primary pause case, but we handle this case for everything except in
  // the main menu, which is just covered by its own context focused method here.
  private void HandleBackPause()
  {
    // Special case this input path for the main menu to get our
    // trim size as small as possible (maximizing code reuse).
    if (type == WorldType.Menu)
    {
      // The main menu handles its own back behavior entirely.
      mainMenuUI.OnBackAction();
      return;
    }

    // Break out sooner in the tutorial path, as this path will fire through
    // paths that we don't want it to in our game state management interior.
    if (type == WorldType.Tutorial)
    {
      // The tutorial maps back to declining while paused and to skipping while playing; other
      // states ignore it.
      if (_state == WorldState.Paused)
      {
        tutorial.ButtonDecline();
      }
      else if (_state == WorldState.Playing)
      {
        tutorial.ButtonSkip();
      }
    }
    else if (_state == WorldState.Paused)
    {
      // Resume, which will toggle off all of the UI, and stats pieces.
      Resume();
    }
    else if (_state == WorldState.Playing || _state == WorldState.Shop ||
      _state == WorldState.RoundOver)
    {
      // Pause the world, updating none of the state so the tray pauses.
      Pause(WorldState.Paused, false);
    }
    else if (_state == WorldState.Upgrade)
    {
      // Back from the Upgrade overlay closes it and returns to Paused; the Modal and Over states
      // ignore back.
      ToggleShopUpgrades(false);
    }
  }

  // Route to our user preference on sound.
  private void HandleSound()
  {
    // Ignore this state on the main menu.
    if (type == WorldType.Menu)
    {
      // The sound toggle is not available in the menu scene.
      return;
    }

    // Press the sound toggle to flip the state.
    gameUI.ButtonSound();
    // The button is animated as if it had been pressed, so controller toggles look the same as
    // clicks.
    gameUI.soundButton.Animate(true, false);
  }

  // Route to our user preference on music.
  private void HandleMusic()
  {
    // Ignore this state on the main menu.
    if (type == WorldType.Menu)
    {
      return;
    }

    // Press the music toggle to flip the state.
    gameUI.ButtonMusic();
    // Mirrors HandleSound for the music toggle.
    gameUI.musicButton.Animate(true, false);
  }

  // Basic initialization and startup handling to configure the game properly.
  private void Start()
  {
    // Browse our themes table for a matching theme to configure into the
    // theme, we'll communicate with the Configure to render the pieces.
    _theme = themes[0];  // Set our original default, as a default fallback.
    // themes[0] is kept when the saved theme setting matches no entry.
    for (int index = 0; index < themes.Length; index++)
    {
      if (themes[index].type == _settings.Theme)
      {
        _theme = themes[index];
        break;
      }
    }

    // Cache our other event information to pass the event manager, for
    // actions with a submit lock and actual movements in the UI world.
    _baseEvent = new BaseEventData(EventSystem.current);
    // Both event objects are bound to the EventSystem that exists when Start runs.
    _axisEvent = new AxisEventData(EventSystem.current);

    // Handle our main game and select the correct data object from disk or
    // null init it for our other scene configurations of things.
    if (type == WorldType.Regular)
    {
      SaveData save = SaveData.Instance;
      // The mode comes from the static set by ChangeScene, or stays Endless by default.
      _mode = modes[(int)World._GameMode];
      _data = save.world;
      _data.mode = World._GameMode;
      // Configure must run before Reload or Reset, because both use the components and the UI that
      // it sets up.
      Configure(false);
      if (save.valid)
      {
        // A valid save resumes the stored game in its saved state.
        Reload();  // From our internal save, we'll restore it.
      }
      else
      {
        // Otherwise a new game starts, seeded from the static seed; InvalidSeed means a generated
        // seed.
        Reset(false, World._Seed);
      }
      // Set back to true after the scene has chosen between Reload and Reset.
      save.valid = true;  // Reset our save state for the next load.
    }
    else
    {
      _mode = modes[0];
      _data = new WorldData();
      _data.mode = GameModeType.Endless;
      Configure(false);
      // Non-game scenes always start an unseeded Endless world on fresh data.
      Reset(false, RandomSeed.InvalidSeed);
    }
  }

  // Save the game state, if we are in an interesting state for the game.
  private void SaveWorld()
  {
    // Update our save state as needed if we are a main game. Otherwise,
    // we'll want to ensure that we do not make a save in our gameover scene.
    if (type != WorldType.Regular || _state == WorldState.Over)
    {
      // Only Game scenes save, and never after game over, so the invalidated save written in
      // UpdateLives is not overwritten.
      return;
    }
    SaveData.Instance.Save();
  }

  // React to the application focus flag changing, on a loss of focus or
  // regaining our game focus, we should stash our moments into the game.
  private void OnApplicationFocus(bool has_focus)
  {
    // Only save our state on a losdt focus.
    if (!has_focus)
    {
      // Losing focus saves; regaining it does nothing.
      SaveWorld();
    }
  }

  // React to the application pause event, and save the game in case it
  // throws on us without realizing it even with a focus change earlier.
  private void OnApplicationPause(bool paused)
  {
    // Only save our state on our pause event.
    if (paused)
    {
      // Saves when the app is paused, in addition to focus changes.
      SaveWorld();
    }
  }

  // Invoked when we quit the game, which allows us to possibly save the
  // state of the game, and replay it back in when it happens.
  private void OnApplicationQuit()
  {
    // Pass through to our save handler.
    SaveWorld();
  }

  // Engage in a one time boot to our world components, and other static
  // assets that we use to communicate out the Unity objects ahead of time.
  // We also do a few of our initial materials and other position info.
  private void Awake()
  {
    // Get the audio sourec off the back, as well as the settings singleton
    // ready to operate with the volume values from the player backing level.
    // Also clean up any particles that might be hilarious to at first state.
    _source = GetComponent<AudioSource>();
    // Singletons are cached before Start, which reads the theme setting from them.
    _settings = Settings.Instance;
    _stats = Stats.Instance;
    // No weather plays until ConfigureWeather chooses one.
    _particles = null;

    // Create a duplicate of the ground material so we can mutate it, also
    // fetch the bloom reference and configure it with cascade adjacent.
    _groundMaterial = new Material(groundMaterial);
    // The volume is optional; without it _bloom stays null.
    if (volume)
    {
      volume.profile.TryGet(out _bloom);
    }

    // Configure the upgrades as our last element, which we'll use them to
    // assign cache flags and other configuration, though it's mostly empty.
    _upgrades = new Upgrades();
    // Reset and Reload increment this, so the first game in the scene is number 1.
    _number = 0;
    _pulseUI = false;
    _specialIndex = -1;
    _manualBackPolling = false;
    // Each world draws with its own material copy, which Configure recolors per theme.
    ground.sharedMaterial = _groundMaterial;
  }

  // Handle clean up, so memory isn't preserved from our editor reload between
  // scene loads, which would break our ability to be modular in configuration.
  private void OnDestroy()
  {
    // Only delete if we have a material in play, got a stray log if we didn't
    // cover by making the world only allow changes in the main menu.
    if (_groundMaterial != null)
    {
      // The copy made in Awake is owned by this world and destroyed with it.
      Destroy(_groundMaterial);
    }
  }
}
