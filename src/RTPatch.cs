/*
 * Declares the native entry points and callback type for applying patches with the 32-bit RTPatch
 * library, and turns its "ept" error codes into readable text. A caller passes a command line and
 * an RTPatchApplyCallback to RTPatchApply or RTPatchApply32. Both are bound to the same library
 * path but to different exported names. The library reports back through the callback with ids
 * matching the UID_ constants. GetErrorDoc does not depend on the native calls: it takes a code
 * string and returns a fixed message and a longer explanation. The class holds no state.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;

namespace RalleRa
{
    /// <summary>
    /// Static, so there are no instances. The extern members are bound to the DLL only when first
    /// called, so a missing library or one of the wrong bitness shows up as an exception at the
    /// first RTPatchApply or RTPatchApply32 call, not when the class is first used.
    /// </summary>
    internal static class RTPatch
    {
        // Callback ids passed to RTPatchApplyCallback, numbered in the order the callback handles
        // them; id 21 has no name and is ignored.
        public const int UID_ERR_WARN_MSG_RECORD = 1;
        public const int UID_ERR_WARN_STRING_NOT_FOUND = 2;
        public const int UID_ERR_FATAL_MSG_RECORD = 3;
        public const int UID_ERR_FATAL_MALLOC_FAILED = 4;
        public const int UID_PATCH_PERCENT = 5;
        public const int UID_PATCH_APPLY_FILE_COUNT = 6;
        public const int UID_PATCH_FILE_START = 7;
        public const int UID_PATCH_FILE_END = 8;
        public const int UID_USER_MSG_PATCH_COMPLETE = 9;
        public const int UID_USER_MSG_PATCH_COMPLETE_SELF_UPDATE = 10;
        public const int UID_PATCH_FILE_COMMENT = 11;
        public const int UID_PATCH_FILE_INVALID = 12;
        public const int UID_ERR_WARN_ADDITIONAL_SOFTWARE = 13;
        public const int UID_ERR_WARN_ADDITIONAL_INFORMATION = 14;
        public const int UID_USER_ENTER_PASSWORD = 15;
        public const int UID_USER_INVALID_PASSWORD = 16;
        public const int UID_USER_SWITCH_DISK = 17;
        public const int UID_USER_BAD_PATCH_DISK = 18;
        public const int UID_USER_CONFIRMATION_DIALOG = 19;
        public const int UID_USER_LOCATION_DIALOG = 20;
        public const int UID_USER_STARTING_SYSTEM_SEARCH = 22;

        // Specifies the name for the RTPATCH library in a Windows 32-bit environment.
        public const string RTPatch32DLL = "Libs/RTPatch/patchw32.dll";

        // Specifies the name for the RTPATCH library in a Windows 64-bit environment.
        public const string RTPatch64DLL = "Libs/RTPatchServer/patchw64.dll";

        // This function applies a patch under Windows 32-bit.
        [DllImport(RTPatch32DLL, EntryPoint = "RTPatchApply32@12", CallingConvention = CallingConvention.StdCall)]
        internal static extern uint RTPatchApply32(
            [MarshalAs(UnmanagedType.LPStr)] string CmdLine,           // Command line parameters
            RTPatchApplyCallback CallBackFn,                           // Pointer to callBack Function
            [MarshalAs(UnmanagedType.Bool)] bool WaitFlag              // Wait flag
        );

        // This function applies a patch under Windows 32-bit.
        [DllImport(RTPatch32DLL, EntryPoint = "RTPatchApply", CallingConvention = CallingConvention.StdCall)]
        public static extern uint RTPatchApply(
            [MarshalAs(UnmanagedType.LPStr)] string CmdLine,           // Command line parameters
            RTPatchApplyCallback CallBackFn,                           // Pointer to callBack Function
            [MarshalAs(UnmanagedType.Bool)] bool WaitFlag              // Wait flag
        );

        /// <summary>
        /// Looks up a documented RTPatch apply error by its code string and returns the pair
        /// (message, solved): the short message and an explanation of its cause. Matching is exact
        /// and case-sensitive, so "ept0001" matches while "EPT0001", "ept1" or "ept0001 " fall
        /// through to the default. Example: GetErrorDoc("ept0006") returns ("Can Not Find Patch
        /// File '&lt;FileName&gt;'", "PATCH was not able to locate the specified PATCH file.").
        /// </summary>
        public static (string, string) GetErrorDoc(string code)
        {
            // Both parts start empty, so a code without a case comes back as two empty strings. To
            // detect an unknown code, test message, not solved, because the reserved codes return
            // a message with an empty explanation.
            string message = string.Empty;
            string solved = string.Empty;
            // A switch on a string compares ordinally, and a null code matches no case and goes to
            // default rather than throwing.
            switch (code)
            {
                case "ept0001":
                    // Placeholders such as '<Option>' are part of the returned text, and this
                    // method never substitutes them, so a caller that displays the message shows
                    // the placeholder literally unless it replaces it.
                    message = "Illegal Input Option '<Option>'";
                    solved = "The specified option is either an invalid option or the PATCH user does not have the user level to allow the use of the option.";
                    break;
                case "ept0002":
                    message = "Insufficient Memory";
                    solved = "PATCH needs a certain amount of memory free for its internal tables.There was insufficient memory available when PATCH was run.";
                    break;
                case "ept0003":
                    // The explanation for ept0003 notes that passwords are case sensitive, so a
                    // near-miss password still produces this code.
                    message = "Valid Password not entered.Patch File can not be applied";
                    solved = "The PATCH user did not enter the valid password for this patch file. Remember that passwords are case sensitive.";
                    break;
                case "ept0004":
                    message = "Specified Update Directory '<DirName>' does not exist";
                    solved = "The PATCH user specified a directory to update but that directory does not exist.";
                    break;
                case "ept0005":
                    // The bracketed '[Update | Backup]' means one code covers either directory,
                    // and the returned text does not say which of the two failed.
                    message = "Specified[Update | Backup] Directory '<DirName>' is not a valid directory.";
                    solved = "The user specified a directory name either for the Update or the Backup directory that is not a valid directory name.An existing file with the same name as the specified directory could cause this message.";
                    break;
                case "ept0006":
                    message = "Can Not Find Patch File '<FileName>'";
                    solved = "PATCH was not able to locate the specified PATCH file.";
                    break;
                case "ept0007":
                    message = "Error Opening Patch File";
                    solved = "PATCH was able to locate the patch file but could not open the file to read from it. This could be a DOS error or a corrupted disk.";
                    break;
                case "ept0008":
                    // ept0008 reports a version mismatch between the apply program and the patch
                    // file format, while ept0009 below covers a patch file that cannot be read or
                    // is corrupted.
                    message = "PATCH.EXE and Patch File incompatible - Need to update PATCH.EXE";
                    solved = "PATCH.EXE and the patch file are incompatible versions. PATCH.EXE can update any old versions of patch files but not ones created with a newer version of the data file format. You need to get a newer version of the PATCH program to apply this patch.";
                    break;
                case "ept0009":
                    message = "Invalid Patch File '<Name>'";
                    solved = "PATCH.EXE was unable to read correct information from the patch file.The specified file is either not a patch file or has been corrupted.Get a new copy of the file and rerun PATCH.";
                    break;
                case "ept0010":
                    message = "Failure Creating Backup Directory '<DirName>'";
                    solved = "PATCH was unable to create the specified Backup Directory.";
                    break;
                case "ept0011":
                    message = "Failure Creating Backup Log File '<FileName>'";
                    solved = "PATCH was unable to create the file containing information about what files were backed up.";
                    break;
                case "ept0012":
                    message = "Failure Opening Backup Source File '<FileName>'";
                    solved = "PATCH was unable to open the file to be backed up.";
                    break;
                case "ept0013":
                    message = "Failure Opening Backup Destination File '<FileName>'";
                    solved = "PATCH was unable to open the new file to copy the original file to.";
                    break;
                case "ept0014":
                    message = "Failure Writing Backup File '<FileName>'";
                    solved = "PATCH was unable to write the original file to the backup version.";
                    break;
                case "ept0015":
                    // ept0015 means no old file was found at all, while ept0036 covers a file with
                    // the right name but a different size or checksum.
                    message = "Old File does not exist";
                    solved = "PATCH needs bytes from the existing version of a file in order to build the new file.However, it was unable to locate the old file.";
                    break;
                case "ept0016":
                    // ept0016 and ept0024 return the same message text and differ only in the
                    // explanation, so the message alone cannot tell them apart; compare the code
                    // or the solved text instead.
                    message = "New File already exists.";
                    solved = "There already exists a file by the same name as the new file being built.The existing file will be copied to the backup directory if the BACKUP option is on.";
                    break;
                case "ept0017":
                    // Placeholders appear in several spellings across cases: '<FileName>',
                    // 'filename', 'FileName' and the printf-style %s. Replacing one spelling
                    // leaves the others in the text.
                    message = "Failure Opening Old File: 'filename'";
                    solved = "PATCH was able to locate the old version of a file but the open failed.This is probably caused by a DOS error.Try rerunning PATCH.";
                    break;
                case "ept0018":
                    message = "Failure Opening New File: '<FileName>'";
                    solved = "PATCH was unable to open the named file. It was attempting to open this file to create a file for the updated version of the system. This can be caused by a disk or network error or if a directory exists by the same name as the file that PATCH is trying to open.";
                    break;
                case "ept0019":
                    message = "Failure Writing to File";
                    solved = "An error occurred while PATCH was trying to write bytes to a new file.";
                    break;
                case "ept0020":
                    message = "Failure Reading from File";
                    solved = "An error occurred while PATCH was trying to read bytes from an old file.";
                    break;
                case "ept0021":
                    message = "Failure Seeking to Position in File";
                    solved = "PATCH was unable to seek to a position within a file. This is probably caused by a DOS error or corrupted disk.Retry running the patch.";
                    break;
                case "ept0022":
                    message = "Failure Renaming File";
                    solved = "PATCH was unable to rename a file. This is probably caused by a DOS error or corrupted disk.Try rerunning PATCH.";
                    break;
                case "ept0023":
                    message = "Patch for '<FileName>' not found in Patch File";
                    solved = "PATCH was unable to find an entry in the patch file matching the entry name specified by the user on the FILE option.Try using the LIST option to get a list of the entries in the patch file.";
                    break;
                case "ept0024":
                    message = "New File already exists.";
                    solved = "The specified file has already been patched. PATCH does not need to patch this file.";
                    break;
                case "ept0025":
                    // The explanation for ept0025 says users should never see it; it reports that
                    // the file PATCH built did not verify.
                    message = "Verify of New File Failed.Possible Internal Error.";
                    solved = "The file PATCH built is not valid. Users should never see this message.";
                    break;
                case "ept0026":
                    message = "Failure Creating Overflow File: 'FileName'";
                    solved = "PATCH was unable to open a file for its overflow information.This is probably cause by a DOS error or by a full disk drive.";
                    break;
                case "ept0027":
                    message = "Overflow File Write Failure";
                    solved = "PATCH was unable to write to the overflow table it created to hold data that did not fit in its internal tables.This was probably caused by some sort of DOS error or a corrupted disk or there was insufficient room on the disk for the file.";
                    break;
                case "ept0028":
                    message = "Overflow File Read Failure";
                    solved = "PATCH was unable to read from the overflow table it created to hold data that did not fit in its internal tables.This was probably caused by some sort of DOS error or a corrupted disk.";
                    break;
                case "ept0029":
                    // This message carries three placeholders in one string: <Size>, <DriveLetter>
                    // and <Feature>.
                    message = "Insufficient Disk Space to Apply Patch - You need at least <Size> bytes free on drive <DriveLetter> for <Feature>.";
                    solved = "PATCH needs at least the specified number of bytes to perform the patch process. If UNDO or BACKUP is ON, PATCH needs room to backup all of the file making up the original system and also the room needed to build the new system.If both BACKUP and UNDO are OFF,PATCH only needs room to backup the biggest of the files being patched.";
                    break;
                case "ept0030":
                    message = "Error opening serialization file '<FileName>'";
                    solved = "PATCH either could not find the serialization file or the open failed.If the open failed, the probable cause is some kind of DOS error, retry the operation.";
                    break;
                case "ept0031":
                    message = "Error reading serialization file '<FileName>'";
                    solved = "PATCH cannot seek to the correct position in the serialization file or read the correct number of bytes from the file.Possible causes are invalid positions and lengths specified while running PATCHBLD.";
                    break;
                case "ept0032":
                    message = "Failure Setting File's Time/Date Stamp";
                    solved = "PATCH was unable to set the time/date stamp for the updated file or for a file freshly backed up.This error should never occur but if it does would probably be caused by some kind of disk failure or network file sharing problem.";
                    break;
                case "ept0033":
                    message = "Failure creating temporary file.";
                    solved = "PATCH was unable to create a temporary file to hold the new file or to hold overflow information.Try rerunning PATCH and if it still does not work reduce the number of temporary files required by disabling BACKUP and UNDO.";
                    break;
                case "ept0034":
                    message = "Neither command line parameter specified is an existing directory";
                    solved = "Multiple parameters were given on the PATCH command line that were neither valid PATCH options or existing directories.If the user specifies multiple parameters, at least one must be a valid existing update directory.";
                    break;
                case "ept0035":
                    message = "Only one file and one directory may be specified on command line";
                    solved = "The user specified more than one patch file and one update directory on the PATCH command line.";
                    break;
                case "ept0036":
                    message = "Old file not found. However, a file of the same name was found. No update done since file contents do not match.";
                    solved = "PATCH was unable to locate an exact match for the original file to be updated. However, PATCH was able to locate a file with the same name as the original file.However, the file found did not have either the same size or checksum as the actual original file that PATCH is seeking in order to perform the update.";
                    break;
                case "ept0037":
                    message = "Error opening error message file.";
                    solved = "PATCH was unable to open the file PATCH.ERR for storing error messages.The probable cause is some kind of DOS error, retry the operation or specify the NOERRORFILE option on the PATCH command line.";
                    break;
                case "ept0038":
                    // ept0038 and ept0039 use %s where most earlier codes use angle-bracket names.
                    message = "Failure Renaming/Deleting file '%s'.";
                    solved = "This error is usually caused by a write permission error.This file may be locked or in use.";
                    break;
                case "ept0039":
                    message = "Patch File '%s' was built for the wrong platform.";
                    solved = "A patch file build for another platform can not be applied with the Windows patch apply program, and vice versa.";
                    break;
                case "ept0043":
                    // ept0043 and ept0050 return the word "reserved" with an empty explanation, so
                    // they are the only known codes whose solved part is empty.
                    message = "reserved";
                    solved = "";
                    break;
                case "ept0044":
                    // ept0044 through ept0047 concern registry, INI and MSI directives, and their
                    // text refers to DOS, Win16 and 32-bit Windows apply programs.
                    message = "Registry/INI patching not supported under DOS - directives ignored.";
                    solved = "Your patch file contains registry modification instructions.Since DOS does not contain a registry, these directives will be ignored.";
                    break;
                case "ept0045":
                    message = "Missing or Invalid Registry/INI entry.";
                    solved = "Your patch file contains a registry key that Patch Apply will use to locate the proper update directory. This error will occur If the registry value can not be found or if the entry points to a non-existent directory.";
                    break;
                case "ept0046":
                    message = "Error updating MSI database";
                    solved = "The MSI database identified in the MSIDATABASE command could not be properly updated with the patch file. The text of the error message contains a more detailed explanation.";
                    break;
                case "ept0047":
                    message = "Warning: Msi Support only available in 32-bit Windows patching - directives ignored.";
                    solved = "Only the 32-bit Windows apply options can use the MSI options at apply time. If you apply an MSI-enabled patych with a DOS or Win16 apply option (e.g., patchdos.exe, patchw.dll, etc.), you will receive this warning.";
                    break;
                case "ept0048":
                    // ept0048 is returned when a custom hook returns non-zero and ends the patch,
                    // so it reflects a deliberate abort rather than a file or disk problem.
                    message = "PATCH Terminated by Custom Action";
                    solved = "A DOAFTER, DOAFTERALL, DOBEFORE, DOBEFOREALL has been executed with the ? syntax, and the custom hook has returned non-zero, instructing RTPatch to abort the patch. See Controlling Patching with Execution Hooks.";
                    break;
                case "ept0049":
                    // The message for ept0049 itself tells the user to rerun with administrator
                    // rights.
                    message = "This RTPatch upgrade requires Administrative rights. Please rerun with the 'Run as administrator' option";
                    solved = "On Windows Vista, the patch file required admin rights, but was not run with admin privileges.";
                    break;
                case "ept0050":
                    message = "reserved";
                    solved = "";
                    break;
                case "ept0051":
                    message = "Evaluation and non-evaluation RTPatch are not compatible.";
                    solved = "RTPatch evaluation software creates a different format patch file that is not compatible with non-evaluation versions (licensed copies) of RTPatch.If you are testing RTPatch for upgrade purposes, you will need to rebuild your old patches in order to apply them with the evaluation version of RTPatch. Note: RTPatch is always backward compatible ¡®failure of the evaluation version of RTPatch to apply patch files created with older RTPatch licensed Build engines, should not be construed to indicate that backward compatibility is lacking. There are a few other RTPatch Apply return codes that are specific to the interface used. These are:";
                    break;
                // Default leaves both strings empty. It is reached by null, by codes in other case
                // or with padding, by ept0040 to ept0042, which have no case, and by every code
                // above ept0051.
                default:
                    break;
            }

            // The tuple elements are unnamed, so callers read Item1 for the message and Item2 for
            // the explanation, or deconstruct them in that order.
            return (message, solved);
        }

        /// <summary>
        /// Callback for RTPatchApply and RTPatchApply32, with the same StdCall convention as those
        /// imports. Its id values correspond to the UID_ constants above, and param arrives as a
        /// raw native-sized integer. The delegate instance passed in must stay referenced from
        /// managed code for as long as the library can call it, because the marshaled function
        /// pointer does not keep the delegate alive against garbage collection.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        public delegate nint RTPatchApplyCallback(uint id, nint param);
    }
}
