using System;

namespace EvveTra.Studio.ViewModels
{
    /// <summary>
    /// One folder of the file browser's path (Home has no node id).
    /// </summary>
    public class BreadcrumbNode
    {
        public BreadcrumbNode(string name, Guid? nodeId = null)
        {
            Name = name;
            NodeId = nodeId;
        }

        public string Name { get; }

        public Guid? NodeId { get; }

        public BreadcrumbNode Parent { get; set; }

        public bool IsReadOnly { get; set; }
    }
}
