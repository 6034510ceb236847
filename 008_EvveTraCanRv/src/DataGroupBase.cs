namespace EvveTra.Can.Rv
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using EvveTra.Can.Messaging;

    /// <summary>
    /// The Data group base.
    /// </summary>
    public abstract class DataGroupBase : IParameterGroup, IIdentifier
    {
        public abstract bool IsSingleFrame { get; }

        private int? _pgn;

        /// <summary>
        /// Gets a value indicating whether IsExtended.
        /// </summary>
        public virtual bool IsExtended { get; } = true;

        /// <summary>
        /// The populate.
        /// </summary>
        /// <param name="data"> The data. </param>
        protected abstract void Populate(byte[] data);

        /// <summary>
        /// The get group name.
        /// </summary>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public abstract string GetName();

        /// <summary>
        /// The generate byte.
        /// </summary>
        /// <returns>
        /// The <see cref="byte[]"/>.
        /// </returns>
        public abstract byte[] GetData();

        /// <summary>
        /// The get key values.
        /// </summary>
        /// <returns>
        /// The <see cref="IKeyValueCollection"/>.
        /// </returns>
        public abstract IKeyValueCollection GetKeyValues();

        /// <summary>
        /// Loads the DGN from the attribute in the message class and caches it
        /// </summary>
        public int LoadDgnFromAttribute()
        {
            // Only attributes declared directly on the concrete class are read, because inherit is
            // false.
            var attribute = GetType().GetCustomAttribute<ParameterGroupAttribute>(false);
            if (attribute == null)
            {
                // Every concrete data group must carry ParameterGroup; without it, accessing Pgn
                // throws.
                throw new MissingAttributeException(GetType());
            }
            // When several PGNs are listed, only the first one is used.
            _pgn = attribute.Pgns.First();
            return _pgn.Value;
        }

        /// <summary>
        /// Gets the DGN of the data group.
        /// </summary>
        public virtual int Pgn => _pgn ?? LoadDgnFromAttribute();

        private Priority? _priority;

        public virtual Priority Priority { get => _priority ?? DefaultPriority; set => _priority = value; }

        public virtual Priority DefaultPriority => Priority.Sixth;

        public virtual int DestinationAddress { get; set; }

        public virtual int SourceAddress { get; set; }

        public DateTime Timestamp { get; set; }

        public virtual void SetData(byte[] data)
        {
            Populate(data);
        }

        public virtual IEnumerable<CanFrame> GetCanFrames()
        {
            if (IsSingleFrame)
            {
                // The identifier carries DGN, source address and priority but not
                // DestinationAddress.
                var id = ToCanIdentifier();
                return new[]
                {
                    new CanFrame(id, GetData(), IsExtended),
                };
            }
            // No multi-packet support exists here, so any group that reports IsSingleFrame false
            // cannot be sent through this method.
            throw new MultiPacketException(ToCanIdentifier(), "No multipacket encoder is present and the given data group states it is a multi frame");
        }

        public int ToCanIdentifier()
        {
            var id = RvCanId.FromDgn(Pgn, SourceAddress, isExtended: IsExtended);
            id.Priority = Priority;
            return id.ToCanIdentifier();
        }

        public void ParseCanIdentifier(int canIdentifier)
        {
            // The identifier is always parsed as extended, whatever frame it came from.
            var id = RvCanId.FromCanId(canIdentifier, true);
            SourceAddress = id.SourceAddress;
            DestinationAddress = id.DestinationAddress;
            Priority = id.Priority;
        }

        /// <summary>
        /// Default ToText method for all datagroups
        /// </summary>
        public string ToText() => $"{GetName()}, Pgn: {Pgn}, DA {DestinationAddress}, SA: {SourceAddress} {string.Join(", ", GetKeyValues().Select(kvp => kvp.Key + ":" + kvp.Value))}";

        /// <summary>
        /// Returns a collection of instances ids that this data group represents.
        /// </summary>
        public virtual IEnumerable<string> GetInstanceIds() => Enumerable.Empty<string>();
    }
}
