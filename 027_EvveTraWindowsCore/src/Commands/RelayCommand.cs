using System;
using System.Windows.Input;

namespace EvveTra.Windows.Core.Commands
{
    /// <summary>
    /// Command that runs a delegate; CanExecuteChanged follows CommandManager.RequerySuggested, so
    /// WPF re-queries it after input and after CommandHandling.ReEvaluateCanExecute.
    /// </summary>
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public RelayCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            // CommandManager.RequerySuggested holds its handlers through weak references, so a
            // subscriber must keep its own reference to the handler.
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        /// <summary>
        /// The parameter is ignored; use RelayCommand&lt;T&gt; when the decision depends on it.
        /// </summary>
        public bool CanExecute(object parameter) => _canExecute == null || _canExecute();

        public void Execute(object parameter) => _execute();
    }

    /// <summary>
    /// Command with a typed parameter; a null parameter reaches the delegates as default(T).
    /// </summary>
    public class RelayCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public RelayCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute ?? throw new ArgumentNullException(nameof(execute));
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(Cast(parameter));

        public void Execute(object parameter) => _execute(Cast(parameter));

        /// <summary>
        /// (T)parameter unboxes, so a value type must match exactly. An int given to
        /// RelayCommand&lt;long&gt;, or the text "5" given to RelayCommand&lt;int&gt;, throws
        /// InvalidCastException.
        /// </summary>
        private static T Cast(object parameter) => parameter == null ? default : (T)parameter;
    }
}
