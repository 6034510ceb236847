namespace EvveTra.Studio.Core.Commands
{
    public interface ICommandExecutor
    {
        void ExecuteCommand(Command command);

        TResult ExecuteCommand<TResult>(Command<TResult> command);
    }
}
