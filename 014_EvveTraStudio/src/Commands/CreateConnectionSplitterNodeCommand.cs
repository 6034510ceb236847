/*
 * Splits a schema connection by inserting a connection splitter node at a given position, or only
 * creates a splitter node when no connection is selected. When splitting, Execute captures the old
 * connection's stroke, breakpoints and end signals and then deletes it. It then calls
 * AddConnection twice to rebuild it as two connections: the original start to the splitter's
 * input, and the splitter's output to the original end. An end attached to a portal node is
 * re-registered on that portal entry, and same-Guid signals there with no Entry are dropped.
 */
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.Features.SchemaHandling;
using EvveTra.Studio.Model;
using EvveTra.Studio.Queries;
using EvveTra.Studio.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace EvveTra.Studio.Commands
{
    using Math = System.Math;
    /// <summary>
    /// SchemaDesigner and Position must be set before Execute, since CreateNode uses both; Result
    /// is the created splitter node.
    /// </summary>
    public class CreateConnectionSplitterNodeCommand : Command<ConnectionSplitterNodeViewModel>
    {
        /// <summary>
        /// Set by CreateNode at the start of Execute; the other methods read it and only work after
        /// that call.
        /// </summary>
        private ConnectionSplitterNodeViewModel _connectionSplitterNode;

        public SchemaDesignerViewModel SchemaDesigner { get; set; }

        /// <summary>
        /// When null, Execute only creates the node and applies DataType.
        /// </summary>
        public ConnectionViewModel SelectedConnection { get; set; }

        public Point Position { get; set; }

        /// <summary>
        /// Optional override: when non-null it is applied last and replaces the data type taken
        /// from the split connection's start signal.
        /// </summary>
        public DataType DataType { get; set; }

        public override void Execute()
        {
            CreateNode();

            if (SelectedConnection != null)
            {
                var stroke = SelectedConnection.Stroke;

                var connectionSegment = Query(new GetConnectionSegmentQuery { ClickPoint = Position, Connection = SelectedConnection });

                IEnumerable<Point> leftSegments = null;
                IEnumerable<Point> rightSegments = null;

                // Skip(1) and Count - 2 leave out the first and last path points, so only the
                // points between them are shared out, and with two or fewer points both lists stay
                // null. The segment index s gives points 1..s to the left and s+1..Count-2 to the
                // right; e.g. 5 points with s = 2 gives left = points 1 and 2, right = point 3.
                if (SelectedConnection.ConnectionPath.Count() > 2)
                {
                    leftSegments = SelectedConnection.ConnectionPath.Skip(1).Take(connectionSegment);
                    rightSegments = SelectedConnection.ConnectionPath.Skip(connectionSegment + 1).Take(SelectedConnection.ConnectionPath.Count - 2 - connectionSegment);
                }

                AlignYPositionIfNeeded(leftSegments, rightSegments);

                var startSignal = SelectedConnection.StartSignal;
                // The splitter takes the start signal's data type, and AddSignalToPortalIfNeeded
                // below is passed that type.
                _connectionSplitterNode.Model.SetDataType(startSignal.Info.DataType);

                // Portal ends are captured before the original connection is deleted and are used
                // afterwards to re-attach the new connections to the same portal entries.
                var startPortalEntry = startSignal.Entry.ConnectableSchemaNode is PortalNodeViewModel ? startSignal.Entry : null;
                var endSignal = SelectedConnection.EndSignal;
                var endPortalEntry = endSignal.Entry.ConnectableSchemaNode is PortalNodeViewModel ? endSignal.Entry : null;
                var startPortal = startSignal.Entry.ConnectableSchemaNode is PortalNodeViewModel ? startSignal.Entry.ConnectableSchemaNode : null;
                var endPortal = endSignal.Entry.ConnectableSchemaNode is PortalNodeViewModel ? endSignal.Entry.ConnectableSchemaNode : null;

                SchemaDesigner.DeleteItem(SelectedConnection, true);

                if (startPortal != null)
                {
                    // For a portal end, the signal used for the new connection is the one returned
                    // by AddSignalToPortalIfNeeded rather than the old one.
                    startSignal = ((PortalNodeViewModel)startPortal).AddSignalToPortalIfNeeded(startSignal.Info, startPortalEntry, _connectionSplitterNode.Model.DataType);
                }

                if (endPortal != null)
                {
                    endSignal = ((PortalNodeViewModel)endPortal).AddSignalToPortalIfNeeded(endSignal.Info, endPortalEntry, _connectionSplitterNode.Model.DataType);
                }

                // Both halves reuse the original stroke; the left half gets the left breakpoints,
                // the right half the right ones.
                AddConnection(startSignal, stroke, leftSegments, true, startPortalEntry);
                AddConnection(endSignal, stroke, rightSegments, false, endPortalEntry);
            }

            if (DataType != null)
            {
                _connectionSplitterNode.Model.SetDataType(DataType);
            }

            Result = _connectionSplitterNode;
        }

        /// <summary>
        /// Moves the splitter up by one unit when both sides meet it at the same Y and the splitter
        /// lies within 1 of that line. Each side's Y is the last left breakpoint (or the start
        /// point) and the first right breakpoint (or the end point). E.g. both 100 with splitter Y
        /// 100.4 gives Y 99; splitter Y 102 is left alone.
        /// </summary>
        private void AlignYPositionIfNeeded(IEnumerable<Point> leftSegments, IEnumerable<Point> rightSegments)
        {
            double startSegmentY = SelectedConnection.StartPoint.Value.Y;
            double endSegmentY = SelectedConnection.EndPoint.Value.Y;

            if (leftSegments != null && leftSegments.Any())
            {
                startSegmentY = leftSegments.Last().Y;
            }

            if (rightSegments != null && rightSegments.Any())
            {
                endSegmentY = rightSegments.First().Y;
            }

            if (endSegmentY == startSegmentY && Math.Abs(startSegmentY - _connectionSplitterNode.Y) < 1)
            {
                _connectionSplitterNode.Y = startSegmentY - 1;
            }
        }

        /// <summary>
        /// Builds one half of the split: start true links signal to the splitter's input signal,
        /// false links the splitter's output signal to signal. Single throws unless that entry
        /// holds exactly one signal. nodeEntry is the portal entry, or null.
        /// </summary>
        private void AddConnection(SignalViewModel signal, Brush stroke, IEnumerable<Point> segments, bool start, EntryViewModel nodeEntry)
        {
            if (nodeEntry != null)
            {
                signal.Entry = nodeEntry;
            }

            var newConnection = ExecuteCommand(new CreateConnectionCommand
            {
                StartSignal = (start ? signal : _connectionSplitterNode.OutputEntry.Signals.Single()),
                EndSignal = (start ? _connectionSplitterNode.InputEntry.Signals.Single() : signal),
                SchemaDesigner = SchemaDesigner,
                Stroke = stroke
            });

            if (segments != null)
            {
                foreach (var point in segments)
                {
                    // The int cast truncates breakpoint coordinates toward zero; e.g. 12.7 becomes
                    // 12.
                    newConnection.Breakpoints.Add(new BreakpointViewModel(new Breakpoint { X = (int)point.X, Y = (int)point.Y }));
                }
            }

            ExecuteCommand(new AddConnectionToSchemaCommand { Connection = newConnection, SchemaDesigner = SchemaDesigner });

            if (nodeEntry != null)
            {
                // For a portal entry, this removes its signals with the same Guid that have no
                // Entry. It then adds this signal only if no signal with that Guid is left, so the
                // entry does not hold it twice.
                var removedSignal = nodeEntry != null ? nodeEntry.Signals.Where(s => s.Info.Guid == signal.Info.Guid && s.Entry == null).ToArray() : null;
                for (int i = 0; i < removedSignal.Length; i++)
                {
                    nodeEntry.Signals.Remove(removedSignal[i]);
                }

                if (!nodeEntry.Signals.Any(s => s.Info.Guid == signal.Info.Guid))
                {
                    nodeEntry.Signals.Add(signal);
                }
            }

        }

        private void CreateNode()
        {
            _connectionSplitterNode = new ConnectionSplitterNodeViewModel(SchemaDesigner) { Position = Position };
        }
    }

}
