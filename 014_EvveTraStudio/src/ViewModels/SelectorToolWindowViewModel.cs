using System.Collections.ObjectModel;

namespace EvveTra.Studio.ViewModels
{
    /// <summary>
    /// A tool window whose selection drives the property editor: SelectedItem is the item shown
    /// there, SelectedItems every selected item (the schema designer's multiple selection).
    /// </summary>
    public class SelectorToolWindowViewModel : ToolWindowViewModel
    {
        private object _selectedItem;

        public object SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                if (_selectedItem == value)
                {
                    return;
                }

                _selectedItem = value;
                RaisePropertyChanged(() => SelectedItem);
            }
        }

        public ObservableCollection<object> SelectedItems { get; } = new ObservableCollection<object>();
    }
}
