using System;
using System.Linq;
using System.Collections.Generic;

namespace EvveTra.Studio.Model
{
    public class Signal : ICloneable
    {

        #region Fields

        private uint _memoryOffset;

        /// <summary>
        /// Every signal has a identifier. This identifier is used for de- and serialization. 
        /// Id must have a unique value in a project.
        /// </summary>
        public int Id { get; set; }

        public Guid Guid { get; set; }

        #endregion

        #region Properties

        /// <summary>
        /// General information of the signal.
        /// </summary>
        public SignalInfo Info { get; set; }

        /// <summary>
        /// Indicates whether this is an input or output signal.
        /// </summary>
        public SignalType Type { get; set; }

        /// <summary>
        /// List of connections that this signals is a part of.
        /// </summary>
        public List<Connection> Connections { get; set; }

        public ConnectableSchemaNode ConnectableSchemaNode { get; set; }

        public uint MemoryOffset
        {
            get => GetMemoryOffset();
            set => SetMemoryoffset(value);
        }

        #endregion


        #region CTORs

        public Signal()
        {
            Guid = Guid.NewGuid();
        }

        #region Creation from input sourceSignal

        public Signal(SignalInfo info, SignalType? type = null, int? id = null)
            : this()
        {
            if (info == null)
            {
                throw new ArgumentNullException(nameof(info));
            }

            // Only this constructor creates the connection list.
            Connections = new List<Connection>();
            Info = info;

            // An explicit id or type overrides the value from info.
            Id = id ?? info.Id;
            Type = type ?? info.Type;
        }

        #endregion

        #endregion

        #region Functions
        private uint GetMemoryOffset()
        {
           
            if (Type == SignalType.Input)
            {
                // memory address is determined by the output signal which drives the input
                var firstConnection = Connections.FirstOrDefault();
                // Only the first connection counts. An input with no connection, or no start
                // signal, gets uint.MaxValue.
                if (firstConnection != null && firstConnection.StartSignal != null)
                {
                    var outputSignal = firstConnection.StartSignal;
                    // traverse backwards until the node is connected to a module and not a splitter
                    while (outputSignal.ConnectableSchemaNode is ConnectionSplitterNode)
                    {
                        // Follows the splitter's first input back to the output driving it, so a
                        // chain of splitters is walked until a non-splitter output is reached.
                        outputSignal = outputSignal.ConnectableSchemaNode.InputSignals.FirstOrDefault()
                            ?.Connections.FirstOrDefault()?.StartSignal;
                        if (outputSignal == null)
                        {
                            // the output signal is an un used input
                            return uint.MaxValue;
                        }
                    }

                    // Goes through the property, so the driving output's own offset is returned.
                    return outputSignal.MemoryOffset;
                }
                else
                {
                    return uint.MaxValue;
                }
            }
            return _memoryOffset;
        }

        private void SetMemoryoffset(uint value)
        {
            if (Type == SignalType.Input)
            {
                // Inputs always take their offset from their driver, so setting one throws.
                throw new ArgumentException("Cannot manually set the memory offset of input signals");
            }

            if (_memoryOffset == value) return;
            
            _memoryOffset = value;
        }

        public object Clone()
        {
            var clone = (Signal)MemberwiseClone();
            // Connections are cloned, so the clone has its own list. Info, node, Id and Guid are
            // copied as they stand.
            clone.Connections = Connections.Select(c => (Connection)c.Clone()).ToList();
            return clone;
        }
        #endregion
    }
}
