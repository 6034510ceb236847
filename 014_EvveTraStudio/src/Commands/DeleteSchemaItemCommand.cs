/*
 * Deletes one schema item from the designer: the item leaves the node list and the selection, a
 * connectable node loses every connection on its signals, and a lone connection is detached from
 * both ends. A connection splitter with exactly one incoming and one outgoing connection is
 * removed by merging the two into one new connection that keeps their route and stroke.
 * Disconnects go through DisconnectConnectionCommand, which may run this command again to remove a
 * splitter it has emptied.
 */
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.Events;
using EvveTra.Studio.Features.SchemaHandling;
using EvveTra.Studio.Model;
using EvveTra.Studio.ViewModels;
using EvveTra.Studio.ViewModels.Resources;
using EvveTra.Wpf.Controls.Dialogs;
using System;
using System.Collections.Generic;
using System.Linq;
using WpfMessageBoxImage = EvveTra.Wpf.Controls.Dialogs.WpfMessageBox.WpfMessageBoxImage;
using WpfMessageBoxButton = EvveTra.Wpf.Controls.Dialogs.WpfMessageBox.WpfMessageBoxButton;
using WpfMessageBoxResult = EvveTra.Wpf.Controls.Dialogs.WpfMessageBox.WpfMessageBoxResult;

namespace EvveTra.Studio.Commands
{
    using Math = System.Math;
    public class DeleteSchemaItemCommand : Command
    {
        public SchemaItemViewModel Item { get; set; }
        public SchemaDesignerViewModel SchemaDesigner { get; set; }
        public bool WillBeRecreated { get; set; }

        /// <summary>
        /// Set only for a splitter with exactly one input and one output connection. It is also
        /// passed as WillReconnectAfter to every disconnect, so portal signal info is kept and no
        /// splitter is deleted while the halves are merged.
        /// </summary>
        private bool _reconnectConnections;

