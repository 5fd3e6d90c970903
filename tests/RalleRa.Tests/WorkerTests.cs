/*
 * Tests the background workers (download, copy and delete), the retrying web client, the HTTP
 * controller and the hash-list reader against a local test server and a temporary directory. Most
 * worker tests go through Run, which turns whichever final event fires first into a string that
 * the assertions compare. Progress is checked afterwards by polling, because it can arrive late.
 * The download tests run once for each download worker class, chosen by a theory parameter.
 */
namespace RalleRa.Tests;

public class WorkerTests
{
    private static Task<string> Run(BGWorker worker, List<ProgressChanged>? progress = null)
    {
        // RunContinuationsAsynchronously stops the test's continuation from running inline on the
        // worker's event thread when a result is set. TrySetResult ignores any later event instead
        // of throwing.
        var done = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        worker.OnCompleted += (s, count) => done.TrySetResult("completed " + count);
        worker.OnFailed += (s, msg) => done.TrySetResult("failed " + msg);
        // The list is locked because progress events come from pool threads and List is not
        // thread-safe; Reported takes the same lock.
        worker.OnProgress += (s, p) => { if (progress != null) lock (progress) progress.Add(p); };
        worker.Start();
        // If neither event ever fires, the test fails with a TimeoutException after 30 seconds
        // instead of hanging.
        return done.Task.WaitAsync(TimeSpan.FromSeconds(30));
    }

    // Progress events are raised on the thread pool and may arrive after completion.
    private static async Task<bool> Reported(List<ProgressChanged> progress, Func<ProgressChanged, bool> match)
    {
        // Polls up to 50 times at 100 ms intervals, about five seconds in all, before reporting
        // that no matching event came.
        for (int i = 0; i < 50; i++)
        {
            lock (progress) if (progress.Any(match)) return true;
            await Task.Delay(100);
        }
        return false;
    }

