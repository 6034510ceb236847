/*
 * Hosts the unit type editor and opens a nested component editor whenever the editor model asks
 * for one. The component is cloned first, and the nested editor gets the original, the clone and
 * the firmware manager. Saving happens either through the editor's save requests or when it closes
 * with a true result, and it replaces the model's UnitComponent with the clone. The clone and the
 * nested window are kept in fields so that the save handlers can reach them.
 */
using EvveTra.Studio.Features.FirmwareManager;
using EvveTra.Studio.Models.FirmwareManager;
using EvveTra.Studio.ViewModels;
using System.Windows;

namespace EvveTra.Studio.Dialogs
{
    /// <summary>
    /// Interaction logic for UnitTypeEditorWindow.xaml
    /// </summary>
    public partial class UnitTypeEditorWindow : Window
    {
        #region Variables

        private ComponentInfoViewModel _unitComponentClone;
        private ComponentEditorWindow _unitComponentEditorWindow;
        private readonly UnitTypeEditorModel _editorModel;
        #endregion

        #region Constructor

        public UnitTypeEditorWindow(UnitTypeEditorModel editorModel)
        {
            InitializeComponent();
            _editorModel = editorModel;
            _editorModel.ShowUnitComponentEditorRequested += ShowUnitComponentEditor;

            Editor.DataContext = _editorModel;
        }

        #endregion

        #region Private methods

        private void ShowUnitComponentEditor(ComponentInfoViewModel component)
        {
            // The clone is what a save hands to the model, so the original component object is not
            // what gets stored.
            _unitComponentClone = (ComponentInfoViewModel)component.Clone();
            var editorViewModel = new ComponentEditorWindowViewModel(_editorModel.FirmwareManager,
                component,
                _unitComponentClone,
                true);

            // These handlers let the nested editor save while it stays open, or save and then
            // close it.
            editorViewModel.SaveComponentRequested += SaveUnitComponent;
            editorViewModel.SaveComponentAndCloseRequested += SaveUnitComponentAndClose;

            _unitComponentEditorWindow = new ComponentEditorWindow(editorViewModel);

            var result = _unitComponentEditorWindow.ShowDialog();

            // ShowDialog returns a nullable bool; null or false means the editor closed without
            // confirming, so nothing is saved here.
            if (result.HasValue && result.Value)
            {
                SaveUnitComponent();
            }
        }

        private void SaveUnitComponentAndClose()
        {
            SaveUnitComponent();
            _unitComponentEditorWindow.Close();
        }

        private void SaveUnitComponent()
        {
            _editorModel.UnitComponent = _unitComponentClone;
        }

        #endregion
    }
}
