using System.Collections.Generic;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Features.CopyPaste.Models
{
    /// <summary>
    /// The selected view models by kind, and the connections among them; mapped to a
    /// ClipboardSchema by ClipboardSchemaMapperProfile.
    /// </summary>
    public class ClipboardSchemaPresentationModel
    {
        public ComponentNodeViewModel[] Components { get; set; }
        public PortalNodeViewModel[] Portals { get; set; }
        public UnitNodeViewModel[] Units { get; set; }
        public ChannelNodeViewModel[] Channels { get; set; }
        public ConnectionSplitterNodeViewModel[] ConnectionSplitters { get; set; }
        public IEnumerable<ConnectionViewModel> Intraconnections { get; set; }
        public RectangleNodeViewModel[] Rectangles { get; set; }
        public TextBoxNodeViewModel[] Textboxes { get; set; }
    }
}
