/*
 * Pastes the items of a clipboard schema into the current schema as one command. Execute shows a
 * progress dialog and builds view models from the clipboard for components, portals, units,
 * channels, rectangles and text boxes. It stops if the master-unit check fails. Otherwise it drops
 * units, channels and connections that fail validation, copies names and settings onto the rest,
 * moves everything relative to the paste position, adds it to the schema and selects it. Each step
 * is a smaller command run through ExecuteCommand, and the steps share the lists and the
 * Guid-to-node map held in fields.
 */
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.Events;
using EvveTra.Studio.Features.CopyPaste.Models;
using ChannelNode = EvveTra.Studio.Features.CopyPaste.Models.ChannelNode;
using UnitNode = EvveTra.Studio.Features.CopyPaste.Models.UnitNode;
using EvveTra.Studio.Features.ProgressDialog;
using EvveTra.Studio.Features.SchemaHandling;
using EvveTra.Studio.Model;
using EvveTra.Studio.Model.Resources;
using EvveTra.Studio.ViewModels;
using EvveTra.Studio.ViewModels.Resources;
using System;
using System.Collections.Generic;
using System.Windows.Media;
using EvveTra.Studio.Commands;
using System.Linq;
using System.Windows;

namespace EvveTra.Studio.Features.CopyPaste
{
    /// <summary>
    /// Each instance keeps per-paste state in its lists and maps, and Execute only ever adds to
    /// them. Running Execute twice on one instance would therefore paste the first run's items
    /// again and fail on duplicate keys in _nodesById.
    /// </summary>
    public class DoPasteClipboardSchemaItemsCommandHandler : Command
    {
        /// <summary>
        /// Filled by GetCurrentFirmware before any node is created, because CreateComponents passes
        /// it to the component-creation command.
        /// </summary>
        private FirmwareViewModel _currentFirmware;
        private readonly List<ComponentNodeViewModel> _componentsToPaste;
        private readonly List<UnitNodeViewModel> _unitsToPaste;
        private readonly List<ChannelNodeViewModel> _channelsToPaste;
        private readonly List<PortalNodeViewModel> _portalsToPaste;
        private readonly List<ConnectionSplitterNodeViewModel> _connectionSplittersToPaste;
        /// <summary>
        /// Maps the Guid a node had on the clipboard to the view model created for it. Components,
        /// portals, units, channels and connection splitters add to it, and unit and channel
        /// validation remove rejected entries. CreateConnections then reads it. Rectangles and text
        /// boxes never enter it.
        /// </summary>
        private readonly Dictionary<Guid, ConnectableSchemaNodeViewModel> _nodesById;
        private readonly List<ConnectionViewModel> _connectionsToPaste;
        private readonly List<RectangleNodeViewModel> _rectanglesToPaste;
        private readonly List<TextBoxNodeViewModel> _textBoxesToPaste;
        /// <summary>
        /// Kept after CreateUnits because its ClipboardUnitsByNode map, from created node back to
        /// clipboard unit, is used later for Guid removal, property copying and start positions.
        /// </summary>
        private CreateUnitsFromClipboardCommandHandler.CreateResult _createUnitsResult;
        /// <summary>
        /// Holds ClipboardChannelsByNode in the same way, used later by channel validation,
        /// property copying and positioning.
        /// </summary>
        private CreateChannelsFromClipboardCommand.CreateChannelsResult _createChannelsResult;
        private readonly PasteClipboardSchemaItemsCommand _command;
        private readonly GalaSoft.MvvmLight.Messaging.IMessenger _messenger;
        public bool IgnoreComponentsInSchema { set; get; }

        public DoPasteClipboardSchemaItemsCommandHandler(PasteClipboardSchemaItemsCommand command, GalaSoft.MvvmLight.Messaging.IMessenger messenger)
        {
            // The command object supplies the clipboard schema, target schema, designer, project,
            // paste position and the copy options read throughout.
            _command = command;
            _messenger = messenger;

            // All collections start empty and are filled only during Execute.
            _componentsToPaste = new List<ComponentNodeViewModel>();
            _unitsToPaste = new List<UnitNodeViewModel>();
            _channelsToPaste = new List<ChannelNodeViewModel>();
            _portalsToPaste = new List<PortalNodeViewModel>();
            _connectionSplittersToPaste = new List<ConnectionSplitterNodeViewModel>();
            _nodesById = new Dictionary<Guid, ConnectableSchemaNodeViewModel>();
            _connectionsToPaste = new List<ConnectionViewModel>();
            _rectanglesToPaste = new List<RectangleNodeViewModel>();
            _textBoxesToPaste = new List<TextBoxNodeViewModel>();
        }

