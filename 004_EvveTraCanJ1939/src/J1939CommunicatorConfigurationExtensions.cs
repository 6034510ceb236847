using System;
using EvveTra.Can.J1939.Handlers;

namespace EvveTra.Can.J1939
{
    /// <summary>
    /// Fluent setup helpers; each returns the same configuration so calls can be chained.
    /// </summary>
    public static class J1939CommunicatorConfigurationExtensions
    {
        /// <summary>
        /// Sets up minimal but fully J1939 compliant configuration.
        /// </summary>
        public static J1939CommunicatorConfiguration UseJ1939Compability(this J1939CommunicatorConfiguration configuration, Action<J1939CompabilityCommunicatorOptions> setupOptions = null)
        {
            var options = new J1939CompabilityCommunicatorOptions();
            if (setupOptions != null)
                setupOptions(options);

            // Multi packet handling is added before the single frame handler, so it comes first in
            // the handler list.
            return configuration
                .UseMultiPacketConnectionManagement(o =>
                {
                    o.SilentMode = options.SilentMode;
                    o.PropagateConnectionParameterGroups = options.PropagateConnectionParameterGroups;
                })
                .UseSingleFrameHandler();
        }

        /// <summary>
        /// Adds a transport handler capable of receiving and sending single frame parameter groups.
        /// </summary>
        public static T UseSingleFrameHandler<T>(this T configuration)
            where T : J1939CommunicatorConfiguration
        {
            configuration.AddTransportHandler(new SingleFrameTransportHandler());

            return configuration;
        }

        /// <summary>
        /// Adds a transport handler capable of receiving and sending multi packet parameter groups.
        /// </summary>
        public static T UseMultiPacketConnectionManagement<T>(this T configuration, Action<MultiPacketOptions> setupOptions = null)
            where T : J1939CommunicatorConfiguration
        {
            var options = new MultiPacketOptions();
            if (setupOptions != null)
                setupOptions(options);

            configuration.AddTransportHandler(new ConnectionManagementTransportHandler
            {
                SilentMode = options.SilentMode,
                PropagateConnectionParameterGroups = options.PropagateConnectionParameterGroups
            });

            return configuration;
        }
    }
}
