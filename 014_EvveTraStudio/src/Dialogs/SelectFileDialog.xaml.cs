using EvveTra.Windows.Core.DialogService;
using System.Windows.Controls;

namespace EvveTra.Studio.Dialogs
{
    /// <summary>
    /// Interaction logic for SelectFileDialog.xaml
    /// </summary>
    public partial class SelectFileDialog : UserControl, IDialogControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SelectFileDialog"/> class.
        /// </summary>
        public SelectFileDialog()
        {
            // Creates btnDialogOk from the XAML markup.
            InitializeComponent();
        }

        /// <summary>
        /// Occurs when [close requested].
        /// </summary>
        public event DialogControlCloseRequestedDelegate CloseRequested;

        /// <summary>
        /// Closes this instance.
        /// </summary>
        public void Close()
        {
            // Close only raises CloseRequested; the host that subscribed is expected to remove the
            // dialog. With no subscriber, the null-conditional call makes this a no-op.
            CloseRequested?.Invoke();
        }
    }
}
