/*
 * Holds the whole upgrade's final document and the messages gathered from the converter steps;
 * Messages starts as an empty list.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace EvveTra.Studio.IO.ProjectFileConverters
{
    public class ProjectFileUpgradeResult
    {
        public XDocument Content { get; set; }
        public List<string> Messages { get; set; }

        public ProjectFileUpgradeResult()
        {
            Messages = new List<string>();
        }
    }
}
