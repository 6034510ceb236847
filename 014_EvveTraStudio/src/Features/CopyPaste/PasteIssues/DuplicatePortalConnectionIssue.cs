namespace EvveTra.Studio.Features.CopyPaste.PasteIssues;

using System.Linq;
using EvveTra.Studio.Features.CopyPaste.Models;
using EvveTra.Studio.Infrastructure;
using EvveTra.Studio.ViewModels;
using EvveTra.Studio.ViewModels.Resources;

/// <summary>
/// A copied connection into a portal signal that already has its input connection in the
/// project (a portal signal has one source). The user names a new signal of the portal to take
/// the pasted connection instead.
/// </summary>
public class DuplicatePortalConnectionIssue : InfrastructureViewModel, IPasteIssue
{
    private readonly PortalInfoViewModel _projectPortal;
    private readonly ProjectViewModel _project;
    private string _newSignalName;
    private bool _hasDuplicateNewSignalName;

    public Signal ConnectionSignal { get; set; }

    public PortalNode PortalNode { get; set; }

    public string Description => string.Format(MainWindowRes.DuplicatePortalConnectionIssue_DescriptionFormat, PortalNode?.Name, ConnectionSignal?.Name);

    public string NewSignalNameLabelText => MainWindowRes.DuplicatePortalConnectionIssue_NewSignalNameLabelText;

    public string NewSignalName
    {
        get { return _newSignalName; }
        set
        {
            if (_newSignalName == value)
            {
                return;
            }

            _newSignalName = value;
            RaisePropertyChanged(() => NewSignalName);
            RaisePropertyChanged(() => NewSignalNameIsUsed);
            RaisePropertyChanged(() => WarningIconToolTip);
        }
    }

    /// <summary>Set by DuplicateNewPortalSignalNameValidator when another issue picked the same name.</summary>
    public bool HasDuplicateNewSignalName
    {
        get { return _hasDuplicateNewSignalName; }
        set
        {
            if (_hasDuplicateNewSignalName == value)
            {
                return;
            }

            _hasDuplicateNewSignalName = value;
            RaisePropertyChanged(() => HasDuplicateNewSignalName);
            RaisePropertyChanged(() => WarningIconToolTip);
        }
    }

    /// <summary>The new name is one the project's portal already has.</summary>
    public bool NewSignalNameIsUsed => _projectPortal != null && _projectPortal.Signals.Any(s => s.Name == NewSignalName);

    public string WarningIconToolTip => HasDuplicateNewSignalName || NewSignalNameIsUsed
        ? MainWindowRes.ResolvePasteIssues_DuplicateNewSignalNameErrorMessage
        : string.Empty;

    public bool HasResolution => !string.IsNullOrWhiteSpace(NewSignalName) && !HasDuplicateNewSignalName && !NewSignalNameIsUsed;

    public DuplicatePortalConnectionIssue()
    {
    }

    public DuplicatePortalConnectionIssue(Signal connectionSignal, PortalNode portalNode, PortalInfoViewModel projectPortal, ProjectViewModel project)
    {
        _project = project;
        ConnectionSignal = connectionSignal;
        PortalNode = portalNode;
        _projectPortal = projectPortal;
    }

    /// <summary>Proposes a free name, as a new signal of the portal would get.</summary>
    public void Init()
    {
        if (_projectPortal != null && string.IsNullOrEmpty(NewSignalName))
        {
            NewSignalName = _project.GetNewSignalName(_projectPortal);
        }
    }

    /// <summary>
    /// Renames the signal in the copy, on the portal and on the connections that use it.
    /// </summary>
    public void Resolve()
    {
        var oldName = ConnectionSignal.Name;
        foreach (var signal in PortalNode.Signals.Where(s => s.Name == oldName))
        {
            signal.Name = NewSignalName;
        }

        ConnectionSignal.Name = NewSignalName;
    }
}
