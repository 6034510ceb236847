/*
 * Reads the "TargetEnvironment" configuration key and converts it to the TargetEnvironment enum on
 * every property read, with nothing cached.
 */
using EvveTra.Infrastructure.Cloud.Common;
using Microsoft.Extensions.Configuration;
using System;

namespace EvveTra.Infrastructure.Http.Proxy
{
    public class ConfigurationTargetEnvironmentResolver : ITargetEnvironmentResolver
    {
        private readonly IConfiguration _configuration;

        public ConfigurationTargetEnvironmentResolver(IConfiguration configuration)
        {
            _configuration = configuration;
        }

        public TargetEnvironment TargetEnvironment
        {
            get
            {
                var stringTarget = _configuration["TargetEnvironment"];
                // A missing key fails here with an ApplicationException.
                if (stringTarget == null)
                {
                    throw new ApplicationException("No TargetEnvironment key was found in the configuration");
                }

                // Enum.Parse is case-sensitive and throws ArgumentException for unknown names,
                // while numeric text such as "7" is accepted even when no member has that value.
                return (TargetEnvironment)Enum.Parse(typeof(TargetEnvironment), stringTarget);
            }
        }
    }
}
