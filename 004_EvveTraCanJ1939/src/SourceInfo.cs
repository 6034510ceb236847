/*
 * Describes where a received parameter group came from: its CAN frames, the connection method and
 * any warnings gathered while it was handled. The single-frame constructor uses
 * ConnectionMethod.None.
 */
using System.Collections;
using System.Collections.Generic;
using EvveTra.Can.Messaging;

namespace EvveTra.Can.J1939
{
    public class SourceInfo : ISourceInfo
    {
        private readonly List<string> _warnings = new List<string>();

        public IEnumerable<CanFrame> CanFrames { get; }
        public ConnectionMethod ConnectionMethod { get; }
        public bool HasWarnings => _warnings.Count > 0;
        /// <summary>
        /// Returns the list itself, so warnings added later also show up in an enumerable taken
        /// earlier.
        /// </summary>
        public IEnumerable<string> Warnings => _warnings;

        public SourceInfo(IEnumerable<CanFrame> canFrames, ConnectionMethod connectionMethod)
        {
           this.CanFrames = canFrames;
           this.ConnectionMethod = connectionMethod;
        }

        public SourceInfo(CanFrame canFrame)
            : this(new List<CanFrame>{canFrame}, ConnectionMethod.None)
        {
           
        }

        public void AddWarning(string warning) 
        {
            this._warnings.Add(warning);
        }
    }
}
