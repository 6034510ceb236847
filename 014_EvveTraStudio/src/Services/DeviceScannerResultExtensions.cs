/*
 * Turns a scanned device's info into a Unit model. It finds the unit type that matches the
 * device's product code inside a firmware, clones it, and fills in identity and bootloader-derived
 * state. The collection overload picks a firmware and hands off to the single-firmware overload.
 * The cloned unit type's binary version is aligned to the version the device reports. Hardware
 * support flags on the unit and on each physical channel are then set from the bootloader reply's
 * armament tables, and with no reply every flag ends up false.
 */
using EvveTra.Switching.Services.Devices;
using EvveTra.Studio.Model;

namespace EvveTra.Studio.Services;

public static class DeviceScannerResultExtensions
{
    public static Unit ToUnit(this DeviceInfo unitInfo, IEnumerable<Firmware> firmwares)
    {
        var firmwaresWithTargetUnitType = firmwares.Where(x => 
            x.UnitTypes.Any(t => t.Id == unitInfo.ProductCode)).ToArray();
        // The last matching firmware in the given order wins, and an ApplicationException is
        // thrown when no firmware lists the product code.
        Firmware firmware = firmwaresWithTargetUnitType.LastOrDefault();
        if (firmware == null)
        {
            throw new ApplicationException($"No firmware was found for productCode {unitInfo.ProductCode}");
        }

        return unitInfo.ToUnit(firmware);
    }

    public static Unit ToUnit(this DeviceInfo unitInfo, Firmware firmware)
    {
        if (firmware == null)
        {
            throw new ApplicationException($"Firmware is null");
        }

        // SingleOrDefault also throws if the firmware lists the same product code more than once.
        UnitType unitType = firmware.UnitTypes
            .SingleOrDefault(ut => ut.Id == unitInfo.ProductCode);
        if (unitType == null)
        {
            throw new ApplicationException($"No unitType was found for productCode {unitInfo.ProductCode}");
        }
        // Cloning keeps the version override below from changing the unit type held by the shared
        // firmware.
        UnitType clonedUnitType = (UnitType)unitType.Clone();
        OverrideUnitTypeVersionIfNeeded(clonedUnitType, unitInfo.BootloaderInfo);
        var unit = new Unit(clonedUnitType)
        {
            Id = unitInfo.EvvetraId.Value,
            NMEAAddress = (byte)unitInfo.NmeaAddress,
            Serial = unitInfo.SerialNumber,
            Name = unitType.Name,
            HasValidUserProgram = unitInfo.BootloaderInfo is not null && unitInfo.BootloaderInfo.InformationExchange.IsUserProgramValid,
            ProductVersion = unitInfo.ProductVersion.ToString()
        };
        SetUnitHardwareSupport(unit, unitInfo.BootloaderInfo);
        SetChannelHardwareSupport(unit, unitInfo.BootloaderInfo);
        return unit;
    }

    /// <summary>
    /// This patch will not be required anymore when the firmware version of USB will be the same as the firmware of the
    /// other switching units
    /// </summary>
    private static void OverrideUnitTypeVersionIfNeeded(UnitType unitType, Can.Nmea2000.Pgns.EvveTra.BootloadingGetBootloaderInfoReplyPg bootLoaderInfo)
    {
        // Without a binary description or a bootloader reply there is nothing to compare against,
        // so the unit type keeps the firmware's version.
        if (unitType.BinaryFileInfo is null || bootLoaderInfo is null)
        {
            return;
        }
        if (HasSameSoftwareVersions(unitType, bootLoaderInfo))
        {
            return;
        }
        // For example, with firmware 2.4 and a device reporting 2.5, both major and minor are
        // replaced, giving 2.5.
        unitType.BinaryFileInfo.Major = bootLoaderInfo.GlobalInformation.UserApplicationVersionMajor;
        unitType.BinaryFileInfo.Minor = bootLoaderInfo.GlobalInformation.UserApplicationVersionMinor;
    }

    private static bool HasSameSoftwareVersions(UnitType unitType, Can.Nmea2000.Pgns.EvveTra.BootloadingGetBootloaderInfoReplyPg bootLoaderInfo)
    {
        if (unitType.BinaryFileInfo.Major != bootLoaderInfo.GlobalInformation.UserApplicationVersionMajor)
        {
            return false;
        }
        if (unitType.BinaryFileInfo.Minor != bootLoaderInfo.GlobalInformation.UserApplicationVersionMinor)
        {
            return false;
        }
        return true;
    }

    private static void SetUnitHardwareSupport(Unit unit, Can.Nmea2000.Pgns.EvveTra.BootloadingGetBootloaderInfoReplyPg reply)
    {
        foreach (var hardwareSupport in unit.HardwareSupport)
        {
            // The hardware type id is used as the index into the unit armament table.
            var hardwareId = Convert.ToInt32(hardwareSupport.HardwareType.Id);
            // A missing reply or a missing armament table marks the hardware as unsupported.
            hardwareSupport.IsSupported = reply?.HardwareArmaments != null
                && reply.HardwareArmaments.UnitArmament[hardwareId];
        }
    }

    private static void SetChannelHardwareSupport(Unit unit, Can.Nmea2000.Pgns.EvveTra.BootloadingGetBootloaderInfoReplyPg reply)
    {
        var channels = unit.GetPhysicalsChannelsGroup().Channels;
        for (var i = 0; i < channels.Count; i++)
        {
            foreach (var hardwareSupport in channels[i].HardwareSupport)
            {
                if (reply?.HardwareArmaments == null)
                {
                    hardwareSupport.IsSupported = false;
                }
                else
                {
                    // Channel armaments are indexed by the channel's position in the physical
                    // channel group, so channel i reads entry i.
                    var channelArmamentOfTheCurrentChannel = reply.HardwareArmaments.ChannelArmaments[i];
                    var currentHardwareIdOfTheCurrentChannelHardwareSupport =
                        Convert.ToInt32(hardwareSupport.HardwareType.Id);
                    hardwareSupport.IsSupported =
                        channelArmamentOfTheCurrentChannel[currentHardwareIdOfTheCurrentChannelHardwareSupport];
                }
            }
        }
    }
}
