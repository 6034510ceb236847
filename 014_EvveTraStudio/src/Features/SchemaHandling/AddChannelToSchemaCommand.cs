/*
 * Adds a channel node to a schema as a command object plus a handler. The command object carries
 * the node, project, schema, optional setting group and two flags. The handler runs three steps in
 * order. First, when asked, it selects the channel's main setting and setting that belong to the
 * given group. Next, it hands placement to AddComponentToSchemaCommandHandler. Last, it checks the
 * channel's component node for incompatibility and turns that failure into a warning box sent
 * through the messenger.
 */
using System.Linq;
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.Events;
using EvveTra.Studio.Model;
using EvveTra.Studio.Model.Resources;
using EvveTra.Studio.ViewModels;
using EvveTra.Wpf.Controls.Dialogs.WpfMessageBox;
using GalaSoft.MvvmLight.Messaging;

namespace EvveTra.Studio.Features.SchemaHandling
{
  /// <summary>
  /// Plain data for the handler below, with no logic of its own; ChannelSettingGroup is read only
  /// when SetChannelSettingsFromGroup is true.
  /// </summary>
  public class AddChannelToSchemaCommand
  {
    public ChannelNodeViewModel ChannelNode { get; set; }
    public ProjectViewModel Project { get; set; }
    public SchemaViewModel Schema { get; set; }
    public ChannelSettingGroup ChannelSettingGroup { get; set; }
    public bool SetChannelSettingsFromGroup { get; set; }
    public bool CheckPreConditions { get; set; }

    public AddChannelToSchemaCommand(ChannelNodeViewModel channelNode, ProjectViewModel project, SchemaViewModel schema, ChannelSettingGroup channelSettingGroup, bool setChannelSettingsFromGroup, bool checkPreConditions)
    {
      ChannelNode = channelNode;
      Project = project;
      ChannelSettingGroup = channelSettingGroup;
      SetChannelSettingsFromGroup = setChannelSettingsFromGroup;
      CheckPreConditions = checkPreConditions;
      Schema = schema;
    }
  }

  public class AddChannelToSchemaCommandHandler : Command
  {
    private readonly AddChannelToSchemaCommand _command;
    private readonly IMessenger _messenger;

    public AddChannelToSchemaCommandHandler(AddChannelToSchemaCommand command, IMessenger messenger)
    {
      _command = command;
      _messenger = messenger;
    }

    /// <summary>
    /// The incompatibility check runs even when the inner add handler returns early on failed
    /// preconditions, so it can report on a node that was not placed.
    /// </summary>
    public override void Execute()
    {
      if (_command.SetChannelSettingsFromGroup)
        SetChannelSettingsFromGroupIfRequested();

      AddChannelNodeToSchema();
      CheckForIncompatibleComponent();
    }

    /// <summary>
    /// Flattens every setting under every main setting for the node's direction and takes the first
    /// one whose group id equals the group's id. If the group is null, the match is against a null
    /// id. First throws InvalidOperationException when no setting matches, and Single throws when
    /// zero or several main settings own that setting's model. Any direction other than Input or
    /// Output leaves the channel untouched.
    /// </summary>
    private void SetChannelSettingsFromGroupIfRequested()
    {
      switch (_command.ChannelNode.Direction)
      {
        case ChannelDirection.Input:
          var inChannelSetting = _command.ChannelNode.Channel.InMainChannelSettings
            .SelectMany(mcs => mcs.ChannelSettings)
            .First(cs => cs.Model.ChannelSettingGroupId == _command.ChannelSettingGroup?.Id);

          // The main setting is found after the setting so that both selections stay consistent,
          // since the setting's own MainChannelSetting decides which main setting is chosen.
          var inMainChannelSetting = _command.ChannelNode.Channel.InMainChannelSettings
            .Single(mcs => mcs.Model == inChannelSetting.MainChannelSetting);

          _command.ChannelNode.Channel.InMainChannelSetting = inMainChannelSetting;
          _command.ChannelNode.Channel.InChannelSetting = inChannelSetting;

          break;
        case ChannelDirection.Output:
          var outChannelSetting = _command.ChannelNode.Channel.OutMainChannelSettings
            .SelectMany(mcs => mcs.ChannelSettings)
            .First(cs => cs.Model.ChannelSettingGroupId == _command.ChannelSettingGroup?.Id);

          var outMainChannelSetting = _command.ChannelNode.Channel.OutMainChannelSettings
            .Single(mcs => mcs.Model == outChannelSetting.MainChannelSetting);

          _command.ChannelNode.Channel.OutMainChannelSetting = outMainChannelSetting;
          _command.ChannelNode.Channel.OutChannelSetting = outChannelSetting;

          break;
      }
    }

    private void AddChannelNodeToSchema()
    {
      // The precondition flag is passed through unchanged and no position is given, so the node
      // keeps its current position.
      ExecuteCommand(new AddComponentToSchemaCommandHandler(new AddComponentToSchemaCommand(_command.ChannelNode, _command.Schema, _command.Project, _command.CheckPreConditions), _messenger));
    }

    private void CheckForIncompatibleComponent()
    {
      try
      {
        // Only the channel's owning component node is checked, not the rest of the project.
        ExecuteCommand(new CheckForIncompatibleComponentsCommandHandler(
          new CheckForIncompatibleComponentsCommand(new[] { _command.ChannelNode.ComponentNode }, _command.Project))
        );
      }
      catch (ContainsIncompatibleComponentException e)
      {
        // Only ContainsIncompatibleComponentException is caught, and any other exception
        // propagates. The node has already been added by this point, so the box is a warning and
        // the addition is not undone.
        _messenger.Send(new ShowMessageBox
        {
          Title = GeneralRes.IncompatibleComponentsBoxTitle,
          Text = e.Message,
          Image = WpfMessageBoxImage.Warning,
          Button = WpfMessageBoxButton.OK,
          DefaultResult = WpfMessageBoxResult.OK
        });
      }
    }
  }
}
