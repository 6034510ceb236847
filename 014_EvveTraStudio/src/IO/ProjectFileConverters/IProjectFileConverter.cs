using System.Xml.Linq;
using Semver;

namespace EvveTra.Studio.IO.ProjectFileConverters
{
    /// <summary>
    /// One step of the project file upgrade: brings a file to <see cref="ToVersion"/>.
    /// </summary>
    public interface IProjectFileConverter
    {
        SemVersion ToVersion { get; }
        ProjectFileConverterResult Convert(XDocument projectContent);
    }
}
