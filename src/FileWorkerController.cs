/*
 * Wraps a BackgroundWorker and turns its progress and completion events into calls to three
 * caller-supplied callbacks, and defines the ProgressChanged payload that the workers report. Each
 * progress report is expected to carry a ProgressChanged in UserState, which is passed on to
 * OnProgress. On completion an exception goes to OnFailed; otherwise the IsFailed flag, which
 * Failed sets, decides whether OnComplete runs, and the flag is cleared afterwards so it affects
 * only that completion.
 */
using System;
using System.ComponentModel;
using System.Threading;

using System.Net;

namespace RalleRa
{
    internal class WorkerController
    {
        public event EventHandler<ProgressChanged>  ProgressChanged;
        public event EventHandler<long>             DownloadCompleted;
        public event EventHandler<string>           DownloadFailed;

        private BackgroundWorker BgWorker                               { get; set; }
        private CancellationTokenSource CancellationTokenSource         { get; set; }

        public Action<ProgressChanged> OnProgress                       { get; set; }
        public Action<long> OnComplete                                  { get; set; }
        public Action<string> OnFailed                                  { get; set; }

        public bool IsFailed = false;

        public WorkerController()
        {
            BgWorker                                = new BackgroundWorker();
            BgWorker.WorkerReportsProgress          = true;
            // UserState is cast with as, so a report carrying any other object reaches OnProgress
            // as null.
            BgWorker.ProgressChanged                += (sender, eventArgs) => OnProgress?.Invoke(eventArgs.UserState as ProgressChanged);
            BgWorker.RunWorkerCompleted             += (sender, eventArgs) => 
            {
                // An error sets IsFailed so that the check below also skips OnComplete for this
                // run.
                if (eventArgs.Error != null)
                {
                    OnFailed?.Invoke(eventArgs.Error.Message);
                    IsFailed = true;
                }
                if (IsFailed)
                {
                    // Cleared here, so a Failed call during one run suppresses only that run's
                    // completion callback.
                    IsFailed = false;
                    return;
                }
                // Result must be a boxed int: it is unboxed to int first and only then widened to
                // long.
                OnComplete?.Invoke((long)(int)eventArgs.Result);
            };

            // A process-wide ServicePointManager setting that lifts the per-host connection limit
            // for requests made through it.
            ServicePointManager.DefaultConnectionLimit = int.MaxValue;
        }

        public void Cancel()
        {
            // Does nothing until CancellationTokenSource has been assigned.
            if (CancellationTokenSource != null)
            {
                CancellationTokenSource?.Cancel();
            }
        }

        /// <summary>
        /// Sets the flag and calls OnFailed at once, on the calling thread, before the completion
        /// handler runs.
        /// </summary>
        public void Failed(string msg)
        {
            IsFailed = true;
            OnFailed?.Invoke(msg);
        }
    }

    /// <summary>
    /// Byte counts for one progress report; TotalBytesToReceive holds whatever total the reporting
    /// worker computed.
    /// </summary>
    public class ProgressChanged : EventArgs
    {
        public long BytesReceived { get; }
        public long TotalBytesToReceive { get; }

        /// <summary>
        /// Computed in float from the two stored counts: 512 of 2048 bytes gives 25.
        /// </summary>
        public float ProgressPercentage
        {
            get
            {
                const float ratio = 100.0f;
                float inputCnt  = BytesReceived;
                float totalCnt  = TotalBytesToReceive;

                return (inputCnt / totalCnt) * ratio;
            }
        }

        public ProgressChanged(long bytesReceived, long totalBytesToReceive)
        {
            BytesReceived = bytesReceived;
            TotalBytesToReceive = totalBytesToReceive;
        }
    }
}
