/*
 * View model for a portal node on a schema. It wraps a PortalNode model and a PortalInfoViewModel,
 * and exposes the model's input and output entry lists as view-model collections.
 * AddSignalToPortalIfNeeded makes sure a signal exists on both sides of the portal: an input and
 * an output sharing one info Guid, each held by an entry of its own type.
 * RemoveSignalEntryIfNoConnection takes both sides away again, but only when neither side has a
 * connection. AdjustRelativePositionsForEntries lays the entries out after a new entry is added
 * and whenever an ExpandPortalsMessage arrives. Name changes on the info are forwarded as Name
 * notifications and also send a refresh message to the active schema designer.
 */
using EvveTra.Studio.Commands;
using EvveTra.Studio.Messages;
using EvveTra.Studio.Model;
using EvveTra.Studio.ViewModels.Resources;
using EvveTra.Windows.Core;
using EvveTra.Wpf.Controls;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Windows;

namespace EvveTra.Studio.ViewModels
{
    public class PortalNodeViewModel : ConnectableSchemaNodeViewModel
    {
        #region Variables
        private PortalInfoViewModel _info;
        /// <summary>
        /// Handed to entries created later by CreateNewEntryViewModel; it stays null when the node
        /// was built by the parameterless constructor or by the constructor taking only an info.
        /// </summary>
        private readonly Func<Connection, ConnectionViewModel> _getConnectionViewModel;

        #endregion

        #region Properties
        public PortalInfoViewModel Info
        {
            get => _info;
            // Replacing the info also replaces PortalObserver, so Name notifications follow
            // whichever info is current.
            set
            {
                _info = value;
                PortalObserver = new PropertyObserver<PortalInfoViewModel>(_info)
                    .RegisterHandler(x => x.Name, x => RaisePropertyChanged(() => Name));
            }
        }

        /// <summary>
        /// The 'as' cast yields null when the underlying node is not a PortalNode.
        /// </summary>
        public PortalNode Model => ConnectableSchemaNode as PortalNode;

        [UserProperty(NameResourceString = nameof(CommonRes.Name),
            CategoryResourceString = nameof(CommonRes.Information),
            ResourceContainerType = typeof(CommonRes),
            SortOrder = 0)]
        public string Name
        {
            get { return Info.Name; }
            set
            {
                // Assigning the current value returns early, so no notification is raised.
                if (Info.Name == value)
                {
                    return;
                }
                
                Info.Name = value;
                RaisePropertyChanged(() => Name);
            }
        }

        /// <summary>
        /// The first entry of each collection serves as the portal's single input or output side;
        /// it is null when the collection is empty.
        /// </summary>
        public EntryViewModel InputEntry => InputEntries.FirstOrDefault();
        public EntryViewModel OutputEntry => OutputEntries.FirstOrDefault();

        public IEnumerable<SignalViewModel> InputSignalsFromAllPortals
        {
            get
            {
                // Returns a new list on every read, with the portal's own input signals first and
                // then each sub-portal's input signals in Info.Portals order.
                var inputSignalsFromAllPortals = new List<SignalViewModel>(InputSignals);

                var subPortals = Info.Portals;
                foreach (var subPortal in subPortals)
                {
                    inputSignalsFromAllPortals.AddRange(subPortal.InputSignals);
                }

                return inputSignalsFromAllPortals;
            }
        }

        public IEnumerable<SignalViewModel> OutputSignalsFromAllPortals
        {
            get
            {
                var outputSignalsFromAllPortals = new List<SignalViewModel>(OutputSignals);

                var subPortals = Info.Portals;
                foreach (var subPortal in subPortals)
                {
                    outputSignalsFromAllPortals.AddRange(subPortal.OutputSignals);
                }

                return outputSignalsFromAllPortals;
            }
        }

        public PropertyObserver<PortalInfoViewModel> PortalObserver { get; private set; }
        /// <summary>
        /// Keeps BoxPosX equal to the bounding width of the input entry that was current when the
        /// constructor ran.
        /// </summary>
        public PropertyObserver<EntryViewModel> InputEntryWidthObserver { get; private set; }

