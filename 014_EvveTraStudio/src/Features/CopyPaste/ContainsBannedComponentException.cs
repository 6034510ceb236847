using System;

namespace EvveTra.Studio.Features.CopyPaste
{
    public class ContainsBannedComponentException : Exception
    {
        public ContainsBannedComponentException(string message) : base(message)
        {
        }
    }

    /// <summary>
    /// Carries no message. Thrown when the current firmware has no component with the copied id and
    /// revision.
    /// </summary>
    public class ComponentNotFoundException : Exception
    {
    }
}
