/*
 * Reads and writes a channel status message: a count byte followed by per-channel reports of
 * varying length, each opening with a four-byte header of size, channel number, alternate setting
 * and channel type. ChannelStatusPg.Populate reads each report's type byte to pick its class, lets
 * that report parse itself from its start index, and moves on to the index the report returns.
 * ToBytes does the reverse, putting each report's GetData after the count. GetKeyValues flattens
 * the message and every report into one key/value list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EvveTra.Can.Messaging;

namespace EvveTra.Can.Nmea2000.Pgns.EvveTra
{
    /// <summary>
    /// Proprietary fast-packet PGN 126720. The resolver is given the type, presumably to pick this
    /// class by its EvveTraPgn.
    /// </summary>
    [ParameterGroup(typeof (EvveTraConditionalParameterGroupTypeResolver), 126720)]
    public class ChannelStatusPg: EvveTraProprietaryFastpacketPgBase
    {
        /// <summary>
        /// Filled by Populate in wire order; ToBytes and GetKeyValues walk it in the same order.
        /// </summary>
        public List<ChannelReport> Reports { get; set; }
        /// <summary>
        /// Only GetKeyValues reads this; ToBytes writes Reports.Count instead, and Populate uses
        /// the count byte from the message without storing it here.
        /// </summary>
        public Byte ReportCount { get; set; }

        public override int EvveTraPgn { get {return 100600;} }
        
        public ChannelStatusPg()
        {
            // Starts empty, so Populate can append and ToBytes can run with no reports, writing
            // just a count byte of 0.
            Reports = new List<ChannelReport>();
        }
        
        protected override IEnumerable<Byte> ToBytes()
        {
            // The count goes first as one byte; the cast keeps only the low eight bits, so 256
            // reports would be written as 0.
            var result = new List<byte>(){(byte) Reports.Count};
            foreach (var report in Reports)
            {
                var reportData = report.GetData().ToList();
                // Reports built in code have ReportSizeBytes 0, since only ChannelReport's parsing
                // can set it, so the real length is patched in here. Example: a
                // DigitalDcOutputReport gives 4 header bytes plus 1 status byte, so its size byte
                // becomes 5; a millivolt analogue report gives 4 + 1 + 2 = 7.
                if (reportData[0] == 0) reportData[0] = (byte) reportData.Count;
                result.AddRange(reportData);
            }
            // The base class's bytes come first, then the count and the reports.
            return base.ToBytes().Concat(result);
        }
        
        protected override Int32 Populate(Byte[] data)
        {
            // The base returns the index just past its own fields, where the report count byte
            // sits.
            var startIx = base.Populate(data);

            var reportCount = data[startIx];
            var reportStartIx = startIx + 1;
            // Each pass needs reportStartIx on the first header byte of the next report, which is
            // why every report Populate and ParseUnknown returns the start index plus the report's
            // size byte.
            for (var i = 0; i < reportCount; i++)
            {
                ChannelReport report;
                // The type is the fourth header byte, so it can be read before any report object
                // exists. Example: a header of 05 02 00 30 has type 0x30 = 48, which picks
                // DigitalDcOutputReport.
                var channelType = ChannelReport.ParseChannelType(data, reportStartIx);
                switch (channelType)
                {
                    case 48:
                        report = new DigitalDcOutputReport();
                        break;
                    case 57:
                        report = new DigitalDcInputReport();
                        break;
                    case 64:
                        report = new AnalogueDcInputReport();
                        break;
                    default:
                        report = new ChannelReport();
                        break;
                }

                //In case of unknown channel types, do not give an exception on the rest.
                if (report.GetType() == typeof(ChannelReport))
                {
                    // ParseUnknown reads the header and records where the raw payload starts, so
                    // UnknownChannelData can return it unparsed.
                    reportStartIx = report.ParseUnknown(data, reportStartIx);
                }
                else
                {
                    reportStartIx = report.Populate(data, reportStartIx);
                }

                // Unknown types are kept as plain ChannelReport entries, so the list still holds
                // one entry per report read.
                Reports.Add(report);
            }
            
            // The whole message is reported as consumed, whatever the report sizes add up to.
            return data.Length;
        }

        public override IKeyValueCollection GetKeyValues()
        {
            var keyValues = base.GetKeyValues();
            
            keyValues.Add("ReportCount", $"{ReportCount}");
            // Report keys are appended in list order with no prefix, so several reports add the
            // same key names; for example, two reports each add ChannelNr.
            foreach (var report in Reports)
            {
                foreach (var keyValue in report.GetKeyValues())
                {
                    keyValues.Add(keyValue.Key, keyValue.Value);
                }    
            }
            return keyValues;
        }

        public override string GetName()
        {
            return "EvveTra: Channel Status";
        }
    }

    public class ChannelReport
    {
        /// <summary>
        /// Header length shared by every report; Populate returns the index just past it.
        /// </summary>
        private const int _headerSize = 4;
        
        /// <summary>
        /// Total report length in bytes, header included, read from the first header byte;
        /// subclasses add it to the start index to find the next report.
        /// </summary>
        public Byte ReportSizeBytes { get; private set; }
        public Byte ChannelNr { get; set; }
        public Byte AlternateSetting { get; set; }
        public Byte ChannelType { get; set; }
        /// <summary>
        /// Everything from this report's first header byte to the end of the message, later reports
        /// included; set by Populate.
        /// </summary>
        public Byte[] Data { get; protected set; }
        public byte[] UnknownChannelData
        {
            get
            {
                // Only ParseUnknown sets the start index, so reports of a known type return null
                // here.
                if (!UnknownChannelDataStartIndex.HasValue)
                {
                    return null;
                }
                // Example: a report with size 9 yields Data[4] through Data[8], the five bytes
                // after the header.
                var result = Data.Skip(UnknownChannelDataStartIndex.Value)
                    .Take(ReportSizeBytes - _headerSize)
                    .ToArray();
                return result;
            }
        }
        
        /// <summary>
        /// Header in wire order: size, 0-based channel number, alternate setting and type;
        /// subclasses append their status bytes after it.
        /// </summary>
        public virtual IEnumerable<Byte> GetData()
        {
            // ChannelNr is stored 1-based, so 1 is taken off to write the 0-based wire value.
            var result = new List<byte> {ReportSizeBytes, (byte)(ChannelNr - 1), AlternateSetting, ChannelType};
            return result;
        }
        
        /// <summary>
        /// Status bytes after the header, or after the signal-type byte for analogue reports;
        /// subclasses set them on parsing and rebuild them in GetData.
        /// </summary>
        public byte[] StatusData { get; protected set; }
        public Int32? UnknownChannelDataStartIndex { get; protected set; }

        internal static Byte ParseChannelType(Byte[] data, Int32 reportStartIx)
        {
            // Reads offset 3 from the report start, so at least four bytes must remain from there.
            return data[reportStartIx+3];
        }

        internal Int32 ParseUnknown(Byte[] data, Int32 reportStartIx)
        {
            // The index returned is absolute in the message, but UnknownChannelData applies it to
            // Data, which begins at reportStartIx, so it is made relative to Data.
            var bufferIndex = Populate(data, reportStartIx);
            UnknownChannelDataStartIndex = bufferIndex - reportStartIx;
                    
            // Skips the whole report by its declared size, whatever its payload holds.
            return reportStartIx + ReportSizeBytes;
        }
        
        internal virtual Int32 Populate(Byte[] data, Int32 reportStartIx)
        {
            Data = data.Skip(reportStartIx).ToArray();
            ReportSizeBytes = data[reportStartIx];
            // The wire value is 0-based; adding 1 makes wire 0 channel 1, and GetData subtracts it
            // again. Wire 255 wraps to 0 through the byte cast.
            ChannelNr = (byte)(data[reportStartIx + 1] + 1);
            AlternateSetting = data[reportStartIx + 2];
            ChannelType = ParseChannelType(data, reportStartIx);

            // Returns the index of the first byte after the header, where subclass payloads begin.
            return reportStartIx + _headerSize;
        }

        public virtual IKeyValueCollection GetKeyValues()
        {
            return new KeyValueCollection(){ 
                {"ChannelNr", $"{ChannelNr}"},
                {"ReportSizeBytes", $"{ReportSizeBytes}"},
                {"ChannelNr", $"{ChannelNr}"},
                {"AlternateSetting", $"{AlternateSetting}"},
                {"ChannelType", $"{ChannelType}"}                
            };
        }
    }
    
    public class AnalogueDcInputReport : ChannelReport
    {
        /// <summary>
        /// Read from the byte after the header; it decides which of the nullable value properties
        /// below is filled, and the others stay null.
        /// </summary>
        public ChannelStatus.AnalogSignalType SignalType { get; set; }
        public UInt16? MilliVolt { get; set; } 
        public UInt16? MicroAmpere { get; set; } 
        public UInt16? AbsoluteOhm { get; set; } 
        public FireAlarmInfo FireAlarm { get; set; } 
        public int? SwitchNumber { get; set; } 
        
        internal override int Populate(byte[] data, int reportStartIx)
        {
            var startIx = base.Populate(data, reportStartIx);
            try
            {
                // The byte is cast straight to the enum, so values without a named member keep
                // their number and match none of the cases below, leaving StatusData unset.
                SignalType = (ChannelStatus.AnalogSignalType) data[startIx];
            }
            catch (InvalidCastException)
            {
                SignalType = ChannelStatus.AnalogSignalType.Unknown;
            }
            
            switch (SignalType)
            {
                case ChannelStatus.AnalogSignalType.AbsoluteVoltageMilliVolt:
                    ParseAbsoluteVoltageMilliVolt(data, startIx);
                    break;
                case ChannelStatus.AnalogSignalType.AbsoluteVoltageMicroAmpere:
                    ParseAbsoluteVoltageMicroAmpere(data, startIx);
                    break;
                case ChannelStatus.AnalogSignalType.AbsoluteOhm:
                    ParseAbsoluteOhm(data, startIx);
                    break;
                case ChannelStatus.AnalogSignalType.FireAlarm:
                    ParseFireAlarm(data, startIx);
                    break;
                case ChannelStatus.AnalogSignalType.Multiswitch:
                    ParseMultiSwitch(data, startIx);
                    break;
            }
            // Advances by the declared size, not by how many payload bytes were read.
            return reportStartIx + this.ReportSizeBytes;
        }

        private void ParseAbsoluteVoltageMilliVolt(byte[] data, int startIx)
        {
            // StatusData runs to the end of the message, but only its first two bytes are read, in
            // the platform's byte order (little-endian on common hardware). Example: bytes E8 03
            // give 1000 mV.
            StatusData = data.Skip(startIx + 1).ToArray();
            MilliVolt = BitConverter.ToUInt16(StatusData, 0);
        }
            
        private void ParseAbsoluteVoltageMicroAmpere(byte[] data, int startIx)
        {
            StatusData = data.Skip(startIx + 1).ToArray();
            MicroAmpere = BitConverter.ToUInt16(StatusData, 0);
        }

        private void ParseAbsoluteOhm(byte[] data, int startIx)
        {
            StatusData = data.Skip(startIx + 1).ToArray();
            AbsoluteOhm = BitConverter.ToUInt16(StatusData, 0);
        }
        
        private void ParseFireAlarm(byte[] data, int startIx)
        {
            StatusData = data.Skip(startIx + 1).ToArray();
            // FireAlarmInfo reads the low five bits of the first status byte.
            FireAlarm = new FireAlarmInfo();
            FireAlarm.Parse(StatusData);
        }
        
        private void ParseMultiSwitch(byte[] data, int startIx)
        {
            // Only this report's payload: its size less the 4 header bytes and the signal-type byte.
            StatusData = data.Skip(startIx + 1).Take(ReportSizeBytes - 5).ToArray();
            // BitArray numbers bits from the least significant bit of the first byte, and the loop
            // keeps the lowest set bit. Example: payload 00 04 has only bit 2 of the second byte
            // set, giving SwitchNumber 10; an all-zero payload leaves SwitchNumber null.
            var bitArray = new BitArray(StatusData);
            for (int i = 0; i < bitArray.Length; i++)
            {
                if (!bitArray[i]) continue;
                SwitchNumber = i;
                break;
            }
        }
        
        public override IKeyValueCollection GetKeyValues()
        {
            var keyValues = base.GetKeyValues();
            // Only the millivolt, microampere and multiswitch cases add a value key; other signal
            // types list just the signal type.
            keyValues.Add("SignalType", $"{SignalType}");
            switch (SignalType)
            {
                case ChannelStatus.AnalogSignalType.AbsoluteVoltageMilliVolt:
                    keyValues.Add("MilliVolt", $"{MilliVolt}mV");
                    break;
                case ChannelStatus.AnalogSignalType.AbsoluteVoltageMicroAmpere:
                    keyValues.Add("MicroAmpere", $"{MicroAmpere}uA");
                    break;
                case ChannelStatus.AnalogSignalType.Multiswitch:
                    keyValues.Add("SwitchNumber", $"{SwitchNumber}");
                    break;
            }

            return keyValues;
        }

        public override IEnumerable<byte> GetData()
        {
            switch (this.SignalType)
            {
                case ChannelStatus.AnalogSignalType.AbsoluteVoltageMilliVolt:
                    // StatusData is rebuilt from the typed properties, so changed values are
                    // written out; a null value is written as 0.
                    this.StatusData = BitConverter.GetBytes(this.MilliVolt.GetValueOrDefault());
                    break;
                case ChannelStatus.AnalogSignalType.AbsoluteVoltageMicroAmpere:
                    this.StatusData = BitConverter.GetBytes(this.MicroAmpere.GetValueOrDefault());
                    break;
                case ChannelStatus.AnalogSignalType.AbsoluteOhm:
                    this.StatusData = BitConverter.GetBytes(this.AbsoluteOhm.GetValueOrDefault());
                    break;
                case ChannelStatus.AnalogSignalType.FireAlarm:
                    // FireAlarm must be set when the signal type is FireAlarm.
                    this.StatusData = this.FireAlarm.GetData().ToArray();
                    break;
                case ChannelStatus.AnalogSignalType.Multiswitch:
                    // One byte, or as many as the parsed payload had; a switch number past them
                    // throws ArgumentOutOfRangeException.
                    var bitArray = new BitArray(Math.Max(8, (this.StatusData?.Length ?? 0) * 8));
                    if (this.SwitchNumber.HasValue)
                    {
                        bitArray[this.SwitchNumber.Value] = true;
                    }

                    this.StatusData = BitHelper.ToByteArray(bitArray);
                    break;
            }

            var signalTypeData = new List<byte> {(byte) this.SignalType};
            // Wire layout: header, one signal-type byte, then the payload. The leading size byte
            // stays as parsed, or is patched by ChannelStatusPg.ToBytes when it is 0.
            return base.GetData().Concat(signalTypeData).Concat(this.StatusData);
        }
    }
    
    public class DigitalDcInputReport : ChannelReport
    {
        public bool IsClosedToMinus { get; set; }
        public bool IsOpenToMinus { get; set; }
        public bool IsClosedToPlus { get; set; }
        public bool IsOpenToPlus { get; set; }

        internal override int Populate(byte[] data, int reportStartIx)
        {
            var startIx = base.Populate(data, reportStartIx);
            // Only the single byte after the header is taken as status, whatever the declared
            // size.
            this.StatusData = new byte[] {data[startIx]};
            var bitArray = new BitArray(this.StatusData);
            // Bits 0 to 3 of that byte, least significant first, map to the four contact states;
            // bits 4 to 7 are ignored.
            this.IsClosedToMinus = bitArray[0];
            this.IsOpenToMinus = bitArray[1];
            this.IsClosedToPlus = bitArray[2];
            this.IsOpenToPlus = bitArray[3];
            return reportStartIx + this.ReportSizeBytes;
        }
        public override IKeyValueCollection GetKeyValues()
        {
            var keyValues = base.GetKeyValues();
            keyValues.Add("IsClosedToMinus", $"{IsClosedToMinus}");
            keyValues.Add("IsOpenToMinus", $"{IsOpenToMinus}");
            keyValues.Add("IsClosedToPlus", $"{IsClosedToPlus}");
            keyValues.Add("IsOpenToPlus", $"{IsOpenToPlus}");
            return keyValues;
        }
        public override IEnumerable<byte> GetData()
        {
            // Bits 4 to 7 are written as 0, so any that were set on the wire are lost on a round
            // trip.
            var bitArray = new BitArray(8);
            bitArray[0] = this.IsClosedToMinus;
            bitArray[1] = this.IsOpenToMinus;
            bitArray[2] = this.IsClosedToPlus;
            bitArray[3] = this.IsOpenToPlus;
            return base.GetData().Concat(BitHelper.ToByteArray(bitArray));
        }
    }
    
    public sealed class DigitalDcOutputReport : ChannelReport
    {
        public bool IsMosFetOn { get; set; } 
        public bool IsFuseTripped { get; set; } 
        public bool IsFuseIsolated { get; set; } 
        public bool IsUnderCurrentAlarmTriggered { get; set; } 
        public bool IsOverCurrentAlarmTriggered { get; set; } 
        public bool DimmerMode { get; set; } 
        public bool IsLocked { get; set; } 
        public bool IsDisabled { get; set; } 
        
        internal override int Populate(byte[] data, int reportStartIx)
        {
            var startIx = base.Populate(data, reportStartIx);
            this.StatusData = new byte[] {data[startIx]};
            var bitArray = new BitArray(StatusData);
            // Each of the eight bits, from least significant upward, maps to one flag. Example:
            // status 0x03 sets IsMosFetOn and IsFuseTripped and clears the rest.
            IsMosFetOn = bitArray[0];
            IsFuseTripped = bitArray[1];
            IsFuseIsolated = bitArray[2];
            IsUnderCurrentAlarmTriggered = bitArray[3];
            IsOverCurrentAlarmTriggered = bitArray[4];
            DimmerMode = bitArray[5];
            IsLocked = bitArray[6];
            IsDisabled = bitArray[7];
            return reportStartIx + this.ReportSizeBytes;
        }
        
        public override IKeyValueCollection GetKeyValues()
        {
            var keyValues = base.GetKeyValues();
            keyValues.Add("IsMosFetOn", $"{IsMosFetOn}");
            keyValues.Add("IsFuseTripped", $"{IsFuseTripped}");
            keyValues.Add("IsFuseIsolated", $"{IsFuseIsolated}");
            keyValues.Add("IsUnderCurrentAlarmTriggered", $"{IsUnderCurrentAlarmTriggered}");
            keyValues.Add("IsOverCurrentAlarmTriggered", $"{IsOverCurrentAlarmTriggered}");
            keyValues.Add("DimmerMode", $"{DimmerMode}");
            keyValues.Add("IsLocked", $"{IsLocked}");
            keyValues.Add("IsDisabled", $"{IsDisabled}");
            return keyValues;
        }

        public override IEnumerable<byte> GetData()
        {

            // Same bit order as Populate, giving one status byte.
            var bitArray = new BitArray(8);
            bitArray[0] = this.IsMosFetOn;
            bitArray[1] = this.IsFuseTripped;
            bitArray[2] = this.IsFuseIsolated;
            bitArray[3] = this.IsUnderCurrentAlarmTriggered;
            bitArray[4] = this.IsOverCurrentAlarmTriggered;
            bitArray[5] = this.DimmerMode;
            bitArray[6] = this.IsLocked;
            bitArray[7] = this.IsDisabled;
            return base.GetData().Concat(BitHelper.ToByteArray(bitArray));
        }
    }
    
    public class FireAlarmInfo
    {
        public void Parse(byte[] data)
        {
            // Takes all bytes passed but reads only indexes 0 to 4, the low five bits of the first
            // byte.
            var bitArray = new BitArray(data);
            IsFireAlarmActive = bitArray[0];
            IsLoopOKActive = bitArray[1];
            IsFuseTrippedActive = bitArray[2];
            IsLoopFailedActive = bitArray[3];
            IsPoweredOnActive = bitArray[4];
        }

        public IEnumerable<byte> GetData()
        {
            // Flags go to indexes 0 to 4 in the same order Parse reads them.
            return BitHelper.ToByteArray(new BitArray(5)
            {
                [0] = IsFireAlarmActive,
                [1] = IsLoopOKActive,
                [2] = IsFuseTrippedActive,
                [3] = IsLoopFailedActive,
                [4] = IsPoweredOnActive
            });
        }

        public bool IsFireAlarmActive { get; private set; }
        
        public bool IsLoopOKActive { get; set; }
        public bool IsFuseTrippedActive { get; set; }
        public bool IsLoopFailedActive { get; set; }
        public bool IsPoweredOnActive { get; set; }
    }
}
