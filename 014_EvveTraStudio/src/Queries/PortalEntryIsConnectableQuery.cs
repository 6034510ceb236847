/*
 * Decides whether a portal entry may take another connection for a signal. Output entries are
 * accepted at once. For any other entry the result is true only when no portal in PortalInfo,
 * apart from NodeToIgnore, has an input signal for SignalInfo that already has a connection.
 * Unless OnlySearchSelectedPortal is set, each portal's check also covers the input signals of
 * every portal in its own Info.
 */
using System.Linq;
using EvveTra.Studio.Core.Queries;
using EvveTra.Studio.Model;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Queries
{
    public class PortalEntryIsConnectableQuery : Query<bool>
    {
        public PortalInfoViewModel PortalInfo { get; set; }
        public EntryViewModel Entry { get; set; }
        public SignalInfoViewModel SignalInfo { get; set; }
        public PortalNodeViewModel NodeToIgnore { get; set; }
        public bool OnlySearchSelectedPortal { get; set; }

        public override void Execute()
        {
            //Switches can always be connected to multiple source signals
            if (Entry.Type == SignalType.Output)
            {
                Result = true;
                return;
            }
            // A null NodeToIgnore skips no portal. With no portals, Any is false and the entry
            // counts as connectable.
            Result = !PortalInfo.Portals.Where(x => NodeToIgnore == null || x != NodeToIgnore).Any(IsPortalInputSignalConnected);
        }
        private bool IsPortalInputSignalConnected(PortalNodeViewModel portal)
        {
            // ToList makes a copy, so AddRange below never changes the portal's own collection.
            // Duplicate signals do not change the Any result.
            var inputSignals = portal.InputSignals.ToList();
            if (OnlySearchSelectedPortal == false)
            {
                foreach(var p in portal.Info.Portals)
                {
                    inputSignals.AddRange(p.InputSignals);
                }
            }

            // A signal counts only when its Info is the same SignalInfo and it has at least one
            // connection. Unconnected matching signals leave the entry connectable.
            return inputSignals.Any(x => x.Info == SignalInfo && x.Connections.Any());
        }
    }
}
