using EvveTra.Can.J1939;
using EvveTra.Can.Messaging;
using EvveTra.Can.Nmea2000.Pgns.Entertainment;

namespace EvveTra.Can.Nmea2000.Pgns
{
    /// <summary>
    /// Status report for one entertainment zone, 22 bytes long.
    /// </summary>
    [ParameterGroup(130569)]
    public class EntertainmentCurrentFileAndStatusPg : J1939ParameterGroupBase
    {

        private uint _radioFrequency;
        
        /// <summary>
        /// Gets or sets the zone number.
        /// </summary>
        /// <value>
        /// The zone number.
        /// </value>
        public ZoneNumber ZoneNumber { get; set; }

        /// <summary>
        /// Gets or sets the type of the audio video source.
        /// </summary>
        /// <value>
        /// The type of the audio video source.
        /// </value>
        public AudioVideoSourceType AudioVideoSourceType { get; set; } = AudioVideoSourceType.NotAvailable;

        /// <summary>
        /// Gets or sets the audio video source number.
        /// </summary>
        /// <value>
        /// The audio video source number.
        /// </value>
        public byte AudioVideoSourceNumber { get; set; }

        /// <summary>
        /// Gets or sets the file identifier.
        /// </summary>
        /// <value>
        /// The file identifier.
        /// </value>
        public uint FileId { get; set; }

        /// <summary>
        /// Gets or sets the status of the play.
        /// </summary>
        /// <value>
        /// The status of the play.
        /// </value>
        public PlayStatus PlayStatus { get; set; } = PlayStatus.NotAvailable;

        /// <summary>
        /// Gets or sets the elapsed track chapter time.
        /// </summary>
        /// <value>
        /// The elapsed track chapter time.
        /// </value>
        public ushort ElapsedTrackChapterTime { get; set; }

        /// <summary>
        /// Gets or sets the track chapter time.
        /// </summary>
        /// <value>
        /// The track chapter time.
        /// </value>
        public ushort TrackChapterTime { get; set; }

        /// <summary>
        /// Gets or sets the repeat status.
        /// </summary>
        /// <value>
        /// The repeat status.
        /// </value>
        public RepeatStatus RepeatStatus { get; set; } = RepeatStatus.DoNotChange;

        /// <summary>
        /// Gets or sets the shuffle status.
        /// </summary>
        /// <value>
        /// The shuffle status.
        /// </value>
        public ShuffleStatus ShuffleStatus { get; set; } = ShuffleStatus.DoNotChange;

        /// <summary>
        /// Gets or sets the save favorite number.
        /// </summary>
        /// <value>
        /// The save favorite number.
        /// </value>
        public byte SaveFavoriteNumber { get; set; }

        /// <summary> 
        /// Gets or sets the play favorite number.
        /// </summary>
        /// <value>
        /// The play favorite number.
        /// </value>
        public byte PlayFavoriteNumber { get; set; }

        /// <summary>
        /// Gets or sets the up down status.
        /// </summary>
        /// <value>
        /// The up down status.
        /// </value>
        public ThumbsUpDownStatus ThumbsUpDownStatus { get; set; }

        /// <summary>
        /// Gets or sets the signal strength.
        /// </summary>
        /// <value>
        /// The signal strength.
        /// </value>
        public byte SignalStrength { get; set; } = 0xFF;

        /// <summary>
        /// Radio Frequency in hertz
        /// </summary>
        public uint RadioFrequency
        {
            // The raw value is in 10 Hz steps; for example, 101100000 Hz is stored as 10110000.
            // Setting a value rounds down to a multiple of 10 Hz.
            get { return _radioFrequency * 10; }
            set { _radioFrequency = (uint)(value / 10); }
        }

        /// <summary>
        /// HD Frequency multicast number
        /// </summary>
        public byte HdFrequencyMulticast { get;  set; }= 0xFF;

        /// <summary>
        /// Never assigned, so it is always false and the message goes multi-frame.
        /// </summary>
        public override bool IsSingleFrame { get; }

        public override Priority DefaultPriority { get; } = Priority.InformationalProprietaryOrDefault;

