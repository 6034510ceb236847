/*
 * Subclass of EditStandardUnitModel whose constructor fills UpdateRequest with fixed sample
 * values. This gives a populated model without any firmware, export service or original unit
 * behind it. The base constructor runs first, so SaveCommand already exists when the sample
 * request is assigned.
 */
using System.Collections.ObjectModel;

namespace EvveTra.Studio.Features.ProjectExplorer
{
    public class MockEditStandardUnitModel : EditStandardUnitModel
    {
        /// <summary>
        /// The base constructor only creates SaveCommand, so UpdateRequest is null until it is
        /// assigned here.
        /// </summary>
        public MockEditStandardUnitModel()
        {
            // Only UpdateStandardUnitInfo is filled. OriginalStandardUnit, Firmware and
            // FirmwareExportService stay null and PersistChanges stays false, so running
            // SaveCommand on this model sends an UpdateStandardUnitCommand whose request has those
            // members unset.
            UpdateRequest = new UpdateStandardUnitRequest
            {
                UpdateStandardUnitInfo = new UpdateStandardUnitRequest.StandardUnitInfo
                {
                    VariantNumber = 123,
                    ArticleNumber = "ABC-123",
                    ModelName = "Testmodellen",
                    UnitName = "Testenheten",
                    AddableInProjects = true,
                    HardwareMatchSettings = new ObservableCollection<UpdateStandardUnitRequest.HardwareMatchSetting>
                    {
                        new UpdateStandardUnitRequest.HardwareMatchSetting
                        {
                            // The list holds fifty settings whose names differ only by a trailing
                            // number from 1 to 50. Each sets only Name, so every setting has
                            // HardwareTypeId 0 and ExcludeInMatch false, and all fifty share the
                            // same id.
                            Name = "Hårdvaruflagga 1"
                        },
                        new UpdateStandardUnitRequest.HardwareMatchSetting
                        {
                            Name = "Hårdvaruflagga 2"
                        },
                        new UpdateStandardUnitRequest.HardwareMatchSetting
                        {
                            Name = "Hårdvaruflagga 3"
                        },
                        new UpdateStandardUnitRequest.HardwareMatchSetting
                        {
                            Name = "Hårdvaruflagga 4"
                        },
                        new UpdateStandardUnitRequest.HardwareMatchSetting
                        {
                            Name = "Hårdvaruflagga 5"
                        },
                        new UpdateStandardUnitRequest.HardwareMatchSetting
                        {
                            Name = "Hårdvaruflagga 6"
                        },
                        new UpdateStandardUnitRequest.HardwareMatchSetting
                        {
                            Name = "Hårdvaruflagga 7"
                        },
                        new UpdateStandardUnitRequest.HardwareMatchSetting
                        {
                            Name = "Hårdvaruflagga 8"
                        },
                        new UpdateStandardUnitRequest.HardwareMatchSetting
                        {
                            Name = "Hårdvaruflagga 9"
                        },
                        new UpdateStandardUnitRequest.HardwareMatchSetting
                        {
                            Name = "Hårdvaruflagga 10"
                        },
                        new UpdateStandardUnitRequest.HardwareMatchSetting
                        {
                            Name = "Hårdvaruflagga 11"
                        },
                        new UpdateStandardUnitRequest.HardwareMatchSetting
                        {
                            Name = "Hårdvaruflagga 12"
                        },
                        new UpdateStandardUnitRequest.HardwareMatchSetting
                        {
                            Name = "Hårdvaruflagga 13"
                        },
                        new UpdateStandardUnitRequest.HardwareMatchSetting
                        {
                            Name = "Hårdvaruflagga 14"
                        },
                        new UpdateStandardUnitRequest.HardwareMatchSetting
                        {
                            Name = "Hårdvaruflagga 15"
                        },
                        new UpdateStandardUnitRequest.HardwareMatchSetting
                        {
                            Name = "Hårdvaruflagga 16"
                        },
                        new UpdateStandardUnitRequest.HardwareMatchSetting
                        {
                            Name = "Hårdvaruflagga 17"
                        },
                        new UpdateStandardUnitRequest.HardwareMatchSetting
                        {
                            Name = "Hårdvaruflagga 18"
                        },
                        new UpdateStandardUnitRequest.HardwareMatchSetting
                        {
                            Name = "Hårdvaruflagga 19"
                        },
                        new UpdateStandardUnitRequest.HardwareMatchSetting
                        {
                            Name = "Hårdvaruflagga 20"
                        },
                        new UpdateStandardUnitRequest.HardwareMatchSetting
                        {
                            Name = "Hårdvaruflagga 21"
                        },
                        new UpdateStandardUnitRequest.HardwareMatchSetting
                        {
                            Name = "Hårdvaruflagga 22"
                        },
                        new UpdateStandardUnitRequest.HardwareMatchSetting
                        {
                            Name = "Hårdvaruflagga 23"
                        },
                        new UpdateStandardUnitRequest.HardwareMatchSetting
                        {
                            Name = "Hårdvaruflagga 24"
                        },
                        new UpdateStandardUnitRequest.HardwareMatchSetting
                        {
                            Name = "Hårdvaruflagga 25"
                        },
                        new UpdateStandardUnitRequest.HardwareMatchSetting
                        {
                            Name = "Hårdvaruflagga 26"
                        },
                        new UpdateStandardUnitRequest.HardwareMatchSetting
                        {
                            Name = "Hårdvaruflagga 27"
                        },
                        new UpdateStandardUnitRequest.HardwareMatchSetting
                        {
                            Name = "Hårdvaruflagga 28"
                        },
                        new UpdateStandardUnitRequest.HardwareMatchSetting
                        {
                            Name = "Hårdvaruflagga 29"
                        },
                        new UpdateStandardUnitRequest.HardwareMatchSetting
                        {
                            Name = "Hårdvaruflagga 30"
                        },
                        new UpdateStandardUnitRequest.HardwareMatchSetting
                        {
                            Name = "Hårdvaruflagga 31"
                        },
                        new UpdateStandardUnitRequest.HardwareMatchSetting
                        {
                            Name = "Hårdvaruflagga 32"
                        },
                        new UpdateStandardUnitRequest.HardwareMatchSetting
                        {
                            Name = "Hårdvaruflagga 33"
                        },
                        new UpdateStandardUnitRequest.HardwareMatchSetting
                        {
                            Name = "Hårdvaruflagga 34"
                        },
                        new UpdateStandardUnitRequest.HardwareMatchSetting
                        {
                            Name = "Hårdvaruflagga 35"
                        },
                        new UpdateStandardUnitRequest.HardwareMatchSetting
                        {
                            Name = "Hårdvaruflagga 36"
                        },
                        new UpdateStandardUnitRequest.HardwareMatchSetting
                        {
                            Name = "Hårdvaruflagga 37"
                        },
                        new UpdateStandardUnitRequest.HardwareMatchSetting
                        {
                            Name = "Hårdvaruflagga 38"
                        },
                        new UpdateStandardUnitRequest.HardwareMatchSetting
                        {
                            Name = "Hårdvaruflagga 39"
                        },
                        new UpdateStandardUnitRequest.HardwareMatchSetting
                        {
                            Name = "Hårdvaruflagga 40"
                        },
                        new UpdateStandardUnitRequest.HardwareMatchSetting
                        {
                            Name = "Hårdvaruflagga 41"
                        },
                        new UpdateStandardUnitRequest.HardwareMatchSetting
                        {
                            Name = "Hårdvaruflagga 42"
                        },
                        new UpdateStandardUnitRequest.HardwareMatchSetting
                        {
                            Name = "Hårdvaruflagga 43"
                        },
                        new UpdateStandardUnitRequest.HardwareMatchSetting
                        {
                            Name = "Hårdvaruflagga 44"
                        },
                        new UpdateStandardUnitRequest.HardwareMatchSetting
                        {
                            Name = "Hårdvaruflagga 45"
                        },
                        new UpdateStandardUnitRequest.HardwareMatchSetting
                        {
                            Name = "Hårdvaruflagga 46"
                        },
                        new UpdateStandardUnitRequest.HardwareMatchSetting
                        {
                            Name = "Hårdvaruflagga 47"
                        },
                        new UpdateStandardUnitRequest.HardwareMatchSetting
                        {
                            Name = "Hårdvaruflagga 48"
                        },
                        new UpdateStandardUnitRequest.HardwareMatchSetting
                        {
                            Name = "Hårdvaruflagga 49"
                        },
                        new UpdateStandardUnitRequest.HardwareMatchSetting
                        {
                            Name = "Hårdvaruflagga 50"
                        },
                    }
                }
            };
        }
    }
}
