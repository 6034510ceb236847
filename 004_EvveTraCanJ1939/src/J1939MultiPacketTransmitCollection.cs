/*
 * Tracks the sending side of one multi-packet J1939 transfer. FromParameterGroupToTransmit splits
 * the parameter group into data-transfer frames through MultiPacketEncoder, and it picks a
 * collection id and the start timing by connection method. Frames are released by time:
 * HasFrameToTransmit opens once NextTransmitTime has passed, and GetNextDataTransferParameterGroup
 * then returns a frame and moves the frame number, the byte count and the timeout forward. For
 * RTS/CTS, HandleCts moves the transfer to the frame the receiver asks for and allows sending.
 * IsExpired combines the timeout limit with any error raised while fetching a frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvveTra.Can.J1939.Pgns;
using EvveTra.Infrastructure.Abstractions;
using EvveTra.Can.Messaging;
using Microsoft.Extensions.Logging;
using EvveTra.Infrastructure.Logging;



namespace EvveTra.Can.J1939
{
    public class J1939MultiPacketTransmitCollection
    {
        private readonly ILogger _logger = DefaultLoggerFactory.CreateLogger<J1939CanCommunicator>();


        public static string CreateCollectionIdForBam(IIdentifier id)
        {
            return $"BAM255_{id.SourceAddress}";
        }

        public static string CreateCollectionIdForRts(IIdentifier id, int destinationAddess)
        {
            return $"RTS{destinationAddess}_{id.SourceAddress}"; 
        }

        /// <summary>
        /// A CTS travels from the receiver back to the sender, so its source is the transfer's
        /// destination. An RTS from 16 to 32 is keyed "RTS32_16", and the CTS from 32 to 16 builds
        /// the same key.
        /// </summary>
        public static string CreateCollectionIdFromCts(IIdentifier id)
        {
            return $"RTS{ id.SourceAddress}_{ id.DestinationAddress}";
        }

        
        public static J1939MultiPacketTransmitCollection FromParameterGroupToTransmit(IParameterGroup parameterGroupToTransmit,
            int destinationAddress,
            ConnectionMethod connectionMethod)
        {
            string collectionId;

            if( connectionMethod == ConnectionMethod.Bam )
            {
                collectionId = CreateCollectionIdForBam(parameterGroupToTransmit);
            }
            else
            {
                collectionId = CreateCollectionIdForRts(parameterGroupToTransmit, destinationAddress);
            }

          


            // TotalBytes is the unpadded data length, while every frame carries 7 bytes, so the
            // transmitted byte count overshoots it on the last frame.
            return new J1939MultiPacketTransmitCollection(collectionId)
            {
                DataTransferParameterGroups = MultiPacketEncoder.ToDataTransferParameterGroups(parameterGroupToTransmit, connectionMethod, destinationAddress),
                ConnectionMethod = connectionMethod,
                Id = parameterGroupToTransmit,
                // An RTS/CTS transfer sends data only once the receiver's CTS has come, and gives
                // up when none comes within 1250 ms.
                NextTransmitTime = connectionMethod == ConnectionMethod.RtsCts ? DateTime.MaxValue : SystemTime.Now.AddMilliseconds(50),
                TimeoutLimit = connectionMethod == ConnectionMethod.RtsCts ? SystemTime.Now.AddMilliseconds(1250) : DateTime.MaxValue,
                TotalBytes = parameterGroupToTransmit.GetData().Length
            };
        }

        public string CollectionId { get; private set; }
        public IIdentifier Id { get; private set; }



        public int TransmittedByteCount { get; set; }
        public ConnectionMethod ConnectionMethod { get; set; }

        /// <summary>
        /// The check uses &gt;= because padding makes the count overshoot: 17 bytes sent in three
        /// frames reach a count of 21 after the last one.
        /// </summary>
        public bool IsComplete => TransmittedByteCount >= TotalBytes;

        public int TotalBytes { get; set; }
        public int FrameCount => DataTransferParameterGroups.Count();
        public int FramesTransmitted { get; set; }

        public byte MaxFrameCount { get; private set; }  //0= send all packets that are in the current "CU buffer"

        public byte TransmitFrameCountLimit { get; set; } // used during transmit to determine how many frames to transmit before CTS

        public IEnumerable<DataTransferPg> DataTransferParameterGroups { get; private set; } = Enumerable.Empty<DataTransferPg>();
        /// <summary>
        /// This number is 1-based, matching DataTransferPg sequence numbers and the CTS next-frame
        /// field.
        /// </summary>
        public byte NextFrameNumber { get; private set; } = 1;

        public DateTime NextTransmitTime { get; set; }

        public TimeSpan  CurrentTimeoutDuration
        {
            get; set; 
        }

        public DateTime TimeoutLimit { get; private set; } = DateTime.MaxValue;

        


        /// <summary>
        /// Before the first frame is sent, a BAM's TimeoutLimit is MaxValue, so only an error can
        /// expire it; an RTS/CTS transfer expires when no CTS comes in time.
        /// </summary>
        public bool IsExpired => TimeoutLimit < SystemTime.Now || _hasErrors;



        public J1939MultiPacketTransmitCollection(string connectionId)
        {
            CollectionId = connectionId;
        }



        public void HandleCts(ConnectionManagementCts cts)
        {
            _logger?.LogInformation("{CollectionId} Transmit collection handles received CTS {ctsDetails}",CollectionId, cts.ToText());

            // Moves the transfer to the frame the receiver asks for. With NextFrameNumber 3,
            // FramesTransmitted becomes 2 and TransmittedByteCount becomes 14, because padded
            // payloads are counted.
            NextFrameNumber = cts.NextFrameNumber;
            FramesTransmitted = NextFrameNumber - 1;
            TransmittedByteCount = DataTransferParameterGroups.Take(FramesTransmitted).Sum(p => p.Payload.Length);
            MaxFrameCount = cts.MaxFrameCount;
            // Frames become available on the next poll; for a fresh RTS/CTS transfer this replaces
            // the MaxValue set at creation.
            NextTransmitTime = SystemTime.Now;
            CurrentTimeoutDuration = MaxFrameCount == 0 ? TimeSpan.FromMilliseconds(500) : TimeSpan.FromMilliseconds(200);
        }


        public bool HasFrameToTransmit()
        {
            // The comparison is strict, so a time equal to now waits for a later poll.
            return NextTransmitTime < SystemTime.Now;
        }



        public DataTransferPg GetNextDataTransferParameterGroup()
        {
            try
            {
                _logger?.LogInformation("{CollectionId} TransmitCollection about to return next frame {NextFrameNumber}, FrameCount {FrameCount}", CollectionId, NextFrameNumber, DataTransferParameterGroups.Count() );


                // ElementAt past the last frame throws, and the catch below turns that into an
                // expired collection.
                var pg= DataTransferParameterGroups.ElementAt(NextFrameNumber - 1);

                TransmittedByteCount += pg.Payload.Length;
                NextFrameNumber++;
                FramesTransmitted++;
                // Each frame sets the next one 50 ms later and pushes TimeoutLimit 200 ms ahead. A
                // BAM, which starts with no limit, therefore expires once sending pauses longer
                // than that.
                NextTransmitTime = SystemTime.Now.AddMilliseconds(50);
                CurrentTimeoutDuration = TimeSpan.FromMilliseconds(200);
                TimeoutLimit = SystemTime.Now.Add(CurrentTimeoutDuration);
                

                return pg;
            }
            catch (Exception exception)
            {
                _logger?.LogError(exception, "{CollectionId} TransmitCollection encountered an error when  returning next frame {NextFrameNumber}, FrameCount {FrameCount}", CollectionId, NextFrameNumber, DataTransferParameterGroups.Count());
                // Setting this makes IsExpired true from now on, and the exception still reaches
                // the caller.
                _hasErrors = true;

                throw;

            }


        }

        private bool _hasErrors;
    }
}
