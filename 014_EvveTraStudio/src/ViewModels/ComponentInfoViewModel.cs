/*
 * Edits a ComponentInfo model from the view. Most setters write straight to the model, return
 * early when the value is unchanged, and raise notifications for the property and for properties
 * derived from it. Input signals, output signals and properties are exposed through
 * ViewModelCollectionProxy wrappers built in Init, with filtered views that hide signals marked
 * IsHidden. Master-unit compatibility is checked against MainWindowViewModel.CurrentProject, and
 * GetNewPropertyId and GetNewSignalId choose the next ID from the current lists.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Data;
using System.Windows.Media;
using EvveTra.Studio.Features.ComponentToolbox;
using EvveTra.Studio.Features.ComponentToolbox.Handlers;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using EvveTra.Studio.Model;
using EvveTra.Studio.ViewModels.Resources;

namespace EvveTra.Studio.ViewModels
{
	using Math = System.Math;
	public class ComponentInfoViewModel : ViewModelBase, ICloneable
	{
		private ComponentInfoGroupViewModel _group;
		#region Properties

		public ComponentInfo ComponentInfo { get; set; }
		public FirmwareViewModel Firmware { get; set; }
		/// <summary>
		/// Maps a model group to its view model. Init uses it to set Group, and Clone passes it on
		/// to the copy.
		/// </summary>
		public Func<ComponentInfoGroup, ComponentInfoGroupViewModel> GetComponentGroupViewModel { get; }

		public uint Id
		{
			get { return ComponentInfo.Id; }
			set
			{
				if (ComponentInfo.Id == value)
					return;

				ComponentInfo.Id = value;
				// UniqueId and IdHexRepresentation are re-raised along with Id; the Revision
				// setter also re-raises UniqueId.
				RaisePropertyChanged(() => Id);
                RaisePropertyChanged(() => UniqueId);
                RaisePropertyChanged(() => IdHexRepresentation);
			}
		}
	    public ulong UniqueId => ComponentInfo.UniqueId;

		/// <summary>
		/// X2 pads to at least two uppercase hex digits, so Id 10 gives "(0x0A)" and Id 300 gives
		/// "(0x12C)".
		/// </summary>
		public string IdHexRepresentation => $"(0x{Id:X2})";

		public string Name
		{
			get { return ComponentInfo.Name; }
			set
			{
				if (ComponentInfo.Name == value)
					return;

				ComponentInfo.Name = value;
				RaisePropertyChanged(()=>Name);
				RaisePropertyChanged(() => DisplayName);
			}
		}

		public SolidColorBrush ComponentColor
		{
			get
			{
                // The master-unit check runs again on every read and creates a new brush each
                // time: an invalid result shows Gray, anything else Black.
                var result = Command(new CheckForComponentMissingRequiredMasterUnitCommandHandler(new CheckForComponentMissingRequiredMasterUnitCommand(MainWindowViewModel.CurrentProject, this)));

				if (!result.IsValid)
					return new SolidColorBrush(System.Windows.Media.Colors.Gray);


				return new SolidColorBrush(System.Windows.Media.Colors.Black);
			}
		}

		public bool IsMasterCompatible
		{
			get => _isMasterCompatible;
			set
			{
				if (_isMasterCompatible == value)
					return;
				
				_isMasterCompatible = value;
				RaisePropertyChanged(()=>IsMasterCompatible);
			}
		}

		public void EvaluateMasterCompatibility()
		{
			// With no current project the flag keeps its previous value, which starts as true from
			// its field initializer.
			if(MainWindowViewModel.CurrentProject != null)
			{
				var result = Command(new CheckForComponentMissingRequiredMasterUnitCommandHandler(new CheckForComponentMissingRequiredMasterUnitCommand(MainWindowViewModel.CurrentProject, this)));
				IsMasterCompatible = result.IsValid;

			}	
		}

		public string ShortForm
		{
			get { return ComponentInfo.ShortForm; }
			set
			{
				if (ComponentInfo.ShortForm == value)
					return;

				ComponentInfo.ShortForm = value;
				RaisePropertyChanged(()=>ShortForm);
				RaisePropertyChanged(()=>DisplayName);
			}
		}

        /// <summary>
        /// An empty or null ShortForm falls back to Name, so ShortForm "" with Name "Relay" gives
        /// "Relay". Both the Name and ShortForm setters notify DisplayName.
        /// </summary>
        public string DisplayName => !string.IsNullOrEmpty(ShortForm) ? ShortForm : Name;

        /// <summary>
        /// The firmware version is appended in parentheses only when Firmware is set. None of the
        /// setters raise a DisplayText notification.
        /// </summary>
        public string DisplayText => $"{DisplayName}, {ComponentEditorRes.ComponentVersionLabelText} {Revision}" + (Firmware != null ? " (" + Firmware.Version + ")" : string.Empty);

        public ComponentType Type
		{
			get { return ComponentInfo.Type; }
			set
			{
				if (ComponentInfo.Type == value)
					return;

				ComponentInfo.Type = value;
				RaisePropertyChanged(() => Type);
			}
		}
		public string ListItemName
		{
			get
			{
				var sb = new StringBuilder();

				// A leading "* " marks a new revision or a new component.
				if (IsNewRevision || IsNewComponent)
					sb.Append("* ");

				// The revision is shown only when the firmware lists a component with this Id but
				// a different revision. For example, Name "Fan", Id 26 and Revision 2, against a
				// firmware entry with Id 26 and revision 1, give "Fan (0x1a, revision 2)". The hex
				// here is lowercase, unlike IdHexRepresentation.
				if (Firmware != null && Firmware.Components.Any(c => c.Id == ComponentInfo.Id && c.Revision != ComponentInfo.Revision))
					sb.AppendFormat("{0} (0x{1:x2}, revision {2})", Name, Id, Revision);
				else
					sb.AppendFormat("{0} (0x{1:x2})", Name, Id);

				return sb.ToString();
			}
		}

		public byte Revision
		{
			get { return ComponentInfo.Revision;}
			set
			{
				if (ComponentInfo.Revision == value)
					return;

				ComponentInfo.Revision = value;
				RaisePropertyChanged(()=>Revision);
				RaisePropertyChanged(() => UniqueId);
			}
		}
		public bool IsNewRevision
		{
			get { return ComponentInfo.IsNewRevision; }
			set
			{
				if (ComponentInfo.IsNewRevision == value)
					return;

				ComponentInfo.IsNewRevision = value;
				RaisePropertyChanged(()=>IsNewRevision);
			}
		}
		public bool IsNewComponent
		{
			get { return ComponentInfo.IsNewComponent; }
			set
			{
				if (ComponentInfo.IsNewComponent == value)
					return;

				ComponentInfo.IsNewComponent = value;
				RaisePropertyChanged(()=>IsNewComponent);
			}
		}

		public string RequiredFirmwareVersion
		{
			get { return ComponentInfo.RequiredFirmwareVersion; }
			set
			{
				if (ComponentInfo.RequiredFirmwareVersion == value)
					return;

				ComponentInfo.RequiredFirmwareVersion = value;
				RaisePropertyChanged(()=>RequiredFirmwareVersion);
			}
		}

        public string Description
        {
            get { return ComponentInfo.Description; }
            set
            {
                if (ComponentInfo.Description == value)
                    return;

                ComponentInfo.Description = value;
                RaisePropertyChanged(() => Description);
            }
        }
        public ComponentInfoGroupViewModel Group
		{
			get=> _group;
			set
			{
				if  (_group == value)
					return;

				_group = value;
				// Assigning null clears only the view model reference; ComponentInfo.Group keeps
				// its previous model group.
				if (value!= null)
					ComponentInfo.Group = value.Model;
				RaisePropertyChanged(()=>Group);
			}
		}

		public CollectionViewSource VisibleInputSignals { get; set; }
		public CollectionViewSource VisibleOutputSignals { get; set; }
		public ViewModelCollectionProxy<SignalInfoViewModel, SignalInfo> InputSignals { get; set; }
		public ViewModelCollectionProxy<SignalInfoViewModel, SignalInfo> OutputSignals { get; set; }
		public ViewModelCollectionProxy<PropertyInfoViewModel, PropertyInfo> Properties { get; set; }

		public List<ulong> Compatibilities => ComponentInfo.Compatibilities;

		#region Calculated Properties

		/// <summary>
		/// Union yields the inputs, then the outputs, and drops items that compare equal, giving
		/// one sequence for ID calculation and rendering.
		/// </summary>
		public IEnumerable<SignalInfoViewModel> Signals => InputSignals.Union(OutputSignals);

		public IEnumerable<object> RenderObjects => Signals.Select(r => (object) r);

	    public IEnumerable<HardwareTypeViewModel> AvailableHardware { get; set; }
	    public IEnumerable<HardwareType> AvailableUnitHardware { get; set; }
	    private bool _isMasterCompatible = true;
	    public List<byte> RequiredMasterUnitTypeIds => ComponentInfo.RequiredMasterUnitTypeIds;

	    #endregion

		#endregion

		#region Constructor
		/// <summary>
		/// This constructor leaves ComponentInfo, the proxies and the filtered views null. They
		/// must be assigned before any member that reads them is used.
		/// </summary>
		public ComponentInfoViewModel()
		{
			
		}

		public ComponentInfoViewModel(ComponentInfo componentInfo,Func<ComponentInfoGroup, ComponentInfoGroupViewModel> getComponentGroupVm)
		{
			if (componentInfo == null)
				throw new ArgumentNullException("componentInfo");
			ComponentInfo = componentInfo;
            GetComponentGroupViewModel = getComponentGroupVm;
            Init();
		}

        /// <summary>
        /// ComponentInfo must be assigned first, since every proxy wraps one of its collections.
        /// Each signal view model receives this instance.
        /// </summary>
        private void Init()
        {
            InputSignals = new ViewModelCollectionProxy<SignalInfoViewModel, SignalInfo>(
                ComponentInfo.InputSignals,
                vm => vm.Model,
                model => new SignalInfoViewModel(model, this));
            OutputSignals = new ViewModelCollectionProxy<SignalInfoViewModel, SignalInfo>(
                ComponentInfo.OutputSignals,
                vm => vm.Model,
                model => new SignalInfoViewModel(model, this));

            Properties = new ViewModelCollectionProxy<PropertyInfoViewModel, PropertyInfo>(
                ComponentInfo.Properties,
                vm => vm.PropertyInfo,
                model => new PropertyInfoViewModel(model));

            // Without a lookup delegate Group stays null, because assigning null to the still-null
            // field returns early.
            Group = GetComponentGroupViewModel?.Invoke(ComponentInfo.Group);
            VisibleInputSignals = new CollectionViewSource { Source = InputSignals };
            // The handlers below refresh each view when its list changes or an item raises a
            // property change, so a changed IsHidden takes effect.
            VisibleInputSignals.View.Filter = i => !((SignalInfoViewModel)i).IsHidden;

            VisibleOutputSignals = new CollectionViewSource { Source = OutputSignals };
            VisibleOutputSignals.View.Filter = o => !((SignalInfoViewModel)o).IsHidden;
            
            InputSignals.CollectionChanged += (s, e) => VisibleInputSignals.View.Refresh();
            InputSignals.CollectionItemPropertyChanged += (input, p) => VisibleInputSignals.View.Refresh();
            OutputSignals.CollectionChanged += (s, e) => VisibleOutputSignals.View.Refresh();
            OutputSignals.CollectionItemPropertyChanged += (output, p) => VisibleOutputSignals.View.Refresh();
        }

        /// <summary>
        /// Firmware is assigned after the chained constructor's Init has run, so Init sees it as
        /// null.
        /// </summary>
        public ComponentInfoViewModel(ComponentInfo componentInfo, FirmwareViewModel firmware, Func<ComponentInfoGroup, ComponentInfoGroupViewModel> getComponentGroupVm) : this(componentInfo, getComponentGroupVm)
        {

            Firmware = firmware;
        }

		#endregion

		#region Commands


		#endregion

		#region Methods
	    public uint GetNewPropertyId()
	    {
	        uint startId;
	        switch (Type)
	        {
	            case ComponentType.MasterUnit:
	                startId = 4;
	                break;
	            case ComponentType.PMBus:
	                startId = 2;
	                break;
	            default:
	                startId = 0;
	                break;
	        }
	        // IDs start at 4 for MasterUnit, at 2 for PMBus and at 0 otherwise. The next ID is the
	        // larger of that start and one past the highest existing ID. For a master unit with
	        // IDs 0 and 1, max(4, 2) gives 4; with highest ID 7 it gives 8; with no properties the
	        // start itself is returned.
	        var nextPropertyId = Properties.Any()
	            ? Math.Max(startId, Properties.Max(p => p.Id) + 1)
	            : startId;

	        return nextPropertyId;
	    }

	    public int GetNewSignalId()
	    {
	        // Inputs and outputs share one ID space. Inputs 0 and 1 with output 5 yield 6, and no
	        // signals at all yield 0.
	        var nextSignalId = Signals.Any() ? Signals.Max(x => x.Id) + 1 : 0;
	        return nextSignalId;
	    }

	    #endregion

		#region Message Handlers
		#endregion

		#region Event Handlers
		#endregion

        /// <summary>
        /// The model is deep-cloned through ComponentInfo.Clone, while Firmware,
        /// AvailableHardware and AvailableUnitHardware are shared with the original.
        /// </summary>
        public object Clone()
        {
            // The cloned model gets fresh proxies and views from Init, and its Group is resolved
            // again through the same delegate.
            return new ComponentInfoViewModel((ComponentInfo)ComponentInfo.Clone(null), GetComponentGroupViewModel){Firmware = Firmware, AvailableHardware = AvailableHardware, AvailableUnitHardware = AvailableUnitHardware};
        }
    }
}
