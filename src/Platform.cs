using System;

using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.DualShock;
using UnityEngine.InputSystem.XInput;

#if UNITY_ANDROID
using UnityEngine.SocialPlatforms.GameCenter;
#endif

/// <summary>
/// Utility class to contain platform specific logic.  Note, while this class may
/// utilize #if checks to choose which underlying logic to call, it exposes a
/// standarized interface.
/// 
/// This class may be broken up into pieces as the number of platforms increases.
/// However, remaining as a single class, provides a means for less verbose and
/// complicated platform checking throughout the code base.
/// </summary>
public class Platform
{
    // Flag not to use local helper file storage
    public static bool StorageFile = true;

    // Relevant input modalities
    public static bool HasTouchInput = false;

    // Controller input
    public static bool HasGamepadInput = false;
    public static bool HasSteamInput = false;
    public static bool HasUnityGamepadInput = false;
    public static bool HasGamepadDisconnected = false;

    // Controller type
    public static ControllerType ActiveControllerType = ControllerType.Default;

    // Achievements
    private static Achievement[] _Achievements;
    private static IAchievementHandler _AchievementHandler;

    // Authentication
    private static IAuthenticationHandler _AuthenticationHandler;
    private static Account _Account;

    // C#'s time zone implementation sucks, so we just calculate our own offset....
    private static bool _HasTimeDelta = false;
    private static TimeSpan _TimeDelta;

    // Input
    private static bool _HasInputEvent;

    public static bool IsDesktopPlatform()
    {
        return true;
    }

    public static bool IsWebPlatform()
    {
        return false;
    }

    public static bool IsMobilePlatform()
    {
        return Application.isMobilePlatform;
    }

    public static bool IsAndroidPlatform()
    {
        return false;
    }

    public static PlatformType CurrentPlatforms()
    {
        var retval = PlatformType.None;

        retval |= PlatformType.Windows;

        // Convert None to all
        if (retval == PlatformType.None)
            return PlatformType.All;
        return retval;
    }

    public static ReleaseType CurrentReleaseType()
    {
        return ReleaseType.Published;
    }

    public static bool HasSelectionInput()
    {
        if (HasGamepadInput)
            return true;
#if UNITY_STANDALONE
        if (Mouse.current != null)
            return true;
#endif
        return false;
    }

    /// <summary>
    /// /// Generated a string containtainig the version and, if necessary, demo
    /// identifiers separated by a space.
    /// </summary>
    /// <returns>String containing build info</returns>
    public static string BuildString()
    {
        return string.Format("v{0}d", Application.version);
    }

    public static QualityLevel DefaultQuality()
    {
        // Use one of several triggers.
        int memory = SystemInfo.systemMemorySize;
        int vram = SystemInfo.graphicsMemorySize;
        int cores = SystemInfo.processorCount;
        int ghz = SystemInfo.processorFrequency;

        // Average
        int score = 0;

        if (memory < 2048)
            score += 1;
        else
            score += 2;

        if (vram < 512)
            score += 1;
        else
            score += 2;

        if (cores < 4)
            score += 1;
        else
            score += 2;

        if (ghz < 2000)
            score += 1;
        else
            score += 2;

        Debug.Log(string.Format("SCORE={0} [{1} {2} {3} {4}]", score, memory, vram, cores, ghz));

        // Max = 8, min = 4
        if (score <= 6)
            return QualityLevel.Medium;

        return QualityLevel.High;
    }

    public static void ConfigureGamepad()
    {
        // Create input event
        if (!_HasInputEvent)
        {
            InputSystem.onDeviceChange += HandleDeviceChange;
            _HasInputEvent = true;
        }

        // Make sure there is a device
        if (Gamepad.current == null)
            return;

        HasGamepadInput = true;
        HasUnityGamepadInput = true;
        ActiveControllerType = ControllerType.Default;

        // Get the type
        if (Gamepad.current is DualShockGamepad)
        {
            ActiveControllerType = ControllerType.PlayStation;
        }
        else if (Gamepad.current is XInputController)
        {
            ActiveControllerType = ControllerType.XBox;
        }
    }

    /// <summary>
    /// Check if the platform can perform a software based quit or only single tap quit via the OS.
    /// </summary>
    /// <returns>True if the code can be used to quit</returns>
    public static bool CanQuit()
    {
        return true;
    }

    /// <summary>
    /// Tell the platform to quit.
    /// </summary>
    public static void Quit()
    {
        Application.Quit();
    }

    /// <summary>
    /// Set fullscreen status.
    /// </summary>
    /// <param name="fullscreen">True for fullscreen, false otherwise.</param>
    public static void SetFullScreen(bool fullscreen)
    {
        switch (true)
        {
            case true when fullscreen:
                Screen.SetResolution(Screen.currentResolution.width, Screen.currentResolution.height, true);
                break;

            default:
#if !UNITY_WEBGL && !UNITY_IOS
                Screen.fullScreen = false;
#endif
                break;
        }
    }

