namespace RalleRa;

/// <summary>
/// Results of the 32-bit RTPatchApply32 call that the patcher tells apart: 0 is success, the two
/// others send the file to repair.
/// </summary>
public enum PE_Status
{
    PE_ERR_OK = 0,
    PE_ERR_INVALID_HEAD = 1,
    PE_ERR_MERGE_PATCH = 2,
}
