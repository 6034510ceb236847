/*
 * Decides whether a unit must be bootloaded on its own, based on the CAN adapter type and the
 * unit's type id. The handler returns true for two adapter and type combinations, and false for
 * every other pairing.
 */
using EvveTra.Can.ComPort;
using EvveTra.Can.Hid;
using EvveTra.Communication;
using EvveTra.Studio.Core.Queries;
using EvveTra.Studio.Model;

namespace EvveTra.Studio.Features.UpgradeFirmware
{
    public class UnitBootloadSettingsQuery
    {
        public Unit Unit { get; set; }

        public UnitBootloadSettingsQuery(Unit unit)
        {
            Unit = unit;
        }
    }

    public class UnitBootloadSettingsQueryHandler : Query<UnitBootloadSettings>
    {
        private UnitBootloadSettingsQuery _query;
        private Communicator _communicator;

        public UnitBootloadSettingsQueryHandler(UnitBootloadSettingsQuery query, Communicator communicator)
        {
            _query = query;
            _communicator = communicator;
        }

        public override void Execute()
        {
            // The 4-slot relay and 6-slot PWM units both do not support bootloading over the hub, so they
            // have to be bootloaded directly using the unit's unique connection type (HID or COM port)

            if (_communicator.CanAdapter is McuHidCanAdapter)
            {
                // On an HID adapter, the four-relay unit and the six-channel PWM LED driver are
                // the only types that need isolated bootloading.
                if (_query.Unit.UnitType.Id == (byte)SchemaUnitTypes.FourRelayUnit || _query.Unit.UnitType.Id == (byte)SchemaUnitTypes.SixChannelPwmLedDriver)
                {
                    Result = new UnitBootloadSettings()
                    {
                        RequiresIsolatedBootloading = true
                    };

                    return;
                }
            }

            if (_communicator.CanAdapter is ComPortCanAdapter)
            {
                // On a COM port adapter, isolation applies only to the Ecom422 and Ecom232 types.
                if (_query.Unit.UnitType.Id == (byte)SchemaUnitTypes.Ecom422 || _query.Unit.UnitType.Id == (byte)SchemaUnitTypes.Ecom232)
                {
                    Result = new UnitBootloadSettings()
                    {
                        RequiresIsolatedBootloading = true
                    };

                    return;
                }
            }

            // Every other combination falls through to false. This includes an Ecom type on an HID
            // adapter and a relay or PWM unit on a COM port adapter.
            Result = new UnitBootloadSettings()
            {
                RequiresIsolatedBootloading = false
            };
        }
    }

    public class UnitBootloadSettings
    {
        public bool RequiresIsolatedBootloading { get; set; }
    }
}
