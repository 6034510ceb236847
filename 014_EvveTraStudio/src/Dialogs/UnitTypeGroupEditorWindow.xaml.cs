/*
 * Lets the user edit a unit type group name through the bound view model. On open, the name box
 * gets focus with its text selected, so typing replaces the text, and the edit button ends the
 * modal dialog with a true result.
 */
using System.Windows;
using EvveTra.Studio.Models.FirmwareManager;

namespace EvveTra.Studio.Dialogs
{
    /// <summary>
    /// Interaction logic for UnitTypeGroupEditorWindow.xaml
    /// </summary>
    public partial class UnitTypeGroupEditorWindow : Window
    {
        #region ctor

        public UnitTypeGroupEditorWindow(UnitTypeGroupEditorViewModel viewModel)
        {
            this.InitializeComponent();
            this.DataContext = viewModel;
            this.ViewModel = viewModel;

            this.NewUnitTypeGroupName.Focus();
            this.NewUnitTypeGroupName.SelectAll();
        }


        #endregion ctor

        #region Properties

        public UnitTypeGroupEditorViewModel ViewModel { get; private set; }

        #endregion

        #region MouseHandler

        private void EditUnitTypeGroupButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }


        #endregion MouseHandler
    }
}
