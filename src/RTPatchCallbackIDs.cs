namespace RalleRa;

/// <summary>
/// Callback ids of the 64-bit patch engine (expapply), as its header numbers them. NONE is the
/// wrapper's own text callback, which has no id of the engine.
/// </summary>
public enum RTPatchCallbackIDs
{
    EXP_PATCH_NONE_CALLBACK = 0,
    EXP_PATCH_WARNING_CALLBACK = 1,
    EXP_PATCH_ERROR_CALLBACK = 2,
    EXP_PATCH_PROGRESS = 3,
    EXP_PATCH_FILE_START = 4,
    EXP_PATCH_FILE_FINISH = 5,
    EXP_PATCH_INFO = 6,
    EXP_PATCH_COMMENT = 7,
    EXP_PATCH_COPYRIGHT = 8,
    EXP_PATCH_INVALID_PATCH_FILE = 9,
    EXP_PATCH_SYSTEM_PROMPT = 0xd,
    EXP_PATCH_DELAYED_PATCHING = 0xe,
    EXP_PATCH_SEARCHING = 0xf,
    EXP_PATCH_EXTENDED_HEADER = 0x10,
    EXP_PATCH_FILE_MANIPULATION = 0x11,
    EXP_PATCH_FILE_STATS = 0x12,
    EXP_PATCH_PROGRESS_COMMIT = 0x13,
    EXP_PATCH_UNDO_MARK = 0x14,
    EXP_PATCH_NUM_ENTRIES = 0x15,
    EXP_PATCH_UNDOING_PATCH = 0x16,
}
