/*
 * A WPF page that lets the user patch and start a game, with its view model set as the
 * DataContext. The constructor hides the start button. Each Loaded event moves the
 * launcher-configured language to the front of the game's language list, rebuilds the language
 * menu from that list and calls LauncherStart. LauncherStart either shows the start button and
 * enables the main window, or shows the progress view and disables it. The start button handler
 * builds a command-line argument string from the game type, country and language, then passes it
 * with the local executable path to MainWindow.GameStart. On unload the view model is closed.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace RalleRa
{
    /// <summary>
    /// PatcherPage.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class PatcherPage : Page
    {
        /// <summary>
        /// This is the application's main window cast to MainWindow, so it is null if the main
        /// window is another type. Page_Loaded dereferences it without a null check.
        /// </summary>
        private MainWindow MainWindow;
        private PatcherPageViewModel PatcherPageViewModel { get; set; }
        
        public PatcherPage(GameInfo gameInfo, ServerInfoData serverInfoData)
        {
            LogController.Info($"[PatcherPage] PatcherPage", null);

            this.InitializeComponent();

            this.MainWindow = Application.Current.MainWindow as MainWindow;
            // The view model receives this page, and the same instance serves as both the
            // DataContext and the private property that the other methods read.
            this.DataContext = this.PatcherPageViewModel = new PatcherPageViewModel(this, gameInfo, serverInfoData);

            // WPF can raise Loaded more than once when the page re-enters the visual tree. Each
            // time, the reorder and the menu rebuild run again, and the menu is cleared first so
            // items are not duplicated.
            this.Loaded += Page_Loaded;
            this.Unloaded += Page_Close;

            // 초기 화면 시작 버튼은 지운다.
            ShowUIStartButton(false);

            // The debug controls stay hidden unless Page_Loaded finds that debug mode is on.
            DebugGroup.Visibility = Visibility.Hidden;
        }

        public void Page_Loaded(object sender, EventArgs eventArgs)
        {
            LogController.Info($"[PatcherPage] Page_Loaded", null);

            this.PatcherPageViewModel.Page_Loaded();

            if (this.PatcherPageViewModel.GameInfo.GameType == GameType.CITYGOLF)
            {
                // Only CITYGOLF gets the extra top margin on the BI image.
                BI_Image.Margin = new Thickness(0, 50, 0, 0);
            }

	        // BI 로드
            BI_Image.Source = EnumHelper.GetImageBI(this.PatcherPageViewModel.GameInfo.GameType);

            var resource = Application.Current.Resources["Language_Small_MenuItem_Sub"] as Style;

            // LauncherConfig 에 있는 언어와 GameLanguage 에 있는 Language 를 비교해서, LauncherConfig 에 있는 언어가 일치할 경우, GameLanguage 로 현재 게임 언어를 결정한다.
            // 일치할 경우 현재 언어를 먼저 표기하기 위해서 리스트 맨 앞에 해당 언어를 위치해 준다.
            {
                GameLanguage[] gameLanguages = this.PatcherPageViewModel.GameSettingData.GameLanguages;

                // FindIndex returns -1 when no entry's Index equals the configured language, and
                // the list order is then left unchanged.
                int findIndex = Array.FindIndex(gameLanguages, item => item.Index == this.PatcherPageViewModel.LauncherConfig.Language);
                if (findIndex >= 0 && findIndex < gameLanguages.Length)
                {
                    GameLanguage findItem = gameLanguages[findIndex];
                    // The entries before the match shift right one slot and the match goes to slot
                    // 0. For example, [A,B,C,D] with a match at index 2 becomes [C,A,B,D], and the
                    // others keep their relative order. The array is changed in place, so
                    // GameSettingData.GameLanguages sees the new order.
                    for (int index = findIndex; index > 0; index--)
                    {
                        gameLanguages[index] = gameLanguages[index - 1];
                    }
                    gameLanguages[0] = findItem;
                }
            }

            // 현재 게임이 가지고 있는 언어를 기반으로 목록을 그린다.
            LanguageMenu.Items.Clear();
            // Each menu item passes its GameLanguage object as the LanguageCommand parameter. The
            // first item is the current language whenever a match was found above.
            foreach (var languageData in this.PatcherPageViewModel.GameSettingData.GameLanguages)
            {
                var languageMenuItem = new MenuItem()
                {
                    Header = EnumHelper.GetLanguageText(languageData.Language),
                    Command = this.PatcherPageViewModel.LanguageCommand,
                    CommandParameter = languageData,
                    Style = resource,
                };

                LanguageMenu.Items.Add(languageMenuItem);
                
            }

            if (this.MainWindow.MainWindowViewModel.LauncherSettingData.IsDebugMode())
            {
                DebugGroup.Visibility = Visibility.Visible;
            }

            // When StartUpdate is true, the page opens in the progress state with the main window
            // disabled. Otherwise the start button is shown and the main window is enabled.
            LauncherStart(!this.PatcherPageViewModel.GameSettingData.StartUpdate);
        }

        public void Page_Close(object sender, EventArgs eventArgs)
        {
            this.PatcherPageViewModel.Close();
        }

        public void LauncherStart(bool isLaucher)
        {
            ShowUIStartButton(isLaucher);
            SetEnabledPage(isLaucher);
        }

        public void ShowUIStartButton(bool isStart)
        {
            LogController.Info($"[PatcherPage] ShowUIStartButton {isStart}", null);

            // ProgressGrid and StartGame are always shown in opposite states. For Home and Wave,
            // the two launcher grids are swapped compared with every other game type.
            ProgressGrid.Visibility = isStart == true ? Visibility.Hidden : Visibility.Visible;
            StartGame.Visibility = isStart == true ? Visibility.Visible : Visibility.Hidden;

            if (this.PatcherPageViewModel.GameInfo.GameType == GameType.Home || this.PatcherPageViewModel.GameInfo.GameType == GameType.Wave)
            {
                LauncherGrid1.Visibility = isStart == true ? Visibility.Hidden : Visibility.Visible;
                LauncherGrid2.Visibility = isStart == true ? Visibility.Visible : Visibility.Hidden;
            }
            else
            {
                LauncherGrid1.Visibility = isStart == true ? Visibility.Visible : Visibility.Hidden;
                LauncherGrid2.Visibility = isStart == true ? Visibility.Hidden : Visibility.Visible;
            }
        }

        public void SetEnabledPage(bool isEnabled)
        {
            // Invoke runs the call synchronously on the UI thread, so callers on other threads can
            // toggle the main window. A null-conditional call skips the work when the main window
            // is not a MainWindow.
            this.Dispatcher.Invoke(() =>
            {
                var mainWindow = Application.Current.MainWindow as MainWindow;
                mainWindow?.SetEnabledPage(isEnabled);
            }, System.Windows.Threading.DispatcherPriority.Normal);
        }

        public void CheckPatchFile()
        {
            // This queues a background-download check on the view model's patch process list, with
            // None as the second state.
            this.PatcherPageViewModel.AddPatchProcess(new PatchProcess(PatchState.CheckBackGroundDownload, PatchState.None));
        }

        private void OnClick_StartGame(object sender, RoutedEventArgs eventArgs)
        {
            this.Dispatcher.Invoke(() =>
            {
                // The Vision and Vision2 KR branches keep only "-FromLauncher". TVNX and CITYGOLF
                // replace it entirely, and all other games append to it.
                var parameter = "-FromLauncher";

                var gameInfo = this.PatcherPageViewModel.GameInfo;

                // 비전은 EXE파라미터 체크
                if (gameInfo.GameType == GameType.Vision && gameInfo.Country == ServerCountryType.KR)
                {
                }
                else if (gameInfo.GameType == GameType.Vision2 && gameInfo.Country == ServerCountryType.KR)
                {
                }
                else if (gameInfo.GameType == GameType.TVNX)
                {
                    // Example: with a KR country and a Korean language, this produces
                    // "-ServiceArea=Korea -Language=ko".
                    parameter = $"-ServiceArea={this.GetUnrealServiceArea(gameInfo.Country)} " +
                        $"-Language={this.GetUnrealLanguage(EnumHelper.GetLanguageType(this.PatcherPageViewModel.GameSettingData.GetGameLanguage(this.PatcherPageViewModel.LauncherConfig.Language)))}";
                }
                else if (gameInfo.GameType == GameType.CITYGOLF)
                {
                    parameter = $"-Culture={this.GetUnrealLanguage(EnumHelper.GetLanguageType(this.PatcherPageViewModel.GameSettingData.GetGameLanguage(this.PatcherPageViewModel.LauncherConfig.Language)))}";
                }
                else
                {
                    // -L carries the selected language index from GameSettingData, not the
                    // LauncherConfig value.
                    parameter = $"{parameter} -L:{this.PatcherPageViewModel.GameSettingData.SelectLanguageIndex}";

                    // PG8의 경우는 Parameter 지역 코드를 받는다.
                    if (gameInfo.GameType == GameType.Home || gameInfo.GameType == GameType.Wave)
                    {
                        Button button = sender as Button;
                        object commandParameter = button?.CommandParameter;
                        // An int CommandParameter is tried first, then a string. If the sender is
                        // not a Button, or its parameter is neither type, no -S argument is added.
                        if (commandParameter is int index)
                        {
                            parameter = $"{parameter} -S:{index}";
                        }
                        else
                        {
                            if (button?.CommandParameter is string areaCode)
                            {
                                parameter = $"{parameter} -S:{areaCode}";
                            }
                        }
                    }
                    else
                    {
                        // Games other than Home and Wave get the country code from EnumHelper as
                        // -C.
                        parameter = $"{parameter} -C:{EnumHelper.GetCountryCode(gameInfo.Country)}";
                    }
                }

                var mainWindow = Application.Current.MainWindow as MainWindow;
                mainWindow.GameStart(this, this.PatcherPageViewModel.PatcherData.LocalGameExePath, parameter);

                // The log records the country and game language type alongside the executable
                // path.
                string logParameter = $"{gameInfo.Country} | {this.PatcherPageViewModel.GameSettingData.GetGameLanguageType()}";
                LogController.Info("[PatcherPage] StartGame - " + this.PatcherPageViewModel.PatcherData.LocalGameExePath + " / " + logParameter, null);
            });
        }

        /// <summary>
        /// This maps a server country to the service-area name used in the TVNX arguments.
        /// Countries not listed fall back to GGL, the same value as US.
        /// </summary>
        public string GetUnrealServiceArea(ServerCountryType type)
        {
            if (type == ServerCountryType.KR)
            {
                return "Korea";
            }
            else if (type == ServerCountryType.US)
            {
                return "GGL";
            }
            else if (type == ServerCountryType.JP)
            {
                return "Japan";
            }
            else if (type == ServerCountryType.CN)
            {
                return "China";
            }
            return "GGL";
        }

        /// <summary>
        /// This maps a language to the culture code used in the TVNX -Language and CITYGOLF
        /// -Culture arguments. Simplified and Traditional Chinese get distinct script-tagged codes,
        /// and any unlisted language falls back to en.
        /// </summary>
        public string GetUnrealLanguage(LanguageType type)
        {
            if (type == LanguageType.KR)
            {
                return "ko";
            }
            else if (type == LanguageType.US)
            {
                return "en";
            }
            else if (type == LanguageType.JP)
            {
                return "ja";
            }
            else if (type == LanguageType.CN)
            {
                return "zh-Hans";
            }
            else if (type == LanguageType.TW)
            {
                return "zh-Hant";
            }
            else if (type == LanguageType.VN)
            {
                return "vi";
            }
            else if (type == LanguageType.FR)
            {
                return "fr";
            }
            else if (type == LanguageType.ES)
            {
                return "es";
            }
            else if (type == LanguageType.DE)
            {
                return "de";
            }
            return "en";
        }
    }
}
