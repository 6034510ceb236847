/*
 * Tracks one unit's firmware upgrade: its addresses, read through UnitInformation, plus its
 * product code, current step, progress, last program type and a failure counter.
 */
using EvveTra.Can.Nmea2000.Pgns.EvveTra.Bootloading;

namespace EvveTra.Switching.Services.Firmware;

public class FirmwareUpgradeState
{
    public int NmeaDestinationAddress => UnitInformation.NmeaAddress;
    public byte EvvetraDestinationId => UnitInformation.EvveTraId;
    public byte ProducCode { get; }
    public FirmwareUpgradeUnitInfo UnitInformation { get; set; }
    /// <summary>
    /// The fourth increment marks failure; counts 0 to 3 still count as active.
    /// </summary>
    public bool Failed => FailCount > 3;
    public FirmwareUpgradeStep Step { get; set; }
    public int StepProgress { get; set; }
    public ProgramType LastReceivedProgramType { get; set; }

    public int FailCount { get; private set; }

    public void IncrementFailCount()
    {
        FailCount++;
    }

    /// <summary>
    /// Sets the counter to 99 so the unit fails at once, whatever the count was; ResetFailCount
    /// makes it active again.
    /// </summary>
    public void ForceFail()
    {
        FailCount = 99;
    }
    
    public void ResetFailCount()
    {
        FailCount = 0;
    }

    public FirmwareUpgradeState(FirmwareUpgradeUnitInfo unitFirmwareInformation, byte unitTypeId)
    {
        UnitInformation = unitFirmwareInformation;
        ProducCode = unitTypeId;
    }

    public override string ToString()
    {
        return $"EvveTra Id: {EvvetraDestinationId}, NMEA Address {NmeaDestinationAddress}, ProductCode {ProducCode}, Step {Step}, FailCount {FailCount}";
    }
}
