using System;
using System.Threading.Tasks;
using EvveTra.Windows.Core.ErrorHandler;

namespace EvveTra.Windows.Core.Commands
{
    public static class TaskUtilities
    {
        /// <summary>
        /// Awaits a task that nobody else awaits and hands its failure to the error handler. Without
        /// a handler the failure stays in the returned task.
        /// </summary>
        public static async Task ExecuteSafeAsync(this Task task, IErrorHandler errorHandler = null)
        {
            try
            {
                await task;
            }
            catch (Exception ex) when (errorHandler != null)
            {
                await errorHandler.HandleError(ex);
            }
        }
    }
}
