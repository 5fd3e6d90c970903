/*
 * Holds the installed-game fields in GameRegistry and turns them into a GameInfo. GameInfo gets
 * its GameType and Country from EnumHelper, and copies the three paths as they are. There are
 * three constructors: one takes a GameRegistry, and two take raw strings. Each constructor feeds a
 * different string into the type and country lookups.
 */
using Microsoft.Win32;
using System.Windows;
using System.ComponentModel;

namespace RalleRa
{
    /// <summary>
    /// A plain property bag. Only GameBinPath and GameFileFullPath start as empty strings; the
    /// other properties stay null until they are assigned.
    /// </summary>
    public class GameRegistry
    {
        #region Windows  

        public string RegKey { get; set; }

        public string DisplayName { get; set; }

        public string DisplayVersion { get; set; }

        /// <summary>
        /// URL
        /// </summary>
        public string HelpLink { get; set; }

        /// <summary>
        /// <para>EX)InstallLocation="C:\Games\Syvovo\kor2"</para>
        /// </summary>
        public string InstallLocation { get; set; }

        public string URLInfoAbout { get; set; }
        public string URLUpdateInfo { get; set; }

        public string GameBinPath { get; set; } = string.Empty;

        public string GameFileFullPath { get; set; } = string.Empty;

        #endregion
    }

    public class GameInfo
    {
        public GameType GameType { get; set; }
        public ServerCountryType Country { get; set; }

        public bool IsStartUpdate { get; set; } = true;

        public string InstallLocation { get; set; } = string.Empty;
        public string GameBinPath { get; set; } = string.Empty;
        public string GameFileFullPath { get; set; } = string.Empty;

        #region C

        /// <summary>
        /// The game type comes from DisplayName and the country from HelpLink. The paths are copied
        /// without checks, so a null InstallLocation in the registry object replaces the empty
        /// default with null.
        /// </summary>
        public GameInfo(GameRegistry gameRegistry, bool isStartUpdate = true)
        {
            this.IsStartUpdate = isStartUpdate;

            GameType = EnumHelper.GetGameType(gameRegistry.DisplayName);
            Country = EnumHelper.GetServerCountryTypeToURL(gameRegistry.HelpLink);

            InstallLocation = gameRegistry.InstallLocation;
            GameBinPath = gameRegistry.GameBinPath;
            GameFileFullPath = gameRegistry.GameFileFullPath;
        }

        /// <summary>
        /// The game type is read from the full file path and the country from the bin path, not
        /// from a separate country string.
        /// </summary>
        public GameInfo(string path, string binPath, string fileFullPath, bool isStartUpdate = true)
        {
            this.IsStartUpdate = isStartUpdate;

            GameType = EnumHelper.GetGameType(fileFullPath);
            Country = EnumHelper.GetServerCountry(binPath);

            InstallLocation = path;
            GameBinPath = binPath;
            GameFileFullPath = fileFullPath;
        }

        /// <summary>
        /// Unlike the other overloads, this one reads the game type from the install path and the
        /// country from the explicit country string.
        /// </summary>
        public GameInfo(string path, string country, string binPath, string fileFullPath, bool isStartUpdate = true)
        {
            this.IsStartUpdate = isStartUpdate;

            GameType = EnumHelper.GetGameType(path);
            Country = EnumHelper.GetServerCountry(country);

            InstallLocation = path;
            GameBinPath = binPath;
            GameFileFullPath = fileFullPath;
        }
        #endregion
    }
}
