namespace EvveTra.Can.Rv
{
    using EvveTra.Can.J1939;

    /// <summary>
    /// The RV can communicator configuration extensions.
    /// </summary>
    public static class RvCanCommunicatorConfigurationExtensions
    {
        /// <summary>
        /// The use RV can compability.
        /// </summary>
        /// <param name="configuration">
        /// The configuration.
        /// </param>
        /// <returns>
        /// The <see cref="J1939CommunicatorConfiguration"/>.
        /// </returns>
        public static J1939CommunicatorConfiguration UseRvCanCompability(this J1939CommunicatorConfiguration configuration)
        {
            // Only J1939 compatibility is applied; the configuration is returned so that calls can
            // be chained.
            configuration.UseJ1939Compability();
            return configuration;
        }
    }
}
