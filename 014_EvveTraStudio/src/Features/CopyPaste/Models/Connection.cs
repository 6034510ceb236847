using System;

namespace EvveTra.Studio.Features.CopyPaste.Models
{
    /// <summary>
    /// A connection between two copied nodes, by their ids in the copy.
    /// </summary>
    public class Connection
    {
        public Guid StartNodeId { get; set; }
        public Guid EndNodeId { get; set; }
        public Signal StartSignal { get; set; }
        public Signal EndSignal { get; set; }
        public Signal[] Signals { get; set; } = new Signal[0];
        public string Stroke { get; set; }
        public ConnectionBreakpoint[] Breakpoints { get; set; } = new ConnectionBreakpoint[0];
    }

    public class ConnectionBreakpoint
    {
        public int X { get; set; }
        public int Y { get; set; }
    }
}
