/*
 * Presents a schema signal to the designer by combining its model, the owning entry, the schema
 * node it sits on, a shared signal info wrapper and a proxied collection of connection view
 * models. The constructor has to assign the node first, because the info lookup depends on the
 * node's kind, and only then build the connection proxy. Names, hidden state, tooltip and memory
 * offset text are worked out on each read from the info, the override fields and the connections.
 * During interactive wiring, CanStartConnection and CanCloseSpecificConnection decide which
 * signals may begin or finish a connection. Tombstone detaches the node and connections.
 */
using System;
using System.Linq;
using EvveTra.Studio.Infrastructure;
using EvveTra.Studio.Model;
using EvveTra.Studio.Queries;

namespace EvveTra.Studio.ViewModels
{
    public class SignalViewModel : InfrastructureViewModel
    {
		private SignalInfoViewModel _info;
		/// <summary>
		/// Set from outside and combined with Info.IsHidden in IsHidden.
		/// </summary>
		private bool _isHiddenByExpression;
		/// <summary>
		/// Override for the short display name; the getter falls back to the info when it is null
		/// or empty.
		/// </summary>
		private string _displayShortName;
		/// <summary>
		/// Override for the full display name, with the same fallback rule.
		/// </summary>
		private string _displayName;
		private ConnectableSchemaNodeViewModel _connectableSchemaNode;

		public Guid Guid
		{
			get { return Model.Guid; }
		}

		public Signal Model { get; set; }
        public EntryViewModel Entry { get; set; }
        public ViewModelCollectionProxy<ConnectionViewModel, Connection> Connections { get; set; }
		public SignalInfoViewModel Info
		{
			get { return _info; }
			set     
			{
				if(_info == value)
                    return;

				_info = value;
				RaisePropertyChanged(() => Info);
			    // The tooltip is built from the info's names and data type.
			    RaisePropertyChanged(() => ToolTip);
            }
		}

		public bool IsHiddenByExpression
		{
			get { return _isHiddenByExpression; }
			set
			{
				if (_isHiddenByExpression == value)
					return;

				_isHiddenByExpression = value;
				// Notifies the combined IsHidden value, not this property.
				RaisePropertyChanged(()=>IsHidden);
			}
		}

		public string EvaluatedDisplayShortName
		{
			get
			{
				// Falls back from the override, to the info's short form, to its quote-stripped
				// name.
				if (!string.IsNullOrEmpty(_displayShortName))
					return _displayShortName;
				else
				{
					if (!string.IsNullOrEmpty(Info.ShortForm))
						return Info.ShortForm;
					else
						return Info.Name;
				}
			}
			set
			{
				if (_displayShortName == value)
					return;

				_displayShortName = value;

				RaisePropertyChanged(() => DisplayName);
			}
		}

		public string EvaluatedDisplayName
		{
			get
			{
				// Falls back from the override, to the quote-stripped name, to the short form.
				if (!string.IsNullOrEmpty(_displayName))
					return _displayName;
				else
				{
					if (!string.IsNullOrEmpty(Info.Name))
						return Info.Name;
					else
						return Info.ShortForm;
				}
			}
			set
			{
				if (_displayName == value)
					return;

				_displayName = value;

				RaisePropertyChanged(() => DisplayName);
			}
		}

		public uint MemoryOffset
		{
			get { return Model.MemoryOffset; }
			set
			{
				if(Model.MemoryOffset == value)
					return;

				Model.MemoryOffset = value;
				RaisePropertyChanged(() => MemoryOffset);
			}
		}

		public ConnectableSchemaNodeViewModel ConnectableSchemaNode
		{
			get { return _connectableSchemaNode; }
			set
			{
				if (_connectableSchemaNode == value)
					return;

				_connectableSchemaNode = value;
				// A null node is not written to the model, so the model keeps its last node.
				if(value != null)
					Model.ConnectableSchemaNode = value.ConnectableSchemaNode;
				RaisePropertyChanged(() => ConnectableSchemaNode);
			}
		}

		public bool IsHidden
		{
			get { return (Info.IsHidden || _isHiddenByExpression); }
		}

