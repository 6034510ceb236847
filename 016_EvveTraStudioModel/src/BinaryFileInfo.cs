/*
 * Describes one binary file entry: name, description, a Major.Minor version, the versions it can
 * be upgraded from, an optional size and raw bytes, plus in-memory flags for renaming, deletion
 * and new content. FromXml and ToXml convert the descriptive part to and from a binaryFileInfo
 * element, while Data, OldName and the flags are never written. LoadFile fills Data from disk,
 * IsPatchableFrom compares versions in both directions, and Clone makes an independent copy.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using EvveTra.Infrastructure.Exceptions;
using EvveTra.Infrastructure.Xml;
using System;

namespace EvveTra.Studio.Model
{
    public class BinaryFileInfo : ICloneable
    {
        #region Properties
        public string Name { get; set; }

        public string OldName { get; set; }

        public string Description { get; set; }

        public byte[] Data { get; set; }

        public bool IsMarkedForDeletion { get; set; }

        public bool HasNewContent { get; set; }

        /// <summary>
        /// Depends only on Size, not on Data; LoadFile fills Data without setting Size, so it
        /// leaves this value unchanged.
        /// </summary>
        public bool HasContent => Size != null;

        public bool HasNewName => !string.IsNullOrEmpty(OldName);

        public int? Size { get; set; }

        public int Major { get; set; }

        public int Minor { get; set; }

        /// <summary>
        /// Entries are compared as text against Version, so they only match when written in the
        /// same Major.Minor form, e.g. "1.0" and not "1.00".
        /// </summary>
        public List<string> UpgradeableVersions { get; private set; }

        public string Version
        {
            get => $"{Major}.{Minor}";
            set
            {
                // A missing minor part means 0 and parts beyond the second are ignored: "2" gives
                // 2.0 and "1.3.7" gives 1.3; int.Parse throws on a non-numeric part.
                string[] version = value.Split('.');

                Major = int.Parse(version[0]);
                Minor = version.Length > 1 ? int.Parse(version[1]) : 0;
            }
        }
        #endregion

        public BinaryFileInfo()
        {
            // Defaults are set through the Version setter, and the list is created here so
            // IsPatchableFrom, ToXml and Clone can use it without null checks.
            Version = "1.0";
            UpgradeableVersions = new List<string>();
        }

        public void LoadFile(string filePath) => LoadFile(filePath, true);

        private void LoadFile(string filePath, bool markAsNewContent)
        {
            using (FileStream fileStream = new FileStream(filePath, FileMode.Open))
            {
                using (BinaryReader reader = new BinaryReader(fileStream))
                {
                    int numBytes = (int)fileStream.Length;

                    Data = new byte[numBytes];
                    reader.Read(Data, 0, numBytes);
                    HasNewContent = markAsNewContent;
                }
            }
        }

        /// <summary>
        /// True when either side lists the other's version or both versions match, e.g. this at 2.0
        /// listing "1.0" is patchable from an entry at 1.0, and so is the reverse.
        /// </summary>
        public bool IsPatchableFrom(BinaryFileInfo binaryFileInfo)
            => UpgradeableVersions.Contains(binaryFileInfo.Version) || binaryFileInfo.UpgradeableVersions.Contains(Version) || binaryFileInfo.Version == Version;

        public static BinaryFileInfo FromXml(XElement xml)
        {
            BinaryFileInfo obj = new BinaryFileInfo
                                   {
                                           Name = xml.GetAttributeValue<string>("name").ThrowIfNull(),
                                           Description =
                                                   xml.GetAttributeValue<string>("description").ThrowIfNull(),
                                           Version = xml.GetAttributeValue<string>("version").ThrowIfNull()
                                   };

            obj.UpgradeableVersions = xml.Element("upgradeableVersions")?.Elements("version")
                                         .Select(v => v.Value)
                                         .ToList() ??
                                      new List<string>();

            obj.Size = xml.GetAttributeValue<int?>("size");

            return obj;
        }

        public XElement ToXml()
        {
            // A null Size is written as 0, which FromXml reads back as 0 rather than null, so
            // HasContent is true after a round trip.
            return new XElement("binaryFileInfo",
                                new XAttribute("name", Name ?? string.Empty),
                                new XAttribute("description", Description ?? string.Empty),
                                new XAttribute("version", Version),
                                new XElement("upgradeableVersions",
                                             UpgradeableVersions.Select(
                                                                        v => new XElement("version", v))),
                                new XAttribute("size", Size ?? 0));
        }

        public object Clone()
        {
            // Data and UpgradeableVersions are copied into new instances so editing the clone
            // leaves this object untouched; Version goes through the setter and yields the same
            // Major and Minor.
            return new BinaryFileInfo
                   {
                           Name = Name,
                           OldName = OldName,
                           Data = (byte[])Data?.Clone(),
                           HasNewContent = HasNewContent,
                           IsMarkedForDeletion = IsMarkedForDeletion,
                           Description = Description,
                           Version = Version,
                           UpgradeableVersions = new List<string>(UpgradeableVersions),
                           Size = Size
                   };
        }
    }
}
