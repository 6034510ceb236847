/*
 * Applies a received product information update to the shared controller configuration and then
 * announces the result. The eight product fields are copied into the configuration first. The
 * updated values are then broadcast to the global address with this node's current address as
 * source, and the update context is marked handled. Any other parameter group is ignored and left
 * unhandled.
 */
using EvveTra.Can.J1939;
using EvveTra.Can.J1939.Handlers;
using EvveTra.Can.Messaging;
using EvveTra.Can.Nmea2000.Pgns;

namespace EvveTra.Can.Nmea2000.Handlers
{
    public class ProductInformationUpdateHandler : IParameterGroupUpdateHandler
    {
        private readonly N2kControllerConfiguration _controllerConfiguration;
        private IParameterGroupUpdateHandlerHost _host;

        public bool IsInitialized => _host != null;

        public ProductInformationUpdateHandler(N2kControllerConfiguration controllerConfiguration)
        {
            _controllerConfiguration = controllerConfiguration;
        }

        public void Initialize(IParameterGroupUpdateHandlerHost host)
        {
            _host = host;
        }

        public bool CanHandle(IParameterGroup parameterGroup) => parameterGroup is ProductInformationPg;

        public void Handle(IParameterGroup parameterGroup, ParameterGroupUpdateContext context)
        {
            // Only a ProductInformationPg passes, so the cast below cannot yield null.
            if (CanHandle(parameterGroup))
            {
                var product = parameterGroup as ProductInformationPg;

                // The configuration is changed before the broadcast, so the announced group shows
                // the new values, not the old ones.
                _controllerConfiguration.CertificationLevel = product.CertificationLevel;
                _controllerConfiguration.DatabaseVersion = product.DatabaseVersion;
                _controllerConfiguration.LoadEquivalency = product.LoadEquivalency;
                _controllerConfiguration.ModelId = product.ModelId;
                _controllerConfiguration.ModelSerialCode = product.ModelSerialCode;
                _controllerConfiguration.ModelVersion = product.ModelVersion;
                _controllerConfiguration.ProductCode = product.ProductCode;
                _controllerConfiguration.SoftwareVersion = product.SoftwareVersion;
                
                // The broadcast is rebuilt from the configuration instead of forwarding the
                // received group, so its addresses are this node's own.
                _host.Write(GetProductInformation(_host.GetAddress()), J1939.J1939.GlobalAddress);
                
                context.SetIsHandled();
            }
        }

        /// <summary>
        /// address becomes the source address; the destination is always the global address.
        /// </summary>
        private ProductInformationPg GetProductInformation(byte address)
        {
            return new ProductInformationPg()
            {
                DatabaseVersion = _controllerConfiguration.DatabaseVersion,
                ProductCode = _controllerConfiguration.ProductCode,
                ModelId = _controllerConfiguration.ModelId,
                SoftwareVersion = _controllerConfiguration.SoftwareVersion,
                ModelSerialCode = _controllerConfiguration.ModelSerialCode,
                ModelVersion = _controllerConfiguration.ModelVersion,
                CertificationLevel = _controllerConfiguration.CertificationLevel,
                LoadEquivalency = _controllerConfiguration.LoadEquivalency,
                DestinationAddress = J1939.J1939.GlobalAddress,
                SourceAddress = address
            };
        }
    }
}
