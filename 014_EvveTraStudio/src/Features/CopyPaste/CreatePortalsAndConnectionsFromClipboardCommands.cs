using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using EvveTra.Studio.Commands;
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.Features.CopyPaste.Models;
using EvveTra.Studio.ViewModels;
using DataType = EvveTra.Studio.Model.DataType;

namespace EvveTra.Studio.Features.CopyPaste
{
    /// <summary>
    /// New portal nodes of the project's portals with the copied names; a portal or a portal
    /// signal that the project lacks is created first.
    /// </summary>
    public class CreatePortalsFromClipboardCommand : Command<CreatePortalsFromClipboardCommand.CreateResult>
    {
        /// <summary>
        /// Type name given to a created portal signal when the copied signal has no data type name.
        /// </summary>
        private const string UnboundDataTypeName = "UnknownDataType";

        public ClipboardSchema ClipboardSchema { get; set; }
        public SchemaDesignerViewModel SchemaDesigner { get; set; }
        public ProjectViewModel Project { get; set; }

        public override void Execute()
        {
            var result = new CreateResult();
            foreach (var portal in ClipboardSchema.Portals ?? new PortalNode[0])
            {
                // Portals are matched by name, first match wins. A portal the project lacks is
                // created, so pasting into another project brings its portals along.
                var portalInfo = Project.Portals.FirstOrDefault(p => p.Name == portal.Name)
                                 ?? ExecuteCommand(new CreatePortalInfoCommand { PortalName = portal.Name, Project = Project, SchemaDesigner = SchemaDesigner });

                // Only signals whose names the portal lacks are added. Existing signals keep their
                // own data type.
                foreach (var signal in portal.Signals.Where(s => portalInfo.Signals.All(x => x.Name != s.Name)))
                {
                    ExecuteCommand(new CreatePortalSignalInfoCommand
                    {
                        Portal = portalInfo,
                        SignalName = signal.Name,
                        DataType = DataType.CreateType(string.IsNullOrEmpty(signal.Info?.DataTypeName) ? UnboundDataTypeName : signal.Info.DataTypeName)
                    });
                }

                var node = ExecuteCommand(new CreatePortalNodeCommand
                {
                    SchemaDesigner = SchemaDesigner,
                    PortalInfo = portalInfo,
                    Position = new Point(portal.X, portal.Y)
                });

                result.Portals.Add(node);
                // Keyed by the copied portal guid for the connection step. A duplicate guid makes
                // Add throw.
                result.NodesById.Add(portal.Guid, node);
            }

            Result = result;
        }

        public class CreateResult
        {
            public List<PortalNodeViewModel> Portals { get; } = new List<PortalNodeViewModel>();
            public Dictionary<Guid, ConnectableSchemaNodeViewModel> NodesById { get; } = new Dictionary<Guid, ConnectableSchemaNodeViewModel>();
        }
    }

    /// <summary>New connection splitters at the copied positions, of the copied data type.</summary>
    public class CreateConnectionSplittersFromClipboardCommand : Command<CreateConnectionSplittersFromClipboardCommand.CreateResult>
    {
        public ClipboardSchema ClipboardSchema { get; set; }
        public SchemaDesignerViewModel SchemaDesigner { get; set; }
        public ProjectViewModel Project { get; set; }

        public override void Execute()
        {
            var result = new CreateResult();
            foreach (var splitter in ClipboardSchema.ConnectionSplitters ?? new ConnectionSplitterNode[0])
            {
                var node = ExecuteCommand(new CreateConnectionSplitterNodeCommand
                {
                    SchemaDesigner = SchemaDesigner,
                    Position = new Point(splitter.X, splitter.Y),
                    DataType = string.IsNullOrEmpty(splitter.DataTypeName) ? null : DataType.CreateType(splitter.DataTypeName)
                });

                result.ConnectionSplitters.Add(node);
                // Keyed by the copied splitter id, so connections can find it. A duplicate id
                // makes Add throw.
                result.NodesById.Add(splitter.Id, node);
            }

            Result = result;
        }

        public class CreateResult
        {
            public List<ConnectionSplitterNodeViewModel> ConnectionSplitters { get; } = new List<ConnectionSplitterNodeViewModel>();
            public Dictionary<Guid, ConnectableSchemaNodeViewModel> NodesById { get; } = new Dictionary<Guid, ConnectableSchemaNodeViewModel>();
        }
    }

    /// <summary>
    /// New connections between the pasted nodes: from the start node's output signal to the end
    /// node's input signal (portal signals by name, others by id). A connection whose node was
    /// not pasted, or whose signal the node lacks, is left out.
    /// </summary>
    public class CreateConnectionsFromClipboardCommand : Command<IEnumerable<ConnectionViewModel>>
    {
        public ClipboardSchema ClipboardSchema { get; set; }
        public SchemaDesignerViewModel SchemaDesigner { get; set; }
        public Dictionary<Guid, ConnectableSchemaNodeViewModel> NodesById { get; set; }

        public override void Execute()
        {
            var connections = new List<ConnectionViewModel>();
            foreach (var connection in ClipboardSchema.Connections ?? new Connection[0])
            {
                // A connection is skipped without error when either end node was not part of this
                // paste.
                if (!NodesById.TryGetValue(connection.StartNodeId, out var startNode) ||
                    !NodesById.TryGetValue(connection.EndNodeId, out var endNode))
                {
                    continue;
                }

                var startSignal = FindSignal(startNode.OutputSignals, startNode, connection.StartSignal);
                var endSignal = FindSignal(endNode.InputSignals, endNode, connection.EndSignal);
                // Also skipped when a copied signal is missing or cannot be matched on the pasted
                // node.
                if (startSignal == null || endSignal == null)
                {
                    continue;
                }

                connections.Add(ExecuteCommand(new CreateConnectionCommand
                {
                    SchemaDesigner = SchemaDesigner,
                    StartSignal = startSignal,
                    EndSignal = endSignal,
                    Stroke = ToBrush(connection.Stroke)
                }));
            }

            Result = connections;
        }

        private static SignalViewModel FindSignal(IEnumerable<SignalViewModel> signals, ConnectableSchemaNodeViewModel node, Signal signal)
        {
            if (signal == null)
            {
                return null;
            }

            // A pasted portal's signals come from the project portal found or created by name, so
            // they are matched by name rather than by id.
            if (node is PortalNodeViewModel)
            {
                return signals.FirstOrDefault(s => s.Name == signal.Name);
            }

            // A splitter falls back to its first signal in that direction when no id matches.
            return signals.FirstOrDefault(s => s.Model.Id == signal.Id)
                   ?? (node is ConnectionSplitterNodeViewModel ? signals.FirstOrDefault() : null);
        }

        private static Brush ToBrush(string stroke)
        {
            // An empty stroke draws black. BrushConverter throws on a value it cannot parse.
            return string.IsNullOrEmpty(stroke) ? Brushes.Black : (Brush)new BrushConverter().ConvertFromString(stroke);
        }
    }
}
