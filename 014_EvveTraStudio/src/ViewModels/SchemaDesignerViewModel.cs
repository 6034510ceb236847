/*
 * Drives one schema designer tab: it holds the project and schema being shown, the zoom index, the
 * rubber-band corners and the connection being drawn, and turns mouse and keyboard input from the
 * view into command objects, queries and messenger messages. The view does the visual work by
 * subscribing to the many events raised here, such as drag, connection drawing, breakpoint
 * movement, bring-into-view and dialog requests. Drawing a connection follows a fixed order:
 * InitiateNewConnection sets ConnectionInProgress, mouse moves and background clicks shape the
 * loose end, and CloseConnectionInProgress or CancelNewConnection end it through FinishConnection.
 * Dragging runs OnDragMove, then either OnDragComplete or CancelDrag. Setting Project or Schema
 * calls Reset, which clears all of this interaction state and restores the default zoom.
 */
using System;
using System.Linq;
using GalaSoft.MvvmLight;
using System.Windows;
using System.Collections.ObjectModel;
using EvveTra.Studio.Model;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Windows.Input;
using EvveTra.Wpf.Controls.Gestures;
using EvveTra.Studio.ViewModels.EditTextBoxWindow;
using EvveTra.Studio.ViewModels.SelectOrCreateSignalWindow;
using EvveTra.Studio.ViewModels.CreateNewPortalWindow;
using GalaSoft.MvvmLight.Messaging;
using EvveTra.Studio.Messages;
using EvveTra.Studio.ViewModels.Resources;
using System.Windows.Media;
using EvveTra.Windows.Core.Commands;
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.Core;
using EvveTra.Studio.Commands;
using EvveTra.Studio.Features.SchemaHandling;
using EvveTra.Studio.Features.CopyPaste;
using EvveTra.Studio.HelpClasses;
using EvveTra.Studio.ViewModels.SetColorWindowViewModel;
using EvveTra.Studio.Queries;
using EvveTra.Studio.Commands.Connections;

namespace EvveTra.Studio.ViewModels
{
    using Math = System.Math;
    /// <summary>
    /// The two CompareTo overloads order designers by their schema's SortOrder, so a sorted list of
    /// designers follows the schema order.
    /// </summary>
    public class SchemaDesignerViewModel : SelectorToolWindowViewModel, IComparable<SchemaDesignerViewModel>, IComparable
    {
        #region Fields

        /// <summary>
        /// Assigned to every instance in the constructor, so all schema designers share this one
        /// content id.
        /// </summary>
        public const string ToolContentId = "SchemaDesigner";

        /// <summary>
        /// Index into AvailableZoomLevels rather than a factor; Reset sets it to 4, which selects
        /// the factor 14.
        /// </summary>
        private int _zoomLevelIx = 0;
        private ProjectViewModel _project;
        private SchemaViewModel _schema;
        /// <summary>
        /// Canvas point used by CreateNewRectangle and CreateInstanceOfPortal; both do nothing
        /// while it is null.
        /// </summary>
        private Point? _nodeInsertionPoint;
        /// <summary>
        /// Corners of the rubber-band rectangle; a non-null start alone means a selection is in
        /// progress.
        /// </summary>
        private Point? _selectionStart;
        private Point? _selectionEnd;
        /// <summary>
        /// Captured on the first OnDragMove of a drag and cleared by OnDragComplete; these two
        /// nodes clamp the drag vector so that no selected node moves left of X 0 or above Y 0.
        /// </summary>
        private SchemaNodeViewModel _leftmostSelectedNode;
        private SchemaNodeViewModel _topmostSelectedNode;
        private ConnectionViewModel _connectionInProgress;
        /// <summary>
        /// Entry under the mouse that can close the connection being drawn; while it is set,
        /// HandleMouseMove stops moving the loose end, so the end stays on the entry.
        /// </summary>
        private EntryViewModel _suggestedEndPoint;

        private bool _isDragging;

        /// <summary>
        /// Last adjusted loose-end position, replayed by HandleKeyDown when Shift goes down so the
        /// 45-degree snap applies without waiting for a mouse move.
        /// </summary>
        private Point _lastConnectionInProgressPosition;
        
        #endregion Fields

        #region Properties
        
        /// <summary>
        /// Null whenever Project or its SchemaSize is null. For example, WidthPixels 1200 gives
        /// 1200 * 0.75 / 4.5 = 200.
        /// </summary>
        public Double? PrintableSchemaWidth => Project?.SchemaSize?.WidthPixels * 0.75 / 4.5;
        /// <summary>
        /// Uses a divisor of 5 rather than 4.5. For example, HeightPixels 1000 gives 1000 * 0.75 /
        /// 5 = 150.
        /// </summary>
        public Double? PrintableSchemaHeight => Project?.SchemaSize?.HeightPixels * 0.75 / 5;

        /// <summary>
        /// Set by AddPrintableArea and reset to null by RemovePrintableArea; non-null means the
        /// printable-area node is already on the schema, which stops a second one being added.
        /// </summary>
        public PrintableAreaNodeViewModel PrintableArea { get; private set; }

        /// <summary>
        /// Menu captions come from the resource class; the gesture strings are literal display
        /// text, and HandleKeyDown sets up no Ctrl key handling for them.
        /// </summary>
        public String CutCommandText => MainWindowRes.CutCommandText;
        public String CutInputGestureText => "Ctrl+X";

        public String CopyCommandText => MainWindowRes.CopyCommandText;
        public String CopyInputGestureText => "Ctrl+C";

        public String PasteCommandText => MainWindowRes.PasteCommandText;
        public String PasteInputGestureText => "Ctrl+V";

        public String SaveSnippetCommandText => MainWindowRes.SaveSnippetCommandText;

        public String InsertSnippetCommandText => MainWindowRes.InsertSnippetCommandText;

        /// <summary>
        /// Assigned once by InitCommands from the constructor; the lazily built commands further
        /// down follow a different pattern.
        /// </summary>
        public ICommand CutCommand { get; private set; }
        public ICommand CopyCommand { get; private set; }
        public ICommand PasteAtContextMenuCommand { get; private set; }
        public ICommand SaveSnippetCommand { get; private set; }
        public ICommand InsertSnippetCommand { get; private set; }
        public ICommand AddSchemaCommand { get; private set; }
        public ICommand ViewPropertiesCommand { get; private set; }
        public ICommand DeleteSchemaCommand { get; private set; }
        /// <summary>
        /// Rebuilt by every Reset as ten factors, 6 to 24 in steps of 2.
        /// </summary>
        public Double[] AvailableZoomLevels { get; private set; }

        /// <summary>
        /// Max level for AvailableZoomLevels index (represent max value to ZoomLevelIx). Better for XAML binding zoom slider maximum
        /// </summary>
        public Int32 MaxZoomLevelIx { get { return AvailableZoomLevels.Length - 1; } }

        /// <summary>
        /// The early return compares against the raw incoming value. Clamping happens after it, so
        /// an out-of-range value is stored as the nearest valid index.
        /// </summary>
        public Int32 ZoomLevelIx
        {
            get { return _zoomLevelIx; }
            set
            {
                if (_zoomLevelIx == value)
                    return;

                // Clamps to 0..Length-1. With ten levels, 15 becomes 9 and -3 becomes 0.
                _zoomLevelIx = Math.Max(0, Math.Min(AvailableZoomLevels.Length - 1, value));

                RaisePropertyChanged(() => ZoomLevelIx);
                // ZoomFactor is derived from the index, so bindings on the factor must be told as
                // well.
                RaisePropertyChanged(() => ZoomFactor);
            }
        }

        /// <summary>
        /// For example, index 4 reads the array as 14.
        /// </summary>
        public Double ZoomFactor { get { return AvailableZoomLevels[ZoomLevelIx]; } }

        /// <summary>
        /// A new project invalidates every piece of interaction state, so Reset runs before the
        /// notifications. Nodes depends on Project and is re-raised as well.
        /// </summary>
        public ProjectViewModel Project
        {
            get { return _project; }
            set
            {
                if (_project == value)
                    return;

                _project = value;
                Reset();

                RaisePropertyChanged(() => Nodes);
                RaisePropertyChanged(() => Project);
            }
        }

        /// <summary>
        /// When set to null, only Reset runs: no title update and no Schema or Nodes notification
        /// are raised.
        /// </summary>
        public SchemaViewModel Schema
        {
            get { return _schema; }
            set
            {
                if (_schema == value)
                    return;

                _schema = value;
                Reset();

                // With no Schema notification, SchemaDesignerViewModel_PropertyChanged does not
                // subscribe to the null schema.
                if (_schema == null) return;
                UpdateTitle();

                RaisePropertyChanged(() => Nodes);
                // Raising Schema makes SchemaDesignerViewModel_PropertyChanged attach
                // SchemaPropertyChanged, so later renames and sort-order changes reach this
                // designer.
                RaisePropertyChanged(() => Schema);
            }
        }

        /// <summary>
        /// Needs a non-null _schema. For example, a schema named Main with SortOrder 2 gives the
        /// title "Main [2]".
        /// </summary>
        public void UpdateTitle()
        {
            Title = $"{_schema.Name} [{_schema.SortOrder}]";
        }

        /// <summary>
        /// ViewIsLoaded is read by both BringIntoView overloads; while it is false, their requests
        /// are parked in the Pending fields instead of being raised.
        /// </summary>
        public bool ViewIsInitialized { get; set; }
        public bool ViewIsLoaded { get; set; }

        /// <summary>
        /// Raised with false by InActivate and with true by Activate, after each has adjusted the
        /// selection.
        /// </summary>
        public event Action<Boolean> IsActivated;
        internal void OnIsActivated(Boolean isActivated)
        {
            this.IsActivated?.Invoke(isActivated);
        }

        /// <summary>
        /// Only the schema itself is dropped from SelectedItem; selected nodes stay selected while
        /// the tab is inactive.
        /// </summary>
        public void InActivate()
        {
            //Handles de-selection of the Node selected in the SchemaPropertiesTool when it was selected.
            if (SelectedItem == Schema)
            {
                SelectedItem = null;
            }

            OnIsActivated(false);
        }

