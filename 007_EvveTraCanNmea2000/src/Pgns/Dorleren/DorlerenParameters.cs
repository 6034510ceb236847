/*
 * Maps proprietary NMEA 2000 frames to Dorleren message classes and supplies a generic fast-packet
 * type that keeps the payload as raw bytes. The resolver first sorts by PGN: the fast-packet set,
 * PGN 61184 (single frame), or anything else. For the first two groups it reads an 11-bit
 * manufacturer code from bytes 0 and 1 and a little-endian manufacturer-specific id from bytes 2
 * and 3. It then returns a specific message type or the matching generic type. The generic
 * fast-packet class lets the base type parse the header and copies what follows into Data.
 */
using System;
using System.Linq;
using EvveTra.Can.J1939;
using EvveTra.Can.Messaging;
using EvveTra.Infrastructure.Text;

namespace EvveTra.Can.Nmea2000.Pgns.Dorleren
{
    /// <summary>
    /// Thrown with the parameter group instance it concerns, so a handler can inspect the message
    /// that caused it.
    /// </summary>
    public class ParameterGroupException : Exception
    {
        public DorlerenProprietaryPgBase DorlerenIopInst { get; set; }

        public ParameterGroupException(string message, DorlerenProprietaryPgBase iopInst) : base(message)
        {
            DorlerenIopInst = iopInst;
        }
    }

    /// <summary>
    /// Picks a Dorleren message type from the PGN, the manufacturer code and the
    /// manufacturer-specific id in bytes 2 and 3.
    /// </summary>
    public class DorlerenConditionalParameterGroupTypeResolver : IConditionalParameterGroupTypeResolver
    {
        public byte Priority { get; } = 11;

        public Type Resolve(int pgn, ConditionalParameterGroupTypeResolverContext context)
        {
            // PGNs 130816–131071 and 126720 resolve only to fast-packet types.
            if ((pgn >= 130816 &&
                 pgn <= 131071)
                ||
                pgn == 126720
                )
            {
                // Frames from any other manufacturer get null here instead of a Dorleren type.
                if (!IsDorlerenManufacturer(context.Data))
                {
                    return null;
                }

                // Little-endian id from bytes 2 and 3, e.g. data[2]=0x34 and data[3]=0x12 give
                // 0x1234; Data must hold at least four bytes.
                var manSpecId = (context.Data[3] << 8) | context.Data[2];

                if (manSpecId == (int) DorlerenControllerManSpecId.MfdControllerApiKeysSupported)
                {
                    return typeof(MfdControlApiKeysSupportedPg);
                }

                if (manSpecId == (int)DorlerenControllerManSpecId.MfdControllerApiKeyStatus)
                {
                    return typeof(MfdControlApiKeyStatusPg);
                }
                // Fast-packet ids that are not recognised fall back to the generic Dorleren
                // fast-packet type.
                return typeof(DorlerenProprietaryFastpacketGenericPg);
            }

            // PGN 61184 resolves only to single-frame types.
            if (pgn == 61184)
            {
                if (!IsDorlerenManufacturer(context.Data))
                {
                    return null;
                }

                var manSpecId = (context.Data[3] << 8) | context.Data[2];

                if (manSpecId == (int) DorlerenControllerManSpecId.MfdControllerApiKeyStatus)
                {
                    return typeof(MfdControlApiKeyStatusSingleFramePg);
                }

                return typeof(DorlerenProprietarySingleFrameGenericPg);
            }

            // Any other PGN gets the generic fast-packet type without a manufacturer check.
            return typeof(DorlerenProprietaryFastpacketGenericPg);
        }

        private bool IsDorlerenManufacturer(byte[] data)
        {
            // The code is 11 bits: all of data[0] plus the low three bits of data[1]. For example,
            // data[0]=0x89 and data[1]=0x9A give (0x02 << 8) | 0x89 = 0x289; the upper five bits
            // of data[1] are ignored.
            var manfufacturerCode = ((data[1] & 0x07) << 8) | (data[0]);
            return manfufacturerCode == (int) FastPacketManufacturerCode.Dorleren;
        }
    }

    [ParameterGroup(typeof(DorlerenConditionalParameterGroupTypeResolver), 126720)]
    public class DorlerenProprietaryFastpacketGenericPg : DorlerenProprietaryPgBase
    {
        public byte[] Data { get; set; }

        public override bool IsSingleFrame
        {
            get { return false; }
        }

        public override string GetName()
        {
            return "Dorleren IOP Fastpacket - Generic";
        }

        protected override System.Collections.Generic.IEnumerable<byte> ToBytes()
        {
            return base.ToBytes().Concat(Data);
        }

        /// <summary>
        /// The offset returned by base.Populate is not used; the payload split is fixed at byte 6,
        /// and input shorter than 6 bytes gives a negative array length, which throws.
        /// </summary>
        protected override int Populate(byte[] data)
        {
            base.Populate(data);
            // Assumes the Dorleren header takes exactly 6 bytes; the rest is kept raw in Data.
            Data = new byte[data.Length - 6];
            Array.Copy(data, 6, Data, 0, data.Length - 6);

            // Reports the whole input as consumed.
            return data.Length;
        }

        public override IKeyValueCollection GetKeyValues()
        {
            var fieldDescriptors = base.GetKeyValues();
            fieldDescriptors.Add("Data", StringFormatting.ByteArrayToHexString(Data, ","));
            return fieldDescriptors;
        }
    }
}
