using EvveTra.Can.J1939;
using EvveTra.Can.J1939.Pgns;
using EvveTra.Can.Messaging;
using System.Collections.Generic;
using System.Linq;

namespace EvveTra.Can.J1939.Handlers
{
    /// <summary>
    /// Handler that creates and sends iso address claim parameter groups
    /// upon requests of iso address claims.
    /// </summary>
    public class IsoAddressClaimRequestHandler : IParameterGroupRequestHandler
    {
        /// <summary>
        /// Gets the host.
        /// </summary>
        private IParameterGroupRequestHandlerHost _host;

        /// <summary>
        /// Indicates if the handler is initialized.
        /// </summary>
        public bool IsInitialized => _host != null;

        /// <summary>
        /// Gets the controller configuration.
        /// </summary>
        public J1939ControllerConfiguration Configuration { get; }
        
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="configuration">The controller configuration</param>
        public IsoAddressClaimRequestHandler(J1939ControllerConfiguration configuration)
        {
            // The configuration is kept by reference, so later changes to it, such as those made
            // by the update handler, show up in the next claim built here.
            Configuration = configuration;
        }

        /// <summary>
        /// Handles iso requests for iso addresses
        /// </summary>
        /// <param name="requestedPgn">PGN of the identifier requested</param>
        /// <param name="requestSource">Source of the request</param>
        /// <returns>Iso address claim or empty</returns>
        public IEnumerable<IParameterGroup> Handle(int requestedPgn, IParameterGroup requestSource)
        {
            // Only the address claim PGN is answered; every other PGN gives an empty result, so
            // other request handlers or the negative acknowledgement can deal with it.
            if (requestedPgn == (int)ParameterGroupNumber.IsoAddressClaim)
            {
                // A new claim is built on every request, so it reflects the current configuration
                // and address.
                return new List<IParameterGroup>() {CreateAddressClaimPg() };
            }
            // An empty sequence rather than null means "not handled by this handler".
            return Enumerable.Empty<IParameterGroup>();
        }

        /// <summary>
        /// Initialize the handler.
        /// </summary>
        /// <param name="host">The host.</param>
        public void Initialize(IParameterGroupRequestHandlerHost host)
        {
            _host = host;
        }

        /// <summary>
        /// Creates a iso address claim parameter group
        /// </summary>
        /// <returns>PG</returns>
        private IParameterGroup CreateAddressClaimPg()
        {
            // This needs an initialized host, because the source address is read from it. 0xff as
            // destination makes the claim a broadcast.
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
                SourceAddress = _host.GetAddress(),
                DestinationAddress = J1939.GlobalAddress
            };
        }
    }
}
