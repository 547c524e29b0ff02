/*
 * Runs the progress screen's three tabs: achievements (0), local scores with stats (1), and the
 * global leaderboard (2). The last two are filtered by the mode chosen in a dropdown. SetPage
 * shows the matching child views and fills them for world.modes[_mode]. The dropdown options are
 * built from mode labels in Awake and assigned in Start, so option indices match mode indices.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public partial class ProgressUI : PageUI {
    [Header("Components")]
    public AchievementUI achievements;
    public ScoreUI scores;
    public StatsUI stats;
    public RectTransform modeFrame;
    public GameObject modeLabel;
    public Image modePrompt;
    public TMP_Dropdown mode;
    public World world;
    [Header("Score Frame")]
    public RectTransform scoreFrame;
    public Vector2[] localSizeMin;
    public Vector2[] localSizeMax;
    public Vector2[] globalSizeMin;
    public Vector2[] globalSizeMax;
    public Vector2[] localMode;
    public Vector2[] globalMode;
    private List<TMP_Dropdown.OptionData> _modeOptions;
    private AudioSource _source;
    private Settings _settings;
    private int _page;
    private int _mode;
    private bool _vertical;

    public void ButtonAchievements() {
        SetPage(0, false);
    }

    public void ButtonStats() {
        SetPage(1, false);
    }

    public void ButtonLeaderboard() {
        SetPage(2, false);
    }

    public void MenuMode() {
        // Ignores out-of-range dropdown values, then redraws the current tab for the newly chosen
        // mode.
        if (mode.value < 0 || mode.value >= world.modes.Length)
            return;

        _mode = mode.value;
        SetPage(_page, false);
    }

    public override bool SetPage(int page, bool navigation) {
        if (_settings.Sound == SoundLevel.Full)
            _source.Play();

        tabs.SetPage(page, navigation);
        achievements.gameObject.SetActive(page == 0);
        // The score view is shared by the stats and leaderboard tabs.
        scores.gameObject.SetActive(page != 0);
        stats.gameObject.SetActive(page == 1);

        if (page == 0)
            achievements.UpdateAchievements();

        if (page == 1) {
            scores.FillScoresLocal(world.modes[_mode].name, -1);
            stats.FillStats(world.modes[_mode].name);
        } else if (page == 2)
            scores.FillScoresGlobal(world.modes[_mode].name, GlobalScorePosition.Home, 0);

        _page = page;
        UpdateSizes();

        return true;
    }

    public override void UpdatePage(int amount, bool navigation) {
        int page = _page + amount;

        if (page < 0)
            page = 2;
        else if (page > 2)
            page = 0;

        SetPage(page, navigation);
    }

    public override void Submit() {}

    /// <summary>
    /// The mode dropdown opens only on the two score tabs.
    /// </summary>
    public override void SecondaryAction() {
        if (_page != 0)
            mode.Show();
    }

    public override void TertiaryAction() {
        if (_page == 2)
            scores.ScrollHome();
    }

    /// <summary>
    /// Root navigation is offered only on a score tab while the mode dropdown is closed.
    /// </summary>
    public override bool RootNavigation() {
        if (_page == 0)
            return false;

        if (mode.IsExpanded)
            return false;

        return true;
    }

    public override bool UpdateOrientation(bool vertical) {
        // Records the orientation, then calls UpdateSizes; always returns true.
        _vertical = vertical;
        UpdateSizes();
        return true;
    }

    private void Start() {
        mode.options = _modeOptions;
    }

    private void Awake() {
        _source = GetComponent<AudioSource>();
        _settings = Settings.Instance;
        _vertical = false;
        _mode = 0;
        _modeOptions = new List<TMP_Dropdown.OptionData>();

        for (int i = 0; i < world.modes.Length; ++i) {
            _modeOptions.Add(new TMP_Dropdown.OptionData(world.modes[i].label));
        }
    }
}