		public string MemoryOffsetString
		{
			get { return GetMemoryOffsetString(); }
		}

		public string DisplayName
		{
			// The short-name chain already falls back to Info.Name, so the full-name chain is
			// reached only when the short override, short form and name are all empty. For
			// example, a short form T with a name Temp gives T, and an empty short form gives
			// Temp.
			get { return string.IsNullOrEmpty(EvaluatedDisplayShortName) ? EvaluatedDisplayName : EvaluatedDisplayShortName; }
		}

		public string Name
		{
			get { return Info.Name; }
		}

		public SignalType Type
		{
			// Taken from the entry, not from Info.Type.
			get { return Entry.Type; }
		}

		public string ToolTip
		{
		    get { return GetToolTip(); }
		}

		public int NumberOfConnections
		{
			// Refreshed by the collection-changed handler below.
			get { return Connections.Count; }
		}

		public SchemaDesignerViewModel Schema
		{
			get { return Entry?.Schema; }
		}

        public bool CanStartConnection
        {
            get
            {
                // Outputs may always start a connection, while inputs may do so only when they
                // have no connections.
                var connectionsToEvaluate = Connections.ToList();

                if (Type == SignalType.Input)
                {
                    var portalSchemaNodeForSignal = ConnectableSchemaNode as PortalNodeViewModel;
                    if (portalSchemaNodeForSignal != null)
                    {
                        // On a portal, every input sharing this info's Guid across all portals is
                        // counted, so a connection through any one of them blocks this input.
                        connectionsToEvaluate = portalSchemaNodeForSignal.InputSignalsFromAllPortals
                            .Where(p => p.Info.Guid == this.Info.Guid && p.Type == SignalType.Input)
                            .Distinct()
                            .SelectMany(p => p.Connections).ToList();
                    }
                }

                return Type == SignalType.Output || connectionsToEvaluate.Count == 0;
            }
        }

        public bool CanCloseConnectionInProgress
        {
            get
            {
                // False unless a schema exists and a connection is currently being drawn.
                return Schema != null && (Schema.IsConnectionInProgress && CanCloseSpecificConnection(Schema.ConnectionInProgress));
            }
        }

        public SignalViewModel()
        {
        }

        public SignalViewModel(Signal model, EntryViewModel entry, ConnectableSchemaNodeViewModel connectableSchemaNode, Func<Connection, ConnectionViewModel> getConnectionViewModel)
        {
			Studio.HelpClasses.ExceptionHelper.ThrowIfNull(model, "model");
			Studio.HelpClasses.ExceptionHelper.ThrowIfNull(entry, "entry");
			Studio.HelpClasses.ExceptionHelper.ThrowIfNull(connectableSchemaNode, "connectableSchemaNode");

            Model = model;
            Entry = entry;
            // Must come before GetSignalInfo, which checks the node type; the setter also copies
            // the node into the model.
            ConnectableSchemaNode = connectableSchemaNode;

            GetSignalInfo();
            InitConnections(getConnectionViewModel);
        }

        private void GetSignalInfo()
		{
			var componentNodeViewModel = ConnectableSchemaNode as ComponentNodeViewModel;

		    if (componentNodeViewModel != null)
		    {
			    // Shares the component's info instance, so edits show in both places; Single
			    // throws unless exactly one signal has this Id.
			    Info = componentNodeViewModel.Info.Signals.Single(x => x.Id == Model.Id);
			}
		    else if (ConnectableSchemaNode is PortalNodeViewModel portalNodeViewModel)
		    {
			    // Picks the portal's info wrapper whose model equals this signal's info model.
			    Info = portalNodeViewModel.Info.Signals.Single(x => x.Model == Model.Info);
			}
		    else
		    {
			    // No component context, so the display name is not evaluated as an expression.
			    Info = new SignalInfoViewModel(Model.Info);
			}
        }
        