        public override void Execute()
        {
            // If TryCreateNodes returns false, the early return still passes through finally, so
            // the progress dialog is hidden on every path.
            try
            {
                ShowProgressDialog();
                GetCurrentFirmware();

                if (!TryCreateNodes())
                {
                    return;
                }

                // Connection validation runs outside TryCreateNodes, after connections have been
                // created against the pruned node map.
                ValidateConnections();

                // Start positions must be set before TransposePositions, which shifts those
                // clipboard coordinates to the paste position.
                SetNodeStartPositions();

                TransposePositions();

                AddNodesToSchema();

                SelectPastedItems();
            }
            catch (ComponentNotFoundException) { ShowComponentNotFoundError(); }
            finally { HideProgressDialog(); }
        }

        private void ShowProgressDialog()
        {
            _messenger.Send(new ShowProgressDialogMessage(ProgressDialogRes.PasteProgressMessage, false));
        }

        private void GetCurrentFirmware()
        {
            // Read once per paste and reused, so a firmware change during the paste is not seen.
            _currentFirmware = _command.Project.CurrentFirmware;
        }

        /// <summary>
        /// Creation comes first, then the master-unit check, then validation that prunes units and
        /// channels. Properties are copied only onto the nodes that survive. Splitters and
        /// connections are created last so that the node map they depend on is already pruned.
        /// </summary>
        private bool TryCreateNodes()
        {
            CreateComponents();
            CreatePortals();
            CreateUnits();
            CreateChannels();
            CreateRectangles();
            CreateTextBoxes();

            // A failed check happens before anything is added to the schema, so returning false
            // leaves the schema unchanged.
            if (!AreNodesValid())
            {
                return false;
            }

            ValidateUnits();
            ValidateChannels();

            SetChannelsProperties();
            SetUnitsProperties();

            CreateConnectionSplitters();
            CreateConnections();
            return true;
        }

        private bool AreNodesValid()
        {
            // Union needs units and channels to be ComponentNodeViewModel subtypes, since the
            // result is a ComponentNodeViewModel array. It also removes duplicate references. The
            // check runs before unit and channel validation, so units that validation would later
            // reject are still counted.
            var allNodes = _componentsToPaste.Union(_unitsToPaste).Union(_channelsToPaste).ToArray();

            return !ComponentsAreMissingRequiredMasterUnit(allNodes);
        }

        /// <summary>
        /// Returns true when the check fails, after sending the whole result to listeners so they
        /// can report which components lack a master unit.
        /// </summary>
        private bool ComponentsAreMissingRequiredMasterUnit(ComponentNodeViewModel[] allNodes)
        {
            var result = ExecuteCommand(new CheckForComponentsMissingRequiredMasterUnitCommandHandler(
                new CheckForComponentsMissingRequiredMasterUnitCommand(_command.Project, allNodes)));

            if (!result.IsValid)
            {
                _messenger.Send(new ComponentsAreMissingRequiredMasterUnitMessage(result));
                return true;
            }

            return false;
        }

        private void CreateComponents()
        {
            // If the creating command throws ContainsBannedComponentException, nothing from its
            // result is added. The user sees a warning, and the paste continues with no
            // components.
            try
            {
                var result = ExecuteCommand(new CreateComponentsFromClipboardCommandHandler(
                    new CreateComponentsFromClipboardCommand(_command.ClipboardSchema, _command.SchemaDesigner, _currentFirmware, _command.Project, _command.IgnoreComponentsInSchema)));

                _componentsToPaste.AddRange(result.Components);
                foreach (var nodeById in result.NodesById)
                {
                    // Dictionary.Add throws if a Guid is already present. A clipboard Guid
                    // repeated across any of the creation results stops the paste with an
                    // exception that Execute does not catch.
                    _nodesById.Add(nodeById.Key, nodeById.Value);
                }
            }
            catch (ContainsBannedComponentException exc)
            {
                EvveTra.Wpf.Controls.Dialogs.WpfMessageBox.WpfMessageBox.Show(exc.Message, DoPasteClipboardSchemaItemsCommandResources.ContainsBannedComponentException_MessageTitle,
                    EvveTra.Wpf.Controls.Dialogs.WpfMessageBox.WpfMessageBoxButton.OK, EvveTra.Wpf.Controls.Dialogs.WpfMessageBox.WpfMessageBoxImage.Warning, EvveTra.Wpf.Controls.Dialogs.WpfMessageBox.WpfMessageBoxResult.OK);
            }
        }

