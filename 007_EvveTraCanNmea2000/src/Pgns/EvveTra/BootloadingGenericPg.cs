/*
 * Fallback view of any bootloading message on EvveTra PGN 200100. It reads only the group function
 * byte after the fast-packet header and keeps the input for hex logging. Unlike BootloadingPgBase,
 * it has no socket id.
 */
using System.Collections.Generic;
using System.Linq;
using EvveTra.Can.Messaging;
using EvveTra.Infrastructure.Text;

namespace EvveTra.Can.Nmea2000.Pgns.EvveTra
{
    [ParameterGroup(typeof(EvveTraConditionalParameterGroupTypeResolver), 126720)]
    public sealed class BootloadingGenericPg : EvveTraProprietaryFastpacketPgBase
    {
        public byte GroupFunction { get; set; }
        public byte[] SubData;

        public override int EvveTraPgn => 200100;

        protected override IEnumerable<byte> ToBytes()
        {
            var data = new byte[11];
            data[0] = GroupFunction;
            return base.ToBytes().Concat(data);
        }

        protected override int Populate(byte[] data)
        {
            var count = base.Populate(data);
            GroupFunction = data[count];
            // SubData refers to the whole received array, header bytes included, not just the
            // bytes after the group function.
            SubData = data;
            return data.Length;
        }

        public override IKeyValueCollection GetKeyValues()
        {
            var result = base.GetKeyValues();
            result.Add("GroupFunction", $"{GroupFunction}");
            result.Add("SubData", $"{SubData.ByteArrayToHexString(",")}");
            return result;
        }

        public override string GetName()
        {
            return "EvveTra Bootloader: Generic";
        }
    }
}
