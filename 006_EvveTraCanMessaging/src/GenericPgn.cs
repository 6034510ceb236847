/*
 * Fallback parameter group for PGNs with no resolved type: it keeps the raw bytes and delegates
 * PGN, addresses and priority to the identifier it wraps. Since that identifier is held, not
 * copied, setting SourceAddress, DestinationAddress or Priority here writes through to it and to
 * anything else sharing it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvveTra.Infrastructure.Text;

namespace EvveTra.Can.Messaging
{
    public class GenericPgn : IParameterGroup
    {
        /// <summary>
        /// Stored by reference as given to SetData, and null until SetData is called.
        /// </summary>
        private byte[] _data;
        private readonly IIdentifier _id;

        public int Pgn => _id.Pgn;

        public int SourceAddress
        {
            get => _id.SourceAddress;
            set => _id.SourceAddress = value;
        }

        public int DestinationAddress
        {
            get => _id.DestinationAddress;
            set => _id.DestinationAddress = value;
        }

        /// <summary>
        /// Held in the shared identifier, so ToCanIdentifier and GetCanFrames carry it.
        /// </summary>
        public Priority Priority
        {
            get => _id.Priority;
            set => _id.Priority = value;
        }

        /// <summary>
        /// Fixed at Priority6 whatever the identifier's Priority holds.
        /// </summary>
        public Priority DefaultPriority => Priority.Priority6;
        public bool IsExtended { get; }
        public string Protocol { get; }
        public bool IsSingleFrame { get; }
        public string Name { get; }

        public DateTime Timestamp { get; set; }

        public byte[] Data => _data;

        public GenericPgn(IIdentifier id, bool isSingleFrame, string name)
        {
            _id = id;
            IsSingleFrame = isSingleFrame;
            Name = name;
        }

        public byte[] GetData()
        {
            return _data;
        }

        /// <summary>
        /// For name "X", PGN 123, DA 255 and SA 3 this gives "Generic - X, Pgn: 123, DA 255, SA: 3
        /// " followed by the Data entry as hex text.
        /// </summary>
        public string ToText() => $"{GetName()}, Pgn: {Pgn}, DA {DestinationAddress}, SA: {SourceAddress} {string.Join(", ", from kvp in GetKeyValues() select kvp.Key + ":" + kvp.Value)}";

        public IKeyValueCollection GetKeyValues()
        {
            return new KeyValueCollection
           {
               {"Data", StringFormatting.ByteArrayToHexString(GetData())}
           };
        }

        public string GetName()
        {
            return "Generic - " + Name;
        }

        public int ToCanIdentifier()
        {
            return _id.ToCanIdentifier();
        }

        public void ParseCanIdentifier(int canIdentifier)
        {
            _id.ParseCanIdentifier(canIdentifier);
        }

        public void SetData(byte[] data)
        {
            _data = data;
        }

        /// <summary>
        /// Always a single frame holding all stored bytes, whatever IsSingleFrame says.
        /// </summary>
        public IEnumerable<CanFrame> GetCanFrames()
        {
            return new List<CanFrame>
            {
                new CanFrame(ToCanIdentifier(), _data, true)
            };
        }

        public IEnumerable<string> GetInstanceIds()
        {
            return Enumerable.Empty<string>();
        }

        public string ToShortText()
        {
            return $"Pgn: {Pgn}";
        }

        /// <summary>
        /// These throw NotImplementedException, so a caller that catches NotSupportedException from
        /// the interface defaults will not catch them.
        /// </summary>
        public int GetFieldSize(int fieldNumber)
        {
            throw new NotImplementedException();
        }

        public object GetFieldValue(int fieldNumber)
        {
            throw new NotImplementedException();
        }

        public bool SetFieldValue(int fieldNumber, byte[] value)
        {
            throw new NotImplementedException();
        }
    }
}
