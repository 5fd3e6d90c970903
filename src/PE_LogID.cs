namespace RalleRa;

/// <summary>
/// Callback id of the 32-bit engine counted once per patched file: it is the file-end report.
/// </summary>
public enum PE_LogID
{
    STATUS_PP_Process_NW = RTPatch.UID_PATCH_FILE_END,
}
