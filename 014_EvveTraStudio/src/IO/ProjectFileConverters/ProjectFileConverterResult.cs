/*
 * Holds one converter step's output document and its notification messages; the list starts empty,
 * so callers can append without a null check.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace EvveTra.Studio.IO.ProjectFileConverters
{
    public class ProjectFileConverterResult
    {
        public XDocument Content { get; set; }

        public List<string> NotificationMessages { get; set; }

        public ProjectFileConverterResult()
        {
            NotificationMessages = new List<string>();
        }
    }
}
