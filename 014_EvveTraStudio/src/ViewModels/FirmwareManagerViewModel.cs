/*
 * Drives the firmware manager screen: it lists installed firmware bundles, tracks the selected
 * bundle, firmware, component, unit type, standard unit and unit type group, and exposes commands
 * that edit them or create, publish, export, save, reset and remove bundles. Selecting a bundle
 * loads it and wraps its firmware in a new FirmwareViewModel, which rebinds the filtered component
 * list, and most edit commands then work on SelectedFirmware. Many commands only raise an event,
 * and separate public methods such as RemoveFirmware, RemoveComponent, ExportFirmware or
 * PublishSelectedFirmware make the actual change. Version and revision numbers are derived from
 * the static Firmwares collection, which InitFirmwares and ResetSelectedFirmware rebuild. Long
 * operations set IsBusy and CurrentProgressInfo and clear IsBusy in finally blocks.
 */
namespace EvveTra.Studio.ViewModels
{
    using EvveTra.Studio.ViewModels.Resources;
    using EvveTra.Windows.Core.Commands;
    using EvveTra.Studio.Model;
    using EvveTra.Studio.Services;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using System.Windows.Data;
    using Semver;
    using EvveTra.Studio.Commands.Units;

    public class FirmwareManagerViewModel : ViewModelBase
    {
        /// <summary>
        /// View over every bundle the firmware manager holds. InitFirmwares creates it, filtered to
        /// installed bundles and sorted by Description descending, and the operations that install
        /// or uninstall bundles refresh it.
        /// </summary>
        private CollectionViewSource _firmwareSourceCollection;
        /// <summary>
        /// Its Source is rebound to the selected firmware's Components whenever SelectedFirmware
        /// changes, and its Filter applies ComponentFilterText.
        /// </summary>
        private readonly CollectionViewSource _filteredComponentsCollection;

        private readonly FirmwareExportService _firmwareExporterService;
        private readonly IFirmwareManager _firmwareManager;

        private FirmwareViewModel _selectedFirmware;
        private FirmwareBundle _selectedFirmwareBundle;
        private ComponentInfoViewModel _selectedComponent;

        private UnitTypeViewModel _selectedUnitType;
        private StandardUnitViewModel _selectedStandardUnit;
        private UnitTypeGroupViewModel _selectedUnitTypeGroup;

        public ICollectionView FirmwareSourceCollectionView => _firmwareSourceCollection.View;
        public ICollectionView FilteredComponentsCollection => _filteredComponentsCollection.View;

        /// <summary>
        /// Static, so every instance of this view model reads and replaces the same collection.
        /// Commands compute version and revision limits from it across all installed firmwares, not
        /// just the selected one.
        /// </summary>
        public static ViewModelCollectionProxy<FirmwareViewModel, Firmware> Firmwares { get; set; }

        private bool _isBusy;
        private string _currentProgressInfo;

        public FirmwareExportService FirmwareExportService => _firmwareExporterService;

        /// <summary>
        /// Starts empty so the component filter accepts every item until text is entered.
        /// </summary>
        private string _componentsFilterText = "";

        /// <summary>
        /// The component filter handler is attached before InitFirmwares runs. InitFirmwares then
        /// loads the installed bundles and fills Firmwares.
        /// </summary>
        public FirmwareManagerViewModel(IFirmwareManager firmwareManager, FirmwareExportService firmwareExporterService)
        {
            _firmwareManager = firmwareManager;
            _firmwareExporterService = firmwareExporterService;

            _filteredComponentsCollection = new CollectionViewSource();
            _filteredComponentsCollection.Filter += FilteredComponentsCollectionView_Filter;

            InitFirmwares();
        }

        public FirmwareViewModel SelectedFirmware
        {
            get { return _selectedFirmware; }
            set
            {
                // Returns early on the same instance, so the component list is not rebound and no
                // change notification is raised.
                if (_selectedFirmware == value)
                    return;

                _selectedFirmware = value;
                RefreshFilteredComponents();
                RaisePropertyChanged("SelectedFirmware");
            }
        }

        /// <summary>
        /// Setting Source makes the CollectionViewSource build a new View, so the
        /// FilteredComponentsCollection notification lets bindings pick up that new view. A null
        /// SelectedFirmware leaves the source null.
        /// </summary>
        private void RefreshFilteredComponents()
        {
            _filteredComponentsCollection.Source = SelectedFirmware?.Components;
            RaisePropertyChanged("FilteredComponentsCollection");
        }

        /// <summary>
        /// Case-insensitive substring match on ListItemName. With the filter "tem", an item named
        /// "Temperature" passes because "TEMPERATURE" contains "TEM". An empty filter accepts every
        /// item, and while a filter is set, items that are not ComponentInfoViewModel are rejected.
        /// </summary>
        private void FilteredComponentsCollectionView_Filter(object sender, FilterEventArgs e)
        {
            if (string.IsNullOrEmpty(ComponentFilterText))
            {
                e.Accepted = true;
                return;
            }

            if (e.Item is ComponentInfoViewModel vm && vm.ListItemName.ToUpper().Contains(ComponentFilterText.ToUpper()))
            {
                e.Accepted = true;
                return;
            }

            e.Accepted = false;
        }

        /// <summary>
        /// Resetting the text goes through the ComponentFilterText setter, which refreshes the
        /// view; the selected component is dropped as well.
        /// </summary>
        private void ClearComponentFilter()
        {
            ComponentFilterText = "";
            SelectedComponent = null;
        }

        public FirmwareBundle SelectedFirmwareBundle
        {
            get { return _selectedFirmwareBundle; }
            set
            {
                if (_selectedFirmwareBundle == value)
                    return;

                _selectedFirmwareBundle = value;

                // The bundle is loaded before its Firmware is read to build the view model below.
                if (_selectedFirmwareBundle != null)
                {
                    _selectedFirmwareBundle.Load();
                }

                // A new FirmwareViewModel is built for each selected bundle, and setting
                // SelectedFirmware rebinds the component list. Clearing the bundle clears the
                // firmware too.
                SelectedFirmware = _selectedFirmwareBundle == null ? null : new FirmwareViewModel(_selectedFirmwareBundle.Firmware);
                RaisePropertyChanged("SelectedFirmwareBundle");
            }
        }

        public string ComponentFilterText
        {
            get
            {
                return _componentsFilterText;
            }
            set
            {
                if (_componentsFilterText == value)
                    return;

                _componentsFilterText = value;
                // Refresh re-runs FilteredComponentsCollectionView_Filter over every component.
                // View is null while the source is null, which happens when no firmware is
                // selected.
                _filteredComponentsCollection.View?.Refresh();
                RaisePropertyChanged("ComponentFilterText");
            }
        }

        public ComponentInfoViewModel SelectedComponent
        {
            get { return _selectedComponent; }
            set
            {
                if (_selectedComponent == value)
                    return;

                _selectedComponent = value;
                RaisePropertyChanged("SelectedComponent");
            }
        }

