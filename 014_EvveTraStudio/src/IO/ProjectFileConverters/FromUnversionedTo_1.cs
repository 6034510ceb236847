/*
 * Upgrade step that stamps 1.0.0 as formatVersion on the project element when GetAttributeValue
 * yields null for that attribute. It edits the given XDocument in place and returns that same
 * document with no notification messages.
 */
using System.Xml.Linq;
using EvveTra.Infrastructure.Xml;
using Semver;

namespace EvveTra.Studio.IO.ProjectFileConverters
{
    internal class FromUnversionedTo_1 : IProjectFileConverter
    {
        public SemVersion ToVersion => new SemVersion(1, 0, 0);

        public ProjectFileConverterResult Convert(XDocument projectContent)
        {
            var projectRoot = projectContent.Element("project");
            var projectFormatVersion = projectRoot.GetAttributeValue<SemVersion>("formatVersion");

            if (projectFormatVersion == null)
            {
                projectRoot.SetAttributeValue("formatVersion", ToVersion.ToString());
            }

            return new ProjectFileConverterResult
            {
                Content = projectContent
            };
        }
    }
}
