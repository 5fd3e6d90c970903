/*
 * Tests the patch data path: CRC and SHA-256 checks of downloaded files, the native patch engine's
 * progress and string lists, local version files, the server's patch list and the server address
 * lookup. Private members of Patch64Controller are reached by reflection so its callback can be
 * fed without the engine.
 */
using System.Reflection;
using System.Runtime.InteropServices;

namespace RalleRa.Tests;

public class PatchDataTests
{
    [Fact]
    public void FileCheckHelper_CRCMatchesAndMismatches()
    {
        using var dir = new TempDir();
        var path = dir.File("patch.gfz");
        // "123456789" is the standard CRC-32 check input, whose CRC is 0xCBF43926.
        File.WriteAllText(path, "123456789");
        string result = "";

        // The expected value may carry a "0x" prefix and either letter case.
        FileCheckHelper.CRCFileCheck(path, "0xCBF43926", () => result = "ok", msg => result = "failed");
        Assert.Equal("ok", result);
        Assert.True(PatcherData.IsFileCheckSum(path, "cbf43926"));

        // A mismatch reports the expected and the computed value as "expected != actual".
        FileCheckHelper.CRCFileCheck(path, "cbf43927", () => result = "ok", msg => result = "failed " + msg);
        Assert.StartsWith("failed cbf43927 != cbf43926", result);
    }

    [Fact]
    public void Patch64Controller_ReadsZeroProgressAndShortStringLists()
    {
        // A warning list holding one string where two are read.
        var text = Marshal.StringToHGlobalUni("warning");
        var list = Marshal.AllocHGlobal(IntPtr.Size * 2);
        Marshal.WriteIntPtr(list, 0, text);
        Marshal.WriteIntPtr(list, IntPtr.Size, IntPtr.Zero);
        // A zero pointer in the list comes back as null, not as an empty string.
        Assert.Equal(new[] { "warning", null }, Patch64Controller.IntPtrToStringArray(list, 2));

        // Progress at a file's start is a zero value, then half of the file and all of the patch.
        var controller = new Patch64Controller();
        var reported = new List<(long, long)>();
        // OnState is not public, so the test sets it by reflection and records only the global and
        // local values.
        typeof(Patch64Controller).GetProperty("OnState", BindingFlags.NonPublic | BindingFlags.Instance)!
            .SetValue(controller, (Action<RTPatchState, RTPatchCallbackIDs, string, long, long>)((state, id, msg, global, local) => reported.Add((global, local))));
        var feedback = typeof(Patch64Controller).GetMethod("PatchFeedback", BindingFlags.NonPublic | BindingFlags.Instance, new[] { typeof(uint), typeof(IntPtr) })!;
        var progress = Marshal.AllocHGlobal(IntPtr.Size * 2);
        Marshal.WriteIntPtr(progress, IntPtr.Size, IntPtr.Zero);
        // The first pass packs 0, which is not reported. The second packs 16384 in the high 32
        // bits and 32768 in the low. The assert expects these as local 50 and global 100.
        foreach (long packed in new[] { 0L, (16384L << 32) | 32768L })
        {
            // Casting the packed long to IntPtr keeps the high 32 bits only where pointers are 64
            // bits wide.
            Marshal.WriteIntPtr(progress, 0, (IntPtr)packed);
            feedback.Invoke(controller, new object[] { (uint)RTPatchCallbackIDs.EXP_PATCH_PROGRESS, progress });
        }
        // Only one report arrives, so a zero value produces no callback.
        Assert.Equal(new[] { (100L, 50L) }, reported);

        Marshal.FreeHGlobal(text);
        Marshal.FreeHGlobal(list);
        Marshal.FreeHGlobal(progress);
    }

    [Fact]
    public void FileCheckHelper_SHA256FailsWhenFileCannotBeRead()
    {
        using var dir = new TempDir();
        var path = dir.File("patch.gfz");
        File.WriteAllText(path, "123456789");
        string result = "";

        // The file is held open with FileShare.None, so the check cannot read it. The test expects
        // onFailed rather than an exception.
        using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            FileCheckHelper.SHA256FileCheck(path, "abc", () => result = "ok", msg => result = "failed");

        Assert.Equal("failed", result);
    }

    [Fact]
    public void PatcherData_LegacyAndNXVersionsRoundTrip()
    {
        using var dir = new TempDir();
        var legacy = new PatcherData(GameType.Vision2, "", dir.File("Bin64"), dir.File("Golf.exe"));
        Directory.CreateDirectory(legacy.LocalGameBinDir);

        // Before any version is written, the version reads as -1.
        Assert.Equal(-1, legacy.GetVersion(PatchState.CheckVersion));
        // The plain, CC and recovery versions are stored apart and each is read back through its
        // own PatchState.
        Assert.True(legacy.SetVersion(VersionState.PatchVersion, 7));
        Assert.True(legacy.SetVersion(VersionState.CCPatchVersion, 3));
        Assert.True(legacy.SetVersion(VersionState.RecoveryPatchVersion, 2));
        Assert.Equal(7, legacy.GetVersion(PatchState.CheckVersion));
        Assert.Equal(3, legacy.GetVersion(PatchState.CCPatchApply));
        Assert.Equal(2, legacy.GetVersion(PatchState.RecoveryPatchApply));

        var nx = new PatcherData(GameType.TVNX, "http://127.0.0.1:8080", dir.File(BasePath.ClientRootFolderName), dir.File("U1Project.exe"));
        // An NX client keeps its version in VersionFilePath as a Patch element with a Version
        // attribute.
        Assert.True(nx.SetVersion(VersionState.PatchVersion, 12));
        Assert.Equal(12, nx.GetVersion(PatchState.CheckVersion));
        Assert.Contains("<Patch Version=\"12\"/>", File.ReadAllText(nx.VersionFilePath));
    }

