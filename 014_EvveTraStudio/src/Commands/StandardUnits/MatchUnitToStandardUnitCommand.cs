/*
 * Picks the standard unit of a firmware that fits one unit and attaches it to the unit's model. A
 * unit with a variant number is first matched to the standard unit that number names. If that unit
 * is missing or does not fit, the first fitting standard unit of the same unit type is taken. The
 * variant number and model name stored on the unit are rewritten only when the caller asks, or
 * when the referenced standard unit was missing.
 */
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.Model;
using EvveTra.Studio.Queries.StandardUnits;
using EvveTra.Studio.ViewModels;
using System.Linq;

namespace EvveTra.Studio.Commands.StandardUnits
{
    public class MatchUnitToStandardUnitCommand : Command<MatchUnitToStandardUnitCommandResult>
    {
        /// <summary>
        /// Stays null until a fitting standard unit is found. A null value at the end clears the
        /// unit's standard unit.
        /// </summary>
        StandardUnit _matchingStandardUnit;

        public MatchUnitToStandardUnitRequest Request { get; set; }

        public override void Execute()
        {
            Result = new MatchUnitToStandardUnitCommandResult();

            // Runs before SetStandardUnit, which may overwrite the stored model name.
            SetOldModelName();
            GetMatchingStandardUnit();
            SetStandardUnit();
        }

        void SetOldModelName()
        {
            Result.OldModelName = Request.Unit.StandardUnitModelName;
        }

        void GetMatchingStandardUnit()
        {
            if (Request.Unit.StandardUnitVariantNumber != null)
            {
                MatchReferencedStandardUnit();
            }

            // Also covers a referenced standard unit that exists but fails the match query; the
            // firmware-wide search then takes over.
            if (_matchingStandardUnit is null)
            {
                _matchingStandardUnit = GetMatchingStandardUnitFromFirmware();
            }
        }

        private void MatchReferencedStandardUnit()
        {
            var referencedStandardUnit = GetReferencedStandardUnit();

            if (referencedStandardUnit is null)
            {
                Result.ReferencedStandardUnitNotFound = true;
            }
            else
            {
                if (IsStandardUnitAMatch(referencedStandardUnit))
                {
                    _matchingStandardUnit = referencedStandardUnit.Model;
                }
            }
        }

        private StandardUnitViewModel GetReferencedStandardUnit()
        {
            // SingleOrDefault throws if two standard units share both the unit type and the
            // variant number.
            return Request.Firmware.StandardUnits.SingleOrDefault(x => x.UnitType.Id == Request.Unit.UnitType.Id
                                                                        && x.VariantNumber == Request.Unit.StandardUnitVariantNumber.Value);
        }

        StandardUnit GetMatchingStandardUnitFromFirmware(int? variantNumber = null)
        {
            // With no variant number given, any variant of the unit's type qualifies. The first
            // one that passes the match query, in firmware order, wins.
            return Request.Firmware.StandardUnits.FirstOrDefault(x => (variantNumber == null || x.VariantNumber == variantNumber)
                                                                     && x.UnitType.Id == Request.Unit.UnitType.Id
                                                                     && IsStandardUnitAMatch(x))?.Model;
        }

        bool IsStandardUnitAMatch(StandardUnitViewModel standardUnit)
        {
            var query = new StandardUnitMatchesUnitQuery
            {
                Request = new StandardUnitMatchesUnitRequest
                {
                    StandardUnit = standardUnit,
                    Unit = Request.Unit
                }
            };

            var result = Query(query);

            return result.StandardUnitMatchesUnit;
        }

        void SetStandardUnit()
        {
            // Set on every run, even to null, so a unit with no fitting standard unit loses its
            // previous one.
            Request.Unit.Model.StandardUnit = _matchingStandardUnit;

            if (Request.UpdateStandardUnitReference || Result.ReferencedStandardUnitNotFound)
            {
                // When no match was found, a rewrite stores null for both the variant number and
                // the model name.
                Request.Unit.Model.StandardUnitVariantNumber = _matchingStandardUnit?.VariantNumber;
                Request.Unit.Model.StandardUnitModelName = _matchingStandardUnit?.ModelName;
            }
        }
    }

    public class MatchUnitToStandardUnitRequest
    {
        public UnitViewModel Unit { get; set; }
        public FirmwareViewModel Firmware { get; set; }
        public bool UpdateStandardUnitReference { get; set; }
    }

    public class MatchUnitToStandardUnitCommandResult
    {
        public bool ReferencedStandardUnitNotFound { get; set; }
        public string OldModelName { get; set; }
    }
}
