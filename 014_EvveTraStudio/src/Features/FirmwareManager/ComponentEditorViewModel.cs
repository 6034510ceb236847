/*
 * Backs an editor for one firmware component, working on a cloned ComponentInfoViewModel while the
 * untouched one stays in OriginalComponent. Init wraps the component's input signals, output
 * signals and properties in editor proxies, builds master unit type checkboxes that write into
 * RequiredMasterUnitTypeIds, and watches UniqueId so the compatibility list can be reset.
 * Compatibilities are picked from older revisions of the same component Id found in firmwares that
 * do not compare higher. HasError checks every condition expression, and the save, close, error
 * and group actions are raised as events for the owning window to handle. Cleanup detaches the
 * handlers that Init attached.
 */
using EvveTra.Studio.Infrastructure;
using EvveTra.Studio.Model;
using EvveTra.Studio.ViewModels;
using EvveTra.Studio.ViewModels.Resources;
using EvveTra.Windows.Core;
using EvveTra.Windows.Core.Commands;
using Math.Expressions;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using KPropertyInfo = EvveTra.Studio.Model.PropertyInfo;
using System.Collections.ObjectModel;
using ComponentGroupEditorWindow = EvveTra.Studio.ViewModels.ComponentGroupEditorWindow;
using Expression = Math.Expressions.Expression;

namespace EvveTra.Studio.Features.FirmwareManager
{
    public class ComponentEditorViewModel : InfrastructureViewModel
    {
        #region Props
        private ComponentInfoViewModel _currentComponent;

        private ComponentInfoGroupViewModel _componentGroup;

        public FirmwareViewModel CurrentFirmware { get; set; }

        /// <summary>
        /// A component is editable when editing is forced or when it is new or a new revision;
        /// otherwise the view shows it read-only.
        /// </summary>
        public bool IsEditable { get { return ForceIsEditable || CurrentComponent.IsNewComponent || CurrentComponent.IsNewRevision; } }
        /// <summary>
        /// A new revision keeps its Id fixed, so Id editing is allowed only for new components or
        /// when editing is forced.
        /// </summary>
        public bool IsIdEditable { get { return IsEditable && !CurrentComponent.IsNewRevision; } }

        public ComponentInfoViewModel OriginalComponent { get; set; }
        public ComponentInfoViewModel CurrentComponent { get { return _currentComponent; } set { Set(() => CurrentComponent, ref _currentComponent, value); } }
        public ComponentInfoGroupViewModel ComponentGroup { get { return _componentGroup; } set { Set(() => ComponentGroup, ref _componentGroup, value); } }
        /// <summary>
        /// Group management applies only to unit components, matching the CanExecute checks of the
        /// add, edit and remove group commands.
        /// </summary>
        public Visibility GroupManagementVisibility => CurrentComponent.Type != ComponentType.UnitComponent ? Visibility.Collapsed : Visibility.Visible;
        public bool ForceIsEditable { get; set; }
        #endregion

        #region Signals And Properties
        public ViewModelCollectionProxy<SignalInfoEditorViewModel, SignalInfoViewModel> InputSignals { get; set; }
        public ViewModelCollectionProxy<SignalInfoEditorViewModel, SignalInfoViewModel> OutputSignals { get; set; }
        public ViewModelCollectionProxy<PropertyInfoEditorViewModel, PropertyInfoViewModel> Properties { get; set; }

        /// <summary>
        /// Union drops duplicates by default equality and yields inputs before outputs.
        /// </summary>
        public IEnumerable<SignalInfoEditorViewModel> Signals => InputSignals.Union(OutputSignals);
        /// <summary>
        /// Rebuilt on every read, so raising PropertyChanged for it makes the view fetch a fresh
        /// list.
        /// </summary>
        public List<ComponentCompatibilityViewModel> PossibleCompatibilities => GetPossibleCompatibilities();

        public ObservableCollection<RequiredMasterUnitTypeChoice> RequiredMasterUnitTypeChoices { get; set; }
        #endregion

        #region Commands

