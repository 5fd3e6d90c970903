/*
 * Wraps a BackgroundWorker so that a subclass only supplies the work body, and turns the worker's
 * progress and completion callbacks into typed events. Start creates a fresh worker and token
 * source on each call. ReportProgress and IsCancellationRequested dereference those with !, so
 * they need Start to have run first. When the run finishes, the completion handler raises OnFailed
 * for an escaped exception and then disposes the worker.
 */
using System;
using System.ComponentModel;
using System.Threading;

namespace RalleRa
{
    public abstract class BGWorker
    {
        public event EventHandler<ProgressChanged>? OnProgress;
        public event EventHandler<long>? OnCompleted;
        public event EventHandler<string>? OnFailed;
        /// <summary>
        /// Runs on a thread-pool thread, and sender is the BackgroundWorker that raised DoWork.
        /// </summary>
        public abstract void Worker_DoWork(object sender, DoWorkEventArgs eventArgs);

        BackgroundWorker? BgWorker { get; set; }
        CancellationTokenSource? CancellationTokenSource { get; set; }

        public void Start()
        {
            // A new source per Start means a cancellation from an earlier run does not carry over.
            CancellationTokenSource = new CancellationTokenSource();

            BgWorker = new BackgroundWorker();
            // Without this flag, BackgroundWorker.ReportProgress throws InvalidOperationException.
            BgWorker.WorkerReportsProgress = true;
            BgWorker.DoWork += Worker_DoWork;
            BgWorker.ProgressChanged += Worker_ProgressChanged;
            BgWorker.RunWorkerCompleted += Worker_RunWorkerCompleted;

            BgWorker.RunWorkerAsync();
        }

        public void Dispose()
        {
            // A second call, or a call before Start, returns here.
            if (BgWorker == null)
                return;
            BgWorker.DoWork -= Worker_DoWork;
            BgWorker.ProgressChanged -= Worker_ProgressChanged;
            BgWorker.RunWorkerCompleted -= Worker_RunWorkerCompleted;
            BgWorker.Dispose();
            BgWorker = null;
        }

        public void ReportProgress(int percentProgress, object userState)
        {
            // Throws NullReferenceException before Start or after the worker has been disposed.
            BgWorker!.ReportProgress(percentProgress, userState);
        }

        public void Completed(long count)
        {
            // Raised on the calling thread, so when called from DoWork the handlers run on the
            // background thread.
            OnCompleted?.Invoke(this, count);
        }

        public void Failed(string msg)
        {
            OnFailed?.Invoke(this, msg);
        }

        public void Cancel()
        {
            /// 취소 요청
            if (CancellationTokenSource != null)
            {
                // Before Start, or once the run has finished, nothing is cancelled.
                if (BgWorker != null && BgWorker.IsBusy == true)
                {
                    CancellationTokenSource.Cancel();
                }
            }
        }

        public bool IsCancellationRequested()
        {
            // Reflects only Cancel(), and the work body has to poll it itself.
            return CancellationTokenSource!.Token.IsCancellationRequested;
        }

        private void Worker_ProgressChanged(object? sender, ProgressChangedEventArgs eventArgs)
        {
            // Handlers get null when the reported user state is not a ProgressChanged.
            OnProgress?.Invoke(this, eventArgs.UserState as ProgressChanged);
        }

        private void Worker_RunWorkerCompleted(object? sender, RunWorkerCompletedEventArgs eventArgs)
        {
            // 예외 처리
            if (eventArgs.Error != null)
            {
                // 에러 처리
                OnFailed?.Invoke(this, eventArgs.Error.Message);
            }

            // Runs after any failure event, so ReportProgress calls after this point would fail.
            Dispose();
        }
    }
}
