/*
 * Runs a game patcher page as a queued state machine. Each PatchState step is wrapped in a
 * PatchProcess and put on PatchProcessQueue. A one-second DispatcherTimer, started from
 * Page_Loaded, takes one entry per tick and hands it to Update. Update runs that step, and the
 * step, or the download, CRC, copy, delete or patch-apply worker it starts, enqueues the next
 * PatchProcess from its callbacks, so control moves as a chain of queued states rather than nested
 * calls. The main path fetches patch info, checks for a newer launcher, then downloads, verifies
 * and applies each pending regular or CC version before the game launch; side paths cover recovery
 * patches, background downloads and a backup restore point for TVNX and later game types.
 * PatcherData, GameSettingData, TotalDownloadCount, the background counters and one shared
 * Stopwatch are read and written across steps, so the order in which the queue delivers states
 * matters.
 */
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using System.Reflection;
using System.Windows.Controls;
using System.Net;
using System.Collections.Generic;

namespace RalleRa
{
    /// <summary>
    /// View model behind the patcher page: every public label, progress and mode property raises
    /// change notification through SetProperty so bindings follow each step of the queue, and all
    /// patch work funnels through Update.
    /// </summary>
    public class PatcherPageViewModel : ViewModelBase
    {
        #region Constant
        #endregion

        #region Variable

        private string languageLabel = string.Empty;
        private string stateLabel = string.Empty;
        private string totalLabel = string.Empty;
        private string currentLabel = string.Empty;
        /// <summary>
        /// StateProgress is the 0–100 share of versions already handled in the current loop;
        /// TotalProgress and CurrentProgress are fed from download percentages, copy or delete
        /// counts and patch-apply progress, depending on the step.
        /// </summary>
        private float stateProgress = 0;
        private float totalProgress = 0;
        private float currentProgress = 0;

        private string gameLabel = string.Empty;
        private string versionLabel = string.Empty;
        private string backupVersionLabel = string.Empty;

        /// <summary>
        /// Mode flags for the page; SetPatcher puts the view model into patcher mode by clearing
        /// IsLauncher and setting IsPatcher.
        /// </summary>
        private bool isPatcher = false;
        private bool isLauncher = false;

        /// <summary>
        /// Supplies the selected language index, the server type used for TVNX and later games, and
        /// BackupPath, the root under which the restore-point steps keep the backup client, its
        /// version file and free-space checks.
        /// </summary>
        public LauncherConfig LauncherConfig = new LauncherConfig("");
        #endregion

        #region Property
        /// <summary>
        /// FIFO of pending steps. TimerTick takes at most one entry per timer interval, so a state
        /// enqueued now runs no earlier than the next tick, and steps that enqueue two states run
        /// them on consecutive ticks in the order added.
        /// </summary>
        private Queue<PatchProcess> PatchProcessQueue { get; set; } = new Queue<PatchProcess>();

        public string LanguageLabel
        {
            get => languageLabel;
            set
            {
                SetProperty(ref languageLabel, value);
            }
        }
        public string StateLabel
        {
            get => stateLabel;
            set
            {
                SetProperty(ref stateLabel, value);
            }
        }
        public string TotalLabel
        {
            get => totalLabel;
            set
            {
                SetProperty(ref totalLabel, value);
            }
        }
        public string CurrentLabel
        {
            get => currentLabel;
            set
            {
                SetProperty(ref currentLabel, value);
            }
        }
        public float StateProgress
        {
            get => stateProgress;
            set
            {
                SetProperty(ref stateProgress, value);
            }
        }
        public float TotalProgress
        {
            get => totalProgress;
            set
            {
                SetProperty(ref totalProgress, value);
            }
        }
        public float CurrentProgress
        {
            get => currentProgress;
            set
            {
                SetProperty(ref currentProgress, value);
            }
        }

        public string GameLabel
        {
            get => gameLabel;
            set
            {
                SetProperty(ref gameLabel, value);
            }
        }
        public string VersionLabel
        {
            get => versionLabel;
            set
            {
                SetProperty(ref versionLabel, value);
            }
        }
        public string BackupVersionLabel
        {
            get => backupVersionLabel;
            set
            {
                SetProperty(ref backupVersionLabel, value);
            }
        }
        public bool IsPatcher
        {
            get => isPatcher;
            set
            {
                SetProperty(ref isPatcher, value);
            }
        }
        public bool IsLauncher
        {
            get => isLauncher;
            set
            {
                SetProperty(ref isLauncher, value);
            }
        }

        /// <summary>
        /// Set from GameInfo.GameBinPath in the constructor; the two paths below are built by
        /// appending a backslash and a file name to it, so they are only meaningful once this is
        /// set.
        /// </summary>
        public string LocalGameBinDir { get; set; } = string.Empty;
        public string LocalGameSettingDataPath
        {
            get => LocalGameBinDir + @"\GameSetting.dat";
        }
        public string LocalRequiredInstallerDataPath
        {
            get => LocalGameBinDir + @"\RequiredInstaller.dat";
        }
        /// <summary>
        /// Cached in the constructor with an as-cast, so it is null if the application's main
        /// window is not a MainWindow; later steps read launcher settings from it and toggle its
        /// exit button.
        /// </summary>
        private MainWindow MainWindow { get; set; } = null;

        /// <summary>
        /// Number of versions pending when a download loop starts; each size step computes
        /// StateProgress as the share of that count already done.
        /// </summary>
        private int TotalDownloadCount { get; set; } = 0;
        /// <summary>
        /// Base CC version for the background CC download; it is set from the local CC version when
        /// that loop is entered and raised by one after each file is verified, and it is passed to
        /// the count and next-entry lookups.
        /// </summary>
        private int BackGroundDownloadCCVersion { get; set; } = 0;
        /// <summary>
        /// True while a background download chain is fetching a file; CheckBackGroundDownload
        /// returns immediately while it is set, so only one background transfer runs at a time.
        /// </summary>
        private bool IsBackGroundDownload { get; set; } = false;
        /// <summary>
        /// Offset added to the current version by GetNextPatchFile to name the next background
        /// file; it is raised after each background file is found complete or finishes downloading.
        /// </summary>
        private int BackGroundDownloadCount { get; set; } = 1;
        private int DownloadTryCount { get; set; } = 1;
        /// <summary>
        /// Name of the file the 64-bit patch applier last reported as started; Progress updates
        /// show it in CurrentLabel.
        /// </summary>
        private string ApplyFile { get; set; } = string.Empty;
        #endregion

        #region Command

        #region Language
        /// <summary>
        /// Backing field for the lazily created command; the first read of LanguageCommand creates
        /// the DelegateCommand and later reads reuse it.
        /// </summary>
        private ICommand? languageCommand { get; set; } = null;
        public ICommand LanguageCommand => languageCommand ?? (languageCommand = new DelegateCommand(SetLanguage));
        /// <summary>
        /// Expects a GameLanguage as the command parameter. It updates the label, saves the chosen
        /// index to the settings file, then switches the current culture, both thread cultures and
        /// the default culture for new threads to the language that index maps to, and finally
        /// mirrors the index into LauncherConfig.
        /// </summary>
        private void SetLanguage(object parameter)
        {
            GameLanguage gameLanguage = parameter as GameLanguage;
            LanguageLabel = EnumHelper.GetLanguageText(gameLanguage.Language);

            this.GameSettingData.SelectLanguageIndex = gameLanguage.Index;
            // The choice is written to disk before the culture switch, so the selected index
            // survives even if building the CultureInfo from the mapped name fails.
            RalleRa.GameSettingData.SaveData(GameSettingData, LocalGameSettingDataPath);
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo(this.GameSettingData.GetGameLanguage(gameLanguage.Index));
            System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CurrentCulture;
            System.Threading.Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.CurrentCulture;
            System.Globalization.CultureInfo.DefaultThreadCurrentCulture = System.Globalization.CultureInfo.CurrentCulture;
            LogInfo($"PatcherPageViewModel.SetLanguage {gameLanguage.Language}");

            this.LauncherConfig.Language = this.GameSettingData.SelectLanguageIndex;
        }
        #endregion

        #region Patch Start

        private ICommand? patchStartCommand { get; set; } = null;
        /// <summary>
        /// Lazily creates the start command. Running it tells the page to leave launcher mode, then
        /// queues StartPatch for the next timer tick rather than running it inline.
        /// </summary>
        public ICommand PatchStartCommand => patchStartCommand ?? (patchStartCommand = new DelegateCommand(StartPatch));
        private void StartPatch(object parameter)
        {
            LogInfo($"{nameof(StartPatch)} PatchState.StartPatch");
            Page?.LauncherStart(false);
            AddPatchProcess(new PatchProcess(PatchState.StartPatch));
        }
        #endregion

        #endregion
        ////////////////////////////////////////////////////// Method 

        #region Public Method

        PatcherPage Page { get; set; } = null;
        /// <summary>
        /// Created in Page_Loaded; Close treats null here as a page that never loaded, and
        /// TimerTick passes this object to every Update call.
        /// </summary>
        public PatcherData PatcherData { get; set; } = null;


        /// <summary>
        /// Count of queued steps; TimerTick reads this first because Queue.Dequeue throws
        /// InvalidOperationException on an empty queue.
        /// </summary>
        public int GetPatchProcessCoount() => PatchProcessQueue.Count;
        public void AddPatchProcess(PatchProcess process) => PatchProcessQueue.Enqueue(process);
        public PatchProcess GetPatchProcess() => PatchProcessQueue.Dequeue();

        public GameSettingData GameSettingData { get; set; } = null;
        private ServerInfoData ServerInfoData { get; set; } = null;

        public GameInfo GameInfo { get; set; } = null;
        /// <summary>
        /// Only stores its inputs and caches the main window; settings and patch data are not
        /// loaded until Page_Loaded, so members that read GameSettingData or PatcherData need that
        /// call first.
        /// </summary>
        public PatcherPageViewModel(PatcherPage page, GameInfo gameInfo, ServerInfoData serverInfoData)
        {
            LogInfo($"PatcherPage Initialize - " + gameInfo.GameBinPath);

            Page = page;
            GameInfo = gameInfo;
            LocalGameBinDir = gameInfo.GameBinPath;
            ServerInfoData = serverInfoData;
            this.MainWindow = Application.Current.MainWindow as MainWindow;
        }

        /// <summary>
        /// Returns the address to write into logs. In debug mode it is the real URL; otherwise it
        /// is replaced by game type, country and server type. Example: server type empty, game X,
        /// country Y gives "X/Y/LIVE", whatever the url argument was.
        /// </summary>
        public string GetShowUrl(string url)
        {
            string serverType = GameSettingData.ServerType;
            if (MainWindow.MainWindowViewModel.LauncherSettingData.IsDebugMode())
                return url;

            // An empty server type in settings is shown as LIVE, the same fallback SetPatcher uses
            // for labels and log file names.
            if (string.IsNullOrEmpty(serverType))
                serverType = "LIVE";

            return $"{GameInfo.GameType}/{GameInfo.Country}/{serverType}";
        }

        #region Override Method
        /// <summary>
        /// Loads settings, fixes the server type, builds PatcherData from the server address, sets
        /// up labels and starts the queue timer. Each call adds another Tick handler in StartTimer,
        /// so this must run once per instance.
        /// </summary>
        public void Page_Loaded()
        {
            LogInfo("PatcherPageViewModel.Page_Loaded");

            string gameBinDir = LocalGameBinDir;
            GameSettingData = RalleRa.GameSettingData.LoadData(LocalGameSettingDataPath, GameInfo.GameType);

            // Only lets GameInfo turn automatic start off: a false flag overrides the saved
            // setting, while a true flag leaves whatever the settings file holds.
            if (GameInfo.IsStartUpdate == false)
                GameSettingData.StartUpdate = GameInfo.IsStartUpdate;

            string serverType = GameSettingData.ServerType;
            // For TVNX and later game types the server type comes from LauncherConfig instead of
            // the settings file and is written back, so later saves store the launcher's choice.
            if (GameInfo.GameType >= GameType.TVNX)
            {
                serverType = LauncherConfig.Server;
                GameSettingData.ServerType = serverType;
            }

            string serverAddress = ServerInfoData.GetServerAddress(GameInfo.GameType, GameInfo.Country, serverType);
            // PatcherData must exist before SetPatcher, because SetPatcher calls SetUIVersion,
            // which reads version state from it.
            PatcherData = new PatcherData(GameInfo.GameType, serverAddress, gameBinDir, GameInfo.GameFileFullPath);
            SetPatcher();
            StartTimer();
            LogInfo($"[Patch] {GameInfo.GameType} / {GameInfo.Country} / {GameSettingData.ServerType}");

            // With StartUpdate set, StartPatch is queued now and runs on the timer's first tick,
            // one interval after StartTimer.
            if (GameSettingData.StartUpdate == true)
            {
                AddPatchProcess(new PatchProcess(PatchState.StartPatch));
            }
        }


        #endregion

        /// <summary>
        /// Saves settings, removes the downloaded patch info file and stops the timers and
        /// stopwatch; a queued step left in the queue is not run once ProcessTimer is stopped.
        /// </summary>
        public void Close()
        {
            // A page that was never shown has not loaded its settings or patch data.
            if (PatcherData == null) return;
            RalleRa.GameSettingData.SaveData(GameSettingData, LocalGameSettingDataPath);
            // The patch info file is deleted on every close, so each run starts by downloading a
            // fresh copy in DownloadPatchInfo.
            FileExtension.FileDelete(PatcherData.LocalPatchInfoFilePath);
            System.Threading.Thread.Sleep(10);
            ProcessTimer.Stop();
            WaitTimer.Stop();
            Stopwatch.Stop();
        }

        /// <summary>
        /// Loads the settings file only if nothing is loaded yet; a second call keeps the object
        /// already in memory, including unsaved changes.
        /// </summary>
        public void SetGameSettingData()
        {
            if (this.GameSettingData == null)
                this.GameSettingData = RalleRa.GameSettingData.LoadData(LocalGameSettingDataPath, GameInfo.GameType);
        }
        #endregion


        #region Private Method

        /// <summary>
        /// One Stopwatch is shared by all download and file steps; each step stops and restarts it,
        /// so timing and speed figures belong to the most recent step that started it.
        /// </summary>
        private Stopwatch Stopwatch { get; } = new Stopwatch();
        private DispatcherTimer ProcessTimer { get; } = new DispatcherTimer();
        private DispatcherTimer WaitTimer { get; } = new DispatcherTimer();
        private DispatcherTimer NetworkTimer { get; } = new DispatcherTimer();

        /// <summary>
        /// Shared download worker used for patch info, launcher, hash, repair and some patch file
        /// downloads; ClientDownloader below is used only by DownloadPatchFile for a file not yet
        /// present locally.
        /// </summary>
        private WebClientDownloadWorker ClientDownloadWorker { get; set; } = new WebClientDownloadWorker();
        private WebClientDownloader ClientDownloader { get; set; } = new WebClientDownloader();

        private int TimerCount = 20;
        #region Timer
        /// <summary>
        /// Drives the queue: with the default 1000 ms interval at most one queued step runs per
        /// second.
        /// </summary>
        private void StartTimer(int milliseconds = 1000)
        {
            ProcessTimer.Interval = TimeSpan.FromMilliseconds(milliseconds);
            ProcessTimer.Tick += TimerTick;
            ProcessTimer.Start();
        }

        /// <summary>
        /// Runs on the dispatcher each interval: does nothing when the queue is empty, otherwise
        /// removes exactly one PatchProcess and runs it against the shared PatcherData.
        /// </summary>
        private void TimerTick(object? sender, EventArgs eventArgs)
        {
            int count = GetPatchProcessCoount();
            if (count == 0) return;

            PatchProcess process = GetPatchProcess();
            Update(process, PatcherData);
        }
        #endregion

        /// <summary>
        /// Switches the page to patcher mode and fills the version, language and game labels; the
        /// log file name built here keys later log output by game type, country and server type.
        /// </summary>
        private void SetPatcher()
        {
            LogInfo("PatcherPage SetPatcher");
            IsLauncher = false;
            IsPatcher = true;

            SetUIVersion(PatchState.StartPatch, PatcherData);

            // The language label uses LauncherConfig.Language as the index into the game's
            // language list, not the index saved in GameSettingData.
            LanguageLabel = EnumHelper.GetLanguageText(this.GameSettingData.GetGameLanguage(this.LauncherConfig.Language));
            var serverType = GameSettingData.ServerType;
            if (string.IsNullOrEmpty(serverType))
                serverType = "LIVE";

            // Example: game X, country Y, no server type, bin dir D gives "[X/Y/LIVE] D".
            GameLabel = $"[{GameInfo.GameType}/{GameInfo.Country}/{serverType}] {LocalGameBinDir}";

            LogFileName = $"{GameInfo.GameType}_{GameInfo.Country}_{serverType}";
        }

        /// <summary>
        /// Builds VersionLabel and BackupVersionLabel. A server version in parentheses appears only
        /// when it differs from the local one: local 12 and server 15 give "Patch Ver. 12(15)",
        /// while local 15 and server 15 give "Patch Ver. 15".
        /// </summary>
        public void SetUIVersion(PatchState state, PatcherData data)
        {
            string patchServerVersionString = string.Empty;
            string patchCCServerVersionString = string.Empty;

            if (data.PatchInfo != null)
            {
                if (data.GetVersion(state) == data.PatchInfo.NewVersionInfo)
                    patchServerVersionString = string.Empty;
                else
                    patchServerVersionString = $"({data.PatchInfo.NewVersionInfo})";
            }

            // The CC suffix is computed only when the patch info carries a CC version list;
            // without one it stays empty.
            if (data.PatchInfo != null && data.PatchInfo.CCVersionInfos != null)
            {
                if (data.GetVersion(PatchState.CCDownloadFileSize) == data.PatchInfo.CCNewversionInfo)
                    patchCCServerVersionString = string.Empty;
                else
                    patchCCServerVersionString = $"({data.PatchInfo.CCNewversionInfo})";
            }

            // Precedence: a recovery version state wins, then combined regular and CC data, then
            // the plain patch version of the given state.
            if (data.GetVersionState(state) == VersionState.RecoveryPatchVersion)
                VersionLabel = $"RePatch Ver. {data.GetVersion(state)}{patchServerVersionString}";
            else if (data.IsCCVersionData())
                VersionLabel = $"Patch Ver. {data.GetVersion(PatchState.DownloadPatchInfo)}{patchServerVersionString} - CC. {data.GetVersion(PatchState.CCDownloadFileSize)}{patchCCServerVersionString}";
            else
                VersionLabel = $"Patch Ver. {data.GetVersion(state)}{patchServerVersionString}";

            string backupVersionPath = BasePath.BackupVersionPath(LauncherConfig.BackupPath);
            // BackupVersionLabel is only set when the backup version file exists; without it the
            // label keeps its previous value rather than being cleared.
            if (FileExtension.FileExists(backupVersionPath))
            {
                BackupVersionLabel = "Backup (" + FileExtension.FileLoad(backupVersionPath) + ")";
            }
        }

        /// <summary>
        /// Every argument after the first has a default, so a one-argument call also blanks the
        /// total and current labels and zeroes both bars; StateProgress is left as it was.
        /// </summary>
        public void SetUILabel(string stateLabel, string totalLabel = "", string currentLabel = "", float totalProgress = 0, float currentProgress = 0)
        {
            this.StateLabel = stateLabel;
            this.TotalLabel = totalLabel;
            this.CurrentLabel = currentLabel;
            this.TotalProgress = totalProgress;
            this.CurrentProgress = currentProgress;
        }

        /// <summary>
        /// Hands control back to the page in launcher mode; a null Page makes this a no-op.
        /// </summary>
        public void LauncherStart()
        {
            Page?.LauncherStart(true);
        }

        public void SetEnabledPage(bool isEnabled)
        {
            Page?.SetEnabledPage(isEnabled);
        }

