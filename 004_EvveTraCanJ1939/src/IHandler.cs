namespace EvveTra.Can.J1939
{
    /// <summary>
    /// Describes a handler that is initialized with a host.
    /// </summary>
    /// <typeparam name="H">The type of the host.</typeparam>
    public interface IHandler<H>
    {
        /// <summary>
        /// Indicates if the handler is initialized.
        /// </summary>
        bool IsInitialized { get; }

        /// <summary>
        /// Initialize the handler.
        /// </summary>
        /// <param name="host">The host.</param>
        void Initialize(H host);
    }
}