        private RelayCommand<SignalType> _addSignalCommand;
        /// <summary>
        /// Each command is created on first access and cached in its backing field.
        /// </summary>
        public ICommand AddSignalCommand => _addSignalCommand ?? (_addSignalCommand = new RelayCommand<SignalType>(AddSignal));
        
        private RelayCommand _addComponentGroupCommand;
        public ICommand AddComponentGroupCommand => _addComponentGroupCommand ?? (_addComponentGroupCommand = new RelayCommand(AddComponentGroup, () => CurrentComponent.Type == ComponentType.UnitComponent));

        private RelayCommand<PropertyInfoEditorViewModel> _deletePropertyCommand;
        public ICommand DeletePropertyCommand => _deletePropertyCommand ?? (_deletePropertyCommand = new RelayCommand<PropertyInfoEditorViewModel>(DeleteProperty, editor => editor != null));

        private RelayCommand _addPropertyCommand;
        public ICommand AddPropertyCommand => _addPropertyCommand ?? (_addPropertyCommand = new RelayCommand(AddProperty));

        private RelayCommand<SignalInfoEditorViewModel> _deleteSignalCommand;
        public ICommand DeleteSignalCommand => _deleteSignalCommand ?? (_deleteSignalCommand = new RelayCommand<SignalInfoEditorViewModel>(DeleteSignal, editor => editor != null));

        private RelayCommand _editComponentGroupCommand;
        public ICommand EditComponentGroupCommand => _editComponentGroupCommand ?? (_editComponentGroupCommand = new RelayCommand(EditComponentGroup, () => CurrentComponent.Type == ComponentType.UnitComponent && ComponentGroup != null));

        private RelayCommand<PropertyInfoEditorViewModel> _moveDownPropertyCommand;
        /// <summary>
        /// Enabled unless the editor is already the last property, which keeps MoveProperty from
        /// moving past the end.
        /// </summary>
        public ICommand MoveDownPropertyCommand => _moveDownPropertyCommand ?? (_moveDownPropertyCommand = new RelayCommand<PropertyInfoEditorViewModel>(MoveDownProperty, editor => Properties.Any() && Properties.Last() != editor));

        private RelayCommand<PropertyInfoEditorViewModel> _moveUpPropertyCommand;
        public ICommand MoveUpPropertyCommand => _moveUpPropertyCommand ?? (_moveUpPropertyCommand = new RelayCommand<PropertyInfoEditorViewModel>(MoveUpProperty, editor => Properties.Any() && Properties.First() != editor));

        private RelayCommand _saveComponentCommand;
        /// <summary>
        /// Always executable; SaveComponent runs no validation, only SaveComponentAndClose calls
        /// HasError.
        /// </summary>
        public ICommand SaveComponentCommand => _saveComponentCommand ?? (_saveComponentCommand = new RelayCommand(SaveComponent, () => true));

        private RelayCommand _saveComponentAndCloseCommand;
        public ICommand SaveComponentAndCloseCommand => _saveComponentAndCloseCommand ?? (_saveComponentAndCloseCommand = new RelayCommand(SaveComponentAndClose, () => true));

        private RelayCommand<SignalInfoEditorViewModel> _moveUpSignalCommand;
        /// <summary>
        /// The bound is checked against the list that matches the signal's own Type, so an input is
        /// never compared with the output list.
        /// </summary>
        public ICommand MoveUpSignalCommand => _moveUpSignalCommand ?? (_moveUpSignalCommand = new RelayCommand<SignalInfoEditorViewModel>(MoveUpSignal, editor => editor != null && (editor.Type == SignalType.Input && InputSignals.Any() && InputSignals.First() != editor
                                                                                                                                    || editor.Type == SignalType.Output && OutputSignals.Any() && OutputSignals.First() != editor)));

        private RelayCommand<SignalInfoEditorViewModel> _moveDownSignalCommand;
        public ICommand MoveDownSignalCommand => _moveDownSignalCommand ?? (_moveDownSignalCommand = new RelayCommand<SignalInfoEditorViewModel>(MoveDownSignal, editor => editor != null && (editor.Type == SignalType.Input && InputSignals.Any() && InputSignals.Last() != editor
                                                                                                                                      || editor.Type == SignalType.Output && OutputSignals.Any() && OutputSignals.Last() != editor)));
        #endregion

