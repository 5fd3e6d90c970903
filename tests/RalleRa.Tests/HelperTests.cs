/*
 * Tests the launcher helpers that touch files and processes: the profile-file config, the leftover
 * launcher copy, the once-per-version program list, process lookup with command output, and saved
 * settings data. Each test works in its own TempDir where it can. The shell scripts and /bin paths
 * tie the process tests to a Unix-like host.
 */
namespace RalleRa.Tests;

public class HelperTests
{
    [Fact]
    public void LauncherConfig_WritesDefaultsAndKeepsChanges()
    {
        using var dir = new TempDir();
        var path = dir.File("LauncherConfig.gfz");

        // A config on a file that does not exist yet comes up with the defaults TVNX, KOR and
        // language 0.
        var config = new LauncherConfig(path);
        Assert.Equal("TVNX", config.GameType);
        Assert.Equal("KOR", config.Server);
        Assert.Equal(0, config.Language);

        config.Language = 2;
        config.Server = "JPN";

        // The setters write through at once. A second instance on the same file therefore reads 2
        // and JPN without any save call.
        var reloaded = new LauncherConfig(path);
        Assert.Equal(2, reloaded.Language);
        Assert.Equal("JPN", reloaded.Server);
        // A file that was never written has an empty section, while the one the config wrote does
        // not.
        Assert.True(new RalleRa.Libs.PrivateProfileStringHelper(dir.File("missing.gfz")).IsEmptySection());
        Assert.False(new RalleRa.Libs.PrivateProfileStringHelper(path).IsEmptySection());
    }

    [Fact]
    public void CheckNewLauncherFile_AsLauncherRemovesLeftoverCopy()
    {
        var leftover = MainWindowViewModel.LauncherDir + "\\" + BasePath.LauncherNewFileName;
        File.WriteAllText(leftover, "old copy");
        RalleRa.Properties.Settings.Default.NewLauncherName = BasePath.LauncherNewFileName;

        // With exePath equal to launcherPath the launcher is running as itself, so there is no new
        // copy to switch to. The call returns false and deletes the leftover copy.
        Assert.False(MainWindowViewModel.CheckNewLauncherFile(exePath: MainWindowViewModel.LauncherExePath, launcherPath: MainWindowViewModel.LauncherExePath));
        Assert.False(File.Exists(leftover));
    }

    [Fact]
    public void ExecuteHelper_RecordsOkAndPassedRunsOncePerVersionAndRetriesFailedOnes()
    {
        using var dir = new TempDir();
        // Three scripts that each append one line per run to name.txt and exit with 0, 3 and 1.
        foreach (var (name, exitCode) in new[] { ("ok", 0), ("pass", 3), ("fail", 1) })
        {
            var script = dir.Path + $"\\{name}.sh";
            File.WriteAllText(script, $"#!/bin/sh\necho run >> {name}.txt\nexit {exitCode}\n");
            File.SetUnixFileMode(script, (UnixFileMode)0x1ED);
        }
        int Runs(string name) => File.Exists(dir.File(name + ".txt")) ? File.ReadAllLines(dir.File(name + ".txt")).Length : 0;
        // The list gives ok.sh the version passed in, pass.sh a PassCode of 3 that matches its
        // exit code, fail.sh a plain exit 1, and NoFile an entry with no FileName.
        void WriteList(string okVersion) => File.WriteAllText(dir.Path + "\\exec.lst",
            $"<?xml version=\"1.0\"?>\n<Ok><Exec FileName=\"ok.sh\" Version=\"{okVersion}\" /></Ok>\n" +
            "<Pass><Exec FileName=\"pass.sh\" Version=\"1.0\" PassCode=\"3\" /></Pass>\n<Fail><Exec FileName=\"fail.sh\" Version=\"1.0\" /></Fail>\n" +
            "<NoFile><Exec Version=\"1.0\" /></NoFile>\n");
        var reports = new List<string>();

        WriteList("1.0");
        ExecuteHelper.Start(dir.Path, reports.Add);
        // Two starts on version 1.0: ok and pass are recorded and run once each, fail runs again
        // each time, and NoFile is reported on each start, two reports in all.
        ExecuteHelper.Start(dir.Path, reports.Add);
        Assert.Equal((1, 1, 2), (Runs("ok"), Runs("pass"), Runs("fail")));
        Assert.Equal(2, reports.Count(r => r.StartsWith("Name : NoFile")));

        // A new version for ok alone makes it run again. Pass stays at one run and fail reaches
        // three.
        WriteList("1.1");
        ExecuteHelper.Start(dir.Path);
        Assert.Equal((2, 1, 3), (Runs("ok"), Runs("pass"), Runs("fail")));
    }

    [Fact]
    public void ProcessHelper_FindsRunningExeByNameAndReadsLargeStderr()
    {
        using var dir = new TempDir();
        var game = dir.File("rrgame15");
        File.Copy("/bin/sleep", game);
        // A copy of /bin/sleep named rrgame15 keeps running for 30 seconds. The lookup by its name
        // plus .exe must find it and report through onFailed with a message starting "Find
        // Process".
        using var running = System.Diagnostics.Process.Start(game, "30");
        string failed = null;
        ProcessHelper.CheckProcessRun(game + ".exe", null, msg => failed = msg);
        running.Kill();
        Assert.StartsWith("Find Process", failed);

        var cmd = dir.File("cmd.exe");
        File.WriteAllText(cmd, "#!/bin/sh\nexec sh\n");
        File.SetUnixFileMode(cmd, (UnixFileMode)0x1ED);
        var oldPath = Environment.GetEnvironmentVariable("PATH");
        Environment.SetEnvironmentVariable("PATH", dir.Path + ":" + oldPath);
        string error = null;
        // 200000 bytes on stderr is more than a pipe buffer commonly holds. The 20-second wait
        // fails the test if the run never ends.
        var run = Task.Run(() => ProcessHelper.ProcessCmd("head -c 200000 /dev/zero >&2; echo done", null, e => error = e));
        var ended = run.Wait(TimeSpan.FromSeconds(20));
        // PATH is restored before the asserts, so a failing assert still leaves it as it was.
        Environment.SetEnvironmentVariable("PATH", oldPath);
        Assert.True(ended && run.Result);
        Assert.Equal(200000, error.Length);
    }

    [Fact]
    public void SettingsData_SaveKeepsTheChoices()
    {
        using var dir = new TempDir();
        var gamePath = dir.File("GameSetting.dat");
        var game = GameSettingData.LoadData(gamePath, GameType.TVNX);
        // Index 4 is read back as LanguageType.CN.
        game.SelectLanguageIndex = 4;
        Assert.True(GameSettingData.SaveData(game, gamePath));
        Assert.Equal(4, GameSettingData.LoadData(gamePath, GameType.TVNX).SelectLanguageIndex);
        Assert.Equal(LanguageType.CN, GameSettingData.LoadData(gamePath, GameType.TVNX).GetGameLanguageType());

        var installerPath = dir.File("RequiredInstaller.dat");
        var installer = RequiredInstallerData.LoadData(installerPath);
        // An installer file that does not exist yet loads with IsInstall false.
        Assert.False(installer.IsInstall);
        installer.IsInstall = true;
        Assert.True(RequiredInstallerData.SaveData(installer, installerPath));
        Assert.True(RequiredInstallerData.LoadData(installerPath).IsInstall);
    }
}
