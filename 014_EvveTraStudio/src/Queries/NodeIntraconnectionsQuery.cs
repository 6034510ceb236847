/*
 * Returns the connections whose start and end nodes both belong to Nodes. It gathers every
 * connection on the nodes' output signals, then keeps only those whose end node is also in the
 * set. Both steps only build a deferred LINQ chain, which GetResult materialises, so Nodes is
 * enumerated only at that point.
 */
using System.Collections.Generic;
using System.Linq;
using EvveTra.Studio.Core.Queries;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Queries
{
    public class NodeIntraconnectionsQuery : Query<IEnumerable<EvveTra.Studio.ViewModels.ConnectionViewModel>>
    {
        private IEnumerable<ConnectionViewModel> _connections;
        public IEnumerable<ConnectableSchemaNodeViewModel> Nodes { get; set; }

        public override void Execute()
        {
            GetAllConnections();
            FilterByConnectedNodes();
            GetResult();
        }

        private void GetAllConnections()
        {
            _connections = Nodes.SelectMany(x => x.OutputSignals).SelectMany(x => x.Connections);
        }

        private void FilterByConnectedNodes()
        {
            _connections = _connections.Where(x => Nodes.Contains(x.StartSignal.ConnectableSchemaNode) && Nodes.Contains(x.EndSignal.ConnectableSchemaNode));
        }

        private void GetResult()
        {
            Result = _connections.ToArray();
        }
    }
}
