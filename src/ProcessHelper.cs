/*
 * Finds, starts and stops processes by name and runs single shell commands. Programs are started
 * through the shell with the runas verb and can report their exit through a callback. ProcessCmd
 * feeds one command to a hidden cmd.exe and hands back its output and error text. Name lookups use
 * process names without extension. Two helpers build or search command-line argument text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

namespace RalleRa;

public static class ProcessHelper
{
    /// <summary>
    /// The current process is among the matches, so more than one means another instance with the
    /// same name is running.
    /// </summary>
    public static bool IsAlreadyRunning()
    {
        var curProcess = System.Diagnostics.Process.GetCurrentProcess();
        var procList = System.Diagnostics.Process.GetProcessesByName(curProcess.ProcessName.ToUpper());
        if (procList.Length > 1)
        {
            return true;
        }

        return false;
    }

    public static bool FindProcess(string name)
    {
        var processes = System.Diagnostics.Process.GetProcessesByName(name);
        if (processes != null && processes.Length > 0)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Kills every process with that name, logging each one first.
    /// </summary>
    public static void KillProcess(string name)
    {
        var processes = System.Diagnostics.Process.GetProcessesByName(name);
        foreach (var process in processes)
        {
            LogController.Info("Process Kill : " + process.ProcessName);
            process.Kill();
        }
    }

    /// <summary>
    /// Polls once per second, up to 100 tries (about 100 seconds), for the process to appear, and
    /// returns quietly if it never does. If one is already running there is no wait. Only the first
    /// match is killed.
    /// </summary>
    public static void KillProcessWait(string name)
    {
        var processes = System.Diagnostics.Process.GetProcessesByName(name);
        int timeOutCount = 100;
        while (processes.Length < 1)
        {
            processes = System.Diagnostics.Process.GetProcessesByName(name);
            Thread.Sleep(1000);
            if (--timeOutCount <= 0)
            {
                return;
            }
        }

        LogController.Info("Process Kill : " + processes[0].ProcessName);
        processes[0].Kill();
    }

    public static void CheckProcessRun(string filePath, Action onExited, Action<string> onFailed, bool isExited = true)
    {
        var name = FileExtension.GetFileNameWithoutExtension(filePath);
        // Nothing is started while a process with the file's name (without extension) is already
        // running.
        if (FindProcess(name))
        {
            onFailed?.Invoke("Find Process: " + filePath);
            return;
        }

        Process(filePath, onExited, onFailed, isExited);
    }

    /// <summary>
    /// Shell execution with the runas verb asks Windows to start the file elevated; a declined
    /// prompt throws Win32Exception, which reaches onFailed. When isExited is true, the Exited
    /// event calls onExited after the program ends, on a thread-pool thread. Otherwise no exit is
    /// reported.
    /// </summary>
    public static void Process(string filePath, Action onExited, Action<string> onFailed, bool isExited = true)
    {
        try
        {
            if (!filePath.FileExists())
            {
                onFailed?.Invoke("Not Find File : " + filePath);
                return;
            }

            System.Diagnostics.Process process = new System.Diagnostics.Process();
            process.StartInfo = new ProcessStartInfo { FileName = filePath, UseShellExecute = true };
            process.StartInfo.Verb = "runas"; // admin 권한으로 실행
            process.EnableRaisingEvents = isExited;
            if (isExited)
            {
                process.Exited += (sender, eventArgs) => { onExited?.Invoke(); };
            }

            process.Start();
        }
        catch (System.ComponentModel.Win32Exception win32E)
        {
            onFailed?.Invoke(win32E.Message);
        }
        catch (Exception ex)
        {
            onFailed?.Invoke(ex.Message);
        }
    }

    /// <summary>
    /// Returns false only when starting or talking to cmd throws; a failing command still returns
    /// true, with its message in onError. Each callback runs on the calling thread after cmd exits,
    /// and only when its text is non-empty.
    /// </summary>
    public static bool ProcessCmd(string command, Action<string> onResult, Action<string> onError)
    {
        try
        {
            var proc = new System.Diagnostics.Process();
            proc.EnableRaisingEvents = false;
            proc.StartInfo = new ProcessStartInfo
            {
                CreateNoWindow = true,   // Process 창을 띄우지 않음
                FileName = "cmd.exe",
                UseShellExecute = false,
                RedirectStandardInput = true,    // 표준 입력 (Command)
                RedirectStandardOutput = true,   // 표준 출력
                RedirectStandardError = true     // 표준 에러
            };

            proc.Start();

            // Closing stdin after the command makes cmd exit once the command finishes. Stderr is
            // read in the background while stdout is read, so neither pipe can fill and block cmd.
            proc.StandardInput.Write(command + Environment.NewLine);
            proc.StandardInput.Close();
            var errorTask = proc.StandardError.ReadToEndAsync();
            var outputResult = proc.StandardOutput.ReadToEnd();
            var errorResult = errorTask.Result;
            proc.WaitForExit();
            proc.Close();

            if (!string.IsNullOrEmpty(outputResult))
            {
                onResult?.Invoke(outputResult);
            }

            if (!string.IsNullOrEmpty(errorResult))
            {
                onError?.Invoke(errorResult);
            }
        }
        catch
        {
            return false;
        }

        return true;
    }

    private enum CmdShowType
    {
        SW_HIDE = 0,
        SW_SHOWNORMAL = 1,
        SW_SHOWMINIMIZED = 2,
        SW_SHOWMAXIMIZED = 3,
        SW_SHOWNOACTIVATE = 4,
        SW_SHOW = 5,
        SW_MINIMIZE = 6,
        SW_SHOWMINNOACTIVE = 7,
        SW_SHOWNA = 8,
        SW_RESTORE = 9,
        SW_SHOWDEFAULT = 10,
        SW_FORCEMINIMIZE = 11
    }

    /// <summary>
    /// Wraps each argument in single quotes and writes an embedded quote as '"'"', the POSIX shell
    /// way to close, add a double-quoted quote and reopen. Example: it's becomes 'it'"'"'s', and
    /// the arguments a and b give 'a' 'b'.
    /// </summary>
    public static string MakeArguments(IEnumerable<string> args)
    {
        return string.Join(" ", args.Select(arg =>
        {
            if (arg.Contains('\''))
            {
                arg = arg.Replace("'", "'\"'\"'");
            }
            arg = "'" + arg + "'";

            return arg;
        }));
    }

    /// <summary>
    /// Returns the first argument containing key anywhere, ignoring case, or an empty string; e.g.
    /// key "mode" matches "--Mode=fast".
    /// </summary>
    public static string FindArgument(this string[] args, string key)
    {
        foreach (var arg in args)
        {
            if (arg.ToLower().Contains(key.ToLower()))
            {
                return arg;
            }
        }

        return string.Empty;
    }
}
