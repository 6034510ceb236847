/*
 * Carries the inputs for a banned-component check: the component nodes to inspect, a flag for
 * ignoring components that are in the schema, and the project view model. It has no behaviour of
 * its own, and the constructor just copies each argument into its settable property.
 */
using System.Collections.Generic;
using EvveTra.Studio.Model;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Features.CopyPaste
{
    public class CheckForBannedComponentsCommand
    {
        public IEnumerable<ComponentNode> ComponentsToCheck { get; set; }
        public bool IgnoreComponentsInSchema { get; set; }
        public ProjectViewModel ProjectVm { get; set; }

        public CheckForBannedComponentsCommand(IEnumerable<ComponentNode> componentsToCheck, bool ignoreComponentsInSchema, ProjectViewModel projectVm)
        {
            ComponentsToCheck = componentsToCheck;
            IgnoreComponentsInSchema = ignoreComponentsInSchema;
            ProjectVm = projectVm;
        }
    }
}
