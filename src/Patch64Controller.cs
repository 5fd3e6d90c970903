/*
 * Runs a patch apply on a thread-pool thread through RTPatchWrapper.RTPatchServerApply and turns
 * the feedback it receives into calls to the onState and onEndStatus delegates. PatchApplyWorker
 * stores both delegates in instance properties, so calling it again on the same instance replaces
 * the callbacks of a run still in progress. PatchFeedback receives a numeric id and a raw pointer
 * whose layout depends on that id, and the switch reads the pointer to match and maps each id to
 * an RTPatchState. LocalProgress and GlobalProgress persist across calls so that only changed
 * progress is passed on.
 */
using System;
using System.Threading;

namespace RalleRa
{
    public class Patch64Controller
    {
        public class RTPatchCallBack
        {
            public RTPatchState RTPatchState;
            public RTPatchCallbackIDs TTPatchCallbackIDs;
            public string Msg;
            public long GlobalProgress;
            public long LocalProgress;
        }

        public event EventHandler<RTPatchCallBack> CallBack;
        public event EventHandler<RTPatchErrorCodes> EndStatus;

        /// <summary>
        /// The last progress values passed to OnState, kept between feedback calls so repeated
        /// identical reports can be skipped.
        /// </summary>
        private long LocalProgress   = 0;
        private long GlobalProgress  = 0;

        private Action<RTPatchState, RTPatchCallbackIDs, string, long, long> OnState { get; set; }
        private Action<RTPatchErrorCodes> OnEndStatus { get; set; }

        public void PatchApplyWorker(string patchFilePath, string targetPath, string backupPath, Action<RTPatchState, RTPatchCallbackIDs, string, long, long> onState, Action<RTPatchErrorCodes> onEndStatus)
        {
            OnState = onState;
            OnEndStatus = onEndStatus;

            // Returns at once; the apply and the end-status call both run on the pool thread, so
            // every delegate call happens off the caller's thread.
            ThreadPool.QueueUserWorkItem(arg =>
            {
                var errorCode = RTPatchWrapper.RTPatchServerApply(patchFilePath, targetPath, backupPath, PatchFeedback, PatchCallBack);
                // The integer result is cast directly to RTPatchErrorCodes, so a value with no
                // named member passes through as a plain number.
                OnEndStatus?.Invoke((RTPatchErrorCodes)errorCode);
            });
        }

        /// <summary>
        /// Only state 0 is forwarded, as an Info message with no progress; other states are
        /// dropped.
        /// </summary>
        private void PatchCallBack(int state, string message)
        {
            if (state == 0)
            {
                OnState?.Invoke(RTPatchState.Info, RTPatchCallbackIDs.EXP_PATCH_NONE_CALLBACK, message, 0, 0);
            }
        }

        /// <summary>
        /// The handle argument is ignored; the two-argument overload does all the work.
        /// </summary>
        private int PatchFeedback(uint id, IntPtr param, ulong handle)
        {
            return PatchFeedback(id, param);
        }

