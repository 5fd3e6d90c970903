/*
 * Runs an RTPatch apply on a thread-pool thread and turns the engine's progress callbacks into
 * calls on the caller's delegates. PatchApplyWorker stores the four callbacks on the instance,
 * then queues PatchApply, whose result goes to onEndStatus. During the apply the engine calls
 * PatchProgressFeedback with an event id and a pointer that holds either text or an integer. The
 * stored callbacks are shared instance state, so a second PatchApplyWorker call on the same object
 * replaces the callbacks of a run still in progress.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;


namespace RalleRa;

public class PatchController
{
    private Action<uint> OnEndStatus { get; set; }
    private Action<int>? OnApplyFileCount { get; set; }
    private Action<string, int>? OnProgress { get; set; }
    private Action<LogState, int, string>? OnLog { get; set; }

    // One empty ANSI string answers every event; the engine reads it after the callback returns,
    // so it is allocated once and kept for the life of the process.
    private static readonly nint EmptyAnsiAnswer = Marshal.StringToCoTaskMemAnsi("");

    public void PatchApplyWorker(
        string path
        , string localpath
        , bool waitFlag
        , Action<uint> onEndStatus
        , Action<int>? onApplyFileCount
        , Action<string, int>? onProgress
        , Action<LogState, int, string>? onLog
        )
    {
        // Callbacks are stored before queuing so PatchProgressFeedback can reach them while the
        // engine runs.
        OnEndStatus = onEndStatus;
        OnApplyFileCount = onApplyFileCount;
        OnProgress = onProgress;
        OnLog = onLog;

        ThreadPool.QueueUserWorkItem(delegate (object? arg)
        {
            // Both paths are wrapped in quotes so paths containing spaces stay single arguments on
            // the command line.
            var applyResult = PatchApply($"\"{path}\" \"{localpath}\" /u", waitFlag);
            // onEndStatus runs on the pool thread, not on the thread that called PatchApplyWorker.
            OnEndStatus?.Invoke(applyResult);
        });
    }

    public uint PatchApply(string cmdLine, bool waitFlag = true)
    {
        // Every apply, including direct calls that bypass the worker, waits one second before the
        // engine starts.
        Thread.Sleep(1000);

        // PatchProgressFeedback is handed to the engine as the callback for each event of this
        // run.
        return RTPatch.RTPatchApply32(cmdLine, PatchProgressFeedback, waitFlag);
    }

    nint PatchProgressFeedback(uint uid, nint param)
    {
        var id = (int)uid;

        bool toggleRetZero = false;

        // The pointer is read as ANSI text for every event; the percent and file-count cases
        // ignore this text and read an integer from the same pointer instead.
        var msg = Marshal.PtrToStringAnsi(param);

        if (String.IsNullOrEmpty(msg) == false)
        {
            // Only line feeds are removed, so each message logs on one line; carriage returns
            // stay.
            msg = msg.Replace("\n", string.Empty);
        }

        switch (uid)
        {
            // Warning and error message records are forwarded only when they carry text; empty
            // ones are dropped.
            case (uint)RTPatch.UID_ERR_WARN_MSG_RECORD:
                {
                    if (String.IsNullOrEmpty(msg) == false)
                    {
                        OnLog?.Invoke(LogState.Warning, id, msg);
                    }
                }
                break;
            case (uint)RTPatch.UID_ERR_WARN_STRING_NOT_FOUND:
                {
                    if (String.IsNullOrEmpty(msg) == false)
                    {
                        OnLog?.Invoke(LogState.Warning, id, msg);
                    }
                }
                break;
            case (uint)RTPatch.UID_ERR_FATAL_MSG_RECORD:
                {
                    if (String.IsNullOrEmpty(msg) == false)
                    {
                        OnLog?.Invoke(LogState.Error, id, msg);
                    }
                }
                break;
            case (uint)RTPatch.UID_ERR_FATAL_MALLOC_FAILED:
                {
                    if (String.IsNullOrEmpty(msg) == false)
                    {
                        OnLog?.Invoke(LogState.Error, id, msg);
                    }
                }
                break;
            case (uint)RTPatch.UID_PATCH_PERCENT:
                {
                    // The value is rescaled from 0..32767 to 0..100: 16384 gives 1638400 / 32767 =
                    // 50, and 32767 gives 100. Zero and negative values pass through unscaled.
                    var percent = Marshal.ReadInt32(param);
                    if (percent > 0)
                    {
                        percent = (percent * 100) / 32767;
                    }
                    // OnProgress carries either a percent with an empty name, as here, or a file
                    // name with -1 as the percent from the file-start case.
                    OnProgress?.Invoke(string.Empty, percent);
                }
                break;
            case (uint)RTPatch.UID_PATCH_APPLY_FILE_COUNT:
                {
                    var count = Marshal.ReadInt32(param);
                    OnApplyFileCount?.Invoke(count);
                }
                break;
            case (uint)RTPatch.UID_PATCH_FILE_START:
                {
                    // Passing -1 marks this as a file-name update with no percent value.
                    OnProgress?.Invoke(msg, -1);
                    OnLog?.Invoke(LogState.Info, id, "[Begin] File Name : " + msg);
                }
                break;
            case (uint)RTPatch.UID_PATCH_FILE_END:
                {
                    OnLog?.Invoke(LogState.Info, id, "[End Patch] " + msg);
                }
                break;
            case (uint)RTPatch.UID_USER_MSG_PATCH_COMPLETE:
                {
                    if (String.IsNullOrEmpty(msg) == false)
                    {
                        OnLog?.Invoke(LogState.Info, id, msg);
                    }
                }
                break;
            case (uint)RTPatch.UID_USER_MSG_PATCH_COMPLETE_SELF_UPDATE:
                {
                    if (String.IsNullOrEmpty(msg) == false)
                    {
                        OnLog?.Invoke(LogState.Info, id, msg);
                    }
                }
                break;
            case (uint)RTPatch.UID_PATCH_FILE_COMMENT:
                {
                    OnLog?.Invoke(LogState.Info, id, "Patch File Comment " + msg);
                }
                break;
            // Invalid-file notices are dropped without logging.
            case (uint)RTPatch.UID_PATCH_FILE_INVALID:
                break;
            // Both additional-software and additional-information warnings are logged at Error
            // level, not Warning.
            case (uint)RTPatch.UID_ERR_WARN_ADDITIONAL_SOFTWARE:
                {
                    if (String.IsNullOrEmpty(msg) == false)
                    {
                        OnLog?.Invoke(LogState.Error, id, msg);
                    }
                }
                break;
            case (uint)RTPatch.UID_ERR_WARN_ADDITIONAL_INFORMATION:
                {
                    if (String.IsNullOrEmpty(msg) == false)
                    {
                        OnLog?.Invoke(LogState.Error, id, msg);
                    }
                }
                break;
            case (uint)RTPatch.UID_USER_ENTER_PASSWORD:
                {
                    OnLog?.Invoke(LogState.Warning, id, "Password Dialog " + msg);
                }
                break;
            case (uint)RTPatch.UID_USER_INVALID_PASSWORD:
                {
                    OnLog?.Invoke(LogState.Warning, id, "Invalid Password Alert " + msg);
                }
                break;
            case (uint)RTPatch.UID_USER_SWITCH_DISK:
                OnLog?.Invoke(LogState.Warning, id, "Disk Change Dialog " + msg);
                // The disk-switch event is the only one answered with a null pointer; every other
                // event gets the shared empty string.
                toggleRetZero = true;
                break;
            case (uint)RTPatch.UID_USER_BAD_PATCH_DISK:
                {
                    OnLog?.Invoke(LogState.Warning, id, "Invalid patch disk was inserted.\nPlease insert the correct disk. " + msg);
                }
                break;
            case (uint)RTPatch.UID_USER_CONFIRMATION_DIALOG:
                {
                    OnLog?.Invoke(LogState.Warning, id, "Confirmation Dialog. " + msg);
                }
                break;
            case (uint)RTPatch.UID_USER_LOCATION_DIALOG:
                {
                    OnLog?.Invoke(LogState.Warning, id, "Location Dialog. " + msg);
                }
                break;
            case 21:
                break;
            case (uint)RTPatch.UID_USER_STARTING_SYSTEM_SEARCH:
                {
                    OnLog?.Invoke(LogState.Warning, id, "Searching for Systems to Update.... " + msg);
                }
                break;
            // Any unlisted id is logged as Info with its raw text, which is null when the pointer
            // is zero.
            default:
                {
                    OnLog?.Invoke(LogState.Info, id, msg);
                }
                break;
        }

        if (toggleRetZero == true)
            return IntPtr.Zero;

        return EmptyAnsiAnswer;
    }
}
