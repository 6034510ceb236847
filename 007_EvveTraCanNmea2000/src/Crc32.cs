using System.Security.Cryptography;

namespace EvveTra.Can.Nmea2000
{
    /// <summary>
    /// The CRC-32 of the STM32 CRC unit, which the EvveTra units compute over their messages and
    /// flash images: the data is fed as 32-bit words (little-endian, as the unit reads them from
    /// memory), each word shifted in most significant bit first, starting from 0xFFFFFFFF, with
    /// no reflection and no final XOR. The data must be a multiple of 4 bytes long; callers pad
    /// it with 0xFF. The hash is the CRC as 4 bytes, least significant byte first.
    /// </summary>
    public class Crc32 : HashAlgorithm
    {
        /// <summary>
        /// The polynomial of the STM32 CRC unit.
        /// </summary>
        public static readonly uint STM32x = 0x04C11DB7;

        private readonly uint _polynomial;
        private uint _crc;

        public Crc32(uint polynomial)
        {
            _polynomial = polynomial;
            HashSizeValue = 32;
            Initialize();
        }

        public override void Initialize()
        {
            _crc = 0xFFFFFFFF;
        }

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            for (var i = ibStart; i < ibStart + cbSize; i += 4)
            {
                _crc ^= (uint)(array[i] | array[i + 1] << 8 | array[i + 2] << 16 | array[i + 3] << 24);
                for (var bit = 0; bit < 32; bit++)
                {
                    _crc = (_crc & 0x80000000) != 0 ? (_crc << 1) ^ _polynomial : _crc << 1;
                }
            }
        }

        protected override byte[] HashFinal()
        {
            return new[] { (byte)_crc, (byte)(_crc >> 8), (byte)(_crc >> 16), (byte)(_crc >> 24) };
        }
    }
}