        private void CreatePortals()
        {
            var result = ExecuteCommand(new CreatePortalsFromClipboardCommand
            {
                ClipboardSchema = _command.ClipboardSchema,
                SchemaDesigner = _command.SchemaDesigner,
                Project = _command.Project,
            });

            _portalsToPaste.AddRange(result.Portals);
            foreach (var nodeById in result.NodesById)
            {
                _nodesById.Add(nodeById.Key, nodeById.Value);
            }
        }

        private void CreateConnectionSplitters()
        {
            var result = ExecuteCommand(new CreateConnectionSplittersFromClipboardCommand
            {
                ClipboardSchema = _command.ClipboardSchema,
                SchemaDesigner = _command.SchemaDesigner,
                Project = _command.Project,
            });

            _connectionSplittersToPaste.AddRange(result.ConnectionSplitters);
            foreach (var nodeById in result.NodesById)
            {
                _nodesById.Add(nodeById.Key, nodeById.Value);
            }
        }

        private void CreateRectangles()
        {
            var result = ExecuteCommand(new CreateRectangleFromClipboardCommand
            {
                ClipboardSchema = _command.ClipboardSchema,
                SchemaDesigner = _command.SchemaDesigner,
                Project = _command.Project,
            });

            // Rectangles are only listed and never entered into _nodesById, so no connection can
            // be created to them.
            _rectanglesToPaste.AddRange(result.Rectangles);
        }

        private void CreateTextBoxes()
        {
            var result = ExecuteCommand(new CreateTextBoxFromClipboardCommand
            {
                ClipboardSchema = _command.ClipboardSchema,
                SchemaDesigner = _command.SchemaDesigner,
                Project = _command.Project,
            });

            _textBoxesToPaste.AddRange(result.TextBoxes);
        }

        private void CreateUnits()
        {
            _createUnitsResult = ExecuteCommand(new CreateUnitsFromClipboardCommandHandler(
                new CreateUnitsFromClipboardCommand(_command.ClipboardSchema, _command.SchemaDesigner, _command.Project)));

            // The warning is shown before the created units are collected, and the paste goes on
            // with whatever units the command did create.
            ShowWarningIfMissingUnitsFound();

            _unitsToPaste.AddRange(_createUnitsResult.Units);
            foreach (var nodeById in _createUnitsResult.NodesById)
            {
                _nodesById.Add(nodeById.Key, nodeById.Value);
            }
        }

        private void ShowWarningIfMissingUnitsFound()
        {
            if (!_createUnitsResult.MissingUnitsFound)
            {
                return;
            }

            ShowWarning(
                MainWindowRes.PasteWarning_UnitsMissingInProject_Title,
                MainWindowRes.PasteWarning_UnitsMissingInProject_Text);
        }

        private void CreateChannels()
        {
            _createChannelsResult = ExecuteCommand(new CreateChannelsFromClipboardCommand
            {
                ClipboardSchema = _command.ClipboardSchema,
                Project = _command.Project,
                SchemaDesigner = _command.SchemaDesigner,
            });

            // As with units, a missing-channel warning does not stop the paste.
            ShowWarningIfMissingChannelsFound();

            _channelsToPaste.AddRange(_createChannelsResult.CreatedChannels);
            foreach (var nodeById in _createChannelsResult.NodesById)
            {
                _nodesById.Add(nodeById.Key, nodeById.Value);
            }
        }

        private void ShowWarningIfMissingChannelsFound()
        {
            if (!_createChannelsResult.MissingChannelsFound)
            {
                return;
            }

            ShowWarning(
                MainWindowRes.PasteWarning_ChannelsMissingInProject_Title,
                MainWindowRes.PasteWarning_ChannelsMissingInProject_Text);
        }

        private void CreateConnections()
        {
            // The shared map is passed as is, so removals made earlier by ValidateUnits and
            // ValidateChannels are visible to the connection command.
            var result = ExecuteCommand(new CreateConnectionsFromClipboardCommand
            {
                ClipboardSchema = _command.ClipboardSchema,
                SchemaDesigner = _command.SchemaDesigner,
                NodesById = _nodesById
            });

            // The result is used directly as a sequence of ConnectionViewModel.
            _connectionsToPaste.AddRange(result);
        }

