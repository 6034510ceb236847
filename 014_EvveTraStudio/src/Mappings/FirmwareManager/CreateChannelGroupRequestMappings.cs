/*
 * AutoMapper profile that turns create-channel-group window data into a create request, with fixed
 * default values for the four members it configures.
 */
using AutoMapper;
using EvveTra.Studio.Models.FirmwareManager;

namespace EvveTra.Studio.Mappings.FirmwareManager;

public class CreateChannelGroupRequestMappings : Profile
{
    public CreateChannelGroupRequestMappings()
    {
        // These members ignore the source, so each request starts with an empty name and
        // abbreviation, zero channels and the visibility expression "TRUE".
        CreateMap<CreateChannelGroupWindowData, CreateChannelGroupRequest>()
            .ForMember(dest => dest.Name, o => o.MapFrom(src => string.Empty))
            .ForMember(dest => dest.NumberOfChannels, o => o.MapFrom(src => 0))
            .ForMember(dest => dest.VisibilityExpression, o => o.MapFrom(src => "TRUE"))
            .ForMember(dest => dest.Abbreviation, o => o.MapFrom(src => string.Empty));
    }
}
