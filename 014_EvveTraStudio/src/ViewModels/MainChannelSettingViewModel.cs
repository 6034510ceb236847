/*
 * Wraps a MainChannelSetting inside a ChannelInfoViewModel. It keeps the Id unique among its
 * sibling main channel settings and exposes the model's channel settings as child view models
 * through a proxy. Each child is given this setting's model, the available hardware types and the
 * channel info. The class also hands out new child Ids and passes Tombstone down to every child.
 */
using EvveTra.Studio.Infrastructure;
using EvveTra.Studio.Model;
using EvveTra.Studio.ViewModels.Resources;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvveTra.Studio.ViewModels
{
    public class MainChannelSettingViewModel : InfrastructureViewModel
    {
        public uint Id
        {
            get { return this.Model.Id; }
            set
            {
                // Returning early on an equal value keeps the setting from failing the duplicate
                // check against its own Id.
                if (this.Model.Id == value)
                    return;

                // A duplicate Id throws with a localized message and leaves the model unchanged.
                if (this.ChannelInfo.MainChannelSettings.Any(mcs => mcs.Id == value))
                {
                    throw new ArgumentException(UnitTypeEditorRes.MainChannelSettingIdAlreadyUsedErrorMessage);
                }

                this.Model.Id = value;

                RaisePropertyChanged(() => this.Id);
            }
        }

        public string Name
        {
            get { return this.Model.Name; }
            set
            {
                if (this.Model.Name == value)
                    return;

                this.Model.Name = value;

                RaisePropertyChanged(() => this.Name);
            }
        }

        public MainChannelSetting Model{ get; set; }
        public ChannelInfoViewModel ChannelInfo { get; set; }
        public IEnumerable<HardwareType> HardwareTypes { get; set; }
        public ViewModelCollectionProxy<ChannelSettingViewModel, ChannelSetting> ChannelSettings { get; set; }

        public MainChannelSettingViewModel(MainChannelSetting model, ChannelInfoViewModel channelInfo, IEnumerable<HardwareType> hardwareTypes)
        {
            if (model == null)
                throw new ArgumentNullException("model");
            if (channelInfo == null)
                throw new ArgumentNullException("channelInfo");

            this.Model = model;
            this.ChannelInfo = channelInfo;
            // The hardware types are not null-checked; they are passed on to every channel
            // setting.
            this.HardwareTypes = hardwareTypes;

            InitChannelSettings();
        }

        private void InitChannelSettings()
        {
            // Built once from the model's list; each item gets a ChannelSettingViewModel that
            // shares this setting's model, hardware types and channel info.
            ChannelSettings = new ViewModelCollectionProxy<ChannelSettingViewModel, ChannelSetting>(
                this.Model.ChannelSettings,
                vm => vm.Model,
                vm => new ChannelSettingViewModel(vm, Model, HardwareTypes, ChannelInfo));
        }

        public uint GetNextAvailableChannelSettingId()
        {
            // An empty list gives 0; otherwise the result is the highest Id plus one. For example,
            // Ids {0, 3} give 4, so gaps are not reused.
            if (!ChannelSettings.Any())
            {
                return 0;
            }

            return ChannelSettings.Max(cs => cs.Id) + 1;
        }

        public void Tombstone()
        {
            // Tombstones each child channel setting in turn.
            foreach (var channelSetting in ChannelSettings)
            {
                channelSetting.Tombstone();
            }
        }
    }
}
