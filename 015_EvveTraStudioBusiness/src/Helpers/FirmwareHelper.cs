using System;
using System.Linq;

namespace EvveTra.Studio.Business.Helpers
{
    public static class FirmwareHelper
    {
        public const string FirmwareDirectoryName = "Firmwares";
        public const string FirmwareVersionRegex = @"[\d]+\.[\d]+\.[\d]+";

        const string _firmwarePath = FirmwareDirectoryName + "/{0}/firmware.xml";

        public static bool TryParseFirmwareFile(string fileUri, out FirmwareFile file)
        {
            file = null;
            if (string.IsNullOrEmpty(fileUri))
                return false;

            // Empty entries are dropped, so a leading slash does not count:
            // "/Firmwares/1.0.0/firmware.xml" yields three parts and gives DirectoryPath
            // "Firmwares/1.0.0" and FullPath "Firmwares/1.0.0/firmware.xml".
            string[] parts = fileUri.Split("/".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToArray();
            if (parts.Length != 3)
                return false;

            string catalog = parts[0];
            // The comparison ignores case, so "firmwares" is accepted too.
            if (catalog.ToUpper() != FirmwareDirectoryName.ToUpper())
                return false;

            string firmwareVersion = parts[1];
            if (!firmwareVersion.IsFirmwareVersion())
                return false;

            string directoryPath = string.Format("{0}/{1}", catalog, firmwareVersion);
            string filename = parts[2];
            string fullPath = string.Format("{0}/{1}", directoryPath, filename);

            file = new FirmwareFile
            {
                FirmwareVersion = firmwareVersion,
                DirectoryPath = directoryPath,
                FullPath = fullPath
            };

            return true;
        }

        public static string ToFirmwareVersionString(this Version v)
        {
            return v.ToString(3);
        }

        public static string ToBinaryFileVersionString(this Version v)
        {
            return v.ToString(2);
        }

        public static string FirmwarePath(Version version)
        {
            // Formats the whole Version, so new Version("1.0.0") gives
            // "Firmwares/1.0.0/firmware.xml".
            return string.Format(_firmwarePath, version);
        }

        public class FirmwareFile
        {
            public string FirmwareVersion { get; set; }
            public string FullPath { get; set; }
            public string DirectoryPath { get; set; }
        }
    }
}
