/*
 * Runs the play screen's three tabs: resume a saved run (0), pick a new game mode from tiles (1),
 * or type or paste a seed (2). SetPage routes to ShowResume, ShowNewGame or ShowSeeded, and
 * redirects away from resume when SaveData holds no valid run. The seed field's text is parsed
 * into _seed, _seedMode and _seedValid, which the play and submit paths read. Every start runs
 * World.ChangeScene as a coroutine, and new runs load the tutorial instead until it has been seen.
 */
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class PlayUI : PageUI {
    [Header("Components")]
    public World world;
    public MainMenuUI mainMenu;
    public PlayUITile[] tiles;
    public GameObject resume;
    public GameObject newGame;
    public GameObject seeded;
    public ButtonUI resumeButton;
    public ButtonUI seededButton;
    public ButtonUI seedCopyButton;
    public ButtonUI seedPasteButton;
    public AudioClip seedSound;
    public float[] seedAnimationAngles;
    public float seedAnimationTime;
    public TextMeshProUGUI resumeMode;
    public TextMeshProUGUI resumeScore;
    public TextMeshProUGUI resumeSeed;
    public TextMeshProUGUI resumeLives;
    public TextMeshProUGUI resumeCoins;
    public TextMeshProUGUI seededMode;
    public TMP_InputField seedField;
    public Image resumeCoinsIcon;
    public Image resumeCover;
    public Image seededCover;
    public Image seededPlay;
    public Image fadeImage;
    public Sprite seededSprite;
    private int _curPage;
    private AudioSource _source;
    private Settings _settings;
    private RectTransform _resumeSeedTransform;
    /// <summary>
    /// Set by InputSeedChanged and meaningful only while _seedValid is true.
    /// </summary>
    private uint _seed;
    private GameModeType _seedMode;
    private bool _seedValid;

    public void ButtonResume() {
        SetPage(0, false);
    }

    public void ButtonNewGame() {
        SetPage(1, false);
    }

    public void ButtonSeeded() {
        SetPage(2, false);
    }

    public void ButtonPlayResume() {
        // Passes the saved mode, RandomSeed.InvalidSeed and true as the last argument, where new
        // runs pass false. It bypasses ChangeScene, so the tutorial check does not apply here.
        StartCoroutine(world.ChangeScene("Game", fadeImage, SaveData.Instance.world.mode, RandomSeed.InvalidSeed, true));
    }

    public void ButtonPlaySeeded() {
        // Nothing starts unless the last parse of the seed field succeeded.
        if (!_seedValid)
            return;

        ChangeScene(_seedMode, _seed);
    }

    public void ButtonPlayEndless() {
        ChangeScene(GameModeType.Endless, RandomSeed.InvalidSeed);
    }

    public void ButtonPlayScavenger() {
        ChangeScene(GameModeType.Scavenger, RandomSeed.InvalidSeed);
    }

    /// <summary>
    /// Re-parses the seed field. A valid seed shows its mode's label and second preview sprite and
    /// enables the play button; an invalid one shows ??? with the placeholder sprite and disables
    /// the button.
    /// </summary>
    public void InputSeedChanged() {
        _seedValid = RandomSeed.TryParseString(seedField.text, out _seed, out _seedMode);

        if (!_seedValid) {
            seededMode.text = "???";
            seededCover.sprite = seededSprite;
            seededPlay.gameObject.SetActive(false);
            seededButton.SetDisabled(true);
        } else {
            GameMode mode = world.modes[(int)_seedMode];
            seededMode.text = mode.label;
            seededCover.sprite = mode.previews[1];
            seededPlay.gameObject.SetActive(true);
            seededButton.SetDisabled(false);
        }
    }

    public void InputSeedEndEdit() {
        // Acts only while the seed tab is shown. Focus returns to the main menu object unless the
        // event system is already in the middle of a selection change, where a nested selection
        // call is not allowed.
        if (_curPage != 2)
            return;

        if (!EventSystem.current.alreadySelecting)
            EventSystem.current.SetSelectedGameObject(mainMenu.gameObject);
    }

    /// <summary>
    /// Page 0 needs a valid save. Without one, the request becomes page 1 and the resume tab is
    /// disabled; with one, that tab is re-enabled. This method always returns false.
    /// </summary>
    public override bool SetPage(int page, bool navigation) {
        if (_settings.Sound == SoundLevel.Full)
            _source.Play();

        if (page == 0) {
            if (!SaveData.Instance.valid) {
                page = 1;
                tabs.SetEnabled(0, false);
            } else {
                tabs.SetEnabled(0, true);
            }
        }

        _curPage = page;

        if (page == 0)
            ShowResume();
        else if (page == 1)
            ShowNewGame();
        else
            ShowSeeded();

        tabs.SetPage(page, navigation);
        return false;
    }

    /// <summary>
    /// Steps between the three tabs and skips resume when there is no valid save. With no save, -1
    /// from page 1 skips 0 to -1, which wraps to 2, and +1 from page 2 gives 3, which wraps to 1.
    /// An unchanged result does nothing.
    /// </summary>
    public override void UpdatePage(int amount, bool navigation) {
        int page = _curPage + amount;

        if (page == 0 && !SaveData.Instance.valid)
            page += amount;

        if (page < 0)
            page = 2;
        else if (page > 2)
            page = SaveData.Instance.valid ? 0 : 1;

        if (page == _curPage)
            return;

        SetPage(page, navigation);
    }

    /// <summary>
    /// Moves focus into the current tab: the first mode tile on the new-game tab, with its select
    /// animation suppressed, or the seed field on the seed tab.
    /// </summary>
    public override bool Navigate(Vector2 direction) {
        if (_curPage == 1) {
            SelectionUtils.ShouldAnimate = false;
            EventSystem.current.SetSelectedGameObject(tiles[0].gameObject);
        } else if (_curPage == 2)
            EventSystem.current.SetSelectedGameObject(seedField.gameObject);

        return true;
    }

    /// <summary>
    /// On the seed tab, an invalid seed sends focus to the field for editing instead of starting a
    /// run; the new-game tab ignores submit.
    /// </summary>
    public override void Submit() {
        if (_curPage == 0)
            ButtonPlayResume();
        else if (_curPage == 2) {
            if (_seedValid)
                ButtonPlaySeeded();
            else
                EventSystem.current.SetSelectedGameObject(seedField.gameObject);
        }
    }

    public override void SecondaryAction() {
        if (_curPage == 0)
            ButtonCopySeed();
        else if (_curPage == 2)
            ButtonPasteSeed();
    }

    public override void TertiaryAction() {}

    public override bool RootNavigation() {
        return false;
    }

    public override bool UpdateOrientation(bool vertical) {
        return false;
    }

    /// <summary>
    /// Copies the saved run's seed text to the system clipboard, then plays the button animation, a
    /// quarter-volume sound and a wobble on the resume seed label.
    /// </summary>
    public void ButtonCopySeed() {
        if (!SaveData.Instance.valid)
            return;

        GUIUtility.systemCopyBuffer = RandomSeed.IntToString(SaveData.Instance.world.seed);
        seedCopyButton.Animate(true);

        if (_settings.Sound == SoundLevel.Full)
            _source.PlayOneShot(seedSound, 0.25f);

        StartCoroutine(SelectionUtils.AnimateAngles(_resumeSeedTransform, seedAnimationAngles, seedAnimationTime));
    }

    public void ButtonPasteSeed() {
        // The field text is replaced only when the clipboard text normalises to a non-empty
        // string.
        string normalized = RandomSeed.NormalizeString(GUIUtility.systemCopyBuffer);

        if (normalized.Length > 0) {
            seedField.text = normalized;
            seedPasteButton.Animate(true);

            if (_settings.Sound == SoundLevel.Full)
                _source.PlayOneShot(seedSound, 0.25f);
        }
    }

    private void ShowResume() {
        resume.SetActive(true);
        newGame.SetActive(false);
        seeded.SetActive(false);

        SaveData save = SaveData.Instance;
        // The saved mode's enum value indexes world.modes, so the array order must follow the
        // enum.
        GameMode mode = world.modes[(int)save.world.mode];

        resumeMode.text = mode.label;
        resumeCover.sprite = mode.previews[1];
        mainMenu.subTitleText.text = "Resume Game";
        resumeScore.SetText("{0}", save.world.score);
        resumeSeed.SetText(RandomSeed.IntToString(save.world.seed));
        resumeLives.SetText("{0}", save.world.lives);

        // Coin text is updated only for modes with money; for other modes it is hidden.
        if (mode.enableMoney)
            resumeCoins.SetText("{0}", save.world.money);

        resumeCoins.gameObject.SetActive(mode.enableMoney);
        resumeCoinsIcon.gameObject.SetActive(mode.enableMoney);
        resumeButton.Animate(true);
        EventSystem.current.SetSelectedGameObject(mainMenu.gameObject);
    }

    private void ShowNewGame() {
        resume.SetActive(false);
        newGame.SetActive(true);
        seeded.SetActive(false);

        mainMenu.subTitleText.text = "New Game";

        // Cleared so that the next tile selected shows its highlight without a wobble or sound;
        // PlayUITile.OnSelect sets the flag back.
        SelectionUtils.ShouldAnimate = false;
        EventSystem.current.SetSelectedGameObject(tiles[0].gameObject);
    }

    private void ShowSeeded() {
        resume.SetActive(false);
        newGame.SetActive(false);
        seeded.SetActive(true);

        // Refreshes the seed preview from whatever text the field already holds.
        InputSeedChanged();

        mainMenu.subTitleText.text = "Enter Seed";
        EventSystem.current.SetSelectedGameObject(mainMenu.gameObject);
    }

    private void ChangeScene(GameModeType mode, uint seed) {
        // Until the tutorial has been seen, the requested mode and seed are ignored and the
        // Tutorial scene starts in Endless mode with no seed.
        if (_settings.TutorialSeen)
            StartCoroutine(world.ChangeScene("Game", fadeImage, mode, seed, false));
        else
            StartCoroutine(world.ChangeScene("Tutorial", fadeImage, GameModeType.Endless, RandomSeed.InvalidSeed, false));
    }

    private void Awake() {
        _source = GetComponent<AudioSource>();
        _settings = Settings.Instance;
        _resumeSeedTransform = resumeSeed.GetComponent<RectTransform>();

        // Tile i shows world.modes[i], so there must be at least as many modes as tiles.
        for (int i = 0; i < tiles.Length; ++i)
            tiles[i].SetGameMode(world.modes[i]);

        // Keeps the seed text on a single line.
        seedField.textComponent.textWrappingMode = TextWrappingModes.NoWrap;
    }
}
