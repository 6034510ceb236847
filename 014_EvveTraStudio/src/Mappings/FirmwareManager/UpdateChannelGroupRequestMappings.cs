/*
 * Maps a model ChannelGroup to an UpdateChannelGroupRequest, copying Id into ChannelGroupId and
 * leaving other members to AutoMapper's name matching.
 */
using AutoMapper;
using EvveTra.Studio.Model;
using EvveTra.Studio.Models.FirmwareManager;

namespace EvveTra.Studio.Mappings.FirmwareManager
{
    public class UpdateChannelGroupRequestMappings : Profile
    {
        public UpdateChannelGroupRequestMappings()
        {
            CreateMap<ChannelGroup, UpdateChannelGroupRequest>()
            .ForMember(
                dest => dest.ChannelGroupId,
                    o => o.MapFrom(
                        src => src.Id));
        }
    }
}
