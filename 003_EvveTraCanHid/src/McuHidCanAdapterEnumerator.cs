using System;
using System.Collections.Generic;
using System.Linq;
using HidSharp;

namespace EvveTra.Can.Hid
{
    /// <summary>
    /// Lists the HID devices on USB, such as an MCU or programming interface in HID mode.
    /// </summary>
    public static class McuHidCanAdapterEnumerator
    {
        /// <summary>
        /// The HID devices present now.
        /// </summary>
        public static IEnumerable<HidDeviceInfo> GetDevices()
        {
            return DeviceList.Local.GetHidDevices()
                .Select(d => new HidDeviceInfo(d.DevicePath, Read(d.GetFriendlyName), d.VendorID, d.ProductID, d.ReleaseNumberBcd,
                    Read(d.GetSerialNumber), Read(d.GetProductName), Read(d.GetManufacturer)))
                .ToList();
        }

        /// <summary>
        /// A device that does not give a string (no access, or it has none) gets null there.
        /// </summary>
        private static string Read(Func<string> getString)
        {
            try
            {
                return getString();
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
