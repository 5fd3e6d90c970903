/*
 * Declares three enumerations used by the launcher: game types, launcher error codes and callback
 * return values. Each GameType member carries a System.ComponentModel Description attribute whose
 * text can differ from the member name, as with Vision2 and "SyvovoVision2".
 */
using System.ComponentModel;

namespace RalleRa
{
    #region Launcher Global Function

    /// <summary>
    /// Members up to CITYGOLF have explicit values 0 to 9. The members after it take implicit
    /// values that keep counting up, so reordering or inserting members changes those numbers.
    /// </summary>
    public enum GameType
    {
        [Description("None")] None = 0,
        [Description("Real")] Real = 1,
        [Description("SyvovoVision2")] Vision2 = 2,
        [Description("SyvovoVision")] Vision = 3,
        [Description("Arcade")] Arcade = 4,
        [Description("Social")] Social = 5,
        [Description("Home")] Home = 6,
        [Description("Wave")] Wave = 7,
        [Description("SyvovoVision2NX")] TVNX = 8,
        [Description("CityGolf")] CITYGOLF = 9,
        /// <summary>
        /// Numbered implicitly from here: korea_world_golfnow is 10, and so on up to
        /// damisc_kingtigerkakao at 16.
        /// </summary>
        [Description("korea_world_golfnow")] korea_world_golfnow,
        [Description("simgolf2_golfnow")] simgolf2_golfnow,
        [Description("seongjin3_golfnow")] seongjin3_golfnow,
        [Description("simgolf1_star_ii")] simgolf1_star_ii,
        [Description("simgolf1_fly_ii")] simgolf1_fly_ii,
        [Description("seongjin3_top1")] seongjin3_top1,
        [Description("damisc_kingtigerkakao")] damisc_kingtigerkakao,
    }

    /// <summary>
    /// Only None is given a value (0). Every later code is one more than the one before, so
    /// LauncherIsAlreadyRunning is 1.
    /// </summary>
    public enum ErrorCode
    {
        None = 0,
        LauncherIsAlreadyRunning,
        RunAsAdminFailed,
        DeleteFileFailed,
        NotFindInstallGame,
        NotFindServerInfoFile,
        CheckFirewallException,
        RestartLauncherException,
        InternetConnectionFailed,
        NewLauncherDownloadFailed,
        NotFinePatchInfoFile,
        DownloadPatchInfoFileFailed,
        DownloadFileSizeFailed,
        DownloadPatchFileFailed,
        DownloadFileCRCCheckFailed,
        PatchApplyFailed,
        CCPatchApplyFailed,
        RecoveryPatchApplyFailed,
        PatchApplyErrorRepair,
        CCPatchApplyErrorRepair,
        RecoveryPatchApplyErrorRepair,
        BackGroundDownloadFailed,
        CCBackGroundDownloadFailed,
        ScriptRunFailed,
        ExecuteRunFailed,
        NotFindFileRequiredInstaller,
        LoadHardwareInfoFailed,
        LogFileZipArchivFailed,
        LogFileSendMailFailed,
        DifferentFromPreviousFile,
        CreateRestorePointDeleteFailed,
        CreateRestorePointCopyFailed,
        RestoreHashDataDownloadFailed,
        RestoreBackupClientVeryfyFailed,
        RestoreClashClientDeleteFailed,
        RestoreBackupClientCopyFailed
    }

    /// <summary>
    /// The three values are fixed at 0, 1 and 2.
    /// </summary>
    public enum CallbackReturnValues
    {
        EXP_CALLBACK_OK = 0,
        EXP_CALLBACK_ABORT = 1,
        EXP_CALLBACK_CONTINUE = 2,
    }

    #endregion //Launcher Global Function
}
