/*
 * Checks whether devices answer on the bus. It sends each given NMEA address a directed ISO
 * request for its address claim and waits for the replies through a ParameterGroupResponseManager
 * that uses the shared cancellation token. Ping reports true only when every queued request
 * succeeds.
 */
using EvveTra.Can.J1939;
using EvveTra.Can.J1939.Pgns;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace EvveTra.Switching.Services.Devices
{
    public class DeviceUtility
    {
        private readonly IJ1939Controller _controller;
        private readonly CancellationToken _cancellationToken;

        public DeviceUtility(IJ1939Controller controller, CancellationToken cancellationToken)
        {
            _controller = controller;
            _cancellationToken = cancellationToken;
        }

        /// <summary>
        /// Single-address form of the list overload.
        /// </summary>
        public Task<bool> Ping(byte nmeaAddress)
        {
            return Ping(new List<byte> { nmeaAddress });
        }

        public async Task<bool> Ping(IEnumerable<byte> nmeaAddresses)
        {
            // A null or empty list gives false, not a vacuous true from All.
            if (nmeaAddresses == null || nmeaAddresses.Count() == 0)
            {
                return false;
            }

            var responseQueue = new ParameterGroupResponseManager(_controller, _cancellationToken);

            foreach (var nmeaAddress in nmeaAddresses)
            {
                var pg = new IsoRequestPg
                {
                    RequestedPgn = IsoAddressClaimPg.CommonParameterGroupNumber,
                    DestinationAddress = nmeaAddress
                };

                // The predicate accepts any address-claim reply, and each request waits up to 10
                // seconds.
                responseQueue.Enqueue<IsoAddressClaimPg>(pg, (isoAcBg) => true, TimeSpan.FromSeconds(10));
            }

            // For example, pinging three addresses where one result is not IsSuccess returns
            // false.
            var results = await responseQueue.WaitAll();

            return results.All(s => s.IsSuccess);
        }
    }
}
