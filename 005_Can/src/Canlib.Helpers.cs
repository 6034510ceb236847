using System;
using System.Runtime.InteropServices;
using System.Text;

/// <summary>
/// The channel data helpers behind canGetChannelData and the blocking read used by the adapter's
/// read loop.
/// </summary>
public static partial class Canlib
{
    private static canStatus canGetChannelOrHandleData32(CanGetChannelOrHandleDataDelegate32 fn, int channel, int item, out object buffer)
    {
        return canGetChannelOrHandleData(item, (data, size) => fn(channel, item, data, (uint)size), out buffer);
    }

    private static canStatus canGetChannelOrHandleData64(CanGetChannelOrHandleDataDelegate64 fn, int channel, int item, out object buffer)
    {
        return canGetChannelOrHandleData(item, (data, size) => fn(channel, item, data, (ulong)size), out buffer);
    }

    /// <summary>
    /// Lets the driver fill a buffer of the item's size through read, and boxes what it wrote.
    /// </summary>
    private static canStatus canGetChannelOrHandleData(int item, Func<IntPtr, int, canStatus> read, out object buffer)
    {
        var size = GetChannelDataSize(item);
        var data = Marshal.AllocHGlobal(size);
        try
        {
            var status = read(data, size);
            buffer = status == canStatus.canOK ? ReadChannelData(item, data, size) : null;
            return status;
        }
        finally
        {
            Marshal.FreeHGlobal(data);
        }
    }

    /// <summary>
    /// Bytes the driver writes for an item: serial and UPC numbers are 64-bit, texts fit the
    /// string size, versions are four 16-bit words, the hardware status six 32-bit words and
    /// every other item one 32-bit word.
    /// </summary>
    private static int GetChannelDataSize(int item)
    {
        switch (item)
        {
            case canCHANNELDATA_CARD_SERIAL_NO:
            case canCHANNELDATA_TRANS_SERIAL_NO:
            case canCHANNELDATA_CARD_UPC_NO:
            case canCHANNELDATA_TRANS_UPC_NO:
            case canCHANNELDATA_CARD_FIRMWARE_REV:
            case canCHANNELDATA_CARD_HARDWARE_REV:
            case canCHANNELDATA_DLL_FILE_VERSION:
            case canCHANNELDATA_DLL_PRODUCT_VERSION:
            case canCHANNELDATA_DRIVER_FILE_VERSION:
            case canCHANNELDATA_DRIVER_PRODUCT_VERSION:
                return 8;
            case canCHANNELDATA_HW_STATUS:
                return 6 * 4;
            default:
                return IsTextItem(item) ? (int)CanLibDLL.MAX_STRING_SIZE32 : 4;
        }
    }

    private static bool IsTextItem(int item)
    {
        switch (item)
        {
            case canCHANNELDATA_CHANNEL_NAME:
            case canCHANNELDATA_MFGNAME_UNICODE:
            case canCHANNELDATA_MFGNAME_ASCII:
            case canCHANNELDATA_DEVDESCR_UNICODE:
            case canCHANNELDATA_DEVDESCR_ASCII:
            case canCHANNELDATA_DRIVER_NAME:
            case canCHANNELDATA_DEVNAME_ASCII:
            case canCHANNELDATA_REMOTE_PROFILE_NAME:
            case canCHANNELDATA_REMOTE_HOST_NAME:
            case canCHANNELDATA_CUST_CHANNEL_NAME:
                return true;
            default:
                return false;
        }
    }

    /// <summary>
    /// Boxes the item as the typed overloads unbox it: long, string, canChannelDataVersion,
    /// canChannelDataHwStatus or uint.
    /// </summary>
    private static object ReadChannelData(int item, IntPtr data, int size)
    {
        switch (item)
        {
            case canCHANNELDATA_CARD_SERIAL_NO:
            case canCHANNELDATA_TRANS_SERIAL_NO:
            case canCHANNELDATA_CARD_UPC_NO:
            case canCHANNELDATA_TRANS_UPC_NO:
                return Marshal.ReadInt64(data);
            case canCHANNELDATA_CARD_FIRMWARE_REV:
            case canCHANNELDATA_CARD_HARDWARE_REV:
            case canCHANNELDATA_DLL_FILE_VERSION:
            case canCHANNELDATA_DLL_PRODUCT_VERSION:
            case canCHANNELDATA_DRIVER_FILE_VERSION:
            case canCHANNELDATA_DRIVER_PRODUCT_VERSION:
                // Four 16-bit words, the least significant (build) first.
                return new canChannelDataVersion
                {
                    Version1 = (ushort)Marshal.ReadInt16(data, 6),
                    Version2 = (ushort)Marshal.ReadInt16(data, 4),
                    Version3 = (ushort)Marshal.ReadInt16(data, 2),
                    Version4 = (ushort)Marshal.ReadInt16(data, 0)
                };
            case canCHANNELDATA_HW_STATUS:
                return new canChannelDataHwStatus
                {
                    HwStatus1 = Marshal.ReadInt32(data, 0),
                    HwStatus2 = Marshal.ReadInt32(data, 4),
                    HwStatus3 = Marshal.ReadInt32(data, 8),
                    HwStatus4 = Marshal.ReadInt32(data, 12),
                    HwStatus5 = Marshal.ReadInt32(data, 16),
                    HwStatus6 = Marshal.ReadInt32(data, 20)
                };
        }
        if (IsTextItem(item))
        {
            var bytes = new byte[size];
            Marshal.Copy(data, bytes, 0, size);
            if (item == canCHANNELDATA_MFGNAME_UNICODE || item == canCHANNELDATA_DEVDESCR_UNICODE)
            {
                var text = Encoding.Unicode.GetString(bytes);
                var end = text.IndexOf('\0');
                return end == -1 ? text : text.Substring(0, end);
            }
            return GetUTF8String(bytes);
        }
        return (uint)Marshal.ReadInt32(data);
    }

    /// <summary>
    /// Waits up to timeout milliseconds for a frame. msg must hold the largest frame the channel
    /// can receive (64 bytes covers CAN FD); dlc gives how many bytes were copied. Gives
    /// canERR_NOMSG when nothing arrived in time.
    /// </summary>
    public static unsafe canStatus canReadWait(int handle, out int id, byte[] msg, out int dlc, out int flag, out long time, long timeout)
    {
        uint rawDlc = 0u, rawFlag = 0u, rawTime = 0u;
        id = 0;
        canStatus status = canStatus.canERR_PARAM;
        if (timeout >= 0 && msg != null && msg.Length >= CANFD_MAX_SIZE)
        {
            fixed (byte* msgPtr = msg)
            {
                status = ((!Environment.Is64BitProcess) ? CanLibDLL.canReadWait32(handle, out id, (IntPtr)msgPtr, out rawDlc, out rawFlag, out rawTime, (uint)timeout) : CanLibDLL.canReadWait64(handle, out id, (IntPtr)msgPtr, out rawDlc, out rawFlag, out rawTime, (uint)timeout));
            }
        }
        dlc = (int)rawDlc;
        flag = (int)rawFlag;
        time = rawTime;
        return status;
    }
}
