/*
 * Replies to a request for the product information parameter group with one group filled from the
 * controller configuration's product fields; any other PGN yields an empty sequence. The host is
 * kept only for IsInitialized.
 */
using System.Collections.Generic;
using System.Linq;
using EvveTra.Can.J1939;
using EvveTra.Can.J1939.Handlers;
using EvveTra.Can.Messaging;
using EvveTra.Can.Nmea2000.Pgns;

namespace EvveTra.Can.Nmea2000.Handlers
{
    public class ProductInformationRequestHandler : IParameterGroupRequestHandler
    {
        private IParameterGroupRequestHandlerHost _host;
        private readonly N2kControllerConfiguration _controllerConfiguration;

        public bool IsInitialized =>  _host != null;

        public ProductInformationRequestHandler(N2kControllerConfiguration controllerConfiguration)
        {
            _controllerConfiguration = controllerConfiguration;
        }
        public void Initialize(IParameterGroupRequestHandlerHost host)
        {
            _host = host;
        }

        /// <summary>
        /// Public here, so a PGN can be tested without calling Handle.
        /// </summary>
        public bool CanHandle(int requestedPgn) => requestedPgn == (int) ParameterGroupNumber.ProductInformation;

        public IEnumerable<IParameterGroup> Handle(int requestedPgn, IParameterGroup requestSource)
        {
            // requestSource is ignored, so the reply is the same whoever asked.
            return CanHandle(requestedPgn) ?
                new List<IParameterGroup>
                {
                    ProductInformation
                }: Enumerable.Empty<IParameterGroup>();
        }

        /// <summary>
        /// Built anew on each read from the eight product fields. Source and destination addresses
        /// are left at their defaults, unlike the group that ProductInformationUpdateHandler
        /// broadcasts.
        /// </summary>
        private ProductInformationPg ProductInformation => new ProductInformationPg()
        {
            DatabaseVersion = _controllerConfiguration.DatabaseVersion,
            ProductCode = _controllerConfiguration.ProductCode,
            ModelId = _controllerConfiguration.ModelId,
            SoftwareVersion = _controllerConfiguration.SoftwareVersion,
            ModelSerialCode = _controllerConfiguration.ModelSerialCode,
            ModelVersion = _controllerConfiguration.ModelVersion,
            CertificationLevel = _controllerConfiguration.CertificationLevel,
            LoadEquivalency = _controllerConfiguration.LoadEquivalency
        };
    }
}
