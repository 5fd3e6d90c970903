/*
 * Downloads every URL in urlList concurrently through one shared HttpClient, then logs each body's
 * size, the combined total and the elapsed time. Main starts SumPageSizesAsync, which maps each
 * URL to a ProcessUrlAsync task and awaits the tasks in the order they finish, adding up their
 * byte counts. urlList must be set before Main runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;

namespace RalleRa
{
    public class HttpClientController
    {
        private readonly static GZWebClient WebClient     = new GZWebClient();

        /// <summary>
        /// Caps the response bytes HttpClient will buffer; GetByteArrayAsync throws for a larger
        /// body.
        /// </summary>
        private readonly static HttpClient httpClient = new HttpClient()
        {
            MaxResponseContentBufferSize = 9999999,
        };

        public static IEnumerable<string> urlList   = null;

        public static Task Main() => SumPageSizesAsync(urlList);

        private static async Task SumPageSizesAsync(IEnumerable<string> urlList)
        {
            var stopwatch = Stopwatch.StartNew();

            IEnumerable<Task<int>> downloadTasksQuery = from url in urlList select ProcessUrlAsync(url, httpClient);

            // ToList starts every request at once; the LINQ query on its own is lazy and starts
            // nothing.
            List<Task<int>> downloadTasks = downloadTasksQuery.ToList();

            int total = 0;
            while (downloadTasks.Any())
            {
                // WhenAny returns whichever task finishes first; awaiting that task then gives its
                // length or rethrows its exception.
                Task<int> finishedTask  = await Task.WhenAny(downloadTasks);
                downloadTasks.Remove(finishedTask);
                total                   += await finishedTask;
            }

            stopwatch.Stop();

            LogController.Warning($"\nTotal bytes returned:  {total:#,#}");
            LogController.Warning($"Elapsed time:          {stopwatch.Elapsed}\n");
        }

        private static async Task<int> ProcessUrlAsync(string url, HttpClient client)
        {
            byte[] content = await client.GetByteArrayAsync(url);

            // Logs the URL padded to 60 characters, the byte count with thousands separators and
            // the size formatted by FileExtension.GetFileSize.
            LogController.Warning($"{url,-60} {content.Length,10:#,#} {FileExtension.GetFileSize(content.Length)}");

            return content.Length;
        }
    }
}
