/*
 * Opens a modal editor on a clone of a component, so edits in the window land on the clone and are
 * handed back only through the caller's save callback. Execute runs its steps in a fixed order:
 * clone, build the view model from the original and the clone, hook the save events, show the
 * dialog, and turn the dialog result into the command's result.
 */
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.Features.FirmwareManager;
using EvveTra.Studio.ViewModels;
using System;

namespace EvveTra.Studio.Commands.Components
{
    public class ShowComponentEditorWindowCommand : Command<ShowComponentEditorWindowResult>
    {
        ComponentEditorWindowViewModel _model;
        /// <summary>
        /// Holds the nullable return of ShowDialog; GetResult treats null the same as false.
        /// </summary>
        bool? _dialogResult;
        ComponentInfoViewModel _componentClone;
        ComponentEditorWindow _window;

        public ShowComponentEditorWindowRequest Request { get; set; }

        public override void Execute()
        {
            CloneComponent();
            CreateModel();
            RegisterEventListeners();
            ShowWindow();
            GetResult();
        }

        void CloneComponent()
        {
            // The cast requires Clone to return a ComponentInfoViewModel, and Request must be set
            // before Execute runs.
            _componentClone = (ComponentInfoViewModel)Request.OriginalComponent.Clone();
        }

        void CreateModel()
        {
            _model = new ComponentEditorWindowViewModel(
                Request.FirmwareManager, Request.OriginalComponent, _componentClone, Request.ForceIsEditable);
        }

        void RegisterEventListeners()
        {
            if (Request.SaveComponentAction != null)
            {
                // Both handlers pass the clone, not the original, to the callback. With no
                // callback, nothing is attached, so the save events have no effect from here.
                _model.SaveComponentRequested += () => Request.SaveComponentAction(_componentClone);
                _model.SaveComponentAndCloseRequested += () =>
                {
                    Request.SaveComponentAction(_componentClone);
                    // _window is read only when the event fires, and events fire during
                    // ShowDialog, after ShowWindow has assigned it.
                    _window.Close();
                };
            }
        }

        void ShowWindow()
        {
            _window = new ComponentEditorWindow(_model);
            // ShowDialog blocks until the window closes, so GetResult sees the final dialog
            // result.
            _dialogResult = _window.ShowDialog();
        }

        void GetResult()
        {
            // SaveComponent is true only for a dialog result of exactly true.
            Result = new ShowComponentEditorWindowResult
            {
                SaveComponent = _dialogResult == true
            };
        }
    }

    public class ShowComponentEditorWindowRequest
    {
        public FirmwareManagerViewModel FirmwareManager { get; set; }
        public ComponentInfoViewModel OriginalComponent { get; set; }
        public Action<ComponentInfoViewModel> SaveComponentAction { get; set; }
        public bool ForceIsEditable { get; set; }
    }

    public class ShowComponentEditorWindowResult
    {
        public bool SaveComponent { get; set; }
    }
}
