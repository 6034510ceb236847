/*
 * Backs a dialog that adds a new portal node at the schema designer's insertion point. The
 * constructor pre-fills portal and signal names from the project. CanCreateNewPortal gates the
 * command. CreateNewPortal builds the portal info and then the node through commands, and adds the
 * node to the schema. If a connection is being drawn, it also gives the portal a matching signal
 * and finishes the connection on it.
 */
using System.Windows;
using EvveTra.Studio.Commands;
using EvveTra.Studio.Model;
using EvveTra.Studio.Infrastructure;
using EvveTra.Windows.Core.Commands;
using ICommand = System.Windows.Input.ICommand;

namespace EvveTra.Studio.ViewModels.CreateNewPortalWindow;

public class CreateNewPortalWindowViewModel : InfrastructureViewModel
{
  private string _newPortalName;
  private string _newSignalName;
  private RelayCommand _createNewPortalCommand;

  public SchemaDesignerViewModel SchemaDesigner { get; private set; }

  public string NewPortalName
  {
    get
    {
      return _newPortalName;
    }
    set
    {
      if (_newPortalName == value)
      {
        return;
      }

      _newPortalName = value;
      RaisePropertyChanged(() => NewPortalName);
    }
  }

  public string NewSignalName
  {
    get
    {
      return _newSignalName;
    }
    set
    {
      if (_newSignalName == value)
      {
        return;
      }

      _newSignalName = value;
      RaisePropertyChanged(() => NewSignalName);
    }
  }

  /// <summary>
  /// Read live from the designer each time, so it reflects a connection started or cancelled after
  /// the dialog opened.
  /// </summary>
  public bool IsConnectionInProgress => SchemaDesigner.ConnectionInProgress != null;

  /// <summary>
  /// Created on first access and then reused.
  /// </summary>
  public ICommand CreateNewPortalCommand => _createNewPortalCommand ?? (_createNewPortalCommand = new RelayCommand(CreateNewPortal, CanCreateNewPortal));

  #region Constructor
  public CreateNewPortalWindowViewModel(SchemaDesignerViewModel schemaDesigner)
  {
    SchemaDesigner = schemaDesigner;

    NewPortalName = schemaDesigner.Project.GetNewPortalName();
    NewSignalName = schemaDesigner.Project.GetNewSignalName(null);
  }
  #endregion

  /// <summary>
  /// A portal name is always required; a signal name only while a connection is in progress. With
  /// name "P1" and an empty signal name, this returns true with no connection and false with one.
  /// </summary>
  private bool CanCreateNewPortal()
  {
    if (string.IsNullOrEmpty(NewPortalName))
    {
      return false;
    }
    if (SchemaDesigner.ConnectionInProgress == null)
    {
      return true;
    }

    return !string.IsNullOrEmpty(NewSignalName);
  }

  /// <summary>
  /// Without an insertion point nothing is created. The info must exist before the node that uses
  /// it, and the node is in the schema before any signal is attached.
  /// </summary>
  public void CreateNewPortal()
  {
    if (!SchemaDesigner.NodeInsertionPoint.HasValue)
    {
      return;
    }

    var portalInfo = CreateNewPortalInfo();

    var portalNode = CreateNewPortalNode(portalInfo, SchemaDesigner.NodeInsertionPoint.Value);
    SchemaDesigner.AddPortalNodeToSchema(portalNode);

    if (!IsConnectionInProgress)
    {
      return;
    }

    ConnectConnectionToPortal(portalInfo, portalNode);
  }

  #region Create Creation Components
  private PortalInfoViewModel CreateNewPortalInfo()
  {
    return Command(new CreatePortalInfoCommand()
    {
      PortalName = NewPortalName,
      SchemaDesigner = SchemaDesigner,
      Project = SchemaDesigner.Project
    });
  }

  private PortalNodeViewModel CreateNewPortalNode(PortalInfoViewModel info, Point position)
  {
    return Command(new CreatePortalNodeCommand()
    {
      PortalInfo = info,
      SchemaDesigner = SchemaDesigner,
      Position = position,
    });
  }
  #endregion

  private void ConnectConnectionToPortal(PortalInfoViewModel portalInfo, PortalNodeViewModel portalNode)
  {
    // The start signal is used when present, otherwise the end signal, which is whichever end the
    // pending connection already has.
    var signal = SchemaDesigner.ConnectionInProgress.StartSignal ?? SchemaDesigner.ConnectionInProgress.EndSignal;

    // Works on a clone of the existing signal's model, then renames it, clears its expression and
    // makes it visible.
    var newSignalInfoModel = (SignalInfo)signal.Info.Model.Clone();
    newSignalInfoModel.Name = NewSignalName;
    newSignalInfoModel.ExpressionString = string.Empty;
    newSignalInfoModel.IsHidden = false;
    portalInfo.Signals.Add(new SignalInfoViewModel(newSignalInfoModel));

    SignalViewModel newSignal;
    // The direction is inverted: an input signal gives the portal an output, and an output gives
    // it an input, so the pending connection joins opposite directions.
    if (signal.Type == SignalType.Input)
    {
      var newSignalModel = new Signal(newSignalInfoModel, SignalType.Output);
      newSignal = new SignalViewModel(newSignalModel, portalNode.OutputEntry, portalNode, null);
      portalNode.AddSignalToMatchingEntry(newSignal);
    }
    else
    {
      var newSignalModel = new Signal(newSignalInfoModel, SignalType.Input);
      newSignal = new SignalViewModel(newSignalModel, portalNode.InputEntry, portalNode, null);
      portalNode.AddSignalToMatchingEntry(newSignal);
    }

    // Completes the pending connection with the new portal signal as its other end.
    SchemaDesigner.CloseConnectionInProgress(newSignal);
  }
}
