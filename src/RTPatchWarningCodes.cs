namespace RalleRa;

/// <summary>
/// Warning codes of the 64-bit patch engine; as with the build warnings, no member is 0.
/// </summary>
public enum RTPatchWarningCodes
{
    EXAPATCH_WARNING_FILE_NOT_FOUND = 1,
    EXAPATCH_WARNING_FILE_ALREADY_PATCHED = 2,
    EXAPATCH_WARNING_SELFREG_FAILED = 3,
    EXAPATCH_WARNING_LOCKDIR_DELETE_FAILED = 4,
    EXAPATCH_WARNING_LOCKDIR_ADD_FAILED = 5,
    EXAPATCH_WARNING_LOCKDIR_PERM_FAILED = 6,
    EXAPATCH_WARNING_INVALID_FILE_FOUND = 7,
}
