/*
 * Registers an AutoMapper conversion that turns any int into a PcbRevisionCharacter by passing it
 * to that type's constructor.
 */
using AutoMapper;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.MapperProfiles
{
    public class PcbRevisionCharacterMapperProfile : Profile
    {
        public PcbRevisionCharacterMapperProfile()
        {
            CreateMap<int, PcbRevisionCharacter>().ConvertUsing(src => new PcbRevisionCharacter(src));
        }
    }
}