        public void Activate()
        {
            // An empty selection or one that is already the schema is replaced by the schema, so
            // the properties tool shows schema settings; an existing node selection is kept.
            if (SelectedItems.Any() == false || SelectedItem == Schema)
            {
                ViewSchemaProperties();
            }

            OnIsActivated(true);
        }

        /// <summary>
        /// Raised through DoAddCanvasForPrint and OnAddCanvasForPrint; with no subscriber, nothing
        /// happens.
        /// </summary>
        public event Action AddCanvasForPrint;
        
        public void DoAddCanvasForPrint()
        {
            OnAddCanvasForPrint();
        }
        
        internal void OnAddCanvasForPrint()
        {
            AddCanvasForPrint?.Invoke();
        }
        
        public Point? NodeInsertionPoint
        {
            get { return _nodeInsertionPoint; }
            set
            {
                if (_nodeInsertionPoint == value)
                    return;

                _nodeInsertionPoint = value;
                RaisePropertyChanged(() => NodeInsertionPoint);
            }
        }

        /// <summary>
        /// SelectionInProgress is derived from this value, so its notification is raised too.
        /// SelectionWidth and SelectionHeight are raised only by the SelectionEnd setter.
        /// </summary>
        public Point? SelectionStart
        {
            get { return _selectionStart; }
            set
            {
                if (_selectionStart == value)
                    return;

                _selectionStart = value;
                RaisePropertyChanged(() => SelectionStart);
                RaisePropertyChanged(() => SelectionInProgress);
            }
        }

        public Point? SelectionEnd
        {
            get { return _selectionEnd; }
            set
            {
                if (_selectionEnd == value)
                    return;

                _selectionEnd = value;
                RaisePropertyChanged(() => SelectionEnd);
                RaisePropertyChanged(() => SelectionWidth);
                RaisePropertyChanged(() => SelectionHeight);
            }
        }

        /// <summary>
        /// Signed, not absolute. For example, start (100,50) and end (40,80) give a width of -60
        /// and a height of 30. Both are null while either corner is missing.
        /// </summary>
        public Double? SelectionWidth
        {
            get
            {
                if (SelectionStart == null || SelectionEnd == null)
                    return null;

                return SelectionEnd.Value.X - SelectionStart.Value.X;
            }
        }

        public Double? SelectionHeight
        {
            get
            {
                if (SelectionStart == null || SelectionEnd == null)
                    return null;

                return SelectionEnd.Value.Y - SelectionStart.Value.Y;
            }
        }

        /// <summary>
        /// Without a project, this returns a fresh empty collection on every read, so items added
        /// to it are lost. With a project but no schema, it returns null.
        /// </summary>
        public ObservableCollection<SchemaItemViewModel> Nodes
        {
            get { return Project == null ? new ObservableCollection<SchemaItemViewModel>() : Schema?.SchemaNodes; }
        }

        public Boolean SelectionInProgress
        {
            get { return this.SelectionStart != null; }
        }

        /// <summary>
        /// Breakpoints of connections whose two ends both belong to selected nodes; OnDragComplete
        /// recomputes them only when the selection changed since the last drag, then shifts them
        /// with the nodes.
        /// </summary>
        public BreakpointViewModel[] IntraConnectedBreakPoints { get; private set; }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// The order matters: Project is set before the PropertyChanged handler is attached, so the
        /// notifications Reset raises during construction do not reach
        /// SchemaDesignerViewModel_PropertyChanged.
        /// </summary>
        public SchemaDesignerViewModel(ProjectViewModel project, Int32 schemaId)
        {
            // Placeholder title that stays until a Schema is assigned and UpdateTitle replaces it.
            Title = SchemaDesignerRes.HeaderTitleText;
            this.Project = project;

            this.PropertyChanged += this.SchemaDesignerViewModel_PropertyChanged;

            // Command properties start out null until this runs, so bindings read after
            // construction get real commands.
            this.InitCommands();
            
            this.ContentId = ToolContentId;
            this.SchemaId = schemaId;

            // Every SchemaSizeUpdatedMessage re-runs UpdatePrintableArea, which keeps the
            // printable area in step with the project's schema size.
            RegisterMessage<SchemaSizeUpdatedMessage>(UpdatePrintableArea);
        }

        /// <summary>
        /// Re-raises Nodes so that bindings re-read the collection, for example after the printable
        /// area resizes or a cancelled connection is removed.
        /// </summary>
        public void Rewrite()
        {
            RaisePropertyChanged(() => Nodes);
        }

        /// <summary>
        /// Chains to the id constructor with the schema's model id, then assigns Schema. This
        /// resets state, sets the title and subscribes to the schema's changes.
        /// </summary>
        public SchemaDesignerViewModel(ProjectViewModel project, SchemaViewModel schema) : this(project, schema.Model.Id)
        {
            Schema = schema;
        }

        private void UpdatePrintableArea(SchemaSizeUpdatedMessage obj)
        {
            // First adds or removes the node to match ShowPrintArea; the resize below then applies
            // only when a node exists and both dimensions are known.
            CreateNewPrintableAreaNodeIfNeeded();

            if (PrintableArea == null || !PrintableSchemaWidth.HasValue || !PrintableSchemaHeight.HasValue)
                return;
            
            // The node is resized in place. For example, WidthPixels 900 and HeightPixels 800 give
            // 150 by 120.
            PrintableArea.Info.Width = PrintableSchemaWidth.Value;
            PrintableArea.Info.Height = PrintableSchemaHeight.Value;

            Rewrite();
        }

        /// <summary>
        /// Uses the model's default well-known id; Schema stays null until a caller assigns one.
        /// </summary>
        public SchemaDesignerViewModel(ProjectViewModel project) : this(project, Model.Schema.WellKnownId.Default)
        {
        }

        private void InitCommands()
        {
            CutCommand = new RelayCommand(CutSelectedSchemaNodes);
            CopyCommand = new RelayCommand(CopySelectedSchemaNodes);
            PasteAtContextMenuCommand = new RelayCommand(PasteAtLastContextMenuMousePosition);
            // Only the two snippet commands have CanExecute predicates: a non-empty selection for
            // saving and a loaded project for inserting.
            SaveSnippetCommand = new RelayCommand(SaveSnippet, CanSaveSnippet);
            InsertSnippetCommand = new RelayCommand(InsertSnippet, CanInsertSnippet);
            AddSchemaCommand = new RelayCommand(AddSchema);
            ViewPropertiesCommand = new RelayCommand(ViewSchemaProperties);
            DeleteSchemaCommand = new RelayCommand(DeleteSchema);
        }
        
        private void CutSelectedSchemaNodes()
        {
            // The command object receives this designer and works on its current selection.
            this.Command(new CutSelectedSchemaNodesToClipboardCommand { SchemaDesigner = this });
        }

        private void CopySelectedSchemaNodes()
        {
            this.Command(new CopySelectedSchemaNodesToClipboardCommand { SchemaDesigner = this });
        } 
        
        private void PasteAtLastContextMenuMousePosition()
        {
            // The designer does not paste itself; the message is flagged so that its receiver
            // pastes at the last context-menu mouse position.
            this.Messenger.Send(new PasteSchemaItemsFromClipboardRequest
            {
                PasteAtLastContextMenuMousePosition = true
            });
        }

        private void SaveSnippet()
        {
            // Passes the live SelectedItems collection, not a copy taken here.
            Messenger.Send(new ShowSaveSnippetDialog { SelectedItems = SelectedItems });
        }

        private Boolean CanSaveSnippet()
        {
            return this.SelectedItems.Any();
        }

        private void InsertSnippet()
        {
            Messenger.Send(new InsertSnippet { InsertAtLastContextMenuPosition = true });
        }

        public event Action AddSchemaEvent;

        /// <summary>
        /// Only raises AddSchemaEvent; adding the schema is left to whoever subscribes.
        /// </summary>
        private void AddSchema()
        {
            AddSchemaEvent?.Invoke();
        }

        public event Action<SchemaDesignerViewModel> DeleteSchemaEvent;

        /// <summary>
        /// Passes this designer, so the subscriber knows which schema tab to remove.
        /// </summary>
        private void DeleteSchema()
        {
            DeleteSchemaEvent?.Invoke(this);
        }

        public void ViewSchemaProperties()
        {
            // DeselectAll also removes the schema from SelectedItems, so the schema becomes the
            // only selection.
            DeselectAll();
            SelectedItem = Schema;
        }

        private Boolean CanInsertSnippet()
        {
            return Project != null;
        }

        void SchemaDesignerViewModel_PropertyChanging(object sender, System.ComponentModel.PropertyChangingEventArgs e)
        {
            if (e.PropertyName == "Project")
            {
                if (Schema != null)
                {
                    Schema.PropertyChanged -= SchemaPropertyChanged;
                }
            }
        }

        /// <summary>
        /// Listens to this object's own notifications. A Project change detaches the schema
        /// listener, a Schema change attaches it, and a SelectedItem change updates the drag and
        /// menu-enable state.
        /// </summary>
        private void SchemaDesignerViewModel_PropertyChanged(Object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Project")
            {
                if (Schema != null)
                {
                    Schema.PropertyChanged -= SchemaPropertyChanged;
                }
            }
            
            if (e.PropertyName == "Schema")
            {
                if (Schema != null)
                {
                    Schema.PropertyChanged += SchemaPropertyChanged;
                }
            }
            
            if (e.PropertyName != "SelectedItem")
                return;
            
            if (HasSelectionChangedSinceLastDrag == false)
            {
                // Tells the next OnDragComplete to rebuild IntraConnectedBreakPoints for the new
                // selection.
                HasSelectionChangedSinceLastDrag = true;
            }

            // Each Enable flag is computed from SelectedItem, so bindings must re-read them after
            // every selection change.
            RaisePropertyChanged(() => EnableFindAllReferences);
            RaisePropertyChanged(() => EnableFindConnectionOrigin);
            RaisePropertyChanged(() => EnableFindInProjectExplorer);
            RaisePropertyChanged(() => EnableSetColor);
            RaisePropertyChanged(() => EnableCreateConnectionSplitter);
        }

