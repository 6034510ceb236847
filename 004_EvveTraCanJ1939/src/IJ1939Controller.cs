using EvveTra.Can.J1939.Handlers;
using EvveTra.Can.Messaging;
using System;

namespace EvveTra.Can.J1939
{
    /// <summary>
    /// Receives the parameter group after it has been updated.
    /// </summary>
    public delegate void ParameterGroupUpdatedDelegate(IParameterGroup parameterGroup);
    /// <summary>
    /// Describes a J1939 Controller that based on CAN.
    /// </summary>
    /// <seealso cref="EvveTra.Can.J1939.IJ1939CanCommunicator" />
    public interface IJ1939Controller : IJ1939CanCommunicator
    {
        /// <summary>
        /// Occurs when a parameter group is updated.
        /// </summary>
        event ParameterGroupUpdatedDelegate ParameterGroupUpdated;
        /// <summary>
        /// Occurs when [on parameter group requested].
        /// </summary>
        event EventHandler<ParameterGroupRequestedEventArgs> ParameterGroupRequested;
        /// <summary>
        /// Occurs when [on address changed].
        /// </summary>
        event EventHandler<AddressStateChangedEventArgs> AddressChanged;

        /// <summary>
        /// Gets the address of the controller.
        /// </summary>
        byte Address { get; }
        /// <summary>
        /// Gets a value indicating whether this instance is address claimed.
        /// </summary>
        bool IsAddressClaimed { get; }
    }
}
