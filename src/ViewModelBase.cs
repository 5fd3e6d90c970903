/*
 * Provides a base for view models that raises property-change notifications and writes formatted
 * log lines. SetProperty stores a new value, then raises PropertyChanged through NotifyChanged and
 * the virtual OnPropertyChanged(PropertyChangedEventArgs). Overriding either of those two changes
 * that path. Each logging helper routes through LogShow to LogController.Show with this instance's
 * LogFileName. The LogFormat overloads build a "[number. name]" prefix from PatchState and log as
 * info, or as error when an error code other than None is given.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RalleRa
{
    public abstract class ViewModelBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler? PropertyChanged;
        /// <summary>
        /// Raises one event per name, in the given order; an empty array raises nothing.
        /// </summary>
        public virtual void NotifyChanged(params string[] propertyNames)
        {
            foreach (var propertyName in propertyNames)
            {
                this.OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
            }
        }

        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName]string? propertyName = null)
        {
            // Equal values, including two nulls, return false and raise no event; for example,
            // setting 5 over a stored 5 does nothing.
            if (object.Equals(storage, value)) return false;

            storage = value;
            // CallerMemberName supplies the calling property's name when no name is passed.
            this.NotifyChanged(propertyName!);
            return true;
        }

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            this.PropertyChanged?.Invoke(this, eventArgs);
        }

        protected void OnPropertyChanged([CallerMemberName]string? propertyName = null)
        {
            // Invokes the event directly, so overrides of the virtual
            // OnPropertyChanged(PropertyChangedEventArgs) are not called on this path.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #region Logging
        /// <summary>
        /// Passed unchanged to LogController.Show; it defaults to empty.
        /// </summary>
        public string LogFileName { get; set; } = string.Empty;

        /// <summary>
        /// LogController Show
        /// </summary>
        public void LogShow(LogState logState, string msg, params object[] args)
        {
            LogController.Show(LogFileName, logState, msg, args);
        }

        // Info, Warning, Error
        public void LogInfo(string msg, params object[] args)
        {
            LogShow(LogState.Info, msg, args);
        }
        public void LogWarning(string msg, params object[] args)
        {
            LogShow(LogState.Warning, msg, args);
        }
        public void LogError(string msg, params object[] args)
        {
            LogShow(LogState.Error, msg, args);
        }

        public void LogFormat(Status status, PatchState state, string msg = "", ErrorCode errorCode = ErrorCode.None)
        {
            string statusText = string.Empty;
            // Status.None leaves statusText empty, so no status bracket appears.
            if (status != Status.None)
            {
                statusText = $" [{status}]";
            }

            if (errorCode == ErrorCode.None)
            {
                LogInfo($"[{(int)state}. {state}]{statusText} {msg}");
                return;
            }
            // The error line adds the code's integer value and name, as " | Code : 7.Name".
            LogError($"[{(int)state}. {state}]{statusText} {msg} | Code : {(int)errorCode}.{errorCode}");
        }

        public void LogFormat(Status status, PatchState state, PatchState nextState, string msg = "", ErrorCode errorCode = ErrorCode.None)
        {
            string statusText = string.Empty;
            if (status != Status.None)
            {
                statusText = $" [{status}]";
            }

            if (errorCode == ErrorCode.None)
            {
                LogInfo($"[{(int)state}. {state}]{statusText} {msg} -> [{(int)nextState}. {nextState}]");
                return;
            }
            LogError($"[{(int)state}. {state}]{statusText} {msg} -> [{(int)nextState}. {nextState}] | Code : {(int)errorCode}.{errorCode}");
        }

        public void LogFormat(Status status, PatchState state, PatchState nextState, string msg, DateTime downloadTime, ErrorCode errorCode = ErrorCode.None)
        {
            string statusText = string.Empty;
            if (status != Status.None)
            {
                statusText = $" [{status}]";
            }

            string elapsedText = string.Empty;
            // DateTime.MinValue means no start time was given, so the elapsed part is left out.
            if (downloadTime != DateTime.MinValue)
            {
                TimeSpan elapsed = DateTime.Now - downloadTime;
                // Only the hour, minute and second components are printed, without padding; for
                // example, 1 h 2 min 5 s gives "(1:2:5)".
                elapsedText = $"({elapsed.Hours:0.##}:{elapsed.Minutes:0.##}:{elapsed.Seconds:0.##})";
            }

            if (errorCode == ErrorCode.None)
            {
                LogInfo($"[{(int)state}. {state}]{statusText} {msg}{elapsedText} -> [{(int)nextState}. {nextState}]");
                return;
            }
            LogError($"[{(int)state}. {state}]{statusText} {msg}{elapsedText} -> [{(int)nextState}. {nextState}] | Code : {(int)errorCode}.{errorCode}");
        }
        #endregion
    }
}
