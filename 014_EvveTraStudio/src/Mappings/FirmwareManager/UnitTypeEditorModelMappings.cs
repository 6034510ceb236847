/*
 * Maps a model ChannelGroup onto the firmware manager editor's ChannelGroup model and derives two
 * flags. Service members, parent and editor model are ignored and must be set by the caller.
 */
using AutoMapper;
using EvveTra.Studio.Model;

namespace EvveTra.Studio.Mappings.FirmwareManager
{
    public class UnitTypeEditorModelMappings: Profile
    {
        public UnitTypeEditorModelMappings()
        {
            // A group is removable only when its unit type's firmware is unpublished, it is not
            // the well-known PhysicalChannels group, and it is not itself published. Editable
            // depends solely on whether the firmware is published.
            CreateMap<ChannelGroup, Models.FirmwareManager.UnitTypeEditorModel.ChannelGroup>()
                .ForMember(
                    dest => dest.ShouldBeRemovable,
                        o => o.MapFrom(
                            src => !src.UnitType.Firmware.Published && src.Id != ChannelGroup.WellKnownId.PhysicalChannels && !src.IsPublished ))
                .ForMember(
                    dest => dest.IsEditable,
                        o => o.MapFrom(
                            src => !src.UnitType.Firmware.Published))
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
                        d => d.Parent,
                        o => o.Ignore()
                ).ForMember(x => 
                    x.EditorModel,
                        o => o.Ignore()
                );


        }
    }
}
