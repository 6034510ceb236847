/*
 * Encodes and decodes a switch status record of nine fixed bytes, optionally followed by extended
 * error bytes; StructSize is derived from how many there are. Populate fills the properties from
 * the received bytes and only afterwards checks the leading size byte against the computed size.
 */
using System;
using System.Security.Authentication.ExtendedProtection;
using EvveTra.Can.Messaging;
using EvveTra.Infrastructure.Text;

namespace EvveTra.Can.Nmea2000.Pgns.EvveTra.Switch
{
    public class SwitchStatusValue : StatusValueBase
    {
        /// <summary>
        /// Raw byte as carried in byte 5; the public DimminingLevel scales it by ten.
        /// </summary>
        private byte _dimminingLevel;

        /// <summary>
        /// Only Populate changes the type, so a record built locally reports Momentary.
        /// </summary>
        public override SwitchType SwitchType => _switchType;
        public override byte StructSize => (byte) (9 + ExtendedErrorInformation.Length); //! info: 9 = data-bytes of this switch message if no ExtendedErrorInformation is added.


        public bool ServiceUnavailable { get; set; }

        public bool UndercurrentWarningAcknowledged { get; set; }

        public bool FuseTrippedAcknowledged { get; set; }

        public bool UndercurrentWarning { get; set; }

        public bool FuseIsolated { get; set; }

        public bool FuseTrippedInformation { get; set; }

        public bool RunningIndication { get; set; }

        /// <summary>
        /// Integer division drops the last digit: setting 255 stores 25 and reads back 250. Values
        /// of 2560 and above wrap, since 2560/10 = 256 casts to 0.
        /// </summary>
        public ushort DimminingLevel
        {
            get { return (ushort) (_dimminingLevel * 10); }
            set { _dimminingLevel = (byte) (value / 10); }
        }

        public byte RotaryStateFeedback { get; set; }

        public byte OutputFeedbackRunningIndication { get; set; }

        public byte OutputFeedbackErrorCondition { get; set; }

        /// <summary>
        /// Starts empty rather than null; StructSize and GetData both depend on its length.
        /// </summary>
        public byte[] ExtendedErrorInformation { get; set; } = new byte[0];

        private SwitchType _switchType = SwitchType.Momentary;

        public override byte[] GetData()
        {
            var messageBytes = new byte[9 + ExtendedErrorInformation.Length]; //! info: default size of this message is 9 bytes.

            messageBytes[0] = StructSize;
            messageBytes[1] = (byte) StatusUpdateIdentifier;
            messageBytes[2] = (byte) (StatusUpdateIdentifier >> 8);
            messageBytes[3] = (byte) SwitchType;
            // Bit 6 is reserved and always zero; the seven flags fill bit 7 and bits 5 down to 0.
            messageBytes[4] = (byte) (
                ((ServiceUnavailable ? 1 : 0) << 7) |
                (0 << 6) | // Reserved
                ((UndercurrentWarningAcknowledged ? 1 : 0) << 5) |
                ((FuseTrippedAcknowledged ? 1 : 0) << 4) |
                ((UndercurrentWarning ? 1 : 0) << 3) |
                ((FuseIsolated ? 1 : 0) << 2) |
                ((FuseTrippedInformation ? 1 : 0) << 1) |
                ((RunningIndication ? 1 : 0) << 0)
            );
            messageBytes[5] = _dimminingLevel;
            messageBytes[6] = RotaryStateFeedback;
            messageBytes[7] = OutputFeedbackRunningIndication;
            messageBytes[8] = OutputFeedbackErrorCondition;

            // Extended bytes follow from index 9 in order; with three of them the record is 12
            // bytes long and byte 0 holds 12.
            for (var i = 0; i < ExtendedErrorInformation.Length; i++)
            {
                messageBytes[9 + i] = ExtendedErrorInformation[i];
            }

            return messageBytes;
        }

        public override void Populate(byte[] data)
        {
            // Byte 0 is checked only at the end, because the expected size depends on the extended
            // bytes copied below.
            StatusUpdateIdentifier = (ushort) ((data[2] << 8) |
                data[1]);

            _switchType = (SwitchType) data[3];

            ServiceUnavailable = (data[4] & 0x80) > 0;
            UndercurrentWarningAcknowledged = (data[4] & 0x20) > 0;
            FuseTrippedAcknowledged = (data[4] & 0x10) > 0;
            UndercurrentWarning = (data[4] & 0x08) > 0;
            FuseIsolated = (data[4] & 0x04) > 0;
            FuseTrippedInformation = (data[4] & 0x02) > 0;
            RunningIndication = (data[4] & 0x01) > 0;

            _dimminingLevel = data[5];

            RotaryStateFeedback = data[6];
            OutputFeedbackRunningIndication = data[7];
            OutputFeedbackErrorCondition = data[8];

            // With exactly nine bytes, ExtendedErrorInformation is left as it was, so the size
            // check compares against its earlier length.
            if (data.Length > 9)
            {
                ExtendedErrorInformation = new byte[data.Length - 9];
                Array.Copy(data, 9, ExtendedErrorInformation, 0, data.Length - 9);
            }

            var structSize = data[0];
            // A mismatch throws after the properties were already overwritten, so the object keeps
            // the rejected record's values.
            if (structSize != StructSize)
            {
                throw new ArgumentException($"Invalid structsize, expected {StructSize}, received {structSize}");
            }
        }

        public override IKeyValueCollection GetSubKeyValues()
        {
            var keyValues = new KeyValueCollection
            {
                {nameof(StructSize), $"{StructSize}"},
                {nameof(StatusUpdateIdentifier), $"{StatusUpdateIdentifier}"},
                {nameof(SwitchType), $"{SwitchType}"},
                {nameof(ServiceUnavailable), $"{ServiceUnavailable}"},
                {nameof(UndercurrentWarningAcknowledged), $"{UndercurrentWarningAcknowledged}"},
                {nameof(FuseTrippedAcknowledged), $"{FuseTrippedAcknowledged}"},
                {nameof(UndercurrentWarning), $"{UndercurrentWarning}"},
                {nameof(FuseIsolated), $"{FuseIsolated}"},
                {nameof(FuseTrippedInformation), $"{FuseTrippedInformation}"},
                {nameof(RunningIndication), $"{RunningIndication}"},
                {nameof(DimminingLevel), $"{DimminingLevel}"},
                {nameof(RotaryStateFeedback), $"{RotaryStateFeedback}"},
                {nameof(OutputFeedbackRunningIndication), $"{OutputFeedbackRunningIndication}"},
                {nameof(OutputFeedbackErrorCondition), $"{OutputFeedbackErrorCondition}"}
            };

            // Extended bytes are listed as a hex string, and only when there are any.
            if (ExtendedErrorInformation.Length > 0)
            {
                keyValues.Add(nameof(ExtendedErrorInformation), $"{StringFormatting.ByteArrayToHexString(ExtendedErrorInformation)}");
            }

            return keyValues;
        }
    }
}
