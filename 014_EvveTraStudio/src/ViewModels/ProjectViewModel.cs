/*
 * Wraps a Project model in a view model that builds the unit, portal and schema view models, links
 * them to each other and to the schema designers, and handles removing, naming and reordering
 * project items. The constructor order matters: connection view models come first, then portals,
 * so that units and schemas can resolve models through the lookup functions; only then can the
 * portal infos be linked to the portal nodes the schemas created. Removal of units, and of portals
 * or signals in use, is only requested through events, and subscribers decide whether the Remove
 * methods run. Other parts of the app are notified through Messenger messages. Tombstone undoes
 * the event subscriptions and the designer back-references.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Input;
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.Features.ProjectExplorer;
using EvveTra.Studio.Features.ProjectManagement;
using EvveTra.Studio.Features.SchemaHandling;
using EvveTra.Studio.Core.Extensions;
using EvveTra.Studio.HelpClasses;
using EvveTra.Studio.Infrastructure;
using EvveTra.Studio.Messages;
using EvveTra.Studio.Model;
using EvveTra.Studio.Queries;
using EvveTra.Windows.Core.Commands;
using System.Runtime.Versioning;
using EvveTra.Studio.Contexts;

namespace EvveTra.Studio.ViewModels
{
	public class ProjectViewModel : InfrastructureViewModel
	{
		#region Fields

		/// <summary>
		/// Maps a connection model to the one view model built for it in the constructor; the
		/// dictionary indexer throws KeyNotFoundException for a connection that did not exist then.
		/// </summary>
		readonly Func<Connection, ConnectionViewModel> GetConnectionVm;
		readonly Func<PortalInfo, PortalInfoViewModel> GetPortalVm;
		FirmwareViewModel? _currentFirmware;
		readonly IUserContext? _userContext;

		#endregion


		#region Constructors

		/// <summary>
		/// Leaves every collection, lookup and the Project null; only the other constructor sets
		/// them up.
		/// </summary>
		public ProjectViewModel()
		{
		}


		/// <summary>
		/// schemaDesigners is not checked but is enumerated below, so it must be non-null.
		/// </summary>
		public ProjectViewModel(
				List<SchemaDesignerViewModel> schemaDesigners, Project project, FirmwareViewModel firmware, IUserContext userContext)
			: this()
		{
			#region Preconditions

			if (project == null)
			{
				throw new ArgumentNullException("project");
			}

			if (firmware == null)
			{
				throw new ArgumentNullException("firmware");
			}

			#endregion

			_userContext = userContext;

			SchemaDesigners = schemaDesigners;
			Project = project;
			// Goes through the setter, so the firmware is also written into the Project model.
			CurrentFirmware = firmware;

			VirtualCanvases = new List<CanvasForPrint>();

			// Builds a connection view model per connection in each schema, giving it the designer
			// whose SchemaId matches that schema, or null if there is none. Each ToDictionary
			// throws ArgumentException if the same connection instance appears twice.
			var connectionViewModels =
				Project.Schemas.Select(schema => schema.SchemaItems.OfType<Connection>().Select(c => new ConnectionViewModel(schemaDesigners.FirstOrDefault(sd => sd.SchemaId == schema.Id), c)).ToDictionary(cvm => cvm.Model))
				.SelectMany(res => res)
				.ToDictionary(item => item.Key, item => item.Value);

			// The lambda captures a dictionary that is fixed here, so connections added to schemas
			// later are not found through it.
			GetConnectionVm = c => connectionViewModels[c];

			// Portal infos added to the model later get a new view model built with a null first
			// argument.
			Portals =
				new ViewModelCollectionProxy<PortalInfoViewModel, PortalInfo>(Project.Portals, pivm => pivm.Model,
				                                                              pi => new PortalInfoViewModel(null, pi, true));

			// A snapshot of the portals present now. GetPortalVm cannot resolve portals added
			// afterwards.
			var portalViewModels = Portals.ToDictionary(pvm => pvm.Model);

			GetPortalVm = pi => portalViewModels[pi];

			Units =
				new ViewModelCollectionProxy<UnitViewModel, Unit>(
					Project.Units, uvm => uvm.Model, u => new UnitViewModel(u, this, false, GetConnectionVm));

			// Unsubscribed in Tombstone.
			Units.CollectionChanged += UnitsOnCollectionChanged;

			Schemas = new ViewModelCollectionProxy<SchemaViewModel, Schema>(
				Project.Schemas, svvm => svvm.Model,
				s => new SchemaViewModel(s, this, GetConnectionVm, GetPortalVm));

			// Schema view models must exist first, because the portal node view models looked up
			// here are the ones they created. The ToDictionary throws if two nodes share a model.
			var portalNodeViewModels = Schemas.SelectMany(s => s.SchemaNodes.OfType<PortalNodeViewModel>()).ToDictionary(pnvm => pnvm.Model);

			foreach (var portalInfoViewModel in Portals)
			{
				portalInfoViewModel.InitPortals(pn => portalNodeViewModels[pn]);
			}

			foreach (var schemaDesigner in SchemaDesigners)
			{
				schemaDesigner.Project = this;
				// A designer gets a null Schema if no schema has its SchemaId.
				schemaDesigner.Schema = Schemas.FirstOrDefault(s => s.Model.Id == schemaDesigner.SchemaId);
			}
		}

		#endregion

		#region Public members

		#region Read only properties

		public Project Project { get; }

		/// <summary>
		/// RemoveFromCopyPasteLookups removes entries whose value is the Guid of a deleted portal.
		/// </summary>
		public Dictionary<Guid, Guid> CopiedPortalGuidLookup
		{
			get { return Project.CopiedPortalGuidLookup; }
		}

		public Dictionary<Guid, Guid> CopiedSignalInfoGuidLookup
		{
			get { return Project.CopiedSignalInfoGuidLookup; }
		}

		public IUserContext? UserContext
		{
			get { return _userContext; }
		}


		public bool NeverSaved
		{
			get
			{
				return Project.NeverSaved;
			}
			set
			{
				Project.NeverSaved = value;
			}
		}

		#endregion

		#region Read/write properties
		/// <summary>
		/// Setting the same reference does nothing. Otherwise the new firmware's model is mirrored
		/// into Project before change notification is raised.
		/// </summary>
		public FirmwareViewModel? CurrentFirmware
		{
			get
			{
				return _currentFirmware;
			}
			set
			{
				if (_currentFirmware == value)
				{
					return;
				}
				_currentFirmware = value;
				Project.CurrentFirmware = _currentFirmware.firmware;
				RaisePropertyChanged(() => CurrentFirmware);
			}
		}
		public string Name => Project.Name;

		public SchemaSize SchemaSize
		{
			get
			{
				return Project.SchemaSize;
			}
			set
			{
				if (Project.SchemaSize == value)
				{
					return;
				}
				Project.SchemaSize = value;
				RaisePropertyChanged(() => SchemaSize);
				// The designers resize their printable areas on this message.
				SendMessage(new SchemaSizeUpdatedMessage());
			}
		}

		public uint FileFormatVersion
		{
			get
			{
				return Project.FileFormatVersion;
			}
			set
			{
				if (Project.FileFormatVersion == value)
				{
					return;
				}
				Project.FileFormatVersion = value;
				RaisePropertyChanged(() => FileFormatVersion);
			}
		}

		public ViewModelCollectionProxy<UnitViewModel, Unit> Units { get; set; }

		public ViewModelCollectionProxy<PortalInfoViewModel, PortalInfo> Portals { get; private set; }

		public ViewModelCollectionProxy<SchemaViewModel, Schema> Schemas { get; set; }

		/// <summary>
		/// Null when SchemaDesigners is null or no designer shows the default schema.
		/// </summary>
		public SchemaDesignerViewModel? DefaultSchemaDesigner =>
			SchemaDesigners?.FirstOrDefault(sd => sd.SchemaId == Schema.WellKnownId.Default);

		public List<SchemaDesignerViewModel> SchemaDesigners { get; set; }
		public List<CanvasForPrint> VirtualCanvases { get; set; }

		public bool HasMasterUnit
		{
			get
			{
				return Project.GetMasterUnit() != null;
			}
		}

		public UnitViewModel? GetMasterUnit()
		{
			return GetMasterUnit(null);
		}

		/// <summary>
		/// Finds the master unit in the model, optionally ignoring one unit, then maps it to its
		/// view model. SingleOrDefault returns null if no unit view model wraps it and throws if
		/// more than one does.
		/// </summary>
		public UnitViewModel? GetMasterUnit(
			UnitViewModel? unitToExcludeInSearch)
		{
			var masterUnit = unitToExcludeInSearch == null
				? Project.GetMasterUnit()
				: Project.GetMasterUnit(unitToExcludeInSearch.Model);
			if (masterUnit != null)
			{
				return Units.SingleOrDefault(u => u.Model == masterUnit);
			}

			return null;
		}

		#endregion

		#region Commands
		RelayCommand<object>? _removeCommand;
		/// <summary>
		/// Created on first access. CanExecute rejects null, the explorer root, the portal and
		/// signal collection nodes, and channels.
		/// </summary>
		public ICommand RemoveCommand =>
			_removeCommand ?? (_removeCommand = new RelayCommand<object>(RemoveProjectItem,
			                                                               item => item != null // cannot remove root node
			                                                                  && !(item is ProjectExplorerViewModel)
			                                                                  && !(item is PortalCollectionViewModel)
			                                                                  && !(item is PortalSignalsCollectionViewModel)
			                                                                  && !(item is ChannelViewModel)));
		#endregion

		#region Events

		public event Action<UnitViewModel>?
			MasterUnitAlreadySetErrorMessageDisplaying;

		public void OnMasterUnitAlreadySetErrorMessageDisplaying(
			UnitViewModel currentMasterUnit)
		{
			if (MasterUnitAlreadySetErrorMessageDisplaying != null)
			{
				MasterUnitAlreadySetErrorMessageDisplaying(currentMasterUnit);
			}
		}

		public event Action<PortalInfoViewModel, ProjectViewModel>? RemovePortalConfirmationRequested;

		public void OnRemovePortalConfirmationRequested(PortalInfoViewModel portal, ProjectViewModel project)
		{
			if (RemovePortalConfirmationRequested != null)
			{
				RemovePortalConfirmationRequested(portal, project);
			}
		}

		public event Action<SignalInfoViewModel, PortalInfoViewModel, ProjectViewModel>? RemoveSignalConfirmationRequested;

		public void OnRemoveSignalConfirmationRequested(SignalInfoViewModel signal, PortalInfoViewModel portal,
		                                                ProjectViewModel project)
		{
			if (RemoveSignalConfirmationRequested != null)
			{
				RemoveSignalConfirmationRequested(signal, portal, project);
			}
		}

		public event Action<UnitViewModel, ProjectViewModel>? RemoveUnitConfirmationRequested;

		internal void
			OnRemoveUnitConfirmationRequested(UnitViewModel unit, ProjectViewModel project)
		{
			RemoveUnitConfirmationRequested?.Invoke(unit, project);
		}

		#endregion
		#region Methods

		/// <summary>
		/// Broadcasts a message on every add, remove or reset of Units.
		/// </summary>
		private void UnitsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs notifyCollectionChangedEventArgs)
		{
			Messenger.Send(new ProjectUnitsChangedMessage());
		}

		/// <summary>
		/// Each unit is tombstoned before the proxy itself. The handler is removed so Units no
		/// longer sends messages. Designers drop their reference to this project. Portals is left
		/// null, so later calls that use it throw NullReferenceException.
		/// </summary>
		public void Tombstone()
		{
			foreach (var unit in Units)
			{
				unit.Tombstone();
			}
			Units.Tombstone();

			Units.CollectionChanged -= UnitsOnCollectionChanged;
			foreach (var sd in SchemaDesigners)
			{
				sd.Project = null;
			}

			Portals.Tombstone();
			Portals = null;
		}


		/// <summary>
		/// Dispatches on the selected item's type: unit, portal, or project explorer signal; any
		/// other item is ignored.
		/// </summary>
		public void RemoveProjectItem(
			object item)
		{
			// is unit selected
			var unit = item as UnitViewModel;
			if (unit != null)
			{
				// Removing the master unit is blocked when the check reports components that need
				// one. In that case an error message naming the current master is sent and nothing
				// else happens.
				if (unit.IsProjectMaster)
				{
					// is it possible to remove unit? check if any component in any schema requires master unit
					var checkForComponentsMissingRequiredMasterUnitResult = this.Command<CheckForComponentsMissingRequiredMasterUnitResult>(
						new CheckForComponentsMissingRequiredMasterUnitCommandHandler(
							new CheckForComponentsMissingRequiredMasterUnitCommand(this)
							{
								ForceNoMasterUnitTypes = true
							}));
					if (!checkForComponentsMissingRequiredMasterUnitResult.IsValid)
					{
						// found components requiring master unit, send user appropriate error message
						Messenger.Send(
							new ProjectMasterUnitIsRequiredByComponentsInSchemaMessage(GetMasterUnit(), checkForComponentsMissingRequiredMasterUnitResult));
						return;
					}
				}

				// The unit is not removed here. Subscribers to RemoveUnitConfirmationRequested
				// decide, and the toolbox refresh is requested in either case.
				OnRemoveUnitConfirmationRequested(unit, this);
				this.SendMessage(new RefreshComponentToolboxMessage());
				return;
			}

			// is portal selected
			var portal = item as PortalViewModel;
			if (portal != null)
			{
				var portalInfoViewModel = portal.Portal;
				// A portal with nodes placed in schemas needs confirmation. An unused one is
				// removed at once.
				if (portalInfoViewModel.NumberOfNodes > 0)
				{
					OnRemovePortalConfirmationRequested(portalInfoViewModel, this);
					return;
				}

				RemovePortal(portalInfoViewModel);
				return;
			}

			// is signal selected
			var signal = item as EvveTra.Studio.Features.ProjectExplorer.SignalViewModel;
			if (signal != null)
			{
				var portalInfoViewModel = signal.Portal;
				var signalInfo = signal.Signal;

				// Confirmation is requested only when some node of the portal has a signal whose
				// Info is this signal. Otherwise it is removed from the portal info's Signals
				// without touching connections. The active designer is refreshed either way.
				if (portalInfoViewModel.Portals.SelectMany(p => p.Signals).Any(s => s.Info == signalInfo))
				{
					OnRemoveSignalConfirmationRequested(signalInfo, portalInfoViewModel, this);
				}
				else
				{
					portalInfoViewModel.Signals.Remove(signalInfo);
				}

				this.SendMessage(new RefreshActiveSchemaDesignerMessage());
			}
		}

		/// <summary>
		/// Channel nodes are deleted before the unit node, and the unit leaves Units last. A node
		/// whose Schema is null is skipped.
		/// </summary>
		public void RemoveUnit(UnitViewModel unit)
		{
			// first remove all connections
			foreach (var channelViewModel in unit.ChannelGroups.SelectMany(cg => cg.Channels))
			{
				var sdFromIn = channelViewModel.InChannelNode.Schema;
				var sdFromOut = channelViewModel.OutChannelNode.Schema;

				sdFromIn?.DeleteItem(channelViewModel.InChannelNode, false);
				sdFromOut?.DeleteItem(channelViewModel.OutChannelNode, false);
			}

			var sd = unit.UnitNode.Schema;
			sd?.DeleteItem(unit.UnitNode, false);
			Units.Remove(unit);
		}

		public void RemovePortal(PortalInfoViewModel portal)
		{
			Portals.Remove(portal);

			RemoveFromCopyPasteLookups(portal);
		
			// remove all associated portal nodes
			var portalNodes = portal.Portals.ToList();
			foreach (var portalNodeViewModel in portalNodes)
			{
				var sd = portalNodeViewModel.Schema;
				sd.DeleteItem(portalNodeViewModel, false);
			}
		}

		/// <summary>
		/// ToArray materialises the matches first, because removing from a Dictionary while
		/// enumerating it throws InvalidOperationException. Only entries whose value matches are
		/// removed. The portal's own signals are cleared from their lookup too.
		/// </summary>
		private void RemoveFromCopyPasteLookups(PortalInfoViewModel portal)
		{
			foreach (var item in CopiedPortalGuidLookup.Where(x => x.Value.Equals(portal.Guid)).ToArray())
			{
				CopiedPortalGuidLookup.Remove(item.Key);
			}

			foreach (var signalInfo in portal.Signals)
			{
				RemoveFromCopyPasteLookups(signalInfo);
			}

		}

		private void RemoveFromCopyPasteLookups(SignalInfoViewModel signalInfo)
		{
			foreach (var item in CopiedSignalInfoGuidLookup.Where(x => x.Value.Equals(signalInfo.Guid)).ToArray())
			{
				CopiedSignalInfoGuidLookup.Remove(item.Key);
			}
		}


		/// <summary>
		/// Removes the signal from the portal, then deletes, in every designer, each connection
		/// that starts or ends on it. &amp;&amp; binds tighter than ||, so either end matching is
		/// enough.
		/// </summary>
		public void RemoveSignal(
			SignalInfoViewModel signal, PortalInfoViewModel portal)
		{
			portal.Signals.Remove(signal);

			// remove all connections that use signal

			foreach (var projectSchemaDesignerViewModel in SchemaDesigners)
			{
				// Materialised with ToList before any DeleteItem call changes Nodes.
				var connections =
					projectSchemaDesignerViewModel.Nodes.OfType<ConnectionViewModel>().Where(
						c => c.StartSignal != null && c.StartSignal.Info == signal || c.EndSignal != null && c.EndSignal.Info == signal).ToList();

				foreach (var c in connections)
				{
					projectSchemaDesignerViewModel.DeleteItem(c, false);
				}
			}
		}

		public void AddPortal(PortalInfoViewModel portal)
		{
			Portals.Add(portal);
		}

		public void AddPortalNode(PortalNodeViewModel portal, SchemaViewModel schema)
		{
			schema.SchemaNodes.Add(portal);
		}

		public void AddRectangleNode(
			RectangleNodeViewModel rectangle, SchemaViewModel schema)
		{
			schema.SchemaNodes.Add(rectangle);
		}

		public void AddPrintableAreaNode(
			PrintableAreaNodeViewModel printableArea, SchemaViewModel schema)
		{
			schema.SchemaNodes.Add(printableArea);
		}

		public void AddTextBoxNode(
			TextBoxNodeViewModel textbox, SchemaViewModel schema)
		{
			schema.SchemaNodes.Add(textbox);
		}

		/// <summary>
		/// The query is given the default portal name as the requested name.
		/// </summary>
		public string GetNewPortalName()
		{
			return this.Query(new NextUsablePortalNameQuery
			{
				Project = this,
				RequestedName = ProjectExplorerRes.DefaultNewPortalName
			});
		}

		/// <summary>
		/// With no portal, the default name is returned unchecked. Otherwise a counter suffix is
		/// added until the name is free. Example: if "X" and "X (1)" exist, "X (1)" is tried first,
		/// then "X (2)", which is returned.
		/// </summary>
		public string? GetNewSignalName(
			PortalInfoViewModel? portal = null)
		{
			var newSignalName = ProjectExplorerRes.DefaultNewSignalName;

			if (portal == null)
			{
				return newSignalName;
			}

			var count = 1;
			while (portal.Signals.Any(s => s.Name == newSignalName))
			{
				newSignalName = $"{ProjectExplorerRes.DefaultNewSignalName} ({count++})";
			}

			return newSignalName;
		}

		public void NotifyOfChangedMasterUnit()
		{
			Messenger.Send(new ChangedProjectMasterMessage());
		}

		public void NotifyOfChangedSortOrder(SchemaDesignerViewModel? activeDesigner)
		{
			Messenger.Send(new ReArrangeDocumentsRequest
			{
				ActiveDesigner = activeDesigner
			});
		}

		/// <summary>
		/// Returns 0 when there is no master unit; otherwise returns what UpdateOutputMemoryOffsets
		/// reports.
		/// </summary>
		public uint GetUsedComponentMemoryBits()
		{
			var masterUnit = Project.GetMasterUnit();
			if (masterUnit == null)
			{
				return 0;
			}

			return Project.UpdateOutputMemoryOffsets();
		}

		/// <summary>
		/// The command builds the schema model for Project. The view model is wrapped with the
		/// shared lookups and added to Schemas.
		/// </summary>
		public SchemaViewModel CreateSchema()
		{
			var schema =
				this.Command<Schema>(
					new CreateDefaultSchemaCommandHandler(
						new CreateDefaultSchemaCommand
						{
							Project = Project
						}));
			var schemaVm = new SchemaViewModel(schema, this, GetConnectionVm, GetPortalVm);
			Schemas.Add(schemaVm);
			return schemaVm;
		}

		/// <summary>
		/// Clamps bySchema's SortIndex to 0..count-1, finds the gap left in the sequence, and
		/// shifts the schemas between the gap and the new index toward it. Example: with indices
		/// 0,1,2,3, moving the schema at 3 to 1 gives sorted 0,1,1,2. The max 2 is below 3, so
		/// gap=3, and the other schemas at 1 and 2 become 2 and 3.
		/// </summary>
		public void ResortSchemas(SchemaViewModel bySchema, bool byDelete = false)
		{
			var currentSchema = bySchema;
			var newIndex = bySchema.Model.SortIndex;

			var max = Project.Schemas.Count - 1;

			if (newIndex > max)
			{
				newIndex = max;
			}
			else if (newIndex < 0)
			{
				newIndex = 0;
			}

			bySchema.Model.SortIndex = newIndex;

			if (Schemas.Count > 1)
			{
				var sorted = Schemas.Select(s => s.Model.SortIndex).OrderBy(i => i).ToArray();
				int gap;

				// No schema is at 0, so the gap is at the start.
				if (sorted.Min() > 0)
				{
					gap = 0;
				}
				else if (sorted.Max() < Project.Schemas.Count - 1)
				{
					gap = max;
				}
				else
				{
					// Both ends are filled, so the first index missing inside the range is the
					// gap. If none is missing, there is nothing to shift, and the method returns
					// before titles are updated.
					var missing = Enumerable.Range(sorted.Min(), sorted.Length).Except(sorted);

					if (missing.IsNullOrEmpty())
					{
						return;
					}

					gap = missing.FirstOrDefault();
				}

				if (gap > newIndex)
				{
					var affectedSchemas = Schemas.Where(s => s.Model.SortIndex >= newIndex && s.Model.SortIndex < gap && s.Model.Id != currentSchema.Model.Id);

					foreach (var schemaViewModel in affectedSchemas)
					{
						schemaViewModel.Model.SortIndex++;
					}
				}
				else
				{
					var affectedSchemas = Schemas.Where(s => s.Model.SortIndex <= newIndex && s.Model.SortIndex > gap && s.Model.Id != currentSchema.Model.Id);

					foreach (var schemaViewModel in affectedSchemas)
					{
						schemaViewModel.Model.SortIndex--;
					}
				}
			}

			foreach (var schemaDesigner in SchemaDesigners)
			{
				schemaDesigner.UpdateTitle();
			}

			// After a delete, no rearrangement request is sent.
			if (!byDelete)
			{
				NotifyOfChangedSortOrder(SchemaDesigners.FirstOrDefault(sd => sd.Schema.Model.Id == bySchema.Model.Id));
			}
		}

		#endregion

		#endregion
	}

	/// <summary>
	/// Carries no data; receivers react to the message type alone.
	/// </summary>
	public class ProjectUnitsChangedMessage
	{
	}

	public class ChangedProjectMasterMessage
	{
	}

	/// <summary>
	/// One canvas prepared for printing, with its title and printable size. ProjectViewModel starts
	/// VirtualCanvases empty.
	/// </summary>
	public class CanvasForPrint
	{
		public string Title { get; set; }

		public EvveTra.Wpf.Controls.VirtualCanvas Canvas { get; set; }

		public double PrintableWidth { get; set; }

		public double PrintableHeight { get; set; }
    }
}
