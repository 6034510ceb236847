/*
 * Carries a standard unit, its firmware and a FirmwareExportService, the same three references
 * that UpdateStandardUnitRequest starts with.
 */
using EvveTra.Studio.Services;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Features.ProjectExplorer
{
    public class EditStandardUnitData
    {
        public StandardUnitViewModel StandardUnit { get; set; }
        public FirmwareViewModel Firmware { get; set; }
        public FirmwareExportService FirmwareExportService { get; set; }
    }
}
