using System;
using System.Threading.Tasks;

namespace EvveTra.Windows.Core.ErrorHandler
{
    /// <summary>
    /// Receives the failures of commands and tasks that run without an awaiting caller.
    /// </summary>
    public interface IErrorHandler
    {
        Task HandleError(Exception ex);
    }
}
