using System.Collections.Generic;

namespace EvveTra.Studio.Features.CopyPaste.Models
{
    /// <summary>
    /// The schema items of a copy, as the clipboard and snippet files (.ebs, JSON) carry them:
    /// nodes by kind with fresh ids, and the connections among them by those ids.
    /// </summary>
    public class ClipboardSchema
    {
        public ComponentNode[] Components { get; set; } = new ComponentNode[0];
        public List<UnitNode> Units { get; set; } = new List<UnitNode>();
        public List<ChannelNode> Channels { get; set; } = new List<ChannelNode>();
        public PortalNode[] Portals { get; set; } = new PortalNode[0];
        public ConnectionSplitterNode[] ConnectionSplitters { get; set; } = new ConnectionSplitterNode[0];
        public Connection[] Connections { get; set; } = new Connection[0];
        public RectangleNode[] Rectangles { get; set; } = new RectangleNode[0];
        public TextBoxNode[] Textboxes { get; set; } = new TextBoxNode[0];
    }
}
