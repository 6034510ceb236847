/*
 * Describes an entry in the recent projects list, either a cloud node or a local file, and derives
 * display values from its stored fields. A project counts as cloud storage exactly when NodeId has
 * a value. That choice decides both the version text and the separator ParentPath splits on.
 */
using EvveTra.Infrastructure.Cloud.Common;
using System;

namespace EvveTra.Studio.Models
{
    public class RecentProject
    {
        public Guid? NodeId { get; set; }
        public bool IsCloudStorage => NodeId.HasValue;
        public TargetEnvironment TargetCloudEnvironment { get; set; }
        public string Name { get; set; }

        public string Path { get; set; }
        public string LocalConcurrency { get; set; }
        public string RemoteConcurrency { get; set; }
        public DateTime? LastOpenedDateTime { get; set;  }
        public DateTime? UpdatedDateTime { get; set;  }
        public bool HasLocalChanges { get; set;  }
        /// <summary>
        /// Any difference between the two strings counts as a conflict, including one being null
        /// and the other not.
        /// </summary>
        public bool HasConcurrencyError => LocalConcurrency != RemoteConcurrency;
        public int? Version { get; set; }
        public FileService.Contract.Dtos.StorageStrategy LastStorageStrategy { get; set; }
        public string VersionString => GetVersionString();
        public FileService.Contract.Dtos.NodePermission NodePermission { get; set; }

        /// <summary>
        /// Example: a cloud project with Version 3 last stored Unversioned shows "3+", Version -1 or null
        /// shows "+", and a local project shows "".
        /// </summary>
        private string GetVersionString()
        {
            if (!IsCloudStorage)
                return "";

            var localstring = LastStorageStrategy == FileService.Contract.Dtos.StorageStrategy.Unversioned ? "+" : "";
            // A version of -1 is treated like a missing version, so the unversioned suffix is
            // dropped and only "+" is shown.
            if (Version.HasValue && Version.Value == -1)
                return "+";

            if (Version.HasValue)
                return $"{Version.Value}{localstring}";

            return "+";
        }

        public bool NodeIsDeleted { get; set; }

        public string ParentPath
        {
            get
            {
                int lastSlashIndex;

                if (IsCloudStorage)
                {
                    // Cloud paths separate levels with '>', so "Root>Folder>Proj" gives
                    // "Root>Folder". A path without '>' has no parent and yields null.
                    lastSlashIndex = Path.LastIndexOf(">");
                    if (lastSlashIndex < 0)
                    {
                        return null;
                    }

                    return Path.Substring(0, lastSlashIndex);
                }

                // Local paths split at the last backslash, so "C:\Work\proj.x" gives "C:\Work".
                lastSlashIndex = Path.LastIndexOf("\\");
                if (lastSlashIndex < 0)
                {
                    return null;
                }

                return Path.Substring(0, lastSlashIndex);
            }
        }

    }
}
