using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using RalleRa.Resources;

namespace RalleRa
{
    /// <summary>
    /// View model of the main window. The static paths are read before anything is logged, so
    /// they must not log themselves.
    /// </summary>
    public class MainWindowViewModel : ViewModelBase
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
                && !Retry(() => newLauncherPath.FileDelete()))
            {
                LogController.Error($"[CheckNewLauncherFile] {newLauncherPath} | Code : {ErrorCode.DeleteFileFailed.ToInt()}.{ErrorCode.DeleteFileFailed}");
            }
            return false;
        }

        public LauncherSettingData LauncherSettingData { get; }
        public ServerInfoData ServerInfoData { get; private set; }
        /// <summary>
        /// One entry a patcher page, in page order: the NX product first, then the installed and
        /// the searched games.
        /// </summary>
        public List<GameInfo> GameInfoList { get; } = new List<GameInfo>();
        /// <summary>
        /// The main window's game menu: one entry a GameInfoList entry, with its page index.
        /// </summary>
        public ObservableCollection<MenuItems> GameMenuList { get; } = new ObservableCollection<MenuItems>();
        /// <summary>
        /// Takes a LanguageType name ("KR") and makes that language the launcher's.
        /// </summary>
        public ICommand CultureCommand { get; }

        public MainWindowViewModel(MainWindow window, System.Windows.Forms.NotifyIcon notifyIcon)
        {
            LauncherSettingData = LauncherSettingData.LoadData(LaunchSettingDataPath);
            CultureCommand = new DelegateCommand(SetCulture);
            ApplyCulture(LauncherSettingData.SelectLanguage);
        }

        private void SetCulture(object parameter)
        {
            LauncherSettingData.SelectLanguage = EnumHelper.GetDescription(Enum.Parse<LanguageType>((string)parameter));
            LauncherSettingData.SaveData(LaunchSettingDataPath);
            Properties.Settings.Default.Language = LauncherSettingData.SelectLanguage;
            Properties.Settings.Default.Save();
            ApplyCulture(LauncherSettingData.SelectLanguage);
            LogInfo($"[MainWindowViewModel] SetCulture {LauncherSettingData.SelectLanguage}");
        }

        private static void ApplyCulture(string culture)
        {
            var currentCulture = new CultureInfo(culture.Replace('_', '-'));
            Thread.CurrentThread.CurrentCulture = currentCulture;
            Thread.CurrentThread.CurrentUICulture = currentCulture;
            LangStr.Culture = currentCulture;
        }

        /// <summary>
        /// Loads the server list beside the launcher (shutting down without it) and finds the
        /// games to show.
        /// </summary>
        public void WindowLoaded()
        {
            string serverInfoPath = LauncherDir + "\\ServerInfo.gfz";
            ServerInfoData = ServerInfoData.LoadData<ServerInfoData>(serverInfoPath);
            if (ServerInfoData == null)
            {
                ErrorCode errorCode = ErrorCode.NotFindServerInfoFile;
                LogError($"[MainWindowViewModel] {serverInfoPath} | Code : {(int)errorCode}.{errorCode}");
                MessageBoxExtension.Error(errorCode.ToString(), (int)errorCode, serverInfoPath);
                Application.Current?.Shutdown();
                return;
            }

            GameInfoList.Clear();
            GameMenuList.Clear();
            bool isStartUpdate = LauncherSettingData.IsStartUpdate;

            // The NX product of LauncherConfig lives beside the launcher; it is listed even before
            // it is installed, so its page can restore it from the backup.
            var launcherConfig = new LauncherConfig();
            string clientRoot = LauncherDir + "\\" + BasePath.ClientRootFolderName;
            var clientInfo = new GameInfo(clientRoot, launcherConfig.Server, clientRoot, clientRoot + "\\" + BasePath.ClientFileName, isStartUpdate);
            clientInfo.GameType = EnumHelper.GetGameType(launcherConfig.GameType);
            AddGameInfo(clientInfo);

            foreach (var gameRegistry in RegisterHelper.GetGameRegistry(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall", "DisplayName", "RalleRa", msg => LogWarning($"[MainWindowViewModel] GetGameRegistry : {msg}")))
            {
                gameRegistry.GameBinPath = gameRegistry.InstallLocation + "\\Bin64";
                if (!gameRegistry.GameBinPath.DirectoryExists()) gameRegistry.GameBinPath = gameRegistry.InstallLocation + "\\Bin32";
                if (!gameRegistry.GameBinPath.DirectoryExists()) continue;
                gameRegistry.GameFileFullPath = Directory.GetFiles(gameRegistry.GameBinPath, "*.exe").FirstOrDefault() ?? string.Empty;
                AddGameInfo(new GameInfo(gameRegistry, isStartUpdate));
            }

            if (LauncherSettingData.IsGameSearch && LauncherSettingData.GameRoot.DirectoryExists())
            {
                foreach (var binName in new[] { "Bin64", "Bin32" })
                {
                    foreach (var binPath in Directory.GetDirectories(LauncherSettingData.GameRoot, binName, new EnumerationOptions { RecurseSubdirectories = true }))
                    {
                        string exePath = Directory.GetFiles(binPath, "*.exe").FirstOrDefault(file => EnumHelper.GetGameType(file) != GameType.None);
                        if (exePath != null) AddGameInfo(new GameInfo(Path.GetDirectoryName(binPath), binPath, exePath, isStartUpdate));
                    }
                }
            }
        }

        /// <summary>
        /// Skips unknown games and a game already listed from the same install folder.
        /// </summary>
        private void AddGameInfo(GameInfo gameInfo)
        {
            if (gameInfo.GameType == GameType.None) return;
            if (GameInfoList.Any(info => string.Equals(info.InstallLocation, gameInfo.InstallLocation, StringComparison.OrdinalIgnoreCase))) return;

            LogInfo($"[MainWindowViewModel] Game {gameInfo.GameType} / {gameInfo.Country} / {gameInfo.GameFileFullPath}");
            GameMenuList.Add(new MenuItems(GameInfoList.Count, $"{EnumHelper.GetDescription(gameInfo.GameType)} ({gameInfo.Country})", string.Empty, 0));
            GameInfoList.Add(gameInfo);
        }

        public void WindowClosing()
        {
            LauncherSettingData.SaveData(LaunchSettingDataPath);
        }

        public void RestartLauncher(string path)
        {
            try
            {
                LogInfo($"[MainWindowViewModel] RestartLauncher {path}");
                Process.Start(new ProcessStartInfo(path) { UseShellExecute = true, WorkingDirectory = LauncherDir });
                Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                ErrorCode errorCode = ErrorCode.RestartLauncherException;
                LogError($"[MainWindowViewModel] RestartLauncher {path} : {ex.Message} | Code : {(int)errorCode}.{errorCode}");
                MessageBoxExtension.Error(ex.Message, (int)errorCode, path);
            }
        }

        /// <summary>
        /// Starts the game in its own folder with the arguments joined by spaces.
        /// </summary>
        public void GameStart(Page page, string file, string[] args)
        {
            string arguments = string.Join(" ", args);
            try
            {
                Process.Start(new ProcessStartInfo(file, arguments) { WorkingDirectory = Path.GetDirectoryName(file) });
                LogInfo($"[MainWindowViewModel] GameStart {file} {arguments}");
            }
            catch (Exception ex)
            {
                LogError($"[MainWindowViewModel] GameStart {file} {arguments} : {ex.Message}");
                MessageBoxExtension.Error($"{ex.Message}\n{file}");
            }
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
