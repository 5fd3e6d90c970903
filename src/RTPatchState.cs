namespace RalleRa;

/// <summary>
/// Kind of report Patch64Controller hands on from the patch engine's callbacks.
/// </summary>
public enum RTPatchState
{
    Info,
    Warning,
    Error,
    Progress,
    Start,
    Finish,
    NumEntries,
    InvalidPatchFile,
    Complete,
}
