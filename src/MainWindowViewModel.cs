using System;
using System.Diagnostics;
using System.Threading;

namespace RalleRa
{
    /// <summary>
    /// View model of the main window. The static paths are read before anything is logged, so
    /// they must not log themselves.
    /// </summary>
    public class MainWindowViewModel
    {
        /// <summary>
        /// The running launcher's folder, with no trailing separator.
        /// </summary>
        public static string LauncherDir { get; } = AppContext.BaseDirectory.TrimEnd('\\', '/');
        public static string ProcessExePath => Environment.ProcessPath;
        public static string LauncherExePath => LauncherDir + "\\" + BasePath.LauncherFileName;
        public static string LaunchSettingDataPath => LauncherDir + "\\LauncherSetting.dat";

        /// <summary>
        /// Ends a self-update. NewLauncherDownload saves the server's launcher beside this one and
        /// LauncherRestart starts it: run from there (exePath is not launcherPath), the new copy
        /// replaces launcherPath with itself, starts it, shuts down and returns true. Run as
        /// launcherPath, it deletes that leftover copy and returns false.
        /// </summary>
        public static bool CheckNewLauncherFile(string exePath, string launcherPath)
        {
            if (!string.Equals(exePath, launcherPath, StringComparison.OrdinalIgnoreCase))
            {
                // The old launcher may still be exiting, so its file stays locked for a moment.
                if (!Retry(() => exePath.FileCopy(launcherPath, true)))
                {
                    LogController.Error($"[CheckNewLauncherFile] Copy Failed : {exePath} -> {launcherPath}");
                    return false;
                }

                LogController.Info($"[CheckNewLauncherFile] Updated : {exePath} -> {launcherPath}");
                Process.Start(new ProcessStartInfo(launcherPath) { UseShellExecute = true, WorkingDirectory = LauncherDir });
                System.Windows.Application.Current?.Shutdown();
                return true;
            }

            string newLauncherName = Properties.Settings.Default.NewLauncherName;
            string newLauncherPath = LauncherDir + "\\" + newLauncherName;
            if (!string.IsNullOrEmpty(newLauncherName) && !string.Equals(newLauncherPath, launcherPath, StringComparison.OrdinalIgnoreCase)
                && newLauncherPath.FileExists() && !Retry(() => newLauncherPath.FileDelete()))
            {
                LogController.Error($"[CheckNewLauncherFile] {newLauncherPath} | Code : {ErrorCode.DeleteFileFailed.ToInt()}.{ErrorCode.DeleteFileFailed}");
            }
            return false;
        }

        /// <summary>
        /// Tries action up to ten times, half a second apart, until it succeeds.
        /// </summary>
        private static bool Retry(Func<bool> action)
        {
            for (int i = 0; i < 10; i++)
            {
                if (action()) return true;
                Thread.Sleep(500);
            }
            return false;
        }
    }
}
