/*
 * Builds an NMEA 2000 controller by registering handlers on an N2kControllerConfiguration.
 * UseNmea2000Compability feeds one options object into the J1939 compatibility setup, fast-packet
 * handling and a recurring heartbeat. It then registers request handlers for product information,
 * configuration information and PGN lists, plus received handlers for request and command group
 * functions. Last, it adds a product-information update handler. UseNmea2000Minimal applies only
 * the J1939 minimal setup and fast packets. Each helper returns the same configuration, so calls
 * can be chained.
 */
using EvveTra.Can.J1939;
using System;
using EvveTra.Can.Nmea2000.Handlers;

namespace EvveTra.Can.Nmea2000
{
    public static class N2kControllerExtensions
    {
        /// <summary>
        /// Adds nothing to the communicator options; the compatibility options below extend it with
        /// a heartbeat interval.
        /// </summary>
        public class N2kMinimalSetupControllerOptions : N2kCompabilityCommunicatorOptions
        {
        }

        public class N2kCompabilityControllerOptions : N2kMinimalSetupControllerOptions
        {
            /// <summary>
            /// UseNmea2000Compability passes this value to UseSendHeartBeat.
            /// </summary>
            public TimeSpan HeartBeatInterval { get; set; } = TimeSpan.FromSeconds(5);
        }
        
        
        /// <summary>
        /// UseN2kCompability introduces commonly used handlers for an Nmea2000 device.
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="setupOptions">Configure options such as silentmode modes etc.</param>
        /// <returns></returns>
        public static N2kControllerConfiguration UseNmea2000Compability(this N2kControllerConfiguration configuration,
            Action<N2kCompabilityControllerOptions> setupOptions = null)
        {
            var options = new N2kCompabilityControllerOptions();
            setupOptions?.Invoke(options);

            configuration.UseJ1939Compability((o) =>
            {
                // Only the silent-mode and propagation flags are forwarded to the J1939 setup.
                o.SilentMode = options.SilentMode;
                o.PropagateConnectionParameterGroups = options.PropagateConnectionParameterGroups;
            });
            // The command group function handler is registered without a callback, so it gets
            // default CommandGroupFunctionHandlerOptions.
            configuration
                .UseFastPacket((o) => o.FastPacketMode = options.FastPacketMode)
                .UseSendHeartBeat(options.HeartBeatInterval)
                .UseProductionInformationRequestHandler()
                .UseRequestGroupFunctionReceivedHandler()
                .UseConfigurationInformationRequestHandler()
                .UseCommandGroupFunctionReceivedHandler()
                .UsePgnListRequestHandler();
            // Both this update handler and the request handler from
            // UseProductionInformationRequestHandler are built from the same configuration.
            configuration.AddParameterGroupUpdateHandler(new ProductInformationUpdateHandler(configuration));
            return configuration;
        }

        public static N2kControllerConfiguration UseNmea2000Minimal(this N2kControllerConfiguration configuration,
            Action<N2kMinimalSetupControllerOptions> setupOptions = null)
        {
            var config = new N2kMinimalSetupControllerOptions();
            setupOptions?.Invoke(config);

            // UseJ1939Minimal takes no options. Of the values set through the callback, only
            // FastPacketMode is read here.
            configuration.UseJ1939Minimal();
            configuration
                .UseFastPacket((o) => o.FastPacketMode = config.FastPacketMode);

            return configuration;
        }

        /// <summary>
        /// Sends the Heartbeat NPG every interval as configured in <paramref name="interval"/>
        /// </summary>
        public static N2kControllerConfiguration UseSendHeartBeat(this N2kControllerConfiguration configuration,
            TimeSpan? interval = null)
        {
            var handler = new HeartbeatRecurringHandler();
            // A null interval keeps the handler's own default RecurringInterval.
            handler.RecurringInterval = interval ?? handler.RecurringInterval;
            configuration.AddRecurringAction(handler);
            return configuration;
        }

        /// <summary>
        /// Adds handler which listens for ProductInformationRequest
        /// </summary>
        public static N2kControllerConfiguration UseProductionInformationRequestHandler(
            this N2kControllerConfiguration configuration)
        {
            // The handler receives the configuration, which holds the product fields such as
            // ModelId and SoftwareVersion.
            configuration.AddParameterGroupRequestHandler(new ProductInformationRequestHandler(configuration));
            return configuration;
        }

        /// <summary>
        /// Adds handler which listens for ConfigurationInformationRequest with description1 and description2
        /// </summary>
        public static N2kControllerConfiguration UseConfigurationInformationRequestHandler(
            this N2kControllerConfiguration configuration)
        {
            configuration.AddParameterGroupRequestHandler(new ConfigurationInformationRequestHandler(configuration));
            return configuration;
        }

        /// <summary>
        /// Adds handler which lists all PGN's that the device is able to receive 
        /// </summary>
        public static N2kControllerConfiguration UsePgnListRequestHandler(
            this N2kControllerConfiguration configuration)
        {
            configuration.AddParameterGroupRequestHandler(new PgnListRequestHandler(configuration));
            return configuration;
        }

        /// <summary>
        /// Adds handler which supports responding to RequestGroupFunctions for any PGN 
        /// </summary>
        public static N2kControllerConfiguration UseRequestGroupFunctionReceivedHandler(
            this N2kControllerConfiguration configuration)
        {
            // Unlike the request handlers, this handler is built without the configuration.
            configuration.AddParameterGroupReceivedHandler(new RequestGroupFunctionReceivedHandler());
            return configuration;
        }

        /// <summary>
        /// Adds handler which supports responding to CommandGroupFunctions for any PGN 
        /// </summary>
        public static N2kControllerConfiguration UseCommandGroupFunctionReceivedHandler(
            this N2kControllerConfiguration configuration,
            Action<CommandGroupFunctionHandlerOptions> configureOptions = null)
        {
            // With no callback, the handler receives default options.
            var options = new CommandGroupFunctionHandlerOptions();
            configureOptions?.Invoke(options);
            configuration.AddParameterGroupReceivedHandler(new CommandGroupFunctionReceivedHandler(options));
            return configuration;
        }
    }
}
