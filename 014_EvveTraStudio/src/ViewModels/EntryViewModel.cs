/*
 * Presents one entry of a connectable schema node, a group of input or output signals, to the
 * schema designer view. The constructor wraps the model's signals in a ViewModelCollectionProxy
 * and attaches property observers to the node and to each signal. Through these, changes in node
 * position, connection counts or connection-closing ability resurface as this entry's own change
 * notifications. Positions, bounds and the rules for starting or closing a connection are
 * recomputed on each read. Mouse input goes to the schema designer, and Tombstone detaches the
 * node and signals.
 */
using System;
using System.Linq;
using System.Windows;
using System.Collections.Generic;

using EvveTra.Studio.Model;
using EvveTra.Windows.Core;
using System.Collections.Specialized;

using Point = System.Windows.Point;
using Rect = System.Windows.Rect;

namespace EvveTra.Studio.ViewModels
{
    public class EntryViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Turns every change of the node's Position into an AbsolutePosition notification for this
        /// entry.
        /// </summary>
        private readonly PropertyObserver<ConnectableSchemaNodeViewModel> _connectableSchemaNodeObserver;
        /// <summary>
        /// Holds one observer per signal that was present at construction or added later, keeping
        /// each observer referenced for the entry's lifetime.
        /// </summary>
        private readonly List<PropertyObserver<SignalViewModel>> _signalObservers;
        private Point _relativePosition;
        private bool isAnimationActive;
        private Rect _boundingRect;
        /// <summary>
        /// Sizes the view supplies; BoundingRect builds its rectangle from them.
        /// </summary>
        private double entryBoundingWidth, entryBoundingHeight;

        #endregion Fields

        #region Public Properties

        public Entry Model { get; set; }

        #endregion Public Properties

        #region Constructors

        /// <summary>
        /// Leaves Model, Signals, the node and both observer fields unset, so members that read
        /// them cannot be used until they are assigned.
        /// </summary>
        public EntryViewModel()
        {
        }

        public EntryViewModel(Entry model, ConnectableSchemaNodeViewModel connectableSchemaNode, Func<Connection, ConnectionViewModel> getConnectionViewModel)
        {
            Model = model;
            // Must be set before the observer below, which is built from this property.
            this.ConnectableSchemaNode = connectableSchemaNode;
            _connectableSchemaNodeObserver = new PropertyObserver<ConnectableSchemaNodeViewModel>(ConnectableSchemaNode);
            _connectableSchemaNodeObserver.RegisterHandler(cn => cn.Position, cn =>
            {
                RaisePropertyChanged("AbsolutePosition");
            });

            _signalObservers = new List<PropertyObserver<SignalViewModel>>();
            // Each signal view model the proxy creates receives this entry, the node and the
            // connection lookup, so signals can reach their owners.
            Signals = new ViewModelCollectionProxy<SignalViewModel, Signal>(model.Signals, svm => svm.Model, s => new SignalViewModel(s, this, connectableSchemaNode, getConnectionViewModel));
            // Subscribing here covers signals added later; the loop below covers those already
            // present, which raise no Add event.
            Signals.CollectionChanged += Signals_CollectionChanged;

            foreach (var signal in Signals)
            {
                ObserveSignalCanCloseConnection(signal);
            }
        }

