/*
 * Outcomes and events of a running process, with None as the zero default.
 */
namespace RalleRa;

public enum ProcessState
{
    None,
    Completed,
    Cancelled,
    ProgressChanged,
    ProcessExited,
    Error,
}
