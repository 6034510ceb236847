/*
 * Wraps a firmware model for editing. Its scalar fields are exposed as change-notifying
 * properties, and its child lists as view-model collection proxies built once in the constructor.
 * Setters write through to the model and notify only when the value differs. Helper methods derive
 * a default component name and the next free component id from the proxied collections. Comparison
 * delegates to the model's own ordering.
 */
using System;
using System.Linq;
using EvveTra.Studio.Model;
using EvveTra.Studio.ViewModels.Resources;
using Semver;

namespace EvveTra.Studio.ViewModels
{
    public class FirmwareViewModel : ViewModelBase, IComparable<FirmwareViewModel>, IComparable
    {
        /// <summary>
        /// The field is null for instances made with the parameterless constructor. On those, every
        /// model property and CompareTo throws, and the collection properties stay null.
        /// </summary>
        internal Firmware firmware;

        public FirmwareViewModel()
        {
        }

        public FirmwareViewModel(Firmware firmware)
        {
            {
                this.firmware = firmware;
                // Each proxy takes the wrapped model list, a selector from view model back to
                // model, and a factory that creates a view model for each model item.
                ComponentGroups = new ViewModelCollectionProxy<ComponentInfoGroupViewModel, ComponentInfoGroup>(this.firmware.ComponentGroups,
                    cigvm => cigvm.Model,
                    cig => new ComponentInfoGroupViewModel(cig));
                // ComponentGroups must be built before Components because component view models
                // resolve their group through this lookup. The dictionary is a snapshot taken at
                // construction, so a group not present then makes the lookup throw
                // KeyNotFoundException, and a group model that appears twice makes ToDictionary
                // throw.
                var componentGroupLookup = ComponentGroups.ToDictionary(cgvm => cgvm.Model);
                Func<ComponentInfoGroup, ComponentInfoGroupViewModel> getComponentGroupVm = (cg) => componentGroupLookup[cg];
                Components = new ViewModelCollectionProxy<ComponentInfoViewModel, ComponentInfo>(this.firmware.Components,
                    civm => civm.ComponentInfo,
                    ci => new ComponentInfoViewModel(ci, this, getComponentGroupVm));
                UnitTypes = new ViewModelCollectionProxy<UnitTypeViewModel, UnitType>(this.firmware.UnitTypes,
                    utvm => utvm.Model,
                    ut => new UnitTypeViewModel(ut, this));
                StandardUnits = new ViewModelCollectionProxy<StandardUnitViewModel, StandardUnit>(this.firmware.StandardUnits,
                    suvm => suvm.Model,
                    su => new StandardUnitViewModel(su));
                UnitTypeGroups = new ViewModelCollectionProxy<UnitTypeGroupViewModel, UnitTypeGroup>(this.firmware.UnitTypeGroups,
                    utgvm => utgvm.Model,
                    utg => new UnitTypeGroupViewModel(utg));
            }
        }

        internal string GetNewComponentName()
        {
            var newComponentDefaultName = ComponentEditorRes.NewComponentName;
            // The count is by name prefix. Example: if the default name is N and two components
            // already start with N, the result is "N (3)".
            return $"{newComponentDefaultName} ({Components.Count(c => c.Name.StartsWith(newComponentDefaultName)) + 1})";
        }

        public uint GetNextComponentId()
        {
            // Ids are gathered from components and from the components referenced by unit types'
            // channel groups and unit components, so the result is above all of them. Example: ids
            // {0, 4, 9} give 10, and no ids give 0. In the default unchecked context, a maximum of
            // uint.MaxValue wraps the result to 0.
            var ids = new System.Collections.Generic.List<uint>();
            ids.AddRange(Components.Select(c => c.Id));
            if (UnitTypes.Any())
            {
                ids.AddRange(UnitTypes.SelectMany(ut => ut.Model.ChannelGroups)
                    .Select(cg => cg.InChannel.Component.Id));
                ids.AddRange(UnitTypes.SelectMany(ut => ut.Model.ChannelGroups)
                    .Select(cg => cg.OutChannel.Component.Id));
                ids.AddRange(UnitTypes.Select(ut => ut.UnitComponent.Id));
            }

            if (!ids.Any())
            {
                return 0;
            }

            return ids.Max() + 1;
        }

        #region ModelProperties