        private void InitConnections(Func<Connection, ConnectionViewModel> getConnectionViewModel)
        {
            // Keeps view models paired with the model's connections; each connection's view model
            // is found through its Model and created by CreateConnection.
            Connections = new ViewModelCollectionProxy<ConnectionViewModel, Connection>(
                Model.Connections,
                c => c.Model,
                c => CreateConnection(c, getConnectionViewModel));

            Connections.CollectionChanged += Connections_CollectionChanged;
        }

        private void Connections_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            RaisePropertyChanged(() => NumberOfConnections);
        }

	    private ConnectionViewModel CreateConnection(Connection connection, Func<Connection, ConnectionViewModel> createVm)
        {
            // Clone passes no factory, so the view model is then built against the node's schema.
            var connectionVm = createVm == null
                ? new ConnectionViewModel(_connectableSchemaNode.Schema, connection)
                : createVm.Invoke(connection);
	        
            // Output signals become the start of a connection; every other type, input included,
            // becomes the end.
            switch (Type)
            {
                case SignalType.Output:
                    connectionVm.StartSignal = this;
                    break;
                default:
                    connectionVm.EndSignal = this;
                    break;
            }

            return connectionVm;
        }

        private string GetMemoryOffsetString()
        {
            switch (Type)
            {
                case SignalType.Input:
                    // An input shows its first connection's source offset, or "-" when
                    // unconnected.
                    return Connections.Any()
                               ? Connections.First().StartSignal.MemoryOffset.ToString(
                                   System.Globalization.CultureInfo.InvariantCulture)
                               : "-";
                default:
                    return MemoryOffset.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        private string GetToolTip()
        {
            var name = EvaluatedDisplayName;

            if (string.IsNullOrEmpty(name))
            {
                if (string.IsNullOrEmpty(Info.DataType.Name))
                    return null;

                return Info.DataType.Name;
            }

            // For example, a name Speed with a data type named X gives "Speed (X)"; with no name
            // only the type name is returned, and null when that is empty too.
            return string.Format("{0} ({1})", name, Info.DataType.Name);
        }
        public bool CanCloseSpecificConnection(ConnectionViewModel connection)
        {
            // The end already attached to the connection being drawn, with the start preferred.
            var signalToClose = connection.StartSignal ?? connection.EndSignal;

            if (this == signalToClose)
                return false;

            //Check if same SignalType
            if (Type == signalToClose?.Type)
                return false;

            // Check if same datatype
            if (!(Info.DataType is UnknownDataType) && !(signalToClose.Info.DataType is UnknownDataType) && !Info.DataType.Equals(Info.DataType, signalToClose.Info.DataType))
                return false;

            // Check if Portal input already connected.
            var portalSchemaNode = ConnectableSchemaNode as PortalNodeViewModel;
            if (portalSchemaNode != null)
            {
                // For portals the query alone decides, so the input-already-connected check below
                // is skipped.
                return Query<bool>(new PortalEntryIsConnectableQuery
                {
                    PortalInfo = portalSchemaNode.Info,
                    Entry = Entry,
                    SignalInfo = Info
                });
            }

            // Check if input already connected
            if (Type == SignalType.Input && Connections.Count > 0)
                return false;

            return true;
        }

        internal void Tombstone()
        {
            // Nulls the node, but the model keeps its reference because the setter ignores null.
            ConnectableSchemaNode = null;

            foreach (var connectionViewModel in Connections)
            {
                connectionViewModel.Tombstone();
            }

            Connections.Tombstone();
            // Afterwards Connections is null, so NumberOfConnections, CanStartConnection and
            // GetMemoryOffsetString must not be used.
            Connections = null;
        }

		public new object Clone()
		{
			// Memberwise copy: Info, the node and the overrides are shared with the original, and
			// the model, entry and connections are replaced below.
			var model = (SignalViewModel)base.MemberwiseClone();
			model.Model = (Signal) Model.Clone();
			model.Entry = (EntryViewModel)Entry.Clone();
            model.Connections = new ViewModelCollectionProxy<ConnectionViewModel, Connection>(
                Connections.Select(c => (Connection)((SchemaItem)c.Model).Clone()).ToList(),
                vm => vm.Model, m => model.CreateConnection(m, null));

			return model;
		}
    }
}
