using EvveTra.Studio.Core.Queries;

namespace EvveTra.Studio.Core.Commands
{
    /// <summary>
    /// A self-contained piece of work: it holds what it needs in its properties and does it in
    /// Execute(). The executor that runs it hands over itself and its query executor, so the
    /// command can run further commands and queries; run directly, it gets new ones.
    /// </summary>
    public abstract class Command
    {
        internal ICommandExecutor commandExecutor;
        internal IQueryExecutor queryExecutor;

        public abstract void Execute();

        protected void ExecuteCommand(Command command)
        {
            (commandExecutor ?? new CommandExecutor { QueryExecutor = queryExecutor }).ExecuteCommand(command);
        }

        protected TResult ExecuteCommand<TResult>(Command<TResult> command)
        {
            return (commandExecutor ?? new CommandExecutor { QueryExecutor = queryExecutor }).ExecuteCommand(command);
        }

        protected TResult Query<TResult>(Query<TResult> query)
        {
            return (queryExecutor ?? new QueryExecutor()).ExecuteQuery(query);
        }
    }

    /// <summary>A command that gives a result; unset, the result is default(TResult).</summary>
    public abstract class Command<TResult> : Command
    {
        public TResult Result { get; protected set; }
    }
}
