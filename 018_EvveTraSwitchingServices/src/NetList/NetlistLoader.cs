/*
 * Sends a netlist to a master device over a J1939 controller as a fixed sequence of parameter
 * groups, each of which must be acknowledged. The static TransferNetlist entry points build the
 * signal and property transfer packets up front, from either records or base64 payloads. They then
 * run setup, every signal packet, every property packet and a completion message, in that order.
 * Each message is enqueued on one shared response manager and awaited before the next is enqueued.
 * Progress goes to an optional callback and to an internal state that failure messages quote, and
 * errors during the transfer surface as ServiceExecutionException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EvveTra.Can.Nmea2000.Pgns.EvveTra;
using EvveTra.Can.J1939;
using Microsoft.Extensions.Logging;


namespace EvveTra.Switching.Services.NetList
{
    public class NetlistLoader
    {
        private readonly ILogger _logger = Infrastructure.Logging.DefaultLoggerFactory.CreateLogger<NetlistLoader>();

        private readonly IJ1939Controller _controller;
        private readonly CancellationToken _cancellationToken;
        private readonly Action<NetListLoaderState> _onProgressChanged;
        private readonly NetListLoaderParameters _parameters;
        /// <summary>
        /// Last reported step and progress; it is read only when building failure messages.
        /// </summary>
        private readonly NetListLoaderState _currentState;

        /// <summary>
        /// These lists start empty so the base64 constructor can append to them and the counts are
        /// zero when the input is empty; the record constructor replaces them instead.
        /// </summary>
        private IList<NetlistSignalsDataTransferPacketPg> _signalDataTransferPgs = new List<NetlistSignalsDataTransferPacketPg>();
        private IList<NetlistPropertiesDataTransferPacketPg> _propertiesDataTransferPgs = new List<NetlistPropertiesDataTransferPacketPg>();


        public static Task TransferNetlist(NetListLoaderParameters parameters, IEnumerable<ComponentRecord> componentRecords, IEnumerable<ComponentPropertiesRecord> componentPropertiesRecords, IJ1939Controller controller, CancellationToken cancellationToken, Action<NetListLoaderState> onProgressChanged = null)
        {
            var loader = new NetlistLoader(parameters, componentRecords, componentPropertiesRecords, controller, cancellationToken, onProgressChanged);

            return loader.DoTransferNetlist();
        }

        /// <summary>
        /// Base64 strings are decoded synchronously in the constructor. A malformed string
        /// therefore throws FormatException from this call itself, not from the returned task, and
        /// is not wrapped in ServiceExecutionException.
        /// </summary>
        public static Task TransferNetlist(NetListLoaderParameters parameters, IEnumerable<string> componentRecordsBase64, IEnumerable<string> componentPropertiesRecordsBase64, IJ1939Controller controller, CancellationToken cancellationToken, Action<NetListLoaderState> onProgressChanged = null)
        {
            var loader = new NetlistLoader(parameters, componentRecordsBase64, componentPropertiesRecordsBase64, controller, cancellationToken, onProgressChanged);

            return loader.DoTransferNetlist();
        }

        /// <summary>
        /// The chained constructor runs first, so _parameters is set before packets are built from
        /// it.
        /// </summary>
        private NetlistLoader(NetListLoaderParameters parameters, IEnumerable<ComponentRecord> componentRecords, IEnumerable<ComponentPropertiesRecord> componentPropertiesRecords, IJ1939Controller controller, CancellationToken cancellationToken, Action<NetListLoaderState> onProgressChanged = null) : this(parameters, controller, cancellationToken, onProgressChanged)
        {
            _logger?.LogInformation("Create Data Transfer Packages");
            CreateDataTransferPackages(componentRecords, componentPropertiesRecords);
        }

        private NetlistLoader(NetListLoaderParameters parameters, IEnumerable<string> componentRecordsBase64, IEnumerable<string> componentPropertiesRecordsBase64, IJ1939Controller controller, CancellationToken cancellationToken, Action<NetListLoaderState> onProgressChanged = null) : this(parameters, controller, cancellationToken, onProgressChanged)
        {
            _logger?.LogInformation("Create Data Transfer Packages");
            CreateDataTransferPackages(componentRecordsBase64, componentPropertiesRecordsBase64);
        }

        private NetlistLoader(NetListLoaderParameters parameters, IJ1939Controller controller, CancellationToken cancellationToken, Action<NetListLoaderState> onProgressChanged = null)
        {
            _parameters = parameters;
            _controller = controller;
            _cancellationToken = cancellationToken;
            _onProgressChanged = onProgressChanged;

            _currentState = new NetListLoaderState()
            {
                Step = NetListLoaderStep.SetupDataTransfer,
                StepProgress = 0
            };
        }


        private async Task DoTransferNetlist()
        {
            try
            {
                // One response manager serves all four steps and is disposed once the transfer
                // ends or fails.
                using (var responseManager = new ParameterGroupResponseManager(_controller, _cancellationToken))
                {
                    _logger?.LogInformation("Setup netlist data transfer");

                    // Setup announces the checksum and both packet counts before any packet is
                    // sent, and the completion message repeats them at the end.
                    await SetupNetlistDataTransfer(responseManager);

                    await TransferSignals(responseManager);

                    await TransferProperties(responseManager);

                    await TransferNetlistComplete(responseManager);

                    _logger?.LogInformation("Send configuration done!");
                }
            }
            catch (ServiceExecutionException)
            {
                // Failures already raised by ValidateResponses pass through unchanged instead of
                // being wrapped a second time.
                throw;
            }
            catch (Exception ex)
            {
                _logger?.LogError(ex, "An exception was thrown in NetlistLoader");
                // Any other exception is logged and wrapped, with the original kept as the inner
                // exception.
                throw new ServiceExecutionException("An error occured when transfering netlist", ex);
            }
        }

        private void CreateDataTransferPackages(IEnumerable<ComponentRecord> componentRecords, IEnumerable<ComponentPropertiesRecord> componentPropertiesRecords)
        {
            _logger?.LogInformation("Create Data Transfer Packages");

            // Addressing comes from the parameters, and ToList takes the packets once so that
            // counting and sending use the same list.
            _signalDataTransferPgs = componentRecords
                .GetSignalDataTransferPackages(_parameters.MasterNmeaAddress, _parameters.ServiceEvveTraId, _parameters.MasterEvveTraId)
                .ToList();

            _propertiesDataTransferPgs = componentPropertiesRecords
                .GetPropertyDataTransferPackages(_parameters.MasterNmeaAddress, _parameters.ServiceEvveTraId, _parameters.MasterEvveTraId)
                .ToList();
        }

        private void CreateDataTransferPackages(IEnumerable<string> componentRecordsBase64, IEnumerable<string> componentPropertiesRecordsBase64)
        {
            _logger?.LogInformation("Create Data Transfer Packages");

            // Each string becomes one packet in input order, holding the decoded bytes and the
            // same addressing that the setup message uses.
            foreach (var componentRecordData in componentRecordsBase64)
            {
                var pg = new NetlistSignalsDataTransferPacketPg();
                pg.SetData(Convert.FromBase64String(componentRecordData));
                pg.DestinationAddress = _parameters.MasterNmeaAddress;
                pg.EvveTraDestination = _parameters.MasterEvveTraId;
                pg.EvveTraSource = _parameters.ServiceEvveTraId;

                _signalDataTransferPgs.Add(pg);
            }

            foreach (var componentPropertyRecordData in componentPropertiesRecordsBase64)
            {
                var pg = new NetlistPropertiesDataTransferPacketPg();
                pg.SetData(Convert.FromBase64String(componentPropertyRecordData));
                pg.DestinationAddress = _parameters.MasterNmeaAddress;
                pg.EvveTraDestination = _parameters.MasterEvveTraId;
                pg.EvveTraSource = _parameters.ServiceEvveTraId;

                _propertiesDataTransferPgs.Add(pg);
            }
        }

        private async Task SetupNetlistDataTransfer(ParameterGroupResponseManager responseManager)
        {
            _logger?.LogInformation("Setup netlist data transfer");
            OnProgressChange(NetListLoaderStep.SetupDataTransfer, 0);

            var pg = new SetupNetlistDataTransferPg()
            {
                DestinationAddress = _parameters.MasterNmeaAddress,
                EvveTraSource = _parameters.ServiceEvveTraId,
                EvveTraDestination = _parameters.MasterEvveTraId,
                CheckSum = _parameters.NetListChecksum,
                ComponentTransferPacketCount = (ushort)_signalDataTransferPgs.Count(),
                PropertyTransferPacketCount = (ushort)_propertiesDataTransferPgs.Count(),
            };

            // Setup allows up to 15 seconds for an acknowledgement of type Acknowledge, and it is
            // awaited before any packet is sent.
            responseManager.Enqueue<NetlistAcknowledgementPg>(pg, x => x.AckType == Can.Nmea2000.Pgns.EvveTra.Netlist.AcknowledgeType.Acknowledge, TimeSpan.FromSeconds(15));

            ValidateResponses(await responseManager.WaitAll());

            OnProgressChange(NetListLoaderStep.SetupDataTransfer, 100);
        }

        private async Task TransferSignals(ParameterGroupResponseManager responseManager)
        {
            _logger?.LogInformation("Transfer Component signals");
            int maxCount = _signalDataTransferPgs.Count();

            // With no signal packets the step is skipped without any progress report.
            if (maxCount == 0)
            {
                return;
            }

            OnProgressChange(NetListLoaderStep.SendSignals, 0);
            int currentCount = 0;

            foreach (var pg in _signalDataTransferPgs)
            {
                // Each packet gets 5 seconds for its acknowledgement and is awaited before the
                // next is enqueued, so packets go out strictly one at a time.
                responseManager.Enqueue<NetlistAcknowledgementPg>(pg, x => x.AckType == Can.Nmea2000.Pgns.EvveTra.Netlist.AcknowledgeType.Acknowledge, TimeSpan.FromSeconds(5));

                ValidateResponses(await responseManager.WaitAll());

                currentCount++;
                _logger?.LogInformation($"Transfer Component signals nr {currentCount} of {maxCount}");

                // This is an integer percentage: with 3 packets the reports are 33, 66 and 100.
                // Multiplying first keeps small ratios from truncating to 0.
                OnProgressChange(NetListLoaderStep.SendSignals, (currentCount * 100) / maxCount);
            }
        }

        private async Task TransferProperties(ParameterGroupResponseManager responseManager)
        {
            _logger?.LogInformation("Transfer Properties");
            int maxCount = _propertiesDataTransferPgs.Count();

            if (maxCount == 0)
            {
                return;
            }

            OnProgressChange(NetListLoaderStep.SendProperties, 0);
            int currentCount = 0;

            foreach (var pg in _propertiesDataTransferPgs)
            {
                responseManager.Enqueue<NetlistAcknowledgementPg>(pg, x => x.AckType == Can.Nmea2000.Pgns.EvveTra.Netlist.AcknowledgeType.Acknowledge, TimeSpan.FromSeconds(5));

                // As with signals, each property packet must be validated before the loop moves
                // on, so a failure stops the remaining properties.
                ValidateResponses(await responseManager.WaitAll());

                currentCount++;
                _logger?.LogInformation($"Transfer Component property nr {currentCount} of {maxCount}");
                OnProgressChange(NetListLoaderStep.SendProperties, (currentCount * 100) / maxCount);
            }
        }

        private async Task TransferNetlistComplete(ParameterGroupResponseManager responseManager)
        {
            _logger?.LogInformation("Setup netlist complete transfer");

            // Completion depends only on signal packets, so with none it is skipped even when
            // property packets were sent.
            if (_signalDataTransferPgs.Count() == 0)
            {
                return;
            }

            OnProgressChange(NetListLoaderStep.SendComplete, 0);

            var pg = new NetlistCompletePg()
            {
                DestinationAddress = _parameters.MasterNmeaAddress,
                EvveTraSource = _parameters.ServiceEvveTraId,
                EvveTraDestination = _parameters.MasterEvveTraId,
                CheckSum = _parameters.NetListChecksum,
                ComponentTransferPacketCount = (ushort)_signalDataTransferPgs.Count(),
                PropertyTransferPacketCount = (ushort)_propertiesDataTransferPgs.Count()
            };

            responseManager.Enqueue<NetlistAcknowledgementPg>(pg, x => x.AckType == Can.Nmea2000.Pgns.EvveTra.Netlist.AcknowledgeType.Acknowledge, TimeSpan.FromSeconds(5));

            ValidateResponses(await responseManager.WaitAll());

            OnProgressChange(NetListLoaderStep.SendComplete, 100);
        }

        /// <summary>
        /// A status stops the transfer only if it is unsuccessful and either carries a response or
        /// has expired; other unsuccessful statuses are not raised here.
        /// </summary>
        private void ValidateResponses(IEnumerable<ParameterGroupResponseStatus> responseStatuses)
        {
            foreach (var status in responseStatuses.Where(rs => !rs.IsSuccess))
            {
                if (status.Response != null || status.IsExpired)
                {
                    // The message quotes the last reported step and progress. For example, a
                    // failure on the second of three signal packets reports SendSignals, 33.
                    throw new ServiceExecutionException($"Send configuration failed in step {_currentState.Step}, progress {_currentState.StepProgress}");
                }
            }
        }

        private void OnProgressChange(NetListLoaderStep step, int progress)
        {
            _currentState.StepProgress = progress;
            _currentState.Step = step;
            // The callback gets a fresh object, so changes it makes cannot alter the state quoted
            // in failure messages.
            var localstate = new NetListLoaderState()
            {
                Step = step,
                StepProgress = progress
            };
            _onProgressChanged?.Invoke(localstate);
        }
    }
}
