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
        /// <typeparam name="T">
        /// The type of configuration
        /// </typeparam>
        /// <returns>
        /// The <see cref="T"/>.
        /// </returns>
        public static T UseRvCanCompability<T>(this T configuration)
            where T : J1939CommunicatorConfiguration
        {
            // Only J1939 compatibility is applied; the configuration is returned so that calls can
            // be chained.
            configuration.UseJ1939Compability();
            return configuration;
        }
    }
}