        /// <summary>
        /// HasError replaces this builder on each run, so ErrorString holds only messages from the
        /// latest validation.
        /// </summary>
        private StringBuilder _errorStringBuilder = new StringBuilder();
        public string ErrorString => _errorStringBuilder.ToString();

        /// <summary>
        /// Leaves only an empty choice list; Init reads CurrentComponent and CurrentFirmware, so it
        /// can only run once both are assigned, as the public constructor does.
        /// </summary>
        protected ComponentEditorViewModel()
        {
            RequiredMasterUnitTypeChoices = new ObservableCollection<RequiredMasterUnitTypeChoice>();
        }

        public ComponentEditorViewModel(FirmwareViewModel currentFirmware, ComponentInfoViewModel originalComponent, ComponentInfoViewModel clonedComponent, bool forceIsEditable)
            : this()
        {
            OriginalComponent = originalComponent;

            CurrentComponent = clonedComponent;

            CurrentFirmware = currentFirmware;

            ForceIsEditable = forceIsEditable;

            // Runs last because every step inside it reads the component and firmware assigned
            // above.
            Init();
        }

        protected void Init()
        {
            // When the component's UniqueId changes, HandleNewUniqueId clears the chosen
            // compatibilities.
            _componentObserver = new PropertyObserver<ComponentInfoViewModel>(CurrentComponent)
                .RegisterHandler(c => c.UniqueId, (c) => HandleNewUniqueId());
             
            // Each proxy receives the component's collection, a selector from editor to wrapped
            // item and a factory that builds an editor bound to CurrentComponent.
            InputSignals = new ViewModelCollectionProxy<SignalInfoEditorViewModel, SignalInfoViewModel>(CurrentComponent.InputSignals, eievm => eievm.Info, eivm => new SignalInfoEditorViewModel(eivm, CurrentComponent));

            OutputSignals = new ViewModelCollectionProxy<SignalInfoEditorViewModel, SignalInfoViewModel>(CurrentComponent.OutputSignals, eievm => eievm.Info, eivm => new SignalInfoEditorViewModel(eivm, CurrentComponent));

            Properties = new ViewModelCollectionProxy<PropertyInfoEditorViewModel, PropertyInfoViewModel>(CurrentComponent.Properties, pievm => pievm.Property, pivm => new PropertyInfoEditorViewModel(pivm, CurrentComponent));

            RequiredMasterUnitTypeChoices = GetRequiredMasterUnitTypeChoices();

            if (CurrentComponent.Type == ComponentType.UnitComponent)
            {
                // Single throws unless exactly one firmware group has the component's group Id, so
                // a unit component must refer to a group listed once in its firmware.
                ComponentGroup = CurrentFirmware.ComponentGroups.Single(cg => cg.Id == CurrentComponent.Group.Id);
            }
        }

        private ObservableCollection<RequiredMasterUnitTypeChoice> GetRequiredMasterUnitTypeChoices()
        {
            // Only unit types with master capability are offered, sorted by name.
            var masterUnitTypes = CurrentFirmware.UnitTypes.Where(ut => ut.HasMasterCapability).OrderBy(ut => ut.Name);
            // A choice starts selected when its unit type Id is already in the component's
            // required list.
            var result = new ObservableCollection<RequiredMasterUnitTypeChoice>(masterUnitTypes.Select(ut => new RequiredMasterUnitTypeChoice(ut.Model) { IsSelected = CurrentComponent.ComponentInfo.RequiredMasterUnitTypeIds.Contains(ut.Id) }));

            // Handlers are attached after IsSelected is initialised, so building the list does not
            // write back into the Id list.
            foreach (var item in result)
                item.PropertyChanged += RequiredMasterUnitTypePropertyChanged;

            return result;
        }