        /// <summary>The portal's signals in a fixed order: inputs, then outputs.</summary>
        public IEnumerable<SignalViewModel> GetOrderedSignals() => InputSignals.Concat(OutputSignals);

        /// <summary>
        /// Hidden signals are left out here, so AdjustRelativePositionsForEntries neither counts
        /// nor positions them.
        /// </summary>
        public IEnumerable<SignalViewModel> VisibleInputSignals =>
            InputSignals.Where(e => !e.IsHidden);

        public IEnumerable<SignalViewModel> VisibleOutputSignals =>
            OutputSignals.Where(e => !e.IsHidden);

        /// <summary>
        /// AdjustRelativePositionsForEntries uses this width to place output entries at the right
        /// edge.
        /// </summary>
        public Rect Bounds { get; set; }

        #endregion

        #region Constructors
        public PortalNodeViewModel() { }
        public PortalNodeViewModel(SchemaDesignerViewModel schemaDesigner, PortalInfoViewModel info)
            : base(schemaDesigner)
        {
            if (info == null)
            {
                throw new ArgumentNullException(nameof(info));
            }

            // The model must be set before InitEntries, because InitEntries reads
            // Model.InputEntries and Model.OutputEntries.
            ConnectableSchemaNode = new PortalNode(info.Model);
            InitEntries();
            Info = info;

            PortalObserver = new PropertyObserver<PortalInfoViewModel>(info)
                .RegisterHandler(pivm => pivm.Name, pivm =>
                {
                    RaisePropertyChanged(() => Name);
                });

            InputEntryWidthObserver = new PropertyObserver<EntryViewModel>(InputEntry)
                .RegisterHandler(e => e.EntryBoundingWidth, e =>
                {
                    BoxPosX = e.EntryBoundingWidth;
                });

            HandleToggleExpandPortals();
            // Removing the handler before adding it keeps the handler from being attached twice to
            // the same info.
            Info.PropertyChanged -= Info_PropertyChanged;
            Info.PropertyChanged += Info_PropertyChanged;
        }

        public PortalNodeViewModel(SchemaDesignerViewModel schemaDesigner, PortalNode model, PortalInfoViewModel info,
            Func<Connection, ConnectionViewModel> getConnectionViewModel)
            : base(schemaDesigner)
        {
            // Wraps an existing model instead of creating one, and keeps the connection factory
            // for entries added later.
            ConnectableSchemaNode = model ?? throw new ArgumentNullException(nameof(model));
            Info = info;
            InitEntries(getConnectionViewModel);
            _getConnectionViewModel = getConnectionViewModel;

            InputEntryWidthObserver = new PropertyObserver<EntryViewModel>(InputEntry)
                .RegisterHandler(e => e.EntryBoundingWidth, e =>
                {
                    BoxPosX = e.EntryBoundingWidth;
                });

            HandleToggleExpandPortals();
            Info.PropertyChanged -= Info_PropertyChanged;
            Info.PropertyChanged += Info_PropertyChanged;
        }
        #endregion

        #region Methods
        private void Info_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a Name change on the info triggers the designer refresh; nameof(Name) gives
            // "Name", which matches the info's property name.
            if (e.PropertyName == nameof(Name))
            {
                SendMessage(new RefreshActiveSchemaDesignerMessage());
            }
        }

        private void HandleToggleExpandPortals()
        {
            RegisterMessage<ExpandPortalsMessage>(HandleExpandPortals);
        }

        /// <summary>
        /// Replaces both entry collections with proxies over the model's entry lists. Each proxy
        /// builds one EntryViewModel per model entry through the given factory and maps back to the
        /// model through vm.Model.
        /// </summary>
        public void InitEntries(Func<Connection, ConnectionViewModel> getConnectionViewModel = null)
        {
            InputEntries = new ViewModelCollectionProxy<EntryViewModel, Entry>
                (Model.InputEntries,
                    vm => vm.Model,
                    model => new EntryViewModel(model, this, getConnectionViewModel));

            OutputEntries = new ViewModelCollectionProxy<EntryViewModel, Entry>
                (Model.OutputEntries,
                    vm => vm.Model,
                    model => new EntryViewModel(model, this, getConnectionViewModel));
        }

