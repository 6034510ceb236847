using EvveTra.Studio.Core.Queries;

namespace EvveTra.Studio.Core.Commands
{
    /// <summary>
    /// Runs a command's own Execute(); there is no handler lookup. The command gets this executor
    /// and the query executor (a new one when none is set) for the work it passes on.
    /// </summary>
    public class CommandExecutor : ICommandExecutor
    {
        private IQueryExecutor _queryExecutor;

        public IQueryExecutor QueryExecutor
        {
            get { return _queryExecutor ?? (_queryExecutor = new QueryExecutor()); }
            set { _queryExecutor = value; }
        }

        public void ExecuteCommand(Command command)
        {
            command.commandExecutor = this;
            command.queryExecutor = QueryExecutor;
            command.Execute();
        }

        public TResult ExecuteCommand<TResult>(Command<TResult> command)
        {
            ExecuteCommand((Command)command);
            return command.Result;
        }
    }
}
