using System.IO;
using EvveTra.Studio.Model;

namespace EvveTra.Studio.IO
{
    /// <summary>
    /// The two flags say whether the user confirmed a firmware downgrade or upgrade.
    /// </summary>
    public interface IProjectLoader
    {
        Project Load(string path, bool confirmedFirmwareDowngrade, bool confirmedFirmwareUpgrade);
        Project Load(Stream stream, string fileName, bool confirmedFirmwareDowngrade, bool confirmedFirmwareUpgrade);
    }
}
