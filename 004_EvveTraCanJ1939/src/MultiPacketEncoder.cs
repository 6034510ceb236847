/*
 * Splits a parameter group's data into J1939 data-transfer frames with seven payload bytes each,
 * numbered from 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvveTra.Can.J1939.Pgns;
using EvveTra.Can.Messaging;

namespace EvveTra.Can.J1939
{
    public static class MultiPacketEncoder
    {

        /// <param name="parameterGroup">The parameter group to be transmitted</param>
        /// 
        /// <param name="connectionMethod">Bam or RtsCts</param>
        /// <param name="destinationAddress">The node an RTS/CTS transfer goes to</param>
        public static IEnumerable< DataTransferPg> ToDataTransferParameterGroups(IParameterGroup parameterGroup, ConnectionMethod connectionMethod, int destinationAddress)
        {
            var payload = parameterGroup.GetData();
            var messageSize = payload.Length;

            var parameterGroups = new List<DataTransferPg>();

            var bytesRemaining = messageSize;
            var index = 0;
            byte sequence = 0x01;

            // An empty payload gives an empty list. For example, 17 bytes give three frames that
            // copy 7, 7 and 3 bytes, and the last frame keeps 0xFF in its final four slots.
            while (bytesRemaining > 0)
            {
                // pad each packet with FF 
                var data = new byte[] { 0xff, 0xff, 0xff, 0xff, 0xff, 0xff, 0xff  };

                var bytesToCopyInPackage = Math.Min(bytesRemaining, 7);
                Array.Copy(payload, index, data, 0, bytesToCopyInPackage);

                // BAM frames go to the global address 0xFF whatever destinationAddress was passed.
                // Only source and destination are set here, not priority.
                var multiPacketPg = new DataTransferPg
                {
                    DestinationAddress = connectionMethod == ConnectionMethod.Bam ?  0xFF : destinationAddress, // always 255 for BAM
                    SourceAddress = parameterGroup.SourceAddress
                };

                multiPacketPg.SequenceNumber = sequence;
                multiPacketPg.Payload = data;


                parameterGroups.Add(multiPacketPg);


                index = index + bytesToCopyInPackage;
                bytesRemaining = bytesRemaining - bytesToCopyInPackage;
                sequence++;

            }


            return parameterGroups;
        }
    }
}
