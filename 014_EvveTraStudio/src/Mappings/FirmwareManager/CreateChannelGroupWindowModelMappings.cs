/*
 * Builds the create-channel-group window model from window data with AutoMapper. The create
 * request comes from the same data object through the registered data-to-request map. The hardware
 * type editor and the in and out channel editors are built from the data's hardware type lists.
 * Service and command members are ignored, and once mapping ends both channel components get the
 * current firmware.
 */
using AutoMapper;
using EvveTra.Studio.Model;
using EvveTra.Studio.Models.FirmwareManager;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.Mappings.FirmwareManager;

public class CreateChannelGroupWindowModelMappings : Profile
{
    public CreateChannelGroupWindowModelMappings()
    {
        CreateMap<CreateChannelGroupWindowData, CreateChannelGroupWindowModel>()
            .ForMember(dest => dest.CreateRequest, src => src.MapFrom(t => t))
            .ForMember(dest => dest.ChannelHardwareEditor, o => o.MapFrom(src => GetHardwareEditor(src)))
            .ForMember(dest => dest.InChannelEditor, o => o.MapFrom(data => CreateChannelEditor(data.InChannel, data.HardwareTypes, data.UnitHardwareTypes)))
            .ForMember(dest => dest.OutChannelEditor, o => o.MapFrom(data => CreateChannelEditor(data.OutChannel, data.HardwareTypes, data.UnitHardwareTypes)))
            .ForMember(dest => dest.ValidationErrors, o => o.Ignore())
            .ForMember(dest => dest.CommandExecutor, o => o.Ignore())
            .ForMember(dest => dest.QueryExecutor, o => o.Ignore())
            .ForMember(dest => dest.Dispatcher, o => o.Ignore())
            .ForMember(dest => dest.Messenger, o => o.Ignore())
            .ForMember(dest => dest.CreateCommand, o => o.Ignore())
            .ForMember(dest => dest.Parent, o => o.Ignore())
            .AfterMap(SetChannelComponentsFirmware);
    }

    /// <summary>
    /// The in and out editors each receive the same collection references, not copies.
    /// </summary>
    private static ChannelInfoEditorViewModel CreateChannelEditor(ChannelInfo channel, System.Collections.ObjectModel.ObservableCollection<HardwareType> hardwareTypes, System.Collections.Generic.List<HardwareType> unitHardwareTypes)
    {
        return new ChannelInfoEditorViewModel(
            new ChannelInfoViewModel(channel, hardwareTypes),
            hardwareTypes,
            unitHardwareTypes);
    }

    private static HardwareTypeCollectionEditorViewModel GetHardwareEditor(CreateChannelGroupWindowData data)
    {
        // One unit type view model is shared by the collection editor and by every hardware type
        // view model the proxy creates.
        var unitTypeVm = new UnitTypeViewModel(data.UnitType);
        // The first lambda gets the model back from a view model; the second wraps a model in a
        // new view model.
        var collectionProxy = 
            new ViewModelCollectionProxy<HardwareTypeViewModel, HardwareType>(data.HardwareTypes,
                vm => vm.Model,
                model => new HardwareTypeViewModel(model, unitTypeVm));

        return new HardwareTypeCollectionEditorViewModel(collectionProxy, unitTypeVm, data.MaxNumberOfChannelHardwareTypes);
    }

    /// <summary>
    /// Runs as AfterMap, once both channel editors have been mapped, so their channel components
    /// can be reached here.
    /// </summary>
    private static void SetChannelComponentsFirmware(CreateChannelGroupWindowData data, CreateChannelGroupWindowModel model)
    {
        model.InChannelEditor.ChannelInfo.Component.Firmware = data.CurrentFirmware;
        model.OutChannelEditor.ChannelInfo.Component.Firmware = data.CurrentFirmware;
    }
}
