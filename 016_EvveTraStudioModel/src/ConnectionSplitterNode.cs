/*
 * Schema node with one input signal and one output signal that share a data type. InputEntry and
 * OutputEntry use Single, so they throw if either side ever holds other than exactly one entry.
 */
using System.Collections.Generic;
using System.Linq;
using EvveTra.Studio.Model.Resources;

namespace EvveTra.Studio.Model
{
    public class ConnectionSplitterNode : ConnectableSchemaNode
    {
        public DataType DataType { get; private set; }
        public Entry InputEntry => InputEntries.Single();
        public Entry OutputEntry => OutputEntries.Single();

        public ConnectionSplitterNode(DataType dataType = null)
        {
            // A null argument becomes UnknownDataType, so DataType is never null after
            // construction. The input signal gets Id 0 and the output signal gets Id 1.
            DataType = dataType ?? new UnknownDataType();

            InputEntries = new List<Entry>
            {
                new Entry(SignalType.Input,
                    new[]
                    {
                        new Signal(new SignalInfo
                            {
                                Type = SignalType.Input,
                                DataType = DataType,
                                Id = 0,
                                Name = GeneralRes.ConnectionSplitter
                            }) { ConnectableSchemaNode = this }
                    })
            };
            OutputEntries = new List<Entry>
            {
                new Entry(SignalType.Output,
                    new[]
                    {
                        new Signal(new SignalInfo
                            {
                                Type = SignalType.Output,
                                DataType = DataType,
                                Id = 1,
                                Name = GeneralRes.ConnectionSplitter
                            }) { ConnectableSchemaNode = this }
                    })
            };
        }

        /// <summary>
        /// Updates the node and the Info of every signal on both sides, so the node and its signals
        /// always report the same type.
        /// </summary>
        public void SetDataType(DataType dataType)
        {
            this.DataType = dataType;
            foreach (var signal in InputSignals.Union(OutputSignals))
                signal.Info.DataType = dataType;
        }
    }
}