        private void HandleExpandPortals(ExpandPortalsMessage request)
        {
            AdjustRelativePositionsForEntries();
        }


        /// <summary>
        /// For example, called with an Output entry and an info that has no Input signal yet: it
        /// creates an Input signal through InputEntry and places it. Then, if no Output signal with
        /// that Guid exists, it creates one on the given entry. The signal of the entry's own type
        /// is returned.
        /// </summary>
        public SignalViewModel AddSignalToPortalIfNeeded(SignalInfoViewModel infoToUse, EntryViewModel entry, DataType datatype)
        {
            var outputEntry = entry;
            var inputEntry = entry.Type == SignalType.Output ? InputEntry : OutputEntry;

            // A missing or unknown data type is replaced by the datatype argument, or by a new
            // UnknownDataType when that argument is null; a known type is kept.
            if (infoToUse.DataType == null || infoToUse.DataType is UnknownDataType)
            {
                infoToUse.DataType = datatype ?? new UnknownDataType();
            }

            var signalHasOpposite = EntryHasOpposite(infoToUse, entry);

            if (!signalHasOpposite)
            {
                var inputSignalFromNewEntry = CreateNewSignal(infoToUse, inputEntry);
                AddSignalToMatchingEntry(inputSignalFromNewEntry);
            }

            // An existing signal of the entry's own type is reused, so repeated calls add no
            // duplicates.
            var signal = Signals.FirstOrDefault(p => p.Info.Guid == infoToUse.Guid && p.Type == entry.Type);
            if (signal == null)
            {
                signal = CreateNewSignal(infoToUse, outputEntry);
                AddSignalToMatchingEntry(signal);
            }

            return signal;
        }

        private bool EntryHasOpposite(SignalInfoViewModel infoToUse, EntryViewModel entry)
        {
            // True when some signal with the same Guid has the type opposite to the entry's type.
            return Signals.Any(p => p.Info.Guid == infoToUse.Guid && p.Type == (entry.Type == SignalType.Input ? SignalType.Output : SignalType.Input));

        }

        private SignalViewModel CreateNewSignal(SignalInfoViewModel info, EntryViewModel entry)
        {
            // The signal is built by running a CreateSignalCommand; the command's result is the
            // new signal.
            return Command<SignalViewModel>(new CreateSignalCommand { Entry = entry, Info = info });
        }
        public void AddSignalToMatchingEntry(SignalViewModel signal)
        {
            // When an entry of the same type already holds a signal with this Guid, the signal is
            // only pointed at that entry and is not added to its Signals.
            var matchingEntry = Entries.FirstOrDefault(e => e.Type == signal.Type && e.Signals.Any(s => s.Info.Guid == signal.Info.Guid));
            if (matchingEntry != null)
            {
                signal.Entry = matchingEntry;
                return;
            }

            matchingEntry = CreateNewEntryViewModel(signal);

            matchingEntry.Signals.Add(signal);
            signal.Entry = matchingEntry;

            if (signal.Type == SignalType.Input)
            {
                InputEntries.Add(matchingEntry);
            }
            else
            {
                OutputEntries.Add(matchingEntry);
            }

            // Layout runs again only when a new entry was created.
            AdjustRelativePositionsForEntries();
        }

