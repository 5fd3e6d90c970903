using System.Net;
using System.Net.Sockets;

namespace RalleRa.Tests;

/// <summary>
/// A small HTTP file server on 127.0.0.1 for the download tests: serves the registered
/// paths, honours "Range: bytes=N-" (unless IgnoreRange), answers 404 for anything else and for
/// the next FailNext requests, and counts the requests.
/// </summary>
public sealed class TestServer : IDisposable
{
    private readonly HttpListener listener = new();
    private readonly Dictionary<string, byte[]> files = new();
    public readonly List<string> Requests = new();
    public string Base { get; }
    public bool IgnoreRange;
    public int FailNext;

    public TestServer()
    {
        var socket = new TcpListener(IPAddress.Loopback, 0);
        socket.Start();
        int port = ((IPEndPoint)socket.LocalEndpoint).Port;
        socket.Stop();
        Base = $"http://127.0.0.1:{port}";
        listener.Prefixes.Add(Base + "/");
        listener.Start();
        Task.Run(Loop);
    }

    public void Add(string path, byte[] data) { lock (files) files[path] = data; }

    private async Task Loop()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await listener.GetContextAsync(); } catch { return; }
            var path = context.Request.Url!.AbsolutePath;
            lock (Requests) Requests.Add(path + " " + context.Request.Headers["Range"]);
            byte[]? data;
            lock (files) files.TryGetValue(path, out data);
            if (FailNext > 0) { FailNext--; data = null; }
            var response = context.Response;
            if (data == null)
            {
                response.StatusCode = 404;
                response.Close();
                continue;
            }
            long from = 0;
            var range = context.Request.Headers["Range"];
            if (!IgnoreRange && range != null && range.StartsWith("bytes="))
            {
                from = long.Parse(range.Substring(6).TrimEnd('-'));
                response.StatusCode = 206;
                response.Headers["Content-Range"] = $"bytes {from}-{data.Length - 1}/{data.Length}";
            }
            response.ContentLength64 = data.Length - from;
            if (context.Request.HttpMethod != "HEAD")
                response.OutputStream.Write(data, (int)from, (int)(data.Length - from));
            response.Close();
        }
    }

    public void Dispose() => listener.Close();
}

/// <summary>A fresh folder under the temp path, deleted after the test.</summary>
public sealed class TempDir : IDisposable
{
    public string Path { get; } = Directory.CreateTempSubdirectory("ralle").FullName;
    public string File(string name) => System.IO.Path.Combine(Path, name);
    public void Dispose()
    {
        try { Directory.Delete(Path, true); } catch { }
        // The program joins paths with "\\", which on Linux names files beside the folder.
        foreach (var file in Directory.GetFiles(System.IO.Path.GetDirectoryName(Path)!).Where(file => file.StartsWith(Path + "\\")))
            System.IO.File.Delete(file);
    }
}
