/*
 * Wraps a PortalInfo model for display and exposes its signals and portal nodes as proxied
 * view-model collections. Their counts and formatted count texts are re-announced whenever either
 * collection changes. The constructor always builds Signals. It builds Portals from the schema
 * designer unless doNotInitPortals is set, and in that case the caller must later call the public
 * InitPortals with its own factory.
 */
using EvveTra.Studio.Features.ProjectExplorer;
using EvveTra.Studio.Infrastructure;
using EvveTra.Studio.Model;
using System.Collections.Specialized;

namespace EvveTra.Studio.ViewModels
{
	public class PortalInfoViewModel : InfrastructureViewModel
	{
		public PortalInfo Model { get; set; }

		public uint Id => Model.Id;

		public System.Guid Guid => Model.Guid;

		public string Name
		{
			get => Model.Name;
			set
			{
				if (Model.Name == value) return;
				Model.Name = value;
				
				RaisePropertyChanged(() => Name);
			}
		}

		public ViewModelCollectionProxy<SignalInfoViewModel, SignalInfo> Signals { get; private set; }

		public ViewModelCollectionProxy<PortalNodeViewModel, PortalNode> Portals { get; private set; }

		public PortalInfoViewModel(SchemaDesignerViewModel schemaDesigner, PortalInfo model, bool doNotInitPortals = false)
		{
			// Model is assigned first because Id, Guid, Name and the public InitPortals all read
			// it.
			Model = model;
			if (!doNotInitPortals)
			{
				InitPortals(schemaDesigner, model);
			}
			InitSignals(model);
		}

		private void InitSignals(PortalInfo info)
		{
			Signals = new ViewModelCollectionProxy<SignalInfoViewModel, SignalInfo>
			(
				info.Signals,
				vm => vm.Model,
				model => new SignalInfoViewModel(model)
			);

			Signals.CollectionChanged += SignalCollectionChanged;
		}

		/// <summary>
		/// Each portal node model already in the info gets a view model that wraps it.
		/// </summary>
		private void InitPortals(SchemaDesignerViewModel schemaDesigner, PortalInfo info)
		{
			Portals = new ViewModelCollectionProxy<PortalNodeViewModel, PortalNode>
			(
				info.Portals,
				vm => vm.Model,
				model => new PortalNodeViewModel(schemaDesigner, model, this, null)
			);

			Portals.CollectionChanged += PortalCollectionChanged;
		}

		public void InitPortals(System.Func<PortalNode, PortalNodeViewModel> getPortalNodeVm)
		{
			Portals = new ViewModelCollectionProxy<PortalNodeViewModel, PortalNode>
			(
				Model.Portals,
				vm => vm.Model,
				getPortalNodeVm
			);

			Portals.CollectionChanged += PortalCollectionChanged;
		}

		private void PortalCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// The text is derived from the count, so both are raised together.
			RaisePropertyChanged(() => NumberOfNodes);
			RaisePropertyChanged(() => NumberOfNodesText);
		}

		private void SignalCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			RaisePropertyChanged(() => NumberOfSignals);
			RaisePropertyChanged(() => NumberOfSignalsText);
		}

		public int NumberOfNodes => Portals.Count;

		public string NumberOfNodesText => string.Format(ProjectExplorerRes.NumberOfNodesText, NumberOfNodes);

		public int NumberOfSignals => Signals.Count;

		public string NumberOfSignalsText => string.Format(ProjectExplorerRes.NumberOfSignalsText, NumberOfSignals);
	}
}
