/*
 * Lists the units whose bus IDs are to be written and gives the ID the service sends as its source
 * (254 unless set). It also sets whether a failed unit stops the run.
 */
using System.Collections.Generic;

namespace EvveTra.Switching.Services.EvveTraId;

public class EvveTraIdConfiguratorParameters
{
    public byte ServiceEvveTraId { get; set; } = 254;

    public bool ContinueOnError { get; set; }
    
    public IList<EvveTraIdUnitSetting> UnitsToConfigure { get; set; } = new List<EvveTraIdUnitSetting>();

    /// <summary>
    /// Duplicates aren't checked, so a unit added twice is written twice.
    /// </summary>
    public void AddUnit(byte newEvveTraId, uint serialNumber, byte typeId, byte nmeaAdress)
    {
        UnitsToConfigure.Add(new EvveTraIdUnitSetting
        {
            SerialNumber = serialNumber,
            EvveTraId = newEvveTraId,
            NmeaAddress = nmeaAdress,
            TypeId = typeId
        });
    }
}