        /// <summary>
        /// Only additions get observers; removed, replaced or reset items keep whatever observers
        /// they already had.
        /// </summary>
        private void Signals_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action != NotifyCollectionChangedAction.Add)
                return;

            var newSignals = e.NewItems.Cast<SignalViewModel>();

            foreach (var signal in newSignals)
            {
                ObserveSignalCanCloseConnection(signal);
            }
        }

        /// <summary>
        /// A change in the signal's connection count is reported as CanStartConnection, because
        /// that rule reads the connection counts.
        /// </summary>
        private void ObserveSignalCanCloseConnection(SignalViewModel signal)
        {
            _signalObservers.Add(new PropertyObserver<SignalViewModel>(signal)
                .RegisterHandler(s => s.CanCloseConnectionInProgress, s =>
                {
                    RaisePropertyChanged("CanCloseConnectionInProgress");
                })
                .RegisterHandler(s => s.NumberOfConnections, s =>
                {
                    RaisePropertyChanged("CanStartConnection");
                }));
        }

        #endregion Constructors

        #region Public Properties

        public SignalType Type => Model.Type;

        /// <summary>
        /// Gets or sets the connectable schema node.
        /// </summary>
        /// <value>
        /// The connectable schema node.
        /// </value>
        public ConnectableSchemaNodeViewModel ConnectableSchemaNode { get; set; }

        /// <summary>
        /// Gets or sets the signals.
        /// </summary>
        /// <value>
        /// The signals.
        /// </value>
        public ViewModelCollectionProxy<SignalViewModel, Signal> Signals { get; set; }

        /// <summary>
        /// Example: node at (100, 50) and relative position (10, 20) give (110, 70).
        /// </summary>
        public Point AbsolutePosition => new Point(
                ConnectableSchemaNode.Position.X + RelativePosition.X,
                ConnectableSchemaNode.Position.Y + RelativePosition.Y);

        public Point RelativePosition
        {
            get { return _relativePosition; }
            set
            {
                // Skipping equal values avoids raising both notifications for no change.
                if (_relativePosition == value)
                    return;

                _relativePosition = value;
                RaisePropertyChanged("AbsolutePosition");
                RaisePropertyChanged("RelativePosition");
            }
        }

        /// <summary>
        /// For component nodes Enumerable.Single requires exactly one signal and throws otherwise;
        /// every other node type yields null.
        /// </summary>
        public string DisplayName
        {
            get
            {
                if (ConnectableSchemaNode is ComponentNodeViewModel)
                {
                    return Signals.Single().DisplayName;
                }

                return null;
            }
        }

        public string ToolTip
        {
            get
            {
                if (ConnectableSchemaNode is ComponentNodeViewModel)
                {
                    return Signals.Single().ToolTip;
                }

                return null;
            }
        }

        /// <summary>
        /// For a portal that has no signals, or whose project has ExpandedPortals off, the answer
        /// rests only on the connection in progress. Otherwise every signal must agree, and an
        /// empty Signals collection yields true.
        /// </summary>
        public bool CanCloseConnectionInProgress
        {
            get
            {
                if (ConnectableSchemaNode is PortalNodeViewModel portal && (!Signals.Any() || !portal.Schema.Project.Project.ExpandedPortals))
                {
                    if (!Schema.IsConnectionInProgress) return false;
                    // Whichever end of the pending connection is already fixed supplies the signal
                    // type to compare against.
                    var otherSignal = Schema.ConnectionInProgress.StartSignal ?? Schema.ConnectionInProgress.EndSignal;
                    // A pending connection of the same type (output to output, for example) cannot
                    // close here, while a null type, with no signal at either end, still allows
                    // closing.
                    if (otherSignal?.Type == Type)
                        return false;
                    return true;
                }

                return Signals.All(s => s.CanCloseConnectionInProgress);
            }
        }

        /// <summary>
        /// True for any output entry, or for a portal when portals are not expanded or no signal
        /// across all portals has a connection. Failing both, a portal input entry is true when it
        /// has no signals or no input signal sharing its first signal's Info.Guid has connections.
        /// Any other entry is true only when its first signal has zero connections; with no signals
        /// the null comparison gives false.
        /// </summary>
        public bool CanStartConnection => Type == SignalType.Output
                                          || ConnectableSchemaNode is PortalNodeViewModel portal && (!portal.Schema.Project.Project.ExpandedPortals || !portal.InputSignalsFromAllPortals.Union(portal.OutputSignalsFromAllPortals).SelectMany(p => p.Connections).Any())
                                          || (ConnectableSchemaNode is PortalNodeViewModel portalNode && Type == SignalType.Input
                                              ? portalNode.InputEntries.IndexOf(this) == 0 && Signals.Count <= 0 || Signals.Count <= 0 || !portalNode.InputSignalsFromAllPortals.Where(p => p.Info.Guid == Signals.FirstOrDefault().Info.Guid).SelectMany(p => p.Connections).Any()
                                              : Signals.FirstOrDefault()?.NumberOfConnections == 0);

        /// <summary>
        /// Setting the value raises the notification first, then BeginAnimationRequested when
        /// switched on or EndAnimationRequested when switched off.
        /// </summary>
        public bool IsAnimationActive
        {
            get
            {
                return isAnimationActive;
            }
            set
            {
                if (isAnimationActive == value)
                    return;

                isAnimationActive = value;
                RaisePropertyChanged("IsAnimationActive");
                if (isAnimationActive)
                    OnBeginAnimationRequested();
                else
                    OnEndAnimationRequested();
            }
        }

        /// <summary>
        /// Taken from the first signal only; null when the entry has no signals.
        /// </summary>
        public SignalStatusAnimationSettingsViewModel AnimationSettings
        {
            get
            {
                var signal = Signals.FirstOrDefault();
                return signal?.Info.AnimationSettings;
            }
        }

        /// <summary>
        /// The getter rebuilds the rectangle on every read, so a value stored through the setter is
        /// overwritten before it is returned.
        /// </summary>
        public Rect BoundingRect
        {
            get
            {
                _boundingRect = new Rect();
                _boundingRect.Height = EntryBoundingHeight;
                _boundingRect.Width = EntryBoundingWidth;
                // Input rectangles start at the node's left edge; output rectangles end at the
                // node X plus relative X. Both are vertically centred on the relative Y. Example:
                // output, node (100, 50), relative (80, 30), size 20 by 10 gives X 160, Y 75.
                // Other types keep X and Y at zero.
                if (Type == SignalType.Input)
                {
                    _boundingRect.X = ConnectableSchemaNode.X;
                    _boundingRect.Y = ConnectableSchemaNode.Y + (_relativePosition.Y - (_boundingRect.Height / 2));
                }
                else if (Type == SignalType.Output)
                {
                    _boundingRect.X = ConnectableSchemaNode.X + (_relativePosition.X - _boundingRect.Width);
                    _boundingRect.Y = ConnectableSchemaNode.Y + (_relativePosition.Y - (_boundingRect.Height / 2));
                }
                return _boundingRect;
            }
            set
            {
                if (_boundingRect == value)
                    return;

                _boundingRect = value;
            }
        }

        public double EntryBoundingWidth
        {
            get => entryBoundingWidth;
            set
            {
                if (entryBoundingWidth == value)
                    return;
                entryBoundingWidth = value;
                RaisePropertyChanged("EntryBoundingWidth");
            }
        }


        public double EntryBoundingHeight
        {
            get => entryBoundingHeight;
            set
            {
                if (entryBoundingHeight == value)
                    return;
                entryBoundingHeight = value;
                RaisePropertyChanged("EntryBoundingHeight");
            }
        }

        /// <summary>
        /// Read through the node, so it is unusable once Tombstone has cleared the node.
        /// </summary>
        public SchemaDesignerViewModel Schema => ConnectableSchemaNode.Schema;

        #endregion Public Properties

        #region Methods

        #region Tombstone

        /// <summary>
        /// Signals are tombstoned before the proxy that owns them, then the reference is dropped;
        /// Signals, Schema and the members built on them cannot be used afterwards.
        /// </summary>
        internal void Tombstone()
        {
            ConnectableSchemaNode = null;

            foreach (var signal in Signals)
            {
                signal.Tombstone();
            }
            Signals.Tombstone();
            Signals = null;
        }

        /// <summary>
        /// Click and hover handling is decided by the schema designer, which receives this entry as
        /// the target.
        /// </summary>
        public void HandleClicked(Point position)
        {
            Schema.HandleEntryClicked(this, position);
        }


        public void HandleMouseEnter()
        {
            Schema.HandleEntryMouseEnter(this);
        }

        public void HandleMouseLeave()
        {
            Schema.HandleEntryMouseLeave(this);
        }

        #endregion

        public event Action BeginAnimationRequested;

        /// <summary>
        /// With no subscribers nothing is raised.
        /// </summary>
        public void OnBeginAnimationRequested()
        {
            if (BeginAnimationRequested != null)
                BeginAnimationRequested();
        }
        public event Action EndAnimationRequested;
        public void OnEndAnimationRequested()
        {
            if (EndAnimationRequested != null)
                EndAnimationRequested();
        }

        public event Action CanNotCloseCurrentConnection;
        /// <summary>
        /// Lets a view react when this entry refuses to close the pending connection.
        /// </summary>
        internal void OnCanNotCloseCurrentConnection()
        {
            if (CanNotCloseCurrentConnection != null)
                CanNotCloseCurrentConnection();
        }
        public event Action CanNotStartCurrentConnection;
        internal void OnCanNotStartCurrentConnection()
        {
            if (CanNotStartCurrentConnection != null)
                CanNotStartCurrentConnection();
        }

        #endregion Methods

        #region Clone

        /// <summary>
        /// MemberwiseClone is shallow: the copy shares the node, the Signals proxy and the
        /// observers with this entry, and only Model is replaced by Model.Clone().
        /// </summary>
        public object Clone()
        {
            var clone = (EntryViewModel)MemberwiseClone();
            clone.Model = (Entry)Model.Clone();
            return clone;
        }

        #endregion Clone
    }
}
