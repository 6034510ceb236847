using System;
using System.Reflection;
using EvveTra.Studio.ViewModels.Attributes;
using EvveTra.Studio.Services;
using EvveTra.Studio.Properties;

namespace EvveTra.Studio.ViewModels.StudioPreferencesWindow
{
    public delegate void ChangeCantUseSettingPropertyEventHandler(CantUseSettingEventArgs e);

    /// <summary>
    /// Base for one preference page. Its properties marked with PreferencePropertyAttribute are
    /// copied by name into the stored settings when saved.
    /// </summary>
    public abstract class StudioPreferencesBaseViewModel : ViewModelBase
    {
        public Settings Settings { get; private set; }

        public StudioPreferencesBaseViewModel(Settings settings)
        {
            this.Settings = settings;
        }

        public abstract string CategoryName { get; }

        /// <summary>
        /// Only marked properties are copied, into a Settings property with the same name; a marked
        /// property with no such match is skipped silently.
        /// </summary>
        public void SavePreferences(Type type)
        {
            PropertyInfo[] propInfos = type.GetProperties();
            foreach (PropertyInfo pi in propInfos)
            {
                var attr = pi.GetCustomAttributes(typeof(PreferencePropertyAttribute), true);
                if (attr.Length == 0) continue;

                //get value from this (the property in the viewmodel)
                var value = pi.GetValue(this, null);

                //find the matching property in the settings via reflection
                PropertyInfo[] innerProps = typeof(Settings).GetProperties();
                foreach (PropertyInfo innerPi in innerProps)
                {
                    if (innerPi.Name == pi.Name)
                    {
                        //set value.
                        innerPi.SetValue(Settings.Default, value, null);
                    }
                }
            }

            // The changed flag is reset before saving. This line throws when no handler is
            // attached, as do ChangeCantUseSetting and SetSettingsChanged.
            SetSettingChangedEvent.Invoke(false);
            Settings.Default.Save();
        }

        /// <summary>
        /// Called whenever a setting is changed in the viewmodel, the "can't use before restart"-text is refreshed
        /// </summary>
        /// <param name="severity">The severity of the bool CantUseSetting-text (OK, Reconnect, RestartProgram).</param>
        /// <param name="warningMessage">The warning message. This message is like "Restart the program to use this setting correctly" or "Reconnect to the simulator to use this setting correctly"</param>
        protected void ChangeCantUseSetting(CantUseSettingSeverity severity, string warningMessage)
        {
            var relArgs = new CantUseSettingEventArgs(severity, warningMessage);
            ChangeCantUseSettingEvent.Invoke(relArgs);
        }

        protected void SetSettingsChanged(bool settingChanged)
        {
            SetSettingChangedEvent.Invoke(settingChanged);
        }

        public event ChangeCantUseSettingPropertyEventHandler ChangeCantUseSettingEvent;
        public event Action<bool> SetSettingChangedEvent;
    }
}
