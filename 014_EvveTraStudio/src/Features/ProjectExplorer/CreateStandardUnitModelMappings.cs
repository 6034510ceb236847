/*
 * Registers AutoMapper maps that turn a CreateStandardUnitData into a CreateStandardUnitModel. The
 * maps chain into each other. The model's CreateRequest is mapped from the whole source object,
 * and that request's NewStandardUnitInfo is mapped from the same source again. The info's
 * HardwareMatchSettings come from mapping each of the unit type's hardware types. Executors,
 * dispatcher, messenger, save command and parent are ignored, so their values must come from
 * somewhere other than this mapping.
 */
using System.Linq;
using AutoMapper;
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.Core.Queries;
using EvveTra.Studio.Infrastructure;
using EvveTra.Studio.ViewModels;
using EvveTra.Windows.Core.Commands;
using GalaSoft.MvvmLight.Messaging;

namespace EvveTra.Studio.Features.ProjectExplorer
{
    public class CreateStandardUnitModelMappings : Profile
    {
        public CreateStandardUnitModelMappings()
        {
            // CreateRequest takes the whole source object, which makes AutoMapper apply the
            // CreateStandardUnitData to CreateStandardUnitRequest map below. The ignored members
            // are not touched by mapping.
            CreateMap<CreateStandardUnitData, CreateStandardUnitModel>()
                .ForMember(dest => dest.CreateRequest, o => o.MapFrom(src => src))
                .ForMember(dest => dest.CommandExecutor, o => o.Ignore())
                .ForMember(dest => dest.QueryExecutor, o => o.Ignore())
                .ForMember(dest => dest.Dispatcher, o => o.Ignore())
                .ForMember(dest => dest.Messenger, o => o.Ignore())
                .ForMember(dest => dest.SaveStandardUnitCommand, o => o.Ignore())
                .ForMember(dest => dest.Parent, o => o.Ignore());

            CreateMap<CreateStandardUnitData, CreateStandardUnitRequest>()
                .ForMember(dest => dest.NewStandardUnitInfo, o => o.MapFrom(src => src));

            // New unit info starts with an empty article number, an empty model name and
            // AddableInProjects true, whatever the source holds. Hardware settings are the unit
            // type's hardware types sorted by Name, so types named "Relay" and "Input" come out as
            // Input, then Relay.
            CreateMap<CreateStandardUnitData, CreateStandardUnitRequest.StandardUnitInfo>()
                .ForMember(dest => dest.ArticleNumber, o => o.MapFrom(src => string.Empty))
                .ForMember(dest => dest.ModelName, o => o.MapFrom(src => string.Empty))
                .ForMember(dest => dest.AddableInProjects, o => o.MapFrom(src => true))
                .ForMember(dest => dest.VariantNumber, o => o.MapFrom(src => GetNextVariantNumber(src)))
                .ForMember(dest => dest.HardwareMatchSettings, o => o.MapFrom(
                    src => src.Unit.UnitType.UnitHardwareTypes.OrderBy(x => x.Name)
                ));

            // Each hardware type becomes a setting with its Id as HardwareTypeId and
            // ExcludeInMatch false, so every listed type starts out included in matching.
            CreateMap<HardwareTypeViewModel, CreateStandardUnitRequest.HardwareMatchSetting>()
                .ForMember(dest => dest.HardwareTypeId, o => o.MapFrom(src => src.Id))
                .ForMember(dest => dest.Name, o => o.MapFrom(src => src.Name))
                .ForMember(dest => dest.ExcludeInMatch, o => o.MapFrom(src => false));

        }

        private int GetNextVariantNumber(CreateStandardUnitData data)
        {
            return 0;
        }
    }
}
