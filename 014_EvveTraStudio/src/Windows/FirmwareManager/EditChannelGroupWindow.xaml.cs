using System.Windows;
using System.Windows.Controls;
using EvveTra.Studio.Models.FirmwareManager;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Windows.FirmwareManager
{
    /// <summary>
    /// Dialog over a EditChannelGroupWindowModel: validation errors of its fields go into the
    /// model's ValidationErrors (which gate the save command), and the window closes when the model
    /// sends its CloseWindowMessage.
    /// </summary>
    public partial class EditChannelGroupWindow : Window
    {
        private readonly EditChannelGroupWindowModel _model;

        public EditChannelGroupWindow(EditChannelGroupWindowModel model)
        {
            InitializeComponent();
            _model = model;
            DataContext = model;

            _model.Messenger.Register<EditChannelGroupWindowModel.CloseWindowMessage>(this, _ => Close());
            // The "Component..." button of the in and out channel editors.
            _model.Messenger.Register<ChannelInfoEditorViewModel.ShowChannelComponentEditorRequestMessage>(this, message =>
                ChannelComponentEditor.Show(this, message.ChannelInfo, _model.FirmwareManager, _model.InChannelEditor, _model.OutChannelEditor, _model.ChannelHardwareEditor));
            Closed += (s, e) => _model.Messenger.Unregister(this);
        }

        private void Field_ValidationError(object sender, ValidationErrorEventArgs e)
        {
            if (e.Action == ValidationErrorEventAction.Added)
                _model.ValidationErrors.Add(e.Error);
            else
                _model.ValidationErrors.Remove(e.Error);
        }
    }
}
