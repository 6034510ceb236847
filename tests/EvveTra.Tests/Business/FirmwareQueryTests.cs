using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.IO.Packaging;
using System.Linq;
using EvveTra.Studio.Business.Queries;
using EvveTra.Studio.Core.Queries;
using Xunit;

namespace EvveTra.Tests.Business
{
    public class FirmwareQueryTests
    {
        // The default firmware is the built-in resource, read through the firmware-from-XML query.
        [Fact]
        public void ReadsTheDefaultFirmwareFromXml()
        {
            var firmware = new QueryExecutor().ExecuteQuery(new DefaultFirmwareQuery());

            Assert.Equal("1.0.0", firmware.Version);
            Assert.Equal("Firmware Version 1.0.0 (Rev. 1)", firmware.VersionDescription);
        }

        // Installed firmware lives in isolated storage under Firmwares/x.y.z; other directories
        // are no versions.
        [Fact]
        public void ListsTheInstalledFirmwareVersions()
        {
            var versions = new[] { "97.3.1", "97.10.0" };
            using (var store = new QueryExecutor().ExecuteQuery(new IsolatedStorageQuery()))
            {
                try
                {
                    foreach (var version in versions)
                    {
                        store.CreateDirectory("Firmwares/" + version);
                    }
                    store.CreateDirectory("Firmwares/drafts97");

                    var installed = new QueryExecutor().ExecuteQuery(new InstalledFirmwareVersionsQuery())
                        .Select(v => v.Version).ToList();

                    Assert.Contains(new Version(97, 3, 1), installed);
                    Assert.Contains(new Version(97, 10, 0), installed);
                    // Only major 97 is checked, so firmware already installed in the store does
                    // not fail the test, while a version read from "drafts97" would.
                    Assert.DoesNotContain(installed, v => v.Major == 97 && v.Minor != 3 && v.Minor != 10);
                }
                finally
                {
                    foreach (var directory in versions.Append("drafts97"))
                    {
                        store.DeleteDirectory("Firmwares/" + directory);
                    }
                }
            }
        }

        // A firmware package is an OPC package with parts Firmwares/x.y.z/<file>.
        [Fact]
        public void ReadsTheVersionsInAFirmwarePackage()
        {
            // A unique name keeps parallel runs apart, and File.Delete in the finally does not
            // throw when the file was never created.
            var path = Path.Combine(Path.GetTempPath(), $"firmwares-{Guid.NewGuid():N}.efp");
            try
            {
                // The package must be closed before the query opens the file, since its parts are
                // only written out on close.
                using (var package = Package.Open(path, FileMode.Create))
                {
                    // Version 1.2.0 has two parts but must be listed once, and the part outside
                    // Firmwares must give no version.
                    foreach (var part in new[] { "/Firmwares/1.2.0/firmware.xml", "/Firmwares/1.2.0/unit.bin", "/Firmwares/1.3.0/firmware.xml", "/Docs/readme.txt" })
                    {
                        package.CreatePart(new Uri(part, UriKind.Relative), "application/octet-stream");
                    }
                }

                var info = new QueryExecutor().ExecuteQuery(new FirmwarePackageQuery { Path = path });

                // Sorted because the order the package lists its versions in is not part of what
                // is checked.
                Assert.Equal(new[] { new Version(1, 2, 0), new Version(1, 3, 0) }, info.Versions.OrderBy(v => v));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
