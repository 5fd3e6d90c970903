using System.ComponentModel;

namespace RalleRa;

/// <summary>
/// Service country of a game server. Description holds the three-letter code used in country
/// words, install folder names ("kor2") and the game's "-C:" argument.
/// </summary>
public enum ServerCountryType
{
    [Description("")] None,
    [Description("KOR")] KR,
    [Description("USA")] US,
    [Description("JPN")] JP,
    [Description("CHN")] CN,
}
