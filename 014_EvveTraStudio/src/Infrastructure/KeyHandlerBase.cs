/*
 * Base for keyboard handlers: subclasses report in CanHandleKey whether a key is theirs and do the
 * work in DoAction, which takes no key argument. They reach the application through protected
 * Command and Query wrappers over the executors supplied to the constructor.
 */
using System.Windows.Input;
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.Core.Queries;

namespace EvveTra.Studio.Infrastructure
{
    public abstract class KeyHandlerBase
    {
        private readonly ICommandExecutor _commandExecutor;
        private readonly IQueryExecutor _queryExecutor;

        protected KeyHandlerBase(ICommandExecutor commandExecutor, IQueryExecutor queryExecutor)
        {
            _commandExecutor = commandExecutor;
            _queryExecutor = queryExecutor;
        }

        public abstract bool CanHandleKey(Key key);

        public abstract void DoAction();


        protected void Command(Command command)
        {
            _commandExecutor.ExecuteCommand(command);
        }

        protected TResult Query<TResult>(Query<TResult> query)
        {
            return _queryExecutor.ExecuteQuery(query);
        }
    }
}
