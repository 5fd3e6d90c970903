/*
 * Downloads one URL to a file on a background worker, resuming after the bytes already on disk.
 * Worker_DoWork runs each attempt: it sizes the existing file, asks the server for the remaining
 * range, writes the body from the matching offset and reports progress after every buffer through
 * ReportProgress. The run ends with Completed after a full read, or with Failed once the third
 * attempt has thrown. A cancellation seen during the read loop ends it without either call. The
 * retry count is shared by web and other errors.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;

namespace RalleRa
{
    internal class FileDownloadWorker : BGWorker
    {
        private readonly string Url;
        private readonly string FilePath;
        /// <summary>
        /// Size in bytes of the read buffer allocated on each attempt; the constructor defaults it
        /// to 8192.
        /// </summary>
        private readonly int BufferSize;

        /// <summary>
        /// Counts all attempts, not only the retries after the first, so the third failure ends the
        /// run.
        /// </summary>
        private const int MaxRetries = 3;

        public FileDownloadWorker(string url, string filePath, int bufferSize = 8192)
        {
            Url         = url;
            FilePath    = filePath;
            BufferSize  = bufferSize;
        }

        public override void Worker_DoWork(object sender, DoWorkEventArgs eventArgs)
        {
            // Both catch blocks increment this one counter, so a mix of web and other errors still
            // stops after three attempts.
            int retryCount = 0;

            // eventArgs.Cancel is set inside the read loop, so a cancelled attempt is not followed
            // by a retry.
            while (retryCount < MaxRetries && !eventArgs.Cancel)
            {
                try
                {
                    // The file is sized again on every attempt, so a retry resumes after whatever
                    // the failed attempt had already written.
                    long existingFileSize = 0;

                    // 파일이 존재하면 파일 크기를 가져오고 이어받기 시작
                    if (File.Exists(FilePath))
                    {
                        var fileInfo    = new FileInfo(FilePath);
                        existingFileSize = fileInfo.Length;
                    }

                    // Progress counts the whole file, not just this response: with 1000 bytes on
                    // disk, reading 500 more reports 1500.
                    long bytesReceived = existingFileSize;

                    // HttpWebRequest로 이어받기 설정
                    var request = (HttpWebRequest)WebRequest.Create(Url);
                    request.Method = "GET";
                    // Asks only for bytes after those already on disk.
                    request.AddRange(existingFileSize); // 이어받기 위한 Range 설정
                    request.Timeout = 5000; // 5초 타임아웃 설정

                    using (var response = (HttpWebResponse)request.GetResponse())
                    {
                        // Only 206 Partial Content continues the file; a server that ignores Range
                        // sends the whole file, which starts the file over.
                        if (response.StatusCode != HttpStatusCode.PartialContent)
                            existingFileSize = bytesReceived = 0;

                        // Create truncates the file when starting over; OpenOrCreate keeps the
                        // existing bytes so the seek below can append after them.
                        using (Stream responseStream = response.GetResponseStream())
                        using (FileStream fileStream = new FileStream(FilePath, existingFileSize > 0 ? FileMode.OpenOrCreate : FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            // 기존 파일 이어서 쓰기
                            fileStream.Seek(existingFileSize, SeekOrigin.Begin);

                            byte[] buffer = new byte[BufferSize];
                            int bytesRead;

                            while ((bytesRead = responseStream.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                // Checked after a read but before its write, so the buffer just
                                // read is dropped and the file keeps only the earlier, fully
                                // written buffers.
                                if (IsCancellationRequested())
                                {
                                    eventArgs.Cancel = true;
                                    break;
                                }

                                fileStream.Write(buffer, 0, bytesRead);
                                bytesReceived += bytesRead;

                                // ContentLength is -1 when unknown; the total is then reported as -1.
                                ReportProgress(0, new ProgressChanged(bytesReceived, response.ContentLength < 0 ? -1 : response.ContentLength + existingFileSize));
                            }
                        }
                    }

                    // On cancel the while loop ends without reporting completion.
                    if (!eventArgs.Cancel)
                    {
                        // Receives the count for the whole file, including bytes kept from earlier
                        // attempts or runs.
                        Completed(bytesReceived);
                        break;
                    }
                }
                catch (WebException webEx)
                {
                    // When this was the last allowed attempt, the error is reported and the loop
                    // ends; otherwise the next attempt starts at once, with no delay.
                    retryCount++;
                    if (retryCount >= MaxRetries)
                    {
                        Failed($"Web error: {webEx.Message}");
                        break;
                    }
                }
                catch (Exception ex)
                {
                    // Non-web errors such as file access failures are retried under the same limit
                    // as web errors.
                    retryCount++;
                    if (retryCount >= MaxRetries)
                    {
                        Failed($"General error: {ex.Message}");
                        break;
                    }
                }
            }
        }
    }
}
