using System;

namespace RalleRa
{
    /// <summary>
    /// Runs a FileDownloadWorker (resume from the partial file, three tries) and hands its events
    /// to the given actions.
    /// </summary>
    public class WebClientDownloadWorker
    {
        public void DownloadFileWorker(string url, string filePath, Action<ProgressChanged> onProgress, Action onCompleted, Action<string> onFailed, int bufferSize = 8192)
        {
            var worker = new FileDownloadWorker(url, filePath, bufferSize);
            worker.OnProgress += (sender, progress) => onProgress?.Invoke(progress);
            worker.OnCompleted += (sender, count) => onCompleted?.Invoke();
            worker.OnFailed += (sender, msg) => onFailed?.Invoke(msg);
            worker.Start();
        }
    }
}
