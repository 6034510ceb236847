using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using EvveTra.Windows.Core.Commands;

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
            Command = new RelayCommand(action);
        }

        public string Caption { get; }

        public ICommand Command { get; }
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
