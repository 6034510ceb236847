using System.Windows.Controls;

namespace EvveTra.Windows.Core.DialogService
{
    /// <summary>
    /// View of StandardDialogViewModel; the view model closes the dialog itself.
    /// </summary>
    public partial class StandardDialogView : UserControl, IDialogControl
    {
        public StandardDialogView()
        {
            InitializeComponent();
        }

        public event DialogControlCloseRequestedDelegate CloseRequested { add { } remove { } }
    }
}
