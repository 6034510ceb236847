/*
 * Exception carrying a SemVersion for the project firmware, plus the three Exception constructors
 * passed straight to the base class.
 */
using Newtonsoft.Json;
using Semver;
using System;

namespace EvveTra.Studio.IO;

public class RequiresConfirmedProjectFirmwareUpgradeException : Exception
{
    public RequiresConfirmedProjectFirmwareUpgradeException() : base()
    {
    }

    public RequiresConfirmedProjectFirmwareUpgradeException(string message) : base(message)
    {
    }

    public RequiresConfirmedProjectFirmwareUpgradeException(string message, Exception inner) : base(message, inner)
    {
    }

    /// <summary>
    /// Left null unless it is set after construction, for example in an object initializer.
    /// </summary>
    public SemVersion ProjectFirmwareVersion { get; set; }
}
