/*
 * View model for editing a standard unit. It exposes resource label texts and an UpdateRequest for
 * binding, and its SaveCommand sends an UpdateStandardUnitCommand carrying that request and then
 * asks for the window to close.
 */
using EvveTra.Studio.ViewModels.Resources;
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.Infrastructure;
using EvveTra.Windows.Core.Commands;

namespace EvveTra.Studio.Features.ProjectExplorer
{
    public class EditStandardUnitModel : InfrastructureViewModel
    {
        public string ModelNameLabelText => StandardUnitEditorRes.ModelNameLabelText;

        public string UnitNameLabelText => StandardUnitEditorRes.UnitNameLabelText;

        public string AddableInProjectsLabelText => StandardUnitEditorRes.AddableInProjectLabelText;

        public string HardwareMatchSettingsLabelText => StandardUnitEditorRes.HardwareMatchSettingsLabelText;

        public UpdateStandardUnitRequest UpdateRequest { get; set; }

        public RelayCommand SaveCommand { get; set; }

        public EditStandardUnitModel()
        {
            CreateSaveCommand();
        }

        private void CreateSaveCommand()
        {
            SaveCommand = new RelayCommand(Save);
        }

        /// <summary>
        /// The close request goes out only after Command returns. If Command throws, no
        /// CloseWindowRequest is sent.
        /// </summary>
        private void Save()
        {
            Command(new UpdateStandardUnitCommand
            {
                Request = UpdateRequest
            });
            Messenger.Send(new CloseWindowRequest());
        }

        /// <summary>
        /// Empty marker type that listeners recognise by its type alone.
        /// </summary>
        public class CloseWindowRequest
        {
        }
    }
}