        private void ValidateUnits()
        {
            // The list itself is passed, so the command sees the same units that are pruned below.
            var validationResult = ExecuteCommand(new ValidateUnitsToPasteCommand
            {
                UnitsToPaste = _unitsToPaste,
                Project = _command.Project
            });

            if (validationResult.IsValid)
            {
                return;
            }

            // Example: if three units are created and one is reported invalid, the list drops to
            // two. That unit's clipboard Guid is removed from _nodesById, and later loops over
            // units run twice. The lookup still works after removal from the list, because
            // ClipboardUnitsByNode is not changed.
            foreach (var invalidUnit in validationResult.InvalidUnits)
            {
                _unitsToPaste.Remove(invalidUnit);
                var unitId = _createUnitsResult.ClipboardUnitsByNode[invalidUnit].Id;
                _nodesById.Remove(unitId);
            }

            // A result can be invalid yet carry no warning. In that case units are dropped
            // silently.
            if (validationResult.Warning != null)
            {
                ShowWarning(validationResult.Warning.Title, validationResult.Warning.Description);
            }
        }

        private void SetUnitsProperties()
        {
            foreach (var unitNode in _unitsToPaste)
            {
                SetUnitProperties(unitNode, _createUnitsResult.ClipboardUnitsByNode[unitNode]);
            }
        }

        private void SetUnitProperties(UnitNodeViewModel node, UnitNode clipboardUnit)
        {
            // Names are copied only when the option is set. Otherwise the unit keeps the name it
            // got when it was created.
            if (_command.CopyChannelAndUnitNames)
            {
                node.Unit.Name = clipboardUnit.UnitName;
            }

            ExecuteCommand(new SetComponentPropertiesFromClipboardCommand
            {
                Component = node,
                ClipboardComponent = clipboardUnit
            });
        }

        private void ValidateChannels()
        {
            var validationResult = ExecuteCommand(new ValidateChannelsToPasteCommand
            {
                ChannelsToPaste = _channelsToPaste,
                SchemaDesigner = _command.SchemaDesigner
            });

            if (validationResult.IsValid)
            {
                return;
            }

            // Mirrors ValidateUnits: each rejected channel leaves both the paste list and the node
            // map, and its clipboard Guid comes from the unchanged ClipboardChannelsByNode.
            foreach (var invalidChannel in validationResult.InvalidChannels)
            {
                _channelsToPaste.Remove(invalidChannel);
                var channelId = _createChannelsResult.ClipboardChannelsByNode[invalidChannel].Id;
                _nodesById.Remove(channelId);
            }

            if (validationResult.Warning != null)
            {
                ShowWarning(validationResult.Warning.Title, validationResult.Warning.Description);
            }
        }

        private void SetChannelsProperties()
        {
            foreach (var channelNode in _channelsToPaste)
            {
                SetChannelProperties(channelNode, _createChannelsResult.ClipboardChannelsByNode[channelNode]);
            }
        }

        private void SetChannelProperties(ChannelNodeViewModel node, ChannelNode clipboardChannel)
        {
            // As for units, the clipboard name overwrites the created name only when the option is
            // set.
            if (_command.CopyChannelAndUnitNames)
            {
                node.Channel.Name = clipboardChannel.ChannelName;
            }

            // Each setting id uses the null-conditional operator, so a setting missing on the
            // clipboard is passed as a null id instead of throwing.
            ExecuteCommand(new SetChannelNodeSettingsCommand
            {
                Channel = node.Channel,
                InMainChannelSettingId = clipboardChannel.InMainChannelSetting?.Id,
                InChannelSettingId = clipboardChannel.InChannelSetting?.Id,
                OutMainChannelSettingId = clipboardChannel.OutMainChannelSetting?.Id,
                OutChannelSettingId = clipboardChannel.OutChannelSetting?.Id
            });

            ExecuteCommand(new SetComponentPropertiesFromClipboardCommand
            {
                Component = node,
                ClipboardComponent = clipboardChannel
            });
        }

        /// <summary>
        /// Runs after all nodes and connections are created but before positions change or anything
        /// is added to the schema.
        /// </summary>
        private void ValidateConnections()
        {
            var validationResult = ExecuteCommand(new ValidateConnectionsToPasteCommand
            {
                ConnectionsToPaste = _connectionsToPaste
            });

            if (validationResult.IsValid)
            {
                return;
            }

            // Each invalid connection is first disconnected through its own command and then
            // removed from the list, so AddConnectionsToSchema never sees it.
            foreach (var invalidConnection in validationResult.InvalidConnections)
            {
                DisconnectConnection(invalidConnection);
                _connectionsToPaste.Remove(invalidConnection);
            }

            // A single warning is shown for any number of rejected connections, and it is shown
            // whenever the result is invalid.
            ShowWarning(
                MainWindowRes.ConnectionValidationWarningTitle,
                MainWindowRes.ConnectionValidationWarningText_UnrecreatableConnections);
        }

