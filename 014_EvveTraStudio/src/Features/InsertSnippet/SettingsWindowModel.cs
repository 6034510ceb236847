/*
 * Backs the insert-snippet settings dialog. The text properties read localized strings on each
 * access, and the two flags store their values through the base class's Set helper.
 */
using EvveTra.Studio.Infrastructure;
using EvveTra.Studio.ViewModels.Resources;

namespace EvveTra.Studio.Features.InsertSnippet
{
    public class SettingsWindowModel : InfrastructureViewModel
    {
        private bool _dontCopyChannelAndUnitNames;
        private bool _dontCopyConnectionStrokeColors;

        public string Title => SettingsWindowStrings.Title;

        public string DontCopyChannelAndUnitNamesLabelText => SettingsWindowStrings.DontCopyChannelAndUnitNamesLabelText;

        public string DontCopyConnectionStrokeColorsLabelText => SettingsWindowStrings.DontCopyConnectionStrokeColorsLabelText;

        public string InsertButtonText => SettingsWindowStrings.InsertButtonText;

        /// <summary>
        /// The cancel caption comes from the shared common resources rather than from the dialog's
        /// own strings.
        /// </summary>
        public string CancelButtonText => CommonRes.Cancel;

        /// <summary>
        /// Both flags start false until the user or a caller sets them.
        /// </summary>
        public bool DontCopyChannelAndUnitNames
        {
            get => _dontCopyChannelAndUnitNames;
            set => Set(() => DontCopyChannelAndUnitNames, ref _dontCopyChannelAndUnitNames, value);
        }

        public bool DontCopyConnectionStrokeColors
        {
            get => _dontCopyConnectionStrokeColors;
            set => Set(() => DontCopyConnectionStrokeColors, ref _dontCopyConnectionStrokeColors, value);
        }
    }
}