        private void SchemaPropertyChanged(Object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A rename only changes the tab title. A SortOrder change asks the project to reorder
            // its schemas around this one.
            switch (e.PropertyName)
            {
                case nameof(Schema.Name):
                    UpdateTitle();
                    break;
                case nameof(Schema.SortOrder):
                    Project.ResortSchemas(this.Schema);
                    break;
            }
        }

        public void Reset()
        {
            // Clears every in-progress gesture. SuggestedEndPoint set to null takes its early
            // return, so it never touches the already-cleared ConnectionInProgress.
            this.BreakpointBeingMoved = null;
            this.ConnectionInProgress = null;
            this.NodeInsertionPoint = null;
            this.SelectedItem = null;
            this.SelectionEnd = null;
            this.SelectionStart = null;
            this.SuggestedEndPoint = null;
            // A new array is built on each reset, so zoom levels always return to 6..24.
            this.AvailableZoomLevels = new Double[] { 6, 8, 10, 12, 14, 16, 18, 20, 22, 24 };
            // Index 4 gives a zoom factor of 14.
            this.ZoomLevelIx = 4;
        }

        #endregion Constructors

        #region Connection

        /// <summary>
        /// Only IsConnectionInProgress is notified. Callers subscribe and unsubscribe
        /// ConnectionInProgress_PropertyChanged themselves, in InitiateNewConnection and
        /// FinishConnection.
        /// </summary>
        public ConnectionViewModel ConnectionInProgress
        {
            get { return _connectionInProgress; }
            set
            {
                if (_connectionInProgress == value)
                    return;

                _connectionInProgress = value;
                RaisePropertyChanged(() => IsConnectionInProgress);
            }
        }

        public Boolean IsConnectionInProgress
        {
            get { return ConnectionInProgress != null; }
        }

        /// <summary>
        /// BreakpointBeingMoved is a plain auto property, so this flag raises no change
        /// notification.
        /// </summary>
        public Boolean IsBreakpointBeingMoved
        {
            get { return this.BreakpointBeingMoved != null; }
        }

        /// <summary>
        /// Assigning a non-null entry snaps the loose end of the drawing onto it. A non-null value
        /// needs ConnectionInProgress to be set; HandleEntryMouseEnter assigns one only while
        /// drawing.
        /// </summary>
        public EntryViewModel SuggestedEndPoint
        {
            get { return _suggestedEndPoint; }
            set
            {
                if (_suggestedEndPoint == value)
                    return;

                _suggestedEndPoint = value;

                if (_suggestedEndPoint == null)
                    return;

                // A connection started from an output has a fixed start, so the end moves; one
                // started from an input moves its start instead.
                if (ConnectionInProgress.StartSignal != null)
                {
                    ConnectionInProgress.EndPoint = SuggestedEndPoint.AbsolutePosition;
                }
                else
                {
                    ConnectionInProgress.StartPoint = SuggestedEndPoint.AbsolutePosition;
                }
            }
        }

        public BreakpointViewModel BreakpointBeingMoved { get; set; }

        public Boolean IsDragging
        {
            get { return _isDragging; }
            set
            {
                if (_isDragging == value)
                    return;

                _isDragging = value;
                RaisePropertyChanged(() => IsDragging);
            }
        }

        public void HandlePortalEntryClicked(EntryViewModel entry, Point mousePosition)
        {
            // && binds tighter than ||, so the dialog opens when a drawing can be closed at this
            // entry, or when nothing is being drawn and the entry can start one.
            if (IsConnectionInProgress && entry.CanCloseConnectionInProgress
                || IsConnectionInProgress == false && entry.CanStartConnection)
            {
                OnSelectOrCreateSignalWindowRequested(new SelectOrCreateSignalWindowViewModel(entry, this, mousePosition));
            }
        }

        public event Action<SelectOrCreateSignalWindowViewModel> SelectOrCreateSignalWindowRequested;
        public void OnSelectOrCreateSignalWindowRequested(SelectOrCreateSignalWindowViewModel viewModel)
        {
            SelectOrCreateSignalWindowRequested?.Invoke(viewModel);
        }

        /// <summary>
        /// While drawing, a background click adds a breakpoint at the rounded and possibly
        /// Shift-snapped position. Otherwise the schema becomes the selection.
        /// </summary>
        public void HandleBackgroundClicked(Point mousePosition)
        {
            if (ConnectionInProgress != null)
            {
                mousePosition = this.AdjustMousePositionForConnectionInProgress(mousePosition);
                ConnectionInProgress.AddBreakPoint(mousePosition);
            }
            else
            {
                // ViewSchemaProperties runs DeselectAll again before selecting the schema.
                this.DeselectAll();
                this.ViewSchemaProperties();
            }
        }

        /// <summary>
        /// The signal's type decides which end is fixed: an output becomes StartSignal and an input
        /// becomes EndSignal, leaving the other end to follow the mouse.
        /// </summary>
        public void InitiateNewConnection(SignalViewModel signal, Point mousePosition)
        {
            ConnectionViewModel con = this.Command(new CreateConnectionCommand
            {
                SchemaDesigner = this,
                StartSignal = signal.Type == SignalType.Output ? signal : null,
                EndSignal = signal.Type == SignalType.Input ? signal : null
            });

            ConnectionInProgress = con;

            // Subscribed here and removed in FinishConnection, so path changes reach
            // ConnectionPathChanged only while this connection is being drawn.
            ConnectionInProgress.PropertyChanged += ConnectionInProgress_PropertyChanged;

            con.IsNew = true;
            // Applies the connection's current stroke through the command pipeline, then hands the
            // same brush to ConnectionStarted subscribers.
            this.Command(new SetColorConnectionCommand(con, con.Stroke, Schema));
            this.OnConnectionStarted(con.Stroke);
        }

        void ConnectionInProgress_PropertyChanged(Object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only ConnectionPath changes are forwarded; other connection properties are ignored.
            if (e.PropertyName != "ConnectionPath")
                return;

            OnConnectionPathChanged(ConnectionInProgress.ConnectionPath);
        }

        public event Action<PointCollection> ConnectionPathChanged;
        private void OnConnectionPathChanged(PointCollection newPath)
        {
            ConnectionPathChanged?.Invoke(newPath);
        }

        public event Action<Brush> ConnectionStarted;
        public void OnConnectionStarted(Brush strokeColor)
        {
            ConnectionStarted?.Invoke(strokeColor);
        }

        public event Action<ConnectionViewModel, BreakpointViewModel> ConnectionBreakPointMoveStarted;
        internal void OnConnectionBreakPointMoveStarted(ConnectionViewModel connection, BreakpointViewModel breakPoint)
        {
            ConnectionBreakPointMoveStarted?.Invoke(connection, breakPoint);
        }

        public event Action ConnectionBreakPointMoveEnded;
        internal void OnConnectionBreakPointMoveEnded()
        {
            ConnectionBreakPointMoveEnded?.Invoke();
        }

        public event Action<Point> ConnectionBreakPointMoved;
        internal void OnConnectionBreakPointMoved(Point newPosition)
        {
            ConnectionBreakPointMoved?.Invoke(newPosition);
        }

        public event Action ConnectionFinished;
        /// <summary>
        /// Needs a connection in progress. The handler is detached before the field is cleared,
        /// because afterwards there is no reference left to detach it from.
        /// </summary>
        public void FinishConnection()
        {
            ConnectionInProgress.PropertyChanged -= ConnectionInProgress_PropertyChanged;
            ConnectionInProgress = null;
            SuggestedEndPoint = null;
            // Raised last, so subscribers already see IsConnectionInProgress as false.
            ConnectionFinished?.Invoke();
        }

        public void CancelNewConnection()
        {
            // The anchored end is the one with a signal: the start if it was drawn from an output,
            // otherwise the end.
            if (ConnectionInProgress.StartSignal != null)
            {
                SignalViewModel startSignal = ConnectionInProgress.StartSignal;

                startSignal.Connections.Remove(ConnectionInProgress);

                PortalNodeViewModel startNodeAsPortal = startSignal.ConnectableSchemaNode as PortalNodeViewModel;

                //Remove the Entry from the Portal if there are no other Connections connected to it.
                if (startNodeAsPortal != null)
                {
                    RemoveEntryFromPortalIfNeeded(startNodeAsPortal, startSignal);
                }
            }
            else
            {
                SignalViewModel endSignal = ConnectionInProgress.EndSignal;

                endSignal.Connections.Remove(ConnectionInProgress);

                PortalNodeViewModel endNodeAsPortal = endSignal.ConnectableSchemaNode as PortalNodeViewModel;

                //Remove the Entry from the Portal if there are no other Connections connected to it.
                if (endNodeAsPortal != null)
                {
                    RemoveEntryFromPortalIfNeeded(endNodeAsPortal, endSignal);
                }
            }

            // The half-drawn connection is removed from the schema's nodes before the drawing
            // state is cleared.
            Nodes.Remove(ConnectionInProgress);
            FinishConnection();
        }

        private static void RemoveEntryFromPortalIfNeeded(PortalNodeViewModel portalNode, SignalViewModel signalViewModel)
        {
            // The portal decides for itself whether the signal's entry still has other
            // connections.
            portalNode.RemoveSignalEntryIfNoConnection(signalViewModel);
        }

