namespace RalleRa.Tests;

public class HelperTests
{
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
    public void ExecuteHelper_RecordsOkAndPassedRunsOncePerVersionAndRetriesFailedOnes()
    {
        using var dir = new TempDir();
        foreach (var (name, exitCode) in new[] { ("ok", 0), ("pass", 3), ("fail", 1) })
        {
            var script = dir.Path + $"\\{name}.sh";
            File.WriteAllText(script, $"#!/bin/sh\necho run >> {name}.txt\nexit {exitCode}\n");
            File.SetUnixFileMode(script, (UnixFileMode)0x1ED);
        }
        int Runs(string name) => File.Exists(dir.File(name + ".txt")) ? File.ReadAllLines(dir.File(name + ".txt")).Length : 0;
        void WriteList(string okVersion) => File.WriteAllText(dir.Path + "\\exec.lst",
            $"<?xml version=\"1.0\"?>\n<Ok><Exec FileName=\"ok.sh\" Version=\"{okVersion}\" /></Ok>\n" +
            "<Pass><Exec FileName=\"pass.sh\" Version=\"1.0\" PassCode=\"3\" /></Pass>\n<Fail><Exec FileName=\"fail.sh\" Version=\"1.0\" /></Fail>\n");

        WriteList("1.0");
        ExecuteHelper.Start(dir.Path);
        ExecuteHelper.Start(dir.Path);
        Assert.Equal((1, 1, 2), (Runs("ok"), Runs("pass"), Runs("fail")));

        WriteList("1.1");
        ExecuteHelper.Start(dir.Path);
        Assert.Equal((2, 1, 3), (Runs("ok"), Runs("pass"), Runs("fail")));
    }

    [Fact]
    public void SettingsData_SaveKeepsTheChoices()
    {
        using var dir = new TempDir();
        var gamePath = dir.File("GameSetting.dat");
        var game = GameSettingData.LoadData(gamePath, GameType.TVNX);
        game.SelectLanguageIndex = 4;
        Assert.True(GameSettingData.SaveData(game, gamePath));
        Assert.Equal(4, GameSettingData.LoadData(gamePath, GameType.TVNX).SelectLanguageIndex);
        Assert.Equal(LanguageType.CN, GameSettingData.LoadData(gamePath, GameType.TVNX).GetGameLanguageType());

        var installerPath = dir.File("RequiredInstaller.dat");
        var installer = RequiredInstallerData.LoadData(installerPath);
        Assert.False(installer.IsInstall);
        installer.IsInstall = true;
        Assert.True(RequiredInstallerData.SaveData(installer, installerPath));
        Assert.True(RequiredInstallerData.LoadData(installerPath).IsInstall);
    }
}
