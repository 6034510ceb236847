/*
 * Describes a project recovered from disk, with its name, local path and last save time.
 */
using System;

namespace EvveTra.Studio.Models
{
    public class RecoveredProject
    {
        public string Name { get; set; }
        public string LocalPath { get; set; } // on disk
        public string ParentPath
        {
            get
            {
                // Cuts at the last backslash, so "C:\Temp\a.proj" yields "C:\Temp". A path without
                // any backslash yields null.
                var lastSlashIndex = LocalPath.LastIndexOf("\\");
                if (lastSlashIndex < 0)
                {
                    return null;
                }

                return LocalPath.Substring(0, lastSlashIndex);
            }
        }

        public DateTime? LastSavedDateTime { get; set; }
    }
}
