/*
 * Stand-in for the Steam client bridge. Steam is not running on this build, so this answers as
 * Steam does when it is absent: Authenticate fails (Platform falls back to the local account), no
 * Steam controller input is seen, no prompt is given and the overlay is never open. Stats, scores,
 * the action set, the rich presence and the keyboard field are kept as they are given.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public static class SteamManager
{
    public static readonly Dictionary<int, int> Stats = new Dictionary<int, int>();
    public static readonly Dictionary<string, int> Scores = new Dictionary<string, int>();
    public static ActionSetType ActionSet;
    public static string Status;
    public static TMP_InputField KeyboardField;

    public static bool OverlayOpen => false;

    public static bool Authenticate(Account account) { return false; }

    /// <summary>
    /// False means there is no fresh Steam input this frame.
    /// </summary>
    public static bool UpdateInput() { return false; }

    public static bool CheckAction(ActionType action, bool held) { return false; }

    public static Sprite GetPrompt(ControllerType controller, ActionType action, bool animated = true) { return null; }

    public static bool IncrementStat(int stat, int amount)
    {
        Stats.TryGetValue(stat, out int value);
        Stats[stat] = value + amount;
        return amount != 0;
    }

    public static void CommitStats() { }

    public static void PostScore(string leaderboard, int score)
    {
        if (!Scores.TryGetValue(leaderboard, out int best) || score > best)
            Scores[leaderboard] = score;
    }

    public static void SetActionSet(ActionSetType set) { ActionSet = set; }

    public static void SetStatusInGame(string theme, string mode, int round = 0)
    {
        Status = theme + " " + mode + (round > 0 ? " " + round : "");
    }

    public static void SetStatusMenu() { Status = "Menu"; }

    public static void UpdateKeyboard(TMP_InputField field) { KeyboardField = field; }
}
