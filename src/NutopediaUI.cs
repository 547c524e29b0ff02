/*
 * Drives a four-tab encyclopedia page. Tabs 0–2 show nut, critter and power-up entries with a row
 * of preview thumbnails, and tab 3 shows the world's upgrade cards one at a time with their coin
 * or heart price and their category icons. SetPage picks the tab, sets which widgets are visible
 * and lays out the thumbnails. ButtonPrev and ButtonNext move a wrapping selection index, which
 * SetEntry or SetCard then renders. All of these methods share _curPage, _curSelection and
 * _curCount, and the three must agree: _curCount is the length of the current entry array, or 0 on
 * the upgrades tab, where the bound is world.upgrades.Length instead.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NutopediaUI : PageUI {
    [Header("Components")]
    public World world;
    public ButtonUI left;
    public ButtonUI right;
    public TextMeshProUGUI entryName;
    public TextMeshProUGUI entryDescription;
    public TextMeshProUGUI entryPoints;
    public Image entryImage;
    /// <summary>
    /// Sampled at points / 6, so any entry worth 6 or more points gets the gradient's end colour.
    /// </summary>
    public Gradient entryPointsColor;
    public CardUI entryCard;
    public TextMeshProUGUI entryPage;
    public TextMeshProUGUI entryCost;
    public RectTransform entryHeartFrame;
    public Image[] entryHeartCost;
    public Image[] entryCategory;
    [Header("Entries")]
    public NutopediaEntry[] nuts;
    public NutopediaEntry[] critters;
    public NutopediaEntry[] powerups;
    public Sprite[] categories;
    [Header("Previews")]
    public RectTransform previewFrame;
    public Image[] previews;
    public Image[] selections;
    public Color unselected;
    public Color selected;
    /// <summary>
    /// The three components are used separately: x is the unselected thumbnail edge, z is the
    /// selected thumbnail edge, and y is the spacing between thumbnail centres.
    /// </summary>
    public Vector3 previewSize;
    /// <summary>
    /// The frame moves by one x step for each index the selection lies away from index 3, while y
    /// is applied unchanged.
    /// </summary>
    public Vector2 previewOffset;
    public Color indicatorUnselected;
    public Color indicatorSelected;
    private AudioSource _source;
    private Settings _settings;
    /// <summary>
    /// Holds the RectTransforms of the previews images, in the same order and at the same length,
    /// cached in Awake.
    /// </summary>
    private RectTransform[] _previews;
    private int _curPage;
    private int _curSelection;
    private int _curCount;

    public void ButtonNuts() {
        SetPage(0, false);
    }

    public void ButtonCritters() {
        SetPage(1, false);
    }

    public void ButtonPowerups() {
        SetPage(2, false);
    }

    public void ButtonUpgrades() {
        SetPage(3, false);
    }

    /// <summary>
    /// Switches tab and resets the selection to the first item. Each tab branch sets every entry
    /// widget explicitly, so nothing left visible by the previous tab shows through.
    /// </summary>
    public override bool SetPage(int page, bool navigation) {
        if (_settings.Sound == SoundLevel.Full)
            _source.Play();

        _curPage = page;
        _curSelection = 0;

        if (_curPage == 0) {
            // Only the first nuts.Length thumbnails get sprites, so previews must be at least that
            // long. The array must also be non-empty, because nuts[0] is shown next.
            for (int i = 0; i < nuts.Length; ++i)
                previews[i].sprite = nuts[i].preview;

            _curCount = nuts.Length;
            SetEntry(nuts[0], false);

            entryName.gameObject.SetActive(true);
            entryDescription.gameObject.SetActive(true);
            entryImage.gameObject.SetActive(true);
            entryPoints.gameObject.SetActive(false);
            entryCard.gameObject.SetActive(false);
            entryPage.gameObject.SetActive(false);
            entryCost.gameObject.SetActive(false);
            entryHeartFrame.gameObject.SetActive(false);

            for (int i = 0; i < entryCategory.Length; ++i)
                entryCategory[i].gameObject.SetActive(false);

            previewFrame.gameObject.SetActive(true);
        } else if (_curPage == 1) {
            for (int i = 0; i < critters.Length; ++i)
                previews[i].sprite = critters[i].preview;

            _curCount = critters.Length;
            SetEntry(critters[0], false);

            entryName.gameObject.SetActive(true);
            entryDescription.gameObject.SetActive(true);
            entryImage.gameObject.SetActive(true);
            entryPoints.gameObject.SetActive(true);
            entryCard.gameObject.SetActive(false);
            entryPage.gameObject.SetActive(false);
            entryCost.gameObject.SetActive(false);
            entryHeartFrame.gameObject.SetActive(false);

            for (int i = 0; i < entryCategory.Length; ++i)
                entryCategory[i].gameObject.SetActive(false);

            previewFrame.gameObject.SetActive(true);
        } else if (_curPage == 2) {
            for (int i = 0; i < powerups.Length; ++i)
                previews[i].sprite = powerups[i].preview;

            _curCount = powerups.Length;
            SetEntry(powerups[0], false);

            entryName.gameObject.SetActive(true);
            entryDescription.gameObject.SetActive(true);
            entryImage.gameObject.SetActive(true);
            entryPoints.gameObject.SetActive(false);
            entryCard.gameObject.SetActive(false);
            entryPage.gameObject.SetActive(false);
            entryCost.gameObject.SetActive(false);
            entryHeartFrame.gameObject.SetActive(false);

            for (int i = 0; i < entryCategory.Length; ++i)
                entryCategory[i].gameObject.SetActive(false);

            previewFrame.gameObject.SetActive(true);
        } else if (_curPage == 3) {
            _curCount = 0;

            entryName.gameObject.SetActive(false);
            entryDescription.gameObject.SetActive(false);
            entryImage.gameObject.SetActive(false);
            entryPoints.gameObject.SetActive(false);
            entryCard.gameObject.SetActive(true);
            entryPage.gameObject.SetActive(true);
            entryCost.gameObject.SetActive(false);
            entryHeartFrame.gameObject.SetActive(false);

            for (int i = 0; i < entryCategory.Length; ++i)
                entryCategory[i].gameObject.SetActive(false);

            // The thumbnail row is hidden and _curCount is 0, so the layout step below is skipped
            // and SetCard renders upgrade 0 without sound.
            previewFrame.gameObject.SetActive(false);
            SetCard(false);
        }

        // Centres the active thumbnails around x = 0 with previewSize.y between centres. With 5
        // entries and a spacing of 100, the positions are -200, -100, 0, 100 and 200. Thumbnails
        // past _curCount are then hidden.
        if (_curCount > 0) {
            Vector2 preview_position = Vector2.zero;
            preview_position.x = -(_curCount - 1) * previewSize.y * 0.5f;
            preview_position.y = 0.0f;

            for (int i = 0; i < _curCount; ++i) {
                previews[i].gameObject.SetActive(true);
                _previews[i].anchoredPosition = preview_position;
                preview_position.x += previewSize.y;

                if (i == _curSelection)
                    selections[i].color = indicatorSelected;
                else
                    selections[i].color = indicatorUnselected;
            }

            for (int i = _curCount; i < previews.Length; ++i)
                previews[i].gameObject.SetActive(false);
        }

        tabs.SetPage(page, navigation);
        return true;
    }

    /// <summary>
    /// Steps through the four tabs with wrap-around: from tab 3, +1 goes to 0, and from tab 0, -1
    /// goes to 3. Any result past either end lands on 0 or 3 rather than wrapping by the remainder.
    /// </summary>
    public override void UpdatePage(int amount, bool navigation) {
        int page = _curPage + amount;

        if (page < 0)
            page = 3;
        else if (page > 3)
            page = 0;

        SetPage(page, navigation);
    }

    /// <summary>
    /// Only the horizontal component is used: negative x selects the previous item, positive x the
    /// next, and the matching arrow button plays its press animation. Vertical input is still
    /// reported as handled.
    /// </summary>
    public override bool Navigate(Vector2 direction) {
        if (direction.x < 0.0f) {
            ButtonPrev();
            left.Animate(true);
        } else if (direction.x > 0.0f) {
            ButtonNext();
            right.Animate(true);
        }

        return true;
    }

    public override void Submit() {}

    public override void SecondaryAction() {}

    public override void TertiaryAction() {}

    public override bool RootNavigation() {
        return false;
    }

    public override bool UpdateOrientation(bool vertical) {
        return false;
    }

    /// <summary>
    /// Moves the selection back one and wraps from the first item to the last. On the upgrades tab
    /// the bound is the upgrade count; elsewhere it is the current list length.
    /// </summary>
    public void ButtonPrev() {
        if (_curPage == 3) {
            if (_curSelection == 0) {
                _curSelection = world.upgrades.Length - 1;
            } else {
                _curSelection--;
            }

            SetCard(true);
        } else {
            if (_curSelection == 0) {
                _curSelection = _curCount - 1;
            } else {
                _curSelection--;
            }

            if (_curPage == 0)
                SetEntry(nuts[_curSelection], true);
            else if (_curPage == 1)
                SetEntry(critters[_curSelection], true);
            else if (_curPage == 2)
                SetEntry(powerups[_curSelection], true);
        }
    }

    public void ButtonNext() {
        if (_curPage == 3) {
            // Wraps forward: with 4 upgrades, selection 3 becomes (3 + 1) % 4 = 0.
            _curSelection = (_curSelection + 1) % world.upgrades.Length;
            SetCard(true);
        } else {
            _curSelection = (_curSelection + 1) % _curCount;

            if (_curPage == 0)
                SetEntry(nuts[_curSelection], true);
            else if (_curPage == 1)
                SetEntry(critters[_curSelection], true);
            else if (_curPage == 2)
                SetEntry(powerups[_curSelection], true);
        }
    }

    /// <summary>
    /// Renders one list entry and restyles every thumbnail. The selected one gets the selected
    /// tint, the selected indicator colour and edge previewSize.z, and the rest get previewSize.x.
    /// This reads _curSelection, so callers must update it first.
    /// </summary>
    private void SetEntry(NutopediaEntry entry, bool play_sound) {
        // The non-short-circuit & reads _settings even when play_sound is false, so _settings must
        // be assigned before the first call.
        if (_settings.Sound == SoundLevel.Full & play_sound)
            _source.Play();

        Vector2 size;

        for (int i = 0; i < previews.Length; ++i) {
            size = Vector2.zero;

            if (i == _curSelection) {
                previews[i].color = selected;
                size.x = size.y = previewSize.z;
                selections[i].color = indicatorSelected;
            } else {
                previews[i].color = unselected;
                size.x = size.y = previewSize.x;
                selections[i].color = indicatorUnselected;
            }

            _previews[i].sizeDelta = size;
        }

        // Example: selection 5 shifts the frame by 2 × previewOffset.x, and selection 0 shifts it
        // by -3 × previewOffset.x.
        Vector2 offset = previewOffset;
        offset.x *= (_curSelection - 3);
        previewFrame.anchoredPosition = offset;

        entryName.text = entry.name;
        entryDescription.text = entry.description;
        entryImage.sprite = entry.image;

        // Points are shown only when positive, coloured along the gradient by points / 6 clamped
        // to 0–1; for example, 3 points samples 0.5. Zero or negative points clear the text.
        if (entry.points > 0) {
            float percent = Mathf.Clamp(entry.points / 6.0f, 0.0f, 1.0f);
            entryPoints.color = entryPointsColor.Evaluate(percent);
            entryPoints.SetText("+{0}", entry.points);
        } else
            entryPoints.SetText("");
    }

    /// <summary>
    /// Renders world.upgrades[_curSelection] as a card with the current theme's cover, a position
    /// label such as 2/10, and its price.
    /// </summary>
    private void SetCard(bool play_sound) {
        if (_settings.Sound == SoundLevel.Full & play_sound)
            _source.Play();

        Upgrade upgrade = world.upgrades[_curSelection];
        entryCard.SetCard(upgrade, world.CurrentTheme.Cover(), upgrade.price);
        entryPage.SetText("{0}/{1}", _curSelection + 1, world.upgrades.Length);

        // Coin-priced upgrades show a dollar amount. Otherwise the heart frame shows the first
        // price.lifes heart images: for example, lifes 2 shows hearts 0 and 1 and hides the rest.
        if (upgrade.price.allowCoin) {
            entryCost.gameObject.SetActive(true);
            entryHeartFrame.gameObject.SetActive(false);
            entryCost.SetText("${0}", upgrade.price.coins);
        } else {
            entryCost.gameObject.SetActive(false);
            entryHeartFrame.gameObject.SetActive(true);

            for (int i = 0; i < entryHeartCost.Length; ++i)
                entryHeartCost[i].gameObject.SetActive(i < upgrade.price.lifes);
        }

        // Shows one icon per upgrade category, using the category's enum value as an index into
        // categories. Slots beyond the upgrade's category count are hidden.
        for (int i = 0; i < entryCategory.Length; ++i) {
            if (i < upgrade.categories.Length) {
                entryCategory[i].gameObject.SetActive(true);
                entryCategory[i].sprite = categories[(int)upgrade.categories[i]];
            } else
                entryCategory[i].gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Starts on the nuts tab. _previews and _settings must both be ready before SetEntry runs,
    /// because SetEntry resizes the previews through _previews and reads the sound setting.
    /// </summary>
    private void Awake() {
        _curPage = 0;
        _curCount = nuts.Length;
        _curSelection = 0;
        _source = GetComponent<AudioSource>();
        _settings = Settings.Instance;
        _previews = new RectTransform[previews.Length];

        for (int i = 0; i < _previews.Length; ++i)
            _previews[i] = previews[i].GetComponent<RectTransform>();

        SetEntry(nuts[0], false);
    }
}