        /// <summary>
        /// Mirrors a checkbox into RequiredMasterUnitTypeIds; the Contains checks keep the list
        /// free of duplicates and skip removing an Id that is absent, e.g. ticking type 5 twice
        /// adds 5 once.
        /// </summary>
        private void RequiredMasterUnitTypePropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            var unitTypeChoice = (RequiredMasterUnitTypeChoice)sender;
            if (args.PropertyName == nameof(RequiredMasterUnitTypeChoice.IsSelected))
            {
                var ids = CurrentComponent.ComponentInfo.RequiredMasterUnitTypeIds;
                if (unitTypeChoice.IsSelected && !ids.Contains(unitTypeChoice.UnitType.Id))
                {
                    ids.Add(unitTypeChoice.UnitType.Id);
                }
                else if (!unitTypeChoice.IsSelected && ids.Contains(unitTypeChoice.UnitType.Id))
                {
                    ids.Remove(unitTypeChoice.UnitType.Id);
                }
            }
        }

        /// <summary>
        /// Validates one condition expression. Every identifier must resolve: "hw&lt;id&gt;" to an
        /// entry of AvailableHardware, a channel's "uhw&lt;id&gt;" to an entry of
        /// AvailableUnitHardware, anything else to a property "prop&lt;id&gt;" of the component.
        /// Unresolved identifiers are logged to the error text and make the method return true.
        /// The expression is evaluated only when all identifiers resolve, and must yield a bool.
        /// </summary>
        private bool CheckError(string name, Expression exp)
        {
            var hasError = false;
            // Unit hardware identifiers and the fixed channel variables are accepted only for
            // channel components.
            var isChannel = _currentComponent.Type == ComponentType.ChannelComponent;
            foreach (var identifier in exp.GetVariableIdentifiers())
            {
                // "uhw…" does not start with "hw", so unit hardware identifiers fall through to
                // the next branch.
                if (identifier.StartsWith("hw"))
                {
                    try
                    {
                        // Single throws when no hardware, or more than one, matches; the catch
                        // turns that into a missing-hardware message. A resolved hardware variable
                        // is set to true.
                        var value = CurrentComponent.AvailableHardware.Where(hw => $"hw{hw.Id}" == identifier).Select(hw => true).Single();
                        exp.SetVariableValue(identifier, value);
                    }
                    catch (Exception)
                    {
                        hasError = true;
                        _errorStringBuilder.AppendLine(string.Format(ComponentEditorRes.ValidationErrorMissingHardwareText, name, identifier));
                        // Skips setting the variable; evaluation is skipped anyway once hasError
                        // is true.
                        continue;
                    }
                }
                else if (isChannel && identifier.StartsWith("uhw"))
                {
                    // A null AvailableUnitHardware makes the comparison false, so it counts as
                    // missing hardware.
                    if (CurrentComponent.AvailableUnitHardware?.Any(hw => $"uhw{hw.Id}" == identifier) != true)
                    {
                        hasError = true;
                        _errorStringBuilder.AppendLine(string.Format(ComponentEditorRes.ValidationErrorMissingHardwareText, name, identifier));
                        continue;
                    }
                    exp.SetVariableValue(identifier, true);
                }
                else
                {
                    try
                    {
                        object value = null;
                        if (isChannel)
                        {
                            // On channels these four names get the long 0 without a property
                            // lookup.
                            if (identifier == "prop0" || identifier == "prop1" || identifier == "prop2" || 
                                identifier == "channelnr")
                            {
                                value = 0L;
                            }
                        }

                        if (value == null)
                        {
                            // Any other identifier takes the default value of the property whose
                            // "prop<Id>" matches, e.g. "prop3" reads the DefaultValue of property
                            // 3; on a non-channel component "uhw2" ends here and fails as a
                            // missing property.
                            value = CurrentComponent.Properties.Where(p => $"prop{p.Id}" == identifier).Select(p => p.DefaultValue).Single();
                        }
                        exp.SetVariableValue(identifier, value);
                    }
                    catch (Exception)
                    {
                        hasError = true;
                        _errorStringBuilder.AppendLine(string.Format(ComponentEditorRes.ValidationErrorMissingPropertyText, name, identifier));
                    }
                }
            }

            // Evaluation runs only when every identifier got a value.
            if (!hasError)
            {
                var result = exp.Evaluate();
                // The expression is a condition, so a result of any other type is reported as an
                // invalid expression.
                if (!(result is bool))
                {
                    hasError = true;
                    _errorStringBuilder.AppendLine(string.Format(ComponentEditorRes.ValidationErrorInvalidExpressionText, name));
                }
            }
            return hasError;
        }

