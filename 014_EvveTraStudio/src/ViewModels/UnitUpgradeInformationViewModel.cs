/*
 * Describes a firmware upgrade for one unit: its name, the version it runs now, and the version
 * and description of the matching binary in the chosen firmware, each falling back to the NA text
 * when data is missing. These derived values are recomputed on every read, and setting Unit or
 * Firmware calls RefreshInfo so bindings re-read all four.
 */
using System.Linq;
using EvveTra.Studio.Model;
using EvveTra.Studio.ViewModels.Resources;

namespace EvveTra.Studio.ViewModels
{
    public class UnitUpgradeInformationViewModel : ViewModelBase
    {
        private FirmwareUpgradeableUnitViewModel _unit;
        private Firmware _firmware;

        public string UnitName
        {
            get
            {
                if ( Unit == null ) return CommonRes.NA;
                return Unit.Unit.Name;
            }
        }

        public string CurrentVersion
        {
            get
            {
                return this.GetCurrentVersion();
            }
        }

        public string FirmwareVersion
        {
            get
            {
                if ( FirmwareUpgradeFile == null ) return CommonRes.NA;
                return this.FirmwareUpgradeFile.Version;
            }
        }

        public string UpgradeFileDescription
        {
            get
            {
                if ( FirmwareUpgradeFile == null ) return CommonRes.NA;
                return this.FirmwareUpgradeFile.Description;
            }
        }

        public BinaryFileInfo FirmwareUpgradeFile
        {
            get
            {
                return this.GetFirmwareUpgradeFile();
            }
        }

        public FirmwareUpgradeableUnitViewModel Unit
        {
            get
            {
                return _unit;
            }
            set
            {
                // RefreshInfo is called after every assignment, whether or not Set changed the
                // field. The constructor assigns Unit first, so that first refresh still sees
                // Firmware as null and reports NA for the firmware fields.
                Set( () => Unit, ref _unit, value );
                RefreshInfo();
            }
        }

        public Firmware Firmware
        {
            get
            {
                return this._firmware;
            }
            set
            {
                Set( () => Firmware, ref _firmware, value );
                RefreshInfo();
            }
        }

        public UnitUpgradeInformationViewModel( FirmwareUpgradeableUnitViewModel unit, Firmware firmware )
        {
            this.Unit = unit;
            this.Firmware = firmware;
        }

        private void RefreshInfo()
        {
            RaisePropertyChanged( () => UnitName );
            RaisePropertyChanged( () => CurrentVersion );
            RaisePropertyChanged( () => FirmwareVersion );
            RaisePropertyChanged( () => UpgradeFileDescription );
        }

        private BinaryFileInfo GetFirmwareUpgradeFile()
        {
            if ( this.Firmware == null || this.Unit == null ) return null;

            // Matches by unit type Id; SingleOrDefault returns null when nothing matches, which
            // gives NA, and throws if the firmware holds more than one type with that Id.
            UnitType unitType = this.Firmware.UnitTypes.SingleOrDefault( ut => ut.Id == Unit.Unit.UnitType.Id );
            return unitType?.BinaryFileInfo;
        }

        private string GetCurrentVersion()
        {
            if ( Unit == null ) return CommonRes.NA;
            // A unit without a valid user program reports NA rather than its unit type's binary
            // version.
            if ( !Unit.HasValidUserProgram ) return CommonRes.NA;
            return Unit.Unit.UnitType.BinaryFileInfo.Version;
        }
    }
}
