using System;
using System.Net;

namespace RalleRa
{
    public static class WebClientHelper
    {
        /// <summary>
        /// Opens url without reading its body and calls onCompleted with the client as sender, so
        /// the caller can read its ResponseHeaders (e.g. "Content-Length"); a failed request calls
        /// onFailed with the reason.
        /// </summary>
        public static void OpenReadAsync(string url, OpenReadCompletedEventHandler onCompleted, Action<string> onFailed)
        {
            var client = new GZWebClient();
            client.OpenReadCompleted += (sender, eventArgs) =>
            {
                if (eventArgs.Error != null)
                {
                    onFailed?.Invoke(eventArgs.Error.Message);
                }
                else
                {
                    eventArgs.Result.Dispose();
                    onCompleted?.Invoke(sender, eventArgs);
                }
                client.Dispose();
            };

            try
            {
                client.OpenReadAsync(new Uri(url));
            }
            catch (Exception ex)
            {
                client.Dispose();
                onFailed?.Invoke(ex.Message);
            }
        }
    }
}