        private void DisconnectConnection(ConnectionViewModel connection)
        {
            ExecuteCommand(new DisconnectConnectionCommand { Connection = connection });
        }

        /// <summary>
        /// Warnings go through the injected messenger as a ShowMessageBox message with an OK button
        /// and a warning image, and the listener displays it.
        /// </summary>
        private void ShowWarning(string warningTitle, string warningText)
        {
            _messenger.Send(new ShowMessageBox
            {
                Title = warningTitle,
                Text = warningText,
                Image = EvveTra.Wpf.Controls.Dialogs.WpfMessageBox.WpfMessageBoxImage.Warning,
                Button = EvveTra.Wpf.Controls.Dialogs.WpfMessageBox.WpfMessageBoxButton.OK,
                DefaultResult = EvveTra.Wpf.Controls.Dialogs.WpfMessageBox.WpfMessageBoxResult.OK
            });
        }

        /// <summary>
        /// Only units and channels get a start position here, taken from their clipboard X and Y.
        /// Other item kinds keep whatever position they were created with.
        /// </summary>
        private void SetNodeStartPositions()
        {
            SetUnitStartPositions();
            SetChannelStartPositions();
            SetConnectionSplitterStartPositions();
        }

        private void SetUnitStartPositions()
        {
            foreach (var unit in _unitsToPaste)
            {
                var unitToPaste = _createUnitsResult.ClipboardUnitsByNode[unit];
                // Example: a clipboard unit at X 120, Y 40 starts at (120, 40) and is then moved
                // by TransposePositions relative to the paste position.
                unit.Position = new Point(unitToPaste.X, unitToPaste.Y);
            }
        }

        private void SetChannelStartPositions()
        {
            foreach (var channel in _channelsToPaste)
            {
                var channelToPaste = _createChannelsResult.ClipboardChannelsByNode[channel];
                channel.Position = new Point(channelToPaste.X, channelToPaste.Y);
            }
        }

        private void SetConnectionSplitterStartPositions()
        {
        }

        private void TransposePositions()
        {
            // Union removes duplicate references, so a node present in two lists is moved once.
            // Connections are not passed, only nodes and shapes.
            var allComponents = _componentsToPaste.Union(_unitsToPaste).Union(_channelsToPaste);

            ExecuteCommand(new TransposeSchemaItemPositionsCommand
            {
                Components = allComponents,
                Portals = _portalsToPaste,
                ConnectionSplitters = _connectionSplittersToPaste,
                NewOrigo = _command.PastePosition,
                Rectangles = _rectanglesToPaste,
                TextBoxes = _textBoxesToPaste
            });
        }

        /// <summary>
        /// Rectangles and text boxes are added first and connections after every node kind except
        /// splitters. The incompatibility check runs only after all items are in the schema, so a
        /// warning from it does not undo the paste.
        /// </summary>
        private void AddNodesToSchema()
        {
            AddRectanglesToSchema();
            AddTextBoxesToSchema();
            AddComponentsToSchema();
            AddUnitsToSchema();
            AddChannelsToSchema();
            AddPortalsToSchema();
            AddConnectionsToSchema();
            AddConnectionSplittersToSchema();

            CheckForIncompatibleComponent();
        }

        private void AddTextBoxesToSchema()
        {
            foreach (var textboxNode in _textBoxesToPaste)
            {
                ExecuteCommand(new AddTextBoxToSchemaCommand { TextBoxNode = textboxNode, Project = _command.Project, Schema = _command.Schema });
            }
        }

        private void AddRectanglesToSchema()
        {
            foreach (var rectangleNode in _rectanglesToPaste)
            {
                ExecuteCommand(new AddRectangleToSchemaCommand { RectangleNode = rectangleNode, Project = _command.Project, Schema = _command.Schema });
            }
        }

        private void AddComponentsToSchema()
        {
            foreach (var component in _componentsToPaste)
            {
                ExecuteCommand(new AddComponentToSchemaCommandHandler(
                    new AddComponentToSchemaCommand(component, _command.Schema, _command.Project, false), _messenger));
            }
        }