        private void HandleNewUniqueId()
        {
            // Chosen compatibilities are dropped, and the candidate list is re-read because it
            // filters on the component's current UniqueId.
            CurrentComponent.Compatibilities.Clear();
            RaisePropertyChanged(() => PossibleCompatibilities);
        }

        public void AddCompatibility(ulong uniqueId)
        {
            // Ignores an Id already present, so no duplicate is added and no change is raised.
            if (!CurrentComponent.Compatibilities.Contains(uniqueId))
            {
                CurrentComponent.Compatibilities.Add(uniqueId);

                RaisePropertyChanged(() => PossibleCompatibilities);
            }
        }

        public void RemoveCompatibility(ulong uniqueId)
        {
            // Remove returns false when the Id was not in the list, and then nothing is raised.
            if (CurrentComponent.Compatibilities.Remove(uniqueId))
            {
                RaisePropertyChanged(() => PossibleCompatibilities);
            }
        }

        private List<ComponentCompatibilityViewModel> GetPossibleCompatibilities()
        {
            // Candidates come from every known firmware that compares no higher than the
            // component's own firmware.
            var allCandidates = from f in FirmwareManagerViewModel.Firmwares
                                where f.CompareTo(CurrentComponent.Firmware) <= 0
                                from c in f.Components
                                select new { Firmware = f, c };

            // Only other revisions of the same component Id with a lower revision number and a
            // different UniqueId qualify.
            var validCandidates = from a in allCandidates
                                  where a.c.Id == CurrentComponent.Id && a.c.UniqueId != CurrentComponent.UniqueId && a.c.Revision < CurrentComponent.Revision
                                  select a.c;

            // Entries are grouped by UniqueId and the one in the lowest-comparing firmware is
            // kept, e.g. UniqueId 42 found in firmwares A and B with A lower yields the entry from
            // A.
            var latestRevisions = from ocr in validCandidates
                                  group ocr by ocr.UniqueId into cg
                                  select new { g = cg, candidate = cg.OrderBy(gi => gi.Firmware).First() };

            // check if it has been selected as compatibility and return it
            var r = from a in latestRevisions
                    select new ComponentCompatibilityViewModel(a.candidate, CurrentComponent.Compatibilities.Any(c => c == a.candidate.UniqueId));

            // Each call builds new view models carrying the current selection state.
            return r.ToList();
        }

        /// <summary>
        /// Validates all property and signal expressions, collecting messages for ErrorString and
        /// returning true if any check failed.
        /// </summary>
        public bool HasError()
        {
            var hasError = false;
            _errorStringBuilder = new StringBuilder();
            foreach (var property in _currentComponent.Properties)
            {
                if (!string.IsNullOrEmpty(property.ExpressionString))
                {
                    var exp = new Expression(property.ExpressionString);
                    // Flags a property whose expression names itself, e.g. property 3 with "prop3
                    // == 1", as "prop3" is followed by a space.
                    var regex = new Regex($"prop{property.Id}[\\s<>!=]");
                    if (regex.IsMatch(property.ExpressionString))
                    {
                        hasError = true;
                        _errorStringBuilder.AppendLine(string.Format(ComponentEditorRes.ValidationErrorSelfReferenceText, property.Name));
                    }
                    else
                    {
                        // The short-circuit means CheckError is skipped once an error is known, so
                        // later expressions add no resolve or type messages, while the
                        // self-reference check above still runs for each property.
                        hasError = hasError || CheckError(property.Name, exp);
                    }
                }
            }
            foreach (var signal in CurrentComponent.Signals)
            {
                if (!string.IsNullOrEmpty(signal.ExpressionString))
                {

                    var exp = new Expression(signal.ExpressionString);
                    // Signals use the same short-circuit, so they are checked only if no property
                    // failed.
                    hasError = hasError || CheckError(signal.Name, exp);
                }
            }

            return hasError;
        }

