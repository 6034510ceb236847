/*
 * Wraps a schema component node in a view model that exposes its entries, signals and properties,
 * and keeps signal and property visibility in step with the node's expressions.
 * SetupProxyProperties builds the entry and property proxies over the model's collections. Each
 * property view model is subscribed to p_PropertyChanged. Every change from a subscribed view
 * model re-runs EvaluateExpressions through CheckConnections. CheckConnections then finds
 * connections whose signals have become hidden, and asks the user either to delete them or to roll
 * the edited value back. The Visible* properties are filtered live, so UpdateVisibleList must be
 * called after any change for bindings to re-query them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvveTra.Studio.Commands;
using EvveTra.Studio.Core.Extensions;
using EvveTra.Studio.HelpClasses;
using EvveTra.Studio.Model;
using EvveTra.Wpf.Controls;
using EvveTra.Wpf.Controls.Dialogs.WpfMessageBox;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace EvveTra.Studio.ViewModels
{
    public class ComponentNodeViewModel : ConnectableSchemaNodeViewModel
    {
        /// <summary>
        /// Casts the shared connectable node; the result is null when the node held by the base
        /// class is not a ComponentNode.
        /// </summary>
        internal ComponentNode ComponentNode
        {
            get
            {
                return ConnectableSchemaNode as ComponentNode;
            }
        }

        public ComponentInfoViewModel Info { get; set; }

        public bool IsExpressionEvaluationEnabled { get; set; }

        #region Settings properties

        [UserProperty(Description = "Priority", Category = "Settings", IsReadOnly = true)]
        public int Priority
        {
            get
            {
                return ComponentNode.Priority;
            }

            // Writes straight through to the model; an unchanged value returns early so no
            // PropertyChanged is raised.
            set
            {
                if (ComponentNode.Priority == value)
                {
                    return;
                }

                ComponentNode.Priority = value;
                RaisePropertyChanged(() => Priority);
            }
        }

        /// <summary>
        /// Filtered on every enumeration, so it raises no change notice of its own;
        /// UpdateVisibleList raises it after expressions are re-evaluated.
        /// </summary>
        public IEnumerable<SignalViewModel> VisibleInputSignals
        {
            get { return InputSignals.Where(e => e.IsHidden == false); }
        }

        public IEnumerable<SignalViewModel> VisibleOutputSignals
        {
            get { return OutputSignals.Where(e => e.IsHidden == false); }
        }

        #endregion

        #region Component Values Properties

        public IEnumerable<PropertyViewModel> VisibleProperties => Properties.Where(p => !p.IsHidden);

        public ViewModelCollectionProxy<PropertyViewModel, Property> Properties { get; set; }

        [UserProperty(Description = "Type", Category = "Component Type", IsReadOnly = true)]
        public string ComponentType
        {
            get { return Info.Name; }
        }

        [UserProperty(Description = "Description", Category = "Component Type", IsReadOnly = true)]
        public string ComponentDescription
        {
            get { return Info.Description; }
        }

        #region Box Texts

        public virtual string BoxText
        {
            get { return Info.DisplayName; }
        }

        public virtual string BoxDescription
        {
            get { return Info.Name; }
        }

        #endregion

        #endregion

        public bool IsConnectionCheckingEnabled { get; set; }

        /// <summary>
        /// Leaves IsConnectionCheckingEnabled at false, so CheckConnections returns immediately for
        /// instances built this way.
        /// </summary>
        public ComponentNodeViewModel()
        {
            IsExpressionEvaluationEnabled = true;
        }

        protected ComponentNodeViewModel(SchemaDesignerViewModel schemaDesigner)
            : base(schemaDesigner)
        {
            IsConnectionCheckingEnabled = true;
            IsExpressionEvaluationEnabled = true;
        }

        /// <summary>
        /// Builds a fresh model node from the component type's info. Expressions are not evaluated
        /// here, so visibility flags keep their initial values until the first property change
        /// triggers CheckConnections.
        /// </summary>
        public ComponentNodeViewModel(SchemaDesignerViewModel schemaDesigner, ComponentInfoViewModel info)
            : this(schemaDesigner)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }

            // Info must be set before SetupProxyProperties, because the property factory looks up
            // each property's info in Info.Properties.
            Info = info;
            ConnectableSchemaNode = new ComponentNode(Info.ComponentInfo);

            SetupProxyProperties();

            // Listen for Property values changing
            foreach (var p in Properties)
            {
                p.PropertyChanged += p_PropertyChanged;
            }
        }

        /// <summary>
        /// Wraps an existing model node, passing getConnectionViewModel on so entry view models can
        /// resolve their connections. Unlike the other public constructor, info is not
        /// null-checked.
        /// </summary>
        public ComponentNodeViewModel(SchemaDesignerViewModel schemaDesigner, ComponentNode model, ComponentInfoViewModel info, Func<Connection, ConnectionViewModel> getConnectionViewModel)
            : this(schemaDesigner)
        {
            if (model == null)
            {
                throw new ArgumentNullException("model");
            }

            Info = info;

            ConnectableSchemaNode = model;

            SetupProxyProperties(getConnectionViewModel);
            foreach (var p in Properties)
            {
                p.PropertyChanged += p_PropertyChanged;
            }

            // Evaluate expressions here only if it is NOT a ChannelNode, since otherwise SetInputMainChannels and 
            // SetupOutputMainChannel will not have completed in order to evaluate properly
            if (!(this is ChannelNodeViewModel))
            {
                EvaluateExpressions();
            }
        }

        protected void SetupProxyProperties()
        {
            SetupProxyProperties(null);
        }

        /// <summary>
        /// The proxies create view models through the given factories and map them back to models
        /// with the selector lambdas. Single throws unless exactly one property info in
        /// Info.Properties has the property's Id.
        /// </summary>
        protected void SetupProxyProperties(Func<Connection, ConnectionViewModel> getConnectionViewModel)
        {
            InputEntries =
                new ViewModelCollectionProxy<EntryViewModel, Entry>(
                    ComponentNode.InputEntries,
                    evm => evm.Model,
                    e => new EntryViewModel(e, this, getConnectionViewModel));

            OutputEntries =
                new ViewModelCollectionProxy<EntryViewModel, Entry>(
                    ComponentNode.OutputEntries,
                    evm => evm.Model,
                    e => new EntryViewModel(e, this, getConnectionViewModel));

            Properties =
                new ViewModelCollectionProxy<PropertyViewModel, Property>(
                    ComponentNode.Properties,
                    pvm => pvm.Model,
                    p =>
                    new PropertyViewModel(
                        p, Info.Properties.Single(pi => pi.Id == p.PropertyInfo.Id), this));
        }

        /// <summary>
        /// Only a PropertyViewModel change to "Value" is forwarded as
        /// ComponentPropertyValueChanged, while any change from a HardwareTypeSupportViewModel is
        /// forwarded. CheckConnections runs for every notification, including other
        /// PropertyViewModel properties and senders that are not ViewModelBase, which reach it as
        /// null.
        /// </summary>
        internal void p_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs ev)
        {
            ViewModelBase viewModelBase = sender as ViewModelBase;

            if (viewModelBase is PropertyViewModel && ev.PropertyName == "Value")
            {
                PropertyViewModel propertyViewModel = viewModelBase as PropertyViewModel;

                OnComponentPropertyValueChanged(propertyViewModel);
            }
            else if (viewModelBase is HardwareTypeSupportViewModel)
            {
                HardwareTypeSupportViewModel hardwareSupport = viewModelBase as HardwareTypeSupportViewModel;

                OnHardwareSupportChanged(hardwareSupport);
            }


            CheckConnections(viewModelBase);
        }

        /// <summary>
        /// Expressions are evaluated first so hidden flags are current before connections are
        /// collected. Example: a property change hides a connected output signal; its connections
        /// are found, and the user is asked whether to delete them. OK deletes them; Cancel
        /// restores the changed view model's previous value. Either way the visible lists are
        /// refreshed.
        /// </summary>
        public void CheckConnections(ViewModelBase changedViewModel)
        {
            if (!IsConnectionCheckingEnabled) return;


            EvaluateExpressions();


            // ToArray takes a snapshot so removing connections later does not change the sequence
            // being read.
            var invalidConnections = Signals.WithConnections().Hidden().SelectMany(x => x.Connections).ToArray();
            if (!invalidConnections.Any())
            {
                UpdateVisibleList();
                return;
            }


            var conDeleteResult = WpfMessageBox.Show("At least one connection exist.\n\nDelete?", "Delete",
                    WpfMessageBoxButton.OkCancel);
            if (conDeleteResult == WpfMessageBoxResult.OK)
            {
                RemoveConnections(invalidConnections);
            }
            else if (changedViewModel != null)
            {
                RestoreOldViewModelValue(changedViewModel);
            }

            UpdateVisibleList();
        }

        /// <summary>
        /// Same cleanup as CheckConnections, but with no prompt and no expression evaluation. It
        /// uses the HiddenByNode filter for this node instead of Hidden.
        /// </summary>
        public void RemoveConnectionsToHiddenSignals()
        {
            var invalidConnections = Signals.WithConnections().HiddenByNode(ComponentNode).SelectMany(s => s.Connections).ToArray();
            RemoveConnections(invalidConnections);
            UpdateVisibleList();
        }

        /// <summary>
        /// Each connection is disconnected through a command and then removed from the schema's
        /// node collection, where connection view models are held.
        /// </summary>
        private void RemoveConnections(ConnectionViewModel[] connections)
        {
            foreach (var connection in connections)
            {
                DisconnectConnection(connection);
                Schema.Nodes.Remove(connection);
            }
        }

        /// <summary>
        /// Puts back the Old* value kept by the changed view model. For a channel, only the
        /// settings that differ from their stored old value are written back.
        /// </summary>
        private static void RestoreOldViewModelValue(ViewModelBase changedViewModel)
        {
            if (changedViewModel is PropertyViewModel)
            {
                PropertyViewModel propertyViewModel = changedViewModel as PropertyViewModel;
                propertyViewModel.Value = propertyViewModel.OldValue;
            }
            else if (changedViewModel is HardwareTypeSupportViewModel)
            {
                HardwareTypeSupportViewModel hardwareSupport = changedViewModel as HardwareTypeSupportViewModel;
                hardwareSupport.IsSupported = hardwareSupport.OldIsSupported;
            }
            else if (changedViewModel is ChannelViewModel)
            {
                ChannelViewModel channel = changedViewModel as ChannelViewModel;
                if (channel.InMainChannelSetting != channel.OldInMainChannelSetting)
                {
                    channel.InMainChannelSetting = channel.OldInMainChannelSetting;
                }

                if (channel.InChannelSetting != channel.OldInChannelSetting)
                {
                    channel.InChannelSetting = channel.OldInChannelSetting;
                }

                if (channel.OutMainChannelSetting != channel.OldOutMainChannelSetting)
                {
                    channel.OutMainChannelSetting = channel.OldOutMainChannelSetting;
                }
                if (channel.OutChannelSetting != channel.OldOutChannelSetting)
                {
                    channel.OutChannelSetting = channel.OldOutChannelSetting;
                }
            }
        }

        private void DisconnectConnection(ConnectionViewModel connection)
        {
            Command(new DisconnectConnectionCommand { Connection = connection });
        }

        /// <summary>
        /// Does nothing while IsExpressionEvaluationEnabled is false. A signal's expression result
        /// is assigned to IsHiddenByExpression as is. A property is hidden when its expression is
        /// false, and it keeps its current IsHidden when it has no expression.
        /// </summary>
        public void EvaluateExpressions()
        {
            if (IsExpressionEvaluationEnabled == false)
                return;

            foreach (SignalViewModel signal in Signals)
            {
                signal.IsHiddenByExpression = ComponentEvaluateExpressionHelper.EvaluateExpression<bool>
                (signal.Info.ExpressionString, ComponentNode);

                signal.EvaluatedDisplayShortName = ComponentEvaluateExpressionHelper.EvaluateSignalDisplayShortName(signal.Info.Model, ComponentNode);
                signal.EvaluatedDisplayName = ComponentEvaluateExpressionHelper.EvaluateSignalDisplayName(signal.Info.Model, ComponentNode);
            }

            foreach (PropertyViewModel property in Properties)
            {
                if (!property.Info.ExpressionString.IsNullOrEmpty())
                {
                    property.IsHidden = ! ComponentEvaluateExpressionHelper.EvaluateExpression<bool>
                        (property.Info.ExpressionString, ComponentNode);
                }

                NumericTypeViewModel numericTypeViewModel = property.DataType as NumericTypeViewModel;
                // For set-constrained numeric properties, a set value is visible when it has no
                // visibility expression or the expression is true. Visible values are added once;
                // hidden ones are removed. If the property's current SetValue becomes hidden, it
                // is cleared through UpdateSetValue(null).
                if ((numericTypeViewModel != null) && (numericTypeViewModel.ConstraintType == Constraint.Set))
                {
                    foreach (SetValueViewModel setValue in numericTypeViewModel.SetValues)
                    {
                        if (setValue.VisibilityExpression.IsNullOrEmpty() ||
                            ComponentEvaluateExpressionHelper.EvaluateExpression<bool>(setValue.VisibilityExpression,
                                ComponentNode))
                        {
                            if (!property.VisibleSetValues.Contains(setValue))
                            {
                                property.VisibleSetValues.Add(setValue);
                            }
                        }
                        else
                        {
                            if (property.VisibleSetValues.Contains(setValue))
                            {
                                property.VisibleSetValues.Remove(setValue);
                            }

                            if (property.SetValue != null)
                            {
                                if (property.SetValue.Equals(setValue))
                                {
                                    property.UpdateSetValue(null);
                                }
                            }
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Raises change notices for the three filtered lists so bindings re-enumerate them after
        /// visibility flags change.
        /// </summary>
        public void UpdateVisibleList()
        {
            RaisePropertyChanged(() => VisibleInputSignals);
            RaisePropertyChanged(() => VisibleOutputSignals);
            RaisePropertyChanged(() => VisibleProperties);
        }

        #region ComponentPropertyValueChanged

        public event Action<PropertyViewModel> ComponentPropertyValueChanged;

        public void OnComponentPropertyValueChanged(PropertyViewModel property)
        {
            if (ComponentPropertyValueChanged != null)
            {
                ComponentPropertyValueChanged(property);
            }
        }

        #endregion

        #region HardwareSupportChanged

        public event Action<HardwareTypeSupportViewModel> HardwareSupportChanged;

        public void OnHardwareSupportChanged(HardwareTypeSupportViewModel hardwareSupport)
        {
            if (HardwareSupportChanged != null)
            {
                HardwareSupportChanged(hardwareSupport);
            }
        }

        #endregion

        /// <summary>
        /// Runs last in the base Tombstone sequence, after entries are released; it drops the
        /// property proxy.
        /// </summary>
        protected override void ProtectedTombstone()
        {
            base.ProtectedTombstone();

            Properties = null;
        }
    }
}
