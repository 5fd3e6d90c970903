/*
 * Outcome of running a program: ok, passed or failed.
 */
namespace RalleRa;

public enum RunExecuteProgramResultType
{
    RunOk,
    RunPassed,
    RunFailed,
}
