using System.Windows.Input;
using System.Windows.Threading;

namespace EvveTra.Windows.Core.Commands
{
    public static class CommandHandling
    {
        /// <summary>
        /// Makes WPF ask every command again whether it can execute, on the dispatcher's thread.
        /// </summary>
        public static void ReEvaluateCanExecute(this Dispatcher dispatcher)
        {
            dispatcher.Invoke(CommandManager.InvalidateRequerySuggested);
        }
    }
}
