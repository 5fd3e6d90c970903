/*
 * Starts the launcher as a WPF application that keeps a Windows Forms tray icon next to its main
 * window. Startup requires administrator rights: without them the app relaunches itself elevated
 * and shuts down. With them, a launcher-file check and a running-instance check come next, and
 * only then is the window built. The one NotifyIcon made in the constructor is set up before
 * MainWindow exists, handed to that window, and disposed on exit. Showing and hiding go through
 * ShowWindow, which switches on the dispatcher thread between the remembered window state and
 * Minimized; the tray double-click and menu use it too.
 */
using System;
using System.Threading;
using System.Windows;
using System.Globalization;
using System.Security.Principal;
using System.Runtime.Versioning;

using System.Diagnostics;
using System.ComponentModel;

using System.Windows.Forms;
using System.Windows.Threading;
using System.Drawing;
using System.IO;
using Drawing = System.Drawing;
using RalleRa.Properties;
using RalleRa.Resources;

namespace RalleRa
{
    /// <summary>
    /// App.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class App : System.Windows.Application
    {
        /// <summary>
        /// Created once in the constructor, set up by SetNotifyIcon, passed to MainWindow and
        /// disposed in OnExit.
        /// </summary>
        private readonly NotifyIcon NotifyIcon;

        /// <summary>
        /// State restored by ShowWindow(true), captured at the end of OnStartup; during the first
        /// ShowWindow call it still holds the enum default, Normal.
        /// </summary>
        private WindowState WindowState;

        /// <summary>
        /// Stays null when no arguments are given; RunAsAdmin substitutes an empty array in that
        /// case.
        /// </summary>
        public string[] LauncherArgs { get; set; }

        public App()
        {
            this.NotifyIcon = new NotifyIcon();
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
            if (e != null && e.Args != null && e.Args.Length > 0)
            {
                LauncherArgs = e.Args;
            }
        }

        protected override void OnStartup(StartupEventArgs eventArgs)
        {
            // Initialized first so every later step, including a failing base.OnStartup, can log.
            LogController.Initialize(String.Empty);

            try
            {
                // base.OnStartup raises Startup, so its handlers run here; their exceptions are
                // logged and startup continues.
                base.OnStartup(e: eventArgs);
            }
            catch (Exception ex)
            {
                LogController.Info(message: $"[OnStartup] Exception : {ex.Message}");
            }

            var isRunAs = IsRunAsAdministrator();
            LogController.Info(message: $"[App] IsRunAsAdministrator : {isRunAs}");
            // A non-elevated instance only spawns the elevated copy; returning here keeps it from
            // creating any window.
            if (isRunAs == false)
            {
                RunAsAdmin();
                return;
            }

            // When this reports true, OnStartup ends without building the tray icon or the window.
            var isNext = MainWindowViewModel.CheckNewLauncherFile(exePath: MainWindowViewModel.ProcessExePath,
                                                                  launcherPath: MainWindowViewModel.LauncherExePath);
            if (isNext == true)
            {
                return;
            }

            // The saved language is applied before the message is built so LangStr resolves in
            // that culture; only a Yes shuts down, a No carries on and opens another window.
            if (ProcessHelper.IsAlreadyRunning() == true)
            {
                var launcherSetting = LauncherSettingData.LoadData(MainWindowViewModel.LaunchSettingDataPath);
                Settings.Default.Language = launcherSetting.SelectLanguage;
                Settings.Default.Save();
                var currentCulture = new CultureInfo(launcherSetting.SelectLanguage);
                Thread.CurrentThread.CurrentCulture = currentCulture;
                Thread.CurrentThread.CurrentUICulture = currentCulture;
                LangStr.Culture = currentCulture;

                var message = $"{LangStr.TEXT_MESSAGE_66} | Code : {ErrorCode.LauncherIsAlreadyRunning.ToInt()}\n - {LangStr.TEXT_MESSAGE_34}";

                LogController.Error($"[App] Launcher Is Already Running | Code : {ErrorCode.LauncherIsAlreadyRunning.ToInt()}.{ErrorCode.LauncherIsAlreadyRunning}");
                if (MessageBoxExtension.Error(text: message, MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    Current.Shutdown();
                    return;
                }
            }

            // The tray icon must be configured before MainWindow is constructed, because the
            // window receives it.
            NotifyWindow_Loaded();

            MainWindow = new MainWindow(notifyIcon: NotifyIcon,
                                        args: LauncherArgs);

            // Recentres on the primary screen after every resize; e.g. width 1920 and ActualWidth
            // 800 give Left = (1920 - 800) / 2 = 560.
            MainWindow.SizeChanged += (sender, e) =>
            {
                MainWindow.Left = (SystemParameters.PrimaryScreenWidth - MainWindow.ActualWidth) / 2;
                MainWindow.Top = (SystemParameters.PrimaryScreenHeight - MainWindow.ActualHeight) / 2;
            };

            ShowWindow(isShow: true);

            // Stored so later ShowWindow(true) calls restore whatever state the window had after
            // its first show.
            this.WindowState = MainWindow.WindowState;
        }

        protected override void OnExit(ExitEventArgs eventArgs)
        {
            // Disposing before base.OnExit removes the icon from the tray instead of leaving it
            // until the process ends.
            Notify_Close();
            base.OnExit(e: eventArgs);
        }

        [SupportedOSPlatform("windows")]
        private bool IsRunAsAdministrator()
        {
            // Tests the current token's membership; under UAC a non-elevated process of an
            // administrator account returns false.
            WindowsIdentity windowsIdentity = WindowsIdentity.GetCurrent();
            WindowsPrincipal windowsPrincipal = new WindowsPrincipal(windowsIdentity);
            return windowsPrincipal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        /// <summary>
        /// With UseShellExecute and the runas verb, Windows shows the UAC prompt; declining it
        /// surfaces as the Win32Exception below. Every path ends at Current.Shutdown, so this
        /// instance always closes once this is called.
        /// </summary>
        private void RunAsAdmin()
        {
            LogController.Info(message: $"[App] RunAsAdmin");

            try
            {
                // The full path and the launch arguments let the elevated copy start from any
                // working directory with the same arguments.
                ProcessStartInfo? proc = new ProcessStartInfo(MainWindowViewModel.ProcessExePath, LauncherArgs ?? Array.Empty<string>())
                {
                    UseShellExecute = true,
                    Verb = "runas"
                };
                Process.Start(proc);
            }
            catch (Win32Exception ex)
            {
                String message = $"[App] RunAsAdmin - Exception : {ex.Message}";
                LogController.Error($"{message} | Code : {ErrorCode.RunAsAdminFailed.ToInt()}.{ErrorCode.RunAsAdminFailed}");
                if (MessageBoxExtension.Error(text: $"{ex.Message} | Code : {ErrorCode.RunAsAdminFailed.ToInt()}", MessageBoxButton.OK) == MessageBoxResult.OK)
                {
                    Current.Shutdown();
                }
            }
            catch (Exception ex)
            {
                String message = $"[App] RunAsAdmin - Exception : {ex.Message}";
                LogController.Error($"{message} | Code : {ErrorCode.RunAsAdminFailed.ToInt()}.{ErrorCode.RunAsAdminFailed}");
                if (MessageBoxExtension.Error(text: $"{ex.Message} | Code : {ErrorCode.RunAsAdminFailed.ToInt()}", MessageBoxButton.OK) == MessageBoxResult.OK)
                {
                    Current.Shutdown();
                }
            }

            Current.Shutdown();
        }

        /// <summary>
        /// Only Minimized counts as hidden; Normal and Maximized both count as shown.
        /// </summary>
        public bool IsShowWindow()
        {
            if (MainWindow.WindowState == WindowState.Minimized)
            {
                return false;
            }

            return true;
        }

        public void ShowWindow(bool isShow)
        {
            LogController.Info(message: $"[App] ShowWindow : {isShow}");

            // Invoke runs synchronously on the UI thread, so tray callbacks and other threads can
            // call this.
            Dispatcher.Invoke(DispatcherPriority.Normal, new Action(() =>
            {
                if (isShow == true)
                {
                    MainWindow.WindowStartupLocation = WindowStartupLocation.Manual; // 창의 위치를 WindowState에 의존
                    MainWindow.WindowState = WindowState;

                    MainWindow.Left = (SystemParameters.PrimaryScreenWidth - MainWindow.ActualWidth) / 2;
                    MainWindow.Top = (SystemParameters.PrimaryScreenHeight - MainWindow.ActualHeight) / 2;

                    MainWindow.Show();

                    // The process's main window handle is brought to the foreground so the
                    // restored window is not left behind others.
                    var windowHandle = Process.GetCurrentProcess().MainWindowHandle;
                    WindowHandleHelper.SetForegroundWindow(windowHandle);
                }
                else
                {
                    // Hiding means minimizing; the window stays shown, which is what IsShowWindow
                    // relies on.
                    MainWindow.WindowState = WindowState.Minimized;
                }
            }));
        }

        /// <summary>
        /// Toggles: a shown window is minimized and a minimized one restored.
        /// </summary>
        public void ShowWindow()
        {
            if (IsShowWindow() == true)
            {
                ShowWindow(isShow: false);
            }
            else
            {
                ShowWindow(isShow: true);
            }
        }

        #region Notify

        private void NotifyWindow_Loaded()
        {
            SetNotifyIcon();
        }

        [SupportedOSPlatform("windows")]
        private void SetNotifyIcon()
        {
            try
            {
                this.NotifyIcon.Visible = true;
                this.NotifyIcon.Text = "RalleRa";
                this.NotifyIcon.Click += new System.EventHandler(NotifyIcon_Click);
                this.NotifyIcon.DoubleClick += new System.EventHandler(NotifyIcon_DoubleClick);
                this.NotifyIcon.BalloonTipClicked += new EventHandler(NotifyIcon_BalloonTipClicked);

                // An icon.ico beside the executable overrides the embedded resource icon.
                String? assemblyPath = Path.GetDirectoryName(Process.GetCurrentProcess().MainModule.FileName);
                String iconPath = (assemblyPath + "\\icon.ico");

                if (File.Exists(iconPath) == true)
                {
                    this.NotifyIcon.Icon = new Drawing.Icon(iconPath);
                }
                else
                {
                    this.NotifyIcon.Icon = global::RalleRa.Properties.Resources.icon;
                }

                this.NotifyIcon.ContextMenuStrip = new ContextMenuStrip();

                this.NotifyIcon.ContextMenuStrip.Items.Add(text: "Show Launcher",
                    image: null,
                    onClick: (sender, eventArgs) =>
                    {
                        // Same toggle as the tray double-click.
                        ShowWindow(!IsShowWindow());
                    });

                this.NotifyIcon.ContextMenuStrip.Items.Add(text: "Exit",
                                             image: null,
                                             onClick: (sender, eventArgs) =>
                                             {
                                                 System.Windows.Application.Current.Shutdown();
                                             });

            }
            catch (Exception ex)
            {
                // Failures are only written to the console; the icon may be left partly
                // configured.
                Console.WriteLine("[Exception] [NotifyWindow_Loaded] " + ex.Message);
            }
        }

        private void Notify_Close()
        {
            this.NotifyIcon.Dispose();
        }

        /// <summary>
        /// Single clicks are ignored; only a double-click toggles the window.
        /// </summary>
        private void NotifyIcon_Click(object sender, EventArgs eventArgs)
        {
        }

        private void NotifyIcon_DoubleClick(object sender, EventArgs eventArgs)
        {
            ShowWindow(!IsShowWindow());
        }

        private void NotifyIcon_BalloonTipClicked(object sender, EventArgs eventArgs)
        {
            // Clicking a balloon shows another one with a fixed title and text.
            ShowBalloonTip(title: "Application is running.",
                           text: $"Status",
                           tipicon: System.Windows.Forms.ToolTipIcon.None);
        }

        public void ShowBalloonTip(string title,
                                   string text,
                                   System.Windows.Forms.ToolTipIcon tipicon = ToolTipIcon.None)
        {
            // The 1000 ms timeout is only what is passed; how long the balloon stays is decided by
            // Windows.
            this.NotifyIcon.ShowBalloonTip(timeout: 1000, title, text, tipicon);
        }

        #endregion
    }
}
