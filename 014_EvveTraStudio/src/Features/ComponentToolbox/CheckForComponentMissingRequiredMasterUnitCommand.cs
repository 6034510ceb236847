using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Features.ComponentToolbox
{
    /// <summary>
    /// Asks whether a toolbox component can be placed in the project as it stands: a component
    /// that names required master unit types needs a project master of one of them.
    /// </summary>
    public class CheckForComponentMissingRequiredMasterUnitCommand
    {
        public ProjectViewModel Project { get; set; }
        public ComponentInfoViewModel Component { get; set; }

        public CheckForComponentMissingRequiredMasterUnitCommand(ProjectViewModel project, ComponentInfoViewModel component)
        {
            Project = project;
            Component = component;
        }
    }

    public class CheckForComponentMissingRequiredMasterUnitResult
    {
        public bool IsValid { get; set; }
    }
}
