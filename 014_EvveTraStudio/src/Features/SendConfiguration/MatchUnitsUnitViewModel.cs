/*
 * Exposes a unit's name, address, serial and master role for display. It also carries two flags,
 * AllowMatch and ExcludedFromMatch, that drive the matching view.
 */
using System.Text;
using EvveTra.Studio.Infrastructure;
using EvveTra.Studio.Model;
using CommonRes = EvveTra.Studio.ViewModels.Resources.CommonRes;

namespace EvveTra.Studio.Features.SendConfiguration
{
    /// <summary>
    /// Wraps a Unit for matching. EvveTraAddress and SerialNumber write straight into the wrapped
    /// Unit, so changes here change the Unit itself.
    /// </summary>
    public class MatchUnitsUnitViewModel : InfrastructureViewModel
    {
        private bool _excludedFromMatch;
        private bool _allowMatch;

        public string Name
        {
            get { return Unit.Name; }
        }

        public byte EvveTraAddress
        {
            // The address is the unit's Id; an equal value is ignored and raises no notifications.
            get { return Unit.Id; }
            set
            {
                if (Unit.Id == value)
                {
                    return;
                }

                Unit.Id = value;
                RaisePropertyChanged(() => EvveTraAddress);
                // DisplayText includes the address, so it is re-announced whenever the address
                // changes.
                RaisePropertyChanged(() => DisplayText);
            }
        }

        public string DisplayText
        {
            get
            {
                // The result is the name, then the address in parentheses, then an optional role.
                // For example, a unit with address 5 and no master flag gives "Name (5)".
                StringBuilder displayText = new StringBuilder();
                displayText.Append(Name);
                displayText.Append(' ');
                displayText.Append('(');
                displayText.Append(EvveTraAddress);

                // The source decides which flags are read, system or project. Within each, the
                // stand-alone master flag wins over the plain master flag, so at most one role is
                // appended.
                if (Source == UnitSourceType.System)
                {
                    if (Unit.IsSystemStandAloneMaster)
                    {
                        displayText.Append(", ");
                        displayText.Append(CommonRes.StandAloneMaster);
                    }
                    else if (Unit.IsSystemMaster)
                    {
                        displayText.Append(", ");
                        displayText.Append(CommonRes.Master);
                    }
                }
                else
                {
                    if (Unit.IsProjectStandAloneMaster)
                    {
                        displayText.Append(", ");
                        displayText.Append(CommonRes.StandAloneMaster);
                    }
                    else if (Unit.IsProjectMaster)
                    {
                        displayText.Append(", ");
                        displayText.Append(CommonRes.Master);
                    }
                }
                displayText.Append(')');

                return displayText.ToString();
            }
        }

        public bool ExcludedFromMatch
        {
            get { return _excludedFromMatch; }
            set
            {
                if (_excludedFromMatch == value)
                {
                    return;
                }
                _excludedFromMatch = value;
                RaisePropertyChanged(() => ExcludedFromMatch);
            }
        }

        public bool AllowMatch
        {
            get { return _allowMatch; }
            set { Set(() => AllowMatch, ref _allowMatch, value); }
        }

        public uint SerialNumber
        {
            get { return Unit.Serial; }
            // Unlike the address, the serial is not part of DisplayText, so only SerialNumber is
            // announced.
            set { if (Unit.Serial == value) return; Unit.Serial = value; RaisePropertyChanged(() => SerialNumber); }
        }

        /// <summary>
        /// A plain flag with no change notification, so bound views do not update when it is set.
        /// </summary>
        public bool OverwriteSerialNumber { get; set; }
        public Unit Unit { get; }
        public UnitSourceType Source { get; private set; }

        public MatchUnitsUnitViewModel(Unit unit, UnitSourceType source)
        {
            Unit = unit;
            Source = source;
        }

        /// <summary>
        /// Compatibility is decided entirely by the wrapped units.
        /// </summary>
        public bool IsCompatibleWith(MatchUnitsUnitViewModel unit)
        {
            return Unit.IsCompatibleWith(unit.Unit);
        }
    }
}
