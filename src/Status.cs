namespace RalleRa;

/// <summary>
/// Stage of a patch step as written in the log; None leaves the "[status]" tag out.
/// </summary>
public enum Status
{
    None,
    Start,
    Complete,
    Failed,
}
