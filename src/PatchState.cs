/*
 * Names each step of the patch, recovery, restore and background-download flows, grouped into
 * numeric bands so a step's band shows its flow.
 */
namespace RalleRa;

public enum PatchState
{
    /// <summary>
    /// None is zero, the default of an unset value.
    /// </summary>
    None = 0,
    /// <summary>
    /// Members without an explicit value count up by one, so DownloadPatchInfo is 2 and
    /// CheckVersion is 7.
    /// </summary>
    StartPatch  = 1,
    DownloadPatchInfo,
    PatchInfoFileCheck,
    NewLauncherCheck,
    NewLauncherDownload,
    LauncherRestart,
    CheckVersion,

    /// <summary>
    /// Each band restarts at a hundred boundary, so DownloadPatchFile is 102 and no band reaches
    /// the next.
    /// </summary>
    DownloadFileSize = 100,
    DownloadFileCRCCheck,
    DownloadPatchFile,
    DownloadPatchFileCRCCheck,
    PatchApply,
    PatchApplyErrorRepair,

    RecoveryStartPatch = 200,
    RecoveryDownloadPatchInfo,
    RecoveryDownloadFileSize,
    RecoveryLocalFileSizeCheck,
    RecoveryDownloadFileCRCCheck,
    RecoveryDownloadPatchFile,
    RecoveryDownloadPatchFileCRCCheck,
    RecoveryPatchApply,
    RecoveryPatchApplyErrorRepair,

    CCDownloadFileSize = 300,
    CCDownloadFileCRCCheck,
    CCDownloadPatchFile,
    CCDownloadPatchFileCRCCheck,
    CCPatchApply,
    CCPatchApplyErrorRepair,
    
    CCBackgroundDownloadFileSize = 400,
    CCBackgroundDownloadFileCRCCheck,
    CCBackgroundDownloadPatchFile,
    CCBackgroundDownloadPatchFileCRCCheck,

    CheckRestorePoint = 500,
    RestorePointOldClientDelete,
    RestorePointClientCopy,
    RestorePointVersionSave,
    RestoreDownloadHashData,
    RestoreBackupClientVerify,
    RestoreClashClientDelete,
    RestoreBackupClientCopy,

    CheckBackGroundDownload = 800,
    BackGroundDownloadFile,

    /// <summary>
    /// PatchFailed, at 999, lies above every step band.
    /// </summary>
    PatchFailed = 999,

    LauncherStart = 1000,

    /// <summary>
    /// LauncherShutdown, at 10000, is the largest value.
    /// </summary>
    LauncherShutdown = 10000,
}
