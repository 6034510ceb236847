using System;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace EvveTra.Wpf.Controls.Alerts
{
    public enum AlertType
    {
        Information,
        Success,
        Warning,
        Error,
        Failure
    }

    /// <summary>
    /// An action offered with an alert, shown as a button or link with Caption.
    /// </summary>
    public class AlertAction
    {
        public AlertAction(string caption, Action action)
        {
            Caption = caption;
            Command = new AlertActionCommand(action);
        }

        public string Caption { get; }

        public ICommand Command { get; }

        private class AlertActionCommand : ICommand
        {
            private readonly Action _action;

            public AlertActionCommand(Action action) => _action = action;

            public event EventHandler CanExecuteChanged { add { } remove { } }

            public bool CanExecute(object parameter) => true;

            public void Execute(object parameter) => _action();
        }
    }

    /// <summary>
    /// A message shown inside a view (not a window), with its kind and the actions offered with it.
    /// </summary>
    public class Alert
    {
        public Alert(AlertType type, string message)
        {
            Type = type;
            Message = message;
        }

        public AlertType Type { get; }

        public string Message { get; }

        public ObservableCollection<AlertAction> Actions { get; } = new ObservableCollection<AlertAction>();

        public Alert AddAction(string caption, Action action)
        {
            Actions.Add(new AlertAction(caption, action));
            return this;
        }
    }
}
