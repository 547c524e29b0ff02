/*
 * The Steam stat numbers that Platform posts with SteamManager.IncrementStat.
 */
public enum SteamStatType
{
    Nuts,
    Parachutes
}
