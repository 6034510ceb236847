using System;
using System.Linq;
using System.Threading;
using EvveTra.Infrastructure.Abstractions;

namespace EvveTra.Can.Kvaser
{
    /// <summary>
    /// The CAN adapter on one channel of a Kvaser interface, through the canlib32 driver, at
    /// 250 kbit/s (NMEA 2000 and J1939). Received frames come from a read thread of its own.
    /// </summary>
    public class KvaserCanAdapter : ICanAdapter
    {
        /// <summary>
        /// How long one driver read waits, which bounds how long Close waits for the read thread.
        /// </summary>
        private const int ReadTimeoutMilliseconds = 100;

        private readonly object _lock = new object();
        private int _handle = Canlib.canINVALID_HANDLE;
        private Thread _readThread;
        private volatile bool _closing;

        public int ChannelId { get; }

        public bool IsOpen => _handle >= 0;

        public event Action<CanFrame> FrameReceived;
        public event Action<string, Exception> ErrorOccurred;

        public KvaserCanAdapter(int channelId)
        {
            ChannelId = channelId;
        }

        /// <summary>
        /// Opens the channel (virtual channels too), sets 250 kbit/s, goes on the bus and starts
        /// reading. Throws a Kvaser exception when the driver refuses.
        /// </summary>
        public void Open()
        {
            lock (_lock)
            {
                if (IsOpen)
                {
                    return;
                }

                KvaserChannelEnumerator.InitializeLibrary();
                var handle = Canlib.canOpenChannel(ChannelId, Canlib.canOPEN_ACCEPT_VIRTUAL);
                if (handle < 0)
                {
                    // A negative handle is the driver's status.
                    ((Canlib.canStatus)handle).EnsureNoError(handle);
                }

                try
                {
                    Canlib.canSetBusParams(handle, Canlib.canBITRATE_250K, 0, 0, 0, 0).EnsureNoError(handle);
                    Canlib.canBusOn(handle).EnsureNoError(handle);
                }
                catch
                {
                    Canlib.canClose(handle);
                    throw;
                }

                _closing = false;
                _handle = handle;
                _readThread = new Thread(ReadLoop) { IsBackground = true, Name = $"Kvaser channel {ChannelId} reader" };
                _readThread.Start(handle);
            }
        }

        /// <summary>
        /// Stops reading, goes off the bus and closes the channel. The driver's answers are not
        /// checked here, since the interface may already be gone.
        /// </summary>
        public void Close()
        {
            int handle;
            Thread readThread;
            lock (_lock)
            {
                if (!IsOpen)
                {
                    return;
                }

                _closing = true;
                handle = _handle;
                readThread = _readThread;
                _handle = Canlib.canINVALID_HANDLE;
                _readThread = null;
            }

            if (readThread != Thread.CurrentThread)
            {
                readThread.Join();
            }
            Canlib.canBusOff(handle);
            Canlib.canClose(handle);
        }

        public void Write(CanFrame canFrame)
        {
            var handle = _handle;
            var flag = canFrame.IsExtended ? Canlib.canMSG_EXT : Canlib.canMSG_STD;
            Canlib.canWrite(handle, canFrame.Id, canFrame.Data, canFrame.Dlc, flag).EnsureNoError(handle);
        }

        /// <summary>
        /// Reads until Close. A driver error (the interface unplugged, for example) ends the loop
        /// and is reported on ErrorOccurred; error frames and remote requests carry no data and
        /// are skipped.
        /// </summary>
        private void ReadLoop(object state)
        {
            var handle = (int)state;
            var data = new byte[64];
            while (!_closing)
            {
                try
                {
                    var status = Canlib.canReadWait(handle, out var id, data, out var dlc, out var flag, out _, ReadTimeoutMilliseconds);
                    if (status == Canlib.canStatus.canERR_NOMSG)
                    {
                        continue;
                    }
                    status.EnsureNoError(handle);

                    if ((flag & (Canlib.canMSG_ERROR_FRAME | Canlib.canMSG_RTR)) != 0)
                    {
                        continue;
                    }

                    var frame = new CanFrame(id, data.Take(Math.Min(dlc, data.Length)).ToArray(), (flag & Canlib.canMSG_EXT) != 0)
                    {
                        Timestamp = SystemTime.Now
                    };
                    FrameReceived?.Invoke(frame);
                }
                catch (Exception exception)
                {
                    if (!_closing)
                    {
                        ErrorOccurred?.Invoke($"Kvaser channel {ChannelId} stopped receiving: {exception.Message}", exception);
                    }
                    return;
                }
            }
        }
    }
}
