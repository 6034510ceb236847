/*
 * Wraps a UnitType model for binding: its scalar properties pass through to the model and notify
 * only on change, while the unit component, hardware types and binary file info are held as child
 * view models built in the constructor. The UnitComponent setter writes the wrapped ComponentInfo
 * back into the model, keeping both sides paired. An observer on BinaryFileInfo.HasContent
 * re-raises ListBoxDisplayText so lists can flag a missing binary, and Dispose removes that
 * handler. Clone builds a new instance around a cloned model and carries the firmware references
 * over.
 */
using System;
using System.Linq;

namespace EvveTra.Studio.ViewModels
{
    using EvveTra.Studio.Model;
    using EvveTra.Windows.Core;
    using ViewModels.Resources;
    using Model = Model.UnitType;

    public class UnitTypeViewModel : ViewModelBase, System.ICloneable, IDisposable
    {
        private ComponentInfoViewModel _unitComponent;
        /// <summary>
        /// Created in InitBinaryFileObserver and released in Dispose; only the model-taking
        /// constructor sets it.
        /// </summary>
        private PropertyObserver<BinaryFileInfoViewModel> _binaryFileObserver;

        public Model Model { get; set; }

        public FirmwareViewModel Firmware { get; set; }

        public ViewModelCollectionProxy<HardwareTypeViewModel, HardwareType> UnitHardwareTypes { get; set; }

        public BinaryFileInfoViewModel BinaryFileInfo { get; }

        public byte Id
        {
            get
            {
                return this.Model.Id;
            }
            set
            {
                if (this.Model.Id == value) return;
                this.Model.Id = value;
                RaisePropertyChanged( () => this.Id );
            }
        }

        public ushort? MaxCountInProject
        {
            get
            {
                return this.Model.MaxCountInProject;
            }
            set
            {
				// Uses lifted nullable comparison: null over null or 5 over 5 returns early, while
				// null to 5 or 5 to null writes and notifies.
				var beforeValue = this.Model.MaxCountInProject;
				var afterValue = value;
                if ( beforeValue == afterValue ) return;
                this.Model.MaxCountInProject = value;
                RaisePropertyChanged( () => this.MaxCountInProject );
            }
        }

        public string Name
        {
            get
            {
                return this.Model.Name;
            }
            set
            {
                if (this.Model.Name == value) return;
                this.Model.Name = value;
                RaisePropertyChanged( () => this.Name );
            }
        }

        public bool IsUpgradeable
        {
            get
            {
                return this.Model.IsUpgradeable;
            }
            set
            {
                if (this.Model.IsUpgradeable == value) return;
                this.Model.IsUpgradeable = value;
                RaisePropertyChanged( () => this.IsUpgradeable );
            }
        }

        public bool IsNotAllowedInSchema
        {
            get
            {
                return this.Model.IsNotAllowedInSchema;
            }
            set
            {
                if (this.Model.IsNotAllowedInSchema == value) return;
                this.Model.IsNotAllowedInSchema = value;
                RaisePropertyChanged( () => this.IsNotAllowedInSchema );
            }
        }

        public ushort? IsInGroupId
        {
            get
            {
                return this.Model.IsInGroupId;
            }
            set
            {
				var beforeValue = this.Model.IsInGroupId;
				var afterValue = value;
                if ( beforeValue == afterValue ) return;
                this.Model.IsInGroupId = value;
                RaisePropertyChanged( () => this.IsInGroupId );
            }
        }

        public bool WarnIfNotInSchema
        {
            get
            {
                return this.Model.WarnIfNotInSchema;
            }
            set
            {
                if (this.Model.WarnIfNotInSchema == value) return;
                this.Model.WarnIfNotInSchema = value;
                RaisePropertyChanged( () => this.WarnIfNotInSchema );
            }
        }

        public string MemoryUsageExpression
        {
            get
            {
                return this.Model.MemoryUsageExpression;
            }
            set
            {
                if (this.Model.MemoryUsageExpression == value) return;
                this.Model.MemoryUsageExpression = value;
                RaisePropertyChanged( () => this.MemoryUsageExpression );
            }
        }

