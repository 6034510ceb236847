/*
 * Traces where a connection's signal goes downstream of its source and returns one
 * ConnectionReferencesResult row per distinct path. It first uses
 * GetConnectionStartSchemaItemQuery to find the source unit node and signal Guid. Each connection
 * leaving that node's matching output signals then starts a row. A row is extended through portals
 * (to linked portals' outputs with the same Guid) and through splitters. At each branch the first
 * outgoing connection continues the current row, and every other one starts a new row that copies
 * the connections walked so far. Rows collect in _queryResult, which Execute copies into the array
 * Result.
 */
using System.Collections.Generic;
using System.Linq;
using EvveTra.Studio.Core.Queries;
using EvveTra.Studio.Model;

namespace EvveTra.Studio.Queries
{
    public class GetConnectedSignalsQuery : Query<EvveTra.Studio.Queries.ConnectionReferencesResult[]>
    {
        public Model.Connection ForConnection { get; set; }

        public override void Execute()
        {
            GetConnectionReferenceResult();
            Result = _queryResult.ToArray();
        }

        private void GetConnectionReferenceResult()
        {
            var query = new GetConnectionStartSchemaItemQuery()
            {
                ForConnection = ForConnection,
                StartNodeIsUnit = true
            };
            query.Execute();
            var startNode = query.Result;

            // When no source can be resolved, no rows are added and Result becomes an empty array.
            if (startNode.StartNode == null)
            {
                return;
            }
            if (startNode.StartNode is ConnectableSchemaNode connectableSchemaNode)
            {
                // Only output signals carrying the Guid resolved by the start query are followed,
                // and each of their connections begins its own row.
                var fittingconnections = connectableSchemaNode.OutputSignals.Where(s => s.Info.Guid == startNode.SignalGuid);
                foreach (var signal in fittingconnections)
                {
                    foreach (var connection in signal.Connections)
                    {
                        CreateConnectionReferenceResultRow(connection);
                    }
                }
            }
        }

        /// <summary>
        /// initialConnections is the path prefix for the new row; connection is appended to it, so
        /// callers pass a fresh copy to keep sibling rows from sharing one list. Each prefix
        /// connection is written into the row in order, and only the first includes its start node,
        /// so every row begins with the source node. The walk then continues from the new
        /// connection.
        /// </summary>
        private void CreateConnectionReferenceResultRow(Model.Connection connection, List<Model.Connection> initialConnections = null)
        {
            var res = new ConnectionReferencesResult();

            if (initialConnections == null)
            {
                initialConnections = new List<Model.Connection>();
            }
            initialConnections.Add(connection);

            var startnode = true;
            if (initialConnections?.Count > 0)
            {
                foreach (var c in initialConnections)
                {
                    AddConnectionReferenceResult(c, res, startnode);
                    startnode = false;
                }
            }

            AddConnections(connection, res, initialConnections);

            _queryResult.Add(res);
        }

        /// <summary>
        /// The end node decides how the row continues. A portal is followed only when the end
        /// signal's Guid differs from the start signal's, a splitter fans out, and any other end
        /// node closes the row.
        /// </summary>
        private void AddConnections(Model.Connection connection, ConnectionReferencesResult referencesResult, List<Model.Connection> initialConnections)
        {
            if (connection.EndSignal?.ConnectableSchemaNode is PortalNode portalNode &&
                connection.EndSignal.Info.Guid!= connection.StartSignal.Info.Guid)
            {
                AddPortalConnections(connection, referencesResult, initialConnections);
                return;
            }

            if (connection.EndSignal?.ConnectableSchemaNode is ConnectionSplitterNode splitterNode)
            {
                AddConnectionSplitterConnections(connection, referencesResult, initialConnections);
            }
        }

