/*
 * Lists the distinct firmware versions installed as directories under Firmwares in isolated
 * storage, wrapping each one in a FirmwareVersionInfo.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using EvveTra.Studio.Business.Helpers;
using EvveTra.Studio.Core.Queries;

namespace EvveTra.Studio.Business.Queries
{
    public class InstalledFirmwareVersionsQuery : Query<IEnumerable<InstalledFirmwareVersionsQuery.FirmwareVersionInfo>>
    {
        public override void Execute()
        {
            IEnumerable<Version> versions = this.GetInstalledVersions();

            // Result is a deferred sequence. The storage is opened from IsolatedStorageQuery on
            // enumeration and disposed by the using once the loop ends.
            this.Result = versions.Distinct().Select(x =>
                new FirmwareVersionInfo
                {
                    Version = x
                });
        }

        private IEnumerable<Version> GetInstalledVersions()
        {
            using (IsolatedStorageFile isolatedStorage = this.GetIsolatedStorage())
                foreach (string directory in isolatedStorage.GetDirectoryNames(FirmwareHelper.FirmwareDirectoryName + "/*"))
                {
                    // GetDirectoryNames returns bare names such as "1.0.0", which is why each can
                    // feed new Version directly.
                    if (directory.IsFirmwareVersion())
                        yield return new Version(directory);
                }
        }

        private IsolatedStorageFile GetIsolatedStorage()
        {
            return this.ExecuteQuery(new IsolatedStorageQuery());
        }

        public class FirmwareVersionInfo
        {
            public Version Version { get; set; }
        }
    }
}
