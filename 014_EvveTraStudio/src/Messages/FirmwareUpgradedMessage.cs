using EvveTra.Studio.Services;

namespace EvveTra.Studio.Messages;

/// <summary>
/// Tells that a newer released firmware bundle was installed and made active.
/// </summary>
public class FirmwareUpgradedMessage
{
    public FirmwareBundle FirmwareBundle { get; set; }
}
