using System.Xml.Linq;
using EvveTra.Infrastructure.Xml;
using EvveTra.Studio.Model;

namespace EvveTra.Studio.IO
{
    public partial class ProjectLoader
    {
        /// <summary>
        /// Reads the "expandedPortals" attribute that ProjectSaver writes; older files without it
        /// load with the portals collapsed.
        /// </summary>
        private static void LoadExpandedPortals(XElement projectElement, Project project)
        {
            project.ExpandedPortals = projectElement.GetAttributeValue<bool>("expandedPortals", optional: true);
        }
    }
}
