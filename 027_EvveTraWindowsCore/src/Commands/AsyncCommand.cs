using System;
using System.Threading.Tasks;
using System.Windows.Input;
using EvveTra.Windows.Core.ErrorHandler;

namespace EvveTra.Windows.Core.Commands
{
    public interface IAsyncCommand : ICommand
    {
        Task ExecuteAsync();
    }

    public interface IAsyncCommand<in T> : ICommand
    {
        Task ExecuteAsync(T parameter);
    }

    /// <summary>
    /// Command over an asynchronous delegate. It cannot run again while a run is in progress.
    /// Started through ICommand.Execute, a failure goes to the error handler.
    /// </summary>
    public class AsyncCommand : IAsyncCommand
    {
        private readonly Func<Task> _execute;
        private readonly Func<bool> _canExecute;
        private readonly IErrorHandler _errorHandler;
        /// <summary>
        /// Set for the length of a run, so CanExecute gives false meanwhile and WPF disables the
        /// bound controls.
        /// </summary>
        private bool _isExecuting;

        public AsyncCommand(Func<Task> execute, Func<bool> canExecute = null, IErrorHandler errorHandler = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
            _errorHandler = errorHandler;
        }

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute() => !_isExecuting && (_canExecute == null || _canExecute());

        public async Task ExecuteAsync()
        {
            // A call during a run, or one refused by canExecute, returns at once without running
            // the delegate.
            if (!CanExecute())
                return;

            try
            {
                // The flag is cleared in finally whether the delegate completes, throws or is
                // cancelled.
                _isExecuting = true;
                await _execute();
            }
            finally
            {
                _isExecuting = false;
                // Without this, WPF would re-query only after the next input, and controls could
                // stay disabled after the run ends.
                CommandManager.InvalidateRequerySuggested();
            }
        }

        bool ICommand.CanExecute(object parameter) => CanExecute();

        /// <summary>
        /// ICommand.Execute returns void, so the task is not awaited. Its failure reaches
        /// _errorHandler through ExecuteSafeAsync.
        /// </summary>
        void ICommand.Execute(object parameter) => _ = TaskUtilities.ExecuteSafeAsync(ExecuteAsync(), _errorHandler);
    }

    /// <summary>
    /// AsyncCommand with a typed parameter; a null parameter reaches the delegates as default(T).
    /// </summary>
    public class AsyncCommand<T> : IAsyncCommand<T>
    {
        private readonly Func<T, Task> _execute;
        private readonly Func<T, bool> _canExecute;
        private readonly IErrorHandler _errorHandler;
        private bool _isExecuting;

        public AsyncCommand(Func<T, Task> execute, Func<T, bool> canExecute = null, IErrorHandler errorHandler = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
            _errorHandler = errorHandler;
        }

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(T parameter) => !_isExecuting && (_canExecute == null || _canExecute(parameter));

        public async Task ExecuteAsync(T parameter)
        {
            if (!CanExecute(parameter))
                return;

            try
            {
                _isExecuting = true;
                await _execute(parameter);
            }
            finally
            {
                _isExecuting = false;
                CommandManager.InvalidateRequerySuggested();
            }
        }

        /// <summary>
        /// WPF calls this with the bound CommandParameter, so a parameter of the wrong type throws
        /// during its query.
        /// </summary>
        bool ICommand.CanExecute(object parameter) => CanExecute(Cast(parameter));

        void ICommand.Execute(object parameter) => _ = TaskUtilities.ExecuteSafeAsync(ExecuteAsync(Cast(parameter)), _errorHandler);

        /// <summary>
        /// Null gives default(T): for AsyncCommand&lt;int&gt;, a null parameter arrives as 0. Any
        /// other value must be a T, or the cast throws.
        /// </summary>
        private static T Cast(object parameter) => parameter == null ? default : (T)parameter;
    }
}
