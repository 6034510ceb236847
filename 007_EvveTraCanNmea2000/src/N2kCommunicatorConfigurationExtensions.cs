/*
 * Registers NMEA 2000 support on a J1939 communicator configuration. UseNmea2000Compability fills
 * one options object through an optional callback. It passes that object's silent-mode and
 * propagation flags to the J1939 compatibility setup, and its fast-packet mode to UseFastPacket.
 */
using System;
using EvveTra.Can.J1939;
using EvveTra.Can.Nmea2000.Handlers;

namespace EvveTra.Can.Nmea2000
{
    public static class N2kCommunicatorConfigurationExtensions
    {
        public static J1939CommunicatorConfiguration UseNmea2000Compability(
            this J1939CommunicatorConfiguration configuration, Action<N2kCompabilityCommunicatorOptions> setupOptions = null)
        {
            var options = new N2kCompabilityCommunicatorOptions();
            // With no callback, the new options keep their default values.
            setupOptions?.Invoke(options);
            return configuration
                .UseJ1939Compability((o) =>
                {
                    o.SilentMode = options.SilentMode;
                    o.PropagateConnectionParameterGroups = options.PropagateConnectionParameterGroups;
                })
                .UseFastPacket((o) => o.FastPacketMode = options.FastPacketMode);
        }

        /// <summary>
        /// The generic T returns the caller's own configuration type, so derived configurations
        /// keep chaining.
        /// </summary>
        public static T UseFastPacket<T>(this T configuration, Action<FastPacketOptions> setupOptions = null) 
            where T:J1939CommunicatorConfiguration
        {
            var config = new FastPacketOptions();
            setupOptions?.Invoke(config);
            // A handler built here is added to the configuration through AddTransportHandler on
            // each call.
            var handler = new FastPacketTransportHandler()
            {
                FastPacketMode = config.FastPacketMode
            };
            configuration.AddTransportHandler(handler);
            return configuration;
        }
    }
}
