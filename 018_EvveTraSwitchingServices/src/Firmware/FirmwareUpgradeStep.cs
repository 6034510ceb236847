/*
 * Firmware upgrade steps from NotStarted through Done, with Error as the failure state. Each alias
 * shares its target's value, so the two compare equal.
 */
namespace EvveTra.Switching.Services.Firmware
{
    public enum FirmwareUpgradeStep
    {
        NotStarted,
        PrepareBootloading,
        Erase,
        TransferData,
        RestartApplication,
        Done,
        Error,

        // The Studio's names for the same steps.
        Preparing = PrepareBootloading,
        Success = Done,
        TimedOutOperation = Error
    }
}