        #region Process Update
        /// <summary>
        /// Runs one queued step. Each case either finishes and enqueues its successor, or starts an
        /// asynchronous worker whose callbacks enqueue it later. nextState is a local captured by
        /// those callbacks: a failure callback sets it to PatchFailed, and the success and failure
        /// callbacks that check it return early afterwards, so one failure is reported once per
        /// call.
        /// </summary>
        public void Update(PatchProcess patchProcess, PatcherData patcherData)
        {
            PatchState state = patchProcess.State;
            PatchState nextState = PatchState.None;

            // Refreshes the version label with the incoming state before the step runs, so results
            // written by the previous step appear on this tick.
            SetUIVersion(state, patcherData);

            switch (state)
            {
                // First step of a normal run: checks connectivity, disables the page and queues
                // the patch info download.
                case PatchState.StartPatch:
                    {

                        SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_62);
                        LogFormat(Status.Start, state, "Start Patch");
                        bool isOK = GZWebClient.IsInternetConnected(msg => LogWarning($"[Patch] [{(int)state}. {state}] [Warning] IsInternetConnected Failed :{msg}"));
                        // A failed connectivity check only stops the run when the
                        // IsInternetConnected setting is true; with the setting false, the run
                        // goes on to DownloadPatchInfo despite the failed check.
                        if (isOK == false && this.GameSettingData.IsInternetConnected == true)
                        {
                            ErrorCode errorCode = ErrorCode.InternetConnectionFailed;
                            SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_36);
                            nextState = PatchState.PatchFailed;

                            LogFormat(Status.Failed, state, nextState, "Internet connection failed.", errorCode);
                            MessageBoxResult result = MessageBoxExtension.Error(RalleRa.Resources.LangStr.TEXT_MESSAGE_36, (int)errorCode);
                            // Only an OK result from the error dialog queues PatchFailed; any
                            // other result leaves nothing queued, and the chain stops here.
                            if (result == MessageBoxResult.OK)
                                AddPatchProcess(new PatchProcess(nextState));
                            break;
                        }

                        // The page stays disabled for the rest of the run; the launcher-start
                        // handoff at the end gives control back.
                        SetEnabledPage(false);

                        nextState = PatchState.DownloadPatchInfo;
                        AddPatchProcess(new PatchProcess(nextState));

                        LogFormat(Status.Complete, state, nextState, "Start Patch");
                        break;
                    }
                // Fetches the server's patch info file into the game bin directory and stores the
                // parsed result in PatcherData.
                case PatchState.DownloadPatchInfo:
                    {
                        string patchServerAddress = patcherData.ServerAddress;
                        string patchInfoFile = patcherData.PatchInfoFile;

                        string patchInfoFilePath = patcherData.LocalPatchInfoFilePath;
                        // The old local copy is removed first, so DownloadPatchInfo never parses a
                        // stale file left by an earlier run.
                        FileExtension.FileDelete(patchInfoFilePath);

                        DirectoryExtension.CreateDirectory(patcherData.LocalGameBinDir);


                        LogFormat(Status.Start, state, patchInfoFilePath);
                        DownloadPatchInfo(patchProcess.State, patchServerAddress, patchInfoFile, patchInfoFilePath, (patchInfo) =>
                        {
                            SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_39);

                            nextState = PatchState.PatchInfoFileCheck;
                            patcherData.PatchInfo = patchInfo;
                            // Sets the denominator for StateProgress. Example: 4 pending versions
                            // make TotalDownloadCount 4, and with 3 left the size step shows (4 -
                            // 3) / 4 * 100 = 25.
                            TotalDownloadCount = patcherData.GetVersionInfoCount(state);
                            AddPatchProcess(new PatchProcess(nextState));
                            LogFormat(Status.Complete, state, nextState, patchInfoFilePath);
                        });
                        break;
                    }
                // Compares the fresh patch info with the encrypted copy saved by the previous run,
                // fails if a file name the two share has changed, then saves the fresh info as the
                // new copy.
                case PatchState.PatchInfoFileCheck:
                    {
                        #region
                        string patchInfoFilePath = patcherData.LocalPatchInfoFilePath;
                        DirectoryExtension.CreateDirectory(patcherData.LocalGameBinDir);

                        CCPatchInfo patchInfo = patcherData.PatchInfo;

                        SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_39);
                        nextState = PatchState.NewLauncherCheck;
                        LogFormat(Status.Start, state, patchInfoFilePath);

