/*
 * Answers a request for the PGN list group function with two replies built from the controller
 * configuration: the PGNs it transmits and the PGNs it receives. Any other requested PGN gets an
 * empty sequence. The host is stored only so that IsInitialized can report on it.
 */
using System.Collections.Generic;
using System.Linq;
using EvveTra.Can.J1939;
using EvveTra.Can.J1939.Handlers;
using EvveTra.Can.Messaging;
using EvveTra.Can.Nmea2000.Pgns;

namespace EvveTra.Can.Nmea2000.Handlers
{
    public class PgnListRequestHandler : IParameterGroupRequestHandler
    {
        private IParameterGroupRequestHandlerHost _host;
        private readonly N2kControllerConfiguration _controllerConfiguration;

        public bool IsInitialized => _host != null;

        public PgnListRequestHandler(N2kControllerConfiguration controllerConfiguration)
        {
            _controllerConfiguration = controllerConfiguration;
        }

        public void Initialize(IParameterGroupRequestHandlerHost host)
        {
            _host = host;
        }

        public IEnumerable<IParameterGroup> Handle(int requestedPgn, IParameterGroup requestSource)
        {
            if (!CanHandle(requestedPgn))
            {
                return Enumerable.Empty<IParameterGroup>();
            }

            // Both lists are read from the configuration on every request, so changes show up in
            // the next reply.
            var receivePgnListPg = new PgnListGroupFunctionPg();
            receivePgnListPg.AddPgnRange(_controllerConfiguration.PgnReceiveList());
            receivePgnListPg.FunctionCode = Pgns.PgnList.GroupFunctionCode.ReceivePgnList;

            var transmitPgnListPg = new PgnListGroupFunctionPg();
            transmitPgnListPg.AddPgnRange(_controllerConfiguration.PgnTransmitList());
            transmitPgnListPg.FunctionCode = Pgns.PgnList.GroupFunctionCode.TransmitPgnList;

            // The transmit list is returned before the receive list, so a caller writing the
            // replies in order sends the transmit list first.
            return new List<IParameterGroup>
            {
                transmitPgnListPg,
                receivePgnListPg
            };
        }

        private bool CanHandle(int requestedPgn)
            => requestedPgn == (int) ParameterGroupNumber.PgnListGroupFunction;
    }
}
