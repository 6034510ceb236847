/*
 * Models one firmware release: a Major.Minor.Patch version, creation, update and publication
 * dates, format and origin versions, and lists of components, component groups, unit types,
 * standard units and unit type groups. FromXml rebuilds an instance from a firmware element, and
 * ToXml writes the same shape back. The first component group, which the constructor always adds,
 * is left out of the output and recreated on load. Clone deep-copies the lists and relinks each
 * copy to the clone, and CompareTo orders releases by Major, then Minor, then Patch.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Semver;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using EvveTra.Infrastructure.Text;
using EvveTra.Infrastructure.Xml;

namespace EvveTra.Studio.Model
{
    public class Firmware : ICloneable, IComparable<Firmware>, IComparable
    {
        /// <summary>
        /// Backing value for Created; setting it through the property also overwrites LastUpdated.
        /// </summary>
        private DateTime? created;
        /// <summary>
        /// Backing flag for Published; its setter keeps PublicationDate in step.
        /// </summary>
        private bool published;

        public Firmware()
        {
            Components = new List<ComponentInfo>();

            ComponentGroups = new List<ComponentInfoGroup>();
            // Every new instance starts with this group at index 0. ToXml skips index 0 and
            // FromXml appends loaded groups after it, so this group survives a save and load
            // without being duplicated.
            ComponentGroups.Add(new ComponentInfoGroup("General Components", this));

            UnitTypes = new List<UnitType>();
            StandardUnits = new List<StandardUnit>();
            UnitTypeGroups = new List<UnitTypeGroup>();

            // Also sets LastUpdated to the same moment through the Created setter.
            Created = DateTime.Now;        
        }

        /// <summary>
        /// Pulls the first digits-dot-digits-dot-digits run out of free text, e.g. "build
        /// v2.10.3-rc" gives "2.10.3"; anything around the match, including prerelease tags, is
        /// dropped.
        /// </summary>
        public static string ParseVersion(string s)
        {
            string pattern = @"[\d]+\.[\d]+\.[\d]+";
            Match m = Regex.Match(s, pattern);
            if (m != null)
            {
                return m.Value;
            }

            return string.Empty;
        }

        /// <summary>
        /// The next id is one above the highest existing group id, e.g. groups 1 and 4 give 5; 1 is
        /// returned when the list is empty.
        /// </summary>
        public uint GetNewComponentGroupId()
        {
            if(!ComponentGroups.Any())
                return 1;

            return (uint) ComponentGroups.Max(cg => cg.Id) + 1;
        }

        /// <summary>
        /// Reads only the formatVersion attribute, without loading the rest of the element; a
        /// missing attribute yields version 1.
        /// </summary>
        public static SemVersion GetFileFormatVersion(XElement xml)
        {
            return xml.GetAttributeValue<SemVersion>("formatVersion", new SemVersion(1));
        }

        /// <summary>
        /// The components and unitTypes child elements are required, since Element returns null and
        /// the chained calls would then throw; componentGroups, standardUnits and unitTypeGroups
        /// may be absent.
        /// </summary>
        public static Firmware FromXml(XElement xml)
        {
            // Initializer order matters. Created runs before LastUpdated, so the stored
            // lastUpdated replaces the copy the Created setter makes. Published runs before
            // PublicationDate, so the stored date replaces the current time that setter writes. A
            // missing created attribute defaults to 1 January of the current year.
            var firmware = new Firmware
                               {
                                   Version = xml.GetAttributeValue<string>("version", false) , Created = xml.GetAttributeValue<DateTime>("created", new DateTime(DateTime.Now.Year, 1,1)),
                                   LastUpdated = xml.GetAttributeValue<DateTime>("lastUpdated"),
                                   Published = xml.GetAttributeValue<bool>("published", false),
                                   PublicationDate = xml.GetAttributeValue<DateTime?>("publicationDate"),
                                   StudioVersion = xml.GetAttributeValue<Version>("studioVersion"),
                                   FormatVersion = GetAttributeValue(xml.Attribute("formatVersion"), new SemVersion(1)),
                                   OriginatesFromVersion = GetAttributeValue(xml.Attribute("originatesFromVersion"), new SemVersion(0)), 
                                   VersionDescription = xml.GetAttributeValue<string>("versionDescription"),
                               };

            // Loaded groups are appended after the default group from the constructor rather than
            // replacing the list.
            if(xml.Element("componentGroups") != null)
                firmware.ComponentGroups.AddRange(xml.Element("componentGroups").Elements("componentGroup").Select(cgxml => ComponentInfoGroup.FromXml(cgxml, firmware)));
            
            // Components are kept sorted by Id and then Revision, whatever their order in the
            // file; each parser receives the firmware under construction.
            firmware.Components = 
                xml.Element("components").Elements("component")
                    .Select(c => ComponentInfo.FromXml(c, firmware))
                    .OrderBy(c => c.Id)
                    .ThenBy(c => c.Revision)
                    .ToList();

            firmware.UnitTypes =
               xml.Element("unitTypes").Elements("unitType").Select(ut => UnitType.FromXml(ut, firmware)).ToList();

            var standardUnitsXml = xml.Element("standardUnits");
            // A missing standardUnits element yields an empty list, so later enumeration needs no
            // null check.
            firmware.StandardUnits = standardUnitsXml != null
                                         ? standardUnitsXml.Elements("standardUnit").Select(
                                             su => StandardUnit.FromXml(su, firmware)).ToList()
                                         : new List<StandardUnit>();
            var unitTypeGroupsXml = xml.Element("unitTypeGroups");
            firmware.UnitTypeGroups = unitTypeGroupsXml != null
                                          ? unitTypeGroupsXml.Elements("unitTypeGroup").Select(
                                              UnitTypeGroup.FromXml).ToList()
                                          : null ?? new List<UnitTypeGroup>();
            return firmware;
        }

        /// <summary>
        /// Falls back when the attribute is missing or its text does not parse under
        /// SemVersionStyles.Any, e.g. a missing originatesFromVersion becomes version 0.
        /// </summary>
        private static SemVersion GetAttributeValue(XAttribute attribute, SemVersion fallbackValue)
        {
            if (attribute == null || !SemVersion.TryParse(attribute.Value, SemVersionStyles.Any, out var version))
            {
                version = fallbackValue;
            }

            return version;
        }

        /// <summary>
        /// Null or empty strings and absent dates are written as empty attributes. Dates use the
        /// invariant culture, so the text does not depend on the machine's locale.
        /// </summary>
        public XElement ToXml()
        {
            return new XElement("firmware",
                new XAttribute("version", string.IsNullOrEmpty(Version) ? string.Empty : Version),
                new XAttribute("versionDescription", string.IsNullOrEmpty(VersionDescription) ? string.Empty : VersionDescription),
                new XAttribute("originatesFromVersion", OriginatesFromVersion),
                new XAttribute("created", Created.HasValue ? Created.Value.ToString(CultureInfo.InvariantCulture) : string.Empty),
                new XAttribute("lastUpdated", LastUpdated.ToString(CultureInfo.InvariantCulture)),
                new XAttribute("published", Published),
                new XAttribute("publicationDate", PublicationDate.HasValue ? PublicationDate.Value.ToString(CultureInfo.InvariantCulture) : string.Empty),
                new XAttribute("studioVersion", StudioVersion != null ? StudioVersion.ToString() : String.Empty),
                new XAttribute("formatVersion", FormatVersion),
                new XElement("unitTypes", UnitTypes.Select(ut => ut.ToXml())),
                new XElement("standardUnits", StandardUnits.Select(su => su.ToXml())),
                new XElement("unitTypeGroups", UnitTypeGroups.Select(utg => utg.ToXml())),
                new XElement("components", from c in Components select c.ToXml("component")),
                new XElement("componentGroups", from cg in ComponentGroups.Skip(1) select cg.ToXml()));
        }
       

        #region ICloneable Members

        public List<ComponentInfoGroup> ComponentGroups { get; set; }
        public List<ComponentInfo> Components { get; set; }

        /// <summary>
        /// The version is stored only as the three integers; the getter rebuilds the string from
        /// them.
        /// </summary>
        public string Version
        {
            get => $"{Major}.{Minor}.{Patch}";
            set
            {
                try
                {
                    // "2.10.3" sets Major 2, Minor 10 and Patch 3, and extra parts such as a
                    // fourth number are ignored. Fewer than three parts, non-numeric text or null
                    // end in an ArgumentException that carries the original error.
                    var parts = value.Split(new char[] {'.'});
                    Major = Convert.ToInt32(parts[0]);
                    Minor = Convert.ToInt32(parts[1]);
                    Patch = Convert.ToInt32(parts[2]);
                }
                catch (Exception ex)
                {
                    throw new ArgumentException($"Unable to parse the firmware version [{value}].", ex);
                }
            }
        }

        public int Major { get; set; }

        public int Minor { get; set; }

        public int Patch { get; set; }

        /// <summary>
        /// The value must not be null, because it is unwrapped into LastUpdated; when both are
        /// assigned, LastUpdated must come after Created.
        /// </summary>
        public DateTime? Created
        {
            get { return created; }
            set
            {
                created = value;
                LastUpdated = value.Value; 
            }
        }

        public DateTime LastUpdated { get; set; }

        /// <summary>
        /// True stamps PublicationDate with the current local time and false clears it, so
        /// restoring a stored date has to happen after this setter runs.
        /// </summary>
        public bool Published
        {
            get { return published; }
            set
            {
                published = value;

                if (value)
                {
                    PublicationDate = DateTime.Now;
                } else
                {
                    PublicationDate = null;
                }
            }
        }

        /// <summary>
        /// Settable only inside this class, through Published or the initializers in FromXml and
        /// Clone.
        /// </summary>
        public DateTime? PublicationDate { get; private set; }

        public List<UnitType> UnitTypes { get; set; }
        public List<StandardUnit> StandardUnits { get; set; }
        public List<UnitTypeGroup> UnitTypeGroups { get; set; }
        public Version StudioVersion { get; set; }

        public SemVersion FormatVersion { get; set; }
        public SemVersion OriginatesFromVersion { get; set; }

        public string VersionDescription { get; set; }

        public string FirmwarePath { get; set; }

        /// <summary>
        /// Numbers, dates and version objects are copied as they are, while the group, standard
        /// unit, unit type group, unit type and component lists are rebuilt from clones of each
        /// item.
        /// </summary>
        public object Clone()
        {
            // As in FromXml, Created and Published are assigned before LastUpdated and
            // PublicationDate, so the original values win over what their setters write. The
            // cloned group list replaces the default group created by the clone's constructor.
            var clone = new Firmware
            {
                Major = Major,
                Minor = Minor,
                Patch = Patch,
                Created = Created,
                LastUpdated = LastUpdated,
                Published = Published,
                PublicationDate = PublicationDate,
                StudioVersion = StudioVersion,
                OriginatesFromVersion = OriginatesFromVersion,
                ComponentGroups = ComponentGroups.Select(cg => (ComponentInfoGroup) cg.Clone()).ToList(),
                StandardUnits = StandardUnits.Select(su => (StandardUnit)su.Clone()).ToList(),
                UnitTypeGroups = UnitTypeGroups.Select(utg => (UnitTypeGroup)utg.Clone()).ToList(),
                FormatVersion = FormatVersion,                
                VersionDescription = VersionDescription
            };

            // Unit types are cloned after the clone exists, so each copy's Firmware points at the
            // clone rather than the original.
            clone.UnitTypes = GetClonedUnitTypes(clone);

            // Group ids must be unique here, because ToDictionary throws on a duplicate key.
            var componentGroupLookup = clone.ComponentGroups.ToDictionary(cg => cg.Id);
            
            // Each component clone resolves its group ids through this lookup, so it references
            // the cloned groups; an id with no cloned group makes the indexer throw
            // KeyNotFoundException.
            clone.Components = Components.Select(c => (ComponentInfo) c.Clone(gid => componentGroupLookup[gid])).ToList();
            return clone;
        }

        private List<UnitType> GetClonedUnitTypes(Firmware firmware)
        {
            return UnitTypes.Select(ut =>
            {
                var cloneUt = (UnitType) ut.Clone();
                cloneUt.Firmware = firmware;
                return cloneUt;
            }).ToList();
        }
        #endregion
        #region IComparable<Firmware> Members

        /// <summary>
        /// Returns the difference of the first part that differs, e.g. 1.2.5 against 1.3.0 gives 2
        /// - 3 = -1; equal versions give 0.
        /// </summary>
        public int CompareTo(Firmware other)
        {
            if (Major == other.Major)
            {
                if (Minor == other.Minor)
                {
                    return Patch - other.Patch;
                }

                return Minor - other.Minor;
            }

            return Major - other.Major;
        }
        #endregion

        #region IComparable Members

        /// <summary>
        /// Delegates to the typed overload after an as cast.
        /// </summary>
        public int CompareTo(object obj)
        {
            return CompareTo(obj as Firmware);
        }
        #endregion
    }
}
