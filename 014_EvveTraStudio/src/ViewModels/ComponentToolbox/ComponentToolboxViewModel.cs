/*
 * Lists a firmware's components in a tool window through a CollectionViewSource, sorted by name
 * and grouped by group name while the filter text is empty. Setting Firmware makes the source a
 * query that hides legacy-group entries and older revisions, then attaches the text filter and
 * refreshes. Changing the filter text switches grouping off or on and re-runs the filter; the
 * clear command resets the text to empty.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using EvveTra.Windows.Core.Commands;
using EvveTra.Studio.ViewModels.Resources;
using ICommand = System.Windows.Input.ICommand;

namespace EvveTra.Studio.ViewModels.ComponentToolbox;

public class ComponentToolboxViewModel : ToolWindowViewModel
{
  /// <summary>
  /// Assigned to ContentId in the constructor.
  /// </summary>
  public const string ToolContentId = "ComponentTool";
  FirmwareViewModel _firmware;

  public CollectionViewSource Components { get; }
  private string _componentsFilterText = string.Empty;
  /// <summary>
  /// Any non-empty text drops grouping so matches show as one flat sorted list; clearing it
  /// restores grouping. For example, typing "te" removes grouping, and deleting back to "" adds it
  /// again.
  /// </summary>
  public string ComponentFilterText
  {
    get
    {
      return _componentsFilterText;
    }
    set
    {
      if (_componentsFilterText == value)
      {
        return;
      }

      _componentsFilterText = value;

      if (!string.IsNullOrEmpty(_componentsFilterText))
      {
        RemoveGrouping();
      }
      else
      {
        AddGrouping();
      }

      // View can be null while no Source has been set, hence the null-conditional call.
      Components.View?.Refresh();
      RaisePropertyChanged(nameof(ComponentFilterText));
    }
  }

  public ICommand ClearComponentFilterCommand { get; private set; }

  public ComponentToolboxViewModel()
  {
    ContentId = ToolContentId;
    Title = ComponentToolboxRes.HeaderTitleText;

    Components = new CollectionViewSource();
    // Grouping is set up before any source exists, so the first view is already grouped.
    AddGrouping();
    Components.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));

    ClearComponentFilterCommand = new RelayCommand(ClearComponentFilter);
  }

  public FirmwareViewModel Firmware
  {
    get => _firmware;
    set
    {
      if (_firmware == value)
      {
        return;
      }

      // Evaluate the old compatibilities
      EvaluateMasterCompatibility();

      _firmware = value;

      // The Where query is deferred, so ShouldComponentBeVisible runs whenever the view enumerates
      // it; it reads Firmware, which is why _firmware is assigned first. A null firmware gives an
      // empty collection.
      Components.Source = Firmware != null
        ? Firmware.Components.Where(c => ShouldComponentBeVisible(c))
        : new ObservableCollection<ComponentInfoViewModel>();
      Components.Filter += FilteredComponentsCollectionView_Filter;
      Components.View.Refresh();
      RaisePropertyChanged(() => Firmware);
    }
  }

  public void EvaluateMasterCompatibility()
  {
    if (Firmware != null)
    {
      foreach (var component in Firmware.Components)
      {
        component.EvaluateMasterCompatibility();
      }
    }
  }

  /// <summary>
  /// An item is hidden if it is not a ComponentInfoViewModel, if no firmware is set, if it is in
  /// the legacy group, or if a higher revision with the same Id exists.
  /// </summary>
  private bool ShouldComponentBeVisible(object o)
  {
    if (o is not ComponentInfoViewModel componentInfo || Firmware == null)
    {
      return false;
    }

    if (ComponentIsLegacyComponent(componentInfo))
    {
      return false;
    }

    if (!IsComponentLatestRevision(componentInfo))
    {
      return false;
    }

    return true;
  }

  private static bool ComponentIsLegacyComponent(ComponentInfoViewModel componentInfo)
  {
    return componentInfo.Group.Id == 0x10;
  }

  /// <summary>
  /// For Id-matching entries with revisions 1, 2 and 3, only revision 3 returns true; two entries
  /// both at revision 3 are both shown. Called from the source query, the item itself is in
  /// Firmware.Components, so Max has at least one value.
  /// </summary>
  private bool IsComponentLatestRevision(ComponentInfoViewModel componentInfo)
  {
    var latestRevision = Firmware.Components.Where(c => c.Id == componentInfo.Id).Max(c => c.Revision);
    return componentInfo.Revision == latestRevision;
  }

  private void FilteredComponentsCollectionView_Filter(object sender, FilterEventArgs e)
  {
    if (e.Item is ComponentInfoViewModel c && IsComponentInFilter(c))
    {
      e.Accepted = true;
    }
    else
    {
      e.Accepted = false;
    }
  }

  /// <summary>
  /// Matching is a case-insensitive substring test done by upper-casing both sides: filter "temp"
  /// matches "Temperature Sensor". Empty text accepts every component.
  /// </summary>
  private bool IsComponentInFilter(ComponentInfoViewModel componentInfo)
  {
    if (string.IsNullOrEmpty(ComponentFilterText))
    {
      return true;
    }
    if (componentInfo.ListItemName.ToUpper().Contains(ComponentFilterText.ToUpper()))
    {
      return true;
    }

    return false;
  }

  private void ClearComponentFilter()
  {
    ComponentFilterText = string.Empty;
    Components.View?.Refresh();
  }

  #region Grouping
  /// <summary>
  /// The Any checks keep at most one group description, so repeated calls never add a second
  /// grouping level.
  /// </summary>
  private void AddGrouping()
  {
    if (!Components.GroupDescriptions.Any())
    {
      Components.GroupDescriptions.Add(new PropertyGroupDescription("Group.Name"));
    }
  }

  private void RemoveGrouping()
  {
    if (Components.GroupDescriptions.Any())
    {
      Components.GroupDescriptions.Clear();
    }
  }
  #endregion
}
