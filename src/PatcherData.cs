/*
 * Tracks where a game's patch files live locally and on the server, and reads and writes the
 * installed version for each kind of patch. The constructor derives the root folder from the Bin64
 * or Bin32 folder. For game types at or after TVNX it switches to a layout where the version is
 * PatchVersion.xml under the client's Saved\Version folder and the recovery and CC file names are
 * blanked. GetVersion and SetVersion choose the file by that layout, or else by mapping the
 * PatchState to a VersionState. GetVersionInfoCount and the GetNext methods ask PatchInfo for the
 * steps above the installed version, and PatchProcess carries one step's state.
 */
using System.Net.Http;
using RalleRa.Libs;

namespace RalleRa
{
    /// <summary>
    /// Chooses which local version file GetVersion and SetVersion use for older game types;
    /// GetVersionState maps PatchState ranges onto these values.
    /// </summary>
    public enum VersionState 
    { 
        PatchVersion,
        RecoveryPatchVersion,
        CCPatchVersion,
    }

    /// <summary>
    /// One unit of patch work: the state to run, the state to run after it (None unless given), and
    /// download sizes.
    /// </summary>
    public class PatchProcess
    {
        public PatchState State { get; set; }
        public PatchState NextState { get; set; }
        public double WebFileSize { get; set; }

        public string RepairFileName { get; set; } = string.Empty;

        public VersionInfo VersionInfo { get; set; }
        public CCVersionInfo CCVersionInfo { get; set; }
        /// <summary>
        /// Keyed by VersionInfo instance, but GetFileSize matches on FileName, so when two keys
        /// share a name, the first one met during enumeration wins.
        /// </summary>
        public System.Collections.Generic.Dictionary<VersionInfo, double> FileSizeList { get; set; }

        public PatchProcess() { }
        public PatchProcess(PatchState state, PatchState nextState = PatchState.None)
        {
            State = state;
            NextState = nextState;
        }

        /// <summary>
        /// Linear scan that returns 0 for a null or empty list or an unmatched name; a null
        /// fileName throws on Equals.
        /// </summary>
        public double GetFileSize(string fileName)
        {
            if (FileSizeList == null || FileSizeList.Count == 0) return 0;
            foreach(var entry in FileSizeList)
            {
                if (fileName.Equals(entry.Key.FileName)) return entry.Value;
            }

            return 0;
        }
    }

    public class PatcherData
    {
        /// <summary>
        /// Get-only, but the constructor may still reassign it, and it does so for the
        /// TVNX-and-later layout.
        /// </summary>
        public string RecoveryVersionFile { get; } = "recoveryVer.dat";
        /// <summary>
        /// Plain concatenation: under the TVNX layout the file name is empty, so this is the bin
        /// folder plus a trailing backslash, never an empty string.
        /// </summary>
        public string RecoveryVersionFilePath => LocalGameBinDir + @"\" + RecoveryVersionFile;
        public bool IsRecoveryVersionData() => FileExtension.FileExists(RecoveryVersionFilePath);

        public string RecoveryPatchInfoFile { get; } = "RecoveryPatchInfo.gfz";
        public string LocalRecoveryPatchInfoFilePath => LocalGameBinDir + @"\" + RecoveryPatchInfoFile;

        public string PatchInfoFile { get; } = "PatchInfo.gfz";
        public string PatchInfoBackupFile { get; } = "PatchInfo.dat";
        public string LocalPatchInfoFilePath => LocalGameBinDir + @"\" + PatchInfoFile;

        public string VersionFile { get; } = "ver.dat";
        /// <summary>
        /// Built from LocalVerionFileDir, not the bin folder. For example, root "D:\Game" under the
        /// TVNX layout gives "D:\Game\U1Project\Saved\Version\PatchVersion.xml".
        /// </summary>
        public string VersionFilePath => LocalVerionFileDir + @"\" + VersionFile;
        public bool IsVersionData() => FileExtension.FileExists(VersionFilePath);

        public string CCVersionFile { get; } = "ccver.dat";
        private string CCVersionFilePath => LocalVerionFileDir + @"\" + CCVersionFile;
        public bool IsCCVersionData() => FileExtension.FileExists(CCVersionFilePath);

