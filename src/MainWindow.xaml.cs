/*
 * The main launcher window hosts one PatcherPage per entry in the view model's GameInfoList. Each
 * page sits in its own Frame inside GamePageList, and GameMenu selection shows one Frame at a
 * time. On load, the window lets the view model initialise, then builds the language menu and the
 * pages. It then logs hardware details on a thread-pool task. Closing passes through every page
 * before the view model is told. The enable/disable helpers go through the Dispatcher, so other
 * threads can call them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Runtime.Versioning;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Resources;

using Forms = System.Windows.Forms;

namespace RalleRa
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Set once in the constructor and used as the window's DataContext, so XAML bindings and
        /// code-behind share one instance.
        /// </summary>
        public MainWindowViewModel MainWindowViewModel { get; set; }

        /// <summary>
        /// Holds the last value passed to SetEnabledPage.
        /// </summary>
        public bool IsPatcherStart { get; set; }
        private string ProcessGame { get; set; } = string.Empty;
        /// <summary>
        /// Kept in the same order as the Frames in GamePageList; SetWindow clears and refills both
        /// together.
        /// </summary>
        private List<PatcherPage> PatcherPageManager { get; set; } = new List<PatcherPage>();

        /// <summary>
        /// args is accepted but not read here.
        /// </summary>
        public MainWindow(Forms.NotifyIcon notifyIcon, string[]? args = null)
        {
            // Named elements such as DebugGroup are null until InitializeComponent has run, so it
            // must come first.
            InitializeComponent();

            this.DataContext = this.MainWindowViewModel = new MainWindowViewModel(this, notifyIcon);
            this.Loaded += Window_Loaded;

            // Hidden by default; Window_Loaded shows the group only when debug mode is on.
            DebugGroup.Visibility = Visibility.Collapsed;
        }

        public void Window_Loaded(object sender, EventArgs eventArgs)
        {
            // Runs before LauncherSettingData and GameInfoList are read below, so the menu and
            // pages are built from whatever WindowLoaded has prepared.
            this.MainWindowViewModel.WindowLoaded();

            if (this.MainWindowViewModel.LauncherSettingData.IsDebugMode())
            {
                DebugGroup.Visibility = Visibility.Visible;
            }

            // The as cast yields null if the resource is not a Style, and the items then fall back
            // to the default menu item style.
            Style ItemStyle = Application.Current.Resources["Language_Big_MenuItem_Sub"] as Style;

            // Clearing first keeps a second Loaded event from duplicating the language entries.
            LaucherLanguageMenu.Items.Clear();
            foreach (var LauncherLanguage in this.MainWindowViewModel.LauncherSettingData.LauncherLanguages)
            {
                // The command receives the language value's enum name as a string, not the enum
                // itself.
                LaucherLanguageMenu.Items.Add(new MenuItem { Header = EnumHelper.GetLanguageText(LauncherLanguage), Command = this.MainWindowViewModel.CultureCommand, CommandParameter = LauncherLanguage.ToString(), Style = ItemStyle });
            }

            SetWindow();

            // The WMI and drive queries run off the UI thread; GetHardwareInfo catches its own
            // exceptions.
            Task.Run(GetHardwareInfo);
        }

        private void ExitButton_Click(object sender, RoutedEventArgs eventArgs)
        {
            Close();
        }

        private void GameMenu_SelectionChanged(object sender, SelectionChangedEventArgs eventArgs)
        {
            // The pattern match ignores a null selection and any item that is not a MenuItems.
            if (GameMenu.SelectedItem is MenuItems menuItem)
                SelectPage(menuItem.Index);
        }

        /// <summary>
        /// Debug mode: shows the CRC of a chosen file.
        /// </summary>
        private void SelectFile_Click(object sender, RoutedEventArgs eventArgs)
        {
            var dialog = new Microsoft.Win32.OpenFileDialog();
            // ShowDialog returns bool?, so comparing with true skips both cancel and null.
            if (dialog.ShowDialog(this) == true)
                CRC_Text.Content = FileCheckHelper.CRCFileCheck(dialog.FileName);
        }

        /// <summary>
        /// Each patcher page gets the same closing args before the view model closes, so a page can
        /// set Cancel; a cancelled close leaves the view model open.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs eventArgs)
        {
            if (PatcherPageManager != null && PatcherPageManager.Count > 0)
            {
                foreach (var page in PatcherPageManager)
                {
                    page.Page_Close(sender, eventArgs);
                }
            }

            if (eventArgs.Cancel == false)
                this.MainWindowViewModel.WindowClosing();
        }

        public void RestartLauncher(string path)
        {
            MainWindowViewModel.RestartLauncher(path);
        }

        public void SetWindow()
        {
            // Clearing both collections keeps Frame i and page i paired. For three games, Frame 0
            // is visible and Frames 1 and 2 are collapsed.
            GamePageList.Children.Clear();
            PatcherPageManager.Clear();
            foreach (var gameInfo in this.MainWindowViewModel.GameInfoList)
            {
                Frame frame = new Frame();
                PatcherPage patcherPage = new PatcherPage(gameInfo, this.MainWindowViewModel.ServerInfoData);
                frame.Navigate(patcherPage);
                // The count is checked before Add, so only the first Frame added stays visible.
                if (GamePageList.Children.Count > 0)
                    frame.Visibility = Visibility.Collapsed;

                GamePageList.Children.Add(frame);
                PatcherPageManager.Add(patcherPage);
            }
        }

        public void SetEnabledExitButton(bool isEnabled)
        {
            // Invoke blocks the caller until the UI thread has run the change.
            this.ExitButton.Dispatcher.Invoke(new Action(() =>
            {
                ExitButton.IsEnabled = isEnabled;
            }));
        }

        public void SetEnabledPage(bool isEnabled)
        {
            // The flag is set on the calling thread before the UI update is dispatched.
            IsPatcherStart = isEnabled;

            this.LanguageSelectGrid.Dispatcher.Invoke(new Action(() =>
            {
                LanguageSelectGrid.IsEnabled = isEnabled;
            }));
        }

        public void GameStart(Page page, string file, string command)
        {
            // The single command string is wrapped in a one-element argument array.
            this.MainWindowViewModel.GameStart(page, file, new string[] { command });
        }

        /// <summary>
        /// The index counts Frames in GamePageList order, which follows GameInfoList. Index 1 of 3
        /// shows the second Frame and collapses the others. An index outside the range collapses
        /// every Frame.
        /// </summary>
        public void SelectPage(int index)
        {
            int CurrentPageIndex = 0;
            // SetWindow adds only Frames, which this typed foreach relies on; any other child type
            // would throw an InvalidCastException.
            foreach (Frame frame in GamePageList.Children)
            {
                if (CurrentPageIndex == index)
                    frame.Visibility = Visibility.Visible;
                else
                    frame.Visibility = Visibility.Collapsed;

                CurrentPageIndex++;
            }
        }

        /// <summary>
        /// Each step only logs. Any exception stops all later steps and is written once to the
        /// error log and to the console.
        /// </summary>
        [SupportedOSPlatform("windows")]
        public void GetHardwareInfo()
        {
            try
            {
                LogController.Show($"[System] Type ({PerformanceCounterController.GetSystemType()}) / Path ({PerformanceCounterController.GetSystemPath()})");
                LogController.Show($"[OS] Version ({PerformanceCounterController.GetOSVersion()}) / Bit ({PerformanceCounterController.GetOSBit()})");
                LogController.Show($"[Cpu] Name ({PerformanceCounterController.GetCpuName()}) / SerialNumber ({PerformanceCounterController.GetCpuSerialNumber()}) / Manufacturer ({PerformanceCounterController.GetCPUManufacturer()})");

                // The count sets how many indexes are passed to each per-adapter video getter
                // below.
                int videoCount = PerformanceCounterController.GetManagementObjectCount("Win32_VideoController");
                for (int i = 0; i < videoCount; i++)
                {
                    LogController.Show($"[Video] Name ({PerformanceCounterController.GetVideoName(i)}) / DriverVersion ({PerformanceCounterController.GetVideoDriverVersion(i)}) / DeviceID ({PerformanceCounterController.GetVideoDeviceID(i)}) / AdapterRAM ({PerformanceCounterController.GetVideoAdapterRAM(i)})");
                    LogController.Show($"[Video] Processor ({PerformanceCounterController.GetVideoProcessor(i)}) / AdapterDACType ({PerformanceCounterController.GetVideoAdapterDACType(i)}) / Monochrome ({PerformanceCounterController.GetVideoMonochrome(i)}) / Architecture ({PerformanceCounterController.GetVideoArchitecture(i)}) / MemoryType ({PerformanceCounterController.GetVideoMemoryType(i)})");
                }

                PerformanceCounterController.GetDiskVolumeSerialNumber();
                foreach (DriveInfo drive in DriveInfo.GetDrives())
                {
                    // DriveInfo throws on DriveFormat and size properties for drives that are not
                    // ready, such as an empty optical drive, so those drives are skipped.
                    if (drive.IsReady == true)
                        LogController.Show($"HDDDrive ({drive.Name}) Name : {PerformanceCounterController.GetDiskVolumeSerialNumber(drive.Name)} ({drive.DriveFormat}) / TotalSize ({StringExtension.FormatBytes(drive.TotalSize)}) / AvailableFreeSpace ({StringExtension.FormatBytes(drive.AvailableFreeSpace)})");
                }

                LogController.Show($"Board Manufacturer - {PerformanceCounterController.GetBoardManufacturer()} / ID - {PerformanceCounterController.GetBoardID()} / Type - {PerformanceCounterController.GetBoardType()}");
                LogController.Show("Physical Memory Size - " + PerformanceCounterController.GetPhysicalMemory());

                LogController.Show($"Mac Address - {string.Join(" / ", PerformanceCounterController.GetMacAddress())}");
                LogController.Show("Net Card MAC Address - " + PerformanceCounterController.GetNetCardMACAddress());

                var networkAdapters = PerformanceCounterController.GetNetworkAdapter();
                foreach (var networkAdapter in networkAdapters)
                {
                    LogController.Show($"Net Card - Name ({networkAdapter.Name}) ({networkAdapter.NetworkInterfaceType}) ({networkAdapter.PhysicalAddress}) / {networkAdapter.GetSpeed()}");
                    if (networkAdapter.dnsIPs != null && networkAdapter.dnsIPs.Length > 0)
                    {
                        // Each address is prefixed with " / ", so addresses a and b become " / a /
                        // b".
                        string dnsIP = string.Empty;
                        foreach (var ip in networkAdapter.dnsIPs)
                        {
                            dnsIP += " / " + ip;
                        }
                        LogController.Show("Net Card Address IPs " + dnsIP);
                    }
                }

                var IpAddressset = PerformanceCounterController.GetIpAddress();
                if (IpAddressset != null && IpAddressset.Length > 0)
                {
                    string ips = string.Empty;
                    foreach (var IpAddress in IpAddressset)
                    {
                        ips += " / " + IpAddress;
                    }
                    LogController.Show("IpAddress " + ips);
                }
            }
            catch (Exception ex)
            {
                string message = $"[Exception] [GetHardwareInfo] " + ex.Message;
                // The code is written as the enum's integer value, then a dot, then its name.
                LogController.Error($"{message} | Code : {(int)ErrorCode.LoadHardwareInfoFailed}.{ErrorCode.LoadHardwareInfoFailed}");
                Console.WriteLine(message);
            }
        }
    }
}
