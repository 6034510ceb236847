using System;
using System.Windows;

namespace EvveTra.Studio.HelpClasses
{
    /// <summary>
    /// Runs an action on the UI thread (the application's dispatcher); without an application it
    /// runs on the caller's thread.
    /// </summary>
    public static class Dispatcher
    {
        public static void Invoke(Action action)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
                return;
            }

            dispatcher.Invoke(action);
        }

        public static void BeginInvoke(Action action)
        {
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null)
            {
                action();
                return;
            }

            dispatcher.BeginInvoke(action);
        }
    }
}
