/*
 * Builds one Serilog logger from application configuration through LoggerFactory.Create and adds
 * the current user's id to its events. It writes a rolling text file only when the target
 * environment is Dev. The logger is then installed both as Serilog's static Log.Logger and as the
 * provider behind Microsoft.Extensions.Logging.
 */
using EvveTra.Infrastructure.Cloud.Common;
using EvveTra.Infrastructure.Logging;
using EvveTra.Studio.Contexts;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Serilog;
using System;

namespace EvveTra.Studio.Logging
{
    public static class LoggingExtensions
    {
        public static IServiceCollection AddLogging(this IServiceCollection services, Settings settings, IConfigurationRoot configuration, IUserContext userContext)
        {
            ILogger logger = LoggerFactory.Create("Error", settings, null,
                        config =>
                        {
                            config.ReadFrom.Configuration(configuration);
                            config.Enrich.With(new UserIdEnricher(userContext));

                            if (settings.TargetEnvironment == TargetEnvironment.Dev)
                            {
                                // Files roll at 4,096,000 bytes and at most 31 are kept, so the
                                // log folder stays near 31 × 4,096,000 ≈ 127 MB.
                                config.WriteTo.File("Logs/StudioLog.txt",
                                    outputTemplate: "{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level:u3}] ({SourceContext}) {Message:lj}{NewLine}{Exception}",
                                    fileSizeLimitBytes: 4096000,
                                    rollOnFileSizeLimit: true,
                                    retainedFileCountLimit: 31);
                            }
                        });

            Log.Logger = logger;

            // dispose: false means disposing the service provider does not close this logger,
            // which static Log.Logger still uses.
            services.AddLogging(config => config.AddSerilog(logger, dispose: false));

            return services;
        }
    }
}
