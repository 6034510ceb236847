/*
 * Creates a portal node view model at Position for the given schema designer and portal. It is
 * registered in the portal info's Portals collection and returned.
 */
using System.Windows;
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Commands
{
    public class CreatePortalNodeCommand : Command<PortalNodeViewModel>
    {
        private PortalNodeViewModel _portalNode;
        
        public SchemaDesignerViewModel SchemaDesigner { get; set; }
        public PortalInfoViewModel PortalInfo { get; set; }
        public Point Position { get; set; }
        
        public override void Execute()
        {
            CreatePortalNode();
            AddPortalNodeToInfo();
            Result = _portalNode;
        }

        private void CreatePortalNode()
        {
            _portalNode = new PortalNodeViewModel(SchemaDesigner, PortalInfo)
            {
                Position = Position,
            };
        }
        
        private void AddPortalNodeToInfo()
        {
            // The node is added through its own Info rather than the PortalInfo property. This
            // command does not add the node to the schema designer.
            _portalNode.Info.Portals.Add(_portalNode);
        }
    }
}