        /// <summary>
        /// The signal is removed only from the proxy that matches its Type; any other Type does
        /// nothing.
        /// </summary>
        public void DeleteSignal(SignalInfoEditorViewModel signal)
        {
            if (signal.Type == SignalType.Input)
            {
                InputSignals.Remove(signal);
            }
            else if (signal.Type == SignalType.Output)
            {
                OutputSignals.Remove(signal);
            }
        }

        private void AddSignal(SignalType type)
        {
            // A new signal gets a fresh Id from the component, a bit data type and is visible.
            var signalInfo = new SignalInfo { Type = type, Id = CurrentComponent.GetNewSignalId(), DataType = new BitType(), IsHidden = false };
            if (type == SignalType.Input)
            {
                signalInfo.Name = ComponentEditorRes.NewInputName;
                // The model is wrapped first in a SignalInfoViewModel bound to the component, then
                // in its editor.
                InputSignals.Add(new SignalInfoEditorViewModel(new SignalInfoViewModel(signalInfo, CurrentComponent), CurrentComponent));

            }
            else if (type == SignalType.Output)
            {
                signalInfo.Name = ComponentEditorRes.NewOutputName;
                OutputSignals.Add(new SignalInfoEditorViewModel(new SignalInfoViewModel(signalInfo, CurrentComponent), CurrentComponent));
            }
        }

        public void DeleteProperty(PropertyInfoEditorViewModel pivm)
        {
            // The editor leaves the proxy and its PropertyInfo leaves the component's own
            // collection.
            Properties.Remove(pivm);
            _currentComponent.Properties.Remove(pivm.Property);
        }

        public void AddProperty()
        {
            // DisplayName is the first whitespace-separated word of the resource name, e.g. "New
            // Property" gives "New"; a fresh property defaults to a bit value and no forced
            // download.
            var propertyInfo = new KPropertyInfo { Id = CurrentComponent.GetNewPropertyId(), Name = ComponentEditorRes.NewPropertyName, DisplayName = ComponentEditorRes.NewPropertyName.Split(" ".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).First(), DefaultValue = new Data(new BitType()), ForcedDownload = false };
            Properties.Add(new PropertyInfoEditorViewModel(new PropertyInfoViewModel(propertyInfo), CurrentComponent));
        }

        public void MoveUpSignal(SignalInfoEditorViewModel signal)
        {
            MoveSignal(signal, -1);
        }

        public void MoveDownSignal(SignalInfoEditorViewModel signal)
        {
            MoveSignal(signal, 1);
        }

        /// <summary>
        /// A step of -1 moves up and 1 moves down; staying in range relies on the commands'
        /// CanExecute checks.
        /// </summary>
        public void MoveSignal(SignalInfoEditorViewModel signal, int steps)
        {
            var signalInfo = signal.Info;
            if (signalInfo.Type == SignalType.Input)
            {
                var index = InputSignals.IndexOf(signal);
                InputSignals.Move(index, index + steps);
            }
            else if (signalInfo.Type == SignalType.Output)
            {
                var index = OutputSignals.IndexOf(signal);
                OutputSignals.Move(index, index + steps);
            }
        }

        private void MoveDownProperty(PropertyInfoEditorViewModel property)
        {
            MoveProperty(property, 1);
        }

        private void MoveUpProperty(PropertyInfoEditorViewModel property)
        {
            MoveProperty(property, -1);
        }

        public void MoveProperty(PropertyInfoEditorViewModel property, int steps)
        {
            var index = Properties.IndexOf(property);
            // As with signals, the bounds are guarded only by the move commands' CanExecute.
            Properties.Move(index, index + steps);
        }

        public void SaveComponent()
        {
            // The chosen group is written to the component before subscribers are told to save it.
            CurrentComponent.Group = ComponentGroup;
            OnSaveComponentAction();
        }

        public void SaveComponentAndClose()
        {
            // On failure the collected messages go to subscribers and the component is neither
            // updated nor closed.
            if (HasError())
            {
                OnValidationErrorOccurred(ErrorString);
            }
            else
            {
                CurrentComponent.Group = ComponentGroup;
                OnSaveComponentAndCloseRequested();
            }
        }