    private static BGWorker Downloader(bool httpClient, string url, string path) =>
        httpClient ? new HttpClientWorker(url, path) : new FileDownloadWorker(url, path);

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task DownloadWorkers_ResumePartialFileOrStartOverWhenRangeIgnored(bool httpClient)
    {
        using var server = new TestServer();
        using var dir = new TempDir();
        // The bytes (i * 7) wrap modulo 256, so a resume from the wrong offset would produce
        // content that no longer matches.
        var data = Enumerable.Range(0, 50000).Select(i => (byte)(i * 7)).ToArray();
        server.Add("/patch.gfz", data);
        var path = dir.File("patch.gfz");
        // With 20000 bytes already on disk, the worker should request bytes=20000- and append only
        // the remaining 30000.
        File.WriteAllBytes(path, data.Take(20000).ToArray());
        var progress = new List<ProgressChanged>();

        var result = await Run(Downloader(httpClient, server.Base + "/patch.gfz", path), progress);

        // The reported count is the full file length of 50000, not just the 30000 bytes fetched.
        Assert.Equal("completed 50000", result);
        Assert.Equal(data, File.ReadAllBytes(path));
        Assert.Contains("/patch.gfz bytes=20000-", server.Requests);
        Assert.True(await Reported(progress, p => p.BytesReceived == 50000 && p.TotalBytesToReceive == 50000));

        // A server that ignores Range sends the whole file, which replaces the partial one.
        server.IgnoreRange = true;
        // The first run completed the file, so it is truncated again to make the next run start
        // from a partial file.
        File.WriteAllBytes(path, data.Take(20000).ToArray());
        Assert.Equal("completed 50000", await Run(Downloader(httpClient, server.Base + "/patch.gfz", path)));
        Assert.Equal(data, File.ReadAllBytes(path));
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task DownloadWorkers_StopWhenCancelled(bool httpClient)
    {
        using var server = new TestServer();
        using var dir = new TempDir();
        server.Add("/patch.gfz", new byte[50000]);
        var worker = Downloader(httpClient, server.Base + "/patch.gfz", dir.File("patch.gfz"));
        var reported = "";
        worker.OnCompleted += (s, count) => reported = "completed";
        worker.OnFailed += (s, msg) => reported = "failed";

        worker.Start();
        // Cancel comes right after Start. After a second, exactly one request must have been made
        // and neither final event raised.
        worker.Cancel();
        await Task.Delay(1000);

        Assert.Single(server.Requests);
        Assert.Equal("", reported);
    }

    [Fact]
    public async Task FileDownloadWorker_FailsAfterRetriesForMissingFile()
    {
        using var server = new TestServer();
        using var dir = new TempDir();

        var result = await Run(new FileDownloadWorker(server.Base + "/none.gfz", dir.File("none.gfz")));

        Assert.StartsWith("failed Web error", result);
        // A missing file is requested three times in total before the worker reports failure.
        Assert.Equal(3, server.Requests.Count);
    }

    [Fact]
    public void GZWebClient_RetriesAFailedRequest()
    {
        using var server = new TestServer();
        server.Add("/ncsi.txt", "ok"u8.ToArray());
        // The first two requests fail and the third succeeds, which gives three requests for one
        // DownloadString.
        server.FailNext = 2;
        using var client = new GZWebClient();

        Assert.Equal("ok", client.DownloadString(server.Base + "/ncsi.txt"));
        Assert.Equal(3, server.Requests.Count);
    }

    private sealed class Uploader : HttpWebController
    {
        public void Send(string url, string path) => Transfer(url, path);
    }

    [Fact]
    public void HttpWebController_ReadsUtf8PageAndReportsRejectedUpload()
    {
        using var server = new TestServer();
        using var dir = new TempDir();
        // A long page of multi-byte UTF-8 characters, so decoding that split a character would
        // change the text.
        var text = string.Concat(Enumerable.Repeat("패치 서버 목록 ", 3000));
        server.Add("/page.html", System.Text.Encoding.UTF8.GetBytes(text));
        var page = new System.Text.StringBuilder();

        HttpWebController.GetHTTPContent(server.Base + "/page.html", page);
        Assert.Equal(text, page.ToString());

        File.WriteAllText(dir.File("up.txt"), "data");
        // Nothing is registered at /upload, so the server rejects the upload and Transfer must
        // surface a WebException.
        Assert.Throws<System.Net.WebException>(() => new Uploader().Send(server.Base + "/upload", dir.File("up.txt")));
    }

    [Fact]
    public async Task FolderCopyAndDelete_CopyTreeThenDeleteIt()
    {
        using var dir = new TempDir();
        var source = dir.File("src");
        Directory.CreateDirectory(Path.Combine(source, "sub", "deeper"));
        File.WriteAllText(Path.Combine(source, "a.txt"), "a");
        File.WriteAllText(Path.Combine(source, "sub", "b.txt"), "b");
        File.WriteAllText(Path.Combine(source, "sub", "deeper", "c.txt"), "c");
        // A read-only file must still be copied, and later deleted along with the copied tree.
        File.SetAttributes(Path.Combine(source, "a.txt"), FileAttributes.ReadOnly);
        var target = dir.File("dst");
        var progress = new List<ProgressChanged>();

        var copied = await Run(new FolderCopyWorkController(source, target), progress);

        // The count covers the three files only, not the directories.
        Assert.Equal("completed 3", copied);
        Assert.Equal("c", File.ReadAllText(Path.Combine(target, "sub", "deeper", "c.txt")));
        Assert.True(await Reported(progress, p => p.BytesReceived == 3 && p.TotalBytesToReceive == 3));

        var deleted = await Run(new FolderDeleteWorkController(target));

        Assert.Equal("completed 3", deleted);
        Assert.False(Directory.Exists(target));
    }

    [Fact]
    public void HashVersion_ReadsNamesAndHashes()
    {
        using var dir = new TempDir();
        var path = dir.File("NX_HASH_VER_5.gfz");
        // The layout is a count line, then alternating path and hash lines for each entry.
        File.WriteAllLines(path, new[] { "2", @"U1Project\a.pak", "AABBCCDD", "U1Project.exe", "11223344" });

        var hash = new HashVersion(path);

        Assert.Equal(2, hash.FileCount);
        Assert.Equal("U1Project.exe", hash.HashDatas[1].FilePathName);
        Assert.Equal("AABBCCDD", hash.HashDatas[0].FileHash);
    }
}