    /// <summary>
    /// Provides the height in pixels of Keyboard if open
    /// </summary>
    public static float KeyboardHeight()
    {
        if (!TouchScreenKeyboard.isSupported || !TouchScreenKeyboard.visible)
        {
            return 0;
        }
        
        Rect keyboardRect = TouchScreenKeyboard.area;

        
        if (keyboardRect.height > 0)
        {
            return keyboardRect.height;
        }
        else
        {
            bool isPortrait = (Screen.height > Screen.width);
            return Screen.height * (isPortrait ? 0.45f : 0.65f);
        }
    }
    #region STEAM CALLBACKS

    /// <summary>
    /// Set the stored achievement definitions.
    /// </summary>
    /// <param name="definitions">Achievement definitions.</param>
    public static void SetAchievements(AchievementDefinition[] definitions)
    {
        // Currently optmizes the case where set out of the main menu.
        if (_Achievements != null)
            return;

        // Runtime time check to make sure the count matches the enum values.
        if (definitions.Length != (int)AchievementType.Count)
            Debug.LogWarning("Mismatch between achievement count and enum");

        // Pre-load achievements
        _Achievements = new Achievement[definitions.Length];
        for (int i = 0; i < definitions.Length; ++i)
        {
            _Achievements[i] = new Achievement((AchievementType)i, i.ToString("D2"), definitions[i]);
        }
    }

    /// <summary>
    /// Prevent old handlers from being called after a new scene is navigated 
    /// to.
    /// </summary>
    public static void ClearHandlers()
    {
        _AuthenticationHandler = null;
        _AchievementHandler = null;
    }

    /// <summary>
    /// Set the authentication callback event.
    /// </summary>
    /// <param name="handler">Callback event</param>
    public static void SetAuthenticationHandler(IAuthenticationHandler handler)
    {
        _AuthenticationHandler = handler;
    }

    /// <summary>
    /// Set the achievement callback event.
    /// </summary>
    /// <param name="handler">Callback event</param>
    public static void SetAchievementHandler(IAchievementHandler handler)
    {
        _AchievementHandler = handler;
    }

    /// <summary>
    /// Create a copy of the achievements
    /// </summary>
    /// <returns>Copy of the achievements for editing/displaying</returns>
    public static Achievement[] AchievementsCopy()
    {
        Achievement[] retval = new Achievement[_Achievements.Length];
        Array.Copy(_Achievements, retval, _Achievements.Length);
        return retval;
    }

    /// <summary>
    /// Get the current account.
    /// </summary>
    /// <returns>User account</returns>
    public static Account CurrentAccount()
    {
        return _Account;
    }

    /// <summary>
    /// Tell the platform runtime to initiate authentication.
    /// </summary>
    public static AuthenticationResult Authenticate()
    {
        // Always authenticate the local user
        return AuthenticateLocal();
    }

    /// <summary>
    /// Sets the display name for the local account.
    /// </summary>
    /// <param name="name">Name of the account</param>
    public static void SetDisplayName(string name)
    {
        _Account.SetName(name);

        if (_AuthenticationHandler != null)
            _AuthenticationHandler.AuthenticationCompleted(_Account);
    }

    /// <summary>
    /// Tell the platform runtime to reset all achievements.
    /// </summary>
    public static void ResetAchievements()
    {
        for (int i = 0; i < _Achievements.Length; ++i)
        {
            _Achievements[i].Reset(_Account.Type, true);
        }
    }

