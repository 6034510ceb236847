/*
 * Loads the Firmware with the highest version installed in isolated storage. It picks the greatest
 * version directory under Firmwares, reads that directory's firmware.xml and parses it through
 * FirmwareFromXmlQuery. Result stays unset when no version directory or file exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using EvveTra.Studio.Business.Helpers;
using EvveTra.Studio.Core.Queries;
using EvveTra.Studio.Model;

namespace EvveTra.Studio.Business.Queries
{
    public class LatestFirmwareQuery : Query<Firmware>
    {
        IsolatedStorageFile _isolatedStorage;

        public override void Execute()
        {
            // Kept in a field so the finally block disposes the store on every exit path,
            // including the early returns.
            this._isolatedStorage = this.GetIsolatedStorage();

            try
            {
                Version latestFirmwareVersion = GetLatestFirmwareVersion(this._isolatedStorage);
                if (latestFirmwareVersion == null)
                    return;

                string firmwarepath = FirmwareHelper.FirmwarePath(latestFirmwareVersion);
                // The highest version directory may lack firmware.xml, and lower versions are not
                // tried then.
                if (!this.IsValidFirmwarePath(this._isolatedStorage, firmwarepath))
                    return;

                // Get firmware
                using (var stream = new IsolatedStorageFileStream(firmwarepath, FileMode.Open, this._isolatedStorage))
                using (var reader = new StreamReader(stream))
                {
                    string firmwareXmlString = reader.ReadToEnd();
                    // XElement.Parse throws XmlException on malformed text, and the finally block
                    // still disposes the store.
                    Firmware firmware = this.GetFirmwareFromString(firmwareXmlString);

                    this.Result = firmware;
                }
            }
            finally
            {
                if (this._isolatedStorage != null)
                    this._isolatedStorage.Dispose();
            }
        }

        private bool IsValidFirmwarePath(IsolatedStorageFile isolatedStorage, string firmwarepath)
        {
            return isolatedStorage.FileExists(firmwarepath);
        }

        private Firmware GetFirmwareFromString(string firmwareXmlString)
        {
            return this.ExecuteQuery(
                new FirmwareFromXmlQuery
                {
                    Xml = XElement.Parse(firmwareXmlString)
                });
        }

        static Version GetLatestFirmwareVersion(IsolatedStorageFile isolatedStorage)
        {
            IEnumerable<Version> firmwareVersions = GetFirmwareVersions(isolatedStorage);
            // Version compares numerically, so 1.10.0 sorts after 1.9.0 and is returned;
            // LastOrDefault gives null when no directory matches.
            return firmwareVersions
                .OrderBy(x => x)
                .LastOrDefault();
        }

        static IEnumerable<Version> GetFirmwareVersions(IsolatedStorageFile storage)
        {
            // Uses the same unanchored pattern as IsFirmwareVersion, written out here; the names
            // are bare directory names like "1.0.0".
            var versions = storage
                .GetDirectoryNames("Firmwares/*")
                .Where(x => Regex.IsMatch(x, @"[\d]+\.[\d]+\.[\d]+"))
                .Select(x => new Version(x));
            return versions;
        }

        IsolatedStorageFile GetIsolatedStorage()
        {
            return this.ExecuteQuery(new IsolatedStorageQuery());
        }
    }
}
