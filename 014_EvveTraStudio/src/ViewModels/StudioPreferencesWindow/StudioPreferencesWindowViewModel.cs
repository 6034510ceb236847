/*
 * Backs the preferences window. It builds the environment and connection categories over one
 * Settings instance and relays their events upward. Folder requests go to OpenFolderBrowserCalled,
 * changed flags set SettingsChanged, and cannot-use warnings are kept only if more severe than the
 * one held. Saving raises any pending warning once through CantUseSettingUntilSet, resets it, and
 * then asks each category to save. Closing, with or without saving, raises CloseWindowCalled with
 * SettingsChanged.
 */
using EvveTra.Studio.Properties;
using EvveTra.Windows.Core.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace EvveTra.Studio.ViewModels.StudioPreferencesWindow
{
    // Viewmodel for the studio preferences window. Only contains commands and collections of category sub-viewmodels that relay commands and data bindings.
    public class StudioPreferencesWindowViewModel : ViewModelBase
    {
        public event OpenFolderBrowserCommandCalledEventHandler OpenFolderBrowserCalled;
        public event CantUseSettingUntilEventHandler CantUseSettingUntilSet;
        private StudioPreferencesBaseViewModel selectedCategory;
        private RelayCommand savePrefsCommand;
        private RelayCommand savePrefsAndCloseCommand;
        private CantUseSettingEventArgs cantUseSettingEventArgsSet = new(CantUseSettingSeverity.None, "");
        private RelayCommand closeWindowCommand;

        public StudioPreferencesWindowViewModel()
        {

            Settings = new();
            SettingsChanged = false;
            CategoryList = new List<StudioPreferencesBaseViewModel>();

            // Both categories are given the same Settings instance that the window exposes.
            StudioPreferencesEnvironmentViewModel studioPreferencesEnvironmentSubViewModel = new(Settings);

            // Only the environment category is wired to request a folder browser.
            studioPreferencesEnvironmentSubViewModel.OpenFolderCalled += OpenFolderBrowser;
            studioPreferencesEnvironmentSubViewModel.ChangeCantUseSettingEvent += ChangeCantUseSettingProperty;
            studioPreferencesEnvironmentSubViewModel.SetSettingChangedEvent += SetSettingChangedProperty;

            StudioPreferencesConnectionViewModel studioPreferencesConnectionViewModel = new(Settings);
            studioPreferencesConnectionViewModel.ChangeCantUseSettingEvent += ChangeCantUseSettingProperty;
            studioPreferencesConnectionViewModel.SetSettingChangedEvent += SetSettingChangedProperty;
            // Add Category objects to CategoryList
            CategoryList.Add(studioPreferencesEnvironmentSubViewModel);
            CategoryList.Add(studioPreferencesConnectionViewModel);

            // Select the default Category
            SelectedCategory = CategoryList.First();
        }

        public List<StudioPreferencesBaseViewModel> CategoryList { get; set; }

        public Settings Settings { get; set; }

        public bool CanSave { get; set; }

        public StudioPreferencesBaseViewModel SelectedCategory
        {
            get => selectedCategory;
            set
            {
                if (selectedCategory == value) return;
                selectedCategory = value;
                RaisePropertyChanged(nameof(SelectedCategory));
            }
        }
        public CantUseSettingEventArgs CantUseSettingEventArgsSet
        {
            get => cantUseSettingEventArgsSet;
            set
            {
                // If new warning is of higher severity (Which by definition means the enum index will be higher) then update the local variable
                if (value.CantUseSettingSeverity > cantUseSettingEventArgsSet.CantUseSettingSeverity)
                    cantUseSettingEventArgsSet = value;
            }
        }

        public bool SettingsChanged { get; set; }

        /// <summary>
        /// Commands are created on first read and can always execute.
        /// </summary>
        public ICommand SavePrefsCommand => savePrefsCommand ??= new RelayCommand(() => SavePrefs(), () => true);

        public void SavePrefs()
        {
            SavePreferences();
        }

        public ICommand SavePrefsAndCloseCommand => savePrefsAndCloseCommand ??= new RelayCommand(() => SavePrefsAndClose(), () => true);
        public event Action<bool> CloseWindowCalled;

        public void SavePrefsAndClose()
        {
            SavePreferences();
            // Requires a CloseWindowCalled subscriber; invoking it with none throws a
            // NullReferenceException.
            CloseWindowCalled(SettingsChanged);
        }
        public ICommand CloseWindowCommand => closeWindowCommand ??= new RelayCommand(() => CloseWindow(), () => true);

        public void CloseWindow()
        {
            CloseWindowCalled(SettingsChanged);
        }

        public void SavePreferences()
        {
            // Iterate through all categories
            foreach (var category in CategoryList)
            {
                // Checked for every category, but the reset after raising means the warning fires
                // at most once per save, before the first category saves. CantUseSettingUntilSet
                // must have a subscriber when a warning is pending.
                if (cantUseSettingEventArgsSet.CantUseSettingSeverity > CantUseSettingSeverity.None)
                {
                    CantUseSettingUntilSet(this, cantUseSettingEventArgsSet);
                    // Resetting to None lets the next warning of any positive severity be stored
                    // again.
                    cantUseSettingEventArgsSet.CantUseSettingSeverity = CantUseSettingSeverity.None;
                };
                // Get type of category
                var categoryType = category.GetType();
                // Each category is passed its own runtime type when saving.
                category.SavePreferences(categoryType);
            }
        }

        private void ChangeCantUseSettingProperty(CantUseSettingEventArgs e)
        {
            CantUseSettingEventArgsSet = e;
        }

        private void SetSettingChangedProperty(bool settingChanged)
        {
            // Holds the last value reported by any category, not an accumulation: a category
            // reporting false after another reported true clears it.
            SettingsChanged = settingChanged;
        }

        private string OpenFolderBrowser(object sender, OpenFolderBrowserEventArgs e)
        {
            var path = string.Empty;
            if (OpenFolderBrowserCalled != null)
            {
                // With several handlers attached, the path returned is the last handler's result;
                // with none, an empty string is returned.
                path = OpenFolderBrowserCalled(sender, e);
            }
            return path;
        }

    }

    //Event Args for CantUseSettingUntil, used for cases when user should not be allowed to change a setting to avoid incompatibilities.
    public class CantUseSettingEventArgs : EventArgs
    {
        public CantUseSettingEventArgs(CantUseSettingSeverity cantUseSettingSeverity, string warningMessage)
        {
            CantUseSettingSeverity = cantUseSettingSeverity;
            WarningMessage = warningMessage;
        }

        /// <summary>
        /// The public setter lets SavePreferences reset the severity to None after raising the
        /// warning.
        /// </summary>
        public CantUseSettingSeverity CantUseSettingSeverity { get; set; }

        public string WarningMessage { get; set; }
    }
}
