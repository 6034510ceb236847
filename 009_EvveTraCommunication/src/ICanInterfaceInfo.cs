using System;

namespace EvveTra.Communication
{
    /// <summary>
    /// A PC interface to the CAN bus that the Studio can go online on. Two infos are the same
    /// interface when their Ids are equal, so an adapter that is unplugged and found again keeps
    /// its Id.
    /// </summary>
    public interface ICanInterfaceInfo : IEquatable<ICanInterfaceInfo>
    {
        string Id { get; }

        string Description { get; }
    }
}