        /// <summary>
        /// Always returns 0 to the engine whatever the id. msg and ansiMsg read param as text up front
        /// even for ids where param is not text.
        /// </summary>
        private int PatchFeedback(uint id, IntPtr param)
        {
            int result                      = 0;
            string msg                      = System.Runtime.InteropServices.Marshal.PtrToStringUni(param);
            string ansiMsg                  = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(param);
            string FileName                 = string.Empty;
            long progressValue              = 0;
            string[] msgParts               = new string[2];
            long progressTotal              = 0L;
            long progressCurrent            = 0L;
            long progressRelative           = 0L;

            // Ids with no case below fall through the switch and still return 0.
            var patchCallbackIds            = (RTPatchCallbackIDs)(int)id;

            switch (patchCallbackIds)
            {
                case RTPatchCallbackIDs.EXP_PATCH_WARNING_CALLBACK:
                    // For warnings and errors, param points to a zero-terminated array of
                    // wide-string pointers, and the first two entries are joined with " : ".
                    msgParts    = IntPtrToStringArray(param, 2);
                    msg         = msgParts[0] + " : " + msgParts[1];
                    OnState?.Invoke(RTPatchState.Warning, patchCallbackIds, msg, 0, 0);
                    break;
                case RTPatchCallbackIDs.EXP_PATCH_ERROR_CALLBACK:
                    msgParts    = IntPtrToStringArray(param, 2);
                    msg         = msgParts[0] + " : " + msgParts[1];
                    OnState?.Invoke(RTPatchState.Error, patchCallbackIds, msg, 0, 0);
                    break;
                case RTPatchCallbackIDs.EXP_PATCH_PROGRESS:
                    // The pointer-sized value at param packs two 32-bit counts: the high half
                    // becomes progressTotal and the low half progressCurrent.
                    long packedProgress = (long)System.Runtime.InteropServices.Marshal.ReadIntPtr(param);
                    progressTotal = (packedProgress >> 32) & 0xFFFFFFFF;
                    progressCurrent = packedProgress & 0xffffffff;
                    // Each count is multiplied by 100 and shifted right by 15, which divides by
                    // 32768; a raw 16384 gives 1638400 >> 15 = 50. The value from the high half
                    // goes to LocalProgress and the one from the low half to GlobalProgress.
                    progressRelative = (100 * progressTotal) >> 15;
                    progressValue = (100 * progressCurrent) >> 15;

                    // OnState runs only when at least one of the two scaled values changed; msg
                    // here is param read as a wide string.
                    if (progressValue != GlobalProgress || progressRelative != LocalProgress)
                    {
                        if (progressValue != GlobalProgress)
                        {
                            GlobalProgress = progressValue;
                        }
                        if (progressRelative != LocalProgress)
                        {
                            LocalProgress = progressRelative;
                        }

                        OnState?.Invoke(RTPatchState.Progress, patchCallbackIds, msg, GlobalProgress, LocalProgress);
                    }
                    break;
                case RTPatchCallbackIDs.EXP_PATCH_FILE_START:
                    FileName = System.Runtime.InteropServices.Marshal.PtrToStringUni(param);
                    // uint.MaxValue is above the largest scaled value, about 13.1 million from 100
                    // * 0xFFFFFFFF >> 15, so the first progress report for a new file always
                    // differs and is passed on.
                    LocalProgress = uint.MaxValue;
                    OnState?.Invoke(RTPatchState.Start, patchCallbackIds, FileName, 0, 0);
                    break;
                case RTPatchCallbackIDs.EXP_PATCH_FILE_FINISH:
                    OnState?.Invoke(RTPatchState.Finish, patchCallbackIds, FileName, 0, 0);
                    break;
                case RTPatchCallbackIDs.EXP_PATCH_INFO:
                    OnState?.Invoke(RTPatchState.Info, patchCallbackIds, msg, 0, 0);
                    break;
                case RTPatchCallbackIDs.EXP_PATCH_COMMENT:
                    FileName = System.Runtime.InteropServices.Marshal.PtrToStringUni(param);
                    OnState?.Invoke(RTPatchState.Info, patchCallbackIds, FileName, 0, 0);
                    break;
                case RTPatchCallbackIDs.EXP_PATCH_COPYRIGHT:
                    OnState?.Invoke(RTPatchState.Info, patchCallbackIds, msg, 0, 0);
                    break;
                case RTPatchCallbackIDs.EXP_PATCH_INVALID_PATCH_FILE:
                    OnState?.Invoke(RTPatchState.Error, patchCallbackIds, FileName, 0, 0);
                    break;
                case RTPatchCallbackIDs.EXP_PATCH_SYSTEM_PROMPT:
                    // The prompt text gets up to three wide strings from the pointer array
                    // appended, each after " : "; a missing entry adds only the separator.
                    msg = msg + "System Prompt ";
                    foreach (string promptPart in IntPtrToStringArray(param, 3))
                    {
                        msg = msg + " : " + promptPart;
                    }
                    OnState?.Invoke(RTPatchState.Info, patchCallbackIds, msg, 0, 0);
                    break;
                case RTPatchCallbackIDs.EXP_PATCH_DELAYED_PATCHING:
                    OnState?.Invoke(RTPatchState.Info, patchCallbackIds, "Delayed Patching", 0, 0);
                    break;
                case RTPatchCallbackIDs.EXP_PATCH_SEARCHING:
                    OnState?.Invoke(RTPatchState.Info, patchCallbackIds, "Searching for Systems to Update...", 0, 0);
                    break;
                case RTPatchCallbackIDs.EXP_PATCH_EXTENDED_HEADER:
                    OnState?.Invoke(RTPatchState.Info, patchCallbackIds, msg, 0, 0);
                    break;
                case RTPatchCallbackIDs.EXP_PATCH_FILE_MANIPULATION:
                    OnState?.Invoke(RTPatchState.Info, patchCallbackIds, msg, 0, 0);
                    break;
                case RTPatchCallbackIDs.EXP_PATCH_FILE_STATS:
                    OnState?.Invoke(RTPatchState.Info, patchCallbackIds, msg, 0, 0);
                    break;
                case RTPatchCallbackIDs.EXP_PATCH_PROGRESS_COMMIT:
                    OnState?.Invoke(RTPatchState.Info, patchCallbackIds, msg, 0, 0);
                    break;
                case RTPatchCallbackIDs.EXP_PATCH_UNDO_MARK:
                    OnState?.Invoke(RTPatchState.Info, patchCallbackIds, "Undo Mark..", 0, 0);
                    break;
                case RTPatchCallbackIDs.EXP_PATCH_NUM_ENTRIES:
                    // Here param points to a 32-bit count, which is passed in the global-progress
                    // argument.
                    int numEntries = System.Runtime.InteropServices.Marshal.ReadInt32(param);
                    OnState?.Invoke(RTPatchState.NumEntries, patchCallbackIds, msg, numEntries, 0);
                    break;
                case RTPatchCallbackIDs.EXP_PATCH_UNDOING_PATCH:
                    OnState?.Invoke(RTPatchState.Info, patchCallbackIds, "Undoing Patch..", 0, 0);
                    break;
            }

            return result;
        }

