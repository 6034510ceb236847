/*
 * Describes an update to a standard unit. It holds the unit as it was, its firmware, an export
 * service, a PersistChanges flag and the edited values in UpdateStandardUnitInfo.
 */
using System.Collections.ObjectModel;
using EvveTra.Studio.Services;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Features.ProjectExplorer
{
    public class UpdateStandardUnitRequest
    {
        public StandardUnitViewModel OriginalStandardUnit { get; set; }
        public FirmwareViewModel Firmware { get; set; }
        public FirmwareExportService FirmwareExportService { get; set; }
        public bool PersistChanges { get; set; }

        public StandardUnitInfo UpdateStandardUnitInfo { get; set; }

        public class StandardUnitInfo
        {
            public int VariantNumber { get; set; }
            public string ArticleNumber { get; set; }
            public string ModelName { get; set; }
            public string UnitName { get; set; }
            public bool AddableInProjects { get; set; }
            /// <summary>
            /// ObservableCollection raises collection-changed notifications, so bindings see
            /// settings being added or removed. Edits to a setting's own properties raise no
            /// notification, because they are plain auto-properties.
            /// </summary>
            public ObservableCollection<HardwareMatchSetting> HardwareMatchSettings { get; set; }
        }

        public class HardwareMatchSetting
        {
            public int HardwareTypeId { get; set; }
            public string Name { get; set; }
            public bool ExcludeInMatch { get; set; }
        }
    }
}
