/*
 * Downloads one URL to a file on a background worker with HttpClient, resuming after the bytes
 * already on disk. Worker_DoWork repeats attempts: it sizes the existing file, sends a Range
 * request from that offset, streams the body into the file at the matching position and reports
 * progress after each buffer. Only HttpRequestException is retried, up to three attempts in all.
 * Any other exception ends the run at once with Failed.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;

namespace RalleRa
{
    internal class HttpClientWorker : BGWorker
    {
        private readonly string Url;
        private readonly string FilePath;
        private readonly int BufferSize;

        private const int MaxRetries = 3;
        /// <summary>
        /// One static client shared by every instance of this worker.
        /// </summary>
        private static readonly HttpClient client = new HttpClient() { Timeout = TimeSpan.FromSeconds(5) }; // HttpClient 인스턴스 생성

        public HttpClientWorker(string url, string filePath, int bufferSize = 8192)
        {
            Url         = url;
            FilePath    = filePath;
            BufferSize  = bufferSize;
        }

        // BackgroundWorker의 DoWork 이벤트에서 호출될 메서드
        public override void Worker_DoWork(object sender, DoWorkEventArgs eventArgs)
        {
            int retryCount = 0;

            while (retryCount < MaxRetries && !eventArgs.Cancel)
            {
                try
                {
                    // Sized again on each attempt, so a retry resumes after the bytes the failed
                    // attempt wrote.
                    long existingFileSize = 0;

                    // 파일이 존재하면 파일 크기를 가져옴
                    if (File.Exists(FilePath))
                    {
                        FileInfo fileInfo   = new FileInfo(FilePath);
                        existingFileSize    = fileInfo.Length;
                    }

                    long bytesReceived      = existingFileSize;

                    // HttpRequestMessage를 생성하고 이어받기 설정
                    HttpRequestMessage request = new HttpRequestMessage(HttpMethod.Get, Url);
                    // An open-ended range from the existing size; with a size of zero it asks for
                    // the whole body from the start.
                    request.Headers.Range = new RangeHeaderValue(existingFileSize, null);

                    // ResponseHeadersRead returns as soon as the headers arrive, so the body
                    // streams into the file instead of being buffered in memory.
                    using (HttpResponseMessage response = client.Send(request, HttpCompletionOption.ResponseHeadersRead))
                    {
                        // A non-success status, for example 416 Range Not Satisfiable, throws
                        // HttpRequestException and so counts as one attempt.
                        response.EnsureSuccessStatusCode();
                        // Only 206 Partial Content continues the file; a server that ignores Range
                        // sends the whole file, which starts the file over.
                        if (response.StatusCode != HttpStatusCode.PartialContent)
                            existingFileSize = bytesReceived = 0;

                        // Create truncates the file when starting over; OpenOrCreate keeps the
                        // existing bytes for the seek below to append after.
                        using (Stream responseStream = response.Content.ReadAsStream())
                        using (FileStream fileStream = new FileStream(FilePath, existingFileSize > 0 ? FileMode.OpenOrCreate : FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            // 기존 파일 이어서 쓰기
                            fileStream.Seek(existingFileSize, SeekOrigin.Begin);

                            byte[] buffer = new byte[BufferSize];
                            int bytesRead;

                            while ((bytesRead = responseStream.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                // Checked before the write, so the buffer just read is discarded
                                // and the file holds only whole earlier buffers.
                                if (IsCancellationRequested())
                                {
                                    eventArgs.Cancel = true;
                                    break;
                                }

                                fileStream.Write(buffer, 0, bytesRead);
                                bytesReceived += bytesRead;
                                // A missing Content-Length counts as 0, so the total is then just
                                // existingFileSize. With 1000 bytes on disk and a 206 response
                                // carrying 4000 bytes, the total reported is 5000.
                                ReportProgress(0, new ProgressChanged(bytesReceived, response.Content.Headers.ContentLength.GetValueOrDefault() + existingFileSize));
                            }
                        }
                    }

                    if (!eventArgs.Cancel)
                    {
                        // Passes the count for the whole file, including bytes from earlier
                        // attempts.
                        Completed(bytesReceived);
                        break; // 다운로드 성공 시 종료
                    }
                }
                catch (HttpRequestException httpEx)
                {
                    // Retried without delay until the third failure, which reports the message and
                    // stops.
                    retryCount++;
                    if (retryCount >= MaxRetries)
                    {
                        Failed($"HTTP error: {httpEx.Message}");
                        break; // 최대 재시도 횟수 초과 시 종료
                    }
                }
                catch (Exception ex)
                {
                    // Covers timeouts, file errors and any other exception; none of them are
                    // retried.
                    Failed($"General error: {ex.Message}");
                    break;
                }
            }
        }
    }
}
