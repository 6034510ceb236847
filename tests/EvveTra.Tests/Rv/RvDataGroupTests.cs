using System.Linq;
using EvveTra.Can;
using EvveTra.Can.Messaging;
using EvveTra.Can.Rv;
using EvveTra.Can.Rv.Dgns;
using EvveTra.Can.Rv.Dgns.AasCommand;
using EvveTra.Can.Rv.Dgns.CirculationPump;
using EvveTra.Can.Rv.Dgns.DcSourceStatus;
using EvveTra.Can.Rv.Dgns.LevelingControl;
using EvveTra.Can.Rv.Dgns.Thermostat;
using Xunit;
using TankInstance = EvveTra.Can.Rv.Dgns.TankStatus.Instance;

namespace EvveTra.Tests.Rv
{
    /// <summary>
    /// Each DGN family the RV-C factory registers, decoded from a frame as it comes off the bus
    /// and encoded into the frame a controller sends, both through the factory.
    /// </summary>
    public class RvDataGroupTests
    {
        private readonly RvCanParameterGroupFactory _factory = new RvCanParameterGroupFactory();

        [Fact]
        public void TankStatusIsDecodedAndEncoded()
        {
            // Grey waste tank at 3/8, 291 of 400 from node 0x42 at priority 6.
            var tank = Decode<TankStatusDg>(0x19FFB742, 2, 3, 8, 0x23, 0x01, 0x90, 0x01, 0xFF);
            Assert.Equal((TankInstance.GrayWaste, 3, 8, 291, 400), (tank.Instance, (int)tank.RelativeLevel, (int)tank.Resolution, (int)tank.AbsoluteLevel, (int)tank.TankSize));
            Assert.Equal((0x42, Priority.Six), (tank.SourceAddress, tank.Priority));

            // 600 is 0x0258, sent low byte first as 0x58, 0x02. The first byte 16 is the
            // SecondFreshWater instance.
            var sent = Send<TankStatusDg>(new TankStatusDg { Instance = TankInstance.SecondFreshWater, RelativeLevel = 1, Resolution = 4, AbsoluteLevel = 50, TankSize = 600, SourceAddress = 0x10 },
                new byte[] { 16, 1, 4, 50, 0, 0x58, 0x02, 0xFF });
            Assert.Equal((TankInstance.SecondFreshWater, 600), (sent.Instance, (int)sent.TankSize));
        }

        [Fact]
        public void DcSourceStatusCarriesVoltageAndASignedCurrent()
        {
            // 13.8 V (276 × 0.05 V) and -1.5 A (offset 2 000 000 000 mA) on the house bank.
            var source = Decode<DcSourceStatus1Dg>(0x19FFFD30, 1, 120, 0x14, 0x01, 0x24, 0x8E, 0x35, 0x77);
            Assert.Equal((Instance.MainHouseBatteryBank, DevicePriority.BatterySocDevice, 13.8, -1.5), (source.Instance, source.DevicePriority, source.DcVoltage, source.DcCurrent));

            // 12.5 V / 0.05 = 250 = 0xFA, 0x00. For 20 A, 2 000 000 000 + 20 000 mA = 0x7735E220,
            // which gives 20 E2 35 77.
            var sent = Send<DcSourceStatus1Dg>(new DcSourceStatus1Dg { Instance = Instance.ChassisStartBattery, DevicePriority = DevicePriority.Charger, DcVoltage = 12.5, DcCurrent = 20 },
                new byte[] { 2, 80, 0xFA, 0x00, 0x20, 0xE2, 0x35, 0x77 });
            Assert.Equal((12.5, 20.0), (sent.DcVoltage, sent.DcCurrent));
        }

        [Fact]
        public void ThermostatStatusPacksModesAndSetpoints()
        {
            // Heat, fan on, 50 % fan speed, heat 21.5 °C and cool 25 °C (0.03125 °C per bit, -273).
            var thermostat = Decode<ThermostatStatus1Dg>(0x19FFE201, 1, 0x12, 100, 0xD0, 0x24, 0x40, 0x25, 0xFF);
            Assert.Equal((OperatingMode.Heat, FanMode.ManualOn, ScheduleMode.Disabled, 50.0, 21.5, 25.0),
                (thermostat.OperatingMode, thermostat.FanMode, thermostat.ScheduleMode, thermostat.FanSpeed, thermostat.SetpointTemperatureHeat, thermostat.SetpointTemperatureCool));

            // 18 °C gives 291 × 32 = 0x2460, and 24.5 °C gives 0x2530. A fan speed of 100 % is 200
            // counts. AutoHeatCool with fan Auto and no schedule packs into 0x03.
            var sent = Send<ThermostatStatus1Dg>(new ThermostatStatus1Dg { Instance = 2, OperatingMode = OperatingMode.AutoHeatCool, FanMode = FanMode.Auto, FanSpeed = 100, SetpointTemperatureHeat = 18, SetpointTemperatureCool = 24.5 },
                new byte[] { 2, 0x03, 200, 0x60, 0x24, 0x30, 0x25, 0xFF });
            Assert.Equal((18.0, 24.5), (sent.SetpointTemperatureHeat, sent.SetpointTemperatureCool));
        }

