/*
 * Holds a manufacturing code, an optional product code (null by default) and an include-or-exclude
 * type, where the type is fixed at construction.
 */
namespace EvveTra.Switching.Services.Devices;

public class DeviceFilter
{
    public DeviceFilter(int manufaturingCode, int? productCode = null, FilterType filterType = FilterType.Include)
    {
        ManufacturingCode = manufaturingCode;
        ProductCode = productCode;
        Type = filterType;
    }

    public int ManufacturingCode { get; set; }
    public int? ProductCode { get; set;}
    
    public FilterType Type { get; }
}