    /// <summary>
    /// Tell the platform runtime to report an achievement.
    /// </summary>
    /// <param name="type">Achievement to report.</param>
    public static bool ReportAchievement(AchievementType type, bool flush)
    {
        Achievement achievement = _Achievements[(int)type];
        if (achievement.SetCompleted(_Account.Type, flush))
        {
            if (_AchievementHandler != null)
            {
                bool isSteam = _Account.Type == AccountType.Steam;
                bool isPlayStore = _Account.Type == AccountType.PlayStore;

                if (!isPlayStore && !isSteam)
                {
                    _AchievementHandler.AchievementCompleted(achievement);
                }
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Tell the platform runtime to update an achievement.
    /// </summary>
    /// <param name="type">Achievement to report.</param>
    /// <param name="increment">How much tje progress should increase.</param>
    /// <returns>Whether the achievement was updated</returns>
    public static bool ReportAchievementIncrement(AchievementType type, int increment)
    {
        Achievement achievement = _Achievements[(int)type];

        if (achievement.IncrementProgress(_Account.Type, increment, true))
        {
            // Some platforms will automatically display a notification when 
            // updating achievement progress, so only call the inernal callback
            // when completed.
            if (achievement.IsCompleted && _AchievementHandler != null)
            {
                bool isSteam = _Account.Type == AccountType.Steam;
                bool isPlayStore = _Account.Type == AccountType.PlayStore;

                if (!isPlayStore && !isSteam)
                {
                    _AchievementHandler.AchievementCompleted(achievement);
                }
            }

            return true;
        }

        return false;
    }

    public static void ReportScore(int prev, int cur)
    {
        if ((prev < 100) && (cur >= 100))
        {
            ReportAchievement(AchievementType.Score100, true);
        }

        if ((prev < 200) && (cur >= 200))
        {
            ReportAchievement(AchievementType.Score200, true);
        }

        if ((prev < 500) && (cur >= 500))
        {
            ReportAchievement(AchievementType.Score500, true);
        }
    }

    /// <summary>
    /// How the game reports achievemnets on game end.
    /// </summary>
    /// <param name="nut_count">Number of nuts</param>
    /// <param name="parachute_count">Number of parachutes</param>
    /// <param name="custom_theme">Whether the theme was customized.</param>
    public static void ReportGame(
        int nut_count,
        int parachute_count,
        bool custom_theme,
        HighScore score,
        string leaderboard_name,
        bool share_scores)
    {
        bool changes = ReportAchievementIncrement(AchievementType.Slinger, nut_count);
        changes |= ReportAchievementIncrement(AchievementType.Nutty, nut_count);

        if (custom_theme)
        {
            changes |= ReportAchievement(AchievementType.Stylist, false);
        }

        changes |= ReportAchievementIncrement(AchievementType.SharpShooter, parachute_count);
        changes |= ReportAchievementIncrement(AchievementType.AntiAir, parachute_count);
        changes |= ReportAchievement(AchievementType.ThatsNuts, false);

        if (_Account.Type == AccountType.Steam)
        {
            // Always update...steam handles this fine, to simplify this logic
            changes |= SteamManager.IncrementStat((int)SteamStatType.Nuts, nut_count);
            changes |= SteamManager.IncrementStat((int)SteamStatType.Parachutes, parachute_count);

            if (changes)
            {
                SteamManager.CommitStats();
            }
        }

        // Skip if the user option is set to false.
        if (!share_scores)
            return;

        if (_Account.Type == AccountType.PlayStore)
        {
            Social.ReportScore((long)score.score, leaderboard_name, CallbackLeaderboard);
        }
        else if (_Account.Type == AccountType.GameCenter)
        {
            Social.ReportScore((long)score.score, leaderboard_name, CallbackLeaderboard);
        }
        else if (_Account.Type == AccountType.Steam)
        {
            SteamManager.PostScore(leaderboard_name, score.score);
        }
    }

    /// <summary>
    /// Convert time coordinates from UTC to local user time.  Uses lazy computation
    /// of time zone offsets. This may change depending on how time data is
    /// synced in the future.  For now this stands as a cross-platform utility.
    /// </summary>
    /// <param name="utc_time">UTC Time stamp</param>
    /// <returns>Converted local time</returns>
    public static DateTime ConvertTime(DateTime utc_time)
    {
        if (!_HasTimeDelta)
        {
            // On mobile platforms, just assume UTC
            if (IsMobilePlatform())
                _TimeDelta = TimeSpan.Zero;
            else
                _TimeDelta = DateTime.Now - DateTime.UtcNow;
            _HasTimeDelta = true;
        }
        return utc_time + _TimeDelta;
    }

    /// <summary>
    /// Create a date/time object from an int time stamp.
    /// </summary>
    /// <param name="time_stamp">Integer time score.</param>
    /// <returns>Local DateTime</returns>
    public static DateTime ConvertTimestamp(int time_stamp)
    {
        return ConvertTime(DateTimeOffset.FromUnixTimeSeconds(time_stamp).UtcDateTime);
    }

    #endregion // STEAM CALLBACKS

    #region CALLBACKS

    /// <summary>
    /// Handle callback for steam stats.
    /// </summary>
    /// <param name="stats">List of stats.</param>
    public static void OnLoadAchievementsSteam(SteamStat[] stats)
    {
        for (int i = 0; i < _Achievements.Length; ++i)
        {
            _Achievements[i].LoadSteam(stats);
        }
    }

    /// <summary>
    /// Handle results of authenticating with Social.
    /// </summary>
    /// <param name="success">True if authentication was successful</param>
    private static void OnAuthenticateSocial(bool success)
    {
        Debug.Log("Authentication for social user result = <" + success.ToString() + ">");

        if (success)
        {
            _Account.SetSocialUser(Social.localUser);
            Social.LoadAchievements(OnLoadAchievementsSocial);

            if (_AuthenticationHandler != null)
            {
                _AuthenticationHandler.AuthenticationCompleted(_Account);
            }
        }
        else
        {
            Debug.Log("Failed to authenticate, switching to local user");
            _Account = null;
            AuthenticateLocal();
        }
    }

    /// <summary>
    /// Handle callback with available achievements.
    /// </summary>
    /// <param name="achievements">Social achievements</param>
    private static void OnLoadAchievementsSocial(UnityEngine.SocialPlatforms.IAchievement[] achievements)
    {
        var time = Time.realtimeSinceStartup;
        for (int i = 0; i < achievements.Length; ++i)
        {
            var achvmt = achievements[i];

            // Find corresponding achievements
            bool found = false;
            for (int k = 0; k < _Achievements.Length; ++k)
            {
                if (_Achievements[k].MatchesID(achvmt.id))
                {
                    _Achievements[k].LoadSocial(achvmt);
                    found = true;
                    break;
                }
            }
            if (!found)
                Debug.LogWarning("No achievement <" + achvmt.id + "> in list.");
        }
        time = Time.realtimeSinceStartup - time;
        Debug.Log("Loaded Achievements in " + time + " seconds");
    }

    private static void CallbackLeaderboard(bool success)
    {
        Debug.Log("Updated platform leaderboard with result  = <" + success.ToString() + ">");
    }

    #endregion // CALLBACKS

    #region AUTHENTICATION

    /// <summary>
    /// Authenticate the local user
    /// </summary>
    private static AuthenticationResult AuthenticateLocal()
    {
        // Create account
        if (_Account == null)
            _Account = new Account(AccountType.Local);

        // If the handler is set, call it
        if (_AuthenticationHandler != null)
            _AuthenticationHandler.AuthenticationCompleted(_Account);

        // Load achievements
        for (int i = 0; i < _Achievements.Length; ++i)
        {
            _Achievements[i].LoadLocal();
        }

        // Check for name
        AuthenticationResult result = AuthenticationResult.Complete;
        if (!_Account.HasName)
            result = AuthenticationResult.Name;
        else if (!Settings.Instance.ShareScoresConsent)
            result = AuthenticationResult.ScoreSharing;

        Debug.Log("Authentication for local user result = <true>");

        return result;
    }

    /// <summary>
    /// Authenticate the Play Games user through Google
    /// </summary>
    private static AuthenticationResult AuthenticatePlayGames()
    {
        if (_Account == null)
            _Account = new Account(AccountType.PlayStore);

        Debug.LogWarning("Attempted Play Games auth on non-Android device");

        // Check for score share
        if (!Settings.Instance.ShareScoresConsent)
            return AuthenticationResult.ScoreSharing;
        return AuthenticationResult.Complete;
    }

    /// <summary>
    /// Authenticate the Game Center user
    /// </summary>
    private static AuthenticationResult AuthenticateGameCenter()
    {
        if (_Account == null)
            _Account = new Account(AccountType.GameCenter);

        if (!_Account.Authenticated)
        {
            Debug.Log("Attempting authentication with Game Center user");

            // Authenticate first
            Social.localUser.Authenticate(OnAuthenticateSocial);
        }
        else
        {
            if (_AuthenticationHandler != null)
                _AuthenticationHandler.AuthenticationCompleted(_Account);
        }

        if (!Settings.Instance.ShareScoresConsent)
            return AuthenticationResult.ScoreSharing;
        return AuthenticationResult.Complete;
    }

    /// <summary>
    /// Authenticate the Steam user
    /// </summary>
    private static AuthenticationResult AuthenticateSteam()
    {
        if (_Account == null)
            _Account = new Account(AccountType.Steam);

        if (!_Account.Authenticated)
        {
            Debug.Log("Attempting authentication with Steam user");

            // Authenticate first
            bool success = SteamManager.Authenticate(_Account);
            if (!success)
            {
                Debug.Log("Failed to authenticate, switching to local user");
                _Account = null;
                AuthenticateLocal();
            }
            else
            {
                Debug.Log("Successfully authenticated with Steam");
            }
        }
        else
        {
            if (_AuthenticationHandler != null)
                _AuthenticationHandler.AuthenticationCompleted(_Account);
        }

        if (!Settings.Instance.ShareScoresConsent)
            return AuthenticationResult.ScoreSharing;
        return AuthenticationResult.Complete;
    }

    #endregion // AUTHENTICATION

    private static void HandleDeviceChange(InputDevice device, InputDeviceChange change)
    {
        switch (change)
        {
            case InputDeviceChange.Added:
                ConfigureGamepad();
                break;

            case InputDeviceChange.Disconnected:
                HasGamepadDisconnected = true;
                break;
        }
    }
}
