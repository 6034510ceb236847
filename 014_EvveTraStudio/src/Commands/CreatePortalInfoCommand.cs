/*
 * Wraps a new PortalInfo named PortalName in a view model for the schema designer, appends it to
 * the project's Portals and returns it.
 */
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.Model;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Commands
{
    public class CreatePortalInfoCommand : Command<PortalInfoViewModel>
    {
        private PortalInfoViewModel _info;

        public string PortalName { get; set; }
        public ProjectViewModel Project { get; set; }
        public SchemaDesignerViewModel SchemaDesigner { get; set; }

        public override void Execute()
        {
            CreatePortalInfo();
            // Creation must come first, otherwise a null _info would be added to Portals.
            AddPortalToProject();
            Result = _info;
        }

        private void CreatePortalInfo()
        {
            _info = new PortalInfoViewModel(SchemaDesigner, new PortalInfo(PortalName));
        }

        private void AddPortalToProject()
        {
            Project.Portals.Add(_info);
        }
    }
}
