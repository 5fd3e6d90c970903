/*
 * Writes timestamped text lines to per-session log files in a Logs folder under the launcher
 * directory. Initialize prunes old files, stamps the session time once and builds the file name.
 * Every level method funnels through Show into WriteFile, which initializes on demand if no name
 * has been set yet. The session stamp is shared, so a named side file written later carries the
 * same stamp as the main log, and all appends are serialized with one static lock.
 */
using System;
using System.IO;
using System.Windows;

namespace RalleRa;

public class LogController
{
    static object Locker = new object();
    public static string LogDirectory { get; } = MainWindowViewModel.LauncherDir + @"\Logs";

    private static string LogFileName { get; set; }
    private static DateTime LogTime { get; set; }
    /// <summary>
    /// Builds the stamp as a four-digit year, two-digit month and day, an underscore, then
    /// two-digit hour, minute and second, so file names sort by session start.
    /// </summary>
    private static string LogTimeStr => $"{LogTime.Year:D4}{LogTime.Month:D2}{LogTime.Day:D2}_{LogTime.Hour:D2}{LogTime.Minute:D2}{LogTime.Second:D2}";
    /// <summary>
    /// 로깅 시작 파일명 생성
    /// </summary>
    /// <param name="fileName">추가할 파일 명</param>
    /// <returns></returns>
    public static bool Initialize(string fileName = "")
    {
        // Pruning runs before the new name is set; it passes the 90-day default to
        // FileExtension.FileDeleteByDay and does nothing when the folder does not exist yet.
        DeleteLogFile();

        LogTime = DateTime.Now;
        string logFileName = $"[Launcher] {LogTimeStr}";

        if (string.IsNullOrEmpty(fileName) == true)
        {
            LogFileName = logFileName + ".log";
        }
        else
        {
            // With fileName "Patch" the name becomes "[Launcher] <stamp>_Patch.log".
            LogFileName = logFileName + @"_" + fileName + ".log";
        }

        // The folder is only created when the file is missing, since an existing file implies the
        // folder exists.
        if (FileExtension.FileExists(LogDirectory + @"\" + LogFileName) == false)
        {
            DirectoryExtension.CreateDirectory(LogDirectory);
        }

        // LogFileName is already set by this point, so this write does not re-enter Initialize
        // through WriteFile.
        Show("LogController Initialize");
        return true;
    }

    static bool DeleteLogFile(int day = 90)
    {
        if (DirectoryExtension.DirectoryExists(LogDirectory) == false)
        {
            return true;
        }

        return FileExtension.FileDeleteByDay(LogDirectory, day);
    }

    static void WriteFile(string msg, string fileName = "")
    {
        if (string.IsNullOrEmpty(LogFileName))
        {
            Initialize();
        }

        string file = LogDirectory + @"\" + LogFileName;

        // A named file reuses the session stamp rather than the current time, so it pairs with the
        // main log, and it leaves LogFileName unchanged.
        if (string.IsNullOrEmpty(fileName) == false)
        {
            var logFileName = $"[Launcher] {LogTimeStr}";
            file = LogDirectory + @"\" + logFileName + @"_" + fileName + ".log";
        }

        var logMessage = $"[{DateTime.Now:yyyy-MM-dd HH:mm:ss}] {msg}";

        try
        {
            // The static lock keeps appends from different threads from interleaving; AppendText
            // creates the file when it is absent.
            lock (Locker)
            {
                using (StreamWriter sw = File.AppendText(file))
                {
                    sw.WriteLine(logMessage);
                }
            }
        }
        catch (Exception ex)
        {
            // Write failures are shown to the user and printed to the console, then swallowed, so
            // callers never see the exception.
            MessageBoxExtension.Error(ex.Message);
            Console.WriteLine("[Exception] [WriteFile] " + ex.Message);
        }
    }

    #region [ traceConsoleFile ]

    public static void Show(string msg, params object[] args)
    {
        Show(LogState.Show, msg, args);
    }
    public static void Info(string message, params object[] args)
    {
        Show(LogState.Info, message, args);
    }
    public static void Warning(string msg, params object[] args)
    {
        Show(LogState.Warning, msg, args);
    }
    public static void Error(string msg, params object[] args)
    {
        Show(LogState.Error, msg, args);
    }
    public static void Exception(string msg, params object[] args)
    {
        Show(LogState.Exception, msg, args);
    }
    public static void Show(LogState logState, string msg, params object[] args)
    {
        // A Warning entry ends up as "[yyyy-MM-dd HH:mm:ss] [Warning] : text" in the file.
        WriteFile($"[{logState}] : {msg.Format(args)}");
    }
    public static void Show(string fileName, LogState logState, string msg, params object[] args)
    {
        WriteFile($"[{logState}] : {msg.Format(args)}", fileName);
    }
    #endregion
}
