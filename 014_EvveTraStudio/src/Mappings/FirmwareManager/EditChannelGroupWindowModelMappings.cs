/*
 * Defines how AutoMapper turns EditChannelGroupWindowData into the edit window's model. The
 * channel group becomes the update request, and the static helpers build the hardware type editor
 * and the in and out channel editors. Executors, dispatcher, messenger, update command, parent and
 * validation errors are ignored, so they must be set after mapping. An after-map step then gives
 * both channel components the data's current firmware, which works only once the editors exist.
 */
using AutoMapper;
using EvveTra.Studio.Model;
using EvveTra.Studio.Models.FirmwareManager;
using EvveTra.Studio.ViewModels;
using System.Collections.Generic;

namespace EvveTra.Studio.Mappings.FirmwareManager
{
    public class EditChannelGroupWindowModelMappings : Profile
    {
        public EditChannelGroupWindowModelMappings()
        {
            // UpdateRequest is filled through the ChannelGroup to UpdateChannelGroupRequest map in
            // UpdateChannelGroupRequestMappings, so that profile must be registered for this map
            // to work.
            CreateMap<EditChannelGroupWindowData, EditChannelGroupWindowModel>()
            .ForMember(
                dest => dest.UpdateRequest,
                    o => o.MapFrom(
                        src => src.ChannelGroup))
           .ForMember(
                    dest => dest.ChannelHardwareEditor,
                    o => o.MapFrom(
                        src => GetHardwareEditor(src)
                    ))
            .ForMember(
                dest => dest.InChannelEditor,
                o =>
                    o.MapFrom(
                        data => CreateChannelEditor(data.ChannelGroup.InChannel, data.ChannelGroup.HardwareTypes, data.UnitHardwareTypes)))
            .ForMember(
                dest => dest.OutChannelEditor,
                o =>
                    o.MapFrom(
                        data => CreateChannelEditor(data.ChannelGroup.OutChannel, data.ChannelGroup.HardwareTypes, data.UnitHardwareTypes)))
           
            .ForMember(
                    d => d.ValidationErrors,
                    o => o.Ignore()
            )
            .ForMember(
                    d => d.CommandExecutor,
                    o => o.Ignore()
            )
            .ForMember(
                    d => d.QueryExecutor,
                    o => o.Ignore()
            )
            .ForMember(
                    d => d.Dispatcher,
                    o => o.Ignore()
            )
            .ForMember(
                    d => d.Messenger,
                    o => o.Ignore()
            )
            .ForMember(
                    d => d.UpdateCommand,
                    o => o.Ignore()
            )
            .ForMember(
                    d => d.Parent,
                    o => o.Ignore()
            )
            .AfterMap(SetChannelComponentsFirmware);
        }

        /// <summary>
        /// The group's observable hardware type collection is passed to both the inner
        /// ChannelInfoViewModel and the editor, and the unit's hardware type list goes to the
        /// editor alongside it.
        /// </summary>
        static ChannelInfoEditorViewModel CreateChannelEditor(ChannelInfo channel, 
            System.Collections.ObjectModel.ObservableCollection<HardwareType> hardwareTypes, 
            List<HardwareType> unitHardwareTypes)
        {
            return new ChannelInfoEditorViewModel(
                new ChannelInfoViewModel(
                    channel, 
                    hardwareTypes
                ),
                hardwareTypes,
                unitHardwareTypes
            );
        }

        /// <summary>
        /// A single UnitTypeViewModel is shared by the editor and by every HardwareTypeViewModel
        /// the proxy creates. The proxy gets the group's own HardwareTypes collection, a selector
        /// from view model back to model, and a factory from model to view model. The editor also
        /// receives the data's limit on channel hardware types and the group itself.
        /// </summary>
        static HardwareTypeCollectionEditorViewModel GetHardwareEditor(EditChannelGroupWindowData data)
        {
            UnitTypeViewModel unitTypeVm = new UnitTypeViewModel(data.ChannelGroup.UnitType);
            return new HardwareTypeCollectionEditorViewModel(
                new ViewModelCollectionProxy<HardwareTypeViewModel,HardwareType>(data.ChannelGroup.HardwareTypes, vm => vm.Model, model => new HardwareTypeViewModel(model, unitTypeVm))
                , unitTypeVm, 
                data.MaxNumberOfChannelHardwareTypes, 
                data.ChannelGroup
            );
        }

        /// <summary>
        /// Both channel components receive the same firmware object from the data.
        /// </summary>
        static void SetChannelComponentsFirmware(EditChannelGroupWindowData data, EditChannelGroupWindowModel model)
        {
            model.InChannelEditor.ChannelInfo.Component.Firmware = data.CurrentFirmware;
            model.OutChannelEditor.ChannelInfo.Component.Firmware = data.CurrentFirmware;
        }
    }
}
