namespace EvveTra.Can.Rv
{
    using EvveTra.Can.J1939;

    /// <summary>
    /// The RV can controller configuration extensions.
    /// </summary>
    public static class RvCanControllerConfigurationExtensions
    {
        /// <summary>
        /// The use RV can compability.
        /// </summary>
        /// <param name="configuration">
        /// The configuration.
        /// </param>
        /// <typeparam name="T">
        /// The type of config
        /// </typeparam>
        /// <returns>
        /// The <see cref="T"/>.
        /// </returns>
        public static T UseRvCanCompability<T>(this T configuration)
            where T : RvCanControllerConfiguration
        {
            // Delegates to the J1939 setup and returns the same instance with its concrete type,
            // so chaining keeps T.
            configuration.UseJ1939Compability();
            return configuration;
        }

        /// <summary>
        /// The use RV can minimal.
        /// </summary>
        /// <param name="configuration">
        /// The configuration.
        /// </param>
        /// <typeparam name="T">
        /// The type of config
        /// </typeparam>
        /// <returns>
        /// The <see cref="J1939ControllerConfiguration"/>.
        /// </returns>
        public static J1939ControllerConfiguration UseRvCanMinimal<T>(this T configuration)
            where T : RvCanControllerConfiguration
        {
            // The return type is the J1939 base, not T, so any call chained after this one loses
            // the RV-CAN specific type.
            configuration.UseJ1939Minimal();
            return configuration;
        }
    }
}
