/*
 * Wraps a BinaryFileInfo model for editing, with most properties passing straight through to it.
 * Changes to Version, Size or the unit type's name rebuild the file name as the unit type name,
 * with spaces turned into underscores, followed by ".<version>.bin". A Version change reaches the
 * view model's own PropertyChanged handler, which also rebuilds PossibleUpgradeableVersions. That
 * list has one entry per minor version from 1.0 up to, but not including, the parsed version, and
 * each entry is kept in sync with the model's UpgradeableVersions. At construction only versions
 * already in the model's list are marked; after a later version edit every earlier version is
 * marked and added.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq.Expressions;
using System;
using EvveTra.Studio.Infrastructure;
using EvveTra.Studio.Model;
using EvveTra.Windows.Core;

namespace EvveTra.Studio.ViewModels
{
    public class BinaryFileInfoViewModel : InfrastructureViewModel
    {
        public BinaryFileInfo BinaryFileInfo { get; protected set; }

        private readonly IDisposable _observerHandle; // Needed to keep the observer alive
        /// <summary>
        /// Creates the list and hooks the self-subscription, but leaves BinaryFileInfo and UnitType
        /// for the caller to set, as the mock subclass does.
        /// </summary>
        protected BinaryFileInfoViewModel()
        {
            PossibleUpgradeableVersions = new ObservableCollection<BinaryFileUpgradeabilityViewModel>();

            PropertyChanged += OnPropertyChanged;
        }

        /// <summary>
        /// If Version does not parse as a System.Version (for example null or "1"), the list of
        /// possible upgradeable versions is left as it is.
        /// </summary>
        public BinaryFileInfoViewModel(BinaryFileInfo binaryFileInfo, UnitTypeViewModel unitType)
            : this()
        {
            // BinaryFileInfo must be set before the calls below, because both read through it, and
            // UnitType must be set before SetBinaryFileName reads its Name.
            BinaryFileInfo = binaryFileInfo;
            UnitType = unitType;

            // With false, an entry is marked only if the model already lists that version.
            // Versions it does not list are removed, which changes nothing here.
            ReloadPossibleUpgradeableVersions(false);

            SetBinaryFileName();

            // Rebuilds the file name whenever the unit type's Name changes.
            _observerHandle = PropertyObserverConfiguration<UnitTypeViewModel>
                .Create(UnitType)
                .RegisterHandler(ut => ut.Name, (UnitTypeViewModel ut) => { SetBinaryFileName(); })
                .BuildObserver();
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(Version):
                    HandleChangedVersion();

                    break;
            }
        }

        private void HandleChangedVersion()
        {
            SetBinaryFileName();

            ReloadPossibleUpgradeableVersions(true);
        }

        private void ReloadPossibleUpgradeableVersions(bool markAllVersionsAsUpgradeable)
        {
            // global::System.Version is spelled out because, inside this class, a bare Version in
            // an expression means the string property.
            if (!global::System.Version.TryParse(this.Version, out var maxVersion))
            {
                return;
            }
            var currentVersion = new Version("1.0");

            PossibleUpgradeableVersions.Clear();
            // For example, a maxVersion of 1.3 yields 1.0, 1.1 and 1.2, and 1.3 itself is
            // excluded.
            while (currentVersion < maxVersion)
            {
                var currentVersionString = currentVersion.ToString(2);
                // ToString(2) gives "major.minor", the same form the model list is checked
                // against.
                var isUpgradeable = markAllVersionsAsUpgradeable || this.BinaryFileInfo.UpgradeableVersions.Contains(currentVersionString);

                PossibleUpgradeableVersions.Add(new BinaryFileUpgradeabilityViewModel(currentVersionString, isUpgradeable));

                // Keeps the model list in step with the entry: marked versions are added once, and
                // unmarked ones are removed.
                if (isUpgradeable)
                {
                    AddUpgradeableVersion(currentVersionString);
                }
                else
                {
                    RemoveUpgradeableVersion(currentVersionString);
                }

                currentVersion = IncrementMinor(currentVersion);
            }
        }

        /// <summary>
        /// Carries the minor part into the major part at the threshold. With the default of 100,
        /// 1.5 becomes 1.6 and 1.99 becomes 2.0.
        /// </summary>
        private static Version IncrementMinor(Version currentVersion, int majorMinorThreshold = 100)
        {
            var majorVersion = currentVersion.Major;
            var minorVersion = currentVersion.Minor;

            minorVersion++;
            if (minorVersion >= majorMinorThreshold)
            {
                minorVersion = 0;
                majorVersion++;
            }

            return new Version(majorVersion, minorVersion);
        }

        private void SetBinaryFileName()
        {
            // Requires UnitType and its Name to be non-null.
            var prefix = UnitType.Name.Replace(' ', '_');
            this.Name = $"{prefix}.{this.Version}.bin";
        }

        public void AddUpgradeableVersion(string version)
        {
            if (!BinaryFileInfo.UpgradeableVersions.Contains(version))
            {
                BinaryFileInfo.UpgradeableVersions.Add(version);
            }
        }

        public void RemoveUpgradeableVersion(string version)
        {
            BinaryFileInfo.UpgradeableVersions.Remove(version);
        }

        public UnitTypeViewModel UnitType { get; set; }

        public string Name
        {
            // While the file is marked for deletion, the getter shows "N/A" whatever name is
            // stored.
            get => IsMarkedForDeletion ? "N/A" : BinaryFileInfo.Name;

            set
            {
                // Without content, the stored name is forced to "N/A" and the change is raised
                // whatever value was passed in.
                if (!HasContent)
                {
                    BinaryFileInfo.Name = "N/A";
                }
                else if (BinaryFileInfo.Name != value)
                {
                    // OldName records the first real name before any rename. It is kept once set
                    // and is never taken from the "N/A" placeholder.
                    if (string.IsNullOrEmpty(this.OldName) && BinaryFileInfo.Name != "N/A")
                    {
                        this.OldName = BinaryFileInfo.Name;
                    }
                    BinaryFileInfo.Name = value;
                }
                else
                {
                    return;
                }
                RaisePropertyChanged(() => this.Name);
            }
        }

        public string? OldName
        {
            get => BinaryFileInfo.OldName;
            set => BinaryFileInfo.OldName = value;
        }

        public string? Version
        {
            get => BinaryFileInfo.Version;

            set
            {
                if (BinaryFileInfo.Version != value)
                {
                    BinaryFileInfo.Version = value;

                    RaisePropertyChanged(() => this.Version);
                }
            }
        }

        public string? Description
        {
            get => BinaryFileInfo.Description;
            set
            {
                if (BinaryFileInfo.Description != value)
                {
                    BinaryFileInfo.Description = value;

                    RaisePropertyChanged(() => this.Description);
                }
            }
        }

        public bool HasContent => BinaryFileInfo.HasContent;

        public byte[]? Data
        {
            get
            {
                return BinaryFileInfo.Data;
            }

            set
            {
                BinaryFileInfo.Data = value;
            }
        }

        public int? Size
        {
            get => BinaryFileInfo.Size;

            set
            {
                if (BinaryFileInfo.Size == value)
                {
                    return;
                }

                BinaryFileInfo.Size = value;

                // Clearing Size to null leaves the name alone, while any non-null size rebuilds
                // it. SizeString, HasContent and Name are raised as well, because they are derived
                // from the same model state.
                if(value != null)
                {
                    SetBinaryFileName();
                }

                RaisePropertyChanged(() => this.Size);
                RaisePropertyChanged(() => this.SizeString);
                RaisePropertyChanged(() => this.HasContent);
                RaisePropertyChanged(() => this.Name);
            }
        }

        public string SizeString
        {
            get
            {
                if(Size == null)
                {
                    return "N/A";
                }

                // Dividing by 1024.0 keeps the division in floating point. For example, 2048
                // displays as "2048 B (2.00 KB)".
                return $"{Size} B ({Size/1024.0:F2} KB)";
            }
        }

        public bool IsMarkedForDeletion
        {
            get => BinaryFileInfo.IsMarkedForDeletion;
            set => BinaryFileInfo.IsMarkedForDeletion = value;
        }

        public bool HasNewContent
        {
            get => BinaryFileInfo.HasNewContent;
            set => BinaryFileInfo.HasNewContent = value;
        }

        public ObservableCollection<BinaryFileUpgradeabilityViewModel> PossibleUpgradeableVersions { get; set; }
    }

    /// <summary>
    /// Design-time data built through the protected constructor, so no unit-type name observer is
    /// registered. UnitType is set before Version, because setting Version raises PropertyChanged
    /// and runs HandleChangedVersion. That call rebuilds the name and lists 1.0 through 1.14, all
    /// 15 entries marked upgradeable.
    /// </summary>
    public class MockBinaryFileInfoViewModel : BinaryFileInfoViewModel
    {
        public MockBinaryFileInfoViewModel()
        {
            BinaryFileInfo = new BinaryFileInfo();
            UnitType = new UnitTypeViewModel()
            {
                Model = new UnitType()
                {
                    Name = "Enhetstypen"
                },

            };
            Version = "1.15";
        }
    }
}