    [Fact]
    public void GetVersionState_MapsTheThreeFamilies()
    {
        var data = new PatcherData(GameType.Vision2, "", "bin", "exe");

        // Recovery states map to RecoveryPatchVersion and CC states to CCPatchVersion. Every other
        // state, including LauncherStart, maps to PatchVersion.
        Assert.Equal(VersionState.PatchVersion, data.GetVersionState(PatchState.PatchApplyErrorRepair));
        Assert.Equal(VersionState.RecoveryPatchVersion, data.GetVersionState(PatchState.RecoveryStartPatch));
        Assert.Equal(VersionState.RecoveryPatchVersion, data.GetVersionState(PatchState.RecoveryPatchApplyErrorRepair));
        Assert.Equal(VersionState.CCPatchVersion, data.GetVersionState(PatchState.CCPatchApply));
        Assert.Equal(VersionState.CCPatchVersion, data.GetVersionState(PatchState.CCBackgroundDownloadPatchFileCRCCheck));
        Assert.Equal(VersionState.PatchVersion, data.GetVersionState(PatchState.LauncherStart));
    }

    /// <summary>
    /// The old versions are listed out of order, as 2, 4, 3, to show that the result is sorted.
    /// </summary>
    private const string PatchInfoXml = """
        <?xml version="1.0" encoding="utf-8"?>
        <PatchInfo>
          <NewversionInfo>5</NewversionInfo>
          <NeedPatcherPatch PatcherFileTime="20240101120000" PatcherFileName="NXLauncher_New.exe" />
          <PatchDataFileName>golf_0005.gfz</PatchDataFileName>
          <FileCRC>0x00000005</FileCRC>
          <OldVersionInfo version="2" PatchDataFileName="golf_0002.gfz" FileCRC="0x2" />
          <OldVersionInfo version="4" PatchDataFileName="golf_0004.gfz" FileCRC="0x4" />
          <OldVersionInfo version="3" PatchDataFileName="golf_0003.gfz" FileCRC="0x3" />
          <CCNewversionInfo>2</CCNewversionInfo>
          <CCDataFileName>cc_0002.gfz</CCDataFileName>
          <CCFileCRC>0xc2</CCFileCRC>
          <CCOldVersionInfo version="1" CCDataFileName="cc_0001.gfz" CCFileCRC="0xc1" />
        </PatchInfo>
        """;

    [Fact]
    public void CCPatchInfo_LoadsHandWrittenFileAndListsNewerVersions()
    {
        using var dir = new TempDir();
        var path = dir.File("PatchInfo.gfz");
        File.WriteAllText(path, PatchInfoXml);

        var info = XmlLoaderHelper.LoadXML<CCPatchInfo>(path);

        Assert.Equal("NXLauncher_New.exe", info.NeedPatcherPatch.PatcherFileName);
        // From version 2 the list holds 3 and 4 from the old entries and 5 from NewversionInfo.
        // Version 2 itself is left out, and the newest entry takes PatchDataFileName.
        Assert.Equal(new[] { 3, 4, 5 }, info.GetVersionInfos(2).Select(v => v.Version));
        Assert.Equal("golf_0005.gfz", info.GetVersionInfos(2)[2].FileName);
        // From CC version 0 the old CC entry comes first, then the CCNewversionInfo one.
        Assert.Equal(new[] { "cc_0001.gfz", "cc_0002.gfz" }, info.GetCCVersionInfos(0).Select(v => v.CCDataFileName));
    }

    [Fact]
    public void ServerInfoData_PicksServerByTypeCountryAndLink()
    {
        using var dir = new TempDir();
        var path = dir.File("ServerInfo.gfz");
        // Each Item joins Base and Path with a slash to form the address.
        File.WriteAllText(path, """
            <InfoData>
              <Item><ID>tvnx_kr</ID><GameType>TVNX</GameType><Country>KOR</Country><Base>http://127.0.0.1:1</Base><Path>kr</Path></Item>
              <Item><ID>tvnx_jp</ID><GameType>TVNX</GameType><Country>JPN</Country><Base>http://127.0.0.1:2</Base><Path>jp</Path></Item>
              <Item><ID>simgolf2_golfnow_seoul</ID><GameType>simgolf2_golfnow</GameType><Country>KOR</Country><Base>http://127.0.0.1:3</Base><Path>seoul</Path></Item>
            </InfoData>
            """);

        var data = ServerInfoData.LoadData<ServerInfoData>(path);

        Assert.Equal("http://127.0.0.1:2/jp", data.GetServerAddress(GameType.TVNX, ServerCountryType.JP));
        Assert.Equal("http://127.0.0.1:1/kr", data.GetServerAddress(GameType.TVNX, ServerCountryType.KR));
        // With no country, the link's "Seoul" picks the seoul item despite the different case.
        Assert.Equal("http://127.0.0.1:3/seoul", data.GetServerAddress(GameType.simgolf2_golfnow, ServerCountryType.None, "https://link/Seoul/start"));
        // A type and country with no matching item give an empty string.
        Assert.Equal("", data.GetServerAddress(GameType.TVNX, ServerCountryType.US));
    }
}
