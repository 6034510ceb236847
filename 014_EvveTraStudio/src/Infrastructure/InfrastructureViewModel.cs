/*
 * Base view model giving each instance its own query and command executors, the dispatcher of the
 * thread that constructs it and the default MVVM Light messenger, all with public setters. Query,
 * Command, BeginInvoke, SendMessage and RegisterMessage forward straight to these. Parent links
 * form a chain that IsChildOfPredicate walks upward.
 */
using System;
using System.Windows.Threading;
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.Core.Queries;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;

namespace EvveTra.Studio.Infrastructure
{
    // ReSharper disable once InconsistentNaming
    public class InfrastructureViewModel : ViewModelBase
    {
        public IQueryExecutor QueryExecutor { get; set; }

        public ICommandExecutor CommandExecutor { get; set; }

        public Dispatcher Dispatcher { get; set; }

        public IMessenger Messenger { get; set; }

        public InfrastructureViewModel Parent { get; set; }

        public bool IsChildOfPredicate(InfrastructureViewModel predicate)
        {
            // A ProjectExplorerViewModel as predicate counts as an ancestor without any walk.
            // Otherwise the walk starts at Parent, so a model is not its own child, and it
            // compares with Equals. Example: with C.Parent = B and B.Parent = A,
            // C.IsChildOfPredicate(A) is true and A.IsChildOfPredicate(C) is false.
            if (predicate is Features.ProjectExplorer.ProjectExplorerViewModel) return true;

            var toCheck = Parent;

            while (toCheck != null)
            {
                if (toCheck.Equals(predicate)) return true;

                toCheck = toCheck.Parent;
            }

            return false;
        }

        public InfrastructureViewModel()
        {
            QueryExecutor = new QueryExecutor();
            CommandExecutor = new CommandExecutor { QueryExecutor = QueryExecutor };
            Dispatcher = Dispatcher.CurrentDispatcher;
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

        public void BeginInvoke(Action action)
        {
            Dispatcher.BeginInvoke(action);
        }

        public void SendMessage<TMessage>(TMessage message)
        {
            Messenger.Send(message);
        }

        public void RegisterMessage<TMessage>(Action<TMessage> action)
        {
            Messenger.Register(this, action);
        }
    }
}
