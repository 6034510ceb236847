/*
 * Base WPF user control that gives each derived view its own query and command executors, with the
 * command executor sharing the query one, plus the default MVVM Light messenger. On Unloaded it
 * detaches its handler and removes every messenger registration held for this control. It then
 * cleans up a DataContext that is an InfrastructureViewModel, so handlers added through
 * RegisterMessage stop firing once the control leaves the tree.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.Core.Queries;
using GalaSoft.MvvmLight.Messaging;

namespace EvveTra.Studio.Infrastructure
{
// ReSharper disable once InconsistentNaming
    public class ExtendedUserControl : UserControl
    {
        protected IQueryExecutor QueryExecutor { get; }

        protected ICommandExecutor CommandExecutor { get; }
        protected IMessenger Messenger { get; }

        protected ExtendedUserControl()
        {
            QueryExecutor = new QueryExecutor();
            CommandExecutor = new CommandExecutor { QueryExecutor = QueryExecutor };
            Messenger = GalaSoft.MvvmLight.Messaging.Messenger.Default;

            Unloaded += OnUnloaded;
        }

        protected virtual void OnUnloaded(object sender, RoutedEventArgs routedEventArgs)
        {
            // Detaching first means a later Unloaded on the same control does not run this cleanup
            // again.
            Unloaded -= OnUnloaded;
            Messenger.Unregister(this);
            (DataContext as InfrastructureViewModel)?.Cleanup();
        }

        protected TResult Query<TResult>(Query<TResult> query)
        {
            return QueryExecutor.ExecuteQuery(query);
        }

        protected void Command(Command command)
        {
            CommandExecutor.ExecuteCommand(command);
        }

        public TResult Command<TResult>(Command<TResult> command)
        {
            return CommandExecutor.ExecuteCommand(command);
        }

        protected void RegisterMessage<TMessage>(Action<TMessage> action)
        {
            Messenger.Register(this, action);
        }

    }
}
