using EvveTra.Can.J1939;
using EvveTra.Can.J1939.Pgns;
using EvveTra.Can.Messaging;

namespace EvveTra.Can.J1939.Handlers
{
    /// <summary>
    /// Updates the address claim of the controller with values from received 
    /// iso address claim. Indicates if the handled parameter groups should be
    /// ignored.
    /// </summary>
    public class IsoAddressClaimUpdateHandler : IParameterGroupUpdateHandler
    {
        /// <summary>
        /// Set by Initialize; Handle dereferences it, so Handle must not run before initialization.
        /// </summary>
        private IParameterGroupUpdateHandlerHost _host;
        /// <summary>
        /// Gets the configuration to update.
        /// </summary>
        public J1939ControllerConfiguration Configuration { get; }
        /// <summary>
        /// Indicates if the handler is initialized.
        /// </summary>
        public bool IsInitialized => _host != null;

        /// <summary>
        /// Initialize the handler.
        /// </summary>
        /// <param name="host">The host.</param>
        public void Initialize(IParameterGroupUpdateHandlerHost host)
        {
            _host = host;
        }

        /// <summary>
        /// Assigns values from the received iso address claim pg
        /// to the controller and sends a new authoritative 
        /// iso address claim requested by the controller. If the 
        /// event was handled is indicated through the eventargs.
        /// </summary>
        /// <param name="parameterGroup">The received parameter group.</param>
        /// <param name="context">The context in which the update is handled.</param>
        public void Handle(IParameterGroup parameterGroup, ParameterGroupUpdateContext context)
        {
            // Any other parameter group type is ignored and the context is left unhandled.
            if (parameterGroup is IsoAddressClaimPg isoAddressClaimPg)
            {
                // Every identity field of the received claim overwrites the shared configuration,
                // so the controller takes on that identity. UniqueNumber is written twice; the
                // second write has no extra effect.
                Configuration.UniqueNumber = isoAddressClaimPg.UniqueNumber;
                Configuration.DeviceClass = isoAddressClaimPg.DeviceClass;
                Configuration.DeviceFunction = isoAddressClaimPg.DeviceFunction;
                Configuration.DeviceInstance = isoAddressClaimPg.DeviceInstance;
                Configuration.IndustryGroup = isoAddressClaimPg.IndustryGroup;
                Configuration.ManufacturerCode = isoAddressClaimPg.ManufacturerCode;
                Configuration.SelfConfigurable = isoAddressClaimPg.SelfConfigurable;
                Configuration.SystemInstance = isoAddressClaimPg.SystemInstance;
                Configuration.UniqueNumber = isoAddressClaimPg.UniqueNumber;

                // The claim is rebuilt from the configuration just updated, using the controller's
                // current address.
                var addressClaim = CreateAddressClaimPg(_host.GetAddress());

                // The claim is broadcast to 0xff as a single frame with no transport connection.
                _host.Write(addressClaim, J1939.GlobalAddress, ConnectionMethod.None);

                // Marked as handled only after the write, so a write that throws leaves the update
                // unhandled.
                context.SetIsHandled();
            }
        }
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="configuration">Configuration to update.</param>
        public IsoAddressClaimUpdateHandler(J1939ControllerConfiguration configuration)
        {
            // The configuration is shared by reference and changed in place by Handle.
            Configuration = configuration;
        }

        /// <summary>
        /// Creates a iso address claim pg from configuration given address.
        /// </summary>
        /// <param name="address">The claimed address.</param>
        /// <returns>Iso address claim pg</returns>
        private IParameterGroup CreateAddressClaimPg(byte address)
        {
            return new IsoAddressClaimPg
            {
                UniqueNumber = Configuration.UniqueNumber,
                ManufacturerCode = Configuration.ManufacturerCode,
                DeviceInstance = Configuration.DeviceInstance,
                DeviceFunction = Configuration.DeviceFunction,
                IndustryGroup = Configuration.IndustryGroup,
                SystemInstance = Configuration.SystemInstance,
                DeviceClass = Configuration.DeviceClass,
                SelfConfigurable = Configuration.SelfConfigurable,
                SourceAddress = address,
                DestinationAddress = J1939.GlobalAddress
            };
        }
    }
}
