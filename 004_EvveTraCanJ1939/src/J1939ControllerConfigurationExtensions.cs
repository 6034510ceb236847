using System;
using EvveTra.Can.J1939.Handlers;

namespace EvveTra.Can.J1939
{
    public static class J1939ControllerConfigurationExtensions
    {
        /// <summary>
        /// Sets up minimal but fully J1939 compliant configuration.
        /// </summary>
        public static J1939ControllerConfiguration UseJ1939Compability(this J1939ControllerConfiguration configuration, Action<J1939CompabilityControllerOptions> setupOptions = null)
        {
            var options = new J1939CompabilityControllerOptions();
            if (setupOptions != null)
                setupOptions(options);

            // The single frame and multi packet handlers are added through the base extension
            // methods, which remain usable on this type because it derives from
            // J1939CommunicatorConfiguration.
            return configuration
                    .UseMultiPacketConnectionManagement(o =>
                    {
                        o.SilentMode = options.SilentMode;
                        o.PropagateConnectionParameterGroups = options.PropagateConnectionParameterGroups;
                    })
                    .UseSingleFrameHandler()
                    .UseIsoRequestHandler()
                    .UseAddressClaimRequestHandler()
                    .UseAddressClaimUpdateHandler();
        }

        /// <summary>
        /// Sets up minimal required J1939 controller configuration. Requires other frameworks to be installed.
        /// </summary>
        public static J1939ControllerConfiguration UseJ1939Minimal(this J1939ControllerConfiguration configuration, Action<J1939CompabilityControllerOptions> setupOptions = null)
        {
            var options = new J1939CompabilityControllerOptions();
            if (setupOptions != null)
                setupOptions(options);

            return configuration
                .UseMultiPacketConnectionManagement(o =>
                {
                    o.SilentMode = options.SilentMode;
                    o.PropagateConnectionParameterGroups = options.PropagateConnectionParameterGroups;
                })
                .UseSingleFrameHandler()
                .UseIsoRequestHandler()
                .UseAddressClaimRequestHandler();
        }

        /// <summary>
        /// Adds a new J1939 parameter group received handler capable of responding with requested parameter groups.
        /// </summary>
        public static T UseIsoRequestHandler<T>(this T configuration)
            where T : J1939ControllerConfiguration
        {
            // Registered as a received handler, not a request handler, so it sees every incoming
            // request.
            configuration.AddParameterGroupReceivedHandler(new IsoRequestReceivedHandler());

            return configuration;
        }

        /// <summary>
        /// Adds a new J1939 parameter group request handler capable of responding with address claims to requests.
        /// </summary>
        public static T UseAddressClaimRequestHandler<T>(this T configuration)
            where T : J1939ControllerConfiguration
        {
            // Gets the configuration itself so it can build the claim from the current NAME
            // fields.
            configuration.AddParameterGroupRequestHandler(new IsoAddressClaimRequestHandler(configuration));

            return configuration;
        }

        /// <summary>
        /// Adds a new J1939 parameter group update handler capable of responding with address claims to other address claims.
        /// </summary>
        public static T UseAddressClaimUpdateHandler<T>(this T configuration)
            where T : J1939ControllerConfiguration
        {
            configuration.AddParameterGroupUpdateHandler(new IsoAddressClaimUpdateHandler(configuration));

            return configuration;
        }
    }
}
