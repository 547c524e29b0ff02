/// <summary>
/// Plain pairing of a stat name with an integer value.
/// </summary>
public struct SteamStat
{
     public string name;
     public int value;
}