        public string NumberOfComponentsExpression
        {
            get
            {
                return this.Model.NumberOfComponentsExpression;
            }
            set
            {
                if (this.Model.NumberOfComponentsExpression == value) return;
                this.Model.NumberOfComponentsExpression = value;
                RaisePropertyChanged( () => this.NumberOfComponentsExpression );
            }
        }

        public ComponentInfoViewModel UnitComponent
        {
            get
            {
                return this._unitComponent;
            }
            set
            {
                if ( this._unitComponent == value ) return;
                this._unitComponent = value;
                // The model is pointed at the wrapped ComponentInfo so the model and UnitComponent
                // stay paired; since the value's ComponentInfo is read here, the value must be
                // non-null.
                this.Model.UnitComponent = this._unitComponent.ComponentInfo;
                RaisePropertyChanged( () => this.UnitComponent );
            }
        }

        public string ListBoxDisplayText
        {
            get
            {
                // With no binary content, a type named X shows as X, a space-dash-space separator
                // and the resource's missing-file text; otherwise it shows just its name.
                if ( !BinaryFileInfo.HasContent )
                {
                    return Name + " - " + FirmwareManagerRes.BinaryFileMissingText;
                }
                return Name;
            }
        }

        /// <summary>
        /// Recomputed on every read and raises no notification of its own; an empty hardware type
        /// list gives false.
        /// </summary>
        public bool HasMasterCapability
        {
            get
            {
                // master capability is determined by presence of master 
                // (hardware support 31), in this unit type's supported hardware.
                return UnitHardwareTypes.Any( ht => ht.Id == HardwareType.WellKnownId.MasterModuleCapability );
            }
        }

        /// <summary>
        /// Leaves Model and every child view model null; the pass-through getters read Model, so it
        /// must be assigned before use.
        /// </summary>
        public UnitTypeViewModel()
        {
        }

        /// <summary>
        /// Order matters here: Model must be set before the children read it, and BinaryFileInfo
        /// must exist before InitBinaryFileObserver observes it. The unit component is built with a
        /// null group factory.
        /// </summary>
        public UnitTypeViewModel( Model model )
        {
            this.Model = model;
            this.UnitComponent = new ComponentInfoViewModel( this.Model.UnitComponent, (Func<ComponentInfoGroup, ComponentInfoGroupViewModel>)null );
            this.InitUnitHardwareTypes();
            this.BinaryFileInfo = new BinaryFileInfoViewModel( Model.BinaryFileInfo, this );
            this.InitBinaryFileObserver();
        }

        /// <summary>
        /// Runs the model constructor first, then gives the same firmware to this object and to its
        /// unit component.
        /// </summary>
        public UnitTypeViewModel( Model model, FirmwareViewModel firmware )
            : this( model )
        {
            this.Firmware = firmware;
            this.UnitComponent.Firmware = firmware;
        }

        private void InitUnitHardwareTypes()
        {
            // Each HardwareTypeViewModel is created with this unit type as its owner, and vm.Model
            // maps a view model back to the HardwareType held in the model list.
            this.UnitHardwareTypes = new ViewModelCollectionProxy<HardwareTypeViewModel, HardwareType>( Model.UnitHardwareTypes, vm => vm.Model, model => new HardwareTypeViewModel( model, this ) );
        }

        private void InitBinaryFileObserver()
        {
            _binaryFileObserver = new PropertyObserver<BinaryFileInfoViewModel>( BinaryFileInfo ).RegisterHandler( x => x.HasContent, x => { RaisePropertyChanged( () => ListBoxDisplayText ); } );
        }

        /// <summary>
        /// The chained constructor already sets the clone's component firmware to this.Firmware;
        /// the next line overwrites it with this component's own firmware, which can differ because
        /// the two are set separately.
        /// </summary>
        public object Clone( )
        {
            UnitTypeViewModel clone = new UnitTypeViewModel((Model)this.Model.Clone(), this.Firmware);
            clone.UnitComponent.Firmware = this.UnitComponent.Firmware;
            return clone;
        }

        #region IDisposable
        /// <summary>
        /// Removes the HasContent handler that InitBinaryFileObserver registered.
        /// </summary>
        public void Dispose()
        {
            _binaryFileObserver.UnregisterHandler(x => x.HasContent);
        }
        #endregion
    }
}
