/*
 * Holds the environment preferences: UI language, default save/load folder and two mouse
 * sensitivity values, all backed by the shared Settings object. The constructor builds the fixed
 * two-entry language list and selects the entry matching Settings.Culture. Choosing a language
 * writes its tag back through Culture. Folder picking is handed to the view through the
 * OpenFolderCalled event, whose handler returns the chosen path, and OpenFolderBrowser stores that
 * path when the caller identifies the save/load button. The marked preference setters other than
 * Culture skip equal values and flag the page as changed.
 */
using EvveTra.Windows.Core.Commands;
using EvveTra.Studio.ViewModels.Attributes;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using EvveTra.Studio.Properties;
using EvveTra.Studio.ViewModels.Resources;
using EvveTra.Studio.Services;

namespace EvveTra.Studio.ViewModels.StudioPreferencesWindow
{
    public delegate String OpenFolderBrowserCommandCalledEventHandler(object sender, OpenFolderBrowserEventArgs args);

    public class StudioPreferencesEnvironmentViewModel : StudioPreferencesBaseViewModel
    {
        public StudioPreferencesEnvironmentViewModel(Settings settings)
            : base(settings)
        {
            Languages = new ObservableCollection<Language>();
            Languages.Add(
                new Language()
                {
                    Name = MainWindowRes.MenuItemSwedishText,
                    Tag = "sv-SE"
                })
                ;
            Languages.Add(
                new Language()
                {
                    Name = MainWindowRes.MenuItemEnglishText,
                    Tag="en-GB"
                });

            //Get the language as set in the settings.
            this.CurrentLanguage = Languages.SingleOrDefault(l => l.Tag == settings.Culture);

            //Set this as the default language, when this language is "not as set in the settings"
            if (this.CurrentLanguage == null)
            {
                // Example: if Settings.Culture is "de-DE", no entry matches, so en-GB is chosen
                // and, through the Culture setter, Settings.Culture becomes "en-GB" without the
                // page being marked as changed.
                this.CurrentLanguage = Languages.SingleOrDefault(l => l.Tag == "en-GB");
            }
        }

        public event OpenFolderBrowserCommandCalledEventHandler OpenFolderCalled;

        public override string CategoryName
        {
            get { return StudioPreferencesWindowRes.EnvironmentCategoryName; }
        }

        Language currentLanguage;
        public Language CurrentLanguage
        {
            get { return currentLanguage; }
            set
            {
                if (currentLanguage == value)
                    return;

                //do not track language change the first time the property is set (in constructor)
                if (currentLanguage != null)
                {
                    // Later selections raise the RestartProgram warning and mark the page changed.
                    // The null check above tells them apart from the constructor's first
                    // assignment, when currentLanguage is still null.
                    ChangeCantUseSetting(CantUseSettingSeverity.RestartProgram, StudioPreferencesWindowRes.RestartProgramWarning);
                    base.SetSettingsChanged(true);
                }

                currentLanguage = value;
                // Culture has no equality check or changed flag of its own, so language changes
                // are tracked only in this setter.
                Culture = value.Tag;
                RaisePropertyChanged("CurrentLanguage");
            }
        }

        #region Preferences

        public ObservableCollection<Language> Languages { get; set; }

        [PreferenceProperty(NameResourceString = "CultureSettingHeader", GroupResourceString = "LocalitationSettingsHeader", ResourceContainerType = typeof(StudioPreferencesWindowRes))]
        public String Culture
        {
            get { return Settings.Culture; }
            set { Settings.Culture = value; }
        }

        [PreferenceProperty(NameResourceString = "StandardPathSaveLoad", GroupResourceString = "SearchPaths", ResourceContainerType = typeof(StudioPreferencesWindowRes))]
        public String StandardPathSaveLoad
        {
            get { return Settings.StandardPathSaveLoad; }
            set
            {
                if (Settings.StandardPathSaveLoad == value)
                    return;
                Settings.StandardPathSaveLoad = value;
                base.SetSettingsChanged(true);
                RaisePropertyChanged("StandardPathSaveLoad");
            }
        }
        
        [PreferenceProperty]
        public int DragToScrollSpeed
        {
            get { return Settings.DragToScrollSpeed; }
            set 
            {
                if (Settings.DragToScrollSpeed == value)
                    return;

                base.SetSettingsChanged(true);
                Settings.DragToScrollSpeed = value;
                RaisePropertyChanged("DragToScrollSpeed");
            }
        }

        [PreferenceProperty]
        public int ScrollWheelZoomSensitivity
        {
            get { return Settings.ScrollWheelZoomSensitivity; }
            set
            {
                if (Settings.ScrollWheelZoomSensitivity == value)
                    return;

                base.SetSettingsChanged(true);
                Settings.ScrollWheelZoomSensitivity = value;
                RaisePropertyChanged("ScrollWheelZoomSensitivity");
            }
        }

        #endregion Preferences

        #region Commands

        RelayCommand<String> _OpenFolderBrowserCommand;
        public ICommand OpenFolderBrowserCommand
        {
            get
            {
                // Created once on first access and cached. The can-execute check always returns
                // true, so this command never disables its button.
                return _OpenFolderBrowserCommand ?? (_OpenFolderBrowserCommand = new RelayCommand<string>( 
                    s => OpenFolderBrowser(s), s => true));
            }
        }

        public void OpenFolderBrowser(String s)
        {
            String newPath = String.Empty;
            // The handler's return value is the chosen path. With several handlers attached, only
            // the last one's return value is kept.
            if (OpenFolderCalled != null)
                newPath = OpenFolderCalled(this, new OpenFolderBrowserEventArgs(s));

            // Only the "SaveLoadPath" caller updates a setting. With no handler attached, newPath
            // stays empty and nothing changes, and an empty result from a handler is ignored as
            // well.
            if (newPath != "" && s == "SaveLoadPath")
                StandardPathSaveLoad = newPath;
        }

        #endregion Commands

    }

    /// <summary>
    /// One choice in the language list: Name is the localized display text, and Tag is the culture
    /// tag compared with Settings.Culture.
    /// </summary>
    public class Language
    {
        public string Name { get; set; }
        public string Tag { get; set; }
    }

    /// <summary>
    /// Event args send back from the folderbrowser
    /// </summary>
    public class OpenFolderBrowserEventArgs : EventArgs
    {
        /// <summary>
        /// callingButton is the command parameter, such as "SaveLoadPath", that OpenFolderBrowser
        /// checks after the handler returns.
        /// </summary>
        public OpenFolderBrowserEventArgs(String callingButton)
        {
            CallingButton = callingButton;
        }

        /// <summary>
        /// Which button called the event, used to determine where to save the new path
        /// </summary>
        public String CallingButton { get; set; }
    }
}
