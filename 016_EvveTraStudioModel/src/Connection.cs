/*
 * Links a start signal to an end signal in a schema, with a stroke colour and a breakpoint list
 * that starts empty and cannot be replaced from outside.
 */
using System.Collections.Generic;

namespace EvveTra.Studio.Model
{
    public class Connection : SchemaItem
    {
        public List<Breakpoint> BreakPoints { get; private set; }
        public string StrokeColor { get; set; }
        public Signal StartSignal { get; set; }
        public Signal EndSignal { get; set; }

        public Connection()
        {
            BreakPoints = new List<Breakpoint>();
        }
    }
}
