using System;
using System.Globalization;
using System.IO.Ports;
using System.Text;
using System.Threading;
using EvveTra.Infrastructure.Abstractions;
using EvveTra.Infrastructure.Text;

namespace EvveTra.Can.ComPort
{
    /// <summary>
    /// The CAN adapter formed by a unit with a serial (COM) port: MCUv2 and programming interface
    /// v2. Frames cross the line in the serial CAN text format (SLCAN): each message is one line
    /// ended by a carriage return; "T" + 8 hex digits of identifier, or "t" + 3 for an 11-bit one,
    /// then the data length digit and two hex digits per data byte. "C" closes the CAN channel,
    /// "S5" sets 250 kbit/s and "O" opens it; the unit answers each command with a carriage
    /// return (or BEL on an error) and a sent frame with "Z" or "z", which carry no frame.
    /// </summary>
    public class ComPortCanAdapter : ICanAdapter
    {
        /// <summary>
        /// How long one read of the port waits, which bounds how long Close waits for the read
        /// thread.
        /// </summary>
        private const int ReadTimeoutMilliseconds = 100;

        private const int BaudRate = 115200;

        private readonly object _lock = new object();
        private SerialPort _port;
        private Thread _readThread;
        private volatile bool _closing;

        public string PortName { get; }

        public bool IsOpen => _port != null;

        public event Action<CanFrame> FrameReceived;
        public event Action<string, Exception> ErrorOccurred;

        public ComPortCanAdapter(string portName)
        {
            PortName = portName;
        }

        /// <summary>
        /// Opens the port, opens the unit's CAN channel at 250 kbit/s and starts reading.
        /// </summary>
        public void Open()
        {
            lock (_lock)
            {
                if (IsOpen)
                {
                    return;
                }

                var port = new SerialPort(PortName, BaudRate) { ReadTimeout = ReadTimeoutMilliseconds };
                port.Open();
                try
                {
                    port.Write("C\rS5\rO\r");
                }
                catch
                {
                    port.Close();
                    throw;
                }

                _closing = false;
                _port = port;
                _readThread = new Thread(ReadLoop) { IsBackground = true, Name = $"{PortName} reader" };
                _readThread.Start(port);
            }
        }

        /// <summary>
        /// Stops reading, closes the unit's CAN channel and the port. A unit that is already gone
        /// (it left for its bootloader) is not an error here.
        /// </summary>
        public void Close()
        {
            SerialPort port;
            Thread readThread;
            lock (_lock)
            {
                if (!IsOpen)
                {
                    return;
                }

                _closing = true;
                port = _port;
                readThread = _readThread;
                _port = null;
                _readThread = null;
            }

            if (readThread != Thread.CurrentThread)
            {
                readThread.Join();
            }
            try
            {
                port.Write("C\r");
            }
            catch (Exception)
            {
                // The port may be gone with the unit.
            }
            port.Close();
        }

        public void Write(CanFrame canFrame)
        {
            var port = _port ?? throw new InvalidOperationException($"{PortName} is not open");
            var line = new StringBuilder(canFrame.IsExtended ? $"T{canFrame.Id:X8}" : $"t{canFrame.Id:X3}");
            line.Append(canFrame.Dlc.ToString(CultureInfo.InvariantCulture));
            line.Append(canFrame.Data.ToHexString());
            line.Append('\r');
            port.Write(line.ToString());
        }

        /// <summary>
        /// Reads lines until Close; a line that is not a data frame is passed over. A fault of
        /// the port (the unit unplugged) ends the loop and is reported on ErrorOccurred.
        /// </summary>
        private void ReadLoop(object state)
        {
            var port = (SerialPort)state;
            var line = new StringBuilder();
            var buffer = new byte[256];
            while (!_closing)
            {
                try
                {
                    int count;
                    try
                    {
                        count = port.Read(buffer, 0, buffer.Length);
                    }
                    catch (TimeoutException)
                    {
                        continue;
                    }

                    for (var i = 0; i < count; i++)
                    {
                        var c = (char)buffer[i];
                        if (c != '\r' && c != '\a')
                        {
                            line.Append(c);
                            continue;
                        }

                        var frame = Parse(line.ToString());
                        line.Clear();
                        if (frame != null)
                        {
                            FrameReceived?.Invoke(frame);
                        }
                    }
                }
                catch (Exception exception)
                {
                    if (!_closing)
                    {
                        ErrorOccurred?.Invoke($"{PortName} stopped receiving: {exception.Message}", exception);
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// The frame of a "t" or "T" line, or null for any other line or a malformed one.
        /// </summary>
        private static CanFrame Parse(string line)
        {
            if (line.Length == 0 || (line[0] != 't' && line[0] != 'T'))
            {
                return null;
            }

            var isExtended = line[0] == 'T';
            var idLength = isExtended ? 8 : 3;
            if (line.Length < idLength + 2
                || !int.TryParse(line.Substring(1, idLength), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var id)
                || !int.TryParse(line.Substring(idLength + 1, 1), out var dlc)
                || dlc > 8
                || line.Length < idLength + 2 + 2 * dlc)
            {
                return null;
            }

            var data = new byte[dlc];
            for (var i = 0; i < dlc; i++)
            {
                if (!byte.TryParse(line.Substring(idLength + 2 + 2 * i, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out data[i]))
                {
                    return null;
                }
            }

            return new CanFrame(id, data, isExtended) { Timestamp = SystemTime.Now };
        }
    }
}
