/*
 * Holds the upgrade states for one batch and hands out views of them: the states not yet failed, a
 * snapshot of all, or the one at a given NMEA address.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace EvveTra.Switching.Services.Firmware;

public class FirmwareUpgradeStateCollection : IEnumerable<FirmwareUpgradeState>
{
    private readonly List<FirmwareUpgradeState> _states = new();
    public byte TypeId;
    /// <summary>
    /// A lazy filter, so a state that fails after this is read drops out on the next enumeration.
    /// </summary>
    public IEnumerable<FirmwareUpgradeState> ActiveStates => _states.Where(s => !s.Failed);
        
    public void Add(FirmwareUpgradeState state)
    {
        _states.Add(state);
    }

    public IEnumerable<FirmwareUpgradeState> GetActiveStates()
    {
        return _states.Where(s => !s.Failed);
    }

    public IEnumerable<FirmwareUpgradeState> GetAllStates()
    {
        // Copies into an array, so later Adds don't change the result.
        return _states.ToArray();
    }
    
    public FirmwareUpgradeState GetStateByAddress(int address)
    {
        // Throws InvalidOperationException when no state has that address; among duplicates the
        // first added wins.
        return _states.First(s => s.NmeaDestinationAddress == address);
    }

    public IEnumerator<FirmwareUpgradeState> GetEnumerator()
    {
        return _states.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return _states.GetEnumerator();
    }
}