        public UnitTypeViewModel SelectedUnitType
        {
            get { return _selectedUnitType; }
            set
            {
                if (_selectedUnitType == value)
                    return;

                _selectedUnitType = value;
                RaisePropertyChanged("SelectedUnitType");
            }
        }

        public StandardUnitViewModel SelectedStandardUnit
        {
            get { return _selectedStandardUnit; }
            set
            {
                if (_selectedStandardUnit == value)
                    return;

                _selectedStandardUnit = value;
                RaisePropertyChanged("SelectedStandardUnit");
            }
        }

        public UnitTypeGroupViewModel SelectedUnitTypeGroup
        {
            get { return _selectedUnitTypeGroup; }
            set
            {
                if (_selectedUnitTypeGroup == value)
                    return;

                _selectedUnitTypeGroup = value;
                RaisePropertyChanged("SelectedUnitTypeGroup");
            }
        }

        /// <summary>
        /// There is no equality check, so every assignment raises a notification, even when the
        /// value is unchanged.
        /// </summary>
        public bool IsBusy
        {
            get { return _isBusy; }
            set
            {
                _isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }

        public string CurrentProgressInfo
        {
            get { return _currentProgressInfo; }
            set
            {
                _currentProgressInfo = value;
                RaisePropertyChanged("CurrentProgressInfo");
            }
        }

        public ICommand ClearComponentFilterCommand
        {
            get
            {
                // Each command is created on first read and reused afterwards, so bindings keep
                // the same command instance.
                return _clearComponentsFilterCommand ?? (_clearComponentsFilterCommand = new RelayCommand(ClearComponentFilter));
            }
        }

        private RelayCommand _clearComponentsFilterCommand;

        public ICommand EditComponentCommand
        {
            get
            {
                // Enabled only when a component argument is given.
                return _editComponentCommand ?? (_editComponentCommand = new RelayCommand<ComponentInfoViewModel>(civm => { OnEditComponent(civm); },
                    civm => civm != null));
            }
        }

        /// <summary>
        /// Attaches SelectedFirmware to the component before raising EditComponentAction. The
        /// command already rejects a null argument.
        /// </summary>
        public void OnEditComponent(ComponentInfoViewModel civm)
        {
            civm.Firmware = SelectedFirmware;
            EditComponentAction?.Invoke(civm);
        }

        public event Action<ComponentInfoViewModel> EditComponentAction;

        private RelayCommand<ComponentInfoViewModel> _editComponentCommand;

        public ICommand RemoveComponentCommand
        {
            get
            {
                // Disabled when any published firmware in Firmwares contains a component with the
                // same Id and Revision. For example, if Id 5 revision 2 is in a published
                // firmware, no Id 5 revision 2 can be removed.
                return _removeComponentCommand ?? (_removeComponentCommand = new RelayCommand<ComponentInfoViewModel>(ci => { OnRemoveComponent(ci); },
                    ci => ci != null && !Firmwares.Any(f => f.Published && f.Components.Any(x => ci.Id == x.Id && ci.Revision == x.Revision))));
            }
        }

        /// <summary>
        /// Only raises RemoveComponentEvent. The removal itself is done by RemoveComponent, which
        /// takes the component out of SelectedFirmware.
        /// </summary>
        public void OnRemoveComponent(ComponentInfoViewModel component)
        {
            RemoveComponentEvent?.Invoke(component);
        }

        public event Action<ComponentInfoViewModel> RemoveComponentEvent;

        public void RemoveComponent(ComponentInfoViewModel component)
        {
            SelectedFirmware.Components.Remove(component);
        }
        
        private RelayCommand<ComponentInfoViewModel> _removeComponentCommand;

        public ICommand AddComponentCommand
        {
            get
            {
                // Enabled only for a firmware argument that is not published.
                return _addComponentCommand ?? (_addComponentCommand = new RelayCommand<FirmwareViewModel>(fvm => { OnAddComponent(fvm); },
                    fvm => fvm != null && !fvm.Published));
            }
        }

        /// <summary>
        /// Creates a node component in the firmware's first component group, with a name and Id
        /// taken from the firmware view model. It adds the component, selects it and raises
        /// AddComponentAction. The firmware must have at least one component group, because First
        /// throws on an empty list.
        /// </summary>
        private void OnAddComponent(FirmwareViewModel fvm)
        {
            var componentInfo = new ComponentInfo(fvm.ComponentGroups.First().Model)
            {
                Name = fvm.GetNewComponentName(),
                Id = fvm.GetNextComponentId(),
                IsNewComponent = true,
                Type = ComponentType.NodeComponent
            };

            // Maps each group model to its view model so the new component view model can resolve
            // its group. ToDictionary throws if two groups share the same model instance.
            var componentGroupLookup = fvm.ComponentGroups.ToDictionary(cgvm => cgvm.Model, cgvm => cgvm);
            var component = new ComponentInfoViewModel(componentInfo, fvm, cg => componentGroupLookup[cg]);
            fvm.Components.Add(component);
            SelectedComponent = component;

            AddComponentAction?.Invoke(component);
        }

        public event Action<ComponentInfoViewModel> AddComponentAction;

        private RelayCommand<FirmwareViewModel> _addComponentCommand;

        public ICommand CopyComponentCommand
        {
            get
            {
                // Enablement depends on SelectedFirmware and SelectedComponent rather than on the
                // argument, and the selected firmware must be unpublished.
                return _copyComponentCommand ?? (_copyComponentCommand = new RelayCommand<ComponentInfoViewModel>(civm => { OnCopyComponent(civm); },
                    civm => SelectedFirmware != null && !SelectedFirmware.Published && SelectedComponent != null));
            }
        }

        /// <summary>
        /// A copy becomes a brand-new component: Id 0, revision 1, IsNewComponent set and
        /// IsNewRevision cleared. Its name is built from the CopyOf format and the original name.
        /// The copy joins SelectedFirmware, becomes the selection and is passed to
        /// CopyComponentAction.
        /// </summary>
        public void OnCopyComponent(ComponentInfoViewModel component)
        {
            var componentCopyVm =
                (ComponentInfoViewModel)component.Clone();

            componentCopyVm.Name = string.Format(CommonRes.CopyOf, component.Name);
            componentCopyVm.Id = 0;
            componentCopyVm.Revision = 1;
            componentCopyVm.IsNewComponent = true;
            componentCopyVm.IsNewRevision = false;
            componentCopyVm.Firmware = SelectedFirmware;
            SelectedFirmware.Components.Add(componentCopyVm);
            SelectedComponent = componentCopyVm;

            CopyComponentAction?.Invoke(componentCopyVm);
        }

        public event Action<ComponentInfoViewModel> CopyComponentAction;

        private RelayCommand<ComponentInfoViewModel> _copyComponentCommand;

        public ICommand ReviseComponentCommand
        {
            get
            {
                // Enabled when the selected firmware is unpublished, the selected component is not
                // a pending revision, the firmware holds no pending revision with the argument's
                // Id, and the argument is the highest revision of its Id in that firmware.
                // Example: with revisions 1 and 2 of Id 7, only revision 2 can be revised.
                return _reviseComponentCommand ?? (_reviseComponentCommand = new RelayCommand<ComponentInfoViewModel>(o => { OnReviseComponent(o); },
                    o => SelectedFirmware != null && !SelectedFirmware.Published && SelectedComponent != null && !SelectedComponent.IsNewRevision
                    && !SelectedFirmware.Components.Any(c => c.IsNewRevision && c.Id == o.Id)
                    && SelectedFirmware.Components.Where(c => c.Id == o.Id).Max(c => c.Revision) == o.Revision));
            }
        }

        public void OnReviseComponent(ComponentInfoViewModel o)
        {
            var newComponentRevision = (ComponentInfoViewModel)o.Clone();
            // Every input and output signal of the clone gets a fresh Guid, so the new revision's
            // signals have identities distinct from the source's signals.
            var signals = newComponentRevision.InputSignals.Union(newComponentRevision.OutputSignals);
            foreach (var signal in signals)
            {
                signal.Guid = Guid.NewGuid();
            }

            newComponentRevision.Firmware = SelectedFirmware;
            // The new revision number is one past the highest non-pending revision of this Id
            // across all firmwares, so revisions 1, 2 and 3 elsewhere give 4. Convert.ToByte
            // throws OverflowException if the result exceeds 255.
            newComponentRevision.Revision = Convert.ToByte(Firmwares.SelectMany(f => f.Components).Where(c => c.Id == newComponentRevision.Id && !c.IsNewRevision).Max(c => c.Revision) + 1);
            newComponentRevision.IsNewRevision = true;
            SelectedFirmware.Components.Add(newComponentRevision);
            SelectedComponent = newComponentRevision;

            ReviseComponentAction?.Invoke(newComponentRevision);
        }

        public event Action<ComponentInfoViewModel> ReviseComponentAction;

        private RelayCommand<ComponentInfoViewModel> _reviseComponentCommand;

        public RelayCommand<FirmwareBundle> CreateFirmwareCommand
        {
            get
            {
                // Always creates a patch version, but is enabled when major, minor or patch
                // creation is allowed. When only major or minor creation applies, GetNextVersion's
                // patch check returns version 0 and nothing is created.
                return _createFirmwareCommand ?? (_createFirmwareCommand = new RelayCommand<FirmwareBundle>(
                    (fvm) => { CreateNewFirmware(fvm, FirmwareVersionType.Patch); },
                    (fvm) => IsFirmwareCreateble(fvm)));
            }
        }

        private bool IsFirmwareCreateble(FirmwareBundle fvm)
        {
            // Reading these three properties also creates the commands. GetNextVersion needs
            // _createPatchFirmwareCommand to exist.
            return CreateMajorFirmwareCommand.CanExecute(fvm) || CreateMinorFirmwareCommand.CanExecute(fvm) || CreatePatchFirmwareCommand.CanExecute(fvm);
        }

        public ICommand CreateMajorFirmwareCommand
        {
            get
            {
                // Enabled when some firmware at the highest major number in Firmwares is
                // published. With 1.x firmwares and only an unpublished 2.0.0 at major 2, it stays
                // disabled until a 2.x firmware is published.
                return _createMajorFirmwareCommand ?? (_createMajorFirmwareCommand = new RelayCommand<FirmwareBundle>(fvm => { CreateNewFirmware(fvm, FirmwareVersionType.Major); },
                    fvm => fvm != null && Firmwares.Any(f => f.Major == Firmwares.Max(fm => fm.Major) && f.Published)));
            }
        }


        public ICommand CreateMinorFirmwareCommand
        {
            get
            {
                // Considers only firmwares that share the bundle's major, and is enabled when one
                // with the highest minor among them is published. For major 3, with 3.1.x
                // published and 3.2.0 unpublished, the highest minor is 2 and nothing there is
                // published, so it is disabled.
                return _createMinorFirmwareCommand ?? (_createMinorFirmwareCommand = new RelayCommand<FirmwareBundle>(fvm => { CreateNewFirmware(fvm, FirmwareVersionType.Minor); },
                    fvm => fvm != null && Firmwares.Any(f =>
                    {
                        if (f.Major == fvm.Firmware.Major)
                        {
                            if (f.Minor == Firmwares.Where(fw => fw.Major == fvm.Firmware.Major).Max(fm => fm.Minor))
                            {
                                return f.Published;
                            }
                        }

                        return false;
                    })));
            }
        }

        public ICommand CreatePatchFirmwareCommand
        {
            get
            {
                return _createPatchFirmwareCommand ?? (_createPatchFirmwareCommand = new RelayCommand<FirmwareBundle>(
                    fvm => { CreateNewFirmware(fvm, FirmwareVersionType.Patch); },
                    fvm =>
                    {
                        {
                            // Disabled when the highest patch in the bundle's major.minor line is
                            // held by an unpublished firmware. With 1.4.0 and 1.4.1 both published
                            // it is enabled, while an unpublished 1.4.2 disables it. A line with
                            // no firmwares at all also leaves it enabled.
                            return fvm != null && !Firmwares.Any(f =>
                            {
                                if (f.Major == fvm.Firmware.Major && f.Minor == fvm.Firmware.Minor)
                                {
                                    if (f.Patch == Firmwares.Where(fw => fw.Major == fvm.Firmware.Major && fw.Minor == fvm.Firmware.Minor).Max(fm => fm.Patch))
                                    {
                                        return !f.Published;
                                    }
                                }

                                return false;
                            });
                        }
                    }));
            }
        }

        public ICommand CreateBetaFirmwareCommand
        {
            get
            {
                // Requires a published firmware with exactly the bundle's major, minor and patch,
                // and a bundle release type other than Final.
                return _createBetaFirmwareCommand ?? (_createBetaFirmwareCommand = new RelayCommand<FirmwareBundle>(fvm => { CreateNewFirmware(fvm, FirmwareVersionType.Beta); },
                    fvm => fvm != null && Firmwares.Any(f => f.Major == fvm.Firmware.Major && f.Minor == fvm.Firmware.Minor && f.Patch == fvm.Firmware.Patch && f.Published)
                    && fvm.ReleaseType != ReleaseType.Final));
            }
        }
        
        public ICommand RemoveFirmwareCommand
        {
            get
            {
                return _removeFirmwareCommand ?? (_removeFirmwareCommand = new RelayCommand<FirmwareBundle>(fvm => { OnRemoveFirmware(fvm); },
                    fvm => fvm != null));
            }
        }

        public ICommand ExportFirmwareCommand
        {
            get
            {
                // Export takes two steps: this command raises ExportFirmwareEvent with the
                // selected bundle, and ExportFirmware does the work once a destination path is
                // supplied.
                return _exportFirmwareCommand ?? (_exportFirmwareCommand = new RelayCommand(OnExportSelectedFirmware, () => SelectedFirmwareBundle != null));
            }
        }

        public event Action<FirmwareBundle> ExportFirmwareEvent;

        public void OnExportSelectedFirmware()
        {
            if (ExportFirmwareEvent != null)
                ExportFirmwareEvent(SelectedFirmwareBundle);
        }

        /// <summary>
        /// Sets IsBusy around the export service call and clears it even when the export throws.
        /// Exceptions are not caught here, and CurrentProgressInfo keeps its last text.
        /// </summary>
        public void ExportFirmware(FirmwareBundle bundle, string destinationPath)
        {
            try
            {
                IsBusy = true;
                CurrentProgressInfo = "Exporting firmware bundle..";
                _firmwareExporterService.Export(bundle, destinationPath);
            }
            finally
            {
                 IsBusy = false;
            }
        }
        
        /// <summary>
        /// Only raises RemoveFirmwareEvent. RemoveFirmware performs the uninstall.
        /// </summary>
        public void OnRemoveFirmware(FirmwareBundle bundle)
        {
            if (RemoveFirmwareEvent != null)
                RemoveFirmwareEvent(bundle);
        }

        public event Action<FirmwareBundle> RemoveFirmwareEvent;

        public void RemoveFirmware(FirmwareBundle bundle)
        {
            try
            {
                IsBusy = true;
                CurrentProgressInfo = "Removing firmware bundle..";

                // Clears the selection first when it is the bundle being removed. This also clears
                // SelectedFirmware and the component list through the setters.
                if (SelectedFirmwareBundle == bundle)
                {
                    SelectedFirmwareBundle = null;
                }

                // Uninstalls the bundle, informs the firmware manager, and drops the Firmwares
                // entry that wraps the same Firmware instance. It then refreshes the bundle view
                // so the installed-only filter runs again.
                bundle.UnInstall();
                _firmwareManager.FirmwareUnInstalled(bundle);
                Firmwares.Remove(Firmwares.SingleOrDefault(fw => fw.firmware == bundle.Firmware));
                _firmwareSourceCollection.View.Refresh();
            }
            finally
            {
                IsBusy = false;
            }

        }

        public ICommand SaveFirmwareCommand
        {
            get
            {
                // Save is disabled while busy, without a selected firmware, or when the bundle's
                // firmware is published. It saves the bundle's Firmware model rather than the view
                // model.
                return _saveFirmwareCommand ?? (_saveFirmwareCommand = new RelayCommand(() => SaveFirmware(SelectedFirmwareBundle.Firmware), 
                    () => !(IsBusy || SelectedFirmware == null || SelectedFirmwareBundle.Firmware.Published)));
            }
        }

        public event Action SaveAndCloseButtonClicked;

        public ICommand SaveFirmwareAndCloseCommand
        {
            get
            {
                return _saveFirmwareAndCloseCommand ?? (_saveFirmwareAndCloseCommand = new RelayCommand(() => SaveSelectedFirmwareAndClose(), 
                    () => !IsBusy && SelectedFirmware != null && !SelectedFirmwareBundle.Firmware.Published));
            }
        }

        /// <summary>
        /// Saves with the same checks as SaveFirmwareCommand, then raises
        /// SaveAndCloseButtonClicked.
        /// </summary>
        public void SaveSelectedFirmwareAndClose()
        {
            SaveFirmware(SelectedFirmwareBundle.Firmware);
            SaveAndCloseButtonClicked?.Invoke();
        }

        public ICommand ResetFirmwareCommand
        {
            get
            {
                return _resetFirmwareCommand ?? (_resetFirmwareCommand = new RelayCommand(() => ResetSelectedFirmware(), 
                    () => !IsBusy && SelectedFirmwareBundle != null && SelectedFirmwareBundle.Firmware != null && !SelectedFirmwareBundle.Firmware.Published));
            }
        }

        /// <summary>
        /// Calls Load on the selected bundle with reload set, builds a new firmware view model from
        /// it, and rebuilds the static Firmwares collection from all installed bundles before
        /// selecting that view model. Edits held only in the previous view models are dropped, and
        /// the component selection is cleared.
        /// </summary>
        private void ResetSelectedFirmware()
        {
            try
            {
                IsBusy = true;
                CurrentProgressInfo = "Resetting firmware bundle..";

                SelectedFirmwareBundle.Load(reload: true);
                var vm = new FirmwareViewModel(SelectedFirmwareBundle.Firmware);
                Firmwares = CreateFirmwareCollection(_firmwareManager.FirmwareBundles.Where(f => f.Installed).Select(f => f.Firmware));
                SelectedFirmware = vm;
                SelectedComponent = null;
            }
            finally
            {
                IsBusy = false;
            }
        }

        public event Action CancelButtonClicked;

        public ICommand CancelCommand
        {
            get
            {
                return _cancelCommand ?? (_cancelCommand = new RelayCommand(() => Cancel(), () => !IsBusy));
            }
        }

        /// <summary>
        /// Resets only when a firmware is selected, then raises CancelButtonClicked in either case.
        /// </summary>
        public void Cancel()
        {
            if (SelectedFirmware != null)
                ResetSelectedFirmware();
            CancelButtonClicked?.Invoke();
        }

        /// <summary>
        /// Keeps the caller's busy state. When the caller is already busy, as
        /// PublishSelectedFirmware is, the previous progress text is restored and IsBusy is set
        /// back to true after saving. Otherwise IsBusy ends false.
        /// </summary>
        private void SaveFirmware(Firmware firmware)
        {
            bool wasBusy = IsBusy;
            string busyText = CurrentProgressInfo;
            try
            {
                IsBusy = true;
                CurrentProgressInfo = "Saving firmware...";
                _firmwareExporterService.SaveFirmware(firmware);
            }
            finally
            {
                IsBusy = false;
                if (wasBusy)
                {
                    CurrentProgressInfo = busyText;
                    IsBusy = wasBusy;
                }
            }
        }

        /// <summary>
        /// async void, so callers cannot await it. It loads the source bundle before reading its
        /// version, computes the next version, then creates, installs, registers and selects a new
        /// bundle and adds its view model to Firmwares.
        /// </summary>
        private async void CreateNewFirmware(FirmwareBundle fromBundle, FirmwareVersionType type)
        {
            try
            {
                IsBusy = true;
                CurrentProgressInfo = "creating local beta firmware bundle..";
                fromBundle.Load();

                SemVersion newVersion = GetNextVersion(fromBundle, type);

                // GetNextVersion returns version 0 when patch creation is not allowed. Returning
                // here still runs the finally block and clears IsBusy.
                if (newVersion == new SemVersion(0))
                    return;

                var newBundle = await _firmwareExporterService.CreateNewBundle(fromBundle, newVersion);
                await newBundle.Install();
                _firmwareManager.FirmwareInstalled(newBundle);

                // Refreshes the bundle view so the newly installed bundle passes the filter before
                // it is selected.
                _firmwareSourceCollection.View.Refresh();
                SelectedFirmwareBundle = newBundle;
                Firmwares.Add(new FirmwareViewModel(newBundle.Firmware));
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Starts from the source bundle's version, for example 2.3.1. Major gives the highest
        /// major plus one with zeros, so a highest major of 4 gives 5.0.0. Minor gives the highest
        /// minor within major 2 plus one: a maximum of 5 gives 2.6.0. Patch gives the highest patch
        /// in 2.3 plus one: a maximum of 4 gives 2.3.5. Beta has no case and returns 2.3.1
        /// unchanged.
        /// </summary>
        private SemVersion GetNextVersion(FirmwareBundle fromBundle, FirmwareVersionType type)
        {
            int major = fromBundle.Firmware.Major;
            int minor = fromBundle.Firmware.Minor;
            int patch = fromBundle.Firmware.Patch;

            switch (type)
            {
                case FirmwareVersionType.Major:
                    major = Firmwares.Max(f => f.Major) + 1;
                    minor = 0;
                    patch = 0;
                    break;

                case FirmwareVersionType.Minor:
                    minor = Firmwares.Where(f => f.Major == fromBundle.Firmware.Major).Max(f => f.Minor) + 1;
                    patch = 0;
                    break;

                case FirmwareVersionType.Patch:
                    // Reads the field directly, so the CreatePatchFirmwareCommand getter must have
                    // run first, as it does inside IsFirmwareCreateble.
                    if (!_createPatchFirmwareCommand.CanExecute(fromBundle))
                    {
                        return new SemVersion(0);
                    }
                    patch = Firmwares.Where(f => f.Major == fromBundle.Firmware.Major && f.Minor == fromBundle.Firmware.Minor).Max(f => f.Patch) + 1;
                    break;
            }
            return new SemVersion(major, minor, patch);
        }

        /// <summary>
        /// Puts the edited component in place of the selection. If it is still marked new but its
        /// Id already exists on another component in any firmware, it becomes a new revision
        /// numbered one past the highest such revision. For example, other components with Id 9 at
        /// revisions 1 and 3 give revision 4.
        /// </summary>
        public void SaveComponent(ComponentInfoViewModel civm)
        {
            ReplaceSelectedComponent(civm);

            if (Firmwares.SelectMany(f => f.Components).Any(c => c.Id == civm.Id && c != civm) && civm.IsNewComponent)
            {
                civm.IsNewComponent = false;
                civm.IsNewRevision = true;
                civm.Revision = Convert.ToByte(Firmwares.SelectMany(f => f.Components).Where(c => c.Id == civm.Id && c != civm).Max(c => c.Revision) + 1);
            }
        }

        
        public ICommand PublishBetaCommand
        {
            get
            {
                // Beta publishing needs an unpublished beta bundle in which every unit type has
                // binary file content.
                return _publishBetaCommand ?? (_publishBetaCommand = new RelayCommand(() => OnPublishSelectedFirmware(ReleaseType.Beta),
                    () => SelectedFirmwareBundle != null && SelectedFirmwareBundle.ReleaseType == ReleaseType.Beta && !SelectedFirmwareBundle.Published && SelectedFirmwareBundle.Firmware.UnitTypes.All(ut => ut.BinaryFileInfo.HasContent)));
            }
        }

        
        public ICommand PublishRcCommand
        {
            get
            {
                // RC needs a published beta and no other unpublished firmware that comes before
                // it: an x.0.0 with a lower major, a patch-0 firmware with the same major and a
                // lower minor, or the same major.minor at a patch not above this one. With 2.1.3
                // selected, an unpublished 2.1.1, 2.0.0 or 1.0.0 blocks it, while an unpublished
                // 2.0.4 does not.
                return _publishRcCommand ?? (_publishRcCommand = new RelayCommand(() => OnPublishSelectedFirmware(ReleaseType.Rc),
                    () => SelectedFirmwareBundle != null && SelectedFirmwareBundle.Published && SelectedFirmwareBundle.ReleaseType == ReleaseType.Beta && !Firmwares.Any(f =>
                    {
                        if (f != SelectedFirmware)
                        {
                            if (f.Patch == 0 && f.Minor == 0 && f.Major < SelectedFirmware.Major ||
                                f.Patch == 0 && f.Major == SelectedFirmware.Major && f.Minor < SelectedFirmware.Minor ||
                                f.Major == SelectedFirmware.Major && f.Minor == SelectedFirmware.Minor && f.Patch <= SelectedFirmware.Patch)
                            {
                                return !f.Published;
                            }
                        }

                        return false;
                    })));
            }
        }
        
        public ICommand PublishFinalReleaseCommand
        {
            get
            {
                // A final release requires a published bundle whose release type is currently Rc.
                return _publishFinalReleaseCommand ?? (_publishFinalReleaseCommand = new RelayCommand(() => OnPublishSelectedFirmware(ReleaseType.Final),
                    () => SelectedFirmwareBundle != null && SelectedFirmwareBundle.Published && SelectedFirmwareBundle.ReleaseType == ReleaseType.Rc));
            }
        }

        public ICommand PublishLocalReleaseCommand
        {
            get
            {
                // Local publishing needs an unpublished beta bundle with no other published
                // firmware of the same major, minor and patch.
                return _publishLocalReleaseCommand ?? (_publishLocalReleaseCommand = new RelayCommand(() => OnPublishSelectedFirmware(ReleaseType.Local),
                    () => SelectedFirmware != null && !SelectedFirmwareBundle.Published && SelectedFirmwareBundle.ReleaseType == ReleaseType.Beta && !Firmwares.Any(f => f != SelectedFirmware && f.Major == SelectedFirmware.Major && f.Minor == SelectedFirmware.Minor && f.Patch == SelectedFirmware.Patch && f.Published)));
            }
        }

        /// <summary>
        /// For Beta and Local, it first marks the firmware, its components and all channel groups
        /// as published, then saves. It then hands the bundle to the export service's Publish,
        /// installs and registers the returned bundle, adds its view model and clears the
        /// selection.
        /// </summary>
        public async Task PublishSelectedFirmware(ReleaseType releaseType)
        {
            try
            {
                IsBusy = true;
                CurrentProgressInfo = "publishing firmware bundle..";

                var bundleToPublish = SelectedFirmwareBundle;

                if (releaseType == ReleaseType.Beta || releaseType == ReleaseType.Local)
                {
                    bundleToPublish.Firmware.Published = true;
                    foreach (var component in bundleToPublish.Firmware.Components)
                    {
                        component.IsNewRevision = false;
                        component.IsNewComponent = false;
                    }

                    foreach (var channelGroup in bundleToPublish.Firmware.UnitTypes.SelectMany(x => x.ChannelGroups))
                    {
                        channelGroup.IsPublished = true;
                    }

                    SaveFirmware(bundleToPublish.Firmware);
                }

                var newBundle = await _firmwareExporterService.Publish(bundleToPublish, releaseType);

                // When the bundle itself still reports unpublished, the old bundle is uninstalled
                // and its view model removed, so only the published result stays listed.
                if (!bundleToPublish.Published)
                {
                    bundleToPublish.UnInstall();
                    _firmwareManager.FirmwareUnInstalled(bundleToPublish);
                    Firmwares.Remove(Firmwares.SingleOrDefault(fw => fw.firmware == bundleToPublish.Firmware));
                }

                await newBundle.Install();
                _firmwareManager.FirmwareInstalled(newBundle);

                _firmwareSourceCollection.View.Refresh();
                Firmwares.Add(new FirmwareViewModel(newBundle.Firmware));
                SelectedFirmwareBundle = null;
            }
            finally
            {
                IsBusy = false;
            }
        }

        public void OnPublishSelectedFirmware(ReleaseType releaseType)
        {
            PublishSelectedFirmwareEvent?.Invoke(releaseType);
        }

        public event Action<ReleaseType> PublishSelectedFirmwareEvent;

        private RelayCommand<FirmwareBundle> _createFirmwareCommand;
        private RelayCommand<FirmwareBundle> _createMajorFirmwareCommand;
        private RelayCommand<FirmwareBundle> _createMinorFirmwareCommand;
        private RelayCommand<FirmwareBundle> _createPatchFirmwareCommand;
        private RelayCommand<FirmwareBundle> _createBetaFirmwareCommand;
        private RelayCommand<FirmwareBundle> _removeFirmwareCommand;
        private RelayCommand _exportFirmwareCommand;
        private RelayCommand _saveFirmwareCommand;
        private RelayCommand _saveFirmwareAndCloseCommand;
        private RelayCommand _resetFirmwareCommand;
        private RelayCommand _cancelCommand;
        private RelayCommand _publishBetaCommand;
        private RelayCommand _publishRcCommand;
        private RelayCommand _publishFinalReleaseCommand;
        private RelayCommand _publishLocalReleaseCommand;

        #region Unit Types, Standard Units and UnitTypeGroups

        public ICommand AddUnitTypeCommand
        {
            get
            {
                return _addUnitTypeCommand ?? (_addUnitTypeCommand = new RelayCommand(() => AddUnitType(),
                    () => SelectedFirmware != null && !SelectedFirmware.Published));
            }
        }

        /// <summary>
        /// Builds a unit type for the selected firmware with default names from resources. Its Id
        /// is one past the highest existing Id, or 0 when there is none, so Ids 0, 1 and 4 give 5.
        /// It is added and selected, and CreateUnitType is raised with it and a clone.
        /// </summary>
        public void AddUnitType()
        {
            var UnitType = new UnitType(UnitTypeEditorRes.NewUnitTypeDefaultName,
                                        UnitTypeEditorRes.NewUnitTypeInComponentDefaultName, UnitTypeEditorRes.NewUnitTypeInComponentDefaultShortForm,
                                        UnitTypeEditorRes.NewUnitTypeOutComponentDefaultName, UnitTypeEditorRes.NewUnitTypeOutComponentDefaultShortForm,
                                        UnitTypeEditorRes.NewUnitTypeUnitComponentDefaultName, UnitTypeEditorRes.NewUnitTypeUnitComponentDefaultShortForm,
                                        SelectedFirmware.firmware)
            {
                // set up with the next valid ID
                Id = SelectedFirmware.UnitTypes.Any() ? (byte)(SelectedFirmware.UnitTypes.Max(ut => ut.Id) + 1) : (byte)0
            };

            var UnitTypeVm = new UnitTypeViewModel(UnitType, SelectedFirmware);
            SelectedFirmware.UnitTypes.Add(UnitTypeVm);

            UnitType.UnitComponent.Id = SelectedFirmware.GetNextComponentId();
            SelectedUnitType = UnitTypeVm;

            OnCreateUnitType(UnitTypeVm);
        }

        public ICommand SaveUnitTypeCommand
        {
            get
            {
                // Always enabled. Saving replaces the selected unit type with the argument at the
                // same position.
                return _saveUnitTypeCommand ?? (_saveUnitTypeCommand = new RelayCommand<UnitTypeViewModel>(utv => { SaveUnitType(utv); },
                    utv => true));
            }
        }

        public void SaveUnitType(UnitTypeViewModel utv)
        {
            ReplaceSelectedUnitType(utv);
        }

        public ICommand EditUnitTypeCommand
        {
            get
            {
                return _editUnitTypeCommand ?? (_editUnitTypeCommand = new RelayCommand(() => OnEditUnitType(),
                    () => SelectedFirmware != null && !SelectedFirmware.Published && SelectedUnitType != null));
            }
        }

        /// <summary>
        /// Passes the selected unit type and a Clone of it to the EditUnitType handlers, and does
        /// nothing when no handler is subscribed.
        /// </summary>
        public void OnEditUnitType()
        {
            if (EditUnitType != null)
                EditUnitType(SelectedUnitType, (UnitTypeViewModel)SelectedUnitType.Clone());
        }

        public event Action<UnitTypeViewModel, UnitTypeViewModel> EditUnitType;
        public event Action<UnitTypeViewModel> CopyUnitType;

        public ICommand CopyUnitTypeCommand
        {
            get
            {
                return _copyUnitTypeCommand ?? (_copyUnitTypeCommand = new RelayCommand(() => OnCopyUnitType(),
                    () => SelectedFirmware != null && !SelectedFirmware.Published && SelectedUnitType != null));
            }
        }

        /// <summary>
        /// The copy is built through CopyUnitTypeCommand only when a handler is subscribed. It is
        /// handed to CopyUnitType without being added to the firmware here.
        /// </summary>
        public void OnCopyUnitType()
        {
            if (CopyUnitType != null)
            {
                var unitTypeCopyVm = Command(new CopyUnitTypeCommand() { SourceUnitTypeVm = SelectedUnitType });
                CopyUnitType(unitTypeCopyVm);
            }
        }

        public ICommand RemoveUnitTypeCommand
        {
            get
            {
                return _removeUnitTypeCommand ?? (_removeUnitTypeCommand = new RelayCommand<UnitTypeViewModel>(utvm => { OnRemoveUnitType(utvm); },
                    utvm => SelectedFirmware != null && !SelectedFirmware.Published && utvm != null));
            }
        }

        public void OnRemoveUnitType(UnitTypeViewModel unitType)
        {
            if (RemoveUnitTypeEvent != null)
                RemoveUnitTypeEvent(unitType);
        }

        public event Action<UnitTypeViewModel> RemoveUnitTypeEvent;

        /// <summary>
        /// Removes the unit type from the selected firmware and clears the selection if it pointed
        /// at the removed unit type.
        /// </summary>
        public void RemoveUnitType(UnitTypeViewModel unitType)
        {
            SelectedFirmware.UnitTypes.Remove(unitType);
            if (SelectedUnitType == unitType)
                SelectedUnitType = null;
        }

        public ICommand RemoveStandardUnitCommand
        {
            get
            {
                return _removeStandardUnitCommand ?? (_removeStandardUnitCommand = new RelayCommand<StandardUnitViewModel>(suvm => { OnRemoveStandardUnitRequested(suvm); },
                    suvm => SelectedFirmware != null && !SelectedFirmware.Published && suvm != null));
            }
        }

        public event Action<StandardUnitViewModel> RemoveStandardUnitRequested;

        public void OnRemoveStandardUnitRequested(StandardUnitViewModel standardUnit)
        {
            if (RemoveStandardUnitRequested != null)
                RemoveStandardUnitRequested(standardUnit);
        }

        /// <summary>
        /// Removes the standard unit from the selected firmware and clears the selection if it was
        /// that unit.
        /// </summary>
        public void RemoveStandardUnit(StandardUnitViewModel suvm)
        {
            SelectedFirmware.StandardUnits.Remove(suvm);
            if (SelectedStandardUnit == suvm)
                SelectedStandardUnit = null;
        }

        public ICommand EditStandardUnitCommand
        {
            get
            {
                return _editStandardUnitCommand ?? (_editStandardUnitCommand = new RelayCommand<StandardUnitViewModel>(suvm => { OnEditStandardUnitRequested(suvm); },
                    suvm => SelectedFirmware != null && !SelectedFirmware.Published && suvm != null));
            }
        }

        public event Action<StandardUnitViewModel> EditStandardUnitRequested;

        public void OnEditStandardUnitRequested(StandardUnitViewModel o)
        {
            if (EditStandardUnitRequested != null)
                EditStandardUnitRequested(o);
        }

        /// <summary>
        /// Handlers receive the new unit type and a Clone of it.
        /// </summary>
        public void OnCreateUnitType(UnitTypeViewModel unitType)
        {
            if (CreateUnitType != null)
                CreateUnitType(unitType, (UnitTypeViewModel)unitType.Clone());
        }

        public event Action<UnitTypeViewModel, UnitTypeViewModel> CreateUnitType;

        /// <summary>
        /// Swaps in the new component at the selected component's position, so the list order is
        /// kept. The selection must be in the list; otherwise IndexOf returns -1 and Insert throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void ReplaceSelectedComponent(ComponentInfoViewModel newComponent)
        {
            var componentIndex = SelectedFirmware.Components.IndexOf(SelectedComponent);
            SelectedFirmware.Components.Remove(SelectedComponent);
            SelectedFirmware.Components.Insert(componentIndex, newComponent);
            SelectedComponent = newComponent;
        }

        public ProjectViewModel Project { get; set;}

        /// <summary>
        /// Performs the same position-preserving swap for unit types, with the same requirement
        /// that the selection is in the list.
        /// </summary>
        public void ReplaceSelectedUnitType(UnitTypeViewModel newUnitType)
        {
            var componentIndex = SelectedFirmware.UnitTypes.IndexOf(SelectedUnitType);
            SelectedFirmware.UnitTypes.Remove(SelectedUnitType);
            SelectedFirmware.UnitTypes.Insert(componentIndex, newUnitType);
            SelectedUnitType = newUnitType;
        }

        /// <summary>
        /// Adds and selects an already prepared view model, without assigning an Id or raising
        /// CreateUnitType.
        /// </summary>
        public void AddUnitType(UnitTypeViewModel newUnitType)
        {
            SelectedFirmware.UnitTypes.Add(newUnitType);
            SelectedUnitType = newUnitType;
        }

        /// <summary>
        /// Performs the same position-preserving swap for unit type groups. Index values are not
        /// renumbered, because the position does not change.
        /// </summary>
        public void ReplaceSelectedUnitTypeGroup(UnitTypeGroupViewModel newUnitTypeGroup)
        {
            var componentIndex = SelectedFirmware.UnitTypeGroups.IndexOf(SelectedUnitTypeGroup);
            SelectedFirmware.UnitTypeGroups.Remove(SelectedUnitTypeGroup);
            SelectedFirmware.UnitTypeGroups.Insert(componentIndex, newUnitTypeGroup);
            SelectedUnitTypeGroup = newUnitTypeGroup;
        }

        public ICommand AddUnitTypeGroupCommand
        {
            get
            {
                return _addUnitTypeGroupCommand ?? (_addUnitTypeGroupCommand = new RelayCommand(() => AddUnitTypeGroup(),
                    () => SelectedFirmware != null && !SelectedFirmware.Published));
            }
        }

        /// <summary>
        /// Group Ids start at 1 rather than 0, so with groups 1 and 3 the next Id is 4. Index
        /// values are renumbered after adding, which gives the new group the last position.
        /// </summary>
        public void AddUnitTypeGroup()
        {
            var unitTypeGroup = new UnitTypeGroup
            {
                // set up with the next valid ID
                Id = SelectedFirmware.UnitTypeGroups.Any() ? (ushort)(SelectedFirmware.UnitTypeGroups.Max(ut => ut.Id) + 1) : (ushort)1
            };

            var unitTypeGroupVm = new UnitTypeGroupViewModel(unitTypeGroup);
            SelectedFirmware.UnitTypeGroups.Add(unitTypeGroupVm);

            UpdateUnitTypeGroupIndex();

            SelectedUnitTypeGroup = unitTypeGroupVm;

            OnCreateUnitTypeGroup(unitTypeGroupVm);
        }

        public event Action<UnitTypeGroupViewModel, UnitTypeGroupViewModel> CreateUnitTypeGroup;

        public void OnCreateUnitTypeGroup(UnitTypeGroupViewModel unitTypeGroup)
        {
            CreateUnitTypeGroup?.Invoke(unitTypeGroup, (UnitTypeGroupViewModel)unitTypeGroup.Clone());
        }

        public ICommand RemoveUnitTypeGroupCommand
        {
            get
            {
                return _removeUnitTypeGroupCommand ?? (_removeUnitTypeGroupCommand = new RelayCommand<UnitTypeGroupViewModel>(ci => { OnRemoveUnitTypeGroup(ci); },
                    ci => ci != null && SelectedFirmware != null && !SelectedFirmware.Published));
            }
        }

        public void OnRemoveUnitTypeGroup(UnitTypeGroupViewModel unitTypeGroup)
        {
            RemoveUnitTypeGroupEvent?.Invoke(unitTypeGroup);
        }
        
        public event Action<UnitTypeGroupViewModel> RemoveUnitTypeGroupEvent;

        /// <summary>
        /// Renumbers the remaining groups so Index stays contiguous from 0, then clears the
        /// selection if it was the removed group.
        /// </summary>
        public void RemoveUnitTypeGroup(UnitTypeGroupViewModel unitTypeGroup)
        {
            SelectedFirmware.UnitTypeGroups.Remove(unitTypeGroup);

            UpdateUnitTypeGroupIndex();

            if (SelectedUnitTypeGroup == unitTypeGroup)
                SelectedUnitTypeGroup = null;
        }

        public ICommand EditUnitTypeGroupCommand
        {
            get
            {
                return _editUnitTypeGroupCommand ?? (_editUnitTypeGroupCommand = new RelayCommand(() => OnEditUnitTypeGroup(),
                    () => SelectedFirmware != null && !SelectedFirmware.Published && SelectedUnitTypeGroup != null));
            }
        }

        public void OnEditUnitTypeGroup()
        {
            EditUnitTypeGroup?.Invoke(SelectedUnitTypeGroup, (UnitTypeGroupViewModel)SelectedUnitTypeGroup.Clone());
        }

        public event Action<UnitTypeGroupViewModel, UnitTypeGroupViewModel> EditUnitTypeGroup;

        public ICommand MoveDownUnitTypeGroupCommand
        {
            get
            {
                // Move down is disabled for the last group and move up for the first, which keeps
                // MoveUnitTypeGroup inside the list for groups taken from it.
                return _moveDownUnitTypeGroupCommand ?? (_moveDownUnitTypeGroupCommand = new RelayCommand<UnitTypeGroupViewModel>(MoveDownUnitTypeGroup,
                    editor => SelectedFirmware != null && !SelectedFirmware.Published && SelectedFirmware.UnitTypeGroups.Any() && SelectedFirmware.UnitTypeGroups.Last() != editor));
            }
        }

        public ICommand MoveUpUnitTypeGroupCommand
        {
            get
            {
                return _moveUpUnitTypeGroupCommand ?? (_moveUpUnitTypeGroupCommand = new RelayCommand<UnitTypeGroupViewModel>(MoveUpUnitTypeGroup,
                    editor => SelectedFirmware != null && !SelectedFirmware.Published && SelectedFirmware.UnitTypeGroups.Any() && SelectedFirmware.UnitTypeGroups.First() != editor));
            }
        }

        private void MoveDownUnitTypeGroup(UnitTypeGroupViewModel unitTypeGroup)
        {
            MoveUnitTypeGroup(unitTypeGroup, 1);
        }

        private void MoveUpUnitTypeGroup(UnitTypeGroupViewModel unitTypeGroup)
        {
            MoveUnitTypeGroup(unitTypeGroup, -1);
        }

        /// <summary>
        /// Removes the group and reinserts it at currentIndex + steps, then renumbers. With [A, B,
        /// C], moving B down by 1 removes it at index 1 and inserts it at 2, giving [A, C, B] with
        /// Index 0, 1 and 2.
        /// </summary>
        public void MoveUnitTypeGroup(UnitTypeGroupViewModel unitTypeGroup, int steps)
        {
            var currentIndex = SelectedFirmware.UnitTypeGroups.IndexOf(unitTypeGroup);
            var newIndex = currentIndex + steps;

            SelectedFirmware.UnitTypeGroups.RemoveAt(currentIndex);
            SelectedFirmware.UnitTypeGroups.Insert(newIndex, unitTypeGroup);

            UpdateUnitTypeGroupIndex();
        }

        /// <summary>
        /// Writes each group's position in SelectedFirmware.UnitTypeGroups to its Index, starting
        /// at 0.
        /// </summary>
        private void UpdateUnitTypeGroupIndex()
        {
            ushort i = 0;
            foreach (var unitTypeGroup in SelectedFirmware.UnitTypeGroups)
            {
                unitTypeGroup.Index = i++;
            }
        }

        #endregion

        /// <summary>
        /// Every installed bundle is loaded before Firmwares is built, because the collection wraps
        /// each bundle's Firmware.
        /// </summary>
        private void InitFirmwares()
        {
            _firmwareSourceCollection = new CollectionViewSource { Source = _firmwareManager.FirmwareBundles };
            _firmwareSourceCollection.Filter += FirmwareSourceCollection_Filter;
            _firmwareSourceCollection.SortDescriptions.Add(new SortDescription("Description", ListSortDirection.Descending));

            foreach (var firmwareBundle in _firmwareManager.FirmwareBundles.Where(x => x.Installed))
            {
                firmwareBundle.Load();
            }
            Firmwares = CreateFirmwareCollection(_firmwareManager.FirmwareBundles.Where(f => f.Installed).Select(f => f.Firmware));
        }

        private void FirmwareSourceCollection_Filter(object sender, FilterEventArgs e)
        {
            // Accepts installed bundles only.
            e.Accepted = IsFilterMatch(e.Item as Services.FirmwareBundle);
        }

        private static bool IsFilterMatch(Services.FirmwareBundle firmwareBundle)
        {
            return firmwareBundle.Installed;
        }

        private static ViewModelCollectionProxy<FirmwareViewModel, Firmware> CreateFirmwareCollection(IEnumerable<Firmware> firmwares)
        {
            // Wraps a list copy of the firmwares. The two lambdas map a view model back to its
            // Firmware and create a view model for a given Firmware.
            return new ViewModelCollectionProxy<FirmwareViewModel, Firmware>(firmwares.ToList(), (vm) => vm.firmware, (f) => new FirmwareViewModel(f));
        }

        private RelayCommand _addUnitTypeCommand;
        private RelayCommand<UnitTypeViewModel> _saveUnitTypeCommand;
        private RelayCommand _editUnitTypeCommand;
        private RelayCommand _copyUnitTypeCommand;
        private RelayCommand<UnitTypeViewModel> _removeUnitTypeCommand;
        private RelayCommand<StandardUnitViewModel> _removeStandardUnitCommand;
        private RelayCommand<StandardUnitViewModel> _editStandardUnitCommand;
        private RelayCommand _addUnitTypeGroupCommand;
        private RelayCommand<UnitTypeGroupViewModel> _removeUnitTypeGroupCommand;
        private RelayCommand _editUnitTypeGroupCommand;
        private RelayCommand<UnitTypeGroupViewModel> _moveDownUnitTypeGroupCommand;
        private RelayCommand<UnitTypeGroupViewModel> _moveUpUnitTypeGroupCommand;

        /// <summary>
        /// Selects how GetNextVersion bumps the source version. Beta has no case there.
        /// </summary>
        private enum FirmwareVersionType
        {
            Major = 1,
            Minor = 2,
            Patch = 3,
            Beta = 4
        }
    }
}
