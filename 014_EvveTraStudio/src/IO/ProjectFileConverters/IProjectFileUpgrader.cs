using System.Xml.Linq;
using Semver;

namespace EvveTra.Studio.IO.ProjectFileConverters
{
    public interface IProjectFileUpgrader
    {
        /// <summary>
        /// Works on the parsed XML of a project file.
        /// </summary>
        ProjectFileUpgradeResult Upgrade(XDocument projectContent);
        SemVersion GetCurrentVersion();
    }
}
