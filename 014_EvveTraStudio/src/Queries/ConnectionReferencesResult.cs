/*
 * Holds one traced path: the connections it passes through, in order, and an ordered list of
 * display parts (nodes or signals), each with an optional stroke colour.
 */
using System.Collections.Generic;
using EvveTra.Studio.Model;

namespace EvveTra.Studio.Queries
{
    public class ConnectionReferencesResult
    {
        public List<Model.Connection> Connections { get; set; }
        public List<ReferenceResult> Result { get; set; }

        public ConnectionReferencesResult()
        {
            Result = new List<ReferenceResult>();
            Connections = new List<Model.Connection>();
        }
    }

    public class ReferenceResult
    {
        public object ResultPart { get; set; }
        public string ResultPartColor { get; set; }
    }
}
