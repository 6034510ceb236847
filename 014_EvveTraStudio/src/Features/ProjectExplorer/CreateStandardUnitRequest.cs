/*
 * Input for creating a standard unit: the source unit, the firmware to add it to, the service that
 * saves that firmware, and the new unit's details. The nested info class holds the values entered
 * for it.
 */
using System.Collections.ObjectModel;
using EvveTra.Studio.Services;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Features.ProjectExplorer;

public class CreateStandardUnitRequest
{
    public UnitViewModel Unit { get; set; }

    public FirmwareViewModel Firmware { get; set; }

    public StandardUnitInfo NewStandardUnitInfo { get; set; }

    public FirmwareExportService FirmwareExportService { get; set; }

    public class StandardUnitInfo
    {
        public int VariantNumber { get; set; }

        public string ArticleNumber { get; set; }

        public string ModelName { get; set; }

        public string UnitName { get; set; }

        public bool AddableInProjects { get; set; }

        public ObservableCollection<HardwareMatchSetting> HardwareMatchSettings { get; set; }
    }

    /// <summary>
    /// Only Name is set in the sample data below, so there HardwareTypeId stays 0 and
    /// ExcludeInMatch stays false.
    /// </summary>
    public class HardwareMatchSetting
    {
        public int HardwareTypeId { get; set; }
        public string Name { get; set; }
        public bool ExcludeInMatch { get; set; }
    }
}