        public override void Execute()
        {
            // Connection counts pick the case: 1 in and 1 out merges. Any other mix totalling 2 or
            // more shows a message and returns before anything is removed. A total of 0 or 1 falls
            // through, and the splitter is deleted without reconnecting.
            if (Item is ConnectionSplitterNodeViewModel connectionSplitter)
            {
                var numberOfInputConnections = connectionSplitter.InputSignals.SelectMany(s => s.Connections).Count();
                var numberOfOutputConnections = connectionSplitter.OutputSignals.SelectMany(s => s.Connections).Count();

                if (numberOfInputConnections == 1 && numberOfOutputConnections == 1)
                {
                    _reconnectConnections = true;
                }
                else if (numberOfInputConnections + numberOfOutputConnections >= 2)
                {
                    SchemaDesigner.Project.Messenger.Send(new ShowMessageBox
                    {
                        Title = SchemaDesignerRes.CannotRemoveConnectionSplitterTooManyConnectionsTitle,
                        Text = SchemaDesignerRes.CannotRemoveConnectionSplitterTooManyConnectionsText,
                        Image = WpfMessageBoxImage.Information,
                        Button = WpfMessageBoxButton.OK,
                        DefaultResult = WpfMessageBoxResult.Cancel
                    });
                    return;
                }
            }

            // The item leaves the node list and the selection before its connections are handled,
            // for nodes and connections alike.
            RemoveItemFromSchemaNodes(Item);
            DeselectItem();

            if (Item is ConnectableSchemaNodeViewModel connectableNode)
            {
                SignalViewModel startSignal = null;
                SignalViewModel endSignal = null;
                System.Windows.Media.Brush originalStroke = null;
                List<BreakpointViewModel> supplyBreakpoints = new();
                DataType dataType = new UnknownDataType();

                if (_reconnectConnections)
                {
                    // Single() throws unless there is exactly one input signal with exactly one
                    // connection, and likewise on the output side.
                    var startConnection = connectableNode.InputSignals.Single().Connections.Single();
                    var endConnection = connectableNode.OutputSignals.Single().Connections.Single();

                    startSignal = startConnection.StartSignal!;
                    dataType = startSignal.Info.DataType;
                    // The merged route is built in order: incoming breakpoints, an optional corner
                    // at the input entry, an optional corner at the output entry, then outgoing
                    // breakpoints.
                    supplyBreakpoints.AddRange(startConnection.Breakpoints);
                    if (startConnection.StartPoint.HasValue)
                    {
                        // The incoming line's last Y is its last breakpoint's Y, or its start
                        // point's Y when it has no breakpoints. If that differs from its end
                        // point's Y, a corner is added at the first input entry. For example,
                        // start Y 100 with no breakpoints and end Y 140 adds a corner, while end Y
                        // 100 adds none.
                        var breakpointY = (int)Math.Round(startConnection.StartPoint.Value.Y);
                        if (startConnection.Breakpoints.Any())
                        {
                            if (startConnection.Breakpoints.LastOrDefault()?.Y is int value)
                            {
                                breakpointY = value;
                            }
                        }
                        if (startConnection.EndPoint.HasValue)
                        {
                            if (breakpointY != (int)Math.Round(startConnection.EndPoint.Value.Y))
                            {
                                supplyBreakpoints.Add(
                                    new BreakpointViewModel(new Breakpoint
                                    {
                                        X = (int)Math.Round(connectableNode.InputEntries.First().AbsolutePosition.X),
                                        Y = (int)Math.Round(connectableNode.InputEntries.First().AbsolutePosition.Y),
                                    }));
                            }
                        }
                    }

                    endSignal = endConnection.EndSignal!;
                    if (endConnection.EndPoint.HasValue)
                    {
                        // This mirrors the input side: the first breakpoint's Y, or the end
                        // point's Y, is compared with the outgoing start Y, and a difference adds
                        // a corner at the first output entry.
                        var breakpointY = (int)Math.Round(endConnection.EndPoint.Value.Y);
                        if (endConnection.Breakpoints.Any())
                        {
                            if (endConnection.Breakpoints.FirstOrDefault()?.Y is int value)
                            {
                                breakpointY = value;
                            }
                        }
                        if (endConnection.StartPoint.HasValue)
                        {
                            if ((int)Math.Round(endConnection.StartPoint.Value.Y) != breakpointY)
                            {
                                supplyBreakpoints.Add(
                                    new BreakpointViewModel(new Breakpoint
                                    {
                                        X = (int)Math.Round(connectableNode.OutputEntries.First().AbsolutePosition.X),
                                        Y = (int)Math.Round(connectableNode.OutputEntries.First().AbsolutePosition.Y),
                                    }));
                            }
                        }
                    }

                    supplyBreakpoints.AddRange(endConnection.Breakpoints);
                    originalStroke = startConnection.Stroke;
                }

                // Portal entries are captured before deletion and assigned back afterwards, so the
                // new connection uses the same portal entries the old ones did.
                var startPortal = startSignal?.Entry?.ConnectableSchemaNode is PortalNodeViewModel ? startSignal.Entry : null;
                var endPortal = endSignal?.Entry?.ConnectableSchemaNode is PortalNodeViewModel ? endSignal.Entry : null;

                DeleteConnectableNode(connectableNode);

                if (_reconnectConnections && startSignal != null && endSignal != null)
                {
                    if (startPortal != null)
                    {
                        startSignal.Entry = startPortal;
                    }
                    if (endPortal != null)
                    {
                        endSignal.Entry = endPortal;
                    }

                    // The value returned by ExecuteCommand is used as the new connection. It
                    // receives the collected breakpoints, is registered on end portals with the
                    // original start data type, and is then added to the schema.
                    var supplyConnection = ExecuteCommand(
                        new CreateConnectionCommand
                        {
                            StartSignal = startSignal,    
                            EndSignal = endSignal,
                            SchemaDesigner = SchemaDesigner,
                            Stroke = originalStroke
                        });

                    foreach (var breakpoint in supplyBreakpoints)
                    {
                        supplyConnection.Breakpoints.Add(breakpoint);
                    }

                    if (endSignal?.Entry?.ConnectableSchemaNode is PortalNodeViewModel endNodePortal)
                    {
                        endNodePortal.AddSignalToPortalIfNeeded(endSignal.Info, endPortal, dataType);
                    }
                    if (startSignal?.Entry?.ConnectableSchemaNode is PortalNodeViewModel startNodePortal)
                    {
                        startNodePortal.AddSignalToPortalIfNeeded(startSignal.Info, startPortal, dataType);
                    }

                    ExecuteCommand(new AddConnectionToSchemaCommand
                    {
                        Connection = supplyConnection,
                        SchemaDesigner = SchemaDesigner,
                    });
                }
            }
            else if (Item is ConnectionViewModel connection)
            {
                // The connection is only detached here, since its removal from the node list
                // already happened above.
                DisconnectConnection(connection);
            }
        }

        private void DeselectItem()
        {
            ExecuteCommand(new DeselectSchemaItemCommand
            {
                Item = Item,
                SchemaDesigner = SchemaDesigner,
            });
        }

        /// <summary>
        /// A portal is dropped from Info.Portals. Then each distinct connection on the node's
        /// signals is detached and removed from the node list.
        /// </summary>
        private void DeleteConnectableNode(ConnectableSchemaNodeViewModel connectableNode)
        {
            if (connectableNode is PortalNodeViewModel portalNode)
            {
                portalNode.Info.Portals.Remove(portalNode);
            }

            var connections = connectableNode.Signals.SelectMany(x => x.Connections).Distinct();

            // ToList snapshots the query, because disconnecting removes connections from the
            // Connections collections it reads.
            foreach (var connection in connections.ToList())
            {
                DisconnectConnection(connection);
                RemoveItemFromSchemaNodes(connection);
            }
        }

        /// <summary>
        /// When Nodes is null nothing is removed, but the item is still marked as not placed.
        /// </summary>
        private void RemoveItemFromSchemaNodes(SchemaItemViewModel item)
        {
            SchemaDesigner.Nodes?.Remove(item);
            item.IsPlacedInSchema = false;
        }

        /// <summary>
        /// Either flag makes the disconnect keep portal signal info. WillReconnectAfter also stops
        /// it from deleting emptied splitters.
        /// </summary>
        private void DisconnectConnection(ConnectionViewModel connection)
        {
            ExecuteCommand(new DisconnectConnectionCommand
            {
                Connection = connection,
                WillReconnectAfter = _reconnectConnections,
                WillBeRecreated = WillBeRecreated
            });
        }
    }
}
