/*
 * Registers a single Squirrel-backed IUpdateManager. It builds default settings, lets the optional
 * callback change them, then constructs the manager at once, so its installer hooks run during
 * registration rather than on first resolve.
 */
using Microsoft.Extensions.DependencyInjection;
using System;

namespace EvveTra.Installer.UpdateManager
{
    public static class UpdaterManagerServiceCollectionExtensions
    {
        public static IServiceCollection AddSquirrelUpdateManager(
            this IServiceCollection services,
            Action<SquirrelUpdaterConfiguration> configure)
        {
            var config = new SquirrelUpdaterConfiguration();
            configure?.Invoke(config);
            services.AddSingleton<IUpdateManager>(new SquirrelUpdateManager(config));
            return services;
        }
    }
}
