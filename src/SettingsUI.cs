/*
 * Settings page that copies saved settings into its controls and writes control changes back.
 * Awake builds the theme dropdown's options from the enabled themes only. Start assigns those
 * options and calls ApplySettings, which sets every control while _settingsLoading is true, so the
 * change handlers return early if triggered during that time. Each handler copies one control into
 * the settings singleton, saves, and where needed reapplies it to the world, music or main menu.
 * UpdateOrientation places the name row and both columns using index 0 (landscape) or 1 (portrait)
 * of the sizing arrays, shifted on non-desktop platforms.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class SettingsUI : PageUI
{
    [Header("Components")]
    /// <summary>
    /// local world reference
    /// </summary>
    public World world;
    /// <summary>
    /// local main menu reference
    /// </summary>
    public MainMenuUI mainMenu;
    /// <summary>
    /// rect transform container reference for the left column
    /// </summary>
    public RectTransform settingsLeft;
    /// <summary>
    /// rect transform container reference for the right column
    /// </summary>
    public RectTransform settingsRight;
    /// <summary>
    /// rect transform container reference for the player name row
    /// </summary>
    public RectTransform settingsName;
    /// <summary>
    /// the vertical separator image that should be hidden in portrait orientation
    /// </summary>
    public RectTransform verticalSeparator;

    [Header("Sizing")]
    /// <summary>
    /// array of positions for left column, 0 horizontal, 1 vertical
    /// </summary>
    public Vector2[] leftPositions;
    /// <summary>
    /// array of sizes for left column, 0 horizontal, 1 vertical
    /// </summary>
    public Vector2[] leftSizes;
    /// <summary>
    /// array of positions for right column, 0 horizontal, 1 vertical
    /// </summary>
    public Vector2[] rightPositions;
    /// <summary>
    /// array of sizes for right column, 0 horizontal, 1 vertical
    /// </summary>
    public Vector2[] rightSizes;
    /// <summary>
    /// array of positions for name field, 0 horizontal, 1 vertical
    /// </summary>
    public Vector2[] namePositions;
    /// <summary>
    /// array of sizes for name field, 0 horizontal, 1 vertical
    /// </summary>
    public Vector2[] nameSizes;
    /// <summary>
    /// height of setting rows in left and right column, to separate left and right in portrait orientation
    /// </summary>
    public float rowHeight;
    /// <summary>
    /// on mobile, add an offset to the vertical position to center the panel on its safe area
    /// </summary>
    public float mobileOffset;

    [Header("Colors")]
    /// <summary>
    /// when weather is enabled show color for weather label text
    /// </summary>
    public Color labelEnabled;
    /// <summary>
    /// when weather is disabled show color for weather label text
    /// </summary>
    public Color labelDisabled;

    [Header("Graphics")]
    /// <summary>
    /// theme selection dropdown
    /// </summary>
    public TMP_Dropdown theme;
    /// <summary>
    /// quality selection dropdown
    /// </summary>
    public TMP_Dropdown quality;
    /// <summary>
    /// weather selection toggle, should be off if quality is low
    /// </summary>
    public Toggle weather;
    /// <summary>
    /// weather toggle label, changes color depending on whether it can be enabled or not
    /// </summary>
    public TextMeshProUGUI weatherLabel;
    /// <summary>
    /// fullscreen toggle
    /// </summary>
    public Toggle fullscreen;
    /// <summary>
    /// fullscreen container so it can be hidden when not needed
    /// </summary>
    public GameObject fullscreenRow;

    [Header("Sound")]
    /// <summary>
    /// sound quality selection dropdown
    /// </summary>
    public TMP_Dropdown sound;
    /// <summary>
    /// music toggle
    /// </summary>
    public Toggle soundMusic;

    [Header("Player")]
    /// <summary>
    /// text field input for player name
    /// </summary>
    public TMP_InputField nameEdit;
    /// <summary>
    /// text field showing the name of accounts that cannot be edited
    /// </summary>
    public TextMeshProUGUI nameText;
    /// <summary>
    /// image showing which platform's user account is connected
    /// </summary>
    public Image nameIcon;
    /// <summary>
    /// toggle to control whether player scores should be sent to the servers
    /// to appear on the shared global scoreboard
    /// </summary>
    public Toggle shareScores;
    /// <summary>
    /// array of icon images for each supported platform
    /// </summary>
    public Sprite[] platformIcons;

    // audio source for settings menu
    private AudioSource _source;
    // local settings singleton
    private Settings _settings;
    // lock onscreen settings update triggers
    private bool _settingsLoading;
    // available theme options for theme dropdown
    private List<TMP_Dropdown.OptionData> _themeOptions;

    // play the page sound when the page is shown
    public override bool SetPage(int page, bool navigation)
    {
        // The page sound plays only at full sound level, and the method always returns true.
        if (_settings.Sound == SoundLevel.Full)
        {
            _source.Play();
        }
        return true;
    }

    // unused implementations of parent function
    public override void UpdatePage(int amount, bool navigation) { }
    public override bool Navigate(Vector2 direction) { return false; }
    public override void Submit() { }
    public override void SecondaryAction() { }
    public override void TertiaryAction() { }
    public override bool RootNavigation() { return false; }

    public override bool UpdateOrientation(bool vertical)
    {
        Vector2 offset = Vector2.zero;
        // On non-desktop platforms every block is shifted vertically by mobileOffset.
        if (Platform.IsDesktopPlatform() == false) offset.y = mobileOffset;

        // The separator between the columns is shown only in landscape, where they sit side by
        // side.
        verticalSeparator.gameObject.SetActive(vertical == false);
        if(vertical)
        {
            settingsName.anchoredPosition = namePositions[1] + offset;
            settingsName.sizeDelta = nameSizes[1];
            settingsLeft.anchoredPosition = leftPositions[1] + offset;
            settingsLeft.sizeDelta = leftSizes[1];
            // In portrait on non-desktop platforms, the right column gets a further rowHeight
            // shift. For example, mobileOffset 20 and rowHeight 60 add 80 to its y.
            if (Platform.IsDesktopPlatform() == false) offset.y += rowHeight;
            settingsRight.anchoredPosition = rightPositions[1] + offset;
            settingsRight.sizeDelta = rightSizes[1];
        }
        else
        {
            settingsName.anchoredPosition = namePositions[0] + offset;
            settingsName.sizeDelta = nameSizes[0];
            settingsLeft.anchoredPosition = leftPositions[0] + offset;
            settingsLeft.sizeDelta = leftSizes[0];
            settingsRight.anchoredPosition = rightPositions[0] + offset;
            settingsRight.sizeDelta = rightSizes[0];
        }
        return true;
    }

    /// <summary>
    /// update settings, save them, and apply
    /// </summary>
    public void ToggleMusic()
    {
        // This returns early while ApplySettings is writing control values, so loading does not
        // re-save or reapply them.
        if (_settingsLoading == true)
            return;
        _settings.SoundMusic = soundMusic.isOn;
        _settings.Save();
        // Music is reconfigured right away so the toggle takes effect immediately.
        world.music.Configure(false);
    }

    /// <summary>
    /// update settings, save them, and apply
    /// </summary>
    public void ToggleFullscreen()
    {
        if (_settingsLoading == true)
            return;
        _settings.FullScreen = fullscreen.isOn;
        // The choice is only stored and saved; nothing in this method changes the window mode.
        _settings.Save();
    }

    /// <summary>
    /// update settings, save them, and apply
    /// </summary>
    public void ToggleWeather()
    {
        if (_settingsLoading == true)
            return;
        _settings.Weather = weather.isOn;
        _settings.Save();
        world.ConfigureWeather();
    }

    /// <summary>
    /// update settings, save them, and apply
    /// </summary>
    public void ToggleSharing()
    {
        if(_settingsLoading == true)
            return;
        _settings.ShareScores = shareScores.isOn;
        _settings.Save();
        // Turning sharing off opens the main menu's Reset modal; turning it on only saves.
        if (_settings.ShareScores == false)
        {
            mainMenu.ShowModal(MainMenuUIModal.Reset);
        }
    }

    /// <summary>
    /// update settings, save them, and apply
    /// </summary>
    public void MenuQuality()
    {
        if (_settingsLoading == true)
            return;
        // The dropdown index is cast straight to QualityLevel, so the option order must match the
        // enum order.
        _settings.RenderQuality = (QualityLevel)quality.value;
        _settings.Save();
        if (Platform.IsMobilePlatform())
        {
            // The guard is raised while the weather toggle is changed in code. If that change
            // triggers ToggleWeather, it returns early and the saved Weather preference survives,
            // so leaving low quality can restore weather from it.
            _settingsLoading = true;
            if (_settings.RenderQuality == QualityLevel.Low)
            {
                weather.isOn = false;
                weather.interactable = false;
                weatherLabel.color = labelDisabled;
            }
            else
            {
                weather.isOn = _settings.Weather;
                weather.interactable = true;
                weatherLabel.color = labelEnabled;
            }
            _settingsLoading = false;
        }
        // The current theme is reapplied after a quality change.
        world.SetTheme(_settings.Theme);
    }

    /// <summary>
    /// update settings, save them, and apply
    /// </summary>
    public void MenuSound()
    {
        if (_settingsLoading == true)
            return;
        // The dropdown index is cast straight to SoundLevel, which relies on the same ordering as
        // quality.
        _settings.Sound = (SoundLevel)sound.value;
        _settings.Save();
    }

    /// <summary>
    /// update settings, save them, and apply
    /// </summary>
    public void MenuTheme()
    {
        if (_settingsLoading == true)
            return;
        // Out-of-range dropdown values are ignored.
        if(theme.value < 0 || theme.value >= world.themes.Length)
            return;
        // Dropdown indices count only enabled themes, so count tallies the disabled themes before
        // the chosen one and adds them back to get the world.themes index. For themes [A, B
        // disabled, C], the options are [A, C]. Choosing 1 passes A, counts B (count 1), and stops
        // at C because 2 - 1 = 1, giving index 1 + 1 = 2.
        int count = 0;
        for (int i = 0; i < world.themes.Length; ++i)
        {
            if (world.themes[i].enabled == false)
            {
                count++;
                continue;
            }
            if(i - count == theme.value)
                break;
        }
        _settings.Theme = world.themes[theme.value + count].type;
        _settings.Save();
        world.SetTheme(_settings.Theme);
    }

    /// <summary>
    /// update settings, save them, and apply
    /// </summary>
    public void InputName()
    {
        if (_settingsLoading == true)
            return;
        // The name goes straight to the platform layer; it is not written into settings here.
        Platform.SetDisplayName(nameEdit.text);
    }

    // update menu configuration to reflect saved settings
    void ApplySettings()
    {
        _settingsLoading = true;
        // Enums are cast back to dropdown indices, relying on the option order matching the enums.
        quality.value = (int)_settings.RenderQuality;
        sound.value = (int)_settings.Sound;
        // This reverses MenuTheme's mapping: the saved theme's world index minus the disabled
        // themes before it gives the dropdown index. If the saved theme is missing or disabled,
        // the dropdown keeps its current value.
        int count = 0;
        for(int i = 0; i < world.themes.Length; ++i)
        {
            if (world.themes[i].enabled == false)
            {
                count++;
                continue;
            }
            if (world.themes[i].type == _settings.Theme)
            {
                theme.value = i - count;
                break;
            }
        }
        fullscreen.isOn = _settings.FullScreen;
        soundMusic.isOn = _settings.SoundMusic;
        shareScores.isOn = _settings.ShareScores;
        // On mobile, low quality forces weather off and greys out the toggle without changing the
        // saved Weather value. Other platforms show the saved value as is.
        if (Platform.IsMobilePlatform())
        {
            if (_settings.RenderQuality == QualityLevel.Low)
            {
                weather.isOn = false;
                weather.interactable = false;
                weatherLabel.color = labelDisabled;
            }
            else
            {
                weather.isOn = _settings.Weather;
                weather.interactable = true;
                weatherLabel.color = labelEnabled;
            }
        }
        else
        {
            weather.isOn = _settings.Weather;
        }
        Account account = Platform.CurrentAccount();
        // Editable accounts get an input field. Others show a fixed name plus a platform icon
        // indexed by account type, so platformIcons must follow that enum's order.
        if (account.Editable)
        {
            nameEdit.gameObject.SetActive(true);
            nameText.gameObject.SetActive(false);
            nameIcon.gameObject.SetActive(false);
            nameEdit.text = account.Name;
        }
        else
        {
            nameEdit.gameObject.SetActive(false);
            nameText.gameObject.SetActive(true);
            nameIcon.gameObject.SetActive(true);
            nameText.text = account.Name;
            nameIcon.sprite = platformIcons[(int)account.Type];
        }
        _settingsLoading = false;
    }

    private void Start()
    {
        // The options built in Awake are assigned before ApplySettings picks a dropdown index from
        // them.
        theme.options = _themeOptions;
        ApplySettings();
    }

    private void Awake()
    {
        _source = GetComponent<AudioSource>();
        _settings = Settings.Instance;
        _settingsLoading = false;
        _themeOptions = new List<TMP_Dropdown.OptionData>();
        // Only enabled themes become options, in world.themes order, which is the order MenuTheme
        // and ApplySettings count against.
        for (int i = 0; i < world.themes.Length; ++i)
        {
            if (world.themes[i].enabled)
            {
                _themeOptions.Add(new TMP_Dropdown.OptionData(world.themes[i].name));
            }
        }
        // The fullscreen row is shown only on desktop platforms.
        fullscreenRow.SetActive(Platform.IsDesktopPlatform());
    }
}