        public void CloseConnectionInProgress(SignalViewModel closingEndPoint)
        {
            // If either end is still unset after closing, the method returns with the connection
            // still in progress.
            ConnectionInProgress.CloseConnection(closingEndPoint);

            if (ConnectionInProgress.EndSignal == null || ConnectionInProgress.StartSignal == null)
                return;

            //This next block is responsible for calculating if the connection between two unit nodes should have
            //an extra Breakpoint added by the bottom left or bottom right corner due to the X distance between
            //the start and end unit node is less than the Y distance.

            double diffX = Math.Abs(ConnectionInProgress.EndSignal.Entry.AbsolutePosition.X - ConnectionInProgress.StartSignal.Entry.AbsolutePosition.X);
            double diffY = Math.Abs(ConnectionInProgress.EndSignal.Entry.AbsolutePosition.Y - ConnectionInProgress.StartSignal.Entry.AbsolutePosition.Y);

            // Adds one elbow breakpoint. Start (10,20) and end (110,60) give diffX 100 > diffY 40,
            // so the breakpoint is (110,20). Start (10,20) and end (40,120) give (10,120). Aligned
            // or equal-distance ends get no breakpoint.
            if (diffX != 0 && diffY != 0)
            {
                if (diffX > diffY)
                {
                    this.ConnectionInProgress.AddBreakPoint(new Point()
                    {
                        X = this.ConnectionInProgress.EndSignal.Entry.AbsolutePosition.X,
                        Y = this.ConnectionInProgress.StartSignal.Entry.AbsolutePosition.Y
                    });
                }
                else if (diffX < diffY)
                {
                    this.ConnectionInProgress.AddBreakPoint(new Point()
                    {
                        X = this.ConnectionInProgress.StartSignal.Entry.AbsolutePosition.X,
                        Y = this.ConnectionInProgress.EndSignal.Entry.AbsolutePosition.Y
                    });
                }
            }

            // Snaps both ends exactly onto their entries, since mouse-driven updates may have left
            // them at rounded or snapped positions.
            if (ConnectionInProgress.StartPoint != ConnectionInProgress.StartSignal.Entry.AbsolutePosition)
                ConnectionInProgress.StartPoint = ConnectionInProgress.StartSignal.Entry.AbsolutePosition;

            if (ConnectionInProgress.EndPoint != ConnectionInProgress.EndSignal.Entry.AbsolutePosition)
                ConnectionInProgress.EndPoint = ConnectionInProgress.EndSignal.Entry.AbsolutePosition; 

            // The connection is committed to the schema before FinishConnection clears it from
            // ConnectionInProgress.
            this.AddConnectionToSchema(ConnectionInProgress);
            FinishConnection();
        }

        private void AddConnectionToSchema(ConnectionViewModel connection)
        {
            // Marks the connection new and re-applies its stroke before the add command runs, the
            // same steps InitiateNewConnection takes when drawing starts.
            connection.IsNew = true;
            var cmd = new SetColorConnectionCommand(connection, connection.Stroke, Schema);
            cmd.Execute();
            
            this.Command(new AddConnectionToSchemaCommand
            {
                Connection = connection,
                SchemaDesigner = this
            });
        }

