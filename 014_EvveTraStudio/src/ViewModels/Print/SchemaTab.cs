/*
 * A checkable schema entry in the print dialog, identified by SchemaId, that notifies views when
 * IsChecked changes.
 */
namespace EvveTra.Studio.ViewModels.Print
{
    public class SchemaTab: System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Defaults to false. PrintWindowViewModel sets it to true for every tab it creates.
        /// </summary>
        private bool _isChecked;

        public int SchemaId { get; set; }
        public string SchemaName { get; set; }

        public bool IsChecked
        {
            get { return _isChecked; }
            set
            {
                _isChecked = value;
                Notify("IsChecked");
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public void Notify(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
