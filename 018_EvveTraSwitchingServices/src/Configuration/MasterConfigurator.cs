/*
 * Unsets the master by sending a minimal netlist through NetlistLoader.TransferNetlist. That
 * netlist has one fixed component record, no property records and a checksum of 1000, and is
 * addressed with the master and service ids and the master NMEA address from the parameters. The
 * static entry point builds a single-use instance that holds the parameters, controller and token,
 * then runs the transfer. A ServiceExecutionException passes through unchanged, while any other
 * exception is logged and wrapped in one.
 */
using EvveTra.Can.Nmea2000.Pgns.EvveTra;
using EvveTra.Can.J1939;
using EvveTra.Switching.Services.NetList;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EvveTra.Infrastructure.Logging;
using EvveTra.Switching.Services.EvveTraId;

namespace EvveTra.Switching.Services.Configuration
{
    public class MasterConfigurator
    {
        private readonly ILogger _logger = DefaultLoggerFactory.CreateLogger<MasterConfigurator>();

        private readonly IJ1939Controller _controller;
        private readonly CancellationToken _cancellationToken;
        private readonly UnsetMasterParameters _parameters;

        /// <summary>
        /// The returned task faults with a ServiceExecutionException when anything in the transfer
        /// fails, including a null parameters object.
        /// </summary>
        public static Task UnsetMaster(UnsetMasterParameters parameters, IJ1939Controller controller, CancellationToken cancellationToken)
        {
            var t = new MasterConfigurator(parameters, controller, cancellationToken);
            return t.DoUnsetMaster();
        }

        private MasterConfigurator(UnsetMasterParameters parameters, IJ1939Controller controller, CancellationToken cancellationToken)
        {
            _logger?.LogInformation("Create Data Transfer Packages");

            this._parameters = parameters;
            _controller = controller;
            _cancellationToken = cancellationToken;
        }
        private async Task DoUnsetMaster()
        {
            try
            {
                var netListLoaderParams = new NetListLoaderParameters();
                netListLoaderParams.MasterEvveTraId = _parameters.MasterEvveTraId;
                netListLoaderParams.MasterNmeaAddress = _parameters.MasterNmeaAddress;
                netListLoaderParams.ServiceEvveTraId = _parameters.ServiceEvveTraId;
                netListLoaderParams.NetListChecksum = 1000;
                var records = new[]
                {
                    new ComponentRecord(2u, (byte) 2,
                        false)
                };

                // The property sequence is empty, and the cancellation token is passed straight
                // through to the loader.
                await NetlistLoader.TransferNetlist(netListLoaderParams, records, Enumerable.Empty<ComponentPropertiesRecord>(), _controller, _cancellationToken);
            }
            catch (ServiceExecutionException)
            {
                // Rethrown unchanged so errors already raised as service errors are not wrapped a
                // second time.
                throw;
            }
            catch (Exception e)
            {
                _logger?.LogError(e,"An exception was thrown when unsetting master");
                // The original exception is kept as the inner exception for callers.
                throw new ServiceExecutionException("An error occured when unsetting master",e);
            }
        }
    }
}