        /// <summary>
        /// Null-conditional raising makes each of these calls a no-op when nothing subscribes.
        /// </summary>
        public event Action SaveComponentAndCloseRequested;
        public void OnSaveComponentAndCloseRequested()
        {
            SaveComponentAndCloseRequested?.Invoke();
        }

        public event Action<string> ValidationErrorOccurred;
        public void OnValidationErrorOccurred(string message)
        {
            ValidationErrorOccurred?.Invoke(message);
        }
        private void OnSaveComponentAction()
        {
            SaveComponentRequested?.Invoke();
        }

        public event Action SaveComponentRequested;

        public void AddComponentGroup()
        {
            // A null group makes the group editor create a new group rather than edit one.
            var lm = new ComponentGroupEditorWindow.ComponentGroupEditorWindowViewModel(CurrentFirmware, this, null);
            OnAddComponentGroupRequested(lm);
        }

        public void EditComponentGroup()
        {
            // Passes the selected group so the group editor works on it.
            var lm = new ComponentGroupEditorWindow.ComponentGroupEditorWindowViewModel(CurrentFirmware, this, ComponentGroup);
            OnEditComponentGroupRequested(lm);
        }

        private RelayCommand _removeComponentGroupCommand;
        /// <summary>
        /// Needs a selected group on a unit component and is disabled for the group whose Id is 1.
        /// </summary>
        public ICommand RemoveComponentGroupCommand => _removeComponentGroupCommand ?? (_removeComponentGroupCommand = new RelayCommand(RemoveComponentGroup, () => CurrentComponent.Type == ComponentType.UnitComponent && ComponentGroup != null && ComponentGroup.Id != 1));

        public void RemoveComponentGroup()
        {
            // Removal itself is left to the subscriber, which gets the group and its firmware.
            OnRemoveComponentGroupRequested(ComponentGroup, CurrentFirmware);
        }

        public event Action<ComponentGroupEditorWindow.ComponentGroupEditorWindowViewModel> AddComponentGroupRequested;
        public void OnAddComponentGroupRequested(ComponentGroupEditorWindow.ComponentGroupEditorWindowViewModel viewModel)
        {
            AddComponentGroupRequested?.Invoke(viewModel);
        }

        public event Action<ComponentGroupEditorWindow.ComponentGroupEditorWindowViewModel> EditComponentGroupRequested;
        public void OnEditComponentGroupRequested(ComponentGroupEditorWindow.ComponentGroupEditorWindowViewModel viewModel)
        {
            EditComponentGroupRequested?.Invoke(viewModel);
        }

        public event Action<ComponentInfoGroupViewModel, FirmwareViewModel> RemoveComponentGroupRequested;
        public void OnRemoveComponentGroupRequested(ComponentInfoGroupViewModel componentGroup, FirmwareViewModel firmware)
        {
            RemoveComponentGroupRequested?.Invoke(componentGroup, firmware);
        }

        /// <summary>
        /// Created in Init and released in Cleanup, so Cleanup expects Init to have run.
        /// </summary>
        private PropertyObserver<ComponentInfoViewModel> _componentObserver;

        /// <summary>
        /// Undoes what Init attached: the UniqueId handler and the handler on each master unit type
        /// choice.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();

            _componentObserver.UnregisterHandler(model => model.UniqueId);
            foreach (var item in RequiredMasterUnitTypeChoices)
                item.PropertyChanged -= RequiredMasterUnitTypePropertyChanged;
        }

        /// <summary>
        /// One checkbox entry per master-capable unit type; setting IsSelected through Set raises
        /// PropertyChanged, which the editor uses to update the required Id list.
        /// </summary>
        public class RequiredMasterUnitTypeChoice : InfrastructureViewModel
        {
            private bool _isSelected;

            public UnitType UnitType { get; }
            public bool IsSelected
            {
                get { return _isSelected; }
                set { Set(() => IsSelected, ref _isSelected, value); }
            }

            /// <summary>
            /// Shown as the checkbox label.
            /// </summary>
            public string Text => UnitType.Name;

            public RequiredMasterUnitTypeChoice(UnitType unitType)
            {
                UnitType = unitType;
            }
        }
    }
}
