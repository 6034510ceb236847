/*
 * Builds a connection view model around a new Connection model and initialises its breakpoints. It
 * links any given start and end signals at both the view-model and model level, adds the
 * connection to each of those signals' Connections list, applies the stroke and returns the
 * connection through Result. Breakpoints are initialised before either signal is attached.
 */
using System.Linq;
using System.Windows;
using System.Windows.Media;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Commands
{
    public class CreateConnectionCommand : Core.Commands.Command<ConnectionViewModel>
    {
        private ConnectionViewModel _connection;
        public SchemaDesignerViewModel SchemaDesigner { get; set; }
        public SignalViewModel StartSignal { get; set; }
        public SignalViewModel EndSignal { get; set; }
        public Brush Stroke { get; set; }
        public override void Execute()
        {
            CreateConnection();
            InitBreakpoints();
            SetStartSignalIfProvided();
            SetEndSignalIfProvided();
            SetStrokeColor();
            Result = _connection;
        }

        private void CreateConnection()
        {
            _connection = new ConnectionViewModel
            {
                Schema = SchemaDesigner,
                SchemaItem = new Model.Connection()
            };
        }

        private void InitBreakpoints()
        {
            _connection.InitBreakpoints();
        }

        private void SetStartSignalIfProvided()
        {
            if (StartSignal == null)
            {
                return;
            }
    
            _connection.StartSignal = StartSignal;
            _connection.Model.StartSignal = StartSignal.Model;
                        
            // This branch runs only when the start signal's node is a portal whose project has
            // ExpandedPortals set. It moves the connection's start point onto an output-signal
            // entry of that portal.
            if (StartSignal.ConnectableSchemaNode is PortalNodeViewModel { Schema.Project.Project.ExpandedPortals: true } portal)
            {
                var portalSignal = portal.OutputSignals.FirstOrDefault(p => p.Info.Guid == StartSignal.Info.Guid);

                var x = portalSignal?.Entry.AbsolutePosition.X;
                var y = portalSignal?.Entry.AbsolutePosition.Y;

                // If no output signal shares the start signal's Guid, the unconnected output
                // signal that sorts first by name is used instead, placed 2 units higher. If there
                // is none, x stays null.
                if (portalSignal == null)
                {
                    var freeSignal = portal.OutputSignals.Where(p => p.Connections.Count == 0).OrderBy(p => p.Name)?.FirstOrDefault();
                    if (freeSignal != null)
                    {
                        x = freeSignal.Entry.AbsolutePosition.X;
                        y = freeSignal.Entry.AbsolutePosition.Y - 2;
                    }
                }


                // x and y are always assigned together, so checking x is enough. When it is null,
                // StartPoint keeps whatever value it had before.
                if (x != null)
                {
                    var position = new Point(x.Value, y.Value);
                    _connection.StartPoint = position;
                }
            }

            // The signal keeps its own list of connections, so it refers back to this connection
            // as well as being referenced by it.
            StartSignal.Connections.Add(_connection);
        }

        private void SetEndSignalIfProvided()
        {
            if (EndSignal == null)
            {
                return;
            }

            _connection.EndSignal = EndSignal;
            _connection.Model.EndSignal = EndSignal.Model;
            EndSignal.Connections.Add(_connection);
        }

        private void SetStrokeColor()
        {
            _connection.Stroke = Stroke;
        }
    }
}
