/*
 * Codec for the single-frame generic alarm status message. Populate unpacks an 8-byte payload into
 * whole-byte fields and 2-bit flag fields. GetData packs the same fields back at the same bit
 * positions and fills the reserved bits with ones. The packed bytes are written into the public
 * Data array, which is reused when it already holds at least 8 bytes.
 */
using System;
using EvveTra.Can.Messaging;

namespace EvveTra.Can.Rv.Dgns.Alarm
{
    [ParameterGroup(DataGroupNumber.GenericAlarmStatus)]
    public class GenericAlarmStatus : DataGroupBase
    {
        /// <summary>
        /// GetData writes into this array and returns it, so the caller receives this same array
        /// rather than a copy. Populate never sets it.
        /// </summary>
        public byte[] Data { get; set; }
        public byte Instance { get; set; }
        public byte DSA { get; set; }
        public byte AlarmTriggered { get; set; }
        public byte AlarmReady { get; set; }
        public byte AlarmIsAcknowledged { get; set; }
        public byte AutomaticResetEnabled { get; set; }
        public UInt16 ElapsedTimeInMinutes { get; set; }
        public byte DeviceInstance { get; set; }
        public byte FullTimeMonitoringRequired { get; set; }
        public byte AlarmForLogging { get; set; }
        public byte AlarmForUserNotification { get; set; }

        public override bool IsSingleFrame { get { return true; } }

        public override byte[] GetData()
        {
            // A missing or short buffer is replaced by a new 8-byte array; a longer one is kept,
            // and bytes after index 7 are left as they were.
            if (Data == null || Data.Length < 8)
                Data = new byte[8];

            Data[0] = Instance;
            Data[1] = DSA;
            // Each flag takes two bits: AlarmTriggered bits 0–1, AlarmReady 2–3,
            // AlarmIsAcknowledged 4–5, AutomaticResetEnabled 6–7. Values are shifted without
            // masking, so keep each one in 0–3. For example, triggered 1 and ready 1 give 0x05.
            Data[2] = (byte)(AlarmTriggered | (AlarmReady << 2) | (AlarmIsAcknowledged << 4) |
                             (AutomaticResetEnabled << 6));
            // Little-endian order: 300 minutes is 0x012C, sent as 0x2C then 0x01.
            Data[3] = (byte)(ElapsedTimeInMinutes & 0xFF);
            Data[4] = (byte)((ElapsedTimeInMinutes >> 8) & 0xFF);
            Data[5] = DeviceInstance;
            // The two top bits are always set by 0xC0. FullTimeMonitoringRequired 1 and
            // AlarmForUserNotification 1 give 0x01 | 0x10 | 0xC0 = 0xD1.
            Data[6] = (byte)((FullTimeMonitoringRequired & 0x3) | (AlarmForLogging << 2) | (AlarmForUserNotification << 4) | 0xC0);
            Data[7] = 0xFF;

            return Data;
        }

        public override IKeyValueCollection GetKeyValues()
        {
            return new KeyValueCollection
            {
                {"Instance", $"{Instance}"},
                {"DSA", $"{DSA}"},
                {"AlarmTriggered", $"{AlarmTriggered}"},
                {"AlarmReady", $"{AlarmReady}"},
                {"AlarmIsAcknowledged", $"{AlarmIsAcknowledged}"},
                {"AutomaticResetEnabled", $"{AutomaticResetEnabled}"},
                {"ElapsedTimeInMinutes", $"{ElapsedTimeInMinutes}"},
                {"DeviceInstance", $"{DeviceInstance}"},
                {"FullTimeMonitoringRequired", $"{FullTimeMonitoringRequired}"},
                {"AlarmForLogging", $"{AlarmForLogging}"},
                {"AlarmForUserNotification", $"{AlarmForUserNotification}"}
            };
        }

        public override string GetName()
        {
            return "Generic Alarm Status";
        }

        /// <summary>
        /// Reads bytes 0–6 only, so the input needs at least 7 bytes. Bits 6–7 of byte 6 and all of
        /// byte 7 are ignored.
        /// </summary>
        protected override void Populate(byte[] data)
        {
            Instance = data[0];
            DSA = data[1];
            AlarmTriggered = (byte)(data[2] & 3);
            AlarmReady = (byte)((data[2] >> 2) & 3);
            AlarmIsAcknowledged = (byte)((data[2] >> 4) & 3);
            AutomaticResetEnabled = (byte)((data[2] >> 6) & 3);
            ElapsedTimeInMinutes = (ushort)(data[3] | ((ushort)data[4] << 8));
            DeviceInstance = data[5];
            FullTimeMonitoringRequired = (byte)(data[6] & 3);
            AlarmForLogging = (byte)((data[6] >> 2) & 3);
            AlarmForUserNotification = (byte)((data[6] >> 4) & 3);
        }
    }
}
