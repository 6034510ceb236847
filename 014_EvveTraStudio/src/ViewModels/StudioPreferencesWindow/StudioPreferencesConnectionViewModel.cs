/*
 * Exposes the connection preferences (the studio's own bus address and the start and end of the
 * CAN tap address range) as view-model properties that read and write the shared Settings object.
 * Each setter ignores a value equal to the stored one. Otherwise it raises the "can't use"
 * warning, marks the page as changed and then stores the value. The PreferenceProperty attribute
 * is what lets the base SavePreferences find these properties by reflection and copy them, by
 * matching name, into Settings.Default.
 */
using EvveTra.Studio.ViewModels.Attributes;
using EvveTra.Studio.Properties;
using EvveTra.Studio.Services;
using EvveTra.Studio.ViewModels.Resources;

namespace EvveTra.Studio.ViewModels.StudioPreferencesWindow
{
    public class StudioPreferencesConnectionViewModel : StudioPreferencesBaseViewModel
    {
        public StudioPreferencesConnectionViewModel(Settings settings) : base(settings)
        {

        }

        public override string CategoryName
        {
            get { return StudioPreferencesWindowRes.CommunicationCategoryName; }
        }

        [PreferenceProperty(NameResourceString = "EvveTraAdressHeader", GroupResourceString = "CommunicationSettingsHeader", ResourceContainerType = typeof(StudioPreferencesWindowRes))]
        public byte StudioEvveTraAddress
        {
            get { return Settings.StudioEvveTraAddress; }
            set
            {
                // The byte type keeps the address within 0–255. An equal value returns early, so
                // no warning or changed flag is raised.
                if (value == Settings.StudioEvveTraAddress)
                    return;

                // Address changes use the Reconnect severity, unlike the two CAN tap settings
                // below, which raise the RestartProgram warning.
                ChangeCantUseSetting(CantUseSettingSeverity.Reconnect, StudioPreferencesWindowRes.ReconnectWarning);
                base.SetSettingsChanged(true);
                Settings.StudioEvveTraAddress = value;
            }
        }

        [PreferenceProperty(NameResourceString = "CanTapStartAdressHeader", GroupResourceString = "CommunicationSettingsHeader", ResourceContainerType = typeof(StudioPreferencesWindowRes))]
        public int CanTapStartAdress
        {
            get { return Settings.CanTapStartAdress; }
            set 
            {
                if (value == Settings.CanTapStartAdress)
                    return;

                ChangeCantUseSetting(CantUseSettingSeverity.RestartProgram, StudioPreferencesWindowRes.RestartProgramWarning);
                base.SetSettingsChanged(true);
                Settings.CanTapStartAdress = value;
            }
        }

        [PreferenceProperty(NameResourceString = "CanTapEndAdressHeader", GroupResourceString = "CommunicationSettingsHeader", ResourceContainerType = typeof(StudioPreferencesWindowRes))]
        public int CanTapEndAdress
        {
            get { return Settings.CanTapEndAdress; }
            set 
            { 
                if (value == Settings.CanTapEndAdress)
                    return;

                ChangeCantUseSetting(CantUseSettingSeverity.RestartProgram, StudioPreferencesWindowRes.RestartProgramWarning);
                base.SetSettingsChanged(true);
                Settings.CanTapEndAdress = value;
            }
        }
    }
}
