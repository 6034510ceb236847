/*
 * Wraps a ComponentEditorViewModel for a window and passes its requests outward. The constructor
 * builds the editor from the firmware manager's currently selected firmware and hooks its five
 * request events. Each hook re-raises the matching event on this class with the same arguments, so
 * whoever owns the window subscribes here rather than to the inner editor.
 */
using System;
using EvveTra.Studio.ViewModels;
using EvveTra.Studio.ViewModels.ComponentGroupEditorWindow;

namespace EvveTra.Studio.Features.FirmwareManager;


public class ComponentEditorWindowViewModel : Infrastructure.InfrastructureViewModel
{
    public EvveTra.Studio.Features.FirmwareManager.ComponentEditorViewModel ComponentEditor
    {
        get;
        set;
    }

    /// <summary>
    /// Defaults forceIsEditable to false.
    /// </summary>
    public ComponentEditorWindowViewModel(FirmwareManagerViewModel firmwareManager, ComponentInfoViewModel originalComponent, ComponentInfoViewModel clonedComponent) : this(firmwareManager, originalComponent, clonedComponent, false)
    {
    }

    public ComponentEditorWindowViewModel(FirmwareManagerViewModel firmwareManager, ComponentInfoViewModel originalComponent, ComponentInfoViewModel clonedComponent, bool forceIsEditable)
    {
        // SelectedFirmware is read once, here, so the editor keeps the firmware that was selected
        // at construction. A null firmwareManager throws at this line.
        ComponentEditor = new ComponentEditorViewModel(firmwareManager.SelectedFirmware, originalComponent, clonedComponent, forceIsEditable);
        // The handlers are attached only after the editor's constructor returns, so any request
        // the editor raises while it is being built is not forwarded.
        ComponentEditor.SaveComponentRequested += ComponentEditor_SaveComponentAction;
        ComponentEditor.SaveComponentAndCloseRequested += ComponentEditor_SaveComponentAndCloseRequested;
        ComponentEditor.AddComponentGroupRequested += ComponentEditor_AddComponentGroupRequested;
        ComponentEditor.EditComponentGroupRequested += ComponentEditor_EditComponentGroupRequested;
        ComponentEditor.RemoveComponentGroupRequested += ComponentEditor_RemoveComponentGroupRequested;
    }

    /// <summary>
    /// Passes the group and firmware through unchanged. The choice of what to remove is left to
    /// subscribers of RemoveComponentGroupRequested.
    /// </summary>
    private void ComponentEditor_RemoveComponentGroupRequested(ComponentInfoGroupViewModel componentGroup, FirmwareViewModel firmware)
    {
        OnRemoveComponentGroupRequested(componentGroup, firmware);
    }

    private void ComponentEditor_AddComponentGroupRequested(ComponentGroupEditorWindowViewModel viewModel)
    {
        OnAddComponentGroupRequested(viewModel);
    }

    private void ComponentEditor_EditComponentGroupRequested(ComponentGroupEditorWindowViewModel viewModel)
    {
        OnEditComponentGroupRequested(viewModel);
    }

    private void ComponentEditor_SaveComponentAction()
    {
        OnSaveComponentRequested();
    }

    private void ComponentEditor_SaveComponentAndCloseRequested()
    {
        OnSaveComponentAndCloseRequested();
    }

    public event Action<ComponentGroupEditorWindowViewModel> AddComponentGroupRequested;

    public void OnAddComponentGroupRequested(ComponentGroupEditorWindowViewModel viewModel)
    {
        // With no subscribers the null-conditional call does nothing, so an unhandled request is
        // silently dropped.
        AddComponentGroupRequested?.Invoke(viewModel);
    }

    public event Action<ComponentGroupEditorWindowViewModel> EditComponentGroupRequested;

    public void OnEditComponentGroupRequested(ComponentGroupEditorWindowViewModel viewModel)
    {
        EditComponentGroupRequested?.Invoke(viewModel);
    }

    public event Action<ComponentInfoGroupViewModel, FirmwareViewModel> RemoveComponentGroupRequested;

    public void OnRemoveComponentGroupRequested(ComponentInfoGroupViewModel componentGroup, FirmwareViewModel firmware)
    {
        RemoveComponentGroupRequested?.Invoke(componentGroup, firmware);
    }

    public event Action SaveComponentRequested;

    /// <summary>
    /// Unlike the other raisers this one is private, so it fires only when the inner editor
    /// requests a save.
    /// </summary>
    private void OnSaveComponentRequested()
    {
        SaveComponentRequested?.Invoke();
    }

    public event Action SaveComponentAndCloseRequested;

    public void OnSaveComponentAndCloseRequested()
    {
        SaveComponentAndCloseRequested?.Invoke();
    }

}
