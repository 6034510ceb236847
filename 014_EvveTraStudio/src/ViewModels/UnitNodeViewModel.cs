/*
 * Presents a unit as a component node in the schema designer and builds the box text and
 * description shown for it from the unit's Id, Name and master flags. The main constructor wires
 * several change sources to RefreshBoxText: Name and Id changes through a property observer, a
 * change to the hardware support with the master-capability id, and a change to the component
 * property whose Info.Id is 2. RefreshBoxText raises PropertyChanged for BoxText and
 * BoxDescription, whose getters rebuild their strings on each read.
 */
using EvveTra.Studio.Model;
using EvveTra.Windows.Core;
using EvveTra.Infrastructure.Text;
using System;
using System.Text;
using EvveTra.Studio.ViewModels.Resources;
using EvveTra.Studio.HelpClasses;

namespace EvveTra.Studio.ViewModels
{
    public class UnitNodeViewModel : ComponentNodeViewModel
    {
        public UnitViewModel Unit { get; private set; }

        public override string BoxText
        {
            get
            {
                return this.GetBoxText();
            }
        }

        public override string BoxDescription
        {
            get
            {
                return GetBoxDescription();
            }
        }

        /// <summary>
        /// An observer which is used to update the display box as certain
        /// unit properties are changed.
        /// </summary>
        public IDisposable UnitObserver { get; private set; }

        public UnitNodeViewModel( SchemaDesignerViewModel schemaDesigner, UnitViewModel unit, Func<Connection, ConnectionViewModel> getConnectionVm = null )
            : base( schemaDesigner )
        {
            ExceptionHelper.ThrowIfNull(unit, "unit");
            Unit = unit;
            this.Info = unit.UnitType.UnitComponent;
            ConnectableSchemaNode = Unit.Model.UnitNode;
            this.SetupProxyProperties( getConnectionVm );
            // Only the properties already in Properties at this point are subscribed; any added
            // later get no handler here.
            foreach ( var prop in this.Properties )
            {
                prop.PropertyChanged += this.p_PropertyChanged;
            }

            foreach ( var hwType in Unit.HardwareSupport )
            {
                hwType.PropertyChanged += this.p_PropertyChanged;
            }

            // Name and Id appear in both box strings, so a change to either re-raises both; the
            // observer is kept in UnitObserver.
            UnitObserver = PropertyObserverConfiguration<UnitViewModel>
                .Create( Unit )
                .RegisterHandler( u => u.Name, ( u ) => { RefreshBoxText(); } )
                .RegisterHandler( u => u.Id, ( u ) => { RefreshBoxText(); } )
                .BuildObserver();

            ComponentPropertyValueChanged += this.UnitNodeViewModel_ComponentPropertyValueChanged;
            HardwareSupportChanged += this.UnitNodeViewModel_HardwareSupportChanged;
        }

        private void UnitNodeViewModel_HardwareSupportChanged( HardwareTypeSupportViewModel hardwareSupport )
        {
            if ( hardwareSupport.HardwareTypeId != HardwareType.WellKnownId.MasterModuleCapability ) return;
            this.RefreshBoxText();
        }

        private void UnitNodeViewModel_ComponentPropertyValueChanged( PropertyViewModel property )
        {
            if ( property.Info.Id != 2 ) return;
            this.RefreshBoxText();
        }

        private void RefreshBoxText()
        {
            base.RaisePropertyChanged( () => this.BoxText );
            base.RaisePropertyChanged( () => this.BoxDescription );
        }

        private string GetBoxText()
        {
            StringBuilder sb = new StringBuilder();
            // For Id 7 this yields the upper-cased CommonRes.Unit text, a space, 7, a newline and
            // the name shortened by ToAbbreviatedString with limit 10 and filler '.'.
            sb.AppendFormat( "{0} {1}\n{2}", CommonRes.Unit.ToUpper(), Unit.Id, Unit.Name.ToAbbreviatedString( 10, '.' ) );
            // Stand-alone master is tested first, so a unit that is both shows only that label,
            // and a unit that is neither still gets the newline followed by nothing.
            sb.AppendFormat( "\n{0}", Unit.IsProjectStandAloneMaster ? CommonRes.StandAloneMaster : Unit.IsProjectMaster ? CommonRes.Master : "" );
            return sb.ToString();
        }

        private string GetBoxDescription()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat( "{0} {1}\n{2}", CommonRes.Unit.ToUpper(), Unit.Id, Unit.Name );
            sb.AppendFormat( "\n{0}", Unit.IsProjectStandAloneMaster ? CommonRes.StandAloneMaster : Unit.IsProjectMaster ? CommonRes.Master : "" );
            return sb.ToString();
        }

        public UnitNodeViewModel()
        {
        }
        /// <summary>
        /// Passes the unit's node to the base constructor but registers no observers or event
        /// handlers, so changes to Unit do not refresh BoxText through this path.
        /// </summary>
        public UnitNodeViewModel( SchemaDesignerViewModel schemaDesigner, UnitViewModel unit, ComponentInfoViewModel info, Func<Connection, ConnectionViewModel> getConnectionViewModel )
            : base( schemaDesigner, (ComponentNode)unit.Model.UnitNode, info, getConnectionViewModel )
        {
            Unit = unit;
        }
    }
}