        /// <summary>
        /// An exact type match, so a subclass of ConnectionViewModel does not enable the splitter;
        /// this mirrors SelectedItemIsConnection.
        /// </summary>
        public Boolean EnableCreateConnectionSplitter
        {
            get
            {
                if (SelectedItem != null)
                {
                    var type = SelectedItem.GetType();

                    if (type == typeof(ConnectionViewModel))
                        return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Built on first read with an always-true CanExecute; whether the feature is available is
        /// exposed separately through EnableFindConnectionOrigin.
        /// </summary>
        private RelayCommand _findConnectionOriginCommand;

        public ICommand FindConnectionOriginCommand
        {
            get
            {
                return _findConnectionOriginCommand
                    ?? (_findConnectionOriginCommand = new RelayCommand(FindConnectionOrigin, () => true));
            }
        }

        /// <summary>
        /// Walks back from the selected connection to where it starts. Every designer in the
        /// project either shows and selects the origin it contains, or deselects everything.
        /// </summary>
        public void FindConnectionOrigin()
        {
            if (SelectedItem == null)
            {
                return;
            }

            if (SelectedItem is ConnectionViewModel connection)
            {
                var queryResult = this.Query(new GetConnectionStartSchemaItemQuery { ForConnection = connection.Model, StartNodeIsUnit = true });

                if (queryResult.StartNode != null)
                {
                    SchemaItem start = queryResult.StartNode;

                    if (start is Model.Connection startConnection)
                    {
                        foreach (var designer in Project.SchemaDesigners)
                        {
                            var vmCon = designer.Schema.SchemaNodes.OfType<ConnectionViewModel>()
                                    .FirstOrDefault(c => c.Model == startConnection);

                            if (vmCon != null)
                            {
                                var list = new List<ConnectionViewModel>();
                                list.Add(vmCon);
                                // Zooms to the origin connection, selects it and replaces any
                                // earlier selection in that designer.
                                designer.BringIntoView(list, true, true, true);
                            }
                            else
                            {
                                designer.DeselectAll();
                            }
                        }
                    }
                    else if (start is ConnectableSchemaNode node)
                    {
                        foreach (var designer in Project.SchemaDesigners)
                        {
                            SchemaNodeViewModel vmConNode = designer.Schema.SchemaNodes.OfType<ConnectableSchemaNodeViewModel>()
                                    .FirstOrDefault(cs => cs.ConnectableSchemaNode == node);

                            if (vmConNode != null)
                            {
                                // Zooms to the origin node in its own designer and makes it the
                                // only selection there.
                                designer.BringIntoView(vmConNode, true, true, true);
                                if (queryResult.TraversedConnections.Any())
                                {
                                    // Maps the traversed model connections to this designer's view
                                    // models; connections on other schemas map to null and are
                                    // dropped.
                                    var connections = queryResult.TraversedConnections.Select(cn => designer.Schema.SchemaNodes.OfType<ConnectionViewModel>().FirstOrDefault(c => c.Model == cn)).Where(cnVm => cnVm != null).ToList();
                                    if (connections.Any())
                                    {
                                        // Adds the traversed connections to the selection without
                                        // zooming, so the origin node stays selected alongside
                                        // them.
                                        designer.BringIntoView(connections, false, true, false);
                                    }
                                    
                                }
                            }
                            else
                            {
                                designer.DeselectAll();
                            }
                        }
                    }
                }
            }
        }

        public Boolean EnableFindConnectionOrigin
        {
            get { return this.SelectedItemIsConnection(); }
        }

        private RelayCommand _findAllReferencesCommand;

        public ICommand FindAllReferencesCommand
        {
            get
            {
                return _findAllReferencesCommand
                    ?? (_findAllReferencesCommand = new RelayCommand(FindAllReferences, () => true));
            }
        }
        
        /// <summary>
        /// Collects all References for the selected connection and sends them as a search result
        /// </summary>
        public void FindAllReferences()
        {
            if (SelectedItem == null)
            {
                return;
            }

            if (SelectedItem is ConnectionViewModel connection)
            {
                // The query result is sent unchanged as a search-result message; the designer does
                // not display it.
                var queryResult = this.Query(new GetConnectedSignalsQuery { ForConnection = connection.Model });

                this.SendMessage(new SearchResultMessage { ConnectionReferencesResults = queryResult });
            }
        }

        public Boolean EnableFindAllReferences
        {
            get { return this.SelectedItemIsConnection(); }
        }

        private RelayCommand _createConnectionSplitterCommand;

        public ICommand CreateConnectionSplitterCommand
        {
            get
            {
                return _createConnectionSplitterCommand
                    ?? (_createConnectionSplitterCommand = new RelayCommand(CreateConnectionSplitter, () => true));
            }
        }

        public void CreateConnectionSplitter()
        {
            // Uses the last right-click position converted to schema coordinates, not the current
            // mouse position.
            Point clickedPoint = LastRightClickPosition.ToSchemaPosition();

            // The as-cast gives null when the selection is not a connection; null is passed on
            // unchanged.
            var selectedNode = SelectedItem as ConnectionViewModel;
            var connectionSplitterNode = this.Command(new CreateConnectionSplitterNodeCommand
                {
                    Position = clickedPoint,
                    SchemaDesigner = this,
                    SelectedConnection = selectedNode
                });

            this.Command(new AddConnectionSplitterToSchemaCommand
                {
                    Schema = this.Schema,
                    ConnectionSplitterNode = connectionSplitterNode
                });
        }

        public Boolean EnableSetColor
        {
            get { return this.SelectedItemIsConnection(); }
        }

        private RelayCommand _setColorCommand;

        public ICommand SetColorCommand
        {
            get
            {
                return _setColorCommand
                    ?? (_setColorCommand = new RelayCommand(SetColor, () => true));
            }
        }

        public void SetColor()
        {
            // The dialog view model is built before the checks below, which can discard it unused.
            OnSetColorRequested(new SetColorWindowViewModel.SetColorWindowViewModel(this));
        }

        public event Action<SetColorWindowViewModel.SetColorWindowViewModel> SetColorRequested;
        public void OnSetColorRequested(SetColorWindowViewModel.SetColorWindowViewModel viewModel)
        {
            // Dropped when nobody listens or when the selection is not exactly a
            // ConnectionViewModel. Otherwise the selected connection is placed into the dialog
            // model.
            if (SetColorRequested == null)
                return;

            if (SelectedItem == null)
            {
                return;
            }

            var type = SelectedItem.GetType();

            if (type != typeof(ConnectionViewModel))
            {
                return;
            }

            viewModel.SelectedConnection = SelectedItem as ConnectionViewModel;
            SetColorRequested(viewModel);
        }

        /// <summary>
        /// Exact type match; it backs three Enable flags and must stay in step with
        /// EnableCreateConnectionSplitter.
        /// </summary>
        Boolean SelectedItemIsConnection()
        {
            if (SelectedItem != null)
            {
                var type = SelectedItem.GetType();

                if (type == typeof(ConnectionViewModel))
                    return true;
            }
            return false;
        }

        #endregion Connection

        #region Portal

        RelayCommand _createNewPortalCommand;

        public ICommand CreateNewPortalCommand
        {
            get
            {
                return _createNewPortalCommand ??
                    (_createNewPortalCommand = new RelayCommand(CreateNewPortal, () => true));
            }
        }

        public void CreateNewPortal()
        {
            // A new dialog view model is created on every invocation; without a
            // CreateNewPortalRequested subscriber, it is discarded.
            OnCreateNewPortalRequested(new CreateNewPortalWindowViewModel(this));
        }

        public event Action<CreateNewPortalWindowViewModel> CreateNewPortalRequested;

        public void OnCreateNewPortalRequested(CreateNewPortalWindowViewModel viewModel)
        {
            if (CreateNewPortalRequested == null)
                return;

            CreateNewPortalRequested(viewModel);
        }

        RelayCommand<PortalInfoViewModel> _createInstanceOfPortalCommand;

        /// <summary>
        /// Takes the chosen PortalInfoViewModel as its command parameter and forwards it to
        /// CreateInstanceOfPortal.
        /// </summary>
        public ICommand CreateInstanceOfPortalCommand
        {
            get
            {
                return _createInstanceOfPortalCommand ??
                    (_createInstanceOfPortalCommand = new RelayCommand<PortalInfoViewModel>(CreateInstanceOfPortal, _ => true));
            }
        }

        #endregion Portal

        #region Rectangle

        RelayCommand _createNewRectangleCommand;

        public ICommand CreateNewRectangleCommand
        {
            get
            {
                return _createNewRectangleCommand ??
                    (_createNewRectangleCommand = new RelayCommand(CreateNewRectangle, () => true));
            }
        }

        private void CreateNewRectangle()
        {
            if (NodeInsertionPoint == null)
            {
                return;
            }

            // Rectangles always start at size 20 by 15 at the insertion point.
            AddNewRectangleNode(NodeInsertionPoint.Value, new Size(20, 15));
        }

        private void AddNewRectangleNode(Point position, Size size)
        {
            // Two steps: the create command builds the node, then the add command places it on
            // this schema within the project.
            RectangleNodeViewModel rectangleNode = this.Command(new CreateRectangleNodeCommand
            {
                SchemaDesigner = this,
                Position = position,
                Size = size
            });

            this.Command(new AddRectangleToSchemaCommand
            {
                RectangleNode = rectangleNode,
                Project = this._project,
                Schema = this._schema
            });
        }

        public void CreateNewPrintableAreaNodeIfNeeded(Boolean force = false)
        {
            // Unless forced, a hidden print area removes any existing node. force bypasses only
            // this check.
            if (force == false && ShowPrintArea == false)
            {
                RemovePrintableArea();
                return;
            }
            // Adds only when no node exists yet and both printable dimensions are known, which
            // also keeps AddPrintableArea's .Value reads safe.
            if (PrintableArea != null || PrintableSchemaWidth == null || PrintableSchemaHeight == null)
            {
                return;
            }
            AddPrintableArea();
        }

        private void AddPrintableArea()
        {
            // Always anchored at the schema origin (0,0), sized to the current printable width and
            // height.
            PrintableArea = this.Command(new CreatePrintableAreaNodeCommand
            {
                SchemaDesigner = this,
                Position = new Point(0, 0),
                Size = new Size(PrintableSchemaWidth.Value, PrintableSchemaHeight.Value)
            });

            this.Command(new AddPrintableAreaToSchemaCommand
            {
                PrintableAreaNode = PrintableArea,
                Project = this._project,
                Schema = this._schema
            });
        }

        private void RemovePrintableArea()
        {
            if (PrintableArea == null)
            {
                return;
            }

            this.Command(new DeleteSchemaItemCommand
            {
                Item = PrintableArea,
                SchemaDesigner = this
            });
            // Cleared after deletion so that a later CreateNewPrintableAreaNodeIfNeeded builds a
            // new node.
            PrintableArea = null;
        }

        #endregion Rectangle

        #region TextBox

        RelayCommand _createNewTextBoxCommand;

        public ICommand CreateNewTextBoxCommand
        {
            get
            {
                return _createNewTextBoxCommand ??
                    (_createNewTextBoxCommand = new RelayCommand(CreateNewTextBox, () => true));
            }
        }

        public void CreateNewTextBox()
        {
            // Without a view model for an existing text box, the dialog creates a new one;
            // EditTextBox passes the node to edit through the same event.
            OnCreateNewTextBoxRequested(new EditTextBoxWindowViewModel(this));
        }

        public void EditTextBox(TextBoxNodeViewModel textBoxNodeViewModel)
        {
            OnCreateNewTextBoxRequested(new EditTextBoxWindowViewModel(this, textBoxNodeViewModel));
        }

        public event Action<EditTextBoxWindowViewModel> CreateNewTextBoxRequested;

        public void OnCreateNewTextBoxRequested(EditTextBoxWindowViewModel viewModel)
        {
            if (CreateNewTextBoxRequested == null)
                return;

            CreateNewTextBoxRequested(viewModel);
        }

        #endregion TextBox

        public void CreateInstanceOfPortal(PortalInfoViewModel portalInfo)
        {
            // Without an insertion point, no portal is created.
            if (NodeInsertionPoint == null)
                return;

            var pn = AddNewPortalNode(portalInfo, NodeInsertionPoint.Value);

            if (ConnectionInProgress == null)
                return;

            //Find out if new portal should be connected to input
            EntryViewModel portalEntry = ConnectionInProgress.StartSignal == null ? pn.OutputEntry : pn.InputEntry;
            var selectOrCreateSignalWindowViewModel = new SelectOrCreateSignalWindowViewModel(portalEntry, this, NodeInsertionPoint.Value);
            this.OnSelectOrCreateSignalWindowRequested(selectOrCreateSignalWindowViewModel);
        }
        
        private Boolean _showPrintArea;

        /// <summary>
        /// Setting this flag alone does not add or remove the node. ToggleVisiblePrintArea follows
        /// the change with UpdatePrintableArea.
        /// </summary>
        public Boolean ShowPrintArea
        {
            get { return _showPrintArea; }
            set
            {
                if (_showPrintArea == value)
                    return;

                _showPrintArea = value;
                RaisePropertyChanged(() => ShowPrintArea);
            }
        }


        private RelayCommand _toggleVisiblePrintAreaCommand;

        public ICommand ToggleVisiblePrintAreaCommand
        {
            get
            {
                return _toggleVisiblePrintAreaCommand ??
                    (_toggleVisiblePrintAreaCommand = new RelayCommand(ToggleVisiblePrintArea, () => true));
            }
        }

        public void ToggleVisiblePrintArea()
        {
            ShowPrintArea = !ShowPrintArea;
            // An empty message is enough, because UpdatePrintableArea ignores its argument and
            // reads the current sizes itself.
            UpdatePrintableArea(new SchemaSizeUpdatedMessage());
        }

        /// <summary>
        /// Set from the SelectedItem notification and cleared by OnDragComplete after it rebuilds
        /// IntraConnectedBreakPoints.
        /// </summary>
        public Boolean HasSelectionChangedSinceLastDrag { get; set; }

        public Point LastRightClickPosition { get; set; }

        /// <summary>
        /// Set from the constructor argument; it is not updated when Schema is assigned later.
        /// </summary>
        public int SchemaId { get; set; }

        #region AddingNodes Methods
        //========================
        // Code for adding nodes (used from the UnitDropControl)
        //========================
        public ComponentNodeViewModel AddNewComponentNode(ComponentInfoViewModel componentInfo, Point position)
        {
            // The node is created at the given position, then added with precondition checks; the
            // created view model is returned to the caller.
            var componentNodeViewModel = this.Command(new CreateComponentNodeCommandHandler(new CreateComponentNodeCommand(this, componentInfo, position)));

            AddComponentNode(componentNodeViewModel);

            return componentNodeViewModel;
        }
        
        public void AddComponentNode(ComponentNodeViewModel componentNode)
        {
            this.Command(new AddComponentToSchemaCommandHandler(new AddComponentToSchemaCommand(componentNode, Schema, _project, checkPreConditions: true), Messenger));
        }

        /// <summary>
        /// Register new PortalNode on Schema
        /// </summary>
        /// <param name="portalInfo"></param>
        /// <param name="position"></param>
        public PortalNodeViewModel AddNewPortalNode(PortalInfoViewModel portalInfo, Point position)
        {
            PortalNodeViewModel portalNode = this.Command(new CreatePortalNodeCommand
            {
                SchemaDesigner = this,
                PortalInfo = portalInfo,
                Position = position
            });

            // Shares the add step with AddPortalNodeToSchema, so portals created here and existing
            // portal objects go through the same command.
            this.AddPortalNodeToSchema(portalNode);

            return portalNode;
        }

        /// <summary>
        /// Register new PortalNode on Schema without need to add new object
        /// </summary>
        /// <param name="portal">PortalNode object</param>
        public void AddPortalNodeToSchema(PortalNodeViewModel portal)
        {
            this.Command(new AddPortalToSchemaCommand
            {
                PortalNode = portal,
                Project = _project,
                Schema = Schema
            });
        }

        public void AddTextBoxNodeToSchema(TextBoxNodeViewModel textBox)
        {
            this.Command(new AddTextBoxToSchemaCommand
            {
                TextBoxNode = textBox,
                Project = this._project,
                Schema = this._schema
            });
        }

        public void AddUnitToSchema(UnitViewModel unit, Point position)
        {
            // The node's Schema is pointed at this designer before the add command runs.
            unit.UnitNode.Schema = this;
            this.Command(new AddUnitToSchemaCommandHandler(new AddUnitToSchemaCommand(unit.UnitNode, _project, _schema, this, checkPreConditions: true, position), Messenger));
        }

        #endregion AddingNodes Methods


        #region DragDrop

        public event Action<Rect> DragStarted;
        public void OnDragMove(Vector v)
        {
            // Only the first call of a drag computes bounds; later calls just clamp and forward
            // the vector.
            if (!IsDragging)
            {
                IsDragging = true;

                if (DragStarted != null)
                {
                    // The union bounding box of the selected nodes. maxW and maxH hold right and
                    // bottom edges. Nodes at (10,20) sized 30x40 and at (50,5) sized 10x10 give
                    // Rect(10,5,50,55).
                    Double minX = Double.MaxValue;
                    Double minY = Double.MaxValue;
                    Double maxW = Double.MinValue;
                    Double maxH = Double.MinValue;
                    Boolean hasSelectedNodes = false;
                    foreach (var node in SelectedItems.OfType<SchemaNodeViewModel>())
                    {
                        hasSelectedNodes = true;
                        minX = Math.Min(minX, node.X);
                        minY = Math.Min(minY, node.Y); 
                        maxW = Math.Max(maxW, node.X + node.BoundingWidth);
                        maxH = Math.Max(maxH, node.Y + node.BoundingHeight);
                    }

                    // Exact equality works because minX and minY were taken from these same
                    // values. These nodes are set only when DragStarted has a subscriber, so
                    // clamping depends on one.
                    _leftmostSelectedNode = SelectedItems.OfType<SchemaNodeViewModel>().FirstOrDefault(n => n.X == minX);
                    _topmostSelectedNode = SelectedItems.OfType<SchemaNodeViewModel>().FirstOrDefault(n => n.Y == minY);

                    if (hasSelectedNodes)
                    {
                        if (DragStarted != null)
                        {
                            DragStarted(new Rect(minX, minY, maxW - minX, maxH - minY));
                        }
                    }
                }
            }

            // v is a copy, so only the forwarded vector changes. A leftmost X of 15 with v.X of
            // -40 becomes -15, which puts that node at 0.
            if (_leftmostSelectedNode != null && _leftmostSelectedNode.X + v.X < 0)
            {
                v.X = _leftmostSelectedNode.X * -1;
            }

            if (_topmostSelectedNode != null && _topmostSelectedNode.Y + v.Y < 0)
            {
                v.Y = _topmostSelectedNode.Y * -1;
            }

            if (DragMove == null)
                return;

            // Nodes are not moved here; the view moves them visually, and OnDragComplete writes
            // the final positions.
            DragMove(v);
        }
        
        private void UpdateIntraConnectedBreakPoints()
        {
            var selectedNodes =
                this.SelectedItems.OfType<ConnectableSchemaNodeViewModel>().ToArray();

            // Each inner connection is reached from both of its end nodes, so Distinct keeps one
            // copy.
            IEnumerable<ConnectionViewModel> intraConnections =
                selectedNodes
                    .SelectMany(x => x.Signals)
                    .SelectMany(x => x.Connections)
                    .Where(x => selectedNodes.Contains(x.StartSignal.ConnectableSchemaNode) && selectedNodes.Contains(x.EndSignal.ConnectableSchemaNode))
                    .Distinct();

            this.IntraConnectedBreakPoints  = intraConnections.SelectMany(c => c.Breakpoints).ToArray();

            
        }

        public event Action<Vector> DragMove;

        public event Action DragEnded;

        public event Action DragCancelled;

        public void CancelDrag()
        {
            // Node positions are untouched, because only OnDragComplete writes them.
            IsDragging = false;
            
            if (DragCancelled == null)
                return;

            DragCancelled();
        }

        public event Action MovementScroll;
        public void OnMovementScroll()
        {
            if (MovementScroll == null)
                return;

            MovementScroll();
        }

        internal void OnDragComplete(Vector v)
        {
            // Rounds first, then clamps as OnDragMove does. For example, v (12.6,-30.4) with a
            // topmost Y of 20 rounds to (13,-30), and the vertical part is clamped to -20.
            Double roundHoriz = Math.Round(v.X);
            Double roundVert = Math.Round(v.Y);

            if (_leftmostSelectedNode != null && _leftmostSelectedNode.X + roundHoriz < 0)
            {
                roundHoriz = _leftmostSelectedNode.X * -1;
            }

            if (_topmostSelectedNode != null && _topmostSelectedNode.Y + roundVert < 0)
            {
                roundVert = _topmostSelectedNode.Y * -1;
            }
            
            foreach (SchemaNodeViewModel node in SelectedItems.OfType<SchemaNodeViewModel>())
            {
                // Every selected node moves by the same rounded offset, so the group keeps its
                // layout.
                Double newX = node.X + roundHoriz;
                Double newY = node.Y + roundVert;

                node.X = newX;
                node.Y = newY;
            }

            if (HasSelectionChangedSinceLastDrag)
            {
                this.UpdateIntraConnectedBreakPoints();
                HasSelectionChangedSinceLastDrag = false;
            }

            // Inner connections' breakpoints move with the nodes so that their shape is kept;
            // breakpoints of connections leaving the selection stay in place.
            foreach (var intraConnectedBreakPoint in IntraConnectedBreakPoints)
            {
                intraConnectedBreakPoint.X += (Int32)roundHoriz;
                intraConnectedBreakPoint.Y += (Int32)roundVert;
            }
            
            // Clears the drag state so that the next OnDragMove starts a new drag and recomputes
            // the bounds.
            IsDragging = false;
            _leftmostSelectedNode = null;
            _topmostSelectedNode = null;

            if (DragEnded == null)
                return;

            DragEnded();
        }
        #endregion DragDrop

        #region InputHandling

        /// <summary>
        /// Updated by HandleKeyDown and HandleKeyUp; while true,
        /// AdjustMousePositionForConnectionInProgress snaps to 45-degree directions.
        /// </summary>
        private Boolean _shiftIsPressed;

        public void HandleEntryMouseEnter(EntryViewModel entry)
        {
            // While drawing, an entry that can close the connection becomes the snap target; any
            // other entry is told it cannot. Outside drawing, only entries that cannot start a
            // connection are notified.
            if (IsConnectionInProgress)
            {
                if (entry.CanCloseConnectionInProgress)
                {
                    SuggestedEndPoint = entry;
                }
                else
                {
                    entry.OnCanNotCloseCurrentConnection();
                }
            }
            else if (!entry.CanStartConnection)
            {
                entry.OnCanNotStartCurrentConnection();
            }
        }

        public IEnumerable<ChannelContextMenuItem> GetChannelContextMenuItems(ChannelNodeViewModel channelNode)
        {
            // Groups come from the main channel settings for the node's direction. The null group
            // is sorted ahead of the named ones, which follow in culture-name order. The sequence
            // is lazy and is evaluated when the menu enumerates it.
            return (channelNode.Direction == Model.ChannelDirection.Input
                        ? channelNode.Channel.InMainChannelSettings
                        : channelNode.Channel.OutMainChannelSettings)
                .SelectMany(mcs => mcs.ChannelSettings)
                .Select(cs => cs.Model.ChannelSettingGroup)
                .OrderBy(g => g == null ? 0 : 1)
                .ThenBy(g => g?.CurrentCultureName)
                .Distinct()
                .Select(@group => new ChannelContextMenuItem(channelNode, @group));
        }

        /// <summary>
        /// Enabled only for exact UnitNodeViewModel or ChannelNodeViewModel selections.
        /// </summary>
        public Boolean EnableFindInProjectExplorer
        {
            get
            {
                if (SelectedItem != null)
                {
                    var type = SelectedItem.GetType();

                    if(type == typeof(UnitNodeViewModel) || type == typeof(ChannelNodeViewModel))
                        return true;
                }

                return false;
            }
        }

        public void FindInProjectExplorer(object unit)
        {
            // Whatever object is passed goes into the message unchecked.
            this.SendMessage(new SelectInProjectExplorerMessage { SelectedItem = unit});
        }

        public int CompareTo(SchemaDesignerViewModel compareDesignerViewModel)
        {
            // Returns 1 when the other designer is null or this one has no schema, which sorts
            // this designer after the other. For example, sort orders 2 and 5 give a negative
            // result.
            if (compareDesignerViewModel != null && this.Schema != null)
            {
                return this.Schema.SortOrder.CompareTo(compareDesignerViewModel.Schema?.SortOrder);
            }

            return 1;
        }

        public int CompareTo(object obj)
        {
            // Any object that is not a designer, null included, compares as 1.
            var viewModel = obj as SchemaDesignerViewModel;

            if (viewModel != null)
            {
                return CompareTo(viewModel);
            }

            return 1;
        }

        public void OnInvalidChannelDirectionChangeOccurred(HardwareTypeSupportViewModel removedHardwareSupport, ChannelViewModel channel, ChannelDirection nodeDirection, ChannelDirection newChannelDirection)
        {
            // Forwards the four arguments unchanged; without a subscriber, the call does nothing.
            if (this.InvalidChannelDirectionChangeOccurred == null)
                return;
            
            InvalidChannelDirectionChangeOccurred(removedHardwareSupport, channel, nodeDirection, newChannelDirection);
        }

        public event Action<HardwareTypeSupportViewModel, ChannelViewModel, ChannelDirection, ChannelDirection> InvalidChannelDirectionChangeOccurred;

        public event Action<Boolean> InfoWindowNoVmRequested;

        public void RaiseInfoWindowNoVmRequsted(Boolean close)
        {
            if (InfoWindowNoVmRequested == null)
                return;

            InfoWindowNoVmRequested(close);
        }

        #endregion InputHandling

        #region Selection

        private RelayCommand<ChannelContextMenuItem> _addChannelNodeFromContextMenu;

        public ICommand AddChannelNodeFromContextMenuCommand
        {
            get
            {
                // Built on first read. CanExecute is true only when neither of the channel's in or
                // out channel nodes is already on this schema, compared with Equals.
                return _addChannelNodeFromContextMenu ?? 
                    (_addChannelNodeFromContextMenu = new RelayCommand<ChannelContextMenuItem>(
                        AddChannelNodeFromContextMenu,
                        menuItem => Nodes.Any(sn => sn.Equals(menuItem.ChannelNode.Channel.InChannelNode) || sn.Equals(menuItem.ChannelNode.Channel.OutChannelNode)) == false));
            }
        }

        /// <summary>
        /// Add a ChannelSetting definition to ChannelNode on Schema - used from RightClick on ChannelNode.
        /// Possible other places must be handled.
        /// </summary>
        /// <param name="menuItem"></param>
        public void AddChannelNodeFromContextMenu(ChannelContextMenuItem menuItem)
        {
            // The node's Schema is pointed at this designer before the command adds it with the
            // menu's setting group.
            menuItem.ChannelNode.Schema = this;
            this.Command(new AddChannelToSchemaCommandHandler(new AddChannelToSchemaCommand(menuItem.ChannelNode, _project, _schema, menuItem.ChannelSettingGroup, true, true), this.Messenger));
        }

        /// <summary>
        /// Add a new Channel and ChannelNode to Schema.
        /// </summary>
        /// <param name="node"></param>
        public void AddChannelNode(ChannelNodeViewModel node)
        {
            node.Schema = this;
            // Unlike the context-menu path, this passes no setting group and false as the first
            // flag.
            this.Command(new AddChannelToSchemaCommandHandler(new AddChannelToSchemaCommand(node, _project, _schema, null, false, true), this.Messenger));
        }

        public void DeleteItem(SchemaItemViewModel item, Boolean willbeRecreated = false)
        {
            // willbeRecreated is forwarded unchanged as the command's WillBeRecreated.
            this.Command(new DeleteSchemaItemCommand
            {
                Item = item,
                SchemaDesigner = this,
                WillBeRecreated = willbeRecreated
            });
        }

        public void SelectItem(SchemaItemViewModel item)
        {
            // Keeps the schema and nodes from being selected together: the schema is dropped from
            // SelectedItem and SelectedItems before the node is selected.
            if (this.SelectedItems.Contains(Schema))
            {
                if (this.SelectedItem == Schema)
                {
                    this.SelectedItem = null;
                }
                this.SelectedItems.Remove(Schema);
            }

            this.Command(new SelectSchemaItemCommand
            {
                Item = item,
                SchemaDesigner = this
            });
        }

        public void SelectItems(IEnumerable<SchemaItemViewModel> items)
        {
            // Unlike SelectItem, this does not remove the schema from the selection first.
            this.Command(new SelectSchemaItemsCommand
            {
                Items = items,
                SchemaDesigner = this
            });
        }

        public void AddNodesToSelection(IEnumerable<SchemaItemViewModel> nodes)
        {
            foreach (var node in nodes)
                AddNodeToSelection(node);
        }

        public void AddNodeToSelection(SchemaItemViewModel node)
        {
            this.Command(new AddSchemaItemToSelectionCommand
            {
                Item = node,
                SchemaDesigner = this
            });
        }

        public void ToggleSelection(IEnumerable<SchemaItemViewModel> nodes)
        {
            // Each node flips on its own IsSelected, so a mixed set swaps states per node.
            foreach (var node in nodes)
            {
                if (node.IsSelected)
                    DeselectItem(node);
                else
                    AddItemToSelection(node);
            }
        }

        /// <summary>
        /// Runs the same command as AddNodeToSelection; ToggleSelection calls this one.
        /// </summary>
        private void AddItemToSelection(SchemaItemViewModel item)
        {
            this.Command(new AddSchemaItemToSelectionCommand
            {
                Item = item,
                SchemaDesigner = this
            });
        }

        public void DeselectItem(SchemaItemViewModel item)
        {
            this.Command(new DeselectSchemaItemCommand
            {
                Item = item,
                SchemaDesigner = this
            });
        }

        public void DeselectAll()
        {
            this.Command(new DeselectAllSchemaItemsCommand
            {
                SchemaDesigner = this
            });
            // The command's result is followed by removing the schema from SelectedItems as well,
            // so no schema entry remains.
            if (SelectedItems.Contains(Schema))
            {
                SelectedItems.Remove(Schema);
            }
        }

        public void HandleBreakpointBeingMoved(Point point)
        {
            if (BreakpointBeingMoved == null)
                return;

            // Rounding uses the Math.Round default of ties to even, so (12.5, 7.49) becomes (12,
            // 7). Only a preview event is raised; HandleMouseUp commits the move.
            int x = Convert.ToInt32(Math.Round(point.X));
            int y = Convert.ToInt32(Math.Round(point.Y));


            OnConnectionBreakPointMoved(new Point(x, y));
        }

        public void BringIntoView(SchemaNodeViewModel node, bool zoomToNode, bool selectNode, bool unSelectSelected)
        {
            // Before the view has loaded, the request is stored and an activation message is sent
            // instead of raising the event.
            if (!ViewIsLoaded)
            {
                PendingNodeBringIntoViewRequested = node;
                this.ActivateThisSchemaDesigner();
                return;
            }

            if (BringIntoViewRequested == null)
                return;

            // The event takes select before zoom, while this method's parameters put zoom first.
            BringIntoViewRequested(node, selectNode, zoomToNode, unSelectSelected);

            // After the event, the node either replaces the selection or joins it, depending on
            // unSelectSelected.
            if (selectNode)
            {
                if (unSelectSelected)
                {
                    this.SelectItem(node);
                } else 
                {
                    this.AddNodeToSelection(node);
                }
            }
        }

        internal void BringIntoView(IEnumerable<ConnectionViewModel> connections, bool zoomItems, bool selectItems, bool unSelectSelected)
        {
            if(!ViewIsLoaded)
            {
                PendingConnectionsBringIntoViewRequested = connections;
                this.ActivateThisSchemaDesigner();
                return;
            }

            if (BringConnectionsIntoViewRequested == null)
                return;

            // Avoids copying when the argument is already an array. Selection is left to the
            // event's subscriber.
            var connectionArray = connections as ConnectionViewModel[] ?? connections.ToArray();

            BringConnectionsIntoViewRequested(connectionArray, selectItems, zoomItems, unSelectSelected);
        }

        /// <summary>
        /// Set only by the BringIntoView overloads while ViewIsLoaded is false.
        /// </summary>
        public SchemaNodeViewModel PendingNodeBringIntoViewRequested;

        public IEnumerable<ConnectionViewModel> PendingConnectionsBringIntoViewRequested;
        
        private void ActivateThisSchemaDesigner()
        {
            this.SendMessage(new ActivateSchemaDesigner() { ActiveSchemaDesigner = this });
        }

        /// <summary>
        /// Handles bring SchemaNode into view in the SchemaDesigner view.
        /// </summary>
        public event Action<SchemaNodeViewModel, Boolean, Boolean, Boolean> BringIntoViewRequested;

        public event Action<IEnumerable<ConnectionViewModel>, Boolean, Boolean, Boolean> BringConnectionsIntoViewRequested;

        public void HandleRubberBandSelection(Rect rubberBandRect, RectangleSelectionGesture.Direction direction)
        {
            // Only nodes whose bounding rectangle lies fully inside the band are picked;
            // connections are not among them.
            var selectionTest = new Func<Rect, bool>(rubberBandRect.Contains);

            var nodes =
                Nodes.OfType<SchemaNodeViewModel>().Where(node => selectionTest(node.BoundingRect)).ToArray();

            if (nodes.Any())
            {
                // Only Ctrl alone toggles; Ctrl with Shift, or no modifier, replaces the
                // selection.
                Action<IEnumerable<SchemaItemViewModel>> selectionAction =
                    Keyboard.Modifiers == ModifierKeys.Control ? this.ToggleSelection : this.SelectItems;
                selectionAction(nodes);
            }
            else
            {
                this.DeselectAll();
            }
        }

        #endregion Selection

        public void HandleEntryClicked(EntryViewModel entry, Point position)
        {
            // A blank portal entry is one with no signals and an empty or null name. It opens the
            // signal dialog only if it comes first among that direction's entries sorted by
            // DisplayName; any other entry takes the component path.
            if (entry.ConnectableSchemaNode is PortalNodeViewModel portalNode)
            {
                // Portal Node Selected
                if (entry.Signals.Count <= 0 && String.IsNullOrEmpty(entry.DisplayName))
                {
                    // Selected Entry is empty
                    var direction = entry.Type == SignalType.Input;
                    if ((direction
                         ? portalNode.InputEntries.OrderBy(p => p.DisplayName).ToList().IndexOf(entry)
                         : portalNode.OutputEntries.OrderBy(p => p.DisplayName).ToList().IndexOf(entry)) == 0)
                    {
                        this.HandlePortalEntryClicked(entry, position);
                        return;
                    }
                }
            }
            this.HandleComponentEntryClicked(entry, position);
        }

        public void HandleComponentEntryClicked(EntryViewModel entry, Point position)
        {
            // Clears the selection before either branch, even when the entry has no signals and
            // nothing else happens.
            this.DeselectAll();

            var primSignalVm = entry.Signals.FirstOrDefault();

            // Uses only the entry's first signal: it starts a connection when none is in progress,
            // or else closes the current one if that signal can.
            if (primSignalVm != null && IsConnectionInProgress == false && primSignalVm.CanStartConnection)
            {
                InitiateNewConnection(primSignalVm, position);
            }
            else if (primSignalVm != null && primSignalVm.CanCloseConnectionInProgress)
            {
                CloseConnectionInProgress(primSignalVm);
            }
        }

        public void HandleMouseMove(Point mousePosition, MouseEventArgs e)
        {
            // While drawing, the loose end follows the mouse unless an entry is suggested. When
            // not drawing, a held left button with a breakpoint being moved previews the move.
            if (IsConnectionInProgress)
            {
                if (SuggestedEndPoint == null)
                {
                    UpdateConnectionInProgressPoint(mousePosition);
                }
            }
            else if (e.LeftButton == MouseButtonState.Pressed && BreakpointBeingMoved != null)
            {
                HandleBreakpointBeingMoved(mousePosition);
            }
        }

        private void UpdateConnectionInProgressPoint(Point mousePosition)
        {
            if (!IsConnectionInProgress)
                return;

            // The position is rounded and possibly Shift-snapped before it is stored, so
            // _lastConnectionInProgressPosition always holds an adjusted point.
            mousePosition = AdjustMousePositionForConnectionInProgress(mousePosition);

            if (ConnectionInProgress.StartSignal != null)
            {
                ConnectionInProgress.EndPoint = mousePosition;
            }
            else
            {
                ConnectionInProgress.StartPoint = mousePosition;
            }

            _lastConnectionInProgressPosition = mousePosition;
        }

        private Point AdjustMousePositionForConnectionInProgress(Point mousePosition)
        {
            //Round to nearest 1 pixel
            mousePosition.X = Math.Round(mousePosition.X);
            mousePosition.Y = Math.Round(mousePosition.Y);
            
            // Without Shift, only the rounding applies.
            if (_shiftIsPressed == false)
                return mousePosition;
            
            // An empty path gives no anchor to snap to, so the rounded point is used as is.
            if (ConnectionInProgress.ConnectionPath.Count <= 0)
                return mousePosition;

            // The anchor is the nearest fixed point: the start point or last breakpoint for
            // output-started connections, the end point or first breakpoint for input-started
            // ones.
            Point start = ConnectionInProgress.ConnectionPath[0];
            if (ConnectionInProgress.StartSignal == null)
            {
                if (ConnectionInProgress.EndPoint != null)
                    start = ConnectionInProgress.EndPoint.Value;

                if(ConnectionInProgress.Breakpoints.Any())
                    start = ConnectionInProgress.Breakpoints.First().WinPoint;
            }
            else
            {
                if (ConnectionInProgress.StartPoint != null)
                    start = ConnectionInProgress.StartPoint.Value;

                if (ConnectionInProgress.Breakpoints.Any())
                    start = ConnectionInProgress.Breakpoints.Last().WinPoint;
            }

            // The angle is measured in screen coordinates, where Y grows downward, so 90 points
            // straight down. Start (0,0) and mouse (100,30) give about 16.7, which rounds to 0 and
            // flattens to (100,0).
            double angle = GetAngleBetweenPoints(start, mousePosition);
            int adjustedAngle = AdjustAngle(angle, 45);

            double y = mousePosition.Y;
            double x = mousePosition.X;
            
            switch (adjustedAngle)
            {
                // 360 appears because angles from about 337.5 up round to 360, which is still
                // horizontal.
                case 0:
                case 180:
                case 360:
                    y = start.Y;
                    break;
                // Down-right diagonal. Start (0,0) and mouse (50,40) give about 38.7, below 45, so
                // the distance is |dx| = 50 and the point becomes (50,50); above 45, |dy| is used.
                case 45:
                    double dist45 = angle < adjustedAngle
                        ? Math.Abs(mousePosition.X - start.X)
                        : Math.Abs(mousePosition.Y - start.Y);

                    y = dist45 + start.Y;
                    x = dist45 + start.X;
                    break;
                case 90:
                case 270:
                    x = start.X;
                    break;
                // Down-left diagonal. Mouse (-30,60) from (0,0) gives about 116.6, which rounds to
                // 135; since the angle is below 135, |dy| = 60 is used, giving (-60,60).
                case 135:
                    double dist135 = angle < adjustedAngle
                        ? Math.Abs(mousePosition.Y - start.Y)
                        : Math.Abs(mousePosition.X - start.X);

                    y = start.Y + dist135;
                    x = start.X - dist135;
                    break;
                // Up-left diagonal. Mouse (-50,-40) gives about 218.7, which rounds to 225; since
                // the angle is below 225, |dx| = 50 is used, giving (-50,-50).
                case 225:
                    double dist225 = angle < adjustedAngle
                        ? Math.Abs(mousePosition.X - start.X)
                        : Math.Abs(mousePosition.Y - start.Y);

                    y = start.Y - dist225;
                    x = start.X - dist225;
                    break;
                // Up-right diagonal. Mouse (40,-50) gives about 308.7, which rounds to 315; since
                // the angle is below 315, |dy| = 50 is used, giving (50,-50).
                case 315:
                    double dist315 = angle < adjustedAngle
                        ? Math.Abs(mousePosition.Y - start.Y)
                        : Math.Abs(mousePosition.X - start.X);

                    y = start.Y - dist315;
                    x = start.X + dist315;
                    break;
            }

            mousePosition.X = x;
            mousePosition.Y = y;


            return mousePosition;
        }

        /// <summary>
        /// Adjust an angle so it points into the right direction.
        /// </summary>
        private static int AdjustAngle(double angle, double diff)
        {
            // Uses the Math.Round default of ties to even. 200.3 gives 4.45, then 180; 350 gives
            // 7.78, then 360; 22.5 gives 0.5, then 0.
            return (int)(Math.Round(angle/diff)*diff); //Round out to nearest 45
        }

        /// <summary>
        /// Gets an angle between two points
        /// </summary>
        private static double GetAngleBetweenPoints(Point start, Point end)
        {
            //Get opposite and adjacent
            double opp = end.X - start.X;
            // Atan2 takes (dy, dx), so opp holds the X difference and adj the Y difference.
            double adj = end.Y - start.Y;

            //Get radian, convert to degrees
            double degrees = Math.Atan2(adj, opp) * 180.0 / Math.PI;

            //Make sure angle is not negative
            if (degrees < 0)
            {
                // Shifts the result into 0..360. For example, (0,0) to (0,-10) gives -90, which
                // becomes 270.
                degrees += 360;
            }
            return degrees;
        }

        public void HandleMouseUp(Point mousePosition, System.Windows.Input.MouseButtonEventArgs e)
        {
             // Mouse-up is ignored while drawing, so only breakpoint drags end here.
             if (IsConnectionInProgress)
                    return;

            //If this is the end of a Breakpoint drag, we'll end it here

            if (BreakpointBeingMoved == null)
                return;
            var connectionViewModel = this.SelectedItem as ConnectionViewModel;
            // The move is committed only when the selection is a connection; the drag ends either
            // way.
            if (connectionViewModel != null)
            {
                int x = Convert.ToInt32(Math.Round(mousePosition.X));
                int y = Convert.ToInt32(Math.Round(mousePosition.Y));

                 // Converts to System.Drawing.Point, the type MoveBreakpoint takes, using the same
                 // rounding as the preview.
                 connectionViewModel.MoveBreakpoint(this.BreakpointBeingMoved, new System.Drawing.Point(x, y));
            }

            BreakpointBeingMoved = null;
            OnConnectionBreakPointMoveEnded();
        }

        internal void HandleEntryMouseLeave(EntryViewModel entryViewModel)
        {
            if (IsConnectionInProgress)
            {
                // Clearing the suggestion lets HandleMouseMove move the loose end with the mouse
                // again.
                SuggestedEndPoint = null;
            }
        }

        internal void HandleConnectionClicked(ConnectionViewModel connection, Point mousePosition, ModifierKeys modifierKeys, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Clicks are ignored while drawing. Otherwise the event is always marked handled, even
            // for modifier combinations such as Ctrl that do nothing.
            if (IsConnectionInProgress == false)
            {
                // Alt with Shift removes the breakpoint near the click; Alt alone adds one there.
                // Either way, the connection is then selected.
                if ((modifierKeys & ModifierKeys.Alt) != 0)
                {
                    if ((modifierKeys & ModifierKeys.Shift) != 0)
                    {
                        connection.RemoveBreakPoint(mousePosition);
                    }
                    else
                    {
                        connection.AddBreakPoint(mousePosition);
                    }

                    this.SelectItem(connection);
                }
                else if (modifierKeys == ModifierKeys.None)
                {

                    BreakpointViewModel bp = null;
                    ConnectionViewModel parentConnection = null;

                    // First we check to see whether the user is trying to move a breakpoint
                    // on a connection, which is up adjacent to the already-selected connection
                    // If the clicked point is a breakpoint on a connection adjacent to the connection
                    //  that is already selected, we'll make this the only connection that
                    //  is selected and we'll move the breakpoint
                    if (this.SelectedItem is ConnectionViewModel && SelectedItem != connection)
                    {
                        parentConnection = this.SelectedItem as ConnectionViewModel;
                        bp = parentConnection.TrySelectBreakpoint(mousePosition);
                    }

                    // The user is attempting to select a breakpoint (to move it) on the
                    // currently selected 'connection'
                    if (bp == null)
                    {
                        this.SelectItem(connection);
                        parentConnection = connection;
                        bp = connection.TrySelectBreakpoint(mousePosition);
                    }

                    // Starting a move here makes HandleMouseMove preview it and HandleMouseUp
                    // commit it.
                    if (bp != null)
                    {
                        this.BreakpointBeingMoved = bp;
                        this.OnConnectionBreakPointMoveStarted(parentConnection, bp);
                    }
                }

                e.Handled = true;
            }
        }
        public void HandleKeyUp(KeyEventArgs e)
        {
            // Releasing Shift turns snapping off but does not re-adjust; the loose end stays
            // snapped until the next mouse move.
            if (e.Key == Key.LeftShift || e.Key == Key.RightShift)
            {
                _shiftIsPressed = false;
                e.Handled = true;
            }
        }

        public void HandleKeyDown(KeyEventArgs e)
        {
            // Delete works on the whole selection through one command and is always marked
            // handled.
            if (e.Key == Key.Delete)
            {
                this.Command(new DeleteSelectedSchemaItemsCommand { SchemaDesigner = this });
                e.Handled = true;
                return;
            }

            // Escape cancels one thing, checked in order: the connection being drawn, then a
            // breakpoint move, then a drag. If none is active, the key is not marked handled.
            if (e.Key == Key.Escape)
            {
                if (IsConnectionInProgress)
                {
                    CancelNewConnection();
                    // Re-raises Nodes so that the view re-reads the collection the cancelled
                    // connection was removed from.
                    Rewrite();
                    e.Handled = true;
                    return;
                }
                if (IsBreakpointBeingMoved)
                {
                    CancelBreakPointMovement();
                    e.Handled = true;
                    return;
                }
                if (IsDragging)
                {
                    CancelDrag();
                    e.Handled = true;
                }
            }
            else if (e.Key == Key.LeftShift || e.Key == Key.RightShift)
            {
                // The flag filters out key repeat, so the snap is recomputed once per press.
                // UpdateConnectionInProgressPoint returns at once when nothing is being drawn.
                if (_shiftIsPressed == false)
                {
                    _shiftIsPressed = true;
                    UpdateConnectionInProgressPoint(_lastConnectionInProgressPosition); 
                }
                e.Handled = true;
            }
        }

        public void CancelBreakPointMovement()
        {
            // The breakpoint keeps its position; only MoveEnded tells the view to drop its
            // preview.
            BreakpointBeingMoved = null;
            OnConnectionBreakPointMoveEnded();
        }

    }
}
