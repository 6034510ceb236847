/*
 * Walks a connection backwards to the item its signal originates from and also returns the Guid of
 * the signal at that source and every connection visited. Portals are crossed by finding an input,
 * on the portal or on its linked portals, that has the same signal Guid and has connections.
 * Splitters are crossed via the first connection on their first input. With StartNodeIsUnit the
 * source node is returned; otherwise component and portal sources return the connection leaving
 * them. _traversedConnections is reset on each Execute and filled by the recursion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvveTra.Studio.Core.Queries;
using EvveTra.Studio.Model;

namespace EvveTra.Studio.Queries
{
    public class GetConnectionStartSchemaItemQuery : Query<EvveTra.Studio.Queries.ConnectionStartObjectResult>
    {
        private List<Model.Connection> _traversedConnections;
        public Model.Connection ForConnection { get; set; }
        public bool StartNodeIsUnit { get; set; }

        public override void Execute()
        {
            _traversedConnections = new List<Model.Connection>();
            Result = new ConnectionStartObjectResult
            {
                StartNode = ResolveStartObject(ForConnection, StartNodeIsUnit, out var signalGuid),
                SignalGuid = signalGuid,
                TraversedConnections = _traversedConnections
            };
        }

        private SchemaItem ResolveStartObject(Model.Connection forconnection, bool startNodeIsUnit, out Guid startSignalGuid)
        {
            // Every visited connection is recorded, starting with the one passed in.
            _traversedConnections.Add(forconnection);
            startSignalGuid = default(Guid);
            // A connection with no start signal counts as starting at the portal it ends on, with
            // the Guid taken from its end signal; otherwise there is no source.
            if (forconnection.StartSignal == null)
            {
                if (forconnection.EndSignal?.ConnectableSchemaNode is PortalNode portal)
                {
                    startSignalGuid = forconnection.EndSignal.Info.Guid;
                    return portal;
                }


                return null;
            }

            if (forconnection.StartSignal.ConnectableSchemaNode is PortalNode portalNode)
            {
                var connectedPortals = portalNode.Info.Portals;
                var inputs = portalNode.InputSignals.ToList();
                foreach (var portal in connectedPortals)
                {
                    inputs.AddRange(portal.InputSignals);
                }

                var matchingsource = inputs.FirstOrDefault(s =>
                    s.Info.Guid == forconnection.StartSignal.Info.Guid &&
                    s.Connections.Any());
                // No fed input, or the match is this connection's own end signal: the portal
                // itself is the source.
                if (matchingsource == null || matchingsource == forconnection.EndSignal)
                {
                    startSignalGuid = forconnection.StartSignal.Info.Guid;
                    if (startNodeIsUnit)
                    {
                        return forconnection.StartSignal.ConnectableSchemaNode;
                    }

                    return forconnection;

                }
                // An input without a node falls through to the null result at the end.
                if (matchingsource.ConnectableSchemaNode != null && matchingsource.Connections.Count > 0)
                {
                    var matchingconnection = matchingsource.Connections[0];

                    // A connection whose start and end signal are the same ends the walk there,
                    // and the Guid stays at its default.
                    if (matchingconnection.StartSignal == matchingconnection.EndSignal)
                    {

                        if (startNodeIsUnit)
                        {
                            return matchingconnection.StartSignal.ConnectableSchemaNode;
                        }
                        return matchingconnection;
                    }
                    return ResolveStartObject(matchingconnection, startNodeIsUnit, out startSignalGuid);


                }
            }
            else if (forconnection.StartSignal.ConnectableSchemaNode is ConnectionSplitterNode splitterNode)
            {
                // The splitter's first input and its first connection are followed upstream; a
                // splitter with neither is itself the source.
                var inputsignal = splitterNode.InputSignals.FirstOrDefault();
                var sourceconnection = inputsignal?.Connections.FirstOrDefault();
                if (sourceconnection != null)
                {
                    return ResolveStartObject(sourceconnection, startNodeIsUnit, out startSignalGuid);
                }

                startSignalGuid = forconnection.StartSignal.Info.Guid;
                return splitterNode;

            }
            else if (IsComponentNode(forconnection.StartSignal.ConnectableSchemaNode))
            {

                startSignalGuid = forconnection.StartSignal.Info.Guid;
                if (startNodeIsUnit)
                {
                    return forconnection.StartSignal.ConnectableSchemaNode;
                }
                return forconnection;
            }

            // Start nodes that are neither portal, splitter nor component yield no source.
            return null;
        }

        private static bool IsComponentNode(ConnectableSchemaNode connectableSchemaNode)
        {
            return connectableSchemaNode is ComponentNode;
        }
    }

    public class ConnectionStartObjectResult
    {
        public SchemaItem StartNode { get; set; }
        public Guid SignalGuid { get; set; }
        public List<Model.Connection> TraversedConnections { get; set; }
    }
}