        public string Version
        {
            get { return firmware.Version; }
            set
            {
                if (firmware.Version == value) return;
                firmware.Version = value;
                RaisePropertyChanged("Version");
            }
        }

        public string OriginatesFromVersion
        {
            get {
                // Only versions that sort above 0.0.0 are shown. A zero version displays
                // "unknown".
                return firmware.OriginatesFromVersion.CompareSortOrderTo(new SemVersion(0)) > 0
                    ? firmware.OriginatesFromVersion.ToString()
                    : "unknown";
            }
        }

        public int FileFormatVersion
        {
            get { return (int)firmware.FormatVersion.Major; }
            set
            {
                if (firmware.FormatVersion.Major == value) return;
                // The model's format version is replaced by a copy with only the major part
                // changed, keeping the other parts.
                firmware.FormatVersion = firmware.FormatVersion.WithMajor(value);
                RaisePropertyChanged("FileFormatVersion");
            }
        }

        public string VersionDescription
        {
            get { return firmware.VersionDescription; }
            set
            {
                if (firmware.VersionDescription == value) return;
                firmware.VersionDescription = value;
                RaisePropertyChanged("VersionDescription");
            }
        }

        public int Major
        {
            get { return firmware.Major; }
            set
            {
                if (firmware.Major == value) { return; }

                firmware.Major = value;
                RaisePropertyChanged("Major");
            }
        }

        public int Minor
        {
            get { return firmware.Minor; }
            set
            {
                if (firmware.Minor == value) { return; }

                firmware.Minor = value;
                RaisePropertyChanged("Minor");
            }
        }

        public int Patch
        {
            get { return firmware.Patch; }
            set
            {
                if (firmware.Patch == value) { return; }

                firmware.Patch = value;
                RaisePropertyChanged("Patch");
            }
        }

        public bool Published
        {
            get { return firmware.Published; }
            set
            {
                if (firmware.Published == value) { return; }

                firmware.Published = value;
                // PublicationDate is re-announced so bindings read the model's date again after
                // the publication state changes. This setter writes no date itself.
                RaisePropertyChanged("Published");
                RaisePropertyChanged("PublicationDate");
            }
        }

        public string PublicationDate
        {
            get
            {
                if (!firmware.PublicationDate.HasValue)
                {
                    // A missing date displays as "-".
                    return "-";
                }

                // In a custom DateTime format, ':' is the current culture's time separator, so the
                // output can vary with culture.
                return firmware.PublicationDate.Value.ToString("yyyy-MM-dd HH:mm");
            }
        }

        public string Created
        {
            get
            {
                if (!firmware.Created.HasValue)
                {
                    return "-";
                }

                return firmware.Created.Value.ToString("yyyy-MM-dd HH:mm");
            }
        }

        public string LastUpdatedString
        {
            get { return firmware.LastUpdated.ToString("yyyy-MM-dd HH:mm"); }
        }

        public DateTime LastUpdated
        {
            get { return firmware.LastUpdated; }
            set
            {
                if (firmware.LastUpdated == value) return;

                firmware.LastUpdated = value;
                RaisePropertyChanged("LastUpdated");
                // LastUpdatedString is derived from the same value, so both names are notified.
                RaisePropertyChanged("LastUpdatedString");
            }
        }

        public ViewModelCollectionProxy<ComponentInfoViewModel, ComponentInfo> Components { get; private set; }
        public ViewModelCollectionProxy<UnitTypeViewModel, UnitType> UnitTypes { get; private set; }

        public ViewModelCollectionProxy<StandardUnitViewModel, StandardUnit> StandardUnits { get; set; }
        public ViewModelCollectionProxy<ComponentInfoGroupViewModel, ComponentInfoGroup> ComponentGroups { get; private set; }
        public ViewModelCollectionProxy<UnitTypeGroupViewModel, UnitTypeGroup> UnitTypeGroups { get; set; }

        #endregion ModelProperties

        #region IComparable implementation

        public int CompareTo(FirmwareViewModel other)
        {
            // A null argument throws when other.firmware is read.
            return firmware.CompareTo(other.firmware);
        }

        public int CompareTo(object obj)
        {
            // An argument that is not a FirmwareViewModel becomes null through the as cast, and
            // the typed overload then throws.
            return CompareTo(obj as FirmwareViewModel);
        }
        #endregion
    }
}
