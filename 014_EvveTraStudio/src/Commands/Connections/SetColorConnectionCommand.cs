/*
 * Recolors a connection and every connection linked to it through its signals, so the whole group
 * shares one stroke. A connection that is still new first gets a color chosen by
 * PrepareNewConnection. That choice can come from the settings default, a connected connection, or
 * the source portal or splitter. It replaces the requested color, and the same color is then
 * written to each linked connection model and to its view model.
 */
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.Model;
using EvveTra.Studio.Properties;
using EvveTra.Studio.Queries;
using EvveTra.Studio.ViewModels;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace EvveTra.Studio.Commands.Connections
{
    public class SetColorConnectionCommand : Command<ConnectionViewModel>
    {
        public ConnectionViewModel SelectedConnection { get; set; }
        public Brush SelectedColor { get; set; }
        public SchemaViewModel SchemaViewModel { get; set; }

        public SetColorConnectionCommand(ConnectionViewModel selectedConnection, Brush selectedColor, SchemaViewModel schemaViewModel)
        {
            SelectedConnection = selectedConnection;
            SelectedColor = selectedColor;
            SchemaViewModel = schemaViewModel;
        }

        public override void Execute()
        {
            // If any of the three inputs is null, the command does nothing.
            if (SelectedConnection != null && SelectedColor != null && SchemaViewModel != null)
            {
                var query = new GetConnectedSignalsQuery
                {
                    ForConnection = SelectedConnection.Model
                };
                query.Execute();

                // Each returned reference carries its own connections, so one connection can
                // appear under several references. Distinct below removes the repeats.
                var connectionReferences = query.Result;
                var connections = new List<Connection>();

                foreach (var connectionReference in connectionReferences)
                {
                    connections.AddRange(connectionReference.Connections);
                }

                SolidColorBrush otherConnectionColorBrush = null;
                if (SelectedConnection.IsNew && connections.Any())
                {
                    // The first linked connection other than the selected one supplies the color
                    // to inherit. StrokeColor is a string that BrushConverter parses.
                    var otherConnectionColor = connections.FirstOrDefault(c => c != SelectedConnection.Model)?.StrokeColor;
                    if (otherConnectionColor != null)
                    {
                        otherConnectionColorBrush = new BrushConverter().ConvertFrom(otherConnectionColor) as SolidColorBrush;
                    }
                }

                // Must run before the loop below, because it can replace SelectedColor, and the
                // loop writes SelectedColor to every linked connection.
                PrepareNewConnection(otherConnectionColorBrush);

                var distinctConnections = connections.Distinct().ToList();
                foreach (var connection in distinctConnections)
                {
                    connection.StrokeColor = SelectedColor.ToString();
                    // Searches the connection view models of every schema in the project, not only
                    // the current one. A connection with no view model gets only its model color
                    // changed.
                    var connVm = SchemaViewModel.Project.Schemas.SelectMany(s => s.SchemaNodes.OfType<ConnectionViewModel>())
                        .FirstOrDefault(c => c.Model == connection);

                    if (connVm != null)
                    {
                        connVm.Stroke = SelectedColor;
                    }
                }
            }
        }

        /// <summary>
        /// Has an effect only for a new connection, and clears IsNew afterwards, so a second call
        /// leaves the color as passed. Later assignments win. The priority runs: portal or splitter
        /// color, then the linked connection's color, then the settings default, then the requested
        /// color.
        /// </summary>
        void PrepareNewConnection(Brush otherConnectionColorBrush)
        {
            if (SelectedConnection.IsNew)
            {
                if (!string.IsNullOrEmpty(Settings.Default.DefaultStrokeColor))
                {
                    SelectedColor = new BrushConverter().ConvertFrom(Settings.Default.DefaultStrokeColor) as SolidColorBrush;
                }

                if (otherConnectionColorBrush != null)
                {
                    SelectedColor = otherConnectionColorBrush;
                }

                if (SelectedConnection.Model.StartSignal?.ConnectableSchemaNode is PortalNode startPortal)
                {
                    var inputSignals = startPortal.InputSignals.ToList();
                    // Combines the portal's own input signals with those of its linked portals. An
                    // input whose signal Guid matches the start signal gives the color of its
                    // first connection.
                    inputSignals.AddRange(startPortal.Info.Portals.SelectMany(p => p.InputSignals).ToList());

                    var conflictingSignal = inputSignals.FirstOrDefault(p => p.Info.Guid == SelectedConnection.StartSignal.Info.Guid);
                    var conflictingConnection = conflictingSignal?.Connections.FirstOrDefault();
                    if (conflictingConnection != null)
                    {
                        SelectedColor = new BrushConverter().ConvertFrom(conflictingConnection.StrokeColor) as SolidColorBrush;
                    }
                }
                else if (SelectedConnection.Model.StartSignal?.ConnectableSchemaNode is ConnectionSplitterNode starSplitter)
                {
                    // For a splitter start, the first connection on the first input signal decides
                    // the color.
                    var connection = starSplitter.InputSignals.FirstOrDefault()?.Connections.FirstOrDefault();

                    if (connection != null)
                    {
                        var connectionColor = new BrushConverter().ConvertFrom(connection.StrokeColor) as SolidColorBrush;
                        SelectedColor = connectionColor;
                    }
                }

                SelectedConnection.Stroke = SelectedColor;
                SelectedConnection.IsNew = false;
            }
        }
    }
}
