namespace EvveTra.Studio.ViewModels
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System;
    using System.ComponentModel;
    using EvveTra.Windows.Core;

    /// <summary>Wrapper class for synchronizing one-way the setter of a WPF observable collection based ViewModel to a strongly typed list.</summary>
    /// <typeparam name="VMT">The ViewModel type. This should be a ViewModel wrapping a single strongly typed object.</typeparam>
    /// <typeparam name="MT">The Model type.</typeparam>
	public class ThreadSafeViewModelCollectionProxy<VMT, MT> : ThreadSafeObservableCollection<VMT>
	{

        /// <summary>Creates a new synchronized collection class.</summary>
        /// <param name="list">The list to sync to</param>
		public ThreadSafeViewModelCollectionProxy( IList<MT> list, Func<VMT,MT> getModel, Func<MT,VMT> createViewModel )
        {
            // All three arguments are used on every later change, so a null one is rejected up
            // front.
            if ( list == null ) throw new ArgumentNullException( "list" );
            if ( getModel == null ) throw new ArgumentNullException( "getModel" );
            if ( createViewModel == null ) throw new ArgumentNullException(  "createViewModel" );
            this.list = list;
            this.getModel = getModel;
            this.createViewModel = createViewModel;
            // The flag stops InsertItem from copying each wrapped model back into the list it was
            // just read from, which would duplicate every entry.
            IsInitialPopulate = true;
            for ( int i = 0; i < list.Count; i++ )
            {
                VMT viewModel = createViewModel( list[i] );
                ( (Collection<VMT>)this ).Add( viewModel );
            }
            // From here on, every change to this collection is mirrored into the list at the same
            // index.
            IsInitialPopulate = false;
		}

		/// <summary>Signals that the collection is being populated from the synchronized list.</summary>
        public bool IsInitialPopulate { get; set; }

		#region Overrides of ObservableCollection<VMT>

		/// <summary>Inserts an item to the collection at the specified index.</summary>
		/// <param name="index">The index to insert at.</param>
		/// <param name="item">The item to insert.</param>
		protected override void InsertItem( int index, VMT item )
		{
			base.InsertItem( index, item );
            // Items added through SetItem are not subscribed, so their property changes are not
            // forwarded.
            SubscribeToViewModelPropertyChangedEvent( item );
			if ( !IsInitialPopulate ) list.Insert( index, getModel( item ) );
		}
		/// <summary>Sets the item at a given collection index.</summary>
		/// <param name="index">The index.</param>
		/// <param name="item">The item.</param>
		protected override void SetItem( int index, VMT item )
		{
			base.SetItem( index, item );
            if ( !IsInitialPopulate ) list[index] = getModel( item );
		}

		protected override void RemoveItem( int index )
		{
			base.RemoveItem( index );
			if ( !IsInitialPopulate ) list.RemoveAt( index );
		}

		/// <summary>Clears all items from the collection.</summary>
		protected override void ClearItems()
		{
			base.ClearItems();
            if ( !IsInitialPopulate ) list.Clear();
		}

		protected override void MoveItem( int oldIndex, int newIndex )
		{
			base.MoveItem( oldIndex, newIndex );

			// The list move is done as an insert followed by a remove, so both indexes have to be
			// shifted.
			if ( IsInitialPopulate )
                return;
			if ( oldIndex == newIndex )
				return;

			// Moving forward: the copy goes one slot past the target, because removing the
			// original afterwards shifts it back. For example, moving 1 to 3 inserts at 4, then
			// removes at 1.
			if ( oldIndex < newIndex )
				newIndex++;

			MT temp = list[oldIndex];
			list.Insert( newIndex, temp );

			// Moving backward: the insert pushes the original one slot down. For example, moving 3
			// to 1 inserts at 1, then removes at 4.
			if ( newIndex < oldIndex )
				oldIndex++;
			list.RemoveAt( oldIndex );
		}

		#endregion
        private readonly IList<MT> list;
        private readonly Func<VMT,MT> getModel;
        private readonly Func<MT,VMT> createViewModel;
        public event Action<ViewModelBase, PropertyChangedEventArgs> CollectionItemPropertyChanged;

        /// <summary>
        /// Forwards each item's PropertyChanged as CollectionItemPropertyChanged; items that are
        /// not ViewModelBase are never subscribed, and handlers are never removed.
        /// </summary>
        private void SubscribeToViewModelPropertyChangedEvent( VMT viewModel )
        {
            if ( viewModel is ViewModelBase )
            {
                ViewModelBase vm = viewModel as ViewModelBase;
                vm.PropertyChanged += ( sender, e ) =>
                {
                    if ( CollectionItemPropertyChanged != null ) CollectionItemPropertyChanged( sender as ViewModelBase, e );
                };
            }
        }
    }


}