        private void AddUnitsToSchema()
        {
            foreach (var unit in _unitsToPaste)
            {
                ExecuteCommand(new AddUnitToSchemaCommandHandler(
                    new AddUnitToSchemaCommand(unit, _command.Project, _command.Schema, _command.SchemaDesigner, false), _messenger));
            }
        }

        private void AddChannelsToSchema()
        {
            foreach (var channel in _channelsToPaste)
            {
                ExecuteCommand(new AddChannelToSchemaCommandHandler(
                    new AddChannelToSchemaCommand(channel, _command.Project, _command.Schema, null, false, false), _messenger));
            }
        }

        private void AddPortalsToSchema()
        {
            foreach (var portal in _portalsToPaste)
            {
                ExecuteCommand(new AddPortalToSchemaCommand
                {
                    PortalNode = portal,
                    Project = _command.Project,
                    Schema = _command.Schema
                });
            }
        }

        private void AddConnectionsToSchema()
        {
            foreach (var connection in _connectionsToPaste)
            {
                // When the option is set, each connection's stroke is reset to black before it is
                // added, discarding the copied color.
                if (_command.DontCopyConnectionStrokeColors)
                    connection.Stroke = Brushes.Black;

                ExecuteCommand(new AddConnectionToSchemaCommand
                {
                    Connection = connection,
                    SchemaDesigner = _command.SchemaDesigner
                });
            }
        }

        private void AddConnectionSplittersToSchema()
        {
            foreach (var connectionSplitter in _connectionSplittersToPaste)
            {
                ExecuteCommand(new AddConnectionSplitterToSchemaCommand
                {
                    Schema = _command.Schema,
                    ConnectionSplitterNode = connectionSplitter
                });
            }
        }

        private void SelectPastedItems()
        {
            // Portals are cast to object because they are not ComponentNodeViewModel. After that
            // the chain is a sequence of objects, so the other lists join by covariance.
            // Connections are left out of the selection.
            var nodes = _componentsToPaste
                .Union(_portalsToPaste.Cast<object>())
                .Union(_unitsToPaste)
                .Union(_channelsToPaste)
                .Union(_connectionSplittersToPaste)
                .Union(_rectanglesToPaste)
                .Union(_textBoxesToPaste);

            ExecuteCommand(new SelectSchemaItemsCommand
            {
                Items = nodes,
                SchemaDesigner = _command.SchemaDesigner
            });
        }

        private void ShowComponentNotFoundError()
        {
            // Uses an error image, unlike the warning boxes, because this message replaces the
            // rest of the paste.
            _messenger.Send(new ShowMessageBox
            {
                Title = MainWindowRes.PasteErrorTitle,
                Text = MainWindowRes.ComponentNotFoundErrorMessage,
                Image = EvveTra.Wpf.Controls.Dialogs.WpfMessageBox.WpfMessageBoxImage.Error,
                Button = EvveTra.Wpf.Controls.Dialogs.WpfMessageBox.WpfMessageBoxButton.OK,
                DefaultResult = EvveTra.Wpf.Controls.Dialogs.WpfMessageBox.WpfMessageBoxResult.OK
            });
        }

        private void HideProgressDialog()
        {
            _messenger.Send(new HideProgressDialogMessage());
        }

        /// <summary>
        /// Checks only the pasted components, by their ComponentNode, against the project. Units
        /// and channels are not included.
        /// </summary>
        private void CheckForIncompatibleComponent()
        {
            try
            {
                ExecuteCommand(new CheckForIncompatibleComponentsCommandHandler(new CheckForIncompatibleComponentsCommand(_componentsToPaste.Select(component => component.ComponentNode).ToList(), _command.Project)));
            }
            catch (ContainsIncompatibleComponentException ex)
            {
                // This box is sent through the static default messenger, not the injected
                // _messenger, so it reaches only receivers registered on Messenger.Default.
                GalaSoft.MvvmLight.Messaging.Messenger.Default.Send(new ShowMessageBox
                {
                    Title = GeneralRes.IncompatibleComponentsBoxTitle,
                    Text = ex.Message,
                    Image = EvveTra.Wpf.Controls.Dialogs.WpfMessageBox.WpfMessageBoxImage.Warning,
                    Button = EvveTra.Wpf.Controls.Dialogs.WpfMessageBox.WpfMessageBoxButton.OK,
                    DefaultResult = EvveTra.Wpf.Controls.Dialogs.WpfMessageBox.WpfMessageBoxResult.OK
                });
            }
        }
    }
}