                        string patchInfoBackupFile = patcherData.LocalGameBinDir + @"\" + patcherData.PatchInfoBackupFile;
                        // The saved copy is read with the helper's key and IV; a null result, such
                        // as on a first run with no saved copy, skips every comparison and goes
                        // straight to saving.
                        CCPatchInfo serverLocalPatchInfo = XmlLoaderHelper.LoadXML<CCPatchInfo>(patchInfoBackupFile, CryptographyHelper.SECRET_KEY, CryptographyHelper.AES_IV);
                        if (serverLocalPatchInfo != null)
                        {
                            bool isValidPatchInfo = true;

                            string serverPatchDataFileName = string.Empty;
                            string localPatchDataName = string.Empty;
                            // When both infos carry CC versions, only the newest CC entry of the
                            // saved copy is checked: the fresh info must name the same file for
                            // that version. If the fresh info has no file for that version, the
                            // check passes.
                            if (patchInfo.CCNewversionInfo > 0 && serverLocalPatchInfo.CCNewversionInfo > 0)
                            {
                                if (serverLocalPatchInfo.CCVersionInfos != null)
                                {
                                    CCVersionInfo serverLocalVersionInfo = serverLocalPatchInfo.CCVersionInfos[serverLocalPatchInfo.CCVersionInfos.Length - 1];
                                    serverPatchDataFileName = serverLocalVersionInfo.CCDataFileName;

                                    localPatchDataName = patchInfo.GetCCDataFileName(serverLocalVersionInfo.Version);
                                    if (string.IsNullOrEmpty(localPatchDataName) == false)
                                        isValidPatchInfo = serverPatchDataFileName.Equals(localPatchDataName);
                                }
                            }
                            else
                            {
                                // Without CC versions, the check runs only when the server has
                                // moved past the saved newest version; equal or lower versions
                                // pass. Example: saved newest 20 and fresh newest 22 compare the
                                // file name both give for version 20.
                                if (patchInfo.NewVersionInfo > serverLocalPatchInfo.NewVersionInfo)
                                {
                                    if (serverLocalPatchInfo.VersionInfos != null)
                                    {
                                        VersionInfo serverLocalVersionInfo = serverLocalPatchInfo.VersionInfos[serverLocalPatchInfo.VersionInfos.Length - 1];
                                        serverPatchDataFileName = serverLocalVersionInfo.FileName;

                                        localPatchDataName = patchInfo.GetPatchDataFileName(serverLocalVersionInfo.Version);
                                        if (string.IsNullOrEmpty(localPatchDataName) == false)
                                            isValidPatchInfo = serverLocalVersionInfo.FileName.Equals(localPatchDataName);
                                    }
                                }
                            }

                            // A renamed file for an already published version ends the run with
                            // DifferentFromPreviousFile, and the saved copy is left as it was
                            // because the break comes before the save.
                            if (isValidPatchInfo == false)
                            {
                                ErrorCode errorCode = ErrorCode.DifferentFromPreviousFile;
                                SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_69);
                                nextState = PatchState.PatchFailed;

                                LogFormat(Status.Failed, state, nextState,
                                    $"[{patchInfo.NewVersionInfo}] == {serverLocalPatchInfo.NewVersionInfo} {patchInfoFilePath}", errorCode);

                                MessageBoxResult result = MessageBoxExtension.Error(RalleRa.Resources.LangStr.TEXT_MESSAGE_69, (int)errorCode);
                                if (result == MessageBoxResult.OK)
                                    AddPatchProcess(new PatchProcess(nextState));
                                break;
                            }
                        }

                        // Writes the fresh info back, encrypted with the same key and IV, so the
                        // next run compares against it.
                        XmlLoaderHelper.SaveXML<CCPatchInfo>(patchInfoBackupFile, patcherData.PatchInfo, CryptographyHelper.SECRET_KEY, CryptographyHelper.AES_IV);
                        patcherData.PatchInfo = patchInfo;

                        AddPatchProcess(new PatchProcess(nextState));
                        break;
                        #endregion
                    }
                // Decides whether the launcher itself must be replaced before any game patch,
                // using the NeedPatcherPatch entry of the patch info.
                case PatchState.NewLauncherCheck:
                    {
                        LogFormat(Status.Start, state, "");

                        // With launcher updates turned off in launcher settings, the step goes
                        // straight to CheckVersion without touching the launcher file.
                        if (MainWindow.MainWindowViewModel.LauncherSettingData.IsLauncherUpdate == false)
                        {
                            LogFormat(Status.Complete, state, nextState, $"LauncherSettingData.IsLauncherUpdate = false");
                            nextState = PatchState.CheckVersion;
                            AddPatchProcess(new PatchProcess(nextState));
                            break;
                        }

                        #region

                        // PatchInfo is normally set by DownloadPatchInfo; reaching here without it
                        // ends the run with NotFinePatchInfoFile.
                        if (patcherData.PatchInfo == null)
                        {
                            ErrorCode errorCode = ErrorCode.NotFinePatchInfoFile;
                            SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_38);
                            nextState = PatchState.PatchFailed;

                            MessageBoxResult result = MessageBoxExtension.Error(RalleRa.Resources.LangStr.TEXT_MESSAGE_38, (int)errorCode);
                            if (result == MessageBoxResult.OK)
                                AddPatchProcess(new PatchProcess(nextState));
                            LogFormat(Status.Failed, state, nextState, $"patchInfo == null", errorCode);
                            break;
                        }

                        string patcherFileName = patcherData.PatchInfo.NeedPatcherPatch.PatcherFileName;
                        string patcherFilePath = MainWindowViewModel.LauncherDir + "\\" + patcherFileName;
                        string patcherFileTime = patcherData.PatchInfo.NeedPatcherPatch.PatcherFileTime;

                        SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_40);
                        // Any existing file under the new launcher's name is deleted before the
                        // comparison, so a download, if chosen, starts from nothing.
                        FileExtension.FileDelete(patcherFilePath);

                        // TVNX and later compare the entry as a version string with the running
                        // assembly's version; older types compare it as a time with the launcher's
                        // build time.
                        if (patcherData.GameType >= GameType.TVNX)
                        {
                            // A short time string is no version; it is left null and the length check below decides.
                            Version.TryParse(patcherFileTime, out Version otherVersion);
                            Version thisVersion = Assembly.GetExecutingAssembly().GetName().Version;
                            
                            // Any entry of 12 characters or fewer triggers the download without a
                            // comparison; only longer entries are compared, and a newer parsed
                            // version triggers the download while an equal or older one goes to
                            // CheckVersion.
                            if (patcherFileTime.Length <= 12)
                                nextState = PatchState.NewLauncherDownload;
                            else if (otherVersion > thisVersion)
                                nextState = PatchState.NewLauncherDownload;
                            else
                                nextState = PatchState.CheckVersion;
                            LogInfo($"[Patch] [{(int)state}. {state}] PatcherFileTime ({otherVersion}) -> BuildTime({thisVersion})");
                        }
                        else
                        {
                            DateTime otherTime = patcherFileTime.StringToDateTime();
                            DateTime thisTime = DataTimeHelper.BuildDateTime;
                            
                            // Same rule for older game types with a 10-character limit: short
                            // entries always download, and longer ones download only when the
                            // parsed time is later than the build time.
                            if (patcherFileTime.Length <= 10)
                                nextState = PatchState.NewLauncherDownload;
                            else if (otherTime > thisTime)
                                nextState = PatchState.NewLauncherDownload;
                            else
                                nextState = PatchState.CheckVersion;
                            LogInfo($"[Patch] [{(int)state}. {state}] PatcherFileTime ({otherTime}) -> BuildTime({thisTime})");
                        }

                        AddPatchProcess(new PatchProcess(nextState));
                        
                        #endregion
                        LogFormat(Status.Complete, state, nextState);
                        break;


                    }
                // Downloads the new launcher into the launcher directory and, on success, records
                // its name in user settings and queues the restart.
                case PatchState.NewLauncherDownload:
                    {
                        #region 
                        if (this.Stopwatch.IsRunning)
                            this.Stopwatch.Stop();

                        if (patcherData.PatchInfo == null)
                        {
                            ErrorCode errorCode = ErrorCode.NotFinePatchInfoFile;
                            SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_38);
                            nextState = PatchState.PatchFailed;

                            LogFormat(Status.Failed, state, nextState, $"patchInfo == null", errorCode);
                            MessageBoxResult result = MessageBoxExtension.Error(RalleRa.Resources.LangStr.TEXT_MESSAGE_38, (int)errorCode);
                            if (result == MessageBoxResult.OK)
                                AddPatchProcess(new PatchProcess(nextState));
                            break;
                        }

                        string patchServerAddress = patcherData.ServerAddress;
                        string patcherFileName = patcherData.PatchInfo.NeedPatcherPatch.PatcherFileName;
                        string downloadFilePath = MainWindowViewModel.LauncherDir + @"/" + patcherFileName;
                        // Older types fetch the launcher from the server root; TVNX and later use
                        // the ServerLauncherPath folder. Example: server S, folder F, file L gives
                        // "S/F/L" instead of "S/L".
                        string patchDataFileServerAddress = patchServerAddress + @"/" + patcherFileName;
                        if (patcherData.GameType >= GameType.TVNX)
                            patchDataFileServerAddress = $"{patchServerAddress}/{BasePath.ServerLauncherPath}/{patcherFileName}";

                        SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_41, patcherFileName);

                        string logUrl = GetShowUrl(patchDataFileServerAddress);
                        LogFormat(Status.Start, state, logUrl + " -> " + downloadFilePath);
                        DateTime checkDownloadTime = DateTime.Now;
                        if (this.Stopwatch.IsRunning)
                            this.Stopwatch.Stop();

                        this.Stopwatch.Start();
                        this.ClientDownloadWorker.DownloadFileWorker(patchDataFileServerAddress, downloadFilePath, eventArgs =>
                        {
                            // Average speed since the stopwatch started, e.g. 5,000,000 bytes
                            // after 2 seconds gives 2,500,000 bytes per second; a negative result
                            // is clamped to zero.
                            double downloadSpeed = eventArgs.BytesReceived / Stopwatch.Elapsed.TotalSeconds;
                            if (downloadSpeed < 0)
                                downloadSpeed = 0;

                            CurrentLabel = $"Downloading : {FileExtension.GetFileSize(eventArgs.BytesReceived)}'s / {FileExtension.GetFileSize(eventArgs.TotalBytesToReceive)}'s ({eventArgs.ProgressPercentage.ToString("0.##")}%) ({FileExtension.GetFileSize(downloadSpeed)}/s)";
                            TotalProgress = eventArgs.ProgressPercentage;
                            CurrentProgress = eventArgs.ProgressPercentage;
                        }, () =>
                        {
                            this.Stopwatch.Stop();
                            // The completion callback does nothing once the failure callback has
                            // marked this step PatchFailed.
                            if (nextState == PatchState.PatchFailed) return;
                            SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_42);

                            nextState = PatchState.LauncherRestart;

                            LogFormat(Status.Complete, state, nextState, logUrl + " / Time : " + Stopwatch.Elapsed, checkDownloadTime);
                            // The new launcher's file name is saved to user settings before the
                            // restart is queued, so it is on disk when LauncherRestart runs.
                            Properties.Settings.Default.NewLauncherName = patcherFileName;
                            Properties.Settings.Default.Save();
                            AddPatchProcess(new PatchProcess(nextState));
                        }, (error) =>
                        {
                            this.Stopwatch.Stop();
                            if (nextState == PatchState.PatchFailed) return;

                            ErrorCode errorCode = ErrorCode.NewLauncherDownloadFailed;
                            SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_43);
                            nextState = PatchState.PatchFailed;

                            LogFormat(Status.Failed, state, nextState, logUrl + " : " + error + " / Time : " + Stopwatch.Elapsed, checkDownloadTime, errorCode);
                            MessageBoxResult result = MessageBoxExtension.Error(RalleRa.Resources.LangStr.TEXT_MESSAGE_43, (int)errorCode);
                            if (result == MessageBoxResult.OK)
                                AddPatchProcess(new PatchProcess(nextState));
                        });
                        break;
                        #endregion
                    }
                // Asks the main window to restart into the downloaded launcher; no next state is
                // queued, and the chain ends here.
                case PatchState.LauncherRestart:
                    {
                        if (patcherData.PatchInfo == null)
                        {
                            ErrorCode errorCode = ErrorCode.NotFinePatchInfoFile;
                            SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_38);
                            nextState = PatchState.PatchFailed;

                            LogFormat(Status.Failed, state, nextState, $"patchInfo == null", errorCode);
                            MessageBoxResult result = MessageBoxExtension.Error(RalleRa.Resources.LangStr.TEXT_MESSAGE_38, (int)errorCode);
                            if (result == MessageBoxResult.OK)
                                AddPatchProcess(new PatchProcess(nextState));
                            break;
                        }

                        string patcherFileName = patcherData.PatchInfo.NeedPatcherPatch.PatcherFileName;
                        LogFormat(Status.Start, state, patcherFileName);

                        SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_44);
                        var mainWindow = Application.Current.MainWindow as MainWindow;
                        mainWindow.RestartLauncher(MainWindowViewModel.LauncherDir + "\\" + patcherFileName);

                        LogFormat(Status.Complete, state, "Restart");
                        break;

                    }
                // Central branch point of the normal run: chooses between regular patch downloads,
                // CC downloads, the restore-point check, recovery, a backup restore or launching.
                // Every successful apply comes back here, so this step runs once per applied
                // version.
                case PatchState.CheckVersion:
                    {
                        // Clears the background CC base, so it is 0 unless a CC background loop is
                        // started below.
                        BackGroundDownloadCCVersion = 0;

                        #region
                        // With local version data present, regular versions take priority: any
                        // pending regular version goes to DownloadFileSize, and CC versions are
                        // only considered once none remain.
                        if (patcherData.IsVersionData() == true)
                        {
                            int versionInfoCount = patcherData.GetVersionInfoCount(state);
                            patchProcess.VersionInfo = patcherData.GetNextVersionInfo(state);
                            if (versionInfoCount > 0 && patchProcess.VersionInfo != null)
                            {
                                nextState = PatchState.DownloadFileSize;
                                AddPatchProcess(new PatchProcess(nextState));
                                LogFormat(Status.None, state, nextState, $"Version Local : {patcherData.GetVersion(state)} / Server : {patcherData.PatchInfo.NewVersionInfo}");
                            }
                            else
                            {
                                nextState = PatchState.CCDownloadFileSize;
                                int ccVersionInfoCount = patcherData.GetVersionInfoCount(nextState);
                                CCVersionInfo ccVersionInfo = patcherData.GetNextCCVersionInfo();
                                if (ccVersionInfoCount > 0 && ccVersionInfo != null)
                                {
                                    SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_08);
                                    nextState = PatchState.CCDownloadFileSize;
                                    TotalDownloadCount = patcherData.GetVersionInfoCount(nextState);

                                    // Pending CC data triggers a Yes/No prompt; the resource
                                    // text's literal backslash-n sequences are turned into real
                                    // line breaks first.
                                    var result = MessageBoxExtension.Show(this.MainWindow, RalleRa.Resources.LangStr.TEXT_MESSAGE_02.Replace("\\n", "\n"), MessageBoxButton.YesNo);
                                    if (result == MessageBoxResult.Yes)
                                    {
                                        AddPatchProcess(new PatchProcess(nextState));
                                    }
                                    else
                                    {
                                        // On No, LauncherStart is queued before the background CC
                                        // loop, so the game launch runs on the next tick and the
                                        // CC files download on later ticks without being applied.
                                        nextState = PatchState.LauncherStart;
                                        AddPatchProcess(new PatchProcess(nextState));
                                        LogFormat(Status.None, state, nextState, $"Version Local : {patcherData.GetVersion(nextState)} / Server : {patcherData.PatchInfo.CCNewversionInfo}");

                                        nextState = PatchState.CCBackgroundDownloadFileSize;
                                        AddPatchProcess(new PatchProcess(nextState));
                                        // The background loop starts from the current local CC
                                        // version; CCBackgroundDownloadFileSize passes this value
                                        // to its count and next-entry lookups.
                                        BackGroundDownloadCCVersion = patcherData.GetVersion(nextState);
                                        LogFormat(Status.None, state, nextState, $"Version Local : {patcherData.GetVersion(nextState)} / Server : {patcherData.PatchInfo.CCNewversionInfo}");
                                    }
                                }
                                else if (patcherData.GameType >= GameType.TVNX)
                                {
                                    // With nothing left to patch, TVNX and later types check the
                                    // restore point before launching; other types launch directly.
                                    nextState = PatchState.CheckRestorePoint;
                                    AddPatchProcess(new PatchProcess(nextState));
                                    LogFormat(Status.None, state, nextState, $"Version Local : {patcherData.GetVersion(nextState)} / Server : {patcherData.PatchInfo.CCNewversionInfo}");
                                }
                                else
                                {
                                    SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_45);
                                    nextState = PatchState.LauncherStart;
                                    AddPatchProcess(new PatchProcess(nextState));
                                    LogFormat(Status.Complete, state, nextState, $"Download File Count = 0");
                                }
                            }
                        }
                        else if (patcherData.GameType >= GameType.TVNX)
                        {
                            // No local version data on TVNX and later means no usable install; the
                            // game is rebuilt from the backup client when a backup version file
                            // exists.
                            ErrorCode errorCode = ErrorCode.NotFindInstallGame;
                            LogError($"[MainWindowViewModel] Not Find Install Game | Code : {(int)errorCode}.{errorCode}");
                            NXPatchVersionInfo patchVersionInfo = NXPatchVersionInfo.Load(BasePath.BackupClientVersionPath(LauncherConfig.BackupPath));
                            if (patchVersionInfo == null)
                            {
                                // Without backup info, only an OK on the error dialog queues
                                // LauncherShutdown; any other result queues a process whose state
                                // is still None, which no case handles.
                                MessageBoxResult result = MessageBoxExtension.Error(RalleRa.Resources.LangStr.TEXT_MESSAGE_32, (int)errorCode, patcherData.VersionFile);
                                if (result == MessageBoxResult.OK)
                                    nextState = PatchState.LauncherShutdown;
                                AddPatchProcess(new PatchProcess(nextState));
                                break;
                            }
                            else
                            {
                                nextState = PatchState.RestoreDownloadHashData;
                                AddPatchProcess(new PatchProcess(nextState));
                            }
                        }
                        else
                        {
                            // Older types without version data go through the recovery patch path,
                            // which ends by returning to DownloadPatchInfo.
                            nextState = PatchState.RecoveryStartPatch;
                            AddPatchProcess(new PatchProcess(nextState));
                            LogFormat(Status.Complete, state, nextState);
                        }
                        break;
                        #endregion
                    }
                // Looks up the next pending regular version and fetches its size from the server;
                // when none remain it hands over to a background CC download or to launching.
                case PatchState.DownloadFileSize:
                    {
                        BackGroundDownloadCCVersion = 0;

                        #region
                        int versionInfoCount = patcherData.GetVersionInfoCount(state);
                        patchProcess.VersionInfo = patcherData.GetNextVersionInfo(state);
                        if (versionInfoCount == 0 || patchProcess.VersionInfo == null)
                        {
                            nextState = PatchState.CCDownloadFileSize;
                            int ccVersionInfoCount = patcherData.GetVersionInfoCount(nextState);
                            CCVersionInfo ccVersionInfo = patcherData.GetNextCCVersionInfo();
                            // Unlike CheckVersion, this path starts the CC background loop without
                            // asking, and LauncherStart comes from that loop when it finds nothing
                            // more to fetch.
                            if (ccVersionInfoCount > 0 && ccVersionInfo != null)
                            {
                                TotalDownloadCount = patcherData.GetVersionInfoCount(nextState);

                                nextState = PatchState.CCBackgroundDownloadFileSize;
                                AddPatchProcess(new PatchProcess(nextState));
                                BackGroundDownloadCCVersion = patcherData.GetVersion(nextState);
                                break;
                            }
                            else
                            {
                                SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_45);
                                nextState = PatchState.LauncherStart;
                                AddPatchProcess(new PatchProcess(nextState));
                                LogFormat(Status.None, state, nextState, $"Download File Count = 0");
                            }
                        }
                        else
                        {
                            // Example: TotalDownloadCount 5 with 2 still pending gives (5 - 2) / 5
                            // * 100 = 60.
                            if (TotalDownloadCount > 0)
                                StateProgress = (TotalDownloadCount - versionInfoCount) / (float)TotalDownloadCount * 100;

                            string patchServerAddress = patcherData.PatchServerAddress;

                            string patchDataFile = patchProcess.VersionInfo.FileName;
                            int version = patchProcess.VersionInfo.Version;
                            patchProcess.NextState = PatchState.DownloadFileCRCCheck;

                            GetShowUrl(patchServerAddress);

                            // The size callback carries the version info and size into a new
                            // PatchProcess for DownloadFileCRCCheck; a failed size request is
                            // handled inside DownloadFileSize.
                            DownloadFileSize(patchProcess.State, patchServerAddress, patchDataFile, (fileSize) =>
                            {
                                SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_48 ?? "",
                                $"v{version} ({FileExtension.GetFileSize(fileSize)})");

                                nextState = PatchState.DownloadFileCRCCheck;
                                PatchProcess process = new PatchProcess(nextState);
                                process.VersionInfo = patchProcess.VersionInfo;
                                process.WebFileSize = fileSize;
                                AddPatchProcess(process);
                                
                                LogFormat(Status.Complete, state, nextState, $"{patchDataFile} : {fileSize}({FileExtension.GetFileSize(fileSize)})");
                            });
                        }
                        break;
                        #endregion
                    }
                // Checks whether the patch file is already on disk and valid before downloading
                // it: a good file skips straight to PatchApply.
                case PatchState.DownloadFileCRCCheck:
                    {
                        #region
                        string downloadPath = patcherData.LocalGameBinDir;


                        VersionInfo versionInfo = patchProcess.VersionInfo;
                        string patchDataFile = patchProcess.VersionInfo.FileName;
                        string fileCRC = patchProcess.VersionInfo.FileCRC;
                        double webFileSize = patchProcess.WebFileSize;

                        string downloadFilePath = downloadPath + @"\" + patchDataFile;

                        int version = patchProcess.VersionInfo.Version;
                        // No local file means a plain download with the server size carried along.
                        if (FileExtension.FileExists(downloadFilePath) == false)
                        {
                            nextState = PatchState.DownloadPatchFile;
                            PatchProcess process = new PatchProcess(nextState);
                            process.VersionInfo = versionInfo;
                            process.WebFileSize = webFileSize;
                            AddPatchProcess(process);
                            LogFormat(Status.None, state, nextState, $"[Not Local File] {downloadFilePath}");

                            break;
                        }

                        long localFileSize = FileExtension.GetFileSize(downloadFilePath);
                        // A local file larger than the server's size cannot be a partial copy, so
                        // it is deleted and downloaded again; a smaller or equal file goes on to
                        // the CRC check.
                        if (localFileSize > webFileSize)
                        {
                            FileExtension.FileDelete(downloadFilePath);

                            SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_50);
                            nextState = PatchState.DownloadPatchFile;
                            PatchProcess process = new PatchProcess(nextState);
                            process.VersionInfo = versionInfo;
                            process.WebFileSize = webFileSize;
                            AddPatchProcess(process);
                            LogFormat(Status.None, state, nextState, $"[Failed CRC] {downloadFilePath} : Local FileSize({localFileSize}) > webFileSize({webFileSize})");

                            break;
                        }


                        LogFormat(Status.Start, state, $"[Start CRC] {downloadFilePath} ({FileExtension.GetFileSize(webFileSize)}) /  CRC ({fileCRC})");
                        SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_49,
                            $"v{version} ({FileExtension.GetFileSize(webFileSize)})");


                        // Size checking inside the CRC worker is turned on only when the version
                        // entry gives a positive FileSize.
                        bool fileSizeCheck = false;
                        if (patchProcess.VersionInfo.FileSize > 0)
                            fileSizeCheck = true;

                        // A CRC match goes to PatchApply; a mismatch is not treated as an error
                        // here and simply queues a fresh download.
                        FileCheckHelper.CRCFileCheckWorker(downloadFilePath, fileCRC, () =>
                        {
                            SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_50);

                            nextState = PatchState.PatchApply;
                            PatchProcess process = new PatchProcess(nextState);
                            process.VersionInfo = versionInfo;
                            process.WebFileSize = webFileSize;
                            AddPatchProcess(process);
                            LogFormat(Status.Complete, state, nextState, $"[Complete CRC] {downloadFilePath}");
                        }, msg =>
                        {
                            SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_50);

                            nextState = PatchState.DownloadPatchFile;
                            PatchProcess process = new PatchProcess(nextState);
                            process.VersionInfo = versionInfo;
                            process.WebFileSize = webFileSize;
                            AddPatchProcess(process);
                            LogFormat(Status.None, state, nextState, $"[Complete CRC] {downloadFilePath} - Local {msg}");
                        }, fileSizeCheck);
                        break;
                        #endregion
                    }
                // Downloads the patch file through DownloadFile, which writes to a temporary name
                // and renames it on success, then queues the post-download CRC check.
                case PatchState.DownloadPatchFile:
                    {
                        #region
                        string patchServerAddress = patcherData.PatchServerAddress;
                        string downloadPath = patcherData.LocalGameBinDir;

                        string patchDataFile = patchProcess.VersionInfo.FileName;
                        int version = patchProcess.VersionInfo.Version;
                        double fileSize = patchProcess.WebFileSize;

                        LogFormat(Status.Start, state);

                        patchProcess.NextState = PatchState.DownloadPatchFileCRCCheck;
                        VersionInfo versionInfo = patchProcess.VersionInfo;

                        DownloadFile(patchProcess, patchServerAddress, patchDataFile, fileSize, downloadPath, version, () =>
                        {
                            System.Threading.Thread.Sleep(10);

                            nextState = PatchState.DownloadPatchFileCRCCheck;
                            PatchProcess process = new PatchProcess(nextState);
                            process.VersionInfo = versionInfo;
                            process.WebFileSize = fileSize;
                            AddPatchProcess(process);

                            LogFormat(Status.Complete, state, nextState, $"{patchDataFile}");
                        });
                        break;
                        #endregion
                    }
                // Verifies the freshly downloaded file; with the IsCheckCRC setting false it goes
                // straight to PatchApply.
                case PatchState.DownloadPatchFileCRCCheck:
                    {
                        #region
                        string patchServerAddress = patcherData.PatchServerAddress;
                        string downloadPath = patcherData.LocalGameBinDir;

                        string patchDataFile = patchProcess.VersionInfo.FileName;
                        string fileCRC = patchProcess.VersionInfo.FileCRC;
                        int version = patchProcess.VersionInfo.Version;
                        double fileSize = patchProcess.WebFileSize;

                        nextState = PatchState.PatchApply;
                        patchProcess.NextState = nextState;
                        VersionInfo versionInfo = patchProcess.VersionInfo;
                        if (GameSettingData.IsCheckCRC == false)
                        {
                            nextState = PatchState.PatchApply;
                            PatchProcess process = new PatchProcess(nextState);
                            process.VersionInfo = versionInfo;
                            process.WebFileSize = fileSize;
                            AddPatchProcess(process);
                            LogFormat(Status.Complete, state, nextState, $"{patchDataFile}");
                            break;
                        }

                        SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_49,
                                $"v{version} ({FileExtension.GetFileSize(fileSize)})");
                        // Unlike the pre-download check, a mismatch here is fatal:
                        // DownloadFileCRCCheck deletes the file and routes to PatchFailed.
                        DownloadFileCRCCheck(patchProcess, downloadPath, patchDataFile, fileCRC, fileSize, version, () =>
                        {
                            SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_50);

                            nextState = PatchState.PatchApply;
                            PatchProcess process = new PatchProcess(nextState);
                            process.VersionInfo = versionInfo;
                            process.WebFileSize = fileSize;
                            AddPatchProcess(process);
                            LogFormat(Status.Complete, state, nextState, $"{patchDataFile}");
                        });
                        break;
                        #endregion
                    }
                // Applies one regular patch file to the game root, records the new version and
                // loops back to CheckVersion; apply failures go to repair, or for TVNX and later
                // to a full backup restore.
                case PatchState.PatchApply:
                    {
                        #region
                        // A process arriving without version info is sent to LauncherStart instead
                        // of applying anything.
                        if (patchProcess.VersionInfo == null)
                        {
                            nextState = PatchState.LauncherStart;
                            AddPatchProcess(new PatchProcess(nextState));
                            LogFormat(Status.Complete, state, nextState, $"process.VersionInfo == null");
                            break;
                        }

                        string gameRootPath = patcherData.LocalGameRootDir;
                        string downloadPath = patcherData.LocalGameBinDir;

                        string patchDataFile = patchProcess.VersionInfo.FileName;
                        int version = patchProcess.VersionInfo.Version;

                        patchProcess.NextState = PatchState.CheckVersion;
                        PatchApply(patchProcess, gameRootPath, downloadPath, patchDataFile, version, () =>
                        {
                            // SetUIVersion runs before SetVersion, so the label still shows the
                            // previous version until the next Update call refreshes it.
                            SetUIVersion(state, patcherData);
                            SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_55);
                            PatcherData.SetVersion(VersionState.PatchVersion, version);
                            System.Threading.Thread.Sleep(10);
                            // A forced collection and finalizer wait, between two short sleeps,
                            // come before the patch file is deleted from the bin directory.
                            GC.Collect();
                            GC.WaitForPendingFinalizers();
                            System.Threading.Thread.Sleep(10);
                            FileExtension.FileDelete(downloadPath + @"\" + patchDataFile);

                            nextState = PatchState.CheckVersion;
                            AddPatchProcess(new PatchProcess(nextState));

                            LogFormat(Status.Complete, state, nextState, $"Success");
                        }, (process, status) =>
                        {
                            // For TVNX and later, a failed apply is not repaired file by file; the
                            // run is sent to RestoreDownloadHashData to restore the backup client.
                            // The failing file name is shown and the error code is translated for
                            // the log.
                            if (patcherData.GameType >= GameType.TVNX)
                            {
                                string repairFilename = process.RepairFileName;
                                SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_56, "", repairFilename);

                                nextState = PatchState.RestoreDownloadHashData;
                                process.State = nextState;
                                process.VersionInfo = patchProcess.VersionInfo;
                                process.RepairFileName = patchProcess.RepairFileName;
                                AddPatchProcess(process);
                                string error = RTPatchWrapper.GetErrorMessage((RTPatchErrorCodes)status);
                                LogFormat(Status.Failed, state, nextState, $"Apply Failed : {repairFilename} - {error}");
                                return;
                            }

                            string patchFilename = process.RepairFileName;
                            SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_56, "", patchFilename);

                            // Older types retry through PatchApplyErrorRepair, carrying the name
                            // of the file that failed so only that file is fetched again.
                            nextState = PatchState.PatchApplyErrorRepair;
                            process.State = nextState;
                            process.VersionInfo = patchProcess.VersionInfo;
                            process.RepairFileName = patchProcess.RepairFileName;
                            AddPatchProcess(process);
                            LogFormat(Status.Failed, state, nextState, $"Apply Failed : {patchFilename}");
                        });
                        break;
                        #endregion
                    }
                // Replaces the one game file that failed to patch with the server's original for
                // this version, then queues PatchApply again for the same version.
                case PatchState.PatchApplyErrorRepair:
                    {
                        #region
                        string patchServerAddress = patcherData.PatchServerAddress;
                        string gameRootPath = patcherData.LocalGameRootDir;

                        patchProcess.NextState = PatchState.PatchApply;
                        int version = patchProcess.VersionInfo.Version;

                        LogFormat(Status.Start, state, "Repair : " + patchProcess.RepairFileName);
                        SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_60);
                        // The repaired process comes back without a state or version, so both are
                        // set here before it is queued; a failed repair is handled inside
                        // PatchApplyErrorRepair.
                        PatchApplyErrorRepair(patchProcess, patchServerAddress, gameRootPath, version, (process) =>
                        {
                            SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_59);

                            nextState = PatchState.PatchApply;
                            process.State = nextState;
                            process.VersionInfo = patchProcess.VersionInfo;
                            AddPatchProcess(process);
                            LogFormat(Status.Complete, state, $"Repair : " + patchProcess.RepairFileName);
                        });
                        break;
                        #endregion
                    }
                // Entry to the recovery path, used when older game types have no version data; it
                // disables the page like StartPatch.
                case PatchState.RecoveryStartPatch:
                    {
                        #region
                        SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_62);

                        SetEnabledPage(false);

                        nextState = PatchState.RecoveryDownloadPatchInfo;
                        AddPatchProcess(new PatchProcess(nextState));
                        break;
                        #endregion
                    }
                // Same flow as DownloadPatchInfo, but with the recovery server, recovery info file
                // and recovery local path; the result replaces PatcherData.PatchInfo.
                case PatchState.RecoveryDownloadPatchInfo:
                    {
                        #region
                        string patchServerAddress = patcherData.RecoveryPatchServerAddress;
                        string patchInfoFile = patcherData.RecoveryPatchInfoFile;

                        string patchInfoFilePath = patcherData.LocalRecoveryPatchInfoFilePath;
                        FileExtension.FileDelete(patchInfoFilePath);

                        DirectoryExtension.CreateDirectory(patcherData.LocalGameBinDir);
                        LogFormat(Status.Start, state);

                        DownloadPatchInfo(patchProcess.State, patchServerAddress, patchInfoFile, patchInfoFilePath, (patchInfo) =>
                        {
                            patcherData.PatchInfo = patchInfo;
                            TotalDownloadCount = patcherData.GetVersionInfoCount(state);

                            SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_39);

                            nextState = PatchState.RecoveryDownloadFileSize;
                            AddPatchProcess(new PatchProcess(nextState));
                            LogFormat(Status.Complete, state, nextState, patchInfoFilePath);

                            SetUIVersion(state, patcherData);
                        });
                        break;
                        #endregion
                    }
                // Recovery download loop: when no recovery versions remain it returns to the
                // normal DownloadPatchInfo step, so a recovered install then gets the regular
                // patches.
                case PatchState.RecoveryDownloadFileSize:
                    {
                        #region
                        int versionInfoCount = patcherData.GetVersionInfoCount(state);
                        patchProcess.VersionInfo = patcherData.GetNextVersionInfo(state);
                        if (versionInfoCount == 0 || patchProcess.VersionInfo == null)
                        {
                            SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_45);
                            nextState = PatchState.DownloadPatchInfo;
                            AddPatchProcess(new PatchProcess(nextState));
                            LogFormat(Status.None, state, nextState, $"Download File Count = 0");
                        }
                        else
                        {
                            // Same progress formula as DownloadFileSize, against the count taken
                            // from the recovery info.
                            if (TotalDownloadCount > 0)
                                StateProgress = (TotalDownloadCount - versionInfoCount) / (float)TotalDownloadCount * 100;

                            string patchServerAddress = patcherData.RecoveryPatchServerAddress;
                            string patchDataFile = patchProcess.VersionInfo.FileName;
                            int version = patchProcess.VersionInfo.Version;
                            string downloadPath = patcherData.LocalGameBinDir;

                            VersionInfo versionInfo = patchProcess.VersionInfo;
                            string downloadFilePath = downloadPath + @"\" + patchDataFile;

                            patchProcess.NextState = PatchState.RecoveryDownloadFileCRCCheck;
                            DownloadFileSize(patchProcess.State, patchServerAddress, patchDataFile, (fileSize) =>
                            {
                                SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_50);

                                nextState = PatchState.RecoveryDownloadFileCRCCheck;

                                PatchProcess process = new PatchProcess(nextState);
                                process.VersionInfo = versionInfo;
                                process.WebFileSize = fileSize;
                                AddPatchProcess(process);

                                LogFormat(Status.Complete, state, nextState, $"[Download] {downloadFilePath} {fileSize}({FileExtension.GetFileSize(fileSize)})");
                            });
                        }
                        break;
                        #endregion
                    }
                // Recovery check of the local file: a CRC match goes straight to
                // RecoveryPatchApply and a mismatch queues a download; either way the step is
                // logged as complete.
                case PatchState.RecoveryDownloadFileCRCCheck:
                    {
                        #region
                        string downloadPath = patcherData.LocalGameBinDir;


                        VersionInfo versionInfo = patchProcess.VersionInfo;
                        string patchDataFile = patchProcess.VersionInfo.FileName;
                        string fileCRC = patchProcess.VersionInfo.FileCRC;
                        double webFileSize = patchProcess.WebFileSize;

                        string downloadFilePath = downloadPath + @"\" + patchDataFile;
                        int version = patchProcess.VersionInfo.Version;
                        LogFormat(Status.Start, state, $"{downloadFilePath} ({FileExtension.GetFileSize(webFileSize)}) /  CRC ({fileCRC})");
                        SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_49,
                            $"v{version} ({FileExtension.GetFileSize(webFileSize)})");


                        bool fileSizeCheck = false;
                        if (patchProcess.VersionInfo.FileSize > 0)
                            fileSizeCheck = true;

                        FileCheckHelper.CRCFileCheckWorker(downloadFilePath, fileCRC, () =>
                        {
                            SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_50);

                            nextState = PatchState.RecoveryPatchApply;

                            PatchProcess process = new PatchProcess(nextState);
                            process.VersionInfo = versionInfo;
                            process.WebFileSize = webFileSize;
                            AddPatchProcess(process);
                            LogFormat(Status.Complete, state, downloadFilePath);
                        }, msg =>
                        {
                            SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_50);

                            nextState = PatchState.RecoveryDownloadPatchFile;
                            PatchProcess process = new PatchProcess(nextState);
                            process.VersionInfo = versionInfo;
                            process.WebFileSize = webFileSize;
                            AddPatchProcess(process);
                            LogFormat(Status.Complete, state, nextState, $"{downloadFilePath} - Local {msg}");
                        }, fileSizeCheck);
                        break;
                        #endregion
                    }
                // Downloads a recovery patch file from the recovery server into the bin directory,
                // then queues the post-download check.
                case PatchState.RecoveryDownloadPatchFile:
                    {
                        #region
                        string patchServerAddress = patcherData.RecoveryPatchServerAddress;
                        string downloadPath = patcherData.LocalGameBinDir;

                        string patchDataFile = patchProcess.VersionInfo.FileName;
                        int version = patchProcess.VersionInfo.Version;
                        double fileSize = patchProcess.WebFileSize;

                        patchProcess.NextState = PatchState.RecoveryDownloadPatchFileCRCCheck;
                        VersionInfo versionInfo = patchProcess.VersionInfo;

                        LogFormat(Status.Start, state, patchDataFile);

                        DownloadFile(patchProcess, patchServerAddress, patchDataFile, fileSize, downloadPath, version, () =>
                        {
                            System.Threading.Thread.Sleep(10);

                            nextState = PatchState.RecoveryDownloadPatchFileCRCCheck;
                            PatchProcess process = new PatchProcess(nextState);
                            process.VersionInfo = versionInfo;
                            process.WebFileSize = fileSize;
                            AddPatchProcess(process);
                            LogFormat(Status.Complete, state, nextState, patchDataFile);
                        });
                        break;
                        #endregion
                    }
                // Fatal post-download check for recovery files: a mismatch deletes the file and
                // routes to PatchFailed inside DownloadFileCRCCheck.
                case PatchState.RecoveryDownloadPatchFileCRCCheck:
                    {
                        #region
                        string patchServerAddress = patcherData.PatchServerAddress;
                        string downloadPath = patcherData.LocalGameBinDir;

                        string patchDataFile = patchProcess.VersionInfo.FileName;
                        string fileCRC = patchProcess.VersionInfo.FileCRC;
                        int version = patchProcess.VersionInfo.Version;
                        double fileSize = patchProcess.WebFileSize;

                        LogFormat(Status.Start, state, $"{patchDataFile} / CRC {fileCRC} / Size {fileSize}({FileExtension.GetFileSize(fileSize)})");

                        patchProcess.NextState = PatchState.RecoveryPatchApply;

                        VersionInfo versionInfo = patchProcess.VersionInfo;

                        SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_49,
                            $"v{version} ({FileExtension.GetFileSize(fileSize)})");
                        DownloadFileCRCCheck(patchProcess, downloadPath, patchDataFile, fileCRC, fileSize, version, () =>
                        {
                            SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_50);

                            nextState = PatchState.RecoveryPatchApply;

                            PatchProcess process = new PatchProcess(nextState);
                            process.VersionInfo = versionInfo;
                            process.WebFileSize = fileSize;
                            AddPatchProcess(process);
                            LogFormat(Status.Complete, state, nextState, $"{patchDataFile}");
                        });
                        break;
                        #endregion
                    }
                // Applies one recovery patch, stores it as RecoveryPatchVersion and loops back to
                // RecoveryDownloadFileSize for the next one.
                case PatchState.RecoveryPatchApply:
                    {
                        #region
                        if (patchProcess.VersionInfo == null)
                        {
                            nextState = PatchState.LauncherStart;
                            AddPatchProcess(new PatchProcess(nextState));
                            LogFormat(Status.None, state, nextState, $"process.VersionInfo == null");
                            break;
                        }

                        string gameRootPath = patcherData.LocalGameRootDir;
                        string downloadPath = patcherData.LocalGameBinDir;

                        string patchDataFile = patchProcess.VersionInfo.FileName;
                        int version = patchProcess.VersionInfo.Version;

                        LogFormat(Status.Start, state, patchDataFile);

                        patchProcess.NextState = PatchState.RecoveryDownloadFileSize;

                        PatchApply(patchProcess, gameRootPath, downloadPath, patchDataFile, version, () =>
                        {
                            SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_55);
                            SetUIVersion(state, patcherData);
                            // Storing RecoveryPatchVersion makes SetUIVersion show the RePatch
                            // label once GetVersionState reports the recovery state.
                            PatcherData.SetVersion(VersionState.RecoveryPatchVersion, version);
                            System.Threading.Thread.Sleep(10);
                            GC.Collect();
                            GC.WaitForPendingFinalizers();
                            System.Threading.Thread.Sleep(10);
                            FileExtension.FileDelete(downloadPath + @"\" + patchDataFile);

                            nextState = PatchState.RecoveryDownloadFileSize;
                            AddPatchProcess(new PatchProcess(nextState));

                            LogFormat(Status.Complete, state, nextState, $"Success");
                        }, (process, status) =>
                        {
                            // Apply failures on the recovery path always go to file repair; there
                            // is no backup-restore branch here.
                            nextState = PatchState.RecoveryPatchApplyErrorRepair;
                            string patchFilename = process.RepairFileName;

                            LogFormat(Status.Failed, state, nextState, $"({status}) {patchFilename}");

                            SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_56, "", patchFilename);

                            process.State = nextState;
                            process.VersionInfo = patchProcess.VersionInfo;
                            process.RepairFileName = patchProcess.RepairFileName;
                            AddPatchProcess(process);
                        });
                        break;
                        #endregion
                    }
                // Repairs the failing file for the recovery path and queues RecoveryPatchApply
                // again for the same version.
                case PatchState.RecoveryPatchApplyErrorRepair:
                    {
                        #region
                        string patchServerAddress = patcherData.PatchServerAddress;
                        string gameRootPath = patcherData.LocalGameRootDir;

                        patchProcess.NextState = PatchState.RecoveryPatchApply;
                        int version = patchProcess.VersionInfo.Version;

                        LogFormat(Status.Start, state, patchProcess.RepairFileName);
                        PatchApplyErrorRepair(patchProcess, patchServerAddress, gameRootPath, version, (process) =>
                        {
                            nextState = PatchState.RecoveryPatchApply;
                            SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_59);

                            process.State = nextState;
                            process.VersionInfo = patchProcess.VersionInfo;
                            AddPatchProcess(process);
                            LogFormat(Status.Complete, state, nextState, patchProcess.RepairFileName);
                        });
                        break;
                        #endregion
                    }
                // Background CC loop: fetches each pending CC data file after the base in
                // BackGroundDownloadCCVersion, verifies it and moves on, without applying
                // anything; LauncherStart is queued once no entry remains.
                case PatchState.CCBackgroundDownloadFileSize:
                    {
                        #region
                        // The count and next-entry lookups take the moving base, so each pass
                        // looks past the versions already fetched.
                        int versionInfoCount = patcherData.GetVersionInfoCount(state, BackGroundDownloadCCVersion);
                        patchProcess.CCVersionInfo = patcherData.GetNextCCVersionInfo(BackGroundDownloadCCVersion);
                        if (versionInfoCount == 0 || patchProcess.CCVersionInfo == null)
                        {
                            nextState = PatchState.LauncherStart;
                            AddPatchProcess(new PatchProcess(nextState));
                            LogFormat(Status.None, state, nextState, $"Download File Count = 0");
                        }
                        else
                        {
                            if (TotalDownloadCount > 0)
                                StateProgress = (TotalDownloadCount - versionInfoCount) / (float)TotalDownloadCount * 100;

                            string patchServerAddress = patcherData.PatchServerAddress;
                            string patchDataFile = patchProcess.CCVersionInfo.CCDataFileName;
                            int version = patchProcess.CCVersionInfo.Version;

                            // The size callback passes the CC version info, not a regular
                            // VersionInfo, into the CRC check step.
                            patchProcess.NextState = PatchState.CCBackgroundDownloadFileCRCCheck;

                            LogFormat(Status.Start, state, patchDataFile);
                            DownloadFileSize(patchProcess.State, patchServerAddress, patchDataFile, (fileSize) =>
                            {
                                nextState = PatchState.CCBackgroundDownloadFileCRCCheck;
                                PatchProcess process = new PatchProcess(nextState);
                                process.CCVersionInfo = patchProcess.CCVersionInfo;
                                process.WebFileSize = fileSize;
                                AddPatchProcess(process);
                                LogFormat(Status.Complete, state, nextState, $"{patchDataFile} {fileSize}({FileExtension.GetFileSize(fileSize)})");
                            });
                        }
                        break;
                        #endregion
                    }
                // Checks a background CC file already on disk: a CRC match counts it as fetched,
                // and a mismatch deletes it and downloads it again.
                case PatchState.CCBackgroundDownloadFileCRCCheck:
                    {
                        #region
                        string downloadPath = patcherData.LocalGameBinDir;

                        CCVersionInfo versionInfo = patchProcess.CCVersionInfo;
                        string patchDataFile = patchProcess.CCVersionInfo.CCDataFileName;
                        string fileCRC = patchProcess.CCVersionInfo.CCFileCRC;
                        double fileSize = patchProcess.WebFileSize;

                        string downloadFilePath = downloadPath + @"\" + patchDataFile;
                        int version = patchProcess.CCVersionInfo.Version;
                        LogFormat(Status.Start, state, $"{downloadFilePath} {fileSize}({FileExtension.GetFileSize(fileSize)}) /  CRC ({fileCRC})");
                        SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_49,
                            $"v{version} ({FileExtension.GetFileSize(fileSize)})");

                        bool fileSizeCheck = false;
                        if (patchProcess.VersionInfo?.FileSize > 0)
                            fileSizeCheck = true;

                        FileCheckHelper.CRCFileCheckWorker(downloadFilePath, fileCRC, () =>
                        {
                            // Raising the base after a good file makes the next
                            // CCBackgroundDownloadFileSize pass a higher value to its lookups.
                            BackGroundDownloadCCVersion++;
                            nextState = PatchState.CCBackgroundDownloadFileSize;
                            PatchProcess process = new PatchProcess(nextState);
                            process.CCVersionInfo = versionInfo;
                            process.WebFileSize = fileSize;
                            AddPatchProcess(process);
                            LogFormat(Status.Complete, state, nextState, downloadFilePath);
                        },
                        msg =>
                        {
                            // A bad or partial file is removed before the download, with a short
                            // pause after the delete.
                            if (FileExtension.FileExists(downloadFilePath))
                            {
                                FileExtension.FileDelete(downloadFilePath);
                                System.Threading.Thread.Sleep(10);
                            }

                            nextState = PatchState.CCBackgroundDownloadPatchFile;

                            PatchProcess process = new PatchProcess(nextState);
                            process.CCVersionInfo = patchProcess.CCVersionInfo;
                            process.WebFileSize = fileSize;
                            AddPatchProcess(process);
                            LogFormat(Status.Complete, state, nextState, $"{downloadFilePath} - Local {msg}");
                        }, fileSizeCheck);
                        break;
                        #endregion
                    }
                // Downloads a background CC file through DownloadFile after deleting any copy
                // under the final name.
                case PatchState.CCBackgroundDownloadPatchFile:
                    {
                        #region
                        string patchServerAddress = patcherData.PatchServerAddress;
                        string downloadPath = patcherData.LocalGameBinDir;

                        string patchDataFile = patchProcess.CCVersionInfo.CCDataFileName;
                        int version = patchProcess.CCVersionInfo.Version;

                        double fileSize = patchProcess.WebFileSize;
                        patchProcess.NextState = PatchState.CCBackgroundDownloadPatchFileCRCCheck;
                        CCVersionInfo versionInfo = patchProcess.CCVersionInfo;

                        string downloadFilePath = downloadPath + @"\" + patchDataFile;
                        FileExtension.FileDelete(downloadFilePath);
                        LogFormat(Status.Start, state, downloadFilePath);

                        // Passes 32 as the buffer size instead of DownloadFile's default of 8192.
                        DownloadFile(patchProcess, patchServerAddress, patchDataFile, fileSize, downloadPath, version, () =>
                        {
                            nextState = PatchState.CCBackgroundDownloadPatchFileCRCCheck;
                            PatchProcess process = new PatchProcess(nextState);
                            process.CCVersionInfo = versionInfo;
                            process.WebFileSize = fileSize;
                            AddPatchProcess(process);
                            LogFormat(Status.Complete, state, nextState, downloadFilePath);

                            System.Threading.Thread.Sleep(10);
                        }, 32);
                        break;
                        #endregion
                    }
                // Verifies a background CC download; a match raises the base and returns to the
                // size step, and a mismatch ends the run through PatchFailed inside
                // DownloadFileCRCCheck.
                case PatchState.CCBackgroundDownloadPatchFileCRCCheck:
                    {
                        #region
                        string patchServerAddress = patcherData.PatchServerAddress;
                        string downloadPath = patcherData.LocalGameBinDir;

                        string patchDataFile = patchProcess.CCVersionInfo.CCDataFileName;
                        string fileCRC = patchProcess.CCVersionInfo.CCFileCRC;
                        int version = patchProcess.CCVersionInfo.Version;
                        double fileSize = patchProcess.WebFileSize;

                        LogFormat(Status.Start, state, $"{patchDataFile} / CRC {fileCRC} / Size {fileSize}({FileExtension.GetFileSize(fileSize)})");

                        patchProcess.NextState = PatchState.CCBackgroundDownloadFileSize;

                        CCVersionInfo versionInfo = patchProcess.CCVersionInfo;

                        DownloadFileCRCCheck(patchProcess, downloadPath, patchDataFile, fileCRC, fileSize, version, () =>
                        {
                            BackGroundDownloadCCVersion++;
                            nextState = PatchState.CCBackgroundDownloadFileSize;
                            PatchProcess process = new PatchProcess(nextState);
                            process.CCVersionInfo = versionInfo;
                            process.WebFileSize = fileSize;
                            AddPatchProcess(process);
                            LogFormat(Status.Complete, state, nextState, $"{patchDataFile}");
                        });
                        break;
                        #endregion
                    }
                // Foreground CC loop, entered when the user answers Yes in CheckVersion: each CC
                // file is sized, checked, downloaded if needed and applied, with LauncherStart
                // once none remain.
                case PatchState.CCDownloadFileSize:
                    {
                        #region
                        int versionInfoCount = patcherData.GetVersionInfoCount(state);
                        patchProcess.CCVersionInfo = patcherData.GetNextCCVersionInfo();
                        if (versionInfoCount == 0 || patchProcess.CCVersionInfo == null)
                        {
                            nextState = PatchState.LauncherStart;
                            SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_45);
                            AddPatchProcess(new PatchProcess(nextState));
                            LogFormat(Status.None, state, nextState, $"Download File Count = 0");
                        }
                        else
                        {
                            // Progress uses TotalDownloadCount, which CheckVersion set to the CC
                            // count before queuing this step.
                            if (TotalDownloadCount > 0)
                                StateProgress = (TotalDownloadCount - versionInfoCount) / (float)TotalDownloadCount * 100;

                            string patchServerAddress = patcherData.PatchServerAddress;
                            string patchDataFile = patchProcess.CCVersionInfo.CCDataFileName;
                            int version = patchProcess.CCVersionInfo.Version;

                            patchProcess.NextState = PatchState.CCDownloadFileCRCCheck;
                            LogFormat(Status.Start, state, patchDataFile);
                            DownloadFileSize(patchProcess.State, patchServerAddress, patchDataFile, (fileSize) =>
                            {
                                nextState = PatchState.CCDownloadFileCRCCheck;
                                SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_48 ?? "",
                                $"v{version} ({FileExtension.GetFileSize(fileSize)})");

                                PatchProcess process = new PatchProcess(nextState);
                                process.CCVersionInfo = patchProcess.CCVersionInfo;
                                process.WebFileSize = fileSize;
                                AddPatchProcess(process);
                                LogFormat(Status.Complete, state, nextState, $"{patchDataFile} {fileSize}({FileExtension.GetFileSize(fileSize)})");
                            });
                        }
                        break;
                        #endregion
                    }
                // Checks a CC file already on disk: a match goes straight to CCPatchApply, and a
                // mismatch deletes it and queues a download.
                case PatchState.CCDownloadFileCRCCheck:
                    {
                        #region
                        string downloadPath = patcherData.LocalGameBinDir;

                        CCVersionInfo versionInfo = patchProcess.CCVersionInfo;
                        string patchDataFile = patchProcess.CCVersionInfo.CCDataFileName;
                        string fileCRC = patchProcess.CCVersionInfo.CCFileCRC;
                        double fileSize = patchProcess.WebFileSize;

                        string downloadFilePath = downloadPath + @"\" + patchDataFile;
                        int version = patchProcess.CCVersionInfo.Version;
                        LogFormat(Status.Start, state, $"{downloadFilePath} / CRC {fileCRC} / Size {fileSize}({FileExtension.GetFileSize(fileSize)})");
                        SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_49,
                            $"v{version} ({FileExtension.GetFileSize(fileSize)})");

                        bool fileSizeCheck = false;
                        if (patchProcess.VersionInfo?.FileSize > 0)
                            fileSizeCheck = true;

                        FileCheckHelper.CRCFileCheckWorker(downloadFilePath, fileCRC, () =>
                        {
                            nextState = PatchState.CCPatchApply;
                            SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_50);

                            PatchProcess process = new PatchProcess(nextState);
                            process.CCVersionInfo = versionInfo;
                            process.WebFileSize = fileSize;
                            AddPatchProcess(process);
                            LogFormat(Status.Complete, state, nextState, downloadFilePath);
                        },
                        msg =>
                        {
                            if (FileExtension.FileExists(downloadFilePath))
                            {
                                FileExtension.FileDelete(downloadFilePath);
                                System.Threading.Thread.Sleep(10);
                            }

                            nextState = PatchState.CCDownloadPatchFile;
                            // Besides the regular step log, the mismatch is logged with file, size
                            // and CRC before the download is queued.
                            LogInfo($"[Patch] [{(int)state}. {state}] [Error] {downloadFilePath} / Size:{FileExtension.GetFileSize(fileSize)} / CRC:{fileCRC} - {msg} -> [{(int)nextState}. {nextState}]");
                            SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_50);

                            PatchProcess process = new PatchProcess(nextState);
                            process.CCVersionInfo = versionInfo;
                            process.WebFileSize = fileSize;
                            AddPatchProcess(process);
                            LogFormat(Status.Complete, state, nextState, $"{downloadFilePath} - {msg}");
                        }, fileSizeCheck);
                        break;
                        #endregion
                    }
                // Downloads a CC file with DownloadFile's default buffer, then queues the
                // post-download CRC check.
                case PatchState.CCDownloadPatchFile:
                    {
                        #region
                        string patchServerAddress = patcherData.PatchServerAddress;
                        string downloadPath = patcherData.LocalGameBinDir;

                        string patchDataFile = patchProcess.CCVersionInfo.CCDataFileName;
                        int version = patchProcess.CCVersionInfo.Version;

                        double fileSize = patchProcess.WebFileSize;
                        patchProcess.NextState = PatchState.CCDownloadPatchFileCRCCheck;
                        CCVersionInfo versionInfo = patchProcess.CCVersionInfo;

                        LogFormat(Status.Start, state, $"{patchDataFile} {fileSize}({FileExtension.GetFileSize(fileSize)})");

                        DownloadFile(patchProcess, patchServerAddress, patchDataFile, fileSize, downloadPath, version, () =>
                        {
                            nextState = PatchState.CCDownloadPatchFileCRCCheck;
                            PatchProcess process = new PatchProcess(nextState);
                            process.CCVersionInfo = versionInfo;
                            process.WebFileSize = fileSize;
                            AddPatchProcess(process);
                            LogFormat(Status.Complete, state, nextState, patchDataFile);

                            System.Threading.Thread.Sleep(10);
                        });
                        break;
                        #endregion
                    }
                // Fatal post-download check for CC files; a match queues CCPatchApply with the CC
                // version info.
                case PatchState.CCDownloadPatchFileCRCCheck:
                    {
                        #region
                        string patchServerAddress = patcherData.PatchServerAddress;
                        string downloadPath = patcherData.LocalGameBinDir;

                        string patchDataFile = patchProcess.CCVersionInfo.CCDataFileName;
                        string fileCRC = patchProcess.CCVersionInfo.CCFileCRC;
                        int version = patchProcess.CCVersionInfo.Version;
                        double fileSize = patchProcess.WebFileSize;

                        LogFormat(Status.Start, state, $"{patchDataFile} / CRC {fileCRC} / Size {fileSize}({FileExtension.GetFileSize(fileSize)})");

                        patchProcess.NextState = PatchState.CCPatchApply;

                        CCVersionInfo versionInfo = patchProcess.CCVersionInfo;

                        SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_49,
                            $"v{version} ({FileExtension.GetFileSize(fileSize)})");

                        DownloadFileCRCCheck(patchProcess, downloadPath, patchDataFile, fileCRC, fileSize, version, () =>
                        {
                            nextState = PatchState.CCPatchApply;
                            SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_50);

                            PatchProcess process = new PatchProcess(nextState);
                            process.CCVersionInfo = versionInfo;
                            process.WebFileSize = fileSize;
                            AddPatchProcess(process);
                            LogFormat(Status.Complete, state, nextState, $"{patchDataFile}");
                        });
                        break;
                        #endregion
                    }
                // Applies one CC patch, stores it as CCPatchVersion and returns to CheckVersion,
                // which picks the next CC version or finishes.
                case PatchState.CCPatchApply:
                    {
                        #region
                        if (patchProcess.CCVersionInfo == null)
                        {
                            nextState = PatchState.LauncherStart;
                            AddPatchProcess(new PatchProcess(nextState));
                            LogFormat(Status.None, state, nextState, $"process.CCVersionInfo == null");
                            break;
                        }

                        string gameRootPath = patcherData.LocalGameRootDir;
                        string downloadPath = patcherData.LocalGameBinDir;

                        string patchDataFile = patchProcess.CCVersionInfo.CCDataFileName;
                        int version = patchProcess.CCVersionInfo.Version;
                        LogFormat(Status.Start, state, $"v{version} / {patchDataFile}");

                        // Success returns to CheckVersion, so it prompts again for any CC versions
                        // still pending after this one.
                        patchProcess.NextState = PatchState.CheckVersion;
                        PatchApply(patchProcess, gameRootPath, downloadPath, patchDataFile, version, () =>
                        {
                            SetUIVersion(state, patcherData);
                            PatcherData.SetVersion(VersionState.CCPatchVersion, version);
                            SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_55);

                            System.Threading.Thread.Sleep(10);
                            GC.Collect();
                            GC.WaitForPendingFinalizers();
                            System.Threading.Thread.Sleep(10);
                            FileExtension.FileDelete(downloadPath + @"\" + patchDataFile);

                            nextState = PatchState.CheckVersion;
                            AddPatchProcess(new PatchProcess(nextState));
                            LogFormat(Status.Complete, state, nextState, $"Success " + patchDataFile);
                        }, (process, status) =>
                        {
                            // CC apply failures go to CCPatchApplyErrorRepair with the failing
                            // file name, whatever the game type.
                            string patchFilename = process.RepairFileName;
                            SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_56, "", patchFilename);

                            nextState = PatchState.CCPatchApplyErrorRepair;

                            process.State = nextState;
                            process.CCVersionInfo = patchProcess.CCVersionInfo;
                            process.RepairFileName = patchProcess.RepairFileName;
                            AddPatchProcess(process);
                            LogFormat(Status.Failed, state, nextState, $"({status}) {patchFilename}");
                        });
                        break;
                        #endregion
                    }
                // Repairs the failing file for the CC path and queues CCPatchApply again with the
                // same CC version info.
                case PatchState.CCPatchApplyErrorRepair:
                    {
                        #region
                        string patchServerAddress = patcherData.PatchServerAddress;
                        string gameRootPath = patcherData.LocalGameRootDir;

                        patchProcess.NextState = PatchState.CCPatchApply;
                        int version = patchProcess.CCVersionInfo.Version;

                        LogFormat(Status.Start, state, $"v{version} {patchProcess.RepairFileName}");
                        SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_60);
                        PatchApplyErrorRepair(patchProcess, patchServerAddress, gameRootPath, version, (process) =>
                        {
                            SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_59);

                            nextState = PatchState.CCPatchApply;

                            process.State = nextState;
                            process.CCVersionInfo = patchProcess.CCVersionInfo;
                            AddPatchProcess(process);
                            LogFormat(Status.Complete, state, nextState, patchProcess.RepairFileName);
                        });
                        break;
                        #endregion
                    }
                // Decides whether a restore point must be created: only with auto backup enabled
                // and a positive BackupVersion in the patch info. Example: BackupVersion 30 with a
                // saved backup at 28 replaces it, while a saved backup at 30 goes on to launch.
                case PatchState.CheckRestorePoint:
                    {
                        if (MainWindow.MainWindowViewModel.LauncherSettingData.IsAutoBackup == true)
                        {
                            int backupVersion = patcherData.PatchInfo.BackupVersion;
                            if (backupVersion > 0)
                            {
                                NXPatchVersionInfo patchVersionInfo = NXPatchVersionInfo.Load(BasePath.BackupClientVersionPath(LauncherConfig.BackupPath));
                                // No readable backup info means no usable backup yet, so a fresh
                                // copy is made without deleting anything first.
                                if (patchVersionInfo == null)
                                {
                                    nextState = PatchState.RestorePointClientCopy;
                                    AddPatchProcess(new PatchProcess(nextState));
                                    break;
                                }
                                else if (backupVersion > patchVersionInfo.Version)
                                {
                                    nextState = PatchState.RestorePointOldClientDelete;
                                    AddPatchProcess(new PatchProcess(nextState));
                                    break;
                                }

                            }
                        }

                        // Every other case, including auto backup off, BackupVersion 0 or an
                        // up-to-date backup, ends in LauncherStart.
                        nextState = PatchState.LauncherStart;
                        AddPatchProcess(new PatchProcess(nextState));
                        LogFormat(Status.None, state, nextState, $"BackupVersion({patcherData.PatchInfo.BackupVersion})");
                        break;
                    }
                // Removes an outdated backup client before a new copy; the exit button stays
                // disabled until the step finishes or fails.
                case PatchState.RestorePointOldClientDelete:
                    {
                        MainWindow.SetEnabledExitButton(false);
                        // The backup version file is deleted before the folder, so an interrupted
                        // delete does not leave a version number next to a partial backup.
                        FileExtension.FileDelete(BasePath.BackupVersionPath(LauncherConfig.BackupPath));
                        System.Threading.Thread.Sleep(10);
                        string backupClientPath = LauncherConfig.BackupPath + @"\" + BasePath.ClientRootFolderName;
                        // With no backup folder left there is nothing to delete, and the step
                        // moves straight to the copy.
                        if (DirectoryExtension.DirectoryExists(backupClientPath) == false)
                        {
                            nextState = PatchState.RestorePointClientCopy;
                            AddPatchProcess(new PatchProcess(nextState));
                            LogInfo($"[RestorePoint] [{(int)state}. {state}] -> [{(int)nextState}. {nextState}]");
                            break;
                        }

                        SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_74);
                        if (Stopwatch.IsRunning)
                            Stopwatch.Stop();

                        Stopwatch.Start();

                        var backupClientInfo = new FolderDeleteWorkController(backupClientPath);
                        int totalItemCount = backupClientInfo.FilesCount;
                        DateTime checkDownloadTime = DateTime.Now;

                        DateTime checkDateTime = DateTime.Now;
                        LogFormat(Status.Start, state, $"Delete({totalItemCount}) : {backupClientPath}");

                        backupClientInfo.OnProgress += (sender, eventArgs) =>
                        {
                            // Progress is redrawn at most every 100 ms. Example: 250 of 1000 files
                            // deleted gives 25 percent.
                            if ((DateTime.Now - checkDateTime).TotalMilliseconds > 100)
                            {
                                checkDateTime = DateTime.Now;
                                float percent = (float)eventArgs.BytesReceived / totalItemCount * 100;
                                SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_74,
                                    RalleRa.Resources.LangStr.TEXT_MESSAGE_75,
                                    $"Deleting Backup : {eventArgs.BytesReceived} / {totalItemCount}",
                                    0, percent);
                            }
                        };

                        backupClientInfo.OnCompleted += (sender, count) =>
                        {
                            // The completion handler does nothing once the failure handler has
                            // marked this step PatchFailed.
                            if (nextState == PatchState.PatchFailed) return;

                            Stopwatch.Stop();

                            SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_74,
                                RalleRa.Resources.LangStr.TEXT_MESSAGE_76,
                                $"Delete : {count} / {totalItemCount}",
                                0, 100);

                            nextState = PatchState.RestorePointClientCopy;
                            AddPatchProcess(new PatchProcess(nextState));
                            LogFormat(Status.Complete, state, nextState, totalItemCount.ToString(), checkDownloadTime);
                        };

                        backupClientInfo.OnFailed += (sender, msg) =>
                        {
                            // The exit button is re-enabled before the guard, so it comes back
                            // even when this step has already been marked failed.
                            MainWindow.SetEnabledExitButton(true);

                            if (nextState == PatchState.PatchFailed) return;

                            Stopwatch.Stop();
                            SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_74,
                                RalleRa.Resources.LangStr.TEXT_MESSAGE_77);

                            ErrorCode errorCode = ErrorCode.CreateRestorePointDeleteFailed;
                            MessageBoxResult result = MessageBoxExtension.Error(RalleRa.Resources.LangStr.TEXT_MESSAGE_77, (int)errorCode,
                                RalleRa.Resources.LangStr.TEXT_MESSAGE_94);
                            // OK retries the whole restore-point decision from CheckRestorePoint;
                            // any other answer ends the run through PatchFailed.
                            if (result == MessageBoxResult.OK)
                                nextState = PatchState.CheckRestorePoint;
                            else
                                nextState = PatchState.PatchFailed;

                            AddPatchProcess(new PatchProcess(nextState));
                            LogFormat(Status.Failed, state, nextState, msg, checkDownloadTime, errorCode);
                        };
                        backupClientInfo.Start();
                        break;
                    }
                // Copies the whole game root to the backup folder after checking the backup drive
                // has room.
                case PatchState.RestorePointClientCopy:
                    {
                        MainWindow.SetEnabledExitButton(false);

                        string backupClientPath = LauncherConfig.BackupPath + @"\" + BasePath.ClientRootFolderName;
                        string gameRootPath = patcherData.LocalGameRootDir;

                        // Game size is the full recursive size of the game root; free space is
                        // taken from the first ready drive whose name appears in BackupPath.
                        long totalDirectorySize = DirectoryExtension.DirectorySize(gameRootPath, true);
                        long driveSize = 0;
                        try
                        {
                            foreach (DriveInfo drive in DriveInfo.GetDrives())
                            {
                                if (drive.IsReady == true && LauncherConfig.BackupPath.Contains(drive.Name))
                                {
                                    driveSize = drive.AvailableFreeSpace;
                                    break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A drive enumeration error is only logged; driveSize stays 0, and the
                            // size check below is skipped.
                            ErrorCode errorCode = ErrorCode.CreateRestorePointCopyFailed;
                            LogFormat(Status.Failed, state, nextState, ex.Message, errorCode);
                        }

                        LogFormat(Status.Start, state, $"GameSize = {totalDirectorySize}({FileExtension.GetFileSize(totalDirectorySize)}) / DriveSize = {driveSize}({FileExtension.GetFileSize(driveSize)})");

                        // The check runs only when a drive was found. Example: a 40 GB game with
                        // 30 GB free fails, and a free space of 0 (no drive found) lets the copy
                        // proceed.
                        if (driveSize != 0 && totalDirectorySize > driveSize)
                        {
                            MainWindow.SetEnabledExitButton(true);

                            SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_78, RalleRa.Resources.LangStr.TEXT_MESSAGE_80);
                            ErrorCode errorCode = ErrorCode.CreateRestorePointCopyFailed;
                            MessageBoxResult result = MessageBoxExtension.Error(RalleRa.Resources.LangStr.TEXT_MESSAGE_80, (int)errorCode,
                                $"{RalleRa.Resources.LangStr.TEXT_MESSAGE_96} ({FileExtension.GetFileSize(totalDirectorySize)})");
                            // Only OK sets PatchFailed; any other answer queues a process whose
                            // state is still None, which no case handles.
                            if (result == MessageBoxResult.OK)
                                nextState = PatchState.PatchFailed;

                            AddPatchProcess(new PatchProcess(nextState));
                            LogFormat(Status.Failed, state, nextState, $"{RalleRa.Resources.LangStr.TEXT_MESSAGE_80}|{RalleRa.Resources.LangStr.TEXT_MESSAGE_96} gameSize({totalDirectorySize}) > driveSize({driveSize})", errorCode);
                            break;
                        }

                        // Any old backup folder is removed first, so the copy starts into an empty
                        // target.
                        if (DirectoryExtension.DirectoryExists(backupClientPath) == true)
                            DirectoryExtension.DirectoryDelete(backupClientPath, true);

                        if (Stopwatch.IsRunning)
                            Stopwatch.Stop();

                        Stopwatch.Start();

                        SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_74);
                        var backupClientInfo = new FolderCopyWorkController(gameRootPath, backupClientPath);
                        int totalItemCount = backupClientInfo.FilesCount;
                        DateTime checkDownloadTime = DateTime.Now;

                        DateTime checkDateTime = DateTime.Now;
                        LogFormat(Status.Start, state, $"Copy({totalItemCount}) / {gameRootPath} -> {backupClientPath}");

                        backupClientInfo.OnProgress += (sender, eventArgs) =>
                        {
                            if ((DateTime.Now - checkDateTime).TotalMilliseconds > 100)
                            {
                                checkDateTime = DateTime.Now;
                                float percent = (float)eventArgs.BytesReceived / totalItemCount * 100;
                                
                                // The total bar is held at 50 during the copy, with the copied
                                // file count as the current bar.
                                SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_74,
                                    $"{RalleRa.Resources.LangStr.TEXT_MESSAGE_78} (v{patcherData.PatchInfo.NewVersionInfo})",
                                    $"Backup Client : {eventArgs.BytesReceived} / {totalItemCount}",
                                    50, percent);
                            }
                        };

                        backupClientInfo.OnCompleted += (sender, count) =>
                        {
                            if (nextState == PatchState.PatchFailed) return;

                            Stopwatch.Stop();

                            SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_74,
                                RalleRa.Resources.LangStr.TEXT_MESSAGE_79 ?? "",
                                $"Copy : {count} / {totalItemCount}",
                                50, 100);

                            // A finished copy goes on to record which version the backup holds.
                            nextState = PatchState.RestorePointVersionSave;
                            AddPatchProcess(new PatchProcess(nextState));
                            LogFormat(Status.Complete, state, nextState, $"{RalleRa.Resources.LangStr.TEXT_MESSAGE_79} / {totalItemCount}", checkDownloadTime);
                        };

                        backupClientInfo.OnFailed += (sender, msg) =>
                        {
                            MainWindow.SetEnabledExitButton(true);

                            if (nextState == PatchState.PatchFailed) return;

                            Stopwatch.Stop();
                            SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_78,
                                RalleRa.Resources.LangStr.TEXT_MESSAGE_80);

                            ErrorCode errorCode = ErrorCode.CreateRestorePointCopyFailed;
                            MessageBoxResult result = MessageBoxExtension.Error(RalleRa.Resources.LangStr.TEXT_MESSAGE_80, (int)errorCode, RalleRa.Resources.LangStr.TEXT_MESSAGE_94, msg, MessageBoxButton.OKCancel);
                            // OK restarts from CheckRestorePoint, which sees no readable backup
                            // info and queues a fresh copy; any other answer ends the run.
                            if (result == MessageBoxResult.OK)
                                nextState = PatchState.CheckRestorePoint;
                            else
                                nextState = PatchState.PatchFailed;

                            AddPatchProcess(new PatchProcess(nextState));
                            LogFormat(Status.Failed, state, nextState, msg, checkDownloadTime, errorCode);
                        };
                        backupClientInfo.Start();
                        break;
                    }
                // Writes the current patch version to the backup version file; SetUIVersion reads
                // that file for the Backup label, and the restore path formats the hash file name
                // from it.
                case PatchState.RestorePointVersionSave:
                    {
                        int version = PatcherData.GetVersion(state);
                        string versionPath = BasePath.BackupVersionPath(LauncherConfig.BackupPath);
                        LogFormat(Status.Start, state, $"[RestorePoint Version Save] {versionPath} ({version})");

                        FileExtension.FileSave(versionPath, version);

                        nextState = PatchState.LauncherStart;
                        AddPatchProcess(new PatchProcess(nextState));
                        LogFormat(Status.Complete, state, nextState, $"[RestorePoint Version Save]");

                        MainWindow.SetEnabledExitButton(true);
                        break;
                    }
                // First restore step: checks space, then downloads the hash list for the saved
                // backup version into the launcher directory.
                case PatchState.RestoreDownloadHashData:
                    {
                        MainWindow.SetEnabledExitButton(false);

                        string backupClientPath = LauncherConfig.BackupPath + @"\" + BasePath.ClientRootFolderName;
                        string gameRootPath = patcherData.LocalGameRootDir;

                        long totalDirectorySize = DirectoryExtension.DirectorySize(gameRootPath, true);
                        var totalBackupDirectorySize = DirectoryExtension.DirectorySize(backupClientPath, true);
                        long driveSize = 0;
                        try
                        {
                            foreach (DriveInfo drive in DriveInfo.GetDrives())
                            {
                                if (drive.IsReady == true && LauncherConfig.BackupPath.Contains(drive.Name))
                                {
                                    driveSize = drive.AvailableFreeSpace;
                                    break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            ErrorCode errorCode = ErrorCode.CreateRestorePointCopyFailed;
                            LogFormat(Status.Failed, state, nextState, ex.Message, errorCode);
                        }

                        LogFormat(Status.Start, state, $"GameSize = {totalDirectorySize}({FileExtension.GetFileSize(totalDirectorySize)}) / DriveSize = {driveSize}({FileExtension.GetFileSize(driveSize)})");

                        if (driveSize != 0 && totalDirectorySize > driveSize)
                        {
                            MainWindow.SetEnabledExitButton(true);

                            SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_78, RalleRa.Resources.LangStr.TEXT_MESSAGE_80);
                            ErrorCode errorCode = ErrorCode.CreateRestorePointCopyFailed;
                            MessageBoxResult result = MessageBoxExtension.Error(RalleRa.Resources.LangStr.TEXT_MESSAGE_80, (int)errorCode,
                                $"{RalleRa.Resources.LangStr.TEXT_MESSAGE_96} ({FileExtension.GetFileSize(totalDirectorySize)})");
                            if (result == MessageBoxResult.OK)
                                nextState = PatchState.PatchFailed;

                            AddPatchProcess(new PatchProcess(nextState));
                            LogFormat(Status.Failed, state, nextState, $"{RalleRa.Resources.LangStr.TEXT_MESSAGE_80}|{RalleRa.Resources.LangStr.TEXT_MESSAGE_96} gameSize({totalDirectorySize}) > driveSize({driveSize})", errorCode);
                            break;
                        }

                        MainWindow.SetEnabledExitButton(false);
                        // The hash file name is BasePath.BackupHashFileName formatted with the
                        // text of the backup version file, so the restore needs the file written
                        // by RestorePointVersionSave.
                        string backupVersion = FileExtension.FileLoad(BasePath.BackupVersionPath(LauncherConfig.BackupPath));
                        string downloadFile = string.Format(BasePath.BackupHashFileName, backupVersion);

                        string downloadFilePath = MainWindowViewModel.LauncherDir + "\\" + downloadFile;

                        // The hash list is fetched from a Hash folder under the server address,
                        // not from the patch server address.
                        string patchDataFileServerAddress = patcherData.ServerAddress + @"/Hash" + @"/" + downloadFile;

                        string logUrl = GetShowUrl(patchDataFileServerAddress);
                        DateTime checkDownloadTime = DateTime.Now;
                        // Any old copy of the hash list is removed before the download so a stale
                        // list cannot be verified against.
                        FileExtension.FileDelete(downloadFilePath);
                        System.Threading.Thread.Sleep(10);
                        if (Stopwatch.IsRunning)
                            Stopwatch.Stop();

                        Stopwatch.Start();

                        SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_81, RalleRa.Resources.LangStr.TEXT_MESSAGE_82);
                        LogFormat(Status.Start, state, logUrl + " -> " + downloadFilePath);
                        this.ClientDownloadWorker.DownloadFileWorker(patchDataFileServerAddress, downloadFilePath, eventArgs =>
                        {
                            double downloadSpeed = eventArgs.BytesReceived / Stopwatch.Elapsed.TotalSeconds;
                            SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_81,
                                    RalleRa.Resources.LangStr.TEXT_MESSAGE_82,
                                    $"Downloading : {FileExtension.GetFileSize(eventArgs.BytesReceived)}'s / {FileExtension.GetFileSize(eventArgs.TotalBytesToReceive)}'s ({eventArgs.ProgressPercentage.ToString("0.##")}%) ({FileExtension.GetFileSize(downloadSpeed)}/s)",
                                    0, eventArgs.ProgressPercentage);
                        }, () =>
                        {
                            Stopwatch.Stop();
                            if (nextState == PatchState.PatchFailed) return;

                            TotalDownloadCount = patcherData.GetVersionInfoCount(state);
                            SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_81, RalleRa.Resources.LangStr.TEXT_MESSAGE_83);

                            nextState = PatchState.RestoreBackupClientVerify;
                            AddPatchProcess(new PatchProcess(nextState));
                            LogFormat(Status.Complete, state, nextState, $"{RalleRa.Resources.LangStr.TEXT_MESSAGE_83} / {downloadFile}", checkDownloadTime);
                        }, (error) =>
                        {
                            MainWindow.SetEnabledExitButton(true);

                            if (nextState == PatchState.PatchFailed) return;
                            Stopwatch.Stop();

                            ErrorCode errorCode = ErrorCode.RestoreHashDataDownloadFailed;
                            SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_81, RalleRa.Resources.LangStr.TEXT_MESSAGE_84);

                            MessageBoxResult result = MessageBoxExtension.Error(RalleRa.Resources.LangStr.TEXT_MESSAGE_84, (int)errorCode,
                                RalleRa.Resources.LangStr.TEXT_MESSAGE_94, error, MessageBoxButton.OKCancel);
                            // OK retries this download step; any other answer ends the run through
                            // PatchFailed.
                            if (result == MessageBoxResult.OK)
                                nextState = PatchState.RestoreDownloadHashData;
                            else
                                nextState = PatchState.PatchFailed;

                            AddPatchProcess(new PatchProcess(nextState));
                            LogFormat(Status.Failed, state, nextState, $"{logUrl} : {error}", checkDownloadTime, errorCode);
                        });

                        break;
                    }
                // Verifies every file of the backup client against the downloaded hash list before
                // anything in the game root is touched.
                case PatchState.RestoreBackupClientVerify:
                    {
                        MainWindow.SetEnabledExitButton(false);
                        string backupClientPath = LauncherConfig.BackupPath + @"\" + BasePath.ClientRootFolderName;
                        string downloadPath = MainWindowViewModel.LauncherDir;
                        string versionPath = BasePath.BackupVersionPath(LauncherConfig.BackupPath);
                        string backupVersion = FileExtension.FileLoad(versionPath);
                        string downloadFile = string.Format(BasePath.BackupHashFileName, backupVersion);
                        string downloadFilePath = downloadPath + @"\" + downloadFile;

                        HashVersion hashVersion = new HashVersion(downloadFilePath);
                        // An empty or unreadable hash list is fatal: the error is shown and
                        // PatchFailed is queued without asking about a retry.
                        if (hashVersion.HashDatas.Count == 0)
                        {
                            MainWindow.SetEnabledExitButton(true);

                            ErrorCode errorCode = ErrorCode.RestoreBackupClientVeryfyFailed;
                            nextState = PatchState.PatchFailed;
                            SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_81,
                                RalleRa.Resources.LangStr.TEXT_MESSAGE_87);
                            MessageBoxExtension.Error($"{RalleRa.Resources.LangStr.TEXT_MESSAGE_87} | Code : {(int)errorCode}");
                            AddPatchProcess(new PatchProcess(nextState));
                            LogFormat(Status.Failed, state, nextState, $"[HashVerify] {downloadFilePath} HashDatas.Count == 0", errorCode);
                            break;
                        }

                        LogFormat(Status.Start, state, $"[HashVerify] {downloadFilePath}");

                        SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_81);
                        DateTime checkDownloadTime = DateTime.Now;

                        DateTime checkDateTime = DateTime.Now;
                        int totalCount = hashVersion.FileCount;

                        if (Stopwatch.IsRunning)
                            Stopwatch.Stop();

                        Stopwatch.Start();

                        FileCheckHelper.HashFileCheckWorker(backupClientPath, hashVersion.HashDatas, (count) =>
                        {
                            checkDateTime = DateTime.Now;
                            // Example: 300 of 1200 files checked gives 25 percent; the total bar
                            // is held at 25 for this stage.
                            float percent = (float)count / totalCount * 100;
                            SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_81,
                                $"{RalleRa.Resources.LangStr.TEXT_MESSAGE_85} (Backup v.{backupVersion})",
                                                $"Verifing Backup {count}/{totalCount}",
                                                25, percent);
                        }, () =>
                        {
                            if (nextState == PatchState.PatchFailed) return;

                            Stopwatch.Stop();

                            SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_81, RalleRa.Resources.LangStr.TEXT_MESSAGE_86);

                            // A verified backup moves on to deleting the current game root; the
                            // hash list is deleted after the next state is queued.
                            nextState = PatchState.RestoreClashClientDelete;
                            AddPatchProcess(new PatchProcess(nextState));
                            LogFormat(Status.Complete, state, nextState, downloadFilePath, checkDownloadTime);

                            System.Threading.Thread.Sleep(10);
                            FileExtension.FileDelete(downloadFilePath);
                        }, (error) =>
                        {
                            MainWindow.SetEnabledExitButton(true);

                            if (nextState == PatchState.PatchFailed) return;

                            Stopwatch.Stop();

                            ErrorCode errorCode = ErrorCode.RestoreBackupClientVeryfyFailed;
                            SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_81, RalleRa.Resources.LangStr.TEXT_MESSAGE_87);

                            MessageBoxResult result = MessageBoxExtension.Error(RalleRa.Resources.LangStr.TEXT_MESSAGE_87, (int)errorCode,
                                RalleRa.Resources.LangStr.TEXT_MESSAGE_94, "", MessageBoxButton.OKCancel);
                            // OK starts the restore again from the hash download; the hash list is
                            // deleted in both outcomes.
                            if (result == MessageBoxResult.OK)
                                nextState = PatchState.RestoreDownloadHashData;
                            else
                                nextState = PatchState.PatchFailed;

                            AddPatchProcess(new PatchProcess(nextState));
                            LogFormat(Status.Failed, state, nextState, error, checkDownloadTime, errorCode);

                            System.Threading.Thread.Sleep(10);
                            FileExtension.FileDelete(downloadFilePath);
                        });
                        break;
                    }
                // Deletes the current game root so the backup can be copied into an empty
                // location.
                case PatchState.RestoreClashClientDelete:
                    {
                        MainWindow.SetEnabledExitButton(false);

                        string gameRootPath = patcherData.LocalGameRootDir;
                        // A missing game root needs no delete, so the step goes straight to the
                        // copy.
                        if (DirectoryExtension.DirectoryExists(gameRootPath) == false)
                        {
                            nextState = PatchState.RestoreBackupClientCopy;
                            LogInfo($"[RestorePoint] [{(int)state}. {state}] -> [{(int)nextState}. {nextState}]");

                            AddPatchProcess(new PatchProcess(nextState));
                            break;
                        }

                        SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_81);
                        if (Stopwatch.IsRunning)
                            Stopwatch.Stop();

                        Stopwatch.Start();

                        var gameFileInfo = new FolderDeleteWorkController(gameRootPath);
                        int totalItemCount = gameFileInfo.FilesCount;
                        LogFormat(Status.Start, state, $"Delete({totalItemCount}) : {gameRootPath}");

                        DateTime checkDownloadTime = DateTime.Now;
                        DateTime checkDateTime = DateTime.Now;
                        gameFileInfo.OnProgress += (sender, eventArgs) =>
                        {
                            if ((DateTime.Now - checkDateTime).TotalMilliseconds > 100)
                            {
                                checkDateTime = DateTime.Now;
                                float percent = (float)eventArgs.BytesReceived / totalItemCount * 100;
                                // The total bar is held at 50 during the delete.
                                SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_81,
                                    RalleRa.Resources.LangStr.TEXT_MESSAGE_88,
                                    $"Deleting Client : {eventArgs.BytesReceived} / {totalItemCount}",
                                    50, percent);
                            }
                        };

                        gameFileInfo.OnCompleted += (sender, count) =>
                        {
                            if (nextState == PatchState.PatchFailed) return;

                            Stopwatch.Stop();

                            SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_81,
                                RalleRa.Resources.LangStr.TEXT_MESSAGE_89,
                                $"Delete : {count} / {totalItemCount}",
                                50, 100);

                            System.Threading.Thread.Sleep(10);
                            nextState = PatchState.RestoreBackupClientCopy;
                            AddPatchProcess(new PatchProcess(nextState));
                            LogFormat(Status.Complete, state, nextState, $"{RalleRa.Resources.LangStr.TEXT_MESSAGE_89} / {totalItemCount}", checkDownloadTime);
                        };

                        gameFileInfo.OnFailed += (sender, msg) =>
                        {
                            MainWindow.SetEnabledExitButton(true);

                            if (nextState == PatchState.PatchFailed) return;

                            Stopwatch.Stop();
                            SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_81,
                                RalleRa.Resources.LangStr.TEXT_MESSAGE_90);

                            ErrorCode errorCode = ErrorCode.RestoreClashClientDeleteFailed;
                            MessageBoxResult result = MessageBoxExtension.Error(RalleRa.Resources.LangStr.TEXT_MESSAGE_90, (int)errorCode,
                                RalleRa.Resources.LangStr.TEXT_MESSAGE_94, msg, MessageBoxButton.OKCancel);
                            // OK starts the restore again from the hash download rather than
                            // retrying only the delete.
                            if (result == MessageBoxResult.OK)
                                nextState = PatchState.RestoreDownloadHashData;
                            else
                                nextState = PatchState.PatchFailed;

                            AddPatchProcess(new PatchProcess(nextState));
                            LogFormat(Status.Failed, state, nextState, msg, checkDownloadTime, errorCode);
                        };
                        gameFileInfo.Start();
                        break;
                    }
                // Copies the backup client back into the game root, then restarts the normal patch
                // run from the restored version.
                case PatchState.RestoreBackupClientCopy:
                    {
                        MainWindow.SetEnabledExitButton(false);

                        string versionPath = BasePath.BackupVersionPath(LauncherConfig.BackupPath);
                        string backupVersion = FileExtension.FileLoad(versionPath);
                        string backupClientPath = LauncherConfig.BackupPath + @"\" + BasePath.ClientRootFolderName;
                        string gameRootPath = patcherData.LocalGameRootDir;

                        // Refuses to copy over an existing game root and sends the run back to the
                        // delete step instead.
                        if (DirectoryExtension.DirectoryExists(gameRootPath) == true)
                        {
                            System.Threading.Thread.Sleep(10);
                            nextState = PatchState.RestoreClashClientDelete;
                            AddPatchProcess(new PatchProcess(nextState));
                            break;
                        }

                        if (Stopwatch.IsRunning)
                            Stopwatch.Stop();

                        Stopwatch.Start();

                        SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_81);
                        var backupClientInfo = new FolderCopyWorkController(backupClientPath, gameRootPath);
                        int totalItemCount = backupClientInfo.FilesCount;
                        DateTime checkDownloadTime = DateTime.Now;

                        DateTime checkDateTime = DateTime.Now;
                        LogFormat(Status.Start, state, $"Copy({totalItemCount}) / {backupClientPath} -> {gameRootPath}");

                        backupClientInfo.OnProgress += (sender, eventArgs) =>
                        {
                            if ((DateTime.Now - checkDateTime).TotalMilliseconds > 100)
                            {
                                checkDateTime = DateTime.Now;
                                float percent = (float)eventArgs.BytesReceived / totalItemCount * 100;
                                // The total bar is held at 75 during the copy.
                                SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_81,
                                    $"{RalleRa.Resources.LangStr.TEXT_MESSAGE_91} (Backup v.{backupVersion})",
                                    $"Restoring Client : {eventArgs.BytesReceived} / {totalItemCount}",
                                    75, percent);
                            }
                        };

                        backupClientInfo.OnCompleted += (sender, count) =>
                        {
                            if (nextState == PatchState.PatchFailed) return;

                            Stopwatch.Stop();

                            SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_81,
                                RalleRa.Resources.LangStr.TEXT_MESSAGE_92);
                            MainWindow.SetEnabledExitButton(true);

                            // Blocks for two seconds inside the completion handler before queuing
                            // StartPatch.
                            System.Threading.Thread.Sleep(2000);
                            // The restored install is patched from the start, so it is brought
                            // from the backup version to the server's current version.
                            nextState = PatchState.StartPatch;
                            AddPatchProcess(new PatchProcess(nextState));
                            LogFormat(Status.Complete, state, nextState, totalItemCount.ToString(), checkDownloadTime);
                        };

                        backupClientInfo.OnFailed += (sender, msg) =>
                        {
                            MainWindow.SetEnabledExitButton(true);

                            if (nextState == PatchState.PatchFailed) return;

                            Stopwatch.Stop();
                            SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_81,
                                RalleRa.Resources.LangStr.TEXT_MESSAGE_93);

                            ErrorCode errorCode = ErrorCode.RestoreBackupClientCopyFailed;
                            MessageBoxResult result = MessageBoxExtension.Error(RalleRa.Resources.LangStr.TEXT_MESSAGE_93, (int)errorCode,
                                RalleRa.Resources.LangStr.TEXT_MESSAGE_94, msg, MessageBoxButton.OKCancel);
                            if (result == MessageBoxResult.OK)
                                nextState = PatchState.RestoreDownloadHashData;
                            else
                                nextState = PatchState.PatchFailed;

                            AddPatchProcess(new PatchProcess(nextState));
                            LogFormat(Status.Failed, state, nextState, msg, checkDownloadTime, errorCode);
                        };
                        backupClientInfo.Start();
                        break;
                    }
                // Starts one background fetch of the next patch file, if one exists and none is
                // running. The file's size is read from the response headers and handed to
                // BackGroundDownloadFile.
                case PatchState.CheckBackGroundDownload:
                    {
                        // An active background fetch makes this a no-op, so overlapping requests
                        // cannot start.
                        if (IsBackGroundDownload) return;

                        // The name comes from GetNextPatchFile with BackGroundDownloadCount as the
                        // offset. Example: current version 105 and count 1 ask for the file
                        // numbered 106.
                        string patchDataFile = GetNextPatchFile(patcherData, BackGroundDownloadCount);
                        if (string.IsNullOrEmpty(patchDataFile))
                        {
                            IsBackGroundDownload = false;
                            break;
                        }

                        string patchServerAddress = patcherData.PatchServerAddress;

                        IsBackGroundDownload = true;
                        state = patchProcess.State;

                        WebClientHelper.OpenReadAsync(patchServerAddress + @"/" + patchDataFile, (sender, eventArgs) =>
                        {
                            var webClient = sender as WebClient;
                            if (webClient.ResponseHeaders != null)
                            {
                                // The Content-Length header string is converted with
                                // Convert.ToInt64, which yields 0 for a missing header.
                                double fileSize = Convert.ToInt64(webClient.ResponseHeaders["Content-Length"]);
                                nextState = PatchState.BackGroundDownloadFile;
                                PatchProcess process = new PatchProcess(nextState);
                                process.WebFileSize = fileSize;
                                AddPatchProcess(process);
                                return;
                            }

                            // Without response headers the flag is cleared and nothing is queued,
                            // so the background chain stops here.
                            IsBackGroundDownload = false;
                        }, (msg) =>
                        {
                            IsBackGroundDownload = false;
                        });
                        break;
                    }
                // Downloads the background file named for the current offset, unless a file of
                // exactly the server's size is already on disk.
                case PatchState.BackGroundDownloadFile:
                    {
                        string patchDataFile = GetNextPatchFile(patcherData, BackGroundDownloadCount);
                        if (string.IsNullOrEmpty(patchDataFile))
                        {
                            IsBackGroundDownload = false;
                            break;
                        }

                        string patchServerAddress = patcherData.PatchServerAddress;
                        string localGameBinDir = patcherData.LocalGameBinDir;


                        state = patchProcess.State;
                        nextState = patchProcess.NextState;
                        double webFileSize = patchProcess.WebFileSize;
                        string downloadFileAddress = patchServerAddress + @"/" + patchDataFile;
                        string downloadFilePath = localGameBinDir + @"\" + patchDataFile;

                        string logUrl = GetShowUrl(downloadFileAddress);
                        double localFileSize = FileExtension.GetFileSize(downloadFilePath);
                        // An existing file matching the server size counts as done: the offset
                        // moves on and the next file is checked on a later tick.
                        if (localFileSize == webFileSize)
                        {
                            LogInfo($"[BGD] [{(int)state}. {state}] [Local Check] {patchDataFile} / {localFileSize} = {webFileSize}");
                            BackGroundDownloadCount++;
                            IsBackGroundDownload = false;

                            nextState = PatchState.CheckBackGroundDownload;
                            AddPatchProcess(new PatchProcess(nextState));
                            break;
                        }

                        DateTime checkDownloadTime = DateTime.Now;

                        LogFormat(Status.Start, state, logUrl + " -> " + downloadFilePath);
                        if (Stopwatch.IsRunning)
                            Stopwatch.Stop();

                        Stopwatch.Start();

                        // Uses a separate FileDownloadWorker with a 32-byte buffer, writing
                        // straight to the final name in the bin directory.
                        FileDownloadWorker clientDownloader = new FileDownloadWorker(downloadFileAddress, downloadFilePath, 32);
                        clientDownloader.OnProgress += (sender, eventArgs) => { };
                        clientDownloader.OnCompleted += (sender, count) =>
                        {
                            Stopwatch.Stop();
                            if (nextState == PatchState.PatchFailed) return;

                            nextState = PatchState.CheckBackGroundDownload;

                            LogFormat(Status.Complete, state, nextState, $"{logUrl} -> {patchDataFile} / [Download Time] {patchDataFile} / Time : {Stopwatch.Elapsed}", checkDownloadTime);
                            // After each download the offset moves on and the flag is cleared
                            // before the next check is queued, so the chain keeps going until
                            // GetNextPatchFile returns nothing or a check fails.
                            BackGroundDownloadCount++;
                            IsBackGroundDownload = false;

                            AddPatchProcess(new PatchProcess(nextState));
                        };

                        clientDownloader.OnFailed += (sender, msg) =>
                        {
                            Stopwatch.Stop();
                            if (nextState == PatchState.PatchFailed) return;

                            // A failed background download is only logged, with the CC code when
                            // the info carries a CC version; nothing is queued, so the background
                            // chain stops.
                            nextState = PatchState.PatchFailed;

                            ErrorCode errorCode = ErrorCode.BackGroundDownloadFailed;

                            if (patcherData.PatchInfo.CCNewversionInfo > 0)
                                errorCode = ErrorCode.CCBackGroundDownloadFailed;
                            else
                                errorCode = ErrorCode.BackGroundDownloadFailed;

                            LogFormat(Status.Failed, state, nextState, $"{logUrl} : {msg} -> Time : {Stopwatch.Elapsed}", checkDownloadTime, errorCode);


                            IsBackGroundDownload = false;
                        };
                        clientDownloader.Start();
                        break;
                    }
                // The failure end of every chain: it logs and returns the page to launcher mode
                // without running the launch-time scripts that LauncherStart runs.
                case PatchState.PatchFailed:
                    {
                        LogInfo($"[Patch] [{(int)state}. {state}] Start");
                        LauncherStart();
                        break;
                    }
                // Final step of a successful run: runs launch-time installers and scripts from the
                // game's utility folders, checks required installers, then gives the page back for
                // launching.
                case PatchState.LauncherStart:
                    {
                        // On servers whose type contains KOR, with the V3Epp directory absent, the
                        // EPPAgentSetup program under the game root is run first; its failure only
                        // shows a warning.
                        if (this.GameSettingData.ServerType.Contains("KOR") && !DirectoryExtension.DirectoryExists(BasePath.V3EppDirectoryPath))
                        {
                            ProcessHelper.CheckProcessRun($@"{patcherData.LocalGameRootDir}\U1Project\Utility\EPPAgentSetup.exe", () =>
                            {
                                LogInfo($"[Patch] [{(int)state}. {state}] [RunScript] Complete");
                            }, (msg) =>
                            {
                                ErrorCode errorCode = ErrorCode.ScriptRunFailed;
                                MessageBoxExtension.Warning($"{RalleRa.Resources.LangStr.TEXT_MESSAGE_69} | Code : {(int)errorCode}");
                                LogError($"[Patch] [{(int)state}. {state}] [RunScript] Error : Scrpit File - {msg} | Code : {(int)errorCode}.{errorCode}");
                            }, true);
                        }



                        // A non-empty result is the path of a required installer missing from the
                        // install location; it is only reported, and launching still continues.
                        string messageBoxString = CheckRequiredInstaller(LocalRequiredInstallerDataPath);
                        if (!string.IsNullOrEmpty(messageBoxString))
                        {
                            MessageBoxExtension.Warning($"{RalleRa.Resources.LangStr.TEXT_MESSAGE_69} | Code : {(int)ErrorCode.NotFindFileRequiredInstaller}\n\n{messageBoxString}");
                            LogError($"[Patch] [{(int)state}. {state}] [Error] CheckRequiredInstaller Install File No Find {LocalRequiredInstallerDataPath} | Code : {(int)ErrorCode.NotFindFileRequiredInstaller}.{ErrorCode.NotFindFileRequiredInstaller}");
                        }


                        // Launch scripts under U1Project are run with the RUNTYPE argument; a
                        // failure shows a warning but does not stop the handoff.
                        ScriptRunHelper.Start(patcherData.LocalGameRootDir + @"\U1Project", () =>
                        {
                            LogInfo($"[Patch] [{(int)state}. {state}] [RunScript] Complete");
                        }, (msg) =>
                        {
                            ErrorCode errorCode = ErrorCode.ScriptRunFailed;
                            MessageBoxExtension.Warning($"{RalleRa.Resources.LangStr.TEXT_MESSAGE_69} | Code : {(int)errorCode}");
                            LogError($"[Patch] [{(int)state}. {state}] [RunScript] Error : Scrpit File - {msg} | Code : {(int)errorCode}.{errorCode}");
                        }, "RUNTYPE");

                        ExecuteHelper.Start($@"{patcherData.LocalGameRootDir}\U1Project\Utility", (msg) =>
                        {
                            ErrorCode errorCode = ErrorCode.ExecuteRunFailed;
                            MessageBoxExtension.Warning($"{RalleRa.Resources.LangStr.TEXT_MESSAGE_69} | Code : {(int)errorCode}");
                            LogError($"[Patch] [{(int)state}. {state}] [Error] Scrpit File {msg} | Code : {(int)errorCode}.{errorCode}");
                        });


                        LogInfo($"[Patch] [{(int)state}. {state}] Start");
                        SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_61);
                        LauncherStart();
                        // After handing back to launcher mode, the page is asked to check its
                        // patch files.
                        Page?.CheckPatchFile();
                        break;
                    }
                // Reached only from CheckVersion when a TVNX or later install has no version data
                // and no backup info; it exits the whole application.
                case PatchState.LauncherShutdown:
                    {
                        Application.Current.Shutdown();
                        break;
                    }
            }
        }

        /// <summary>
        /// Checks required installers once per data file: returns the path of a missing installer
        /// file, or an empty string when all are present, checks are disabled, or they already
        /// passed. Installers whose registry check fails are offered to the user and started on OK.
        /// </summary>
        public string CheckRequiredInstaller(string path)
        {
            // Settings can turn the check off; a null GameSettingData does not count as off.
            if (GameSettingData != null && GameSettingData.IsRequiredInstaller == false)
                return string.Empty;

            bool isInstalled = true;
            RequiredInstallerData requiredInstallerData = RequiredInstallerData.LoadData(path);
            if (requiredInstallerData.InstallFile != null && requiredInstallerData.InstallFile.Length > 0)
            {
                // IsInstall set by an earlier complete pass short-circuits the whole check.
                if (requiredInstallerData.IsInstall == true)
                {
                    return string.Empty;
                }

                string gameRootPath = GameInfo.InstallLocation;
                foreach (var installFile in requiredInstallerData.InstallFile)
                {
                    string installFilePath = gameRootPath + @"\" + installFile.File;

                    // A missing installer file returns at once, before IsInstall is saved, so the
                    // check runs again on the next launch.
                    if (FileExtension.FileExists(installFilePath) == false)
                    {
                        LogError("Not RequiredInstaller File - " + installFilePath);
                        return installFilePath;
                    }

                    // Reset for each file, so one file's failed registry check does not mark the
                    // next one as missing.
                    isInstalled = true;
                    // With subkeys listed, every subkey must exist under the base key; the first
                    // missing one marks the file as not installed.
                    if (installFile.RegSubKeyList != null)
                    {
                        foreach (string regKeys in installFile.RegSubKeyList)
                        {
                            if (RegisterHelper.IsRegistryPath(installFile.RegBaseKey, regKeys, (msg) => { LogError("IsRegistryPath - " + msg); }) == false)
                            {
                                isInstalled = false;
                                break;
                            }
                        }
                    }
                    else if (string.IsNullOrEmpty(installFile.RegValueName) == false && installFile.RegValueName.ToLower().Contains("version"))
                    {
                        // Otherwise, when the value name contains "version" in any letter case,
                        // the registry value is compared with the installer file's own version.
                        string registryData = RegisterHelper.GetRegistryData(installFile.RegBaseKey, installFile.RegValueName, (msg) => { LogError("IsRegistryPath - " + msg); });
                        if (string.IsNullOrEmpty(registryData))
                        {
                            isInstalled = false;
                        }
                        else
                        {
                            // A leading "v" is stripped before parsing. Example: registry "v2.1.0"
                            // becomes 2.1.0; an installer file at 2.2.0 is newer, so it counts as
                            // not installed and is offered.
                            Version registerVersion = new Version(registryData.Replace("v", ""));
                            var fileVersion = FileVersionInfo.GetVersionInfo(installFilePath);
                            if (fileVersion != null)
                            {
                                Version executeVersion = new Version(fileVersion.FileVersion);
                                if (executeVersion > registerVersion)
                                {
                                    isInstalled = false;
                                }
                                LogInfo($"Install File ({installFile.File}) - File Version ({executeVersion}) / Regist Version ({registerVersion})");
                            }
                        }
                    }
                    // Only files judged not installed are offered; the installer starts after an
                    // OK, and the loop goes on to the next file without waiting for it.
                    if (isInstalled == false)
                    {
                        if (MessageBoxExtension.Info(RalleRa.Resources.LangStr.TEXT_MESSAGE_67 + " " + RalleRa.Resources.LangStr.TEXT_MESSAGE_68) == MessageBoxResult.OK)
                        {
                            LogInfo("Prcoess Install File - " + installFilePath);
                            Process.Start(installFilePath);
                        }
                    }
                }
            }

            // Reached after every file was present, whether or not any installer was offered, so
            // later calls return early through IsInstall.
            requiredInstallerData.IsInstall = true;
            RequiredInstallerData.SaveData(requiredInstallerData, path);

            return string.Empty;
        }


        #region DownloadPatchInfo

        /// <summary>
        /// Downloads a patch info file and parses it, then stores it in PatcherData and passes it
        /// to onComplete. Any download or parse failure shows an error and queues PatchFailed
        /// regardless of the dialog result.
        /// </summary>
        public void DownloadPatchInfo(PatchState state, string patchInfoAddress, string patchInfoFile,
            string patchInfoFilePath, Action<CCPatchInfo> onComplete)
        {
            ErrorCode errorCode = ErrorCode.DownloadPatchInfoFileFailed;
            // Local flag shared by the callbacks below: once the error path sets PatchFailed, a
            // completion arriving later is ignored.
            PatchState nextState = PatchState.None;

            string downloadUrl = patchInfoAddress + @"/" + patchInfoFile;
            if (Stopwatch.IsRunning)
                Stopwatch.Stop();

            Stopwatch.Start();

            string logUrl = GetShowUrl(downloadUrl);
            LogInfo($"[Patch] [{(int)state}. {state}] [Start] {logUrl} -> {patchInfoFilePath}");
            SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_37);
            ClientDownloadWorker.DownloadFileWorker(downloadUrl, patchInfoFilePath, eventArgs =>
            {
                double downloadSpeed = eventArgs.BytesReceived / Stopwatch.Elapsed.TotalSeconds;
                SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_37, "", $"Downloading : {FileExtension.GetFileSize(eventArgs.BytesReceived)}'s / {FileExtension.GetFileSize(eventArgs.TotalBytesToReceive)}'s ({eventArgs.ProgressPercentage.ToString("0.##")}%) ({FileExtension.GetFileSize(downloadSpeed)}/s)",
                    0, eventArgs.ProgressPercentage);
            }, () =>
            {
                Stopwatch.Stop();
                if (nextState == PatchState.PatchFailed) return;

                CCPatchInfo patchInfo = null;
                // A path containing the NX version file name is read as NXVersionInfo and wrapped
                // into a CCPatchInfo; any other path is read as CCPatchInfo directly.
                if (patchInfoFilePath.Contains(BasePath.VersionFileName) == true)
                    patchInfo = new CCPatchInfo(XmlLoaderHelper.LoadXML<NXVersionInfo>(patchInfoFilePath));
                else
                    patchInfo = XmlLoaderHelper.LoadXML<CCPatchInfo>(patchInfoFilePath);

                if (patchInfo == null)
                {
                    nextState = PatchState.PatchFailed;
                    LogError($"[Patch] [{(int)state}. {state}] [Error] {patchInfoFilePath} : patchInfo == null -> [{(int)nextState}. {nextState}] / Time : {Stopwatch.Elapsed} | Code : {(int)errorCode}.{errorCode}");
                    SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_38);
                    MessageBoxExtension.Error($"{RalleRa.Resources.LangStr.TEXT_MESSAGE_38} | Code : {(int)errorCode}");
                    AddPatchProcess(new PatchProcess(nextState));
                }
                else
                {
                    // PatchInfo is set here before onComplete runs, so callers that assign it
                    // again store the same object.
                    PatcherData.PatchInfo = patchInfo;
                    onComplete?.Invoke(patchInfo);
                }
            }, error =>
            {
                Stopwatch.Stop();
                if (nextState == PatchState.PatchFailed) return;
                SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_38);
                nextState = PatchState.PatchFailed;

                MessageBoxExtension.Error($"{RalleRa.Resources.LangStr.TEXT_MESSAGE_38} | Code : {(int)errorCode}");
                AddPatchProcess(new PatchProcess(nextState));
                LogError($"[Patch] [{(int)state}. {state}] [Error] {logUrl} : {error} -> [{(int)nextState}. {nextState}] / Time : {Stopwatch.Elapsed} | Code : {(int)errorCode}.{errorCode}");
            });
        }
        #endregion

        #region DownloadFileSize

        /// <summary>
        /// Reads only the response headers of a patch file to learn its size, then passes that size
        /// to onComplete. On failure it shows an error, and an OK queues PatchFailed.
        /// </summary>
        public void DownloadFileSize(PatchState state, string patchServerAddress, string patchDataFile, Action<double> onComplete)
        {
            ErrorCode errorCode = ErrorCode.DownloadFileSizeFailed;
            PatchState nextState = PatchState.None;

            string logUrl = GetShowUrl(patchServerAddress);
            LogInfo($"[Patch] [{(int)state}. {state}] [Start] {patchDataFile}");
            StateLabel = RalleRa.Resources.LangStr.TEXT_MESSAGE_46;
            // The read is opened only for its headers; the body is not saved to disk here.
            WebClientHelper.OpenReadAsync(patchServerAddress + @"/" + patchDataFile, (sender, eventArgs) =>
            {
                var myWebClient = sender as WebClient;
                // A response with no headers counts as failure, so onComplete is never called for
                // it.
                if (myWebClient.ResponseHeaders == null)
                {
                    nextState = PatchState.PatchFailed;
                    string address = GetShowUrl(patchServerAddress);
                    LogError($"[Patch] [{(int)state}. {state}] [Error] {address}/{patchDataFile} : client.ResponseHeaders == null -> [({(int)nextState}) {nextState}] | Code : {(int)errorCode}.{errorCode}");
                    SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_47);
                    MessageBoxResult result = MessageBoxExtension.Error(RalleRa.Resources.LangStr.TEXT_MESSAGE_47, (int)errorCode);
                    if (result == MessageBoxResult.OK)
                        AddPatchProcess(new PatchProcess(nextState));
                    return;
                }

                // A missing Content-Length header yields 0 through Convert.ToInt64, and that 0 is
                // passed on as the size.
                long fileSize = Convert.ToInt64(myWebClient.ResponseHeaders["Content-Length"]);
                LogInfo($"[Patch] [{(int)state}. {state}] [Complete] {logUrl}/{patchDataFile} Size:{FileExtension.GetFileSize(fileSize)}({fileSize})");
                onComplete?.Invoke(fileSize);
            }, (msg) =>
            {
                nextState = PatchState.PatchFailed;
                LogError($"[Patch] [{(int)state}. {state}] [Error] {msg} -> [{(int)nextState}. {nextState}] | Code : {(int)errorCode}.{errorCode}");
                SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_47);
                MessageBoxResult result = MessageBoxExtension.Error(RalleRa.Resources.LangStr.TEXT_MESSAGE_47, (int)errorCode);
                if (result == MessageBoxResult.OK)
                    AddPatchProcess(new PatchProcess(nextState));
            });
        }
        #endregion

        void StartNetworkTimer(int milliseconds = 1000)
        {
        }
        public void StopNetworkTimer()
        {
        }

        private void NetworkTimerTick(object? sender, EventArgs eventArgs)
        {
        }

        #region DownloadPatchFile
        /// <summary>
        /// Downloads a patch file to a .tmp name in downloadPath and renames it to the final name
        /// when finished, then calls onComplete. A temp file already at the expected size is
        /// renamed without downloading. Failures show an error, and an OK queues PatchFailed.
        /// </summary>
        public void DownloadFile(PatchProcess patchProcess, string patchServerAddress, string patchDataFile, double fileSize, string downloadPath, int version, Action onComplete, int bufferSize = 8192)
        {
            ErrorCode errorCode = ErrorCode.DownloadPatchFileFailed;
            PatchState state = patchProcess.State;
            PatchState nextState = patchProcess.NextState;

            double localFileSize = 0;
            string downloadFileAddress = patchServerAddress + @"/" + patchDataFile;

            string downloadFilePath = downloadPath + @"\" + patchDataFile;
            // Example: a patch file named "name.ext" downloads as "name.tmp", so a partial file
            // never sits under the real name the CRC and apply steps read.
            string downloadTempFilePath = downloadPath + @"\" + FileExtension.GetFileNameWithoutExtension(patchDataFile) + ".tmp";
            if (this.Stopwatch.IsRunning)
                this.Stopwatch.Stop();

            if (File.Exists(downloadTempFilePath))
            {
                FileInfo info = new FileInfo(downloadTempFilePath);
                if (info.Length > 0)
                    localFileSize = info.Length;

                // An exact size match means a previous run finished the transfer but never renamed
                // the file; it is renamed, and the download is skipped.
                if (fileSize == localFileSize)
                {
                    LogInfo($"[Patch] [{(int)state}. {state}] [Complete] {patchDataFile}");
                    FileExtension.FileRename(downloadTempFilePath, downloadFilePath);
                    onComplete?.Invoke();
                    return;
                }
            }

            string logUrl = GetShowUrl(downloadFileAddress);
            LogInfo($"[Patch] [{(int)state}. {state}] [Start] {logUrl} ({FileExtension.GetFileSize(fileSize)}) -> {downloadTempFilePath} : LocalFileSize ({localFileSize})");
            SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_51 ?? "",
                $"v{version} ({FileExtension.GetFileSize(fileSize)})");

            DateTime checkDownloadTime = DateTime.Now;
            DateTime checkDateTime = DateTime.Now;
            long secondBytesReceived = 0;
            long beforeBytesReceived = 0;
            long downloadSpeed = 0;

            Stopwatch.Start();

            FileDownloadWorker clientDownloadWorker = new FileDownloadWorker(downloadFileAddress, downloadTempFilePath, bufferSize);
            clientDownloadWorker.OnProgress += (sender, eventArgs) =>
            {
                // Speed is measured in whole-second windows: bytes are summed while under one
                // second has passed since the last redraw, then divided by the elapsed whole
                // seconds. Example: 250,000 bytes summed by the time 1 second has passed gives
                // 250,000 bytes per second.
                int nTimeDiff = (int)(DateTime.Now - checkDateTime).TotalSeconds;
                if (nTimeDiff < 1)
                {
                    secondBytesReceived += eventArgs.BytesReceived - beforeBytesReceived;
                }
                else
                {
                    downloadSpeed = secondBytesReceived / nTimeDiff;
                    checkDateTime = DateTime.Now;
                    secondBytesReceived = 0;
                    SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_51 ?? "",
                    $"v{version} ({FileExtension.GetFileSize(fileSize)})",
                    $"Downloading : {FileExtension.GetFileSize(eventArgs.BytesReceived)}'s / {FileExtension.GetFileSize(eventArgs.TotalBytesToReceive)}'s ({eventArgs.ProgressPercentage.ToString("0.##")}%) ({FileExtension.GetFileSize(downloadSpeed)}/s)",
                    0, eventArgs.ProgressPercentage);
                }
                // The last reported total is kept so the next event adds only the bytes received
                // since then.
                beforeBytesReceived = eventArgs.BytesReceived;
            };

            clientDownloadWorker.OnCompleted += (sender, count) =>
            {
                Stopwatch.Stop();
                if (nextState == PatchState.PatchFailed) return;
                TimeSpan dwTime = DateTime.Now - checkDownloadTime;
                LogInfo($"[Patch] [{(int)state}. {state}] {patchDataFile}({FileExtension.GetFileSize(fileSize)}/{fileSize}) - Download Time({dwTime.Hours.ToString("0.##")}:{dwTime.Minutes.ToString("0.##")}:{dwTime.Seconds.ToString("0.##")})/Total Time({Stopwatch.Elapsed})");

                System.Threading.Thread.Sleep(10);
                // The rename to the final name comes after a short pause and before onComplete, so
                // the next step finds the finished file under its real name.
                FileExtension.FileRename(downloadTempFilePath, downloadFilePath);
                onComplete?.Invoke();
            };

            clientDownloadWorker.OnFailed += (sender, msg) =>
            {
                Stopwatch.Stop();
                if (nextState == PatchState.PatchFailed) return;


                nextState = PatchState.PatchFailed;
                LogError($"[Patch] [{(int)state}. {state}] [Error] {logUrl} : {msg} / {patchDataFile} -> [{(int)nextState}. {nextState}] / Time : {Stopwatch.Elapsed} | Code : {(int)errorCode}.{errorCode}");
                SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_53);

                MessageBoxResult result = MessageBoxExtension.Error(RalleRa.Resources.LangStr.TEXT_MESSAGE_53, (int)errorCode, "", patchDataFile);
                if (result == MessageBoxResult.OK)
                    AddPatchProcess(new PatchProcess(nextState));
            };
            clientDownloadWorker.Start();
        }

        /// <summary>
        /// Downloads straight to the final name, without a temp file. A local file of exactly the
        /// server size counts as done. A new file goes through ClientDownloader and an existing
        /// partial file through ClientDownloadWorker; failures end in PatchFailed after an OK.
        /// </summary>
        public void DownloadPatchFile(PatchProcess patchProcess, string patchServerAddress, string patchDataFile, double fileSize, string downloadPath, int version, Action onComplete)
        {
            ErrorCode errorCode = ErrorCode.DownloadPatchFileFailed;
            PatchState state = patchProcess.State;
            PatchState nextState = patchProcess.NextState;

            string downloadFileAddress = patchServerAddress + @"/" + patchDataFile;
            string downloadFilePath = downloadPath + @"\" + patchDataFile;
            double localFileSize = 0;
            if (this.Stopwatch.IsRunning)
                this.Stopwatch.Stop();

            if (File.Exists(downloadFilePath))
            {
                FileInfo info = new FileInfo(downloadFilePath);
                if (info.Length > 0)
                    localFileSize = info.Length;

                if (fileSize == localFileSize)
                {
                    LogInfo($"[Patch] [{(int)state}. {state}] [Complete] {patchDataFile}");
                    onComplete?.Invoke();
                    return;
                }
            }

            string logUrl = GetShowUrl(downloadFileAddress);
            LogInfo($"[Patch] [{(int)state}. {state}] [Start] {logUrl} ({FileExtension.GetFileSize(fileSize)}) -> {downloadFilePath} : LocalFileSize ({localFileSize})");
            SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_51 ?? "",
                $"v{version} ({FileExtension.GetFileSize(fileSize)})");

            DateTime checkDownloadTime = DateTime.Now;
            DateTime checkDateTime = DateTime.Now;
            long secondBytesReceived = 0;
            long beforeBytesReceived = 0;
            long downloadSpeed = 0;

            Stopwatch.Start();
            StartNetworkTimer(1000);
            // With no usable local file the async downloader is used; the method returns there, so
            // the worker below only handles a partial local file.
            if (localFileSize == 0)
            {
                this.ClientDownloader.DownloadFileAsync(downloadFileAddress, downloadFilePath, eventArgs =>
                {
                    TimerCount = 20;
                    int nTimeDiff = (int)(DateTime.Now - checkDateTime).TotalSeconds;
                    if (nTimeDiff < 1)
                    {
                        secondBytesReceived += eventArgs.BytesReceived - beforeBytesReceived;
                    }
                    else
                    {
                        downloadSpeed = secondBytesReceived / nTimeDiff;
                        checkDateTime = DateTime.Now;
                        secondBytesReceived = 0;
                        SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_51 ?? "",
                $"v{version} ({FileExtension.GetFileSize(fileSize)})",
                $"Downloading : {FileExtension.GetFileSize(eventArgs.BytesReceived)}'s / {FileExtension.GetFileSize(eventArgs.TotalBytesToReceive)}'s ({eventArgs.ProgressPercentage.ToString("0.##")}%) ({FileExtension.GetFileSize(downloadSpeed)}/s)",
                0, eventArgs.ProgressPercentage);
                    }
                    beforeBytesReceived = eventArgs.BytesReceived;
                }, (asyncComplete) =>
                {
                    StopNetworkTimer();
                    Stopwatch.Stop();
                    if (nextState == PatchState.PatchFailed) return;
                    TimeSpan dwTime = DateTime.Now - checkDownloadTime;
                    LogInfo($"[Download Time] {patchDataFile}({FileExtension.GetFileSize(fileSize)}/{fileSize}) : {dwTime.Hours.ToString("0.##")}:{dwTime.Minutes.ToString("0.##")}:{dwTime.Seconds.ToString("0.##")} / Time : {Stopwatch.Elapsed}");

                    onComplete?.Invoke();
                }, (msg) =>
                {
                    StopNetworkTimer();
                    Stopwatch.Stop();
                    if (nextState == PatchState.PatchFailed) return;

                    nextState = PatchState.PatchFailed;
                    LogError($"[Patch] [{(int)state}. {state}] [Error] {logUrl} : {msg} / {patchDataFile} -> [{(int)nextState}. {nextState}] / Time : {Stopwatch.Elapsed} | Code : {(int)errorCode}.{errorCode}");
                    SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_53);

                    MessageBoxResult result = MessageBoxExtension.Error(RalleRa.Resources.LangStr.TEXT_MESSAGE_53, (int)errorCode, "", patchDataFile);
                    if (result == MessageBoxResult.OK)
                        AddPatchProcess(new PatchProcess(nextState));
                });
                return;
            }

            // Used when a smaller local file exists; same progress, completion and failure
            // handling as the branch above.
            ClientDownloadWorker.DownloadFileWorker(downloadFileAddress, downloadFilePath, eventArgs =>
            {
                TimerCount = 20;
                int nTimeDiff = (int)(DateTime.Now - checkDateTime).TotalSeconds;
                if (nTimeDiff < 1)
                {
                    secondBytesReceived += eventArgs.BytesReceived - beforeBytesReceived;
                }
                else
                {
                    downloadSpeed = secondBytesReceived / nTimeDiff;
                    checkDateTime = DateTime.Now;
                    secondBytesReceived = 0;
                    SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_51 ?? "",
                $"v{version} ({FileExtension.GetFileSize(fileSize)})",
                $"Downloading : {FileExtension.GetFileSize(eventArgs.BytesReceived)}'s / {FileExtension.GetFileSize(eventArgs.TotalBytesToReceive)}'s ({eventArgs.ProgressPercentage.ToString("0.##")}%) ({FileExtension.GetFileSize(downloadSpeed)}/s)",
                0, eventArgs.ProgressPercentage);
                }
                beforeBytesReceived = eventArgs.BytesReceived;
            }, () =>
            {
                StopNetworkTimer();
                Stopwatch.Stop();
                if (nextState == PatchState.PatchFailed) return;
                TimeSpan dwTime = DateTime.Now - checkDownloadTime;
                LogInfo($"[Download Time] {patchDataFile}({FileExtension.GetFileSize(fileSize)}/{fileSize}) : {dwTime.Hours.ToString("0.##")}:{dwTime.Minutes.ToString("0.##")}:{dwTime.Seconds.ToString("0.##")} / Time : {Stopwatch.Elapsed}");

                onComplete?.Invoke();
            }, (msg) =>
            {
                StopNetworkTimer();
                Stopwatch.Stop();
                if (nextState == PatchState.PatchFailed) return;

                nextState = PatchState.PatchFailed;
                LogFormat(Status.Failed, state, nextState, $"{logUrl} : {msg} / {patchDataFile}", checkDownloadTime, errorCode);
                SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_53);

                MessageBoxResult result = MessageBoxExtension.Error(RalleRa.Resources.LangStr.TEXT_MESSAGE_53, (int)errorCode, patchDataFile);
                if (result == MessageBoxResult.OK)
                    AddPatchProcess(new PatchProcess(nextState));
            });
        }

        /// <summary>
        /// Same as the other DownloadPatchFile overload, but always uses ClientDownloadWorker and
        /// passes the given buffer size to it.
        /// </summary>
        public void DownloadPatchFile(PatchProcess patchProcess, string patchServerAddress, string patchDataFile, double fileSize, string downloadPath, int version, Action onComplete, int bufferSize)
        {
            ErrorCode errorCode = ErrorCode.DownloadPatchFileFailed;
            PatchState state = patchProcess.State;
            PatchState nextState = patchProcess.NextState;

            string downloadFileAddress = patchServerAddress + @"/" + patchDataFile;
            string downloadFilePath = downloadPath + @"\" + patchDataFile;
            double localFileSize = 0;
            if (this.Stopwatch.IsRunning)
                this.Stopwatch.Stop();

            if (File.Exists(downloadFilePath))
            {
                FileInfo info = new FileInfo(downloadFilePath);
                if (info.Length > 0)
                    localFileSize = info.Length;

                if (fileSize == localFileSize)
                {
                    LogInfo($"[Patch] [{(int)state}. {state}] [Complete] {patchDataFile}");
                    onComplete?.Invoke();
                    return;
                }
            }

            string logUrl = GetShowUrl(downloadFileAddress);
            LogInfo($"[Patch] [{(int)state}. {state}] [Start] {logUrl} ({FileExtension.GetFileSize(fileSize)}) -> {downloadFilePath} : LocalFileSize ({localFileSize})");
            SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_51 ?? "",
                $"v{version} ({FileExtension.GetFileSize(fileSize)})");

            DateTime checkDownloadTime = DateTime.Now;
            DateTime checkDateTime = DateTime.Now;
            long secondBytesReceived = 0;
            long beforeBytesReceived = 0;
            long downloadSpeed = 0;

            Stopwatch.Start();

            ClientDownloadWorker.DownloadFileWorker(downloadFileAddress, downloadFilePath, eventArgs =>
            {
                int nTimeDiff = (int)(DateTime.Now - checkDateTime).TotalSeconds;
                if (nTimeDiff < 1)
                {
                    secondBytesReceived += eventArgs.BytesReceived - beforeBytesReceived;
                }
                else
                {
                    downloadSpeed = secondBytesReceived / nTimeDiff;
                    checkDateTime = DateTime.Now;
                    secondBytesReceived = 0;
                    SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_51 ?? "",
                $"v{version} ({FileExtension.GetFileSize(fileSize)})",
                $"Downloading : {FileExtension.GetFileSize(eventArgs.BytesReceived)}'s / {FileExtension.GetFileSize(eventArgs.TotalBytesToReceive)}'s ({eventArgs.ProgressPercentage.ToString("0.##")}%) ({FileExtension.GetFileSize(downloadSpeed)}/s)",
                0, eventArgs.ProgressPercentage);
                }
                beforeBytesReceived = eventArgs.BytesReceived;
            }, () =>
            {
                Stopwatch.Stop();
                if (nextState == PatchState.PatchFailed) return;
                TimeSpan dwTime = DateTime.Now - checkDownloadTime;
                LogInfo($"[Patch] [{(int)state}. {state}] {patchDataFile}({FileExtension.GetFileSize(fileSize)}/{fileSize}) - Download Time({dwTime.Hours.ToString("0.##")}:{dwTime.Minutes.ToString("0.##")}:{dwTime.Seconds.ToString("0.##")})/Total Time({Stopwatch.Elapsed})");

                onComplete?.Invoke();
            }, (msg) =>
            {
                Stopwatch.Stop();
                if (nextState == PatchState.PatchFailed) return;

                nextState = PatchState.PatchFailed;
                LogError($"[Patch] [{(int)state}. {state}] [Error] {logUrl} : {msg} / {patchDataFile} -> [{(int)nextState}. {nextState}] / Time : {Stopwatch.Elapsed} | Code : {(int)errorCode}.{errorCode}");
                SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_53);

                MessageBoxResult result = MessageBoxExtension.Error(RalleRa.Resources.LangStr.TEXT_MESSAGE_53, (int)errorCode, patchDataFile);
                if (result == MessageBoxResult.OK)
                    AddPatchProcess(new PatchProcess(nextState));
            }, bufferSize);
        }
        #endregion

        #region DownloadFileCRCCheck
        /// <summary>
        /// Verifies a downloaded file's CRC. A match calls onComplete; a mismatch is fatal: the
        /// file is deleted, an error is shown and, on OK, PatchFailed is queued.
        /// </summary>
        public void DownloadFileCRCCheck(PatchProcess patchProcess, string downloadPath, string patchDataFile, string fileCRC, double fileSize, int version, Action onComplete)
        {
            ErrorCode errorCode = ErrorCode.DownloadFileCRCCheckFailed;
            PatchState state = patchProcess.State;
            PatchState nextState = patchProcess.NextState;

            string downloadFilePath = downloadPath + @"\" + patchDataFile;
            LogInfo($"[Patch] [{(int)state}. {state}] [Start] {downloadFilePath} ({FileExtension.GetFileSize(fileSize)}) /  CRC ({fileCRC})");
            SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_49,
            $"v{version} ({FileExtension.GetFileSize(fileSize)})");

            // Size checking is enabled only for a regular VersionInfo with a positive FileSize; CC
            // processes carry no VersionInfo, so it stays off for them.
            bool fileSizeCheck = false;
            if (patchProcess.VersionInfo?.FileSize > 0)
                fileSizeCheck = true;

            FileCheckHelper.CRCFileCheckWorker(downloadFilePath, fileCRC, () =>
            {
                if (nextState == PatchState.PatchFailed) return;

                SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_49);

                LogInfo($"[Patch] [{(int)state}. {state}] [CRC Complete] {downloadFilePath} -> [{(int)nextState}. {nextState}]");
                onComplete?.Invoke();
            }, msg =>
            {
                if (nextState == PatchState.PatchFailed) return;

                // Setting the local flag stops any later callback of this call from continuing.
                nextState = PatchState.PatchFailed;
                LogError($"[Patch] [{(int)state}. {state}] [CRC Error] {patchDataFile} / Size:{FileExtension.GetFileSize(fileSize)}({fileSize}) / CRC : {msg} -> [{(int)nextState}. {nextState}] | Code : {(int)errorCode}.{errorCode}");
                SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_52);
                System.Threading.Thread.Sleep(10);
                // The bad file is deleted after a short pause, so a retry of the run downloads it
                // again.
                FileExtension.FileDelete(downloadFilePath);

                MessageBoxResult result = MessageBoxExtension.Error(RalleRa.Resources.LangStr.TEXT_MESSAGE_52, (int)errorCode, "",
                        patchDataFile);
                if (result == MessageBoxResult.OK)
                    AddPatchProcess(new PatchProcess(nextState));
            }, fileSizeCheck);
        }
        #endregion

        /// <summary>
        /// File count reported by the patch applier for the current patch file; shown as the
        /// denominator in TotalLabel.
        /// </summary>
        private int ApplyFileCount { get; set; } = 0;
        /// <summary>
        /// Applies one patch file to the game root with the 64-bit controller, reporting progress
        /// into the labels. Error and invalid-file events call onFailed with a fresh process
        /// carrying the last started file name, so the caller can repair that file; only a final OK
        /// status calls onComplete.
        /// </summary>
        public void PatchApply(PatchProcess patchProcess, string gameRootPath, string downloadPath, string patchDataFile, int version, Action onComplete, Action<PatchProcess, uint> onFailed)
        {
            PatchState state = patchProcess.State;
            PatchState nextState = patchProcess.NextState;

            LogInfo($"[Patch] [{(int)state}. {state}] Start");
            SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_54);
            int count = 1;

            string patchFilePath = downloadPath + @"\" + patchDataFile;
            LogInfo("[PatchApply] [Patch Start] PatchFile : " + patchFilePath);

            // The empty string argument is passed where the controller takes its third parameter.
            Patch64Controller patchController = new Patch64Controller();
            patchController.PatchApplyWorker(patchFilePath, gameRootPath, string.Empty, (rtState, id, msg, globalProgress, localProgress) =>
            {
                switch (rtState)
                {
                    case RTPatchState.Warning:
                        {
                            LogWarning($"[PatchApply] [{rtState}|{id}] {patchDataFile} - {msg}");
                            break;
                        }
                    case RTPatchState.Info:
                        {
                            LogInfo($"[PatchApply] [{rtState}|{id}] {patchDataFile} - {msg}");
                            break;
                        }
                    // Both error kinds go through onFailed with the id cast to uint; the caller
                    // decides between repair and restore.
                    case RTPatchState.Error:
                    case RTPatchState.InvalidPatchFile:
                        {
                            LogError($"[PatchApply] [{rtState}|{id}] {patchDataFile} :- {msg} / {patchProcess.RepairFileName}");
                            PatchProcess process = new PatchProcess(nextState);
                            process.WebFileSize = patchProcess.WebFileSize;
                            process.RepairFileName = patchProcess.RepairFileName;
                            onFailed?.Invoke(process, (uint)id);
                            break;
                        }
                    // The entry count arrives before any file events; it resets both bars and sets
                    // the denominator for the per-file counter.
                    case RTPatchState.NumEntries:
                        {
                            LogInfo($"[PatchApply] [{rtState}|{id}] {patchDataFile} - File Count : {globalProgress}");
                            ApplyFileCount = (int)globalProgress;
                            CurrentProgress = 0;
                            TotalProgress = 0;
                            break;
                        }
                    // The started file name is stored on the caller's process, which is how the
                    // failure path knows which file to repair.
                    case RTPatchState.Start:
                        {
                            LogInfo($"[PatchApply] [{rtState}|{id}] File - {msg}");
                            patchProcess.RepairFileName = ApplyFile = msg;
                            CurrentProgress = 0;
                            break;
                        }
                    // Example: the third of 12 files shows "v12 (3 / 12)" for version 12, while
                    // the bars take the applier's local and global progress as given.
                    case RTPatchState.Progress:
                        {
                            TotalLabel = $"v{version} ({count} / {ApplyFileCount})";
                            CurrentLabel = "Processing : " + ApplyFile;
                            CurrentProgress = localProgress;
                            TotalProgress = globalProgress;
                            break;
                        }
                    // count starts at 1 and is raised after each finished file, so it is the
                    // number of the file being worked on.
                    case RTPatchState.Finish:
                        {
                            LogInfo($"[PatchApply] [{rtState}|{id}] {count} / {ApplyFileCount}");
                            count++;
                            break;
                        }
                    case RTPatchState.Complete:
                        {
                            LogInfo($"[PatchApply] [{rtState}|{id}] {patchDataFile} - {msg}");
                            break;
                        }
                }
            }, (code) =>
            {
                string error = RTPatchWrapper.GetErrorMessage(code);
                if (code == RTPatchErrorCodes.PE_ERR_OK)
                {
                    LogInfo($"[PatchApply] [EndStatus] {error}");
                    onComplete?.Invoke();
                }
                else
                {
                    // A non-OK final status is only logged here; failures reach the caller through
                    // the Error or InvalidPatchFile events above.
                    LogError($"[PatchApply] [EndStatus] ErrorCode:{(int)code} - {error}");
                }
            });
        }

        /// <summary>
        /// Applies a patch with the 32-bit controller. An OK status calls onComplete, an invalid
        /// header or merge-patch status calls onFailed for repair, and any other status ends the
        /// run in PatchFailed with an error code chosen from the state's range.
        /// </summary>
        public void PatchApply32(PatchProcess patchProcess, string gameRootPath, string downloadPath, string patchDataFile, int version, Action onComplete, Action<PatchProcess, uint> onFailed)
        {
            PatchState state = patchProcess.State;
            PatchState nextState = patchProcess.NextState;

            LogInfo($"[Patch] [{(int)state}. {state}] Start");
            SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_54);
            int count = 1;

            string patchFilePath = downloadPath + @"\" + patchDataFile;
            LogInfo("[PatchApply] : PatchFile - " + patchFilePath);

            PatchController patchController = new PatchController();
            patchController.PatchApplyWorker(patchFilePath, gameRootPath, true, (status) =>
            {
                LogInfo($"[PatchApply] Return [{status}]");

                if (status == (int)PE_Status.PE_ERR_OK)
                {
                    onComplete?.Invoke();
                    return;
                }
                else if (status == (int)PE_Status.PE_ERR_INVALID_HEAD || status == (int)PE_Status.PE_ERR_MERGE_PATCH)
                {
                    // Only these two statuses are treated as repairable; the failing file name
                    // comes from the last progress callback that named one.
                    PatchProcess process = new PatchProcess(nextState);
                    process.WebFileSize = patchProcess.WebFileSize;
                    process.RepairFileName = patchProcess.RepairFileName;
                    onFailed?.Invoke(process, status);
                    return;
                }

                nextState = PatchState.PatchFailed;

                ErrorCode errorCode = ErrorCode.PatchApplyFailed;
                // The code depends on the enum order of PatchState. Example: RecoveryPatchApply
                // lies after RecoveryStartPatch and no later than RecoveryPatchApplyErrorRepair,
                // so it reports RecoveryPatchApplyFailed.
                if (state > PatchState.StartPatch && state <= PatchState.PatchApplyErrorRepair)
                    errorCode = ErrorCode.PatchApplyFailed;
                else if (state > PatchState.RecoveryStartPatch && state <= PatchState.RecoveryPatchApplyErrorRepair)
                    errorCode = ErrorCode.RecoveryPatchApplyFailed;
                else if (state >= PatchState.CCDownloadFileSize && state <= PatchState.CCPatchApplyErrorRepair)
                    errorCode = ErrorCode.CCPatchApplyFailed;


                LogError($"[Patch] [{(int)state}. {state}] [Error]({status}) / {patchDataFile} -> [{(int)nextState}. {nextState}] | Code : {(int)errorCode}.{errorCode}");
                SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_53);

                MessageBoxResult result = MessageBoxExtension.Error(RalleRa.Resources.LangStr.TEXT_MESSAGE_53, (int)errorCode, "", patchDataFile);
                if (result == MessageBoxResult.OK)
                    AddPatchProcess(new PatchProcess(nextState));
            }, (fileCount) =>
            {
                LogInfo($"[PatchApply] File Count : {count} / {patchDataFile}");
                // The file count from the controller is stored before progress events use it as
                // the denominator.
                ApplyFileCount = fileCount;
            }, (applyFile, progress) =>
            {
                TotalLabel = $"v{version} ({count} / {ApplyFileCount})";
                if (string.IsNullOrEmpty(applyFile) == false)
                {
                    CurrentLabel = "Processing : " + applyFile;
                    patchProcess.RepairFileName = applyFile;
                }

                // Total progress is the share of files reached. Example: count 3 of 12 files gives
                // 3 / 12 * 100 = 25.
                TotalProgress = (int)(((float)count / ApplyFileCount) * 100);
                CurrentProgress = progress;
            }, (status, id, msg) =>
            {
                // A non-empty message is also looked up for a title and explanation, which are
                // logged alongside the raw message.
                if (string.IsNullOrEmpty(msg) == false)
                {
                    (string title, string doc) = RTPatch.GetErrorDoc(msg);
                    LogShow(status, $"[PatchApply] [{id}] {title} / {doc}");
                }
                LogShow(status, $"[PatchApply] [{id}] {msg}");
                // Only the STATUS_PP_Process_NW log id advances the per-file counter.
                if (id == (int)PE_LogID.STATUS_PP_Process_NW)
                    count++;

            });
        }

        /// <summary>
        /// Re-fetches the original of one game file for the given version so its patch can be
        /// applied again. The current file is set aside as .Backup during the download, removed on
        /// success and moved back on failure.
        /// </summary>
        public void PatchApplyErrorRepair(PatchProcess patchProcess, string patchServerAddress, string gameRootPath, int version, Action<PatchProcess> onComplete)
        {
            PatchState state = patchProcess.State;
            PatchState nextState = patchProcess.NextState;

            double webFileSize = patchProcess.WebFileSize;

            string repairFileName = patchProcess.RepairFileName;
            // Example: server S, version 12 and file name a.dll give
            // "S/Diff_Origin/original_ver_12/a.dll".
            string downloadFileAddress = $"{patchServerAddress}/Diff_Origin/original_ver_{version}/{repairFileName}";

            string recoveryFilePath = gameRootPath + @"\" + repairFileName;
            string backupRecoveryFilePath = gameRootPath + @"\" + repairFileName + ".Backup";

            // Moving the file aside before the download leaves the original copy available if the
            // download fails.
            FileExtension.FileMove(recoveryFilePath, backupRecoveryFilePath);
            if (this.Stopwatch.IsRunning)
                this.Stopwatch.Stop();

            this.Stopwatch.Start();

            string logUrl = GetShowUrl(downloadFileAddress);
            LogInfo($"[Patch] [{(int)state}. {state}] [Start] {logUrl} -> {recoveryFilePath}");
            SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_57);
            ClientDownloadWorker.DownloadFileWorker(downloadFileAddress, recoveryFilePath, eventArgs =>
            {
                double downloadSpeed = eventArgs.BytesReceived / Stopwatch.Elapsed.TotalSeconds;
                CurrentLabel = $"Downloading : {FileExtension.GetFileSize(eventArgs.BytesReceived)}'s / {FileExtension.GetFileSize(eventArgs.TotalBytesToReceive)}'s ({eventArgs.ProgressPercentage.ToString("0.##")}%) ({FileExtension.GetFileSize(downloadSpeed)}/s)";
                TotalProgress = 0;
                CurrentProgress = eventArgs.ProgressPercentage;
            }, () =>
            {
                this.Stopwatch.Stop();
                if (nextState == PatchState.PatchFailed) return;

                FileExtension.FileDelete(backupRecoveryFilePath);
                System.Threading.Thread.Sleep(10);

                // A new PatchProcess carrying only the web file size is passed back; callers set
                // its state and version info before queuing it.
                PatchProcess process = new PatchProcess();
                process.WebFileSize = webFileSize;

                LogInfo($"[Patch] [{(int)state}. {state}] [Complete] {logUrl} / Time : {Stopwatch.Elapsed}");
                onComplete?.Invoke(process);
            }, (error) =>
            {
                this.Stopwatch.Stop();
                if (nextState == PatchState.PatchFailed) return;
                // On failure the set-aside copy is moved back, so the game file is left as it was
                // before the repair.
                FileExtension.FileMove(backupRecoveryFilePath, recoveryFilePath);
                nextState = PatchState.PatchFailed;

                ErrorCode errorCode = ErrorCode.PatchApplyErrorRepair;
                if (state > PatchState.StartPatch && state <= PatchState.PatchApplyErrorRepair)
                    errorCode = ErrorCode.PatchApplyErrorRepair;
                else if (state > PatchState.RecoveryStartPatch && state <= PatchState.RecoveryPatchApplyErrorRepair)
                    errorCode = ErrorCode.RecoveryPatchApplyErrorRepair;
                else if (state >= PatchState.CCDownloadFileSize && state <= PatchState.CCPatchApplyErrorRepair)
                    errorCode = ErrorCode.CCPatchApplyErrorRepair;

                LogError($"[Patch] [{(int)state}. {state}] [Error] {logUrl} Failed : File recovery : {error} -> [{(int)nextState}. {nextState}] / Time : {Stopwatch.Elapsed} | Code : {(int)errorCode}.{errorCode}");
                SetUILabel(RalleRa.Resources.LangStr.TEXT_MESSAGE_58);

                MessageBoxResult result = MessageBoxExtension.Error(RalleRa.Resources.LangStr.TEXT_MESSAGE_58, (int)errorCode, "",
                        repairFileName);
                if (result == MessageBoxResult.OK)
                    AddPatchProcess(new PatchProcess(nextState));
            });
        }

        /// <summary>
        /// Builds the name of a patch file a given number of versions past the current one by
        /// replacing the last underscore-separated part of the current file name. Example:
        /// "Data_0105.pak" with version 105 and nextIndex 1 gives "Data_" + "0106" + ".pak".
        /// Returns an empty string without patch info.
        /// </summary>
        private string GetNextPatchFile(PatcherData patcherData, int nextIndex = 1)
        {
            int version = 0;
            string patchDataFileName = string.Empty;
            string[] fileSplit = null;

            if (patcherData.PatchInfo == null)
                return string.Empty;

            // A positive CC version switches the source to the CC version and CC file name.
            if (patcherData.PatchInfo.CCNewversionInfo > 0)
            {
                version = patcherData.PatchInfo.CCNewversionInfo;
                patchDataFileName = patcherData.PatchInfo.CCDataFileName;
                fileSplit = patchDataFileName.Split('_');
                if (fileSplit.Length == 0)
                    return string.Empty;
            }
            else
            {
                version = patcherData.PatchInfo.NewVersionInfo;
                // The file name from the info is used when present; otherwise the name listed for
                // the current version is looked up.
                if (string.IsNullOrEmpty(patcherData.PatchInfo.PatchDataFileName) == false)
                    patchDataFileName = patcherData.PatchInfo.PatchDataFileName;
                else
                    patchDataFileName = patcherData.PatchInfo.GetPatchDataFileName(version);

                fileSplit = patchDataFileName.Split('_');
                if (fileSplit == null || fileSplit.Length == 0)
                    return string.Empty;
            }

            // The last part holds the number and extension; every earlier part is rejoined with
            // underscores as the prefix.
            string fileName = fileSplit[fileSplit.Length - 1];
            string fileNamePrefix = string.Empty;
            for (int i = 0; i < fileSplit.Length - 1; i++)
            {
                fileNamePrefix += fileSplit[i] + "_";
            }

            string nextNumber = (version + nextIndex).ToString();
            // Every type except exactly TVNX pads the new number with zeros to the old number's
            // width; TVNX uses the plain number, e.g. 106 rather than 0106.
            if (patcherData.GameType != GameType.TVNX)
                nextNumber = nextNumber.PadLeft(FileExtension.GetFileNameWithoutExtension(fileName).Length, '0');

            return fileNamePrefix + nextNumber + FileExtension.GetExtension(fileName);
        }

        private bool IsDriveSize(string source, string deleteFolder = "")
        {
            long size = DirectoryExtension.DirectorySize(source, true);
            long deleteSize = 0;
            if (string.IsNullOrEmpty(deleteFolder))
                deleteSize = DirectoryExtension.DirectorySize(source, true);

            long driveSize = 0;
            try
            {
                foreach (DriveInfo drive in DriveInfo.GetDrives())
                {
                    if (drive.IsReady == true && source.Contains(drive.Name))
                    {
                        driveSize = drive.AvailableFreeSpace;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                LogError($"Not Find Device Size - {ex.Message} : {source}");
                return false;
            }

            if (driveSize == 0 || size - deleteSize > driveSize)
            {
                return false;
            }

            return true;
        }
        #endregion

        #endregion
    }
}
