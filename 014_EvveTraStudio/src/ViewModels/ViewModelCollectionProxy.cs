/*
 * Keeps an observable collection of view models and a model IList in step. Each insert, replace,
 * remove, clear and move made on the collection is repeated on the model list, using getModel to
 * turn a view model into its model. The constructor fills the collection from the existing models
 * with createViewModel while IsInitialPopulate suppresses write-back. PropertyChanged from each
 * item that implements INotifyPropertyChanged is forwarded as CollectionItemPropertyChanged, and
 * Tombstone detaches those handlers and drops both functions.
 */
namespace EvveTra.Studio.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;


    using EvveTra.Studio.HelpClasses;

    public class ViewModelCollectionProxy<VMT, MT> : ObservableCollection<VMT>
    {
        // The model we are proxying
        private readonly IList<MT> _list;

        // The functions used to get the model from a viewmodel and vice versa
        private Func<VMT, MT> _getModel;
        private Func<MT, VMT> _createViewModel;

        public bool IsInitialPopulate { get; set; }

        public ViewModelCollectionProxy(IList<MT> list, Func<VMT, MT> getModel, Func<MT, VMT> createViewModel)
        {
            ExceptionHelper.ThrowIfNull(list, "list");
            ExceptionHelper.ThrowIfNull(getModel, "getModel");
            ExceptionHelper.ThrowIfNull(createViewModel, "createViewModel");

            _list = list;
            _getModel = getModel;
            _createViewModel = createViewModel;

            DoInitialPopulate(list);
        }

        private void DoInitialPopulate(IEnumerable<MT> list)
        {
            // Set during population because the models are already in _list. Without it, each Add
            // would insert them a second time.
            IsInitialPopulate = true;
            foreach (var m in list)
            {
                // InsertItem subscribes the view model, so each one gets one handler.
                var vm = _createViewModel(m);
                Add(vm);
            }

            IsInitialPopulate = false;
        }

        protected override void InsertItem(int index, VMT item)
        {
            // Uses the same index, so positions in both lists stay aligned.
            if (!IsInitialPopulate)
                _list.Insert(index, _getModel(item));

            base.InsertItem(index, item);
            SubscribeToViewModelPropertyChangedEvent(item);
        }


        protected override void SetItem(int index, VMT item)
        {
            if (!IsInitialPopulate)
                _list[index] = _getModel(item);

            base.SetItem(index, item);
        }


        protected override void RemoveItem(int index)
        {
            var npc = this[index] as INotifyPropertyChanged;
            if (npc == null)
                return;

            if (!IsInitialPopulate)
                _list.RemoveAt(index);

            npc.PropertyChanged -= vm_PropertyChanged;
            base.RemoveItem(index);
        }


        protected override void ClearItems()
        {
            if (!IsInitialPopulate)
                _list.Clear();

            // Handlers are detached while the items are still present, before base.ClearItems
            // empties the collection.
            for (int i = 0; i < Count; i++)
            {
                var npc = this[i] as INotifyPropertyChanged;
                if (npc != null)
                    npc.PropertyChanged -= vm_PropertyChanged;
            }

            base.ClearItems();
        }


        protected override void MoveItem(int oldIndex, int newIndex)
        {
            base.MoveItem(oldIndex, newIndex);

            // The collection has already moved, so the model is copied to its new slot and the old
            // slot is removed, with indexes shifted for the extra element. Example with [A,B,C,D],
            // move 0 to 2: inserting A at 3 gives [A,B,C,A,D], and removing index 0 gives
            // [B,C,A,D]. Move 3 to 1: inserting D at 1 gives [A,D,B,C,D], the old index becomes 4,
            // and removing it gives [A,D,B,C].
            if (!IsInitialPopulate && oldIndex != newIndex)
            {
                if (oldIndex < newIndex)
                    newIndex++;

                var m = this._list[oldIndex];
                _list.Insert(newIndex, m);

                if (newIndex < oldIndex)
                    oldIndex++;

                _list.RemoveAt(oldIndex);
            }
        }


        private void SubscribeToViewModelPropertyChangedEvent(VMT viewModel)
        {
            INotifyPropertyChanged npc = viewModel as INotifyPropertyChanged;
            if (npc != null)
                npc.PropertyChanged += vm_PropertyChanged;
        }


        private void vm_PropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            OnCollectionItemPropertyChanged((VMT)sender, args);
        }

        public event Action<VMT, PropertyChangedEventArgs> CollectionItemPropertyChanged;

        public void OnCollectionItemPropertyChanged(VMT vm, PropertyChangedEventArgs args)
        {
            CollectionItemPropertyChanged?.Invoke(vm, args);
        }

        public void Tombstone()
        {
            foreach (INotifyPropertyChanged npc in Items.OfType<INotifyPropertyChanged>())
                npc.PropertyChanged -= vm_PropertyChanged;

            // After this, InsertItem and SetItem can't be used outside initial population, because
            // they call _getModel.
            _createViewModel = null;
            _getModel = null;
        }

    }

}
