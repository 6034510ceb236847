using System.Collections.Generic;
using System.Linq;
using EvveTra.Studio.Infrastructure;
using EvveTra.Studio.Model;

namespace EvveTra.Studio.ViewModels
{
    /// <summary>
    /// Wraps a ChannelInfo model, exposes its component and main settings as view models, and
    /// writes component changes back to the model.
    /// </summary>
    public class ChannelInfoViewModel : InfrastructureViewModel
    {
        private ComponentInfoViewModel _component;

        public ComponentInfoViewModel Component
        {
            get => _component;
            set
            {
                if (_component == value)
                {
                    return;
                }

                _component = value;
                // The model gets the new component's ComponentInfo, so a null value throws here
                // after the field has already changed.
                Model.Component = Component.ComponentInfo;
                RaisePropertyChanged(() => Component);
            }
        }

        public ChannelInfo Model { get; set; }

        public IEnumerable<HardwareType> HardwareTypes { get; set; }

        public ViewModelCollectionProxy<MainChannelSettingViewModel, MainChannelSetting> MainChannelSettings { get; set; }

        /// <summary>
        ///     Initializes a new instance of the class
        /// </summary>
        /// <param name="model">A <see cref="ChannelInfo"/> containing the model to display.</param>
        /// <param name="hardwareTypes">A collection of hardware types</param>
        public ChannelInfoViewModel(ChannelInfo model, IEnumerable<HardwareType> hardwareTypes)
        {
            if (model == null)
            {
                throw new System.ArgumentNullException(nameof(model));
            }

            Model = model;
            HardwareTypes = hardwareTypes;
            InitComponent();
            InitMainChannelSettings();
        }

        /// <summary>
        /// Initializes a new instance of the class
        /// </summary>
        /// <param name="model">A <see cref="ChannelInfo"/> containing the model to display.</param>
        /// <param name="hardwareTypes">A collection of hardware types</param>
        /// <param name="firmwareVm">Can be null. A firmware that needs to be present in the unit that the channel is a part of.</param>
        public ChannelInfoViewModel(ChannelInfo model, IEnumerable<HardwareType> hardwareTypes, FirmwareViewModel firmwareVm)
        {
            if (model == null)
            {
                throw new System.ArgumentNullException(nameof(model));
            }

            Model = model;
            HardwareTypes = hardwareTypes;
            InitComponent(firmwareVm);
            InitMainChannelSettings();
        }

        private void InitComponent()
        {
            Component = new ComponentInfoViewModel(Model.Component, (System.Func<ComponentInfoGroup, ComponentInfoGroupViewModel>)null);
        }

        private void InitComponent(FirmwareViewModel firmwareVm)
        {
            Component = new ComponentInfoViewModel(Model.Component, firmwareVm, (System.Func<ComponentInfoGroup, ComponentInfoGroupViewModel>)null);
        }

        private void InitMainChannelSettings()
        {
            // The proxy maps each model to a view model and back through vm.Model; new view models
            // are given this channel and its hardware types.
            MainChannelSettings = new ViewModelCollectionProxy<MainChannelSettingViewModel, MainChannelSetting>(
                Model.MainChannelSettings,
                vm => vm.Model,
                model => new MainChannelSettingViewModel(model, this, HardwareTypes));
        }

        public uint GetNextAvailableMainChannelSettingId()
        {
            // Ids are one above the current maximum, so gaps are never reused; an empty list
            // starts at 0. For example ids 0, 3 give 4.
            return (MainChannelSettings.Any()) ? MainChannelSettings.Max(mcs => mcs.Id) + 1 : 0;
        }

        /// <summary>
        /// Passes tombstoning on to every main channel setting.
        /// </summary>
        public void Tombstone()
        {
            foreach (var mainChannelSetting in MainChannelSettings)
            {
                mainChannelSetting.Tombstone();
            }
        }
    }
}
