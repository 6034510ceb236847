using System;
using System.Collections.Generic;
using System.Linq;
using EvveTra.Can.Messaging;
using EvveTra.Can.Nmea2000.Pgns.EvveTra.UnitControl;

namespace EvveTra.Can.Nmea2000.Pgns.EvveTra
{
    /// <summary>
    /// Proprietary unit control message. After the base header it carries a unit type byte and a
    /// control count byte, then that many ControlDataInfo entries back to back.
    /// </summary>
    [ParameterGroup(typeof(EvveTraConditionalParameterGroupTypeResolver), 126720)]
    public sealed class UnitControlPg : EvveTraProprietaryFastpacketPgBase
    {
        /// <summary>
        /// Returns the (manufacturer NMEA2000) PGN, which is used as identifier for NMEA messages
        /// </summary>
        public override int EvveTraPgn => 100501;

        /// <summary>
        /// Type of unit this command is intended for.
        /// </summary>
        public UnitTypeCode UnitType { get; set; }

        /// <summary>
        /// The number of unit controls this package controls
        /// </summary>
        public byte NumberOfControls { get; set; }

        public List<ControlDataInfo> ControlDataInfoList { get; set; }

        public UnitControlPg()
        {
            ControlDataInfoList = new List<ControlDataInfo>();
        }

        protected override int Populate(byte[] data)
        {
            var byteStart = base.Populate(data);

            if (byteStart < 0 || byteStart + 2 > data.Length)
            {
                throw new ArgumentException($"Invalid data length, expected at least {byteStart + 2}, received {data.Length}");
            }

            UnitType = (UnitTypeCode) data[byteStart];
            NumberOfControls = data[byteStart + 1];

            byteStart += 2;

            // Entries are read by the count byte, not by the bytes left, and each entry starts
            // where the previous one ended. Populate adds to ControlDataInfoList without clearing
            // it.
            for (var i = 0; i < NumberOfControls; i++)
            {
                var controlDataInfo = new ControlDataInfo();
                // The entry is added before it is read. When its Populate throws, the list already
                // holds it with default values.
                ControlDataInfoList.Add(controlDataInfo);

                byteStart = controlDataInfo.Populate(data, byteStart);
            }

            // Always reports the whole array as consumed, so bytes after the last control are
            // ignored.
            return data.Length;
        }
        
        protected override IEnumerable<byte> ToBytes()
        {
            var bytes = base.ToBytes().Concat(new []
            {
                (byte) UnitType,
                NumberOfControls,
            });

            // NumberOfControls is written as set, not taken from the list count. The two must
            // match, or a receiver reads a different number of entries.
            foreach (var controlDataInfo in ControlDataInfoList)
            {
                bytes = bytes.Concat(controlDataInfo.GetData());
            }

            return bytes;
        }

        /// <summary>
        /// Returns a key/value collection which contains values of the Parameter Group.
        /// </summary>
        /// <returns>IKeyValueCollection containing label, value</returns>
        public override IKeyValueCollection GetKeyValues()
        {
            var keyValues = base.GetKeyValues();

            keyValues.Add(nameof(UnitType), $"{UnitType}");
            keyValues.Add(nameof(NumberOfControls), $"{NumberOfControls}");

            foreach (var controlDataInfo in ControlDataInfoList)
            {
                keyValues.Add(controlDataInfo.GetKeyValues());
            }

            return keyValues;
        }

        /// <summary>
        /// Returns name of the NMEA Parameter Group.
        /// </summary>
        /// <returns>Name of the Parameter Group</returns>
        public override string GetName()
        {
            return "EvveTra: Unit Control";
        }
    }
}
