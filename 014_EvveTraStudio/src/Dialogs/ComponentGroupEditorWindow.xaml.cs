using System.Windows;
using System.Windows.Controls;
using EvveTra.Studio.ViewModels.ComponentGroupEditorWindow;

namespace EvveTra.Studio.Dialogs
{
    /// <summary>
    /// Names a new component group, or renames the one the view model was given; the dialog
    /// closes once the view model reports the group created or updated.
    /// </summary>
    public partial class ComponentGroupEditorWindow : Window
    {
        private readonly ComponentGroupEditorWindowViewModel _viewModel;

        public ComponentGroupEditorWindow(ComponentGroupEditorWindowViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;
            DataContext = viewModel;

            NameValidator.Firmware = viewModel.Firmware;
            NameValidator.ComponentGroup = viewModel.ComponentGroup;

            viewModel.ComponentGroupCreated += () => DialogResult = true;
            viewModel.ComponentGroupUpdated += () => DialogResult = true;
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            var command = _viewModel.ComponentGroup == null ? _viewModel.CreateComponentGroupCommand : _viewModel.UpdateComponentGroupCommand;
            if (command.CanExecute(null))
                command.Execute(null);
        }

        private void ComponentGroupNameTextBox_Error(object sender, ValidationErrorEventArgs e)
        {
            SaveButton.IsEnabled = e.Action == ValidationErrorEventAction.Removed;
        }
    }
}
