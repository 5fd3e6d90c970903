/*
 * Tests the launcher's language resources, game discovery, game info parsing and language
 * switching. Several tests write into MainWindowViewModel.LauncherDir rather than a TempDir, and
 * build the view model with null arguments, which these paths do not touch.
 */
using System.Text.RegularExpressions;
using RalleRa.Resources;

namespace RalleRa.Tests;

public class LauncherTests
{
    /// <summary>
    /// Walks up from the test output folder until a folder contains "src". A checkout without one
    /// runs off the root and fails on a null parent.
    /// </summary>
    private static string SourceDir()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!Directory.Exists(Path.Combine(dir.FullName, "src"))) dir = dir.Parent!;
        return Path.Combine(dir.FullName, "src");
    }

    [Fact]
    public void LangStr_EveryKeyTheCodeUsesHasText()
    {
        // Every distinct TEXT_ key named through LangStr in the sources. Designer.cs is left out
        // because it declares every key whether used or not.
        var keys = Directory.GetFiles(SourceDir(), "*.cs", SearchOption.AllDirectories)
            .Where(file => !file.EndsWith("Designer.cs"))
            .SelectMany(file => Regex.Matches(File.ReadAllText(file), @"LangStr\.(TEXT_\w+)").Select(m => m.Groups[1].Value))
            .Distinct().ToList();

        // The count pins the number of keys in use, so adding or dropping a use changes this
        // figure.
        Assert.Equal(60, keys.Count);
        foreach (var key in keys)
            Assert.False(string.IsNullOrWhiteSpace(LangStr.ResourceManager.GetString(key, System.Globalization.CultureInfo.InvariantCulture)), key);
    }

    [Fact]
    public void WindowLoaded_ListsNXClientThenSearchedGamesWithTheirMenu()
    {
        // The server list is copied from the test output folder into the launcher folder, where
        // WindowLoaded looks for it.
        File.Copy(Path.Combine(AppContext.BaseDirectory, "ServerInfo.gfz"), MainWindowViewModel.LauncherDir + "\\ServerInfo.gfz", true);
        using var root = new TempDir();
        var bin = Path.Combine(root.Path, "Syvovo", "SyvovoVision2", "kor2", "Bin64");
        Directory.CreateDirectory(bin);
        File.WriteAllText(Path.Combine(bin, "SyvovoVision2.exe"), "");
        // Only the Syvovo tree holds a known game exe, so the searched list gains one game and not
        // tool.exe.
        Directory.CreateDirectory(Path.Combine(root.Path, "Other", "Bin32"));
        File.WriteAllText(Path.Combine(root.Path, "Other", "Bin32", "tool.exe"), "");

        var viewModel = new MainWindowViewModel(null!, null!);
        viewModel.LauncherSettingData.IsGameSearch = true;
        viewModel.LauncherSettingData.GameRoot = root.Path;
        viewModel.WindowLoaded();

        // The NX client comes first at its fixed path under LauncherDir, then the searched game,
        // whose kor2 folder gives KR.
        Assert.Equal(2, viewModel.GameInfoList.Count);
        var client = viewModel.GameInfoList[0];
        Assert.Equal((GameType.TVNX, ServerCountryType.KR), (client.GameType, client.Country));
        Assert.Equal(MainWindowViewModel.LauncherDir + "\\SyvovoVision2NX\\U1Project.exe", client.GameFileFullPath);
        var searched = viewModel.GameInfoList[1];
        Assert.Equal((GameType.Vision2, ServerCountryType.KR, bin), (searched.GameType, searched.Country, searched.GameBinPath));
        Assert.Equal(Path.Combine(bin, "SyvovoVision2.exe"), searched.GameFileFullPath);
        Assert.NotNull(viewModel.ServerInfoData);
        // Menu names are the exe name plus the country in brackets, indexed in list order.
        Assert.Equal(new[] { (0, "SyvovoVision2NX (KR)"), (1, "SyvovoVision2 (KR)") }, viewModel.GameMenuList.Select(item => (item.Index, item.MenuName)));
    }

    [Fact]
    public void GameInfo_ReadsGameTypeAndCountryFromRegistryAndPaths()
    {
        // A .co.jp help link gives JP. In the next case the /usa/ folder of a .com link gives US.
        var byDomain = new GameInfo(new GameRegistry { DisplayName = "SyvovoVision2", HelpLink = "http://www.golf.co.jp/help" });
        Assert.Equal((GameType.Vision2, ServerCountryType.JP), (byDomain.GameType, byDomain.Country));
        var byFolder = new GameInfo(new GameRegistry { DisplayName = "CityGolf", HelpLink = "http://www.golf.com/usa/help" });
        Assert.Equal((GameType.CITYGOLF, ServerCountryType.US), (byFolder.GameType, byFolder.Country));

        // The exe path under SyvovoVision2NX makes the game TVNX, and the kor2 folder makes it KR.
        var nx = new GameInfo(@"C:\Games\NX", @"C:\Games\Syvovo\kor2\Bin64", @"C:\Games\SyvovoVision2NX\Bin64\U1Project.exe");
        Assert.Equal((GameType.TVNX, ServerCountryType.KR), (nx.GameType, nx.Country));
    }

    [Fact]
    public void CultureCommand_SavesAndAppliesTheLanguage()
    {
        var viewModel = new MainWindowViewModel(null!, null!);

        // "JP" becomes ja-JP, and that name is saved in the setting data file and in Settings as
        // well as applied to LangStr.
        viewModel.CultureCommand.Execute("JP");

        Assert.Equal("ja-JP", LangStr.Culture.Name);
        Assert.Equal("ja-JP", LauncherSettingData.LoadData(MainWindowViewModel.LaunchSettingDataPath).SelectLanguage);
        Assert.Equal("ja-JP", RalleRa.Properties.Settings.Default.Language);
    }
}