        public GameType GameType { get; set; }
        public CCPatchInfo PatchInfo { get; set; }

        public string LocalGameRootDir { get; set; } = string.Empty;
        public string LocalGameBinDir { get; set; } = string.Empty;
        public string LocalVerionFileDir { get; set; } = string.Empty;
        public string LocalGameExePath { get; set; } = string.Empty;

        public string ServerAddress { get; set; } = string.Empty;
        public string PatchServerAddress
        {
            get
            {
                if (PatchInfo == null) return string.Empty;
                string address = PatchInfo.PatchDataServerAddress;
                if (address?.EndsWith("/") == true)
                {
                    address = address.Substring(0, address.Length - 1);
                }

                // Relies on GameType enum order: every value at or after TVNX is treated as
                // NX-style.
                if (GameType >= GameType.TVNX)
                {
                    address = ServerAddress + $@"/{BasePath.ServerClientPath}";
                }

                return address;
            }
        }

        public string RecoveryPatchServerAddress
        {
            get
            {
                if (PatchInfo == null) return string.Empty;
                string address = PatchInfo.FullVersionPatchDataServerAddress;
                if (address?.EndsWith("/") == true)
                {
                    address = address.Substring(0, address.Length - 1);
                }

                // Same override as PatchServerAddress, so these game types use one address for
                // normal and full-version data.
                if (GameType >= GameType.TVNX)
                {
                    address = ServerAddress + $@"/{BasePath.ServerClientPath}";
                }

                return address;
            }
        }

        public PatcherData(GameType gameType, string serverAddress, string gameBinDir, string gameExePath)
        {
            GameType = gameType;
            ServerAddress = serverAddress;
            LocalGameBinDir = gameBinDir;
            LocalGameExePath = gameExePath;

            // Removes every occurrence of \Bin64 and \Bin32, e.g. "D:\Game\Bin64" becomes
            // "D:\Game".
            LocalGameRootDir = gameBinDir.Replace(@"\Bin64", "").Replace(@"\Bin32", "");

            // The names set here feed the path properties, so any path read before construction
            // finishes would use the default names.
            if (GameType >= GameType.TVNX)
            {
                PatchInfoFile = BasePath.VersionFileName;
                VersionFile = BasePath.ClientPatchVersionFileName;
                LocalVerionFileDir = LocalGameRootDir + @"\" + BasePath.ClientVersionFilePath;

                RecoveryVersionFile = string.Empty;
                RecoveryPatchInfoFile = string.Empty;
                CCVersionFile = string.Empty;
            }
            else LocalVerionFileDir = gameBinDir;
        }

        public bool SetVersion(VersionState state, int version)
        {
            // Under the TVNX layout the state is ignored and the version is written as XML;
            // otherwise the state picks a binary file.
            if (GameType >= GameType.TVNX)
            {
                if (string.IsNullOrEmpty(VersionFilePath)) return false;
                return NXPatchVersionInfo.Save(VersionFilePath, version);
            }

            if (state == VersionState.PatchVersion)
            {
                if (string.IsNullOrEmpty(VersionFilePath)) return false;
                // Goes to the static path overload, which stores the int through
                // FileExtension.SetFileBytes.
                return SetVersion(VersionFilePath, version);
            }
            else if (state == VersionState.CCPatchVersion)
            {
                if (string.IsNullOrEmpty(CCVersionFilePath)) return false;
                return SetVersion(CCVersionFilePath, version);
            }
            else if (state == VersionState.RecoveryPatchVersion)
            {
                if (string.IsNullOrEmpty(RecoveryVersionFilePath)) return false;
                return SetVersion(RecoveryVersionFilePath, version);
            }

            return false;
        }