        /// <summary>
        /// Always returns count entries; those the engine did not pass, or that fail to read,
        /// stay null.
        /// </summary>
        public static string[] IntPtrToStringArray(IntPtr ptr, int count = 2)
        {
            string[] result = new string[count];

            if (ptr != IntPtr.Zero)
            {
                try
                {
                    // The array ends at its first null entry, which may come before count entries.
                    IntPtr[] pointArray = IntPtrToArray(ptr);

                    for (int i = 0; i < count && i < pointArray.Length; i++)
                    {
                        result[i] = System.Runtime.InteropServices.Marshal.PtrToStringUni(pointArray[i]);
                    }
                }
                catch (Exception)
                {
                }
            }

            return result;
        }

        /// <summary>
        /// Counts pointer-sized entries from ptr up to the first zero entry, then copies them into
        /// an array. The zero terminator is required, since the counting loop has no other bound.
        /// </summary>
        public static IntPtr[] IntPtrToArray(IntPtr ptr)
        {
            //64bit 8 byte 32bit 4byte
            int intPtrSize      = IntPtr.Size;
            int ptrArrayCount   = 0;

            while (System.Runtime.InteropServices.Marshal.ReadIntPtr(ptr, ptrArrayCount * intPtrSize) != IntPtr.Zero)
            {
                ptrArrayCount++;
            }

            // The second pass reads the same entries again into an array sized from the count.
            IntPtr[] pointArray = new IntPtr[ptrArrayCount];

            for (int i = 0; i < ptrArrayCount; i++)
            {
                pointArray[i] = System.Runtime.InteropServices.Marshal.ReadIntPtr(ptr, i * intPtrSize);
            }

            return pointArray;
        }
    }
}