        /// <summary>
        /// Signals here are matched by Info reference, not by Guid. Nothing is removed while either
        /// side of the signal has a connection; otherwise the opposite-side entry and then the
        /// signal's own entry are removed.
        /// </summary>
        public void RemoveSignalEntryIfNoConnection(SignalViewModel signal)
        {
            //Check if any entry, including signal, has a connection. If so remove nothing.
            var entryWithConnection =
                Entries.Any(e =>
                e.Signals.Any(s => s.Type == signal.Type && s.Info == signal.Info && s.Connections.Any()));

            if (entryWithConnection)
            {
                return;
            }

            //Check if any entry, including oppposite signal type, has a connection. If so remove nothing.            
            var oppositeSignalType = signal.Type == SignalType.Input ? SignalType.Output : SignalType.Input;

            var oppositeEntryWithConnection =
                Entries.Any(e =>
                e.Signals.Any(s => s.Type == oppositeSignalType && s.Info == signal.Info && s.Connections.Any()));

            if (oppositeEntryWithConnection)
            {
                return;
            }

            //Check if any entry, including oppposite signal type. If so remove it.
            var matchingOppositeEntry = Entries.FirstOrDefault(e =>
                e.Signals.Any(s => s.Type == oppositeSignalType && s.Info == signal.Info));

            if (matchingOppositeEntry != null)
            {
                // Only on the input side is the first signal's Entry cleared after its entry is
                // removed.
                if (matchingOppositeEntry.Type == SignalType.Input)
                {
                    InputEntries.Remove(matchingOppositeEntry);
                    var firstEntrySignal = matchingOppositeEntry.Signals.FirstOrDefault();
                    if (firstEntrySignal != null)
                    {
                        firstEntrySignal.Entry = null;
                    }
                }
                else
                {
                    OutputEntries.Remove(matchingOppositeEntry);
                }
            }

            //Remove the signal's own entry. No check, entry to remove is where signal is placed.
            var entry = signal.Entry;
            // signal.Entry must be non-null here, because its Type is read on the next line.
            signal.Entry = null;
            if (entry.Type == SignalType.Input)
            {
                InputEntries.Remove(entry);
            }
            else
            {
                OutputEntries.Remove(entry);
            }
        }

        private EntryViewModel CreateNewEntryViewModel(SignalViewModel signal)
        {
            // The new entry gets the signal's type, and the connection factory, which may be null.
            return new EntryViewModel(new Entry(signal.Type), this, _getConnectionViewModel);
        }

        /// <summary>
        /// When portals are collapsed, every input entry sits at (-2, 2) and every output entry at
        /// (Bounds.Width + 2, 2). When expanded, each entry is stacked at y = 2 * (index + 1); for
        /// example, the third visible input (index 2) gets y = 6.
        /// </summary>
        public void AdjustRelativePositionsForEntries()
        {
            // A missing schema, project or inner project counts as collapsed.
            var isPortalExpanded = Schema?.Project?.Project != null && Schema.Project.Project.ExpandedPortals;

            var leftPosition = new Point(-2d, 2d);

            var rightPosition = new Point(Bounds.Width + 2d, 2d);

            foreach (var signal in VisibleInputSignals)
            {
                // FindIndex returns the first match by Guid, so input signals that share a Guid
                // share one slot.
                var signalPosition = VisibleInputSignals.ToList().FindIndex(p => p.Info.Guid == signal.Info.Guid);
                if (signal.Entry != null)
                {
                    signal.Entry.RelativePosition = isPortalExpanded
                        ? new Point(-2d, 2 * (signalPosition + 1))
                        : leftPosition;
                }
            }

            // Inputs are placed even without a width; outputs need Bounds.Width, so a zero or
            // negative width stops here.
            if (Bounds.Width <= 0) return;

            // Keeping one signal per Guid keeps the indices compact: outputs with Guids A, A, B
            // put A at index 0 (y = 2) and B at index 1 (y = 4).
            var uniqueUnconnectedOutputs = VisibleOutputSignals.GroupBy(p => p.Info.Guid)
                                             .Select(g => g.First()).ToList();

            foreach (var signal in VisibleOutputSignals)
            {
                var outputSignalPosition = uniqueUnconnectedOutputs.ToList().FindIndex(p => p.Info.Guid == signal.Info.Guid);

                if (signal.Entry != null)
                {
                    signal.Entry.RelativePosition = isPortalExpanded
                        ? new Point(Bounds.Width + 2d, 2 * (outputSignalPosition + 1))
                        : rightPosition;
                }
            }
        }
        #endregion
    }
}
