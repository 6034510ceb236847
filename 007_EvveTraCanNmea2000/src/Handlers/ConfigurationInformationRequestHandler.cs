/*
 * Answers requests for the configuration information parameter group by building one from the
 * shared controller configuration. The host is only stored in Initialize and read by
 * IsInitialized. Every reply is built fresh from the configuration at the moment of the request.
 */
using System.Collections.Generic;
using System.Linq;
using EvveTra.Can.J1939;
using EvveTra.Can.J1939.Handlers;
using EvveTra.Can.Messaging;
using EvveTra.Can.Nmea2000.Pgns;

namespace EvveTra.Can.Nmea2000.Handlers
{
    public class ConfigurationInformationRequestHandler : IParameterGroupRequestHandler
    {
        private IParameterGroupRequestHandlerHost _host;
        private readonly N2kControllerConfiguration _controllerConfiguration;

        public bool IsInitialized =>  _host != null;

        public ConfigurationInformationRequestHandler(N2kControllerConfiguration controllerConfiguration)
        {
            _controllerConfiguration = controllerConfiguration;
        }
        public void Initialize(IParameterGroupRequestHandlerHost host)
        {
            _host = host;
        }

        /// <summary>
        /// Returns a one-item list for the configuration information PGN and an empty sequence for
        /// any other PGN; requestSource is not read.
        /// </summary>
        public IEnumerable<IParameterGroup> Handle(int requestedPgn, IParameterGroup requestSource)
        {
            if (!CanHandle(requestedPgn))
            {
                return Enumerable.Empty<IParameterGroup>();
            }

            return new List<IParameterGroup>
            {
                ConfigurationInformation
            };
        }

        private bool CanHandle(int requestedPgn)
            => requestedPgn == (int) ParameterGroupNumber.ConfigurationInformation;

        /// <summary>
        /// A new instance is built on each read, so edits to the configuration appear in the next
        /// reply.
        /// </summary>
        private ConfigurationInformationPg ConfigurationInformation
            => new ConfigurationInformationPg()
            {
                InstallationDescription1 = _controllerConfiguration.InstallationDescription1,
                InstallationDescription2 = _controllerConfiguration.InstallationDescription2,
                ManufacturerInformation = _controllerConfiguration.ManufacturerInformation
            };
        
    }
}
