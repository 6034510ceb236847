/*
 * Defines the AutoMapper mappings that turn the edit dialog's input data into its model and into
 * an update request for a standard unit. The model's UpdateRequest is filled by mapping the same
 * source again through the data-to-request map. That map sends the StandardUnit view model through
 * two members, once as the original unit and once into the editable unit info. Hardware match
 * settings are rebuilt from the unit type's hardware types, and each one keeps the exclusion flag
 * the unit already had.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Threading;
using AutoMapper;
using EvveTra.Studio.Core.AutoMapper;
using EvveTra.Studio.Core.Commands;
using EvveTra.Studio.Core.Queries;
using EvveTra.Studio.Infrastructure;
using EvveTra.Studio.Model;
using EvveTra.Studio.ViewModels;
using EvveTra.Windows.Core.Commands;
using GalaSoft.MvvmLight.Messaging;

namespace EvveTra.Studio.Features.ProjectExplorer;

public class EditStandardUnitModelMappings : Profile
{
    public EditStandardUnitModelMappings()
    {
        // This map leaves the members marked ignored untouched, so they must be set some other way
        // after mapping.
        CreateMap<EditStandardUnitData, EditStandardUnitModel>()
            .ForMember(dest => dest.UpdateRequest,
                o => o.MapFrom(src => src))
            .ForMember(dest => dest.CommandExecutor, o =>
                o.Ignore())
            .ForMember(dest => dest.QueryExecutor, o =>
                o.Ignore())
            .ForMember(dest => dest.Dispatcher, o =>
                o.Ignore())
            .ForMember(dest => dest.Messenger, o =>
                o.Ignore())
            .ForMember(dest => dest.SaveCommand, o =>
                o.Ignore())
            .ForMember(dest => dest.Parent, o =>
                o.Ignore());

        // Every request built by this map has PersistChanges set to false.
        CreateMap<EditStandardUnitData, UpdateStandardUnitRequest>()
            .ForMember(dest => dest.OriginalStandardUnit, o =>
                o.MapFrom(src => src.StandardUnit))
            .ForMember(dest => dest.UpdateStandardUnitInfo, o =>
                o.MapFrom(src => src.StandardUnit))
            .ForMember(dest => dest.PersistChanges, o =>
                o.MapFrom(src => false));
    
        CreateMap<StandardUnitViewModel, UpdateStandardUnitRequest.StandardUnitInfo>()
            .ForMember(dest => dest.HardwareMatchSettings, o =>
                o.MapFrom(src => GetHardwareMatchSettings(src)))
            .ForMember(dest => dest.UnitName, o => 
                o.MapFrom(src => src.Model.Unit.Name));

        CreateMap<HardwareType, UpdateStandardUnitRequest.HardwareMatchSetting>()
            .ForMember(dest => dest.HardwareTypeId, o => 
                o.MapFrom(src => src.Id))
            .ForMember(dest => dest.ExcludeInMatch, o => 
                o.Ignore());
    }
    
    /// <summary>
    /// Example: the unit type has hardware types 1 and 2, and the unit holds a setting only for id
    /// 2 with ExcludeInMatch true; the result is 1 as false and 2 as true. SingleOrDefault throws
    /// if the unit holds two settings with the same id. The sequence is deferred, so the query runs
    /// only when it is enumerated.
    /// </summary>
    private static IEnumerable<UpdateStandardUnitRequest.HardwareMatchSetting> GetHardwareMatchSettings(
        StandardUnitViewModel standardUnit)
    {
        return standardUnit.UnitType.UnitHardwareTypes
            .Select(hardwareType =>
            {
                // The HardwareType map supplies the id but ignores ExcludeInMatch, so the flag is
                // set on the next line.
                var item = hardwareType.MapTo<UpdateStandardUnitRequest.HardwareMatchSetting>();
                item.ExcludeInMatch = standardUnit.Model.HardwareMatchSettings
                    .SingleOrDefault(x => x.HardwareTypeId == hardwareType.Id)?.ExcludeInMatch ?? false;
                return item;
            })
            .OrderBy(x => x.Name);
    }
}
