using System.Windows.Controls;

namespace EvveTra.Windows.Core.DialogService
{
    /// <summary>
    /// View of StandardInputDialogViewModel; the view model closes the dialog itself.
    /// </summary>
    public partial class StandardInputDialogView : UserControl, IDialogControl
    {
        public StandardInputDialogView()
        {
            InitializeComponent();
        }

        public event DialogControlCloseRequestedDelegate CloseRequested { add { } remove { } }
    }
}
