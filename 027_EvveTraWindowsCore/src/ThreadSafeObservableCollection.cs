using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Threading;

namespace EvveTra.Windows.Core
{
    /// <summary>
    /// ObservableCollection that may be changed from any thread: every change runs on the UI
    /// thread (the application's dispatcher, else the creating thread's), so CollectionChanged is
    /// raised where bound views can take it.
    /// </summary>
    public class ThreadSafeObservableCollection<T> : ObservableCollection<T>
    {
        private readonly Dispatcher _dispatcher = Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;

        public ThreadSafeObservableCollection()
        {
        }

        public ThreadSafeObservableCollection(IEnumerable<T> collection) : base(collection)
        {
        }

        protected override void InsertItem(int index, T item) => OnDispatcher(() => base.InsertItem(index, item));

        protected override void SetItem(int index, T item) => OnDispatcher(() => base.SetItem(index, item));

        protected override void RemoveItem(int index) => OnDispatcher(() => base.RemoveItem(index));

        protected override void ClearItems() => OnDispatcher(() => base.ClearItems());

        protected override void MoveItem(int oldIndex, int newIndex) => OnDispatcher(() => base.MoveItem(oldIndex, newIndex));

        private void OnDispatcher(Action change)
        {
            if (_dispatcher.CheckAccess())
                change();
            else
                _dispatcher.Invoke(change);
        }
    }
}
