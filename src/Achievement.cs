/*
 * One achievement's runtime state, built by Platform from its AchievementDefinition: progress
 * towards the definition's increment count and whether it is completed. The state is kept in
 * PlayerPrefs under the achievement's ID whatever the account type, and can be replaced by what a
 * social platform or Steam reports. Platform calls the achievement handler when one completes.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class Achievement
{
    private static string _ProgressKey = "achievement.{0}.progress";
    private static string _CompletedKey = "achievement.{0}.completed";

    private AchievementType _type;
    private string _id;
    private AchievementDefinition _definition;
    private int _progress;
    private bool _completed;

    public AchievementType Type { get { return _type; } }

    public AchievementDefinition Definition { get { return _definition; } }

    public string Title { get { return _definition.title; } }

    /// <summary>
    /// Increments reached so far, at most the definition's increment count.
    /// </summary>
    public int Progress { get { return _progress; } }

    public bool IsCompleted { get { return _completed; } }

    public Achievement(AchievementType type, string id, AchievementDefinition definition)
    {
        _type = type;
        _id = id;
        _definition = definition;
        _progress = 0;
        _completed = false;
    }

    /// <summary>
    /// Add progress, completing the achievement once the increment count is reached.
    /// </summary>
    /// <param name="type">Account type reporting</param>
    /// <param name="increment">How much the progress should increase</param>
    /// <param name="flush">Write the stored state now</param>
    /// <returns>True if the progress changed</returns>
    public bool IncrementProgress(AccountType type, int increment, bool flush)
    {
        if (_completed || increment <= 0)
            return false;

        _progress = Mathf.Min(_progress + increment, _definition.increments);
        _completed = _progress >= _definition.increments;

        Store(flush);
        return true;
    }

    /// <summary>
    /// Complete the achievement.
    /// </summary>
    /// <param name="type">Account type reporting</param>
    /// <param name="flush">Write the stored state now</param>
    /// <returns>True if it was not completed before</returns>
    public bool SetCompleted(AccountType type, bool flush)
    {
        if (_completed)
            return false;

        _progress = _definition.increments;
        _completed = true;

        Store(flush);
        return true;
    }

    /// <summary>
    /// Clear progress and completion.
    /// </summary>
    /// <param name="type">Account type reporting</param>
    /// <param name="flush">Write the stored state now</param>
    public void Reset(AccountType type, bool flush)
    {
        _progress = 0;
        _completed = false;

        Store(flush);
    }

    /// <summary>
    /// Load the stored state.
    /// </summary>
    public void LoadLocal()
    {
        _progress = PlayerPrefs.GetInt(string.Format(_ProgressKey, _id), 0);
        _completed = PlayerPrefs.GetInt(string.Format(_CompletedKey, _id), 0) > 0;
    }

    /// <summary>
    /// Take the state reported by the social platform.
    /// </summary>
    /// <param name="achievement">Social achievement matching this one</param>
    public void LoadSocial(IAchievement achievement)
    {
        _completed = achievement.completed;
        if (_completed)
            _progress = _definition.increments;
        else
            _progress = (int)(achievement.percentCompleted * _definition.increments / 100.0);

        Store(true);
    }

    /// <summary>
    /// Take the progress from the Steam stat named in the definition.
    /// </summary>
    /// <param name="stats">Steam stats</param>
    public void LoadSteam(SteamStat[] stats)
    {
        for (int i = 0; i < stats.Length; ++i)
        {
            if (stats[i].name == _definition.steamStat)
            {
                _progress = Mathf.Min(stats[i].value, _definition.increments);
                _completed = _progress >= _definition.increments;

                Store(true);
                return;
            }
        }
    }

    /// <summary>
    /// Check a social platform achievement ID against this achievement's IDs.
    /// </summary>
    /// <param name="id">Platform achievement ID</param>
    /// <returns>True if the ID is this achievement's</returns>
    public bool MatchesID(string id)
    {
        return id == _definition.android || id == _definition.ios;
    }

    private void Store(bool flush)
    {
        PlayerPrefs.SetInt(string.Format(_ProgressKey, _id), _progress);
        PlayerPrefs.SetInt(string.Format(_CompletedKey, _id), _completed ? 1 : 0);

        if (flush)
            PlayerPrefs.Save();
    }
}
