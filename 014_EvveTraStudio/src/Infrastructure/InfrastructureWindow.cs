/*
 * Base WPF window with its own query and command executors, with the command executor sharing the
 * query one, and the default MVVM Light messenger. It exposes the same forwarding Query, Command
 * and RegisterMessage helpers as the view model base. When the window closes, it runs the base
 * close handling first, then drops every messenger registration held for the window and cleans up
 * a DataContext that is an InfrastructureViewModel.
 */
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.Core.Queries;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Windows;

namespace EvveTra.Studio.Infrastructure
{
    // ReSharper disable once InconsistentNaming
    public class InfrastructureWindow : Window
    {
        public IQueryExecutor QueryExecutor { get; set; }

        public ICommandExecutor CommandExecutor { get; set; }

        public IMessenger Messenger { get; set; }

        public InfrastructureWindow()
        {
            QueryExecutor = new QueryExecutor();
            CommandExecutor = new CommandExecutor { QueryExecutor = QueryExecutor };
            Messenger = GalaSoft.MvvmLight.Messaging.Messenger.Default;
        }

        public TResult Query<TResult>(Query<TResult> query)
        {
            return QueryExecutor.ExecuteQuery(query);
        }

        public void Command(Command command)
        {
            CommandExecutor.ExecuteCommand(command);
        }

        public TResult Command<TResult>(Command<TResult> command)
        {
            return CommandExecutor.ExecuteCommand(command);
        }

        public void RegisterMessage<TMessage>(Action<TMessage> action)
        {
            Messenger.Register(this, action);
        }

        protected override void OnClosed(System.EventArgs e)
        {
            base.OnClosed(e);

            Messenger.Unregister(this);
            (DataContext as InfrastructureViewModel)?.Cleanup();
        }
    }

}
