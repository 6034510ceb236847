using System;
using System.IO;
using System.Linq;
using System.Threading;
using EvveTra.Infrastructure.Abstractions;
using HidSharp;

namespace EvveTra.Can.Hid
{
    /// <summary>
    /// The CAN adapter formed by an MCU or programming interface in HID mode on USB. Each report
    /// carries one CAN frame: byte 0 the report id (0), byte 1 flags (bit 0: 29-bit identifier),
    /// bytes 2 to 5 the identifier least significant byte first, byte 6 the data length (0 to 8),
    /// bytes 7 to 14 the data, the rest of the report zero. A report of another length than the
    /// device's input reports is rejected with IncorrectHidReportDataLengthException.
    /// </summary>
    public class McuHidCanAdapter : ICanAdapter
    {
        private const int FrameReportLength = 15;

        /// <summary>
        /// How long one read waits, which bounds how long Close waits for the read thread.
        /// </summary>
        private const int ReadTimeoutMilliseconds = 100;

        private readonly object _lock = new object();
        private HidStream _stream;
        private int _outputReportLength;
        private Thread _readThread;
        private volatile bool _closing;

        public HidDeviceInfo DeviceInfo { get; }

        public bool IsOpen => _stream != null;

        public event Action<CanFrame> FrameReceived;
        public event Action<string, Exception> ErrorOccurred;

        public McuHidCanAdapter(HidDeviceInfo deviceInfo)
        {
            DeviceInfo = deviceInfo;
        }

        /// <summary>
        /// Opens the device at the info's path and starts reading.
        /// </summary>
        public void Open()
        {
            lock (_lock)
            {
                if (IsOpen)
                {
                    return;
                }

                var device = DeviceList.Local.GetHidDevices().FirstOrDefault(d => d.DevicePath == DeviceInfo.Path)
                    ?? throw new HidCanAdapterException($"HID device {DeviceInfo.Path} is not connected");
                if (device.GetMaxInputReportLength() < FrameReportLength || device.GetMaxOutputReportLength() < FrameReportLength)
                {
                    throw new HidCanAdapterException($"HID device {DeviceInfo.Path} has reports too short for a CAN frame");
                }
                if (!device.TryOpen(out var stream))
                {
                    throw new HidCanAdapterException($"HID device {DeviceInfo.Path} could not be opened");
                }

                stream.ReadTimeout = ReadTimeoutMilliseconds;
                _closing = false;
                _stream = stream;
                _outputReportLength = device.GetMaxOutputReportLength();
                _readThread = new Thread(ReadLoop) { IsBackground = true, Name = $"HID {DeviceInfo.Path} reader" };
                _readThread.Start(Tuple.Create(stream, device.GetMaxInputReportLength()));
            }
        }

        /// <summary>
        /// Stops reading and closes the device; a device already gone (the unit left for its
        /// bootloader) is not an error here.
        /// </summary>
        public void Close()
        {
            HidStream stream;
            Thread readThread;
            lock (_lock)
            {
                if (!IsOpen)
                {
                    return;
                }

                _closing = true;
                stream = _stream;
                readThread = _readThread;
                _stream = null;
                _readThread = null;
            }

            if (readThread != Thread.CurrentThread)
            {
                readThread.Join();
            }
            stream.Dispose();
        }

        public void Write(CanFrame canFrame)
        {
            var stream = _stream ?? throw new HidCanAdapterException($"HID device {DeviceInfo.Path} is not open");
            if (canFrame.Dlc > 8)
            {
                throw new HidCanAdapterException($"A CAN frame carries at most 8 bytes, not {canFrame.Dlc}");
            }

            var report = new byte[_outputReportLength];
            report[1] = (byte)(canFrame.IsExtended ? 1 : 0);
            BitConverter.GetBytes(canFrame.Id).CopyTo(report, 2);
            report[6] = (byte)canFrame.Dlc;
            canFrame.Data.CopyTo(report, 7);
            try
            {
                stream.Write(report);
            }
            catch (IOException exception)
            {
                throw new HidCanAdapterException($"Writing to HID device {DeviceInfo.Path} failed: {exception.Message}");
            }
        }

        /// <summary>
        /// The frame a report carries.
        /// </summary>
        private static CanFrame ToCanFrame(byte[] report, int length, int reportLength)
        {
            if (length != reportLength)
            {
                throw new IncorrectHidReportDataLengthException(report.Take(length).ToArray());
            }
            var dlc = report[6];
            if (dlc > 8)
            {
                throw new HidCanAdapterException($"A report gave data length {dlc}");
            }

            return new CanFrame(BitConverter.ToInt32(report, 2), report.Skip(7).Take(dlc).ToArray(), (report[1] & 1) != 0)
            {
                Timestamp = SystemTime.Now
            };
        }

        /// <summary>
        /// Reads until Close. A fault (the device unplugged, a report of the wrong length) ends
        /// the loop and is reported on ErrorOccurred.
        /// </summary>
        private void ReadLoop(object state)
        {
            var (stream, reportLength) = (Tuple<HidStream, int>)state;
            var report = new byte[reportLength];
            while (!_closing)
            {
                try
                {
                    int length;
                    try
                    {
                        length = stream.Read(report);
                    }
                    catch (TimeoutException)
                    {
                        continue;
                    }

                    FrameReceived?.Invoke(ToCanFrame(report, length, reportLength));
                }
                catch (Exception exception)
                {
                    if (!_closing)
                    {
                        ErrorOccurred?.Invoke($"HID device {DeviceInfo.Path} stopped receiving: {exception.Message}", exception);
                    }
                    return;
                }
            }
        }
    }
}
