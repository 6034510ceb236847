/*
 * Exception carrying two SemVersion values, the project firmware version and the latest firmware
 * version. Both stay null until assigned, because the constructors only forward a message and an
 * inner exception.
 */
using Semver;
using System;

namespace EvveTra.Studio.IO;

public class RequiresNewerProjectFirmareInstallationException : Exception
{
    public RequiresNewerProjectFirmareInstallationException() : base()
    {
    }

    public RequiresNewerProjectFirmareInstallationException(string message) : base(message)
    {
    }

    public RequiresNewerProjectFirmareInstallationException(string message, Exception inner) : base(message, inner)
    {
    }

    public SemVersion ProjectFirmwareVersion { get; set; }

    public SemVersion LatestFirmwareVersion { get; set; }
}
