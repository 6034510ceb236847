/*
 * Builds the application-wide AutoMapper mapper once, on the first Initialize while the shared
 * AutoMapperHelper.Mapper is still null. It loads the profiles from this assembly through
 * ConfigureAllProfiles, asserts that the configuration is valid and stores the created mapper;
 * later calls do nothing.
 */
namespace EvveTra.Studio.Infrastructure.AutoMapper
{
    // ReSharper disable once InconsistentNaming
    public static class AutoMapperConfiguration
    {
        private static global::AutoMapper.MapperConfiguration _mapperConfig;

        public static void Initialize()
        {
            if (Core.AutoMapper.AutoMapperHelper.Mapper == null)
            {
                _mapperConfig = Configure();
                _mapperConfig.AssertConfigurationIsValid();
                Core.AutoMapper.AutoMapperHelper.Mapper = _mapperConfig.CreateMapper();
            }
        }

        public static global::AutoMapper.MapperConfiguration Configure()
        {
            return Core.AutoMapper.AutoMapperHelper.ConfigureAllProfiles(typeof(AutoMapperConfiguration).Assembly);
        }
    }
}
