using EvveTra.Can.J1939;
using EvveTra.Can.Messaging;
using EvveTra.Can.Nmea2000.Pgns.Entertainment;

namespace EvveTra.Can.Nmea2000.Pgns
{
    /// <summary>
    /// Entertainment configuration packed into byte 0, with six zero padding bytes to make an
    /// 8-byte payload.
    /// </summary>
    [ParameterGroup(130580)]
    public class EntertainmentCurrentFileAndConfigurationPg : J1939ParameterGroupBase
    {
        /// <summary>
        /// Gets or sets the power.
        /// </summary>
        /// <value>
        /// The power.
        /// </value>
        public Power Power { get; set; }

        /// <summary>
        /// Gets or sets the default setting.
        /// </summary>
        /// <value>
        /// The default setting.
        /// </value>
        public Settings DefaultSetting { get; set; } = Settings.DataNotAvailable;

        /// <summary>
        /// Gets or sets the tuner region.
        /// </summary>
        /// <value>
        /// The tuner region.
        /// </value>
        public TunerRegions TunerRegion { get; set; } = TunerRegions.RegionEurope;

        /// <summary>
        /// Gets or sets the favorites.
        /// </summary>
        /// <value>
        /// The favorites.
        /// </value>
        public byte Favorites { get; set; } = 0xFF;

        public override Priority DefaultPriority { get;  } = Priority.InformationalProprietaryOrDefault;

        /// <summary>
        /// Never assigned, so it is always false.
        /// </summary>
        public override bool IsSingleFrame { get;  }

        public override byte[] GetData()
        {
            return new byte[]
            {
                (byte)(((byte)TunerRegion)<<4 | (((byte)DefaultSetting & 0x03)<<2) | (byte) Power & 0x3), Favorites, 0,0,0,0,0,0
            };
        }

        public override void SetData(byte[] data)
        {
            Power = (Power)(data[0] & 0x3);
            DefaultSetting = (Settings)((data[0] >> 2) & 0x3);
            TunerRegion = (TunerRegions)(data[0] >> 4);
            Favorites = data[1];
        }

        public override IKeyValueCollection GetKeyValues()
        {
            return new KeyValueCollection()
            {
                {"Power", string.Format("{0}",Power)},
                {"DefaultSetting", string.Format("{0}",DefaultSetting)},
                {"TunerRegion", string.Format("{0}",TunerRegion)},
                {"Favorites", string.Format("{0}",Favorites)},
            };
        }

        public override bool SetFieldValue(int fieldNumber, byte[] value)
        {
            if (fieldNumber == 1)
            {
                // Power is taken from offset 7 of value, so the array must have at least 8 bytes.
                Power = (Power)(value[7] & 0x3);
                return true;
            }

            return false;
        }
    
        public override string GetName()
        {
            return "Entertainment: System Configuaration Status";
        }
    }
}
