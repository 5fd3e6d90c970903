/*
 * Starts a single GZWebClient file download and turns its events into the caller's actions.
 * Progress goes to onProgress as received and total bytes, and the end goes to onCompleted or
 * onFailed. The client is disposed on both paths: in the completion handler, or in the catch when
 * the download cannot start.
 */
using System;
using System.ComponentModel;

namespace RalleRa
{
    /// <summary>
    /// Downloads a whole file in one request through GZWebClient, reporting progress.
    /// </summary>
    public class WebClientDownloader
    {
        public void DownloadFileAsync(string url, string filePath, Action<ProgressChanged> onProgress, Action<AsyncCompletedEventArgs> onCompleted, Action<string> onFailed)
        {
            var client = new GZWebClient();
            // TotalBytesToReceive comes straight from the event and is not checked, so a response
            // without a length reaches onProgress unchanged.
            client.DownloadProgressChanged += (sender, eventArgs) => onProgress?.Invoke(new ProgressChanged(eventArgs.BytesReceived, eventArgs.TotalBytesToReceive));
            client.DownloadFileCompleted += (sender, eventArgs) =>
            {
                // The client is disposed before the caller is told, so a callback must not use it.
                client.Dispose();
                if (eventArgs.Error != null)
                    onFailed?.Invoke(eventArgs.Error.Message);
                else
                    onCompleted?.Invoke(eventArgs);
            };

            // A malformed url makes new Uri throw here, before any request starts. In that case
            // the completion handler never runs, so the catch disposes the client and reports the
            // failure itself.
            try
            {
                client.DownloadFileAsync(new Uri(url), filePath);
            }
            catch (Exception ex)
            {
                client.Dispose();
                onFailed?.Invoke(ex.Message);
            }
        }
    }
}
