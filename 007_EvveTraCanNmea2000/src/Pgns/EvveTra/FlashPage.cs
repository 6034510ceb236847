/*
 * Holds one 2048-byte flash page at a fixed start address. Callers fill it with 0xFF through
 * InitializeData, then copy bytes in with InsertData. IsEmpty stays true until the first insert.
 */
using System.Collections.Generic;

namespace EvveTra.Can.Nmea2000.Pgns.EvveTra
{
    public class FlashPage
    {
        public FlashPage(uint startAddress)
        {
            StartAddress = startAddress;
            Data = new List<byte>(FlashPageSize); 
            IsDataInitialized = false;
            IsEmpty = true;
        }

        public void InitializeData()
        {
            if (!IsDataInitialized)
            {
                for(int i = 0; i < FlashPageSize; i++)
                    Data.Add(0xFF);

                IsDataInitialized = true;
            }
        }

        public void InsertData(uint dataStartAddress, byte[] data)
        {
            // The address becomes an index into the page: a page at 0x800 with data at 0x810 gives
            // index 16. Data must be filled first, or the indexer throws.
            var index = (int) (dataStartAddress - StartAddress);
            for (int i = 0; i < data.Length; i++)
            {
                Data[index + i] = data[i];
            }

            IsEmpty = false;
        }

        public uint StartAddress { get; private set; }
        public uint StopAddress { get { return StartAddress + FlashPageSize - 1; } }
        public bool IsDataInitialized { get; private set; }
        public List<byte> Data { get; private set; }
        public bool IsEmpty { get; private set; }
        public const ushort FlashPageSize = 2048;
    }
}