        private  void AddPortalConnections(Model.Connection connection, ConnectionReferencesResult result, ICollection<Model.Connection> initialConnections)
        {
            if (!(connection.EndSignal.ConnectableSchemaNode is PortalNode portalNode))
            {
                return;
            }

            // For every linked portal, collects its output signals whose Guid equals the incoming
            // end signal's, flattened to their outgoing connections.
            var queryablePortals = portalNode.Info.Portals.SelectMany(p =>
                ((ConnectableSchemaNode) p).OutputSignals.Where(s => s.Info.Guid == connection.EndSignal.Info.Guid))
                .SelectMany(s=>s.Connections);

            var startNode = true;
            foreach (var con in queryablePortals)
            {
                if (con == null)
                {
                    continue;
                }

                // The first non-null connection extends this row, and its Union-joined prefix
                // (duplicates dropped) is passed on to deeper branches. Later ones start new rows
                // from a copy of the prefix without con, which the row builder appends itself.
                // Example: prefix [A] and portal outputs X, Y give rows A,X… and A,Y….
                if (startNode)
                {
                    startNode = false;

                    AddConnectionReferenceResult(con, result);

                    var joinedConnections = initialConnections.Union(new[] { con }).ToList();

                    AddConnections(con, result, joinedConnections);
                }
                else
                {
                    CreateConnectionReferenceResultRow(con, new List<Model.Connection>(initialConnections));
                }
            }
        }

        private void AddConnectionSplitterConnections(Model.Connection inConnection, ConnectionReferencesResult result,
            ICollection<Model.Connection> initialConnections)
        {
            if (!(inConnection.EndSignal.ConnectableSchemaNode is ConnectionSplitterNode splitterNode))
            {
                return;
            }

            // All outgoing connections of every splitter output. If there are none, the row ends
            // at the splitter node.
            var outConnections = splitterNode.OutputSignals.SelectMany(s => s.Connections).ToArray();

            // Index 0 continues the current row; every later index starts a new row from a copy of
            // the prefix, as with portals.
            for (var i = 0; i < outConnections.Length; i++)
            {
                if (i == 0)
                {
                    AddConnectionReferenceResult(outConnections[i], result);
                    var joinedConnections = initialConnections.Union(new[] {outConnections[i]}).ToList();

                    AddConnections(outConnections[i], result, joinedConnections);
                }
                else
                {
                    CreateConnectionReferenceResultRow(outConnections[i], new List<Model.Connection>(initialConnections));
                }
            }
        }

        /// <summary>
        /// A connection missing either signal adds nothing, not even to Connections. Otherwise
        /// parts are appended in this order: start node (if requested), start signal, end signal,
        /// end node. Signals on a splitter side are omitted so the splitter appears only as a node,
        /// and signals take the connection's stroke colour.
        /// </summary>
        private static void AddConnectionReferenceResult(Model.Connection connection, ConnectionReferencesResult result, bool includeStartNode = false)
        {
            if (connection.StartSignal == null || connection.EndSignal == null)
            {
                return;
            }

            if (includeStartNode)
            {
                result.Result.Add(new ReferenceResult()
                {
                    ResultPart = connection.StartSignal.ConnectableSchemaNode,
                });
            }

            if (!(connection.StartSignal.ConnectableSchemaNode is ConnectionSplitterNode))
            {
                result.Result.Add(new ReferenceResult()
                {
                    ResultPart = connection.StartSignal,
                    ResultPartColor = connection.StrokeColor,
                });
            }

            if (!(connection.EndSignal.ConnectableSchemaNode is ConnectionSplitterNode))
            {
                result.Result.Add(new ReferenceResult()
                {
                    ResultPart = connection.EndSignal,
                    ResultPartColor = connection.StrokeColor,
                });
            }


            result.Result.Add(new ReferenceResult()
            {
                ResultPart = connection.EndSignal.ConnectableSchemaNode,
            });

            result.Connections.Add(connection);
        }

        private readonly List<EvveTra.Studio.Queries.ConnectionReferencesResult> _queryResult = new List<EvveTra.Studio.Queries.ConnectionReferencesResult>();
    }
}
