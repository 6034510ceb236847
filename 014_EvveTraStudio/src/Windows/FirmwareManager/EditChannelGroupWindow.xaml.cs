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
            _model.Messenger.Register<ChannelInfoEditorViewModel.ShowChannelComponentEditorRequestMessage>(this, ShowChannelComponentEditor);
            Closed += (s, e) => _model.Messenger.Unregister(this);
        }

        /// <summary>
        /// The "Component..." button of the in and out channel editors.
        /// </summary>
        private void ShowChannelComponentEditor(ChannelInfoEditorViewModel.ShowChannelComponentEditorRequestMessage message)
        {
            if (message.ChannelInfo == _model.InChannelEditor.ChannelInfo || message.ChannelInfo == _model.OutChannelEditor.ChannelInfo)
                ChannelComponentEditor.Show(this, _model.FirmwareManager, message.ChannelInfo, _model.ChannelHardwareEditor.HardwareTypes);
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
