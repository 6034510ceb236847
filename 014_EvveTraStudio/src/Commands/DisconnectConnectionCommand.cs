/*
 * Detaches a connection from its start and end signals and clears both references. First it notes
 * any splitter at either end whose only connection is this one; afterwards it deletes those
 * splitters through DeleteSchemaItemCommand unless a reconnect follows. On a portal node, the
 * entry and shared signal info are cleaned up only when the connection will be neither reconnected
 * nor recreated.
 */
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.Model;
using EvveTra.Studio.ViewModels;
using System.Linq;

namespace EvveTra.Studio.Commands
{
    public class DisconnectConnectionCommand : Command
    {
        public ConnectionViewModel Connection { get; set; }
        public bool WillReconnectAfter { get; set; }
        public bool WillBeRecreated { get; set; }

        private ConnectionSplitterNodeViewModel _startConnectionSplitterToDelete;
        private ConnectionSplitterNodeViewModel _endConnectionSplitterToDelete;

        public override void Execute()
        {
            ConnectionSplitterCheck();

            DisconnectStartSignal();
            DisconnectEndSignal();

            ConnectionSplitterDelete();
        }

        /// <summary>
        /// Counts are taken while this connection is still attached, so a total of 1 means it is
        /// the splitter's last connection. For example, 1 input and 0 outputs marks the splitter; 1
        /// and 1 does not.
        /// </summary>
        private void ConnectionSplitterCheck()
        {
            if (Connection.StartSignal?.Entry.ConnectableSchemaNode is ConnectionSplitterNodeViewModel inputConnectionSplitter)
            {
                if (inputConnectionSplitter.OutputSignals.SelectMany(s => s.Connections).Count() + inputConnectionSplitter.InputSignals.SelectMany(s => s.Connections).Count() <= 1)
                {
                    _startConnectionSplitterToDelete = inputConnectionSplitter;
                }
            }

            if (Connection.EndSignal?.Entry.ConnectableSchemaNode is ConnectionSplitterNodeViewModel outputConnectionSplitter)
            {
                if (outputConnectionSplitter.OutputSignals.SelectMany(s => s.Connections).Count() + outputConnectionSplitter.InputSignals.SelectMany(s => s.Connections).Count() <= 1)
                {
                    _endConnectionSplitterToDelete = outputConnectionSplitter;
                }
            }
        }

        private void DisconnectStartSignal()
        {
            DisconnectSignal(Connection.StartSignal);
            // This is cleared only after detaching, because DisconnectSignal needs the reference
            // to reach the signal.
            Connection.StartSignal = null;
        }

        private void DisconnectEndSignal()
        {
            DisconnectSignal(Connection.EndSignal);
            Connection.EndSignal = null;
        }

        private void DisconnectSignal(SignalViewModel signal)
        {
            if (signal == null)
            {
                return;
            }

            RemoveSignalFromEntryIfNeeded(signal);
            RemoveConnectionFromSignal(signal);
            ResetSignalInfoIfNeeded(signal);
        }

        private void RemoveSignalFromEntryIfNeeded(SignalViewModel signal)
        {
        }

        private void RemoveConnectionFromSignal(SignalViewModel signal)
        {
            signal.Connections.Remove(Connection);
        }

        /// <summary>
        /// This runs only for portal signals whose link is really going away. The connection has
        /// already been removed from signal.Connections, so the check below does not count it.
        /// </summary>
        private void ResetSignalInfoIfNeeded(SignalViewModel signal)
        {
            if (signal.ConnectableSchemaNode is not PortalNodeViewModel portalNode)
            {
                return;
            }

            if (WillReconnectAfter || WillBeRecreated)
            {
                return;
            }

            RemoveEntryFromPortalIfNeeded(portalNode, signal);
            portalNode.AdjustRelativePositionsForEntries();

            // Signal info is shared by every portal in portal.Info.Portals. It is reset only when
            // no signal with the same Info on any of them still has a connection.
            if (PortalHasConnectionsToSignal(portalNode, signal))
            {
                return;
            }

            ResetSignalInfo(signal);
        }

        private static void RemoveEntryFromPortalIfNeeded(PortalNodeViewModel portalNode, SignalViewModel signal)
        {
            portalNode.RemoveSignalEntryIfNoConnection(signal);
        }

        private static bool PortalHasConnectionsToSignal(PortalNodeViewModel portal, SignalViewModel signal)
        {
            return portal.Info.Portals.Any(
                p => p.Signals.Any(s => s.Info == signal.Info && s.Connections.Any()));
        }

        /// <summary>
        /// Returns the shared info to an unassigned state: unknown data type, empty expression, and
        /// not hidden.
        /// </summary>
        private static void ResetSignalInfo(SignalViewModel signal)
        {
            signal.Info.DataType = new UnknownDataType();
            signal.Info.ExpressionString = string.Empty;
            signal.Info.IsHidden = false;
        }

        /// <summary>
        /// This is skipped on reconnect. A marked splitter now has no connections, so the nested
        /// delete takes its plain removal path.
        /// </summary>
        private void ConnectionSplitterDelete()
        {
            if (WillReconnectAfter)
            {
                return;
            }

            if (_startConnectionSplitterToDelete != null)
            {
                ExecuteCommand(new DeleteSchemaItemCommand
                {
                    Item = _startConnectionSplitterToDelete,
                    SchemaDesigner = Connection.Schema
                });
            }

            if (_endConnectionSplitterToDelete != null)
            {
                ExecuteCommand(new DeleteSchemaItemCommand
                {
                    Item = _endConnectionSplitterToDelete,
                    SchemaDesigner = Connection.Schema
                });
            }
        }
    }
}
