/*
 * Holds fixed file names, folder names and server path segments, and builds relative or backup
 * paths from them with backslash separators. The two subclasses add only a game-type string and a
 * backup root, so every derived path is shared and callers pick a subclass for those two values. A
 * built path is absolute only when the caller passes an absolute backup root.
 */
namespace RalleRa
{
    internal class BasePath
    {
        public const string LauncherFileName = "NXLauncher.exe";
        public const string LauncherNewFileName = "NXLauncher_New.exe";

        public const string ServerLauncherPath = "Launcher";
        public const string ServerClientPath = "Client";
        public const string ServerHashPath = "Hash";

        /// <summary>
        /// Relative to the client root folder: it composes to U1Project\Saved\Version with no file
        /// name, so callers append PatchVersion.xml themselves.
        /// </summary>
        public static string ClientVersionFilePath => $@"{ClientProjectFolderName}\{ClientSavedFolderName}\{ClientPatchVersionFolderName}";
        /// <summary>
        /// For backup "C:\NXBackup" gives "C:\NXBackup\Version.gfz".
        /// </summary>
        public static string BackupVersionPath(string backupPathName) => $@"{backupPathName}\{VersionFileName}";
        /// <summary>
        /// For backup "C:\NXBackup" gives
        /// "C:\NXBackup\SyvovoVision2NX\U1Project\Saved\Version\PatchVersion.xml".
        /// </summary>
        public static string BackupClientVersionPath(string backupPathName) => $@"{backupPathName}\{ClientRootFolderName}\{ClientVersionFilePath}\{ClientPatchVersionFileName}";

        public const string ClientRootFolderName = "SyvovoVision2NX";
        public const string ClientProjectFolderName = "U1Project";
        public const string ClientFileName = "U1Project.exe";
        public const string ClientSavedFolderName = "Saved";
        public const string ClientUtilityFolderName = "Utility";
        public const string ClientPatchVersionFolderName = "Version";
        public const string ClientPatchVersionFileName = "PatchVersion.xml";
        public const string ClientPatchVersionBackupFileName = "PatchVersionBackup.xml";

        public const string VersionFileName = "Version.gfz";
        /// <summary>
        /// Format string: the {0} placeholder must be filled with string.Format before use.
        /// </summary>
        public const string BackupHashFileName = "NX_HASH_VER_{0}.gfz";

        public const string V3EppDirectoryPath = @"C:\Program Files\AhnLab\V3IS90\AHC\X64";
        public const string V3SetupFileName = "EPPAgentSetup.exe";
        /// <summary>
        /// Relative to the folder that holds the client root, e.g.
        /// SyvovoVision2NX\Utility\EPPAgentSetup.exe.
        /// </summary>
        public static string V3SetupFilePath => $@"{ClientRootFolderName}\{ClientUtilityFolderName}\{V3SetupFileName}";

        public const string GBSFileName = "GBSAgent.exe";
        /// <summary>
        /// Same shape as the setup path: SyvovoVision2NX\Utility\GBSAgent.exe.
        /// </summary>
        public static string GBFFilePath => $@"{ClientRootFolderName}\{ClientUtilityFolderName}\{GBSFileName}";
    }

    /// <summary>
    /// Inherits every path member. Its GameType and backup root are the values LauncherConfig
    /// writes into a fresh config file.
    /// </summary>
    internal class NXPath : BasePath
    {
        public const string GameType = "TVNX";
        public const string BackupPathName = @"C:\NXBackup";
    }

    internal class CityGolfPath : BasePath
    {
        public const string GameType = "CITYGOLF";
        public const string BackupPathName = @"C:\NXBackup_CITYGOLF";
    }
}
