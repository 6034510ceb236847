using System;
using System.Collections.Generic;

namespace EvveTra.Can.Kvaser
{
    /// <summary>
    /// Lists the channels of the Kvaser interfaces the driver knows.
    /// </summary>
    public static class KvaserChannelEnumerator
    {
        /// <summary>
        /// The driver is initialized once per process, before the first listing or open.
        /// </summary>
        private static readonly Lazy<bool> LibraryInitialized = new Lazy<bool>(() =>
        {
            Canlib.canInitializeLibrary();
            return true;
        });

        internal static void InitializeLibrary()
        {
            _ = LibraryInitialized.Value;
        }

        /// <summary>
        /// Has the driver look for interfaces again, so one plugged in since the last call is
        /// listed, and gives each channel's number, name and the serial number of its interface.
        /// </summary>
        public static IEnumerable<KvaserAdapterInfo> GetChannels()
        {
            InitializeLibrary();
            Canlib.canEnumHardwareEx(out var channelCount);

            var channels = new List<KvaserAdapterInfo>();
            for (var channel = 0; channel < channelCount; channel++)
            {
                Canlib.canGetChannelData(channel, Canlib.canCHANNELDATA_CHANNEL_NAME, out object name).EnsureNoError(channel);
                Canlib.canGetChannelData(channel, Canlib.canCHANNELDATA_CARD_SERIAL_NO, out object serialNumber).EnsureNoError(channel);
                channels.Add(new KvaserAdapterInfo(channel, (string)name, (long)serialNumber));
            }
            return channels;
        }
    }
}
