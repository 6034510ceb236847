/*
 * Lists the distinct firmware versions contained in a package file at Path, taken from the part
 * URIs that TryParseFirmwareFile accepts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using EvveTra.Studio.Business.Helpers;
using EvveTra.Studio.Core.Queries;

namespace EvveTra.Studio.Business.Queries
{
    public class FirmwarePackageQuery : Query<FirmwarePackageQuery.FirmwarePackageInfo>
    {
        public string Path { get; set; }

        public override void Execute()
        {
            // Distinct and the iterator are deferred, so the package is opened only when Versions
            // is enumerated, and again on each enumeration; Path must stay readable until then.
            this.Result = new FirmwarePackageInfo
            {
                Versions = this.GetPackageVersions().Distinct()
            };
        }

        private IEnumerable<Version> GetPackageVersions()
        {
            using (Package package = Package.Open(this.Path, FileMode.Open))
                foreach (PackagePart part in package.GetParts())
                {
                    FirmwareHelper.FirmwareFile firmwareFile;
                    if (FirmwareHelper.TryParseFirmwareFile(part.Uri.ToString(), out firmwareFile))
                        yield return new Version(firmwareFile.FirmwareVersion);
                }
        }

        public class FirmwarePackageInfo
        {
            public IEnumerable<Version> Versions { get; set; }
        }
    }
}
