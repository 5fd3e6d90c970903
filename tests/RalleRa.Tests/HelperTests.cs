namespace RalleRa.Tests;

public class HelperTests
{
    [Fact]
    public void CRC32_GivesTheStandardCheckValue()
    {
        using var crc = new CRC32();
        var hash = crc.ComputeHash(System.Text.Encoding.ASCII.GetBytes("123456789"));
        Assert.Equal("CB-F4-39-26", BitConverter.ToString(hash));
    }

    [Fact]
    public async Task WebClientDownloadWorker_DownloadsAndReportsMissingFile()
    {
        using var server = new TestServer();
        using var dir = new TempDir();
        var data = Enumerable.Range(0, 3000).Select(i => (byte)i).ToArray();
        server.Add("/Client/golf_0002.gfz", data);
        var worker = new WebClientDownloadWorker();

        var done = new TaskCompletionSource<string>();
        worker.DownloadFileWorker(server.Base + "/Client/golf_0002.gfz", dir.File("golf_0002.tmp"), p => { }, () => done.TrySetResult("done"), msg => done.TrySetResult(msg));
        Assert.Equal("done", await done.Task.WaitAsync(TimeSpan.FromSeconds(30)));
        Assert.Equal(data, File.ReadAllBytes(dir.File("golf_0002.tmp")));

        var failed = new TaskCompletionSource<string>();
        worker.DownloadFileWorker(server.Base + "/Client/none.gfz", dir.File("none.tmp"), p => { }, () => failed.TrySetResult("done"), msg => failed.TrySetResult(msg));
        Assert.Contains("404", await failed.Task.WaitAsync(TimeSpan.FromSeconds(30)));
    }

    [Fact]
    public void EnumHelper_ReadsGameTypeAndCountry()
    {
        Assert.Equal(GameType.TVNX, EnumHelper.GetGameType(@"C:\Games\SyvovoVision2NX\Bin64\U1Project.exe"));
        Assert.Equal(GameType.Vision2, EnumHelper.GetGameType(@"D:\Syvovo\SyvovoVision2\kor2\Bin64\Golf.exe"));
        Assert.Equal(GameType.CITYGOLF, EnumHelper.GetGameType("CityGolf"));
        Assert.Equal(GameType.None, EnumHelper.GetGameType(@"C:\Program Files\Other\app.exe"));

        Assert.Equal(ServerCountryType.KR, EnumHelper.GetServerCountry(@"C:\Games\Syvovo\kor2\Bin64"));
        Assert.Equal(ServerCountryType.JP, EnumHelper.GetServerCountry("JPN"));
        Assert.Equal(ServerCountryType.None, EnumHelper.GetServerCountry(@"C:\Users\Bin64"));
        Assert.Equal(ServerCountryType.JP, EnumHelper.GetServerCountryTypeToURL("http://www.golf.co.jp/help"));
        Assert.Equal(ServerCountryType.US, EnumHelper.GetServerCountryTypeToURL("http://www.golf.com/usa/help"));
        Assert.True(EnumHelper.GetServerCountryType("KR").Equals(EnumHelper.GetServerCountryType("KOR")));

        Assert.Equal(LanguageType.KR, EnumHelper.GetLanguageType("ko-KR"));
        Assert.Equal(LanguageType.FR, EnumHelper.GetLanguageType("fr-FR"));
    }

    [Fact]
    public void LauncherConfig_WritesDefaultsAndKeepsChanges()
    {
        using var dir = new TempDir();
        var path = dir.File("LauncherConfig.gfz");

        var config = new LauncherConfig(path);
        Assert.Equal("TVNX", config.GameType);
        Assert.Equal("KOR", config.Server);
        Assert.Equal(0, config.Language);

        config.Language = 2;
        config.Server = "JPN";

        var reloaded = new LauncherConfig(path);
        Assert.Equal(2, reloaded.Language);
        Assert.Equal("JPN", reloaded.Server);
    }

    [Fact]
    public void CheckNewLauncherFile_AsLauncherRemovesLeftoverCopy()
    {
        var leftover = MainWindowViewModel.LauncherDir + "\\" + BasePath.LauncherNewFileName;
        File.WriteAllText(leftover, "old copy");
        RalleRa.Properties.Settings.Default.NewLauncherName = BasePath.LauncherNewFileName;

        Assert.False(MainWindowViewModel.CheckNewLauncherFile(exePath: MainWindowViewModel.LauncherExePath, launcherPath: MainWindowViewModel.LauncherExePath));
        Assert.False(File.Exists(leftover));
    }

    [Fact]
    public void ExecuteHelper_RunsEntryOncePerVersion()
    {
        using var dir = new TempDir();
        var script = dir.Path + "\\setup.sh";
        File.WriteAllText(script, "#!/bin/sh\necho run >> count.txt\nexit 3\n");
        File.SetUnixFileMode(script, (UnixFileMode)0x1ED);
        void WriteList(string version) => File.WriteAllText(dir.Path + "\\exec.lst",
            $"<?xml version=\"1.0\"?>\n<Setup><Exec FileName=\"setup.sh\" Version=\"{version}\" PassCode=\"3\" /></Setup>\n");

        WriteList("1.0");
        ExecuteHelper.Start(dir.Path);
        ExecuteHelper.Start(dir.Path);
        Assert.Single(File.ReadAllLines(dir.File("count.txt")));
        Assert.False(ExecuteHelper.IsRunExec(dir.Path));

        WriteList("1.1");
        ExecuteHelper.Start(dir.Path);
        Assert.Equal(2, File.ReadAllLines(dir.File("count.txt")).Length);
    }
}
