/*
 * Code-behind for a WPF schema designer control. It turns a SchemaDesignerViewModel's node
 * collection into shapes on a virtual canvas, passes mouse and key input to the view model, and
 * draws temporary visuals while nodes are dragged, connections drawn or breakpoints moved.
 * DataContextChanged binds the view model, builds the shapes and watches the collection. Loaded
 * subscribes to view model events and messenger messages, and Unloaded removes them, so view model
 * events reach the view only while it is loaded. Zoom and offset live in one MapZoom shared by the
 * slider, the rubber-band selection and edge auto-scroll, and drag-and-drop creates component,
 * portal, unit or channel nodes at the drop point.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using EvveTra.Studio.Dialogs;
using EvveTra.Studio.Features.CopyPaste;
using EvveTra.Studio.Features.CopyPaste.KeyHandlers;
using EvveTra.Studio.Features.CopyPaste.Models;
using EvveTra.Studio.Features.CopyPaste.PasteIssues;
using EvveTra.Studio.Features.InsertSnippet;
using EvveTra.Studio.Features.SchemaHandling;
using EvveTra.Studio.Infrastructure;
using EvveTra.Studio.Model;
using EvveTra.Studio.Model.Resources;
using EvveTra.Studio.ViewModels;
using EvveTra.Studio.ViewModels.CreateNewPortalWindow;
using EvveTra.Studio.ViewModels.EditTextBoxWindow;
using EvveTra.Studio.ViewModels.Resources;
using EvveTra.Studio.ViewModels.SelectOrCreateSignalWindow;
using EvveTra.Studio.ViewModels.SetColorWindowViewModel;
using EvveTra.Wpf.Controls;
using EvveTra.Wpf.Controls.Gestures;
using GalaSoft.MvvmLight.Messaging;
using EvveTra.Studio.Events;
using EvveTra.Studio.HelpClasses;
using EvveTra.Studio.Queries;
using EvveTra.Studio.Messages;
using EvveTra.Wpf.Controls.Dialogs.WpfMessageBox;
using DataObjectHelper = EvveTra.Studio.HelpClasses.DataObjectHelper;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using Size = System.Windows.Size;
using ComponentNode = EvveTra.Studio.Model.ComponentNode;

namespace EvveTra.Studio.Controls.SchemaDesigner;

using Math = System.Math;

/// <summary>
///     Interaction logic for SchemaDesigner.xaml
/// </summary>
public partial class SchemaDesigner : ExtendedUserControl
{
	/// <summary>
	/// The edge the pointer is near during auto-scroll. Up and Left give a negative speed in
	/// GetMovementScrollSpeed.
	/// </summary>
	private enum ScrollDirection
	{
		Left,
		Right,
		Down,
		Up
	}

	/// <summary>
	/// Fraction of the control's width used as a scroll band at the left and right edges; for an
	/// 800 px wide control each band is 100 px.
	/// </summary>
	private const double HorizontalMovementScrollThreshold = 0.125;
	
	/// <summary>
	/// Fraction of the control's height used as a scroll band at the top and bottom edges.
	/// </summary>
	private const double VerticalMovementScrollThreshold = 0.125;

	#region Fields
	
	/// <summary>
	/// Built from the Schema canvas in the constructor; it creates one shape per item, or null for
	/// an item that gets no shape.
	/// </summary>
	private readonly SchemaShapeFactory _shapeFactory;

	/// <summary>
	/// The view model collection whose CollectionChanged is currently handled; kept so the handler
	/// can be detached when the data context or the Nodes property changes.
	/// </summary>
	private ObservableCollection<SchemaItemViewModel> _nodes;

	private RectangleSelectionGesture _rectangleSelect;

	private IEnumerable<KeyHandlerBase> _keyHandlers;

	/// <summary>
	/// Polyline shown while a connection is being drawn; null outside that gesture.
	/// </summary>
	private Polyline _connectionDragFeedbackVisual;

	/// <summary>
	/// Non-null only between a breakpoint move start and its end.
	/// </summary>
	private BreakPointMoveFeedback _breakPointMoveFeedback;

	private NodeDragFeedbackVisual _nodeDragFeedbackVisual;

	/// <summary>
	/// Bounding box at drag start. DragMove adds the total offset to it rather than accumulating
	/// steps, and it is reset to Rect.Empty when the drag ends.
	/// </summary>
	private Rect _nodeDragStartBoundingBox;
	
	/// <summary>
	/// Zoom factor and viewport offset, limited to 0.4 through 2.
	/// </summary>
	private readonly MapZoom _zoom;

	/// <summary>
	/// Guards RegisterMessages so that Loaded followed by IsActivated(true) does not register the
	/// same handlers twice.
	/// </summary>
	private bool _messageRegistered;
	#endregion

	#region Properties
	public AutoScroll AutoScroll { get; private set; }
	
	public Pan Pan { get; private set; }

	public SchemaDesignerViewModel ViewModel { get; private set; }

	/// <summary>
	/// Set when the canvas context menu opens, in schema coordinates; paste uses it when asked to
	/// paste at the mouse position.
	/// </summary>
	public Point? LastContextMenuMousePosition { get; private set; }

	#endregion

	#region Event Handlers
	/// <summary>
	/// The passed view model is not used; cleanup runs only when the current DataContext is an
	/// InfrastructureViewModel.
	/// </summary>
	private void ViewModel_DeleteSchema(SchemaDesignerViewModel obj)
	{
		if (DataContext is InfrastructureViewModel infraVm)
			infraVm.Cleanup();
	}

	/// <summary>
	/// Reverses OnLoaded: view model events and messages are dropped and the view model is told the
	/// view is gone.
	/// </summary>
	protected override void OnUnloaded(object sender, RoutedEventArgs e)
	{
		UnregisterEvents();

		UnRegisterMessages();

		ViewModel.ViewIsLoaded = false;
	}
	
	/// <summary>
	/// Deselects first, then subscribes so later events reach the view, replays bring-into-view
	/// requests queued while unloaded, and ensures a printable area. Schema properties are shown
	/// when the selection is empty or the selected item is the Schema element.
	/// </summary>
	private void OnLoaded(object sender, RoutedEventArgs e)
	{
		ViewModel.DeselectAll();

		RegisterEvents();

		RegisterMessages();

		BringPendingItemsIntoView();
		
		ViewModel.CreateNewPrintableAreaNodeIfNeeded(false);

		ViewModel.ViewIsLoaded = true;

		if (!ViewModel.SelectedItems.Any() || ViewModel.SelectedItem == Schema)
			ViewModel.ViewSchemaProperties();
	}

	/// <summary>
	/// Requests made while the view was not loaded are stored on the view model. Connections are
	/// selected without zoom and a node is selected with zoom, neither deselecting others, and each
	/// request is cleared so it runs once.
	/// </summary>
	private void BringPendingItemsIntoView()
	{
		if (ViewModel?.PendingConnectionsBringIntoViewRequested != null)
		{
			ViewModel_BringConnectionsIntoViewRequested(ViewModel.PendingConnectionsBringIntoViewRequested, true, false, false);
			ViewModel.PendingConnectionsBringIntoViewRequested = null;
		}

		if (ViewModel?.PendingNodeBringIntoViewRequested != null)
		{
			ViewModel_BringIntoViewRequested(ViewModel.PendingNodeBringIntoViewRequested, true, true, false);
			ViewModel.PendingNodeBringIntoViewRequested = null;
		}
	}

	/// <summary>
	/// Registrations follow activation, so only the active designer reacts to paste, snippet, key
	/// and portal messages.
	/// </summary>
	private void ViewModel_IsActivated(bool isActivated)
	{
		if (isActivated)
			RegisterMessages();
		else
			UnRegisterMessages();
	}

	private void RegisterMessages()
	{
		if (_messageRegistered)
			return;

		PasteSchemaItemsFromClipboardWhenRequested();
		ShowInsertSnippetDialogWhenRequested();
		HandleKeyDownEvents();
		HandleToggleExpandPortals();

		_messageRegistered = true;
	}

	private void UnRegisterMessages()
	{
		// Clears the flag so the next Loaded or activation registers the handlers again.
		Messenger.Unregister(this);

		_messageRegistered = false;
	}

	/// <summary>
	/// The slider range mirrors the zoom limits. The two handlers keep slider and zoom in step, and
	/// each one skips equal values so an update does not bounce back and forth.
	/// </summary>
	private void InitZoomSlider()
	{
		ZoomSlider.Value = _zoom.Zoom;
		ZoomSlider.Minimum = _zoom.MinZoom;
		ZoomSlider.Maximum = _zoom.MaxZoom;

		ZoomSlider.ValueChanged += zoomSlider_ValueChanged;
		_zoom.ZoomFinished += zoom_ZoomFinished;
	}

	private void RegisterKeyHandlers()
	{
		// HandleKeyDown runs every handler whose CanHandleKey accepts the key, so one key can
		// trigger more than one action.
		_keyHandlers = new KeyHandlerBase[]
		{
			new CopySchemaItemsKeyHandler(this, CommandExecutor, QueryExecutor),
			new PasteSchemaItemsKeyHandler(this, Messenger, CommandExecutor, QueryExecutor),
			new CutSchemaItemsKeyHandler(this, CommandExecutor, QueryExecutor)
		};
	}

	private void HandleKeyDownEvents()
	{
		RegisterMessage<KeyDown>(message => HandleKeyDown(message.Key));
	}
	
	private void HandleKeyDown(Key key)
	{
		foreach (var keyHandler in _keyHandlers.Where(x => x.CanHandleKey(key)))
			keyHandler.DoAction();
	}

	private void HandleToggleExpandPortals()
	{
		RegisterMessage<ExpandPortalsMessage>(ExpandPortals);
	}

	/// <summary>
	/// The message content is not read; nothing happens unless a project is loaded.
	/// </summary>
	private void ExpandPortals(ExpandPortalsMessage request)
	{
		if (ViewModel?.Project?.Project == null)
			return;

		ViewModel.Rewrite();
	}

	#region Paste to designer
	private void PasteSchemaItemsFromClipboardWhenRequested()
	{
		RegisterMessage<PasteSchemaItemsFromClipboardRequest>(PasteSchemaItemsFromClipboard);
	}

	/// <summary>
	/// Builds the paste command from the clipboard contents in the designer's own format, this
	/// schema and a start position, then runs it through its handler.
	/// </summary>
	private void PasteSchemaItemsFromClipboard(PasteSchemaItemsFromClipboardRequest request)
	{
		if (ViewModel == null)
			return;

		var command = new PasteClipboardSchemaItemsCommand(
			GetClipboardSchema(),
			ViewModel,
			ViewModel.Project,
			ViewModel.Schema,
			GetPasteStartPosition(request),
			true,
			false,
			false);

		Command(new PasteClipboardSchemaItemsCommandHandler(command, Messenger));
	}

	private ClipboardSchema GetClipboardSchema()
	{
		return Query<ClipboardSchema>(
			new ClipboardItemQuery<ClipboardSchema>
			{
				Format = "EvveTraStudio.ClipboardSchema"
			});
	}

	/// <summary>
	/// The recorded context menu position is used only when the request asks for it and one exists;
	/// otherwise a query supplies a default start position.
	/// </summary>
	private Point GetPasteStartPosition(PasteSchemaItemsFromClipboardRequest request)
	{
		if (request.PasteAtLastContextMenuMousePosition)
		{
			if (LastContextMenuMousePosition != null)
				return LastContextMenuMousePosition.Value;
		}

		return Query<Point>(new DefaultPasteStartPositionQueryHandler(new DefaultPasteStartPositionQuery(this)));
	}
	#endregion

	private void ShowInsertSnippetDialogWhenRequested()
	{
		RegisterMessage<InsertSnippet>(ShowInsertSnippetDialog);
	}

	private void ShowInsertSnippetDialog(InsertSnippet message)
	{
		var command = new ShowInsertSnippetDialogCommand(ViewModel.Project);

		Command(new ShowInsertSnippetDialogCommandHandler(command, this, Messenger));
	}

	private void ViewModel_AddCanvasForPrint()
	{
		AddCanvasForPrint();
	}

	/// <summary>
	/// Keeps one print canvas per schema, so it returns early if one already exists for Schema. The
	/// printable area is created first so its size can be read. A schema named "Main" with sort
	/// order 3 gets the title "Main [3]".
	/// </summary>
	private void AddCanvasForPrint()
	{
		var existing = ViewModel.Project.VirtualCanvases.Any(vc => vc.Canvas == Schema);

		if (existing)
			return;

		ViewModel.CreateNewPrintableAreaNodeIfNeeded(true);

		CanvasForPrint virtCanvas = new CanvasForPrint
		{
			Title = $"{ViewModel.Schema.Name} [{ViewModel.Schema.SortOrder}]",
			Canvas = Schema,
			PrintableWidth = ViewModel.PrintableArea.Info.Width,
			PrintableHeight = ViewModel.PrintableArea.Info.Height
		};

		ViewModel.Project.VirtualCanvases.Add(virtCanvas);
	}
	
	#endregion

	/// <summary>
	/// Initializes a new instance of the SchemaDesigner class.
	/// </summary>
	public SchemaDesigner()
	{
		// Created before the other setup steps because the slider and the rectangle selection both
		// read it; ZoomStepShift is a finer step than ZoomStepNormal.
		_zoom = new MapZoom
		{
			Zoom = 1d,
			MinZoom = 0.4,
			MaxZoom = 2,
			ZoomStepNormal = 0.1d,
			ZoomStepShift = 0.01
		};

		// Creates Schema and ZoomSlider, which the following lines use.
		InitializeComponent();

		_shapeFactory = new SchemaShapeFactory(Schema);
		InitRectangleSelection(Schema.ContentCanvas);
		InitZoomSlider();
		
		RegisterKeyHandlers();

		this.DataContextChanged += SchemaDesigner_DataContextChanged;
	}

	private void InitRectangleSelection(Canvas target)
	{
		// Rubber-band gesture on the content canvas that shares the zoom. IsSelectionEnabled
		// blocks a selection while a connection is being drawn. Plain clicks go to the background
		// click handler, finished rectangles go to the rubber-band handler, and each rectangle
		// change triggers edge auto-scroll.
		var rectSelect = new RectangleSelectionGesture(target, _zoom, ModifierKeys.Control, IsSelectionEnabled);
		rectSelect.Click += p => ViewModel.HandleBackgroundClicked(p);
		rectSelect.ZoomSelection = true;
		rectSelect.Selected += (r, d) => ViewModel.HandleRubberBandSelection(r, d);
		rectSelect.SelectionRectangleChanged += OnMovementScroll;

		_rectangleSelect = rectSelect;
	}

    /// <summary>
    /// Skips clicks a shape has already handled, so only empty canvas clicks reach the background
    /// handler.
    /// </summary>
    private void Schema_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
	{
		if (e.Handled)
			return;

		var mousePos = e.GetPosition(Schema.ContentCanvas);
		ViewModel.HandleBackgroundClicked(mousePos);
	}

	/// <summary>
	/// Any mouse button press records its position in content canvas coordinates as
	/// LastRightClickPosition, without converting it to schema coordinates. The control then takes
	/// keyboard focus so key events reach the designer.
	/// </summary>
	protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
	{
		ViewModel.LastRightClickPosition = e.GetPosition(Schema.ContentCanvas);
		base.OnPreviewMouseDown(e);
		Keyboard.Focus(this);
	}

	/// <summary>
	/// Also true while no view model is set.
	/// </summary>
	public bool IsSelectionEnabled()
	{
		return ViewModel == null || !ViewModel.IsConnectionInProgress;
	}

	/// <summary>
	/// Pushes zoom changes made elsewhere into the slider; the equality check stops the slider
	/// handler from zooming again.
	/// </summary>
	private void zoom_ZoomFinished()
	{
		if (ZoomSlider.Value == _zoom.Zoom)
			return;
		
		ZoomSlider.Value = _zoom.Zoom;
	}

	/// <summary>
	/// Zooms around the viewport centre.
	/// </summary>
	private void zoomSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
	{
		double newValue = e.NewValue;
		if (newValue == _zoom.Zoom)
			return;

		_zoom.ZoomToViewPortCenter(newValue);
	}

	private void Schema_KeyDown(object sender, KeyEventArgs e)
	{
		ViewModel?.HandleKeyDown(e);
	}

	private void Schema_KeyUp(object sender, KeyEventArgs e)
	{
		ViewModel?.HandleKeyUp(e);
	}

	private void Schema_MouseUp(object sender, MouseButtonEventArgs e)
	{
		if (ViewModel == null)
			return;

		Point mousePos = e.GetPosition(Schema.ContentCanvas);
		ViewModel.HandleMouseUp(mousePos, e);
	}

	private void Schema_MouseMove(object sender, MouseEventArgs e)
	{
		if (ViewModel == null)
			return;

		Point mousePos = e.GetPosition(Schema.ContentCanvas);
		ViewModel.HandleMouseMove(mousePos, e);
	}

	#region Handle Drag and Drop

	/// <summary>
	/// Data formats are tried in order: component, portal, unit, channel. The first match is
	/// handled and marked handled, and any other data is left unhandled. Component and unit nodes
	/// are checked for incompatibility after they are added.
	/// </summary>
	public void SchemaDesigner_Drop(object sender, DragEventArgs e)
	{
		Point dropPosition = e.GetPosition(Schema.ContentCanvas).ToSchemaPosition();

		if (DataObjectHelper.TryGetData(e.Data, out ComponentInfoViewModel componentInfo))
		{
			var addedNode = ViewModel.AddNewComponentNode(componentInfo, dropPosition);
			CheckForIncompatibleComponent(addedNode);
			e.Handled = true;
			return;
		}

		if (DataObjectHelper.TryGetData(e.Data, out PortalInfoViewModel portalInfo))
		{
			ViewModel.AddNewPortalNode(portalInfo, dropPosition);
			e.Handled = true;
			return;
		}

		if (DataObjectHelper.TryGetData(e.Data, out UnitViewModel unit))
		{
			ViewModel.AddUnitToSchema(unit, dropPosition);
			CheckForIncompatibleComponent(unit.UnitNode);
			e.Handled = true;
			return;
		}

		if (DataObjectHelper.TryGetData(e.Data, out ChannelViewModel channel))
		{
			if (ChannelIsAllowedInSchema(channel))
			{
				if (ChannelHasNoChannelSettings(channel))
				{
					// A channel without settings is added at once as the node for its own
					// direction.
					ChannelNodeViewModel channelNode = channel.Direction == ChannelDirection.Input ? channel.InChannelNode : channel.OutChannelNode;
					channelNode.Position = dropPosition;
					ViewModel.AddChannelNode(channelNode);
				}
				else
				{
					// Both nodes get the drop position, so whichever menu entry is chosen places
					// its node there.
					channel.InChannelNode.Position = dropPosition;
					channel.OutChannelNode.Position = dropPosition;
					ContextMenu channelContextMenu = GetChannelContextMenu(channel);
					channelContextMenu.IsOpen = true;
				}
			}

			e.Handled = true;
		}
	}

	/// <summary>
	/// Returns false and shows a warning when either of the channel's nodes already sits in a
	/// schema.
	/// </summary>
	private bool ChannelIsAllowedInSchema(ChannelViewModel channel)
	{
		if (ChannelHasBeenPlacedInSchema(channel))
		{
			ShowChannelIsPlacedInSchemaWarning();
			return false;
		}

		return true;
	}

	private static void ShowChannelIsPlacedInSchemaWarning()
	{
		WpfMessageBox.Show(
			SchemaDesignerRes.ChannelHasAlreadyBeenPlacedInSchema,
			SchemaDesignerRes.CannotPlaceChannel,
			WpfMessageBoxButton.OK,
			WpfMessageBoxImage.Warning,
			WpfMessageBoxResult.OK);
	}

	/// <summary>
	/// The compatibility check reports a problem by throwing
	/// ContainsIncompatibleComponentException. It is shown as a warning message box, and the node
	/// stays added.
	/// </summary>
	private void CheckForIncompatibleComponent(ComponentNodeViewModel node)
	{
		try
		{
			Command(new CheckForIncompatibleComponentsCommandHandler(
				new CheckForIncompatibleComponentsCommand(new List<ComponentNode> { node.ComponentNode }, ViewModel.Project)));
		}
		catch (ContainsIncompatibleComponentException e)
		{
			Messenger.Send(new ShowMessageBox
			{
				Title = GeneralRes.IncompatibleComponentsBoxTitle,
				Text = e.Message,
				Image = WpfMessageBoxImage.Warning,
				Button = WpfMessageBoxButton.OK,
				DefaultResult = WpfMessageBoxResult.OK
			});
		}
	}
	#endregion

	/// <summary>
	/// True when no inbound entry and no outbound entry holds any ChannelSettings. For example, one
	/// inbound entry with empty settings and no outbound entries gives true; any non-empty entry
	/// gives false.
	/// </summary>
	private static bool ChannelHasNoChannelSettings(ChannelViewModel channel)
	{
		if ((!channel.InMainChannelSettings.Any() ||
			 channel.InMainChannelSettings.All(mcs => !mcs.ChannelSettings.Any())))
		{
			if (channel.OutMainChannelSettings.Any())
			{
				return channel.OutMainChannelSettings.All(mcs => !mcs.ChannelSettings.Any());
			}
			else
			{
				return true;
			}
		}

		return false;
	}

	private bool ChannelHasBeenPlacedInSchema(ChannelViewModel channel)
	{
		// Searches every schema in the project, not only this one, so a channel can be placed in
		// only one schema.
		var schemaNodes = ViewModel.Project.Schemas.SelectMany(s => s.SchemaNodes.OfType<ChannelNodeViewModel>()).ToArray();
		return schemaNodes.Contains(channel.InChannelNode) || schemaNodes.Contains(channel.OutChannelNode);
	}

	#region Context MenuItems

	/// <summary>
	/// The menu shares the designer's DataContext and opens at the mouse point. Input and output
	/// submenus are added only when they have entries, so the menu can end up empty.
	/// </summary>
	private ContextMenu GetChannelContextMenu(ChannelViewModel channel)
	{
		var contextMenu = 
			new ContextMenu { 
				DataContext = DataContext, 
				Placement = System.Windows.Controls.Primitives.PlacementMode.MousePoint }; 

		var inChannelItem = GetChannelNodeContextMenuItem(channel.InChannelNode);
		if (inChannelItem.Items.Count > 0)
			contextMenu.Items.Add(inChannelItem);
		var outChannelItem = GetChannelNodeContextMenuItem(channel.OutChannelNode);
		if (outChannelItem.Items.Count > 0)
			contextMenu.Items.Add(outChannelItem);

		return contextMenu;
	}

	private MenuItem GetChannelNodeContextMenuItem(ChannelNodeViewModel channelNode)
	{
		var menuItem = new MenuItem { Header = channelNode.Direction == ChannelDirection.Input ? CommonRes.InChannels : CommonRes.OutChannels };
		// Each entry passes its item as the CommandParameter of
		// AddChannelNodeFromContextMenuCommand.
		var channelContextMenuItems = ViewModel.GetChannelContextMenuItems(channelNode);

		foreach (var channelSubItem in channelContextMenuItems)
			menuItem.Items.Add(new MenuItem { Header = channelSubItem.HeaderText, CommandParameter = channelSubItem, Command = ViewModel.AddChannelNodeFromContextMenuCommand });

		return menuItem;
	}
	
	#endregion

	/// <summary>
	/// Detaches the old collection and print handler and clears all shapes. If the new context is
	/// not a SchemaDesignerViewModel, the designer stays empty and ViewModel keeps its old value.
	/// Otherwise the view model is stored, shapes are built, the canvas context menu is bound to it
	/// and the view model is flagged as initialized.
	/// </summary>
	private void SchemaDesigner_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
	{
		if (e.OldValue != null && _nodes != null)
			_nodes.CollectionChanged -= Nodes_CollectionChanged;
		// Held while the designer's tab is not shown (unloaded), so every selected schema prints.
		if (e.OldValue is SchemaDesignerViewModel oldViewModel)
			oldViewModel.AddCanvasForPrint -= ViewModel_AddCanvasForPrint;

		Schema.VirtualChildren.Clear();

		if (!(e.NewValue is SchemaDesignerViewModel viewModel))
			return;

		InitViewModel(viewModel);
		ViewModel.AddCanvasForPrint += ViewModel_AddCanvasForPrint;
		InitNodes();
		CanvasContextMenu.DataContext = ViewModel;
		ViewModel.ViewIsInitialized = true;
	}

	private void InitViewModel(SchemaDesignerViewModel viewModel)
	{
		ViewModel = viewModel;
	}

	private void RegisterEvents()
	{
		ViewModel.PropertyChanged += ViewModel_PropertyChanged;
		ViewModel.DragStarted += ViewModel_DragStarted;
		ViewModel.DragMove += ViewModel_DragMove;
		ViewModel.DragEnded += ViewModel_DragEnded;
		ViewModel.DragCancelled += ViewModel_DragCancelled;
		ViewModel.MovementScroll += OnMovementScroll;
		ViewModel.ConnectionStarted += ViewModel_ConnectionStarted;
		ViewModel.ConnectionBreakPointMoveStarted += ViewModel_ConnectionBreakPointMoveStarted;
		ViewModel.ConnectionBreakPointMoved += ViewModel_ConnectionBreakPointMoved;
		ViewModel.ConnectionBreakPointMoveEnded += ViewModel_ConnectionBreakPointMoveEnded;
		ViewModel.ConnectionPathChanged += ViewModel_ConnectionPathChanged;
		ViewModel.ConnectionFinished += ViewModel_ConnectionFinished;
		ViewModel.BringIntoViewRequested += ViewModel_BringIntoViewRequested;
		ViewModel.BringConnectionsIntoViewRequested += ViewModel_BringConnectionsIntoViewRequested;
		ViewModel.SelectOrCreateSignalWindowRequested += ViewModel_SelectOrCreateSignalWindowRequested;
		ViewModel.DeleteSchemaEvent += ViewModel_DeleteSchema;
		ViewModel.IsActivated += ViewModel_IsActivated;
		ViewModel.CreateNewPortalRequested += ViewModel_CreateNewPortalRequested;
		ViewModel.SetColorRequested += ViewModel_SetColorRequested;
		ViewModel.CreateNewTextBoxRequested += ViewModel_CreateNewTextBoxRequested;
	}

	private void UnregisterEvents()
	{
		if (ViewModel == null)
			return;

		ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
		ViewModel.DragStarted -= ViewModel_DragStarted;
		ViewModel.DragMove -= ViewModel_DragMove;
		ViewModel.DragEnded -= ViewModel_DragEnded;
		ViewModel.DragCancelled -= ViewModel_DragCancelled;
		ViewModel.MovementScroll -= OnMovementScroll;
		ViewModel.ConnectionStarted -= ViewModel_ConnectionStarted;
		ViewModel.ConnectionBreakPointMoveStarted -= ViewModel_ConnectionBreakPointMoveStarted;
		ViewModel.ConnectionBreakPointMoved -= ViewModel_ConnectionBreakPointMoved;
		ViewModel.ConnectionBreakPointMoveEnded -= ViewModel_ConnectionBreakPointMoveEnded;
		ViewModel.ConnectionPathChanged -= ViewModel_ConnectionPathChanged;
		ViewModel.ConnectionFinished -= ViewModel_ConnectionFinished;
		ViewModel.BringIntoViewRequested -= ViewModel_BringIntoViewRequested;
		ViewModel.BringConnectionsIntoViewRequested -= ViewModel_BringConnectionsIntoViewRequested;
		ViewModel.SelectOrCreateSignalWindowRequested -= ViewModel_SelectOrCreateSignalWindowRequested;
		ViewModel.DeleteSchemaEvent -= ViewModel_DeleteSchema;
		ViewModel.IsActivated -= ViewModel_IsActivated;
		ViewModel.CreateNewPortalRequested-= ViewModel_CreateNewPortalRequested;
		ViewModel.SetColorRequested -= ViewModel_SetColorRequested;
		ViewModel.CreateNewTextBoxRequested -= ViewModel_CreateNewTextBoxRequested;
	}

	/// <summary>
	/// All existing nodes are added inside one batch update. The collection is subscribed
	/// afterwards, so only later changes go through Nodes_CollectionChanged.
	/// </summary>
	private void InitNodes()
	{
		_nodes = ViewModel.Nodes;

		if (_nodes == null)
			return;

		Schema.BeginBatchUpdate();

		foreach (SchemaItemViewModel node in _nodes)
			AddNode(node);
		Schema.EndBatchUpdate();

		_nodes.CollectionChanged += Nodes_CollectionChanged;
	}
	
	/// <summary>
	/// Scrolls when the pointer is inside a band near an edge, and both axes scroll in a corner.
	/// For a width of 800 the band is 100 px. A pointer at X=20 is 80 px deep, so the ratio is 0.8,
	/// exp(1.76)/10 ≈ 0.58, and Left makes dX ≈ -0.58.
	/// </summary>
	private void OnMovementScroll()
	{
		double horizontalThreshold = Schema.ActualWidth * HorizontalMovementScrollThreshold;
		double verticalThreshold = Schema.ActualHeight * VerticalMovementScrollThreshold;

		Point mousePos = Mouse.GetPosition(Schema);
		double leftThreshold = horizontalThreshold;
		double rightThreshold = Schema.ActualWidth - horizontalThreshold;
		double topThreshold = verticalThreshold;
		double bottomThreshold = Schema.ActualHeight - verticalThreshold;
		double dX = 0;
		double dY = 0;
		if (mousePos.X < leftThreshold)
			dX = GetMovementScrollSpeed(leftThreshold - mousePos.X, horizontalThreshold, ScrollDirection.Left);
		else if (mousePos.X > rightThreshold)
			dX = GetMovementScrollSpeed(mousePos.X - rightThreshold, horizontalThreshold, ScrollDirection.Right);
		if (mousePos.Y < topThreshold)
			dY = GetMovementScrollSpeed(topThreshold - mousePos.Y, verticalThreshold, ScrollDirection.Up);
		else if (mousePos.Y > bottomThreshold)
			dY = GetMovementScrollSpeed(mousePos.Y - bottomThreshold, verticalThreshold, ScrollDirection.Down);

		Vector speedVector = new Vector(dX, dY);

		if (speedVector.Length > 0)
		{
			// The speed is negated before it is added, so the offset moves against the scroll
			// direction; in the example above Offset.X grows by about 0.58.
			speedVector.Negate();
			_zoom.Offset = new Point(_zoom.Offset.X + speedVector.X, _zoom.Offset.Y + speedVector.Y);
		}
	}

	private const double MaxScrollMovementExponentialPower = 2.2;

	/// <summary>
	/// Speed grows exponentially with depth into the band and is capped at ratio 1. It runs from
	/// exp(0)/10 = 0.1 at the band's inner edge to exp(2.2)/10 ≈ 0.90 at or past the control's
	/// edge.
	/// </summary>
	private double GetMovementScrollSpeed(double pixelsFromThreshold, double maxPixelsFromThreshold, ScrollDirection direction)
	{
		double speed = Math.Exp(MaxScrollMovementExponentialPower * Math.Min(1, pixelsFromThreshold / maxPixelsFromThreshold));
		speed /= 10;

		if (direction == ScrollDirection.Up || direction == ScrollDirection.Left)
			speed *= -1;
		
		return speed;
	}

	#region ViewModel Events

	/// <summary>
	/// Shown modally and owned by the window that contains this control.
	/// </summary>
	private void ViewModel_SelectOrCreateSignalWindowRequested(SelectOrCreateSignalWindowViewModel windowVm)
	{
		SelectOrCreateSignalWindow dlg = new SelectOrCreateSignalWindow(windowVm)
		{
			Owner = this.TryFindParent<Window>()
		};
		dlg.ShowDialog();
	}

	/// <summary>
	/// Exactly one shape must exist for the node, because Single throws otherwise. The bounds grow
	/// by 30 on each side to leave a margin around the zoom target. When selecting,
	/// deselectSelected replaces the selection and otherwise the node is added to it.
	/// </summary>
	private void ViewModel_BringIntoViewRequested(SchemaNodeViewModel node, bool selectNode, bool zoomToNode, bool deselectSelected)
	{
		var shape = Schema.VirtualChildren.OfType<SchemaShape>().Single(ss => ss.Item == node);
			
		var nodeRect = shape.Bounds;
		nodeRect.Inflate(30, 30);
		
		if (zoomToNode)
			_zoom.ZoomToRect(nodeRect);

		if (selectNode)
		{
			if (deselectSelected)
				ViewModel.SelectItem(node);
			else
				ViewModel.AddNodeToSelection(node);
		}
	}

	private void ViewModel_BringConnectionsIntoViewRequested(IEnumerable<ConnectionViewModel> connections, bool selectItems, bool zoomToItems, bool deselectSelected)
	{
		// Materialised once because the sequence is read both for the bounds and for the
		// selection.
		ConnectionViewModel[] connectionArr = connections as ConnectionViewModel[] ?? connections.ToArray();

		// Collects a box over both end nodes and all breakpoints, skipping null connections. Nodes
		// at (10,20) sized 40x30 and (100,50) sized 20x20 give a rect from (10,20) that is 110
		// wide and 50 high.
		if (zoomToItems)
		{
			double minX, minY;
			double maxX, maxY;
			minX = minY = double.MaxValue;
			maxX = maxY = double.MinValue;

			foreach (var connection in connectionArr)
			{
				if (connection == null)
					continue;

				MinAndMaxPosForSchemaNode(connection.StartSignal.ConnectableSchemaNode, ref minX, ref minY, ref maxX, ref maxY);
				MinAndMaxPosForSchemaNode(connection.EndSignal.ConnectableSchemaNode, ref minX, ref minY, ref maxX, ref maxY);

				foreach (BreakpointViewModel breakPoint in connection.Breakpoints)
					MinAndMaxPosForSchemaNode(breakPoint, ref minX, ref minY, ref maxX, ref maxY);
			}

			// minX still at double.MaxValue means nothing was collected, so no zoom happens.
			if (minX != double.MaxValue && maxX != double.MaxValue)
			{
				Rect nodesRect = new Rect(minX, minY, maxX - minX, maxY - minY);
				_zoom.ZoomToRect(nodesRect);
			}
		}

		if (selectItems)
		{
			if (deselectSelected)
				ViewModel.SelectItems(connectionArr);
			else
				ViewModel.AddNodesToSelection(connectionArr);
		}
	}

	#region Private static
	/// <summary>
	/// A node counts with its bounding size, while a breakpoint in the overload below counts as a
	/// single point.
	/// </summary>
	private static void MinAndMaxPosForSchemaNode(SchemaNodeViewModel node, ref double minX, ref double minY, ref double maxX, ref double maxY)
	{
		minX = Math.Min(minX, node.X);
		minY = Math.Min(minY, node.Y);
		maxX = Math.Max(maxX, node.X + node.BoundingWidth);
		maxY = Math.Max(maxY, node.Y + node.BoundingHeight);
	}

	private static void MinAndMaxPosForSchemaNode(BreakpointViewModel breakpoint, ref double minX, ref double minY, ref double maxX, ref double maxY)
	{
		minX = Math.Min(minX, breakpoint.X);
		minY = Math.Min(minY, breakpoint.Y);
		maxX = Math.Max(maxX, breakpoint.X);
		maxY = Math.Max(maxY, breakpoint.Y);
	}
	#endregion

	/// <summary>
	/// Modal dialog owned by the containing window.
	/// </summary>
	private void ViewModel_CreateNewPortalRequested(CreateNewPortalWindowViewModel windowVm)
	{
		CreateNewPortalWindow dlg = new CreateNewPortalWindow(windowVm)
		{
			Owner = this.TryFindParent<Window>()
		};
		dlg.ShowDialog();
	}

	/// <summary>
	/// Modal dialog owned by the containing window.
	/// </summary>
	private void ViewModel_CreateNewTextBoxRequested(EditTextBoxWindowViewModel windowVm)
	{
		EditTextBoxWindow dlg = new EditTextBoxWindow(windowVm)
		{
			Owner = this.TryFindParent<Window>()
		};
		dlg.ShowDialog();
	}

	/// <summary>
	/// The line is thin and not hit-testable, so it does not catch mouse events meant for the
	/// schema underneath.
	/// </summary>
	private void ViewModel_ConnectionStarted(Brush strokeColor)
	{
		Schema.Focus();
		_connectionDragFeedbackVisual = new Polyline
		{
			Stroke = strokeColor,
			StrokeThickness = 0.1,
			IsHitTestVisible = false
		};
		Schema.Foreground.Children.Add(_connectionDragFeedbackVisual);
	}

	private void ViewModel_ConnectionBreakPointMoveStarted(ConnectionViewModel connection, BreakpointViewModel breakPoint)
	{
		_breakPointMoveFeedback = new BreakPointMoveFeedback(connection, breakPoint);
		Schema.Foreground.Children.Add(_breakPointMoveFeedback.Line);
	}

	private void ViewModel_ConnectionBreakPointMoved(Point newPosition)
	{
		_breakPointMoveFeedback?.MoveTo(newPosition);
	}

	private void ViewModel_ConnectionBreakPointMoveEnded()
	{
		if (_breakPointMoveFeedback == null)
			return;

		Schema.Foreground.Children.Remove(_breakPointMoveFeedback.Line);

		_breakPointMoveFeedback = null;
	}

	/// <summary>
	/// Ignored unless a connection has started. It builds a new collection of points, each shifted
	/// 0.05 up, instead of changing the one passed in.
	/// </summary>
	private void ViewModel_ConnectionPathChanged(PointCollection newPath)
	{
		if (_connectionDragFeedbackVisual == null)
			return;
		
		Schema.Focus();

		var newPoints = new PointCollection();
		
		foreach (Point p in newPath)
		{
			var reduceSize = new Point(p.X, p.Y - 0.05);
			newPoints.Add(reduceSize);
		}
		_connectionDragFeedbackVisual.Points = newPoints;
	}

	/// <summary>
	/// Removes the polyline and clears the field, which turns off later path updates.
	/// </summary>
	private void ViewModel_ConnectionFinished()
	{
		Schema.Foreground.Children.Remove(_connectionDragFeedbackVisual);
		_connectionDragFeedbackVisual = null;
	}

	/// <summary>
	/// The visual is placed at the box's top-left corner, and the box is kept as the base for
	/// DragMove.
	/// </summary>
	private void ViewModel_DragStarted(Rect boundingBox)
	{
		_nodeDragFeedbackVisual = new NodeDragFeedbackVisual(boundingBox);
		Canvas.SetLeft(_nodeDragFeedbackVisual, boundingBox.X);
		Canvas.SetTop(_nodeDragFeedbackVisual, boundingBox.Y);
		_nodeDragStartBoundingBox = boundingBox;
		Schema.Foreground.Children.Add(_nodeDragFeedbackVisual);
	}

	private void ViewModel_DragMove(Vector offset)
	{
		if (_nodeDragFeedbackVisual == null)
			return;

		// The offset is rounded to whole units: start X 100 with offset 12.6 gives 113.
		var x = _nodeDragStartBoundingBox.X + Math.Round(offset.X);
		var y = _nodeDragStartBoundingBox.Y + Math.Round(offset.Y);

		Canvas.SetLeft(_nodeDragFeedbackVisual, x);
		Canvas.SetTop(_nodeDragFeedbackVisual, y);
	}

	private void ViewModel_DragCancelled()
	{
		RemoveNodeDragFeedback();
	}

	private void ViewModel_DragEnded()
	{
		RemoveNodeDragFeedback();
	}

	/// <summary>
	/// Shared by drag end and drag cancel.
	/// </summary>
	private void RemoveNodeDragFeedback()
	{
		Schema.Foreground.Children.Remove(_nodeDragFeedbackVisual);
		_nodeDragFeedbackVisual = null;
		_nodeDragStartBoundingBox = Rect.Empty;
	}
	#endregion

	#region Handle nodes added or removed
	/// <summary>
	/// Reacts only when Nodes is replaced. It detaches the old collection and rebuilds every shape
	/// from the new one.
	/// </summary>
	private void ViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
	{
		if (e.PropertyName != nameof(ViewModel.Nodes))
			return;

		if (_nodes != null)
			_nodes.CollectionChanged -= Nodes_CollectionChanged;
		Schema.VirtualChildren.Clear();

		if (ViewModel.Nodes == null)
		{
			_nodes.Clear();
			return;
		}

		_nodes = ViewModel.Nodes;
		_nodes.CollectionChanged += Nodes_CollectionChanged;

		Schema.BeginBatchUpdate();
		foreach (SchemaItemViewModel node in _nodes)
			AddNode(node);
		Schema.EndBatchUpdate();
	}

	/// <summary>
	/// Only Add and Remove change shapes, so other actions leave the canvas as it is. On Remove,
	/// the index steps back after each removal so the next child is not skipped, and every shape
	/// for that item is disposed and removed.
	/// </summary>
	private void Nodes_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
	{
		Schema.BeginBatchUpdate();

		switch (e.Action)
		{
			case NotifyCollectionChangedAction.Add:
				foreach (SchemaItemViewModel node in e.NewItems)
					AddNode(node);
				break;
			case NotifyCollectionChangedAction.Remove:
				foreach (SchemaItemViewModel node in e.OldItems)
				{
					for (int i = 0; i < Schema.VirtualChildren.Count; i++)
					{
						if (Schema.VirtualChildren[i] is SchemaShape current && current.Item == node)
						{
							current.Dispose();
							Schema.RemoveVirtualChild(current);
							i--;
						}
					}
				}
				break;
		}

		Schema.EndBatchUpdate();
	}

	/// <summary>
	/// An item for which the factory returns null gets no shape.
	/// </summary>
	private void AddNode(SchemaItemViewModel item)
	{
		var shape = _shapeFactory.CreateShape(item);

		if (shape == null)
			return;

		Schema.AddVirtualChild(shape);
	}

	#endregion

	/// <summary>
	/// Stored in schema coordinates both for pasting at the mouse and for inserting nodes from the
	/// menu.
	/// </summary>
	private void CanvasContextMenu_Opened(object sender, RoutedEventArgs e)
	{
		var mousePos = Mouse.GetPosition(Schema.ContentCanvas).ToSchemaPosition();
		LastContextMenuMousePosition = mousePos;
		ViewModel.NodeInsertionPoint = mousePos;
	}

	/// <summary>
	/// Throws when there is no selected item.
	/// </summary>
	private void FindInProjectExplorer_OnClick(object sender, RoutedEventArgs e)
	{
		var selectedItem = ViewModel.SelectedItem;

		if (selectedItem == null)
			throw new ArgumentException("You must select a single item.");

		ViewModel.FindInProjectExplorer(selectedItem);
	}

	/// <summary>
	/// Clears the selection before the modal color dialog opens for this schema.
	/// </summary>
	private void ViewModel_SetColorRequested(EvveTra.Studio.ViewModels.SetColorWindowViewModel.SetColorWindowViewModel windowVm)
	{
		ViewModel.DeselectAll();

		SetColorWindow dlg = new SetColorWindow(windowVm, ViewModel.Schema)
		{
			Owner = this.TryFindParent<Window>()
		};
		dlg.ShowDialog();
	}
}
