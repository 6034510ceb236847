/*
 * Holds one HID device's path, description, numeric IDs and descriptor strings, all set once by an
 * internal constructor and rendered as a multi-line text block by ToString.
 */
namespace EvveTra.Can.Hid
{
    /// <summary>
    /// Provides information about an HID device.
    /// </summary>
    public sealed class HidDeviceInfo
    {


        public string Path { get; private set; }
        public string Description { get; private set; }

        /// <summary>
        /// Unlike the other properties, these three numeric IDs have public setters and can be
        /// changed after construction.
        /// </summary>
        public int VendorId { get; set; }
        public int ProductId { get; set; }
        public int Version { get; set; }
        public string SerialNumber { get; }
        public string Product { get; }
        public string Manufacturer { get; }



        /// <summary>
        /// Only code in the same assembly can create instances; every argument is stored as given,
        /// with no checks, so nulls pass through.
        /// </summary>
        internal HidDeviceInfo(string path, string description, int vendorId, int productId, int version,
                               string serialNumber, string product, string manufacturer)
        {
            Path = path;
            Description = description;

            VendorId = vendorId;
            ProductId = productId;
            Version = version;
            SerialNumber = serialNumber;
            Product = product;
            Manufacturer = manufacturer;

        }
        
        public override string ToString()
        {
            // X2 pads to at least two uppercase hex digits, so 5 prints 05 and 0x1D50 prints 1D50;
            // the physical descriptor slot always gets an empty string.
            string s = string.Format("{0} by {1}\n" + "  S/N: {2}\n  Physical Descriptor: {3}\n  " +
                "HID interface info\n" + "    Vendor ID: 0x{4:X2}\n" + "    Product ID: 0x{5:X2}\n" +
                "    Version: {6}\n" + "    Description: {7}\n", Product, Manufacturer, SerialNumber,
                string.Empty, VendorId, ProductId, Version, Description);

            return s;
        }
    }
   
}
