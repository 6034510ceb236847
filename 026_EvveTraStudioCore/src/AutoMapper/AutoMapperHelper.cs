using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using AutoMapper;

namespace EvveTra.Studio.Core.AutoMapper
{
    /// <summary>
    /// The program's one mapper: set Mapper at start (from ConfigureAllProfiles) before the first
    /// MapTo.
    /// </summary>
    public static class AutoMapperHelper
    {
        public static IMapper Mapper { get; set; }

        /// <summary>A configuration with every Profile that the assembly declares.</summary>
        public static MapperConfiguration ConfigureAllProfiles(Assembly assembly)
        {
            return new MapperConfiguration(cfg => cfg.AddMaps(assembly));
        }

        public static T MapTo<T>(this object source)
        {
            return Mapper.Map<T>(source);
        }

        public static List<T> MapTo<T>(this IEnumerable source)
        {
            return Mapper.Map<List<T>>(source);
        }

        /// <summary>Copies the mapped members of source onto the existing destination.</summary>
        public static void MapPropertiesToInstance(this object source, object destination)
        {
            Mapper.Map(source, destination, source.GetType(), destination.GetType());
        }
    }
}
