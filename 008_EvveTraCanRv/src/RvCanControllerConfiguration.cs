namespace EvveTra.Can.Rv
{
    using EvveTra.Can.J1939;
    using EvveTra.Can.Messaging;

    /// <summary>
    /// The RV can controller configuration.
    /// </summary>
    public class RvCanControllerConfiguration : J1939ControllerConfiguration
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RvCanControllerConfiguration"/> class.
        /// </summary>
        /// <param name="parameterGroupFactory">
        /// The parameter Group Factory.
        /// </param>
        public RvCanControllerConfiguration(IParameterGroupFactory parameterGroupFactory)
            : base(parameterGroupFactory)
        {
        }

        /// <summary>
        /// The get can communicator instance.
        /// </summary>
        /// <param name="canAdapter">
        /// The can adapter.
        /// </param>
        /// <returns>
        /// The <see cref="IJ1939CanCommunicator"/>.
        /// </returns>
        public override IJ1939CanCommunicator GetCanCommunicatorInstance(ICanAdapter canAdapter)
        {
            // The plain J1939 communicator is used, with this configuration passed in so it sees
            // the RV-CAN factory and settings.
            return new J1939CanCommunicator(this, canAdapter);
        }
    }
}