        public override byte[] GetData()
        {
            // Byte 12 packs shuffle into the high nibble and repeat into the low nibble. Shuffle
            // is not masked, so values above 15 lose their upper bits.
            return new[]
            {
                (byte) ZoneNumber, (byte) AudioVideoSourceType, AudioVideoSourceNumber, (byte)FileId,(byte)(FileId>>8),(byte)(FileId>>16),(byte)(FileId>>24), (byte) PlayStatus,(byte)ElapsedTrackChapterTime,(byte)(ElapsedTrackChapterTime>>8),(byte)TrackChapterTime, (byte)(TrackChapterTime>>8),  (byte)(((byte) ShuffleStatus)<<4 | ((byte) RepeatStatus ) & 0x0F),
                SaveFavoriteNumber, PlayFavoriteNumber, (byte) ThumbsUpDownStatus,  SignalStrength, (byte)_radioFrequency,(byte)(_radioFrequency>>8),(byte)(_radioFrequency>>16),(byte)(_radioFrequency>>24), HdFrequencyMulticast};
        }

        /// <summary>
        /// Reads the layout that GetData writes.
        /// </summary>
        public override void SetData(byte[] data)
        {
            ZoneNumber = (ZoneNumber)data[0];
            AudioVideoSourceType = (AudioVideoSourceType)data[1];
            AudioVideoSourceNumber = data[2];
            FileId = (uint)(data[6] << 24 | data[5] << 16 | data[4] << 8 | data[3]);
            PlayStatus = (PlayStatus)data[7];
            ElapsedTrackChapterTime = (ushort)(data[9] << 8 | data[8]);
            TrackChapterTime = (ushort)(data[11] << 8 | data[10]);
            ShuffleStatus = (ShuffleStatus)(data[12] >> 4);
            RepeatStatus = (RepeatStatus)(data[12] & 0x0F);
            SaveFavoriteNumber = data[13];
            PlayFavoriteNumber = data[14];
            ThumbsUpDownStatus = (ThumbsUpDownStatus)data[15];
            SignalStrength = data[16];
            _radioFrequency = (uint)(data[20] << 24 | data[19] << 16 | data[18] << 8 | data[17]);
            HdFrequencyMulticast = data[21];
        }

        public override IKeyValueCollection GetKeyValues()
        {
            return new KeyValueCollection()
            {
                {"ZoneNumber", string.Format("{0}",ZoneNumber)},
                {"AudioVideoSourceType", string.Format("{0}",AudioVideoSourceType)},
                {"AudioVideoSourceNumber", string.Format("{0}",AudioVideoSourceNumber)},
                {"FileId", string.Format("{0}",FileId)},
                {"PlayStatus", string.Format("{0}",PlayStatus)},
                {"ElapsedTrackChapterTime", string.Format("{0}",ElapsedTrackChapterTime)},
                {"TrackChapterTime", string.Format("{0}",TrackChapterTime)},
                {"RepeatStatus", string.Format("{0}",RepeatStatus)},
                {"ShuffleStatus", string.Format("{0}",ShuffleStatus)},
                {"SaveFavoriteNumber", string.Format("{0}",SaveFavoriteNumber)},
                {"PlayFavoriteNumber", string.Format("{0}",PlayFavoriteNumber)},
                {"ThumbsUpDownStatus", string.Format("{0}",ThumbsUpDownStatus)},
                {"SignalStrength", string.Format("{0}",SignalStrength)},
                {"RadioFrequency", string.Format("{0}",RadioFrequency)},
                {"HdFrequencyMulticast", string.Format("{0}",HdFrequencyMulticast)},
            };
        }

        /// <summary>
        /// Reads each field from a fixed offset in value (7, 9, 11, 13), so value must hold at
        /// least 14 bytes for field 5. Field 4 and fields above 5 are rejected with false.
        /// </summary>
        public override bool SetFieldValue(int fieldNumber, byte[] value)
        {
            switch (fieldNumber)
            {
                case 1:
                    ZoneNumber = (ZoneNumber)value[7];
                    return true;
                case 2:
                    AudioVideoSourceType = (AudioVideoSourceType)value[9];
                    return true;
                case 3:
                    AudioVideoSourceNumber = value[11];
                    return true;
                case 5:
                    PlayStatus = (PlayStatus)value[13];
                    return true;
                default:
                    return false;
            }
        }

        public override string GetName()
        {
            return "Entertainment: Current File and Status";
        }
    }
}