        /// <summary>
        /// Returns -1 when the XML file can't be loaded or, for older types, when the chosen file
        /// is absent.
        /// </summary>
        public int GetVersion(PatchState state)
        {
            if (GameType >= GameType.TVNX)
            {
                var nxPatchVersion = NXPatchVersionInfo.Load(VersionFilePath);
                if (nxPatchVersion == null) return -1;

                return nxPatchVersion.Version;
            }
            else
            {
                if (GetVersionState(state) == VersionState.PatchVersion)
                {
                    return GetVersion(VersionFilePath);
                }

                if (GetVersionState(state) == VersionState.RecoveryPatchVersion)
                {
                    return GetVersion(RecoveryVersionFilePath);
                }

                if (GetVersionState(state) == VersionState.CCPatchVersion)
                {
                    return GetVersion(CCVersionFilePath);
                }
            }

            return -1;
        }

        public VersionState GetVersionState(PatchState state)
        {
            // Depends on the declaration order of PatchState: each pair of bounds must enclose one
            // patch kind's states, and any state outside every range counts as PatchVersion.
            if (PatchState.StartPatch <= state && state <= PatchState.PatchApplyErrorRepair) return VersionState.PatchVersion;
            if (PatchState.RecoveryStartPatch <= state && state <= PatchState.RecoveryPatchApplyErrorRepair) return VersionState.RecoveryPatchVersion;
            if (PatchState.CCDownloadFileSize <= state && state <= PatchState.CCPatchApplyErrorRepair) return VersionState.CCPatchVersion;

            if (PatchState.CCBackgroundDownloadFileSize <= state && state <= PatchState.CCBackgroundDownloadPatchFileCRCCheck) return VersionState.CCPatchVersion;

            return VersionState.PatchVersion;
        }

        /// <summary>
        /// Reads the installed version first; with no version file it is -1, so every listed step
        /// up to the target is counted.
        /// </summary>
        public int GetVersionInfoCount(PatchState state) => GetVersionInfoCount(state, GetVersion(state));

        public int GetVersionInfoCount(PatchState state, int version)
        {
            if (PatchInfo == null) return 0;

            // Normal and recovery states count the same list; only CC states use the separate CC
            // list.
            if (GetVersionState(state) == VersionState.PatchVersion || GetVersionState(state) == VersionState.RecoveryPatchVersion)
            {
                var versionInfos = PatchInfo.GetVersionInfos(version);
                if (versionInfos == null) return 0;

                return versionInfos.Count;
            }
            else if (GetVersionState(state) == VersionState.CCPatchVersion)
            {
                var versionInfos = PatchInfo.GetCCVersionInfos(version);
                if (versionInfos == null) return 0;

                return versionInfos.Count;
            }

            return 0;
        }

        public VersionInfo GetNextVersionInfo(PatchState state)
        {
            if (PatchInfo == null) return null;
            // Returns the first entry of the list for the installed version, or null when the list
            // is missing or empty.
            var verionInfos = PatchInfo.GetVersionInfos(GetVersion(state));
            if (verionInfos != null && verionInfos.Count > 0) return verionInfos[0];
            return null;
        }

        /// <summary>
        /// Reads the CC version file directly, whatever the current PatchState is.
        /// </summary>
        public CCVersionInfo GetNextCCVersionInfo() => GetNextCCVersionInfo(GetVersion(CCVersionFilePath));
        public CCVersionInfo GetNextCCVersionInfo(int version)
        {
            if (PatchInfo == null) return null;
            var verionInfos = PatchInfo.GetCCVersionInfos(version);
            if (verionInfos != null && verionInfos.Count > 0) return verionInfos[0];
            return null;
        }

        static int GetVersion(string path)
        {
            // Reads four bytes and casts them to int; a missing file or empty path gives -1.
            if (!string.IsNullOrEmpty(path) && FileExtension.FileExists(path)) return (int)FileExtension.GetFileBytes(path, 4);
            return -1;
        }

        /// <summary>
        /// Writes the int through FileExtension.SetFileBytes; GetVersion reads it back as four
        /// bytes.
        /// </summary>
        static bool SetVersion(string path, int version) => FileExtension.SetFileBytes(path, version);

        public static bool IsFileCheckSum(string fileName, string fileCRC)
        {
            return FileExtension.IsFileCheckSum(fileName, fileCRC);
        }
    }
}
