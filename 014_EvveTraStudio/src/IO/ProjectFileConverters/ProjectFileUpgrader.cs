/*
 * Upgrades a project XML document to the newest format. It finds each IProjectFileConverter in the
 * converter interface's assembly by reflection and runs, in version order, those whose target
 * version is above the document's formatVersion. The current version is the highest ToVersion
 * among the converters, computed once and cached in a static field shared by every instance and by
 * the static CurrentVersion property. A missing or unparseable formatVersion counts as 0.0.0, so
 * every converter runs. When any converter ran, the root's formatVersion is set to the current
 * version and a message is added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using EvveTra.Infrastructure.Xml;
using Semver;

namespace EvveTra.Studio.IO.ProjectFileConverters
{
    public class ProjectFileUpgrader : IProjectFileUpgrader
    {
        private static SemVersion _currenVersion;

        public static SemVersion CurrentVersion
        {
            get
            {
                // Builds a throwaway instance only to fill the shared cache.
                if (_currenVersion == null)
                {
                    var projectFileUpgrader = new ProjectFileUpgrader();
                    projectFileUpgrader.GetCurrentVersion();
                }

                return _currenVersion;
            }
        }

        public ProjectFileUpgradeResult Upgrade(XDocument projectContent)
        {
            var projectFormatVersion = GetFormatVersion(projectContent);
            var root = projectContent.Element("project");

            var upgraded = new ProjectFileUpgradeResult();

            // Example: a document at 1.0.0 with converters to 1.0.0 and 2.0.0 runs only the 2.0.0
            // one. The query is lazy, so converters are created again by reflection each time it
            // is enumerated, including in the Any() check below.
            var converters = GetConverters().Where(c => c.ToVersion.CompareSortOrderTo(projectFormatVersion) > 0).OrderBy(c => c.ToVersion, SemVersion.SortOrderComparer);

            foreach (var converter in converters)
            {
                var converterResult = converter.Convert(projectContent);

                projectContent = converterResult.Content;
                upgraded.Messages.AddRange(converterResult.NotificationMessages);
            }

            if (converters.Any())
            {
                root.Attribute("formatVersion").Value = GetCurrentVersion().ToString();
                upgraded.Messages.Add($"Project file upgraded to version {GetCurrentVersion()}");
            }

            upgraded.Content = projectContent;
            return upgraded;
        }

        public SemVersion GetCurrentVersion()
        {
            if (_currenVersion == null)
            {
                _currenVersion = GetConverters().Select(c => c.ToVersion).Max(SemVersion.SortOrderComparer);
            }

            return _currenVersion;
        }

        public static IEnumerable<IProjectFileConverter> GetConverters()
        {
            var interfaceType = typeof(IProjectFileConverter);
            var converterAssembly = typeof(IProjectFileConverter).Assembly;

            var to1Converters = converterAssembly.GetTypes()
                .Where(x => interfaceType.IsAssignableFrom(x) && !x.IsInterface && !x.IsAbstract)
                .Select(x => (IProjectFileConverter)Activator.CreateInstance(x));

            return to1Converters;
        }

        private static SemVersion GetFormatVersion(XDocument projectContent)
        {
            var root = projectContent.Element("project");
            var versionString = root.GetAttributeValue<string>("formatVersion");

            if (!SemVersion.TryParse(versionString, SemVersionStyles.Any, out var projectFormatVersion) || projectFormatVersion == null)
            {
                projectFormatVersion = new SemVersion(0, 0, 0);
            }
            return projectFormatVersion;
        }
    }
}
