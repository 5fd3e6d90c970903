/*
 * Names the warning codes a patch build can report, valued 1 and 2.
 */
namespace RalleRa;

public enum RTPatchBuildWarningCodes
{
    EXAPATCH_BUILD_WARNING_CAP_EXCEEDED = 1, 
    EXAPATCH_BUILD_WARNING_ARCH_PARMS_NOT_FOUND = 2
}
