using System.Threading;
using System.Windows.Threading;
using EvveTra.Studio.Infrastructure;

namespace EvveTra.Studio.ViewModels
{
    public abstract class ViewModelBase : InfrastructureViewModel
    {
        /// <summary>
        /// Must be constructed on the UI thread; on any other thread this dispatcher would not be
        /// the one that owns the views.
        /// </summary>
        protected ViewModelBase()
        {
            // Get the Dispatcher corresponding to the current thread assuming the current thread is the UI thread
            Dispatcher = Dispatcher.FromThread(Thread.CurrentThread);
        }
    }
}
