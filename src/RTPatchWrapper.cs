/*
 * Calls a native wrapper library that applies a patch file to a target path with a backup path,
 * and maps the library's numeric results to short English text. RTPatchServerApply is the entry
 * point: it forwards the three paths and two managed callbacks to PatchServerApply, and if the
 * call throws it shows an error box and ends the process. The progress callback receives an id, a
 * pointer-sized value and a handle and returns an int; the status callback receives a state and a
 * wide string. GetErrorMessage, GetWarningMessage and GetBuildWarningMessage each switch over
 * their own enum and return an empty string for any value they do not list.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;

namespace RalleRa
{
    public class RTPatchWrapper
    {
        // Specifies the name for the RTPATCH wrapper library in a Windows 64-bit environment.
        public const string RTPatchWrapperDLL = "PatchWrapper.dll";

        /// <summary>
        /// Progress callback that the wrapper library calls during PatchServerApply; it returns an
        /// int to the library. Both delegate types are StdCall while the import itself is Cdecl,
        /// and each convention applies only to its own side of the call. The delegates passed in
        /// must stay referenced while the library can still call them.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate int FeedbackDelegate(uint id, nint ptr, ulong Handle);

        // Callback delegate type definition managed functions must have
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate void CallbackDelegate(int state, [MarshalAs(UnmanagedType.LPWStr)] string message);

        // This function applies a patch under Windows 64-bit.
        [DllImport(RTPatchWrapperDLL, EntryPoint = "PatchServerApply", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        public static extern int PatchServerApply(
            [MarshalAs(UnmanagedType.LPWStr)] string patchFilePath,
            [MarshalAs(UnmanagedType.LPWStr)] string targetPath,
            [MarshalAs(UnmanagedType.LPWStr)] string backupPath,
            FeedbackDelegate progressCallBack,
            CallbackDelegate statusCallBack
        );

        // Applies a patch through the wrapper library and exits when the library cannot be used.
        public static int RTPatchServerApply(
            string patchFilePath,
            string targetPath,
            string backupPath,
            FeedbackDelegate progressCallBack,
            CallbackDelegate statusCallBack
        )
        {
            // The initial 0 exists only for definite assignment: on success the call's result
            // overwrites it, and on an exception the catch ends the process before the return
            // runs.
            int result = 0;
            try
            {
                // The DLL is bound at this first call, so a missing file, a missing export or a
                // 32-bit/64-bit mismatch surfaces here as DllNotFoundException,
                // EntryPointNotFoundException or BadImageFormatException.
                result = PatchServerApply(patchFilePath, targetPath, backupPath, progressCallBack, statusCallBack);
            }
            catch (Exception ex)
            {
                // The message names both the wrapper and expapply64.dll, and appends the whole
                // exception through its ToString, including the stack trace.
                MessageBoxExtension.Error($"Check File : {RTPatchWrapperDLL}, expapply64.dll\n\n - {ex}");
                // Every exception type takes this path, not only load failures. Exit code 0 ends
                // the whole process, so callers never see an exception or a return value from a
                // failed call.
                Environment.Exit(0);
            }
            return result;
        }

        /// <summary>
        /// Maps each listed RTPatchErrorCodes value to a fixed English phrase, and any value
        /// without a case, such as an integer cast to the enum, returns an empty string.
        /// EXAPATCH_SUCCESS also has a phrase, so a non-empty result does not by itself mean
        /// failure.
        /// </summary>
        public static string GetErrorMessage(RTPatchErrorCodes code)
        {
            string message = string.Empty;
            switch (code)
            {
                case RTPatchErrorCodes.EXAPATCH_SUCCESS: message = "Success"; break;
                case RTPatchErrorCodes.EXAPATCH_UNSPECIFIED_ERROR: message = "Unspecified error"; break;
                case RTPatchErrorCodes.EXAPATCH_OUT_OF_MEMORY: message = "Out of memory"; break;
                case RTPatchErrorCodes.EXAPATCH_READ_FAILED: message = "Read operation failed"; break;
                case RTPatchErrorCodes.EXAPATCH_WRITE_FAILED: message = "Write operation failed"; break;
                case RTPatchErrorCodes.EXAPATCH_DISK_FULL: message = "Disk is full"; break;
                case RTPatchErrorCodes.EXAPATCH_SEEK_FAILED: message = "Seek operation failed"; break;
                case RTPatchErrorCodes.EXAPATCH_OPEN_FAILED: message = "Open operation failed"; break;
                case RTPatchErrorCodes.EXAPATCH_INVALID_PARAMETER: message = "Invalid parameter"; break;
                case RTPatchErrorCodes.EXAPATCH_INTERNAL_ERROR: message = "Internal error"; break;
                case RTPatchErrorCodes.EXAPATCH_SET_ATTRIB_FAILED: message = "Set attribute operation failed"; break;
                case RTPatchErrorCodes.EXAPATCH_GET_ATTRIB_FAILED: message = "Get attribute operation failed"; break;
                case RTPatchErrorCodes.EXAPATCH_INVALID_HANDLE: message = "Invalid handle"; break;
                case RTPatchErrorCodes.EXAPATCH_BUSY: message = "Resource is busy"; break;
                case RTPatchErrorCodes.EXAPATCH_RESOURCES_UNAVAILABLE: message = "Resources are unavailable"; break;
                case RTPatchErrorCodes.EXAPATCH_INVALID_PASSWORD: message = "Invalid password"; break;
                case RTPatchErrorCodes.EXAPATCH_UNEXPECTED_EOF: message = "Unexpected end of file"; break;
                case RTPatchErrorCodes.EXAPATCH_USER_CANCEL: message = "User canceled the operation"; break;
                case RTPatchErrorCodes.EXAPATCH_CHARSET_ERROR: message = "Charset error"; break;
                case RTPatchErrorCodes.EXAPATCH_INVALID_FILE_LIST: message = "Invalid file list"; break;
                case RTPatchErrorCodes.EXAPATCH_CORRUPT_PATCH_FILE: message = "Corrupt patch file"; break;
                case RTPatchErrorCodes.EXAPATCH_INVALID_PATCH_FILE: message = "Invalid patch file"; break;
                case RTPatchErrorCodes.EXAPATCH_ENTRY_NOT_FOUND: message = "Entry not found"; break;
                case RTPatchErrorCodes.EXAPATCH_ENCRYPTION_FAILURE: message = "Encryption failure"; break;
                case RTPatchErrorCodes.EXAPATCH_NOT_HANDLED_BY_USER: message = "Not handled by the user"; break;
                case RTPatchErrorCodes.EXAPATCH_FILE_NOT_FOUND: message = "File not found"; break;
                case RTPatchErrorCodes.EXAPATCH_SPAWN_FAILED: message = "Spawn operation failed"; break;
                case RTPatchErrorCodes.EXAPATCH_CANT_BUILD_TEMPFILE: message = "Cannot build tempfile"; break;
                case RTPatchErrorCodes.EXAPATCH_DELETE_FAILED: message = "Delete operation failed"; break;
                case RTPatchErrorCodes.EXAPATCH_RENAME_FAILED: message = "Rename operation failed"; break;
                case RTPatchErrorCodes.EXAPATCH_ALREADY_PATCHED: message = "File is already patched"; break;
                case RTPatchErrorCodes.EXAPATCH_INVALID_FILE_FOUND: message = "Invalid file found"; break;
                case RTPatchErrorCodes.EXAPATCH_FILE_MANIPULATION_FAILED: message = "File manipulation failed"; break;
                case RTPatchErrorCodes.EXAPATCH_NOT_SUPPORTED: message = "Operation not supported"; break;
                case RTPatchErrorCodes.EXAPATCH_DEVICE_MAPPING_FAILED: message = "Device mapping failed"; break;
                case RTPatchErrorCodes.EXAPATCH_MANDATORY_EH_NOT_HANDLED: message = "Mandatory exception handling not handled"; break;
                case RTPatchErrorCodes.EXAPATCH_INSUFFICIENT_DISK_SPACE: message = "Insufficient disk space"; break;
                case RTPatchErrorCodes.EXAPATCH_UNABLE_TO_CREATE_DIRECTORY: message = "Unable to create directory"; break;
                case RTPatchErrorCodes.EXAPATCH_UNABLE_TO_REMOVE_DIRECTORY: message = "Unable to remove directory"; break;
                case RTPatchErrorCodes.EXAPATCH_NO_ENTRY_WRITTEN: message = "No entry written"; break;
                case RTPatchErrorCodes.EXAPATCH_POST_PATCH_VERIFY_FAILED: message = "Post-patch verification failed"; break;
                case RTPatchErrorCodes.EXAPATCH_MULTITHREADING_ERROR: message = "Multithreading error"; break;
                case RTPatchErrorCodes.EXAPATCH_ADS_ERROR: message = "Alternative Data Stream (ADS) error"; break;
                case RTPatchErrorCodes.EXAPATCH_EA_ERROR: message = "Extended Attribute (EA) error"; break;
                case RTPatchErrorCodes.EXAPATCH_HOOK_ABORT: message = "Hook operation aborted"; break;
                case RTPatchErrorCodes.EXAPATCH_REGSCRIPT_ERROR: message = "Registry script error"; break;
            }

            return message;
        }

        /// <summary>
        /// Takes a raw int and casts it to RTPatchWarningCodes. The cast never fails, so an int
        /// outside the enum simply matches no case and returns an empty string.
        /// </summary>
        public static string GetWarningMessage(int code)
        {
            string message = string.Empty;
            switch ((RTPatchWarningCodes)code)
            {
                case RTPatchWarningCodes.EXAPATCH_WARNING_FILE_NOT_FOUND: message = "File not found warning"; break;
                case RTPatchWarningCodes.EXAPATCH_WARNING_FILE_ALREADY_PATCHED: message = "File already patched warning"; break;
                case RTPatchWarningCodes.EXAPATCH_WARNING_SELFREG_FAILED: message = "Self-registration failed warning"; break;
                case RTPatchWarningCodes.EXAPATCH_WARNING_LOCKDIR_DELETE_FAILED: message = "Lock directory deletion failed warning"; break;
                case RTPatchWarningCodes.EXAPATCH_WARNING_LOCKDIR_ADD_FAILED: message = "Lock directory addition failed warning"; break;
                case RTPatchWarningCodes.EXAPATCH_WARNING_LOCKDIR_PERM_FAILED: message = "Lock directory permission setting failed warning"; break;
                case RTPatchWarningCodes.EXAPATCH_WARNING_INVALID_FILE_FOUND: message = "Invalid file found warning"; break;
            }

            return message;
        }

        /// <summary>
        /// Works like GetWarningMessage for build warnings: two known codes get a phrase, and any
        /// other int returns an empty string.
        /// </summary>
        public static string GetBuildWarningMessage(int code)
        {
            string message = string.Empty;
            switch ((RTPatchBuildWarningCodes)code)
            {
                case RTPatchBuildWarningCodes.EXAPATCH_BUILD_WARNING_CAP_EXCEEDED: message = "Build warning - capability exceeded"; break;
                case RTPatchBuildWarningCodes.EXAPATCH_BUILD_WARNING_ARCH_PARMS_NOT_FOUND: message = "Build warning - architecture parameters not found"; break;
            }

            return message;
        }
    }
}
