/*
 * Base for typed parameter groups: it reads the PGN lazily from the class's
 * ParameterGroupAttribute and falls back to DefaultPriority until a priority is set. Subclasses
 * provide encoding, decoding and naming, and may override the field accessors, which otherwise
 * throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace EvveTra.Can.Messaging
{
    public abstract class ParameterGroupBase : IParameterGroup
    {
        /// <summary>
        /// Null until first read; after that it is cached, or set by subclasses through other means
        /// only if they override Pgn.
        /// </summary>
        private int? _pgn;
        private Priority? _priority;

        public int LoadPgnFromAttribute()
        {
            //Get the PGN of the type, first attempt is the attribute, only one should exist
            var info = GetType().GetCustomAttribute<ParameterGroupAttribute>(false);
            if (info == null)
                throw new MissingAttributeException(GetType());

            // For multiple PGNs this takes the first; a range 100 to 102 gives 100 until SetPgn
            // changes it.
            _pgn = info.Pgns.First();
            return _pgn.Value;
        }

        public Priority Priority
        {
            // Reads DefaultPriority until something is assigned; after setting Priority3 it reads
            // Priority3 even if DefaultPriority is Priority6.
            get => _priority ?? DefaultPriority;
            set => _priority = value;
        }

        /// <summary>
        /// Subclasses without the attribute must override this, or the first read throws
        /// MissingAttributeException.
        /// </summary>
        public virtual int Pgn => _pgn ?? LoadPgnFromAttribute();

        public abstract Priority DefaultPriority { get; }

        public abstract bool IsSingleFrame { get; }

        public virtual int DestinationAddress { get; set; }

        public virtual int SourceAddress { get; set; }

        public DateTime Timestamp { get; set; }

        /// <summary>
        /// If the transfer protocol is not J1939 this will be false
        /// </summary>
        public virtual bool IsExtended { get; } = true;

        /// <summary>
        /// Calls GetKeyValues each time, so the text follows the current field values.
        /// </summary>
        public string ToText() => $"{GetName()}, Pgn: {Pgn}, DA {DestinationAddress}, SA: {SourceAddress} {string.Join(", ", from kvp in GetKeyValues() select kvp.Key + ":" + kvp.Value)}";
        public virtual IEnumerable<string> GetInstanceIds()
        {
            return Enumerable.Empty<string>();
        }

        public abstract string GetName();

        public abstract byte[] GetData();

        public abstract void SetData(byte[] data);

        public abstract int ToCanIdentifier();

        public abstract void ParseCanIdentifier(int canIdentifier);

        /// <summary>
        /// The field members are optional; groups without numbered fields keep these, which throw.
        /// </summary>
        public virtual int GetFieldSize(int fieldNumber) => throw new NotSupportedException();

        public virtual object GetFieldValue(int fieldNumber) => throw new NotSupportedException();

        public virtual bool SetFieldValue(int fieldNumber, byte[] data) => throw new NotSupportedException();

        public abstract IKeyValueCollection GetKeyValues();
    }
}
