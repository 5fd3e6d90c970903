/*
 * Names the kinds of log entry, from a plain Show up to Exception.
 */
namespace RalleRa;

public enum LogState
{
    Show,
    Info,
    Warning,
    Error,
    Exception,
}
