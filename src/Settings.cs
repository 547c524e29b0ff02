/*
 * A lazily created singleton that pairs GameSettings with display options. Game options go to a
 * JSON file or to PlayerPrefs, depending on Platform.StorageFile. Full screen, quality and a
 * version number always go to PlayerPrefs. Load applies full screen and quality to the engine and
 * sets ShowInfo by comparing the stored version with the current one.
 */
using UnityEngine;

public class Settings
{
    private static int _Version = 5;

    private static string _VersionKey = "version";
    private static string _FullScreenKey = "fullScreen";
    private static string _AutoQualityKey = "autoQuality";
    private static string _RenderQualityKey = "renderQuality";
    private static string _SettingsFile = "settings.json";

    private GameSettings _settings;
    private QualityLevel _renderQuality;
    private bool _fullScreen;
    private bool _autoQuality;
    private bool _showInfo;

    public bool TutorialSeen
    {
    get { return _settings.tutorial; }
    set { _settings.tutorial = value; }
    }

    /// <summary>
    /// The setter applies the quality level immediately, but the value is written only by Save.
    /// </summary>
    public QualityLevel RenderQuality
    {
    get { return _renderQuality; }
    set
    {
            _renderQuality = value;
            QualitySettings.SetQualityLevel((int)value);
    }
    }

    public ThemeType Theme
    {
    get { return _settings.theme; }
    set { _settings.theme = value; }
    }

    public SoundLevel Sound
    {
    get { return _settings.soundLevel; }
    set { _settings.soundLevel = value; }
    }

    public bool SoundMusic
    {
    get { return _settings.music; }
    set { _settings.music = value; }
    }

    public bool ShareScores
    {
    get { return _settings.share; }
    set { _settings.share = value; }
    }

    public bool ShareScoresConsent
    {
    get { return _settings.shareConsent; }
    set { _settings.shareConsent = value; }
    }

    public bool FullScreen
    {
    get { return _fullScreen; }
    set
    {
            _fullScreen = value;
            Platform.SetFullScreen(value);
    }
    }

    public bool Weather
    {
        get { return _settings.weather; }
        set { _settings.weather = value; }
    }

    public bool ShowInfo { get { return _showInfo; } }

    private static Settings _Instance;

    public static Settings Instance
    {
    get
    {
            if(_Instance == null)
        {
            _Instance = new Settings();
            _Instance.Load();
        }

            return _Instance;
    }
    }

    /// <summary>
    /// The game-option setters change only memory, so nothing is written until this is called; it
    /// also stamps the current version.
    /// </summary>
    public void Save()
    {
    if(Platform.StorageFile)
    {
        _settings.SaveFile(_SettingsFile);
    }
        else
    {
        _settings.SavePrefs();
    }

        PlayerPrefs.SetInt(_FullScreenKey, _fullScreen ? 1 : 0);
        PlayerPrefs.SetInt(_AutoQualityKey, _autoQuality ? 1 : 0);
        PlayerPrefs.SetInt(_RenderQualityKey, (int)_renderQuality);
    PlayerPrefs.SetInt(_VersionKey, _Version);

        PlayerPrefs.Save();
    }

    public void ClearInfo()
    {
    _showInfo = false;
    }

    private void Load()
    {
        _fullScreen = PlayerPrefs.GetInt(_FullScreenKey, 1) > 0;
        Platform.SetFullScreen(_fullScreen);

        _autoQuality = PlayerPrefs.GetInt(_AutoQualityKey, 0) > 0;

        // On the first run the flag is still 0, so quality comes from Platform.DefaultQuality and
        // the flag is saved as 1. Later runs read the stored quality, falling back to the engine's
        // current level.
        if(!_autoQuality)
    {
            _renderQuality = Platform.DefaultQuality();
            _autoQuality = true;

            PlayerPrefs.SetInt(_AutoQualityKey, _autoQuality ? 1 : 0);
            PlayerPrefs.SetInt(_RenderQualityKey, (int)_renderQuality);
            PlayerPrefs.Save();
    }
        else
        {
            _renderQuality = (QualityLevel)PlayerPrefs.GetInt(_RenderQualityKey, QualitySettings.GetQualityLevel());
    }
        QualitySettings.SetQualityLevel((int)_renderQuality);

    if(Platform.StorageFile)
    {
        _settings = GameSettings.LoadFile(_SettingsFile);
    }
    else
    {
        _settings = GameSettings.LoadPrefs();
    }

    // A stored version below _Version, such as 4 against 5, raises ShowInfo. With no stored
    // version, ShowInfo is raised only when tutorial and share consent are both already set.
    // Writing the version afterwards stops ShowInfo from repeating on the next launch.
    if(PlayerPrefs.HasKey(_VersionKey))
    {
        int version = PlayerPrefs.GetInt(_VersionKey, _Version);
        _showInfo = version < _Version;
    }
    else
    {
        _showInfo = _settings.tutorial && _settings.shareConsent;
    }
    PlayerPrefs.SetInt(_VersionKey, _Version);

    PlayerPrefs.Save();
    }
}
