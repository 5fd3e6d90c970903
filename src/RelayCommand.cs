using System;
using System.Windows.Input;

namespace RalleRa
{
    /// <summary>
    /// Command that runs a parameterless action; the command parameter is ignored by both
    /// CanExecute and Execute.
    /// </summary>
    public class RelayCommand : ICommand
    {
        Action execute;
        Func<bool> canExecute;

        private event EventHandler? CanExecuteChangedInternal;

        /// <summary>
        /// command execute, recommends using this method
        /// Is Always Executable 
        /// </summary>
        /// <param name="execute"></param>
        public RelayCommand(Action execute) : this(execute, DefaultCanExecute)
        { }

        /// <summary>
        /// command execute overload method
        /// This method can add additional execution conditions.
        /// </summary>
        /// <param name="execute"></param>
        /// <param name="canExecute"></param>
        public RelayCommand(Action execute, Func<bool> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        /// <summary>
        /// Subscribers are hooked to both WPF's global requery and a private event, so a refresh
        /// can come from CommandManager or from an explicit OnCanExecuteChanged call.
        /// </summary>
        public event EventHandler? CanExecuteChanged
        {
            add
            {
                CommandManager.RequerySuggested += value;
                this.CanExecuteChangedInternal += value;
            }
            remove
            {
                // Removal must mirror the add on both events, or the handler stays rooted by the
                // static RequerySuggested.
                CommandManager.RequerySuggested -= value;
                this.CanExecuteChangedInternal -= value;
            }
        }

        /// <summary>
        /// Check if the command can be executed.
        /// </summary>
        /// <param name="parameter"></param>
        /// <returns></returns>
        public bool CanExecute(object? parameter) => this.canExecute != null && this.canExecute();

        /// <summary>
        /// if CanExecute true, executed command
        /// </summary>
        /// <param name="parameter"></param>
        public void Execute(object? parameter) => this.execute();
        /// <summary>
        /// Raises only the private event, refreshing just this command's bound controls instead of
        /// every command.
        /// </summary>
        public void OnCanExecuteChanged() => this.CanExecuteChangedInternal?.Invoke(this, EventArgs.Empty);
        private static bool DefaultCanExecute() => true;
    }
}
