/*
 * Groups Signals under one SignalType. The list is created in the constructor and grows only
 * through the initial sequence, whose items are copied into it, or through AddSignal.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EvveTra.Studio.Model
{
    /// <summary>
    /// Contains a group of <see cref="Signal" />s and sorts them on the <see cref="SignalType" />
    /// </summary>
    public class Entry : ICloneable
    {
        public SignalType Type { get; set; }
        public List<Signal> Signals { get; private set; }

        public Entry(SignalType type)
        {
            Type = type;
            Signals = new List<Signal>();
        }

        public Entry(SignalType type, IEnumerable<Signal> signals) : this(type)
        {
            Signals.AddRange(signals);
        }

        public void AddSignal(Signal signal)
        {
            Signals.Add(signal);
        }

        /// <summary>
        /// Clones each signal, so the copy's list and its signals can change without affecting the
        /// original.
        /// </summary>
        public object Clone()
        {
            var clone = (Entry)MemberwiseClone();
            clone.Signals = Signals.Select(s => (Signal)s.Clone()).ToList();
            return clone;
        }
    }
}