        [Fact]
        public void LevelingCommandAndStatusKeepEveryLegInItsSlot()
        {
            // Manual hydraulic leveling: extend left front, retract right rear, extend the tongue.
            var command = new LevelingControlCommandDg
            {
                OperatingMode = LevelingStatusOperationMode.ManualHydraulicLeveling,
                JackExtendOrAirSpringFillLeftFront = 1,
                JackRetractOrAirSpringDumpRightRear = 1,
                JackExtendTongue = 1,
            };
            // A leg written into a neighbouring slot would change 0x41 or 0xF4, so these bytes pin
            // the position of every field.
            var sent = Send<LevelingControlCommandDg>(command, new byte[] { 7, 0x00, 0x41, 0x00, 0xF4, 0xFF, 0xFF, 0xFF });
            Assert.Equal((1, 1, 1, 0, 0), (sent.JackExtendOrAirSpringFillLeftFront, sent.JackRetractOrAirSpringDumpRightRear, sent.JackExtendTongue, sent.JackRetractOrAirSpringDumpLeftFront, sent.JackRetractTongue));
            // A leveling command is sent at priority Three, not at the default six of a status
            // group.
            Assert.Equal(Priority.Three, sent.Priority);

            // The controller answers: right front extending, park brake set, low voltage.
            var status = Decode<LevelingControlStatusDg>(0x0DFFED50, 7, 0x01, 0x04, 0x40, 0x00, 0x00, 0x00, 0x11);
            Assert.Equal((LevelingStatusOperationMode.ManualHydraulicLeveling, AutomaticJackStabilizationStatus.InProcess, LevelingSystemMasterWarning.NoWarning, ExcessiveSlopeFinalWarning.Warning),
                (status.OperatingMode, status.AutomaticJackStabilizationStatus, status.LevelingSystemMasterWarning, status.ExcessiveSlopeFinalWarning));
            Assert.Equal((JackLevelingControl.On, JackLevelingControl.Off, 1, 1), (status.JackExtendingOrAirSpringFillingRightFront, status.JackExtendingOrAirSpringFillingLeftFront, (int)status.ParkBreak, (int)status.LowVoltage));
            // Encoding the decoded status must give back the received bytes bit for bit, including
            // the unused ones.
            Assert.Equal(new byte[] { 7, 0x01, 0x04, 0x40, 0x00, 0x00, 0x00, 0x11 }, status.GetData());
        }

        [Fact]
        public void CirculationPumpCommandAndStatus()
        {
            // A forced test run (0x05) reaches the pump as 0x05.
            var command = Send<CirculationPumpCommandDg>(new CirculationPumpCommandDg { Instance = 3, OutputMode = OutputMode.TestForcedOn },
                new byte[] { 3, 0x05, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF });
            Assert.Equal(OutputMode.TestForcedOn, command.OutputMode);

            // Pump 3 forced on with an overcurrent and a temperature warning.
            var status = Decode<CirculationPumpStatusDg>(0x19FE9721, 3, 0x05, 0xD1, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF);
            Assert.Equal((OutputStatus.TestForcedOn, PumpOvercurrentStatus.OvercurrentDetected, PumpUndercurrentStatus.NoUndercurrentDetected, PumpTemperatureStatus.TemperatureWarning),
                (status.OutputStatus, status.PumpOvercurrentStatus, status.PumpUndercurrentStatus, status.PumpTemperatureStatus));
            // The status re-encodes to exactly the frame it was decoded from.
            Assert.Equal(new byte[] { 3, 0x05, 0xD1, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF }, status.GetData());
        }

        [Fact]
        public void AasCommandPacksModesIntoTheFirstByte()
        {
            // Operating mode, mode and bit 8 all share the first byte, 0x89 here, while the sensor
            // mode and the tag axle position each keep their own byte.
            var sent = Send<AasCommandDg>(new AasCommandDg { AASOperatingMode = AasOperationMode.On, AASMode = AasMode.Reset, RalleLioSpecial_Bit8 = 1, LeftFrontSensorMode = 2, TagAxlePosition = 9 },
                new byte[] { 0x89, 2, 0, 0, 0, 9, 0, 0 });
            Assert.Equal((AasOperationMode.On, AasMode.Reset, 1, 2, 9), (sent.AASOperatingMode, sent.AASMode, (int)sent.RalleLioSpecial_Bit8, (int)sent.LeftFrontSensorMode, (int)sent.TagAxlePosition));
            Assert.Equal(Priority.Third, sent.Priority);

            // 0x04 in the first byte decodes to Off, Fly and bit 8 clear.
            var received = Decode<AasCommandDg>(0x0DFFF120, 0x04, 0, 0, 0, 0, 0, 0, 0);
            Assert.Equal((AasOperationMode.Off, AasMode.Fly, 0), (received.AASOperatingMode, received.AASMode, (int)received.RalleLioSpecial_Bit8));
        }

        [Fact]
        public void AGlobalOnlyGroupOnPageZeroKeepsItsLowByte()
        {
            // DGN-high 0xFF is a broadcast-only group, so its low byte is part of the DGN.
            var id = _factory.CreateIdentifier(0x18FF1042, true);
            Assert.Equal((0xFF10, 255), (id.Pgn, id.DestinationAddress));
        }

        private T Decode<T>(int id, params byte[] data) where T : DataGroupBase
        {
            // RV-C frames use 29-bit identifiers, so every frame is built as extended.
            return Assert.IsType<T>(_factory.Create(new CanFrame(id, data, true)));
        }

        /// <summary>
        /// Encodes the group into the frame it is sent as, checks its data, and decodes that frame
        /// again through the factory.
        /// </summary>
        private T Send<T>(DataGroupBase dataGroup, byte[] expectedData) where T : DataGroupBase
        {
            // Each group tested here must fit one 8-byte frame.
            var frame = Assert.Single(dataGroup.GetCanFrames());
            Assert.Equal(expectedData, frame.Data);
            var id = _factory.CreateIdentifier(frame.Id, frame.IsExtended);
            // The identifier is parsed back on its own first, so a wrong DGN or source is reported
            // apart from a wrong payload.
            Assert.Equal((dataGroup.Pgn, dataGroup.SourceAddress), (id.Pgn, id.SourceAddress));
            return Decode<T>(frame.Id, frame.Data);
        }
    }
}
