/*
 * Drives a firmware upgrade of one or more units over a J1939/NMEA 2000 CAN bus. Each unit is
 * moved from its running program into the primary bootloader, its flash is erased and rewritten
 * page by page, and its application is restarted. UpgradeFirmware builds a private instance whose
 * DoUpgradeFirmware runs eight steps in a fixed order, all sharing one
 * ParameterGroupResponseManager that queues requests and collects acknowledgements. Every step
 * reads and updates the shared collection of per-unit FirmwareUpgradeState objects. After each
 * wait, ValidateResponses marks units as failed or recovered and aborts the run once every unit
 * has failed, and progress goes to the optional callback whenever a state's step, percentage or
 * failure changes.
 */
using System;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using System.Threading.Tasks;

using EvveTra.Infrastructure.Logging;

using EvveTra.Can.J1939;
using EvveTra.Can.Nmea2000;
using EvveTra.Can.Nmea2000.Pgns.EvveTra;
using EvveTra.Can.Nmea2000.Pgns.EvveTra.Bootloading;

using Microsoft.Extensions.Logging;

namespace EvveTra.Switching.Services.Firmware
{
    /// <summary>
    /// Each instance serves exactly one run: the constructor is private, and UpgradeFirmware
    /// creates a fresh object with its own state collection and flash image for every call.
    /// </summary>
    public class FirmwareUpgrader
    {
        /// <summary>
        /// Upper bound, in bytes, of flash data carried by one data-transfer packet. A page is cut
        /// into chunks of this size, and the last chunk holds whatever remains.
        /// </summary>
        private const ushort _maxPacketSize = 203;

        private readonly ILogger _logger = DefaultLoggerFactory.CreateLogger<FirmwareUpgrader>();

        private readonly FirmwareUpgradeParameters _parameters;
        /// <summary>
        /// The token reaches the steps only through the response manager created in
        /// DoUpgradeFirmware; no step checks it directly.
        /// </summary>
        private readonly CancellationToken _cancellationToken;
        /// <summary>
        /// Optional; every call site invokes it with the null-conditional operator, so null simply
        /// means no progress reporting.
        /// </summary>
        private readonly Action<FirmwareUpgradeState> _onProgressChanged;

        /// <summary>
        /// The flash image is parsed once from the firmware file. Its start and stop addresses,
        /// total size and page data feed the setup, erase, transfer, complete and run steps.
        /// </summary>
        private readonly FlashPageCollection _flashPageCollection;
        /// <summary>
        /// Holds one state per unit from the parameters. It is the only record of each unit's
        /// addresses, last known program type and failure status, and it is also the value returned
        /// to the caller.
        /// </summary>
        private readonly FirmwareUpgradeStateCollection _stateCollection;

        /// <summary>
        /// May be null. When set, it re-establishes the connection after each program switch, first
        /// into the primary bootloader and later back into the user application.
        /// </summary>
        private readonly IInterfaceReconnector _interfaceReconnector;

        /// <summary>
        /// Because this method is not async, an exception from the constructor, for example while
        /// loading the flash file, is thrown directly to the caller instead of through the returned
        /// task.
        /// </summary>
        public static Task<IEnumerable<FirmwareUpgradeState>> UpgradeFirmware(FirmwareUpgradeParameters parameters,
                                                                              IJ1939CanCommunicator communicator,
                                                                              CancellationToken cancellationToken,
                                                                              IInterfaceReconnector interfaceReconncector,
                                                                              Action<FirmwareUpgradeState> onProgressChanged = null)
        {
            FirmwareUpgrader upgrader = new FirmwareUpgrader(parameters, communicator, cancellationToken, interfaceReconncector, onProgressChanged);
            return upgrader.DoUpgradeFirmware();
        }

        private FirmwareUpgrader(FirmwareUpgradeParameters parameters,
                                 IJ1939CanCommunicator communicator,
                                 CancellationToken cancellationToken,
                                 IInterfaceReconnector interfaceReconnector,
                                 Action<FirmwareUpgradeState> onProgressChanged = null)
        {
            _parameters = parameters;
            Communicator = communicator;
            _cancellationToken = cancellationToken;
            _interfaceReconnector = interfaceReconnector;
            _onProgressChanged = onProgressChanged;
            _stateCollection = new FirmwareUpgradeStateCollection();

            // Every unit becomes a state tagged with the single product code from the parameters,
            // so all units in one run share that code.
            parameters.Units.Select(u => new FirmwareUpgradeState(u, parameters.ProductCode))
                    .ToList()
                    .ForEach(s => _stateCollection.Add(s));

            // The image is loaded before any bus traffic, so an unreadable file stops the run
            // before any unit receives a request.
            _flashPageCollection = FlashPageCollectionFactory.Create(parameters.FirmwareFilePath);
        }

        /// <summary>
        /// Used indirectly by the response manager and directly for the unacknowledged data packets
        /// in SendDataTransfer.
        /// </summary>
        public IJ1939CanCommunicator Communicator { get; }
        /// <summary>
        /// This is the EvveTra source address placed in every request, and a subclass may override
        /// it.
        /// </summary>
        protected virtual byte EvveTraAddress { get; } = 254;


        /// <summary>
        /// Steps run strictly in sequence, and each awaits all of its acknowledgements before the
        /// next begins. Later steps depend on the program type and bootloader setup that earlier
        /// steps establish, so reordering them would break the protocol.
        /// </summary>
        private async Task<IEnumerable<FirmwareUpgradeState>> DoUpgradeFirmware()
        {
            try
            {
                // The manager is disposed when the steps finish, or when an exception leaves this
                // block before the catch runs.
                using (ParameterGroupResponseManager responseManager = new ParameterGroupResponseManager(Communicator, _cancellationToken))
                {
                    _logger?.LogInformation("Start upgrade firmware");

                    await RequestBootloaderInfo(responseManager);
                    await SendAbortProgrammingMessage(responseManager);
                    await SendJumpToPrimaryBootloaderMessage(responseManager);
                    await SetupBootloading(responseManager);
                    await ErasePages(responseManager);
                    await SendDataTransfer(responseManager);
                    await CompleteProgramming(responseManager);
                    await RunUserApplication(responseManager);

                    _logger?.LogInformation("Upgrade firmware done!");

                    // Reached only when no step threw. It reports Done at 100 percent to the units
                    // that are still active.
                    OnProgressChange(_stateCollection.ActiveStates, FirmwareUpgradeStep.Done, 100);
                }
            }
            catch (Exception ex)
            {
                // Any exception ends the run, including the ApplicationException raised when all
                // units have failed. Each still-active unit is then forced to fail and reported
                // before the exception is logged and rethrown.
                foreach (FirmwareUpgradeState state in _stateCollection.ActiveStates)
                {
                    state.ForceFail();
                    _onProgressChanged?.Invoke(state);
                }

                _logger?.LogError(ex, "An exception was thrown in Upgrade firmware");
                throw ex;
            }

            // Returns every state, including failed ones, so the caller can see which units were
            // upgraded.
            return _stateCollection;
        }

        /// <summary>
        /// Asks every unit which program it is running. The answers decide which units receive an
        /// abort in SendAbortProgrammingMessage.
        /// </summary>
        private async Task RequestBootloaderInfo(ParameterGroupResponseManager responseManager)
        {
            OnProgressChange(_stateCollection.ActiveStates, FirmwareUpgradeStep.PrepareBootloading, 0);

            // Request BootloaderInfo
            foreach (FirmwareUpgradeState state in _stateCollection)
            {
                BootloadingGetBootloaderInfoPg getBootloaderInfoPg = new BootloadingGetBootloaderInfoPg
                {
                    SocketId = state.ProducCode,
                    EvveTraSource = EvveTraAddress,
                    EvveTraDestination = state.EvvetraDestinationId,
                    DestinationAddress = state.NmeaDestinationAddress
                };

                _logger?.LogInformation("Request bootloader info to {unit}", state);
                // Passing null as the filter accepts the reply without a custom match. The request
                // has a 10-second timeout and one retry.
                responseManager.Enqueue<BootloadingGetBootloaderInfoReplyPg>(getBootloaderInfoPg, null, TimeSpan.FromSeconds(10), retryCount: 1);
            }

            IEnumerable<ParameterGroupResponseStatus> responseStatuses = await responseManager.WaitAll();
            // With resetFailCountOnSuccess false and forceFailOnError true, a unit that sent a
            // non-matching response or timed out is failed for the rest of the run.
            ValidateResponses(responseStatuses, false, true);

            foreach (ParameterGroupResponseStatus responseStatus in responseStatuses)
            {
                _logger?.LogInformation("Received bootloader response from NMEA Address {nmeaAddress}", responseStatus.NmeaAddress);

                // A response of another type is skipped, which leaves that unit's
                // LastReceivedProgramType unchanged.
                BootloadingGetBootloaderInfoReplyPg bootloaderInfo = responseStatus.Response as BootloadingGetBootloaderInfoReplyPg;
                if (bootloaderInfo == null)
                {
                    continue;
                }

                // The state is found by the reply's own source address, not by the request's
                // destination.
                _stateCollection
                            .GetStateByAddress(bootloaderInfo.SourceAddress)
                            .LastReceivedProgramType = bootloaderInfo.CurrentlyRunningProgram;
            }

            // Unlike most progress calls, this one reports 20 percent to every state, including
            // units that already failed.
            OnProgressChange(_stateCollection, FirmwareUpgradeStep.PrepareBootloading, 20);
        }

        /// <summary>
        /// Units already running the user application are left alone. Every other active unit must
        /// acknowledge the abort within 10 seconds.
        /// </summary>
        private async Task SendAbortProgrammingMessage(ParameterGroupResponseManager responseManager)
        {
            // Abort programming if the unit is not running the application
            foreach (FirmwareUpgradeState state in _stateCollection.ActiveStates)
            {
                if (state.LastReceivedProgramType != ProgramType.UserApplication)
                {
                    BootloadingAbortPg abortProgramming = new BootloadingAbortPg
                    {
                        SocketId = state.ProducCode,
                        EvveTraSource = EvveTraAddress,
                        EvveTraDestination = state.EvvetraDestinationId,
                        DestinationAddress = state.NmeaDestinationAddress
                    };

                    _logger?.LogInformation("Send bootloading abort to {unit}", state);
                    // Only an Acknowledge counts, and only if its GroupFunctionAck echoes this
                    // request's group function and its SocketId matches. A negative or unrelated
                    // acknowledgement leaves the request unsatisfied until it expires.
                    responseManager.Enqueue<BootloadingAcknowledgePg>(abortProgramming,
                                                                      r => r.AckType == AcknowledgeType.Acknowledge &&
                                                                           r.GroupFunctionAck == abortProgramming.GroupFunction &&
                                                                           r.SocketId == abortProgramming.SocketId,
                                                                      TimeSpan.FromSeconds(10));
                }
            }

            IEnumerable<ParameterGroupResponseStatus> responseStatuses = await responseManager.WaitAll();
            // A unit that does not acknowledge the abort is forced to fail here.
            ValidateResponses(responseStatuses, false, true);
        }

        /// <summary>
        /// Every active unit is told to jump to the primary bootloader, including units that
        /// reported they were already running a bootloader.
        /// </summary>
        private async Task SendJumpToPrimaryBootloaderMessage(ParameterGroupResponseManager responseManager)
        {
            OnProgressChange(_stateCollection.ActiveStates, FirmwareUpgradeStep.PrepareBootloading, 50);

            foreach (FirmwareUpgradeState state in _stateCollection.ActiveStates)
            {
                BootloadingJumpToPrimaryBootloaderPg request = new BootloadingJumpToPrimaryBootloaderPg
                {
                    SocketId = state.ProducCode,
                    EvveTraSource = EvveTraAddress,
                    EvveTraDestination = state.EvvetraDestinationId,
                    DestinationAddress = state.NmeaDestinationAddress
                };

                _logger?.LogInformation("Send BootloadingJumpToPrimaryBootloaderPg to {unit}", state);
                // Allows 15 seconds for the acknowledgement and passes no retry count.
                responseManager.Enqueue<BootloadingAcknowledgePg>(request,
                                                                  r => r.AckType == AcknowledgeType.Acknowledge &&
                                                                       r.GroupFunctionAck == request.GroupFunction &&
                                                                       r.SocketId == request.SocketId,
                                                                  TimeSpan.FromSeconds(15));
            }

            IEnumerable<ParameterGroupResponseStatus> responseStatuses = await responseManager.WaitAll();
            ValidateResponses(responseStatuses, false, true);

            // Update active state
            if (_interfaceReconnector != null)
            {
                // The reconnect runs only after the acknowledgements arrive, so the link is
                // rebuilt once the units have switched. It receives the whole state collection,
                // not only the active states.
                await _interfaceReconnector.Reconnect(_parameters.ProductCode, _stateCollection, ProgramType.PrimaryBootloader);
            }

            // The program type is set locally without querying the units again, for every state
            // still active after the reconnect.
            foreach (FirmwareUpgradeState state in _stateCollection.ActiveStates)
            {
                state.LastReceivedProgramType = ProgramType.PrimaryBootloader;
            }
        }

        /// <summary>
        /// Describes the coming image to each active unit: its start address, total size and a
        /// CRC32 over the whole image.
        /// </summary>
        private async Task SetupBootloading(ParameterGroupResponseManager responseManager)
        {
            OnProgressChange(_stateCollection.ActiveStates, FirmwareUpgradeStep.PrepareBootloading, 70);

            _logger?.LogInformation("Send Bootloading setup");

            foreach (FirmwareUpgradeState state in _stateCollection.ActiveStates)
            {
                // The CRC covers the data of all pages with data, sorted by start address and
                // concatenated. It is recomputed for each unit inside this loop.
                BootloadingSetupPg request = new BootloadingSetupPg
                {
                    SocketId = state.ProducCode,
                    Access = AccessType.ApplicationData,
                    FileType = BootloaderFileType.EvveTraEncryptedFileFormatV10,
                    TargetUC = BootloaderTargetUC.STArmCortexM3STM32F107,
                    BootloaderFileProductCode = state.ProducCode,
                    TransferProtocol = BootloaderTransferProtocol.DeviceSpecific,
                    TimeOut = 0,
                    ApplicationStart = _flashPageCollection.StartAddress,
                    TotalFlashFileSize = _flashPageCollection.FlashDataSize,
                    CRC32Checksum = CalculateChecksum(_flashPageCollection.FlashPagesWithData
                                                            .OrderBy(fp => fp.StartAddress)
                                                            .SelectMany(fp => fp.Data)
                                                            .ToArray()),
                    EvveTraDestination = state.EvvetraDestinationId,
                    EvveTraSource = EvveTraAddress,
                    DestinationAddress = state.NmeaDestinationAddress
                };

                // Uses a short 5-second timeout with up to four retries.
                responseManager.Enqueue<BootloadingAcknowledgePg>(request,
                                                                  r => r.AckType == AcknowledgeType.Acknowledge &&
                                                                       r.GroupFunctionAck == request.GroupFunction &&
                                                                       r.SocketId == request.SocketId,
                                                                  TimeSpan.FromSeconds(5),
                                                                  retryCount: 4);
            }

            IEnumerable<ParameterGroupResponseStatus> responseStatuses = await responseManager.WaitAll();
            ValidateResponses(responseStatuses, false, true);

            OnProgressChange(_stateCollection.ActiveStates, FirmwareUpgradeStep.PrepareBootloading, 100);
        }

        /// <summary>
        /// Erasing is done with one broadcast request rather than one request per unit.
        /// </summary>
        private async Task ErasePages(ParameterGroupResponseManager responseManager)
        {
            _logger?.LogInformation("Send Erase pages for typeId {productCode}", _parameters.ProductCode);

            OnProgressChange(_stateCollection.ActiveStates, FirmwareUpgradeStep.Erase, 30);

            // The request goes to the J1939 global address with EvveTraDestination 255. Its socket
            // id comes from the parameters rather than from each state, so all units receive the
            // same range from the image's StartAddress to its StopAddress.
            BootloadingErasePg eraseRange = new BootloadingErasePg
            {
                SocketId = _parameters.ProductCode,
                StartAddress = _flashPageCollection.StartAddress,
                StopAddress = _flashPageCollection.StopAddress,
                EvveTraSource = EvveTraAddress,
                EvveTraDestination = 255,
                DestinationAddress = J1939.GlobalAddress
            };

            // A deferred LINQ query listing the addresses expected to acknowledge; it is evaluated
            // each time it is enumerated.
            IEnumerable<int> sourceAddresses = _stateCollection.GetActiveStates().Select(v => v.NmeaDestinationAddress);
            // One request expects one matching acknowledgement from each listed address within 25
            // seconds, and no retry count is passed.
            responseManager.EnqueueMultiResponseRequest<BootloadingAcknowledgePg>(eraseRange,
                                                                                  sourceAddresses,
                                                                                  r => r.AckType == AcknowledgeType.Acknowledge &&
                                                                                       r.GroupFunctionAck == eraseRange.GroupFunction &&
                                                                                       r.SocketId == eraseRange.SocketId,
                                                                                  TimeSpan.FromSeconds(25));

            IEnumerable<ParameterGroupResponseStatus> responseStatuses = await responseManager.WaitAll();
            ValidateResponses(responseStatuses, false, true);

            OnProgressChange(_stateCollection.ActiveStates, FirmwareUpgradeStep.Erase, 100);
        }

        /// <summary>
        /// Writes each non-empty page in three phases: an acknowledged header, a series of
        /// unacknowledged data packets, and an acknowledged write-page command carrying the page
        /// CRC.
        /// </summary>
        private async Task SendDataTransfer(ParameterGroupResponseManager responseManager)
        {
            _logger?.LogInformation("Send DataTransfer for typeId {productCode}", _parameters.ProductCode);

            // This is a deferred query, so Count and the foreach each run the filter over the
            // pages again.
            IEnumerable<FlashPage> flashPages = _flashPageCollection.FlashPagesWithData.Where(fp => fp.IsEmpty == false);

            int pageProgress = 0;
            // With zero pages the loop body never runs, so the progress division below never
            // divides by zero.
            int pageCount = flashPages.Count();
            foreach (FlashPage flashPage in flashPages)
            {
                // Once no unit is active, the remaining pages are skipped without sending
                // anything.
                if (_stateCollection.GetActiveStates().Any())
                {
                    BootloadingApplicationDataTransferHeaderPg applicationDataTransferHeader = new BootloadingApplicationDataTransferHeaderPg
                    {
                        SocketId = _parameters.ProductCode,
                        Access = AccessType.ApplicationData,
                        FlashPageStartAddress = flashPage.StartAddress,
                        AccessSecurityCode = 0,

                        EvveTraSource = EvveTraAddress,
                        EvveTraDestination = 255,
                        DestinationAddress = J1939.GlobalAddress
                    };

                    IEnumerable<int> sourceAddresses = _stateCollection.GetActiveStates().Select(v => v.NmeaDestinationAddress);
                    // Allows up to three retries with a 10-second timeout for the header
                    // acknowledgements.
                    responseManager.EnqueueMultiResponseRequest<BootloadingAcknowledgePg>(applicationDataTransferHeader,
                                                                                          sourceAddresses,
                                                                                          r => r.AckType == AcknowledgeType.Acknowledge &&
                                                                                               r.GroupFunctionAck == applicationDataTransferHeader.GroupFunction &&
                                                                                               r.SocketId == applicationDataTransferHeader.SocketId,
                                                                                          TimeSpan.FromSeconds(10),
                                                                                          retryCount: 3);
                    IEnumerable<ParameterGroupResponseStatus> responseStatuses = await responseManager.WaitAll();
                    // In this step a failure only increments a unit's fail count instead of
                    // failing it outright, and a success resets the count. A unit that misses one
                    // page can therefore be reported as re-added on a later page, and the run
                    // stops only when every state reports Failed.
                    ValidateResponses(responseStatuses, resetFailCountOnSuccess: true, forceFailOnError: false);

                    // Cuts the page into chunks of _maxPacketSize bytes, starting at offset 0.
                    for (ushort i = 0; i < FlashPage.FlashPageSize; i += _maxPacketSize)
                    {
                        ushort packetSize;
                        // Example for a 1024-byte page: offsets 0, 203, 406, 609 and 812 each
                        // carry 203 bytes. At offset 1015, 1015 + 203 = 1218 exceeds 1024, so
                        // packetSize = 203 - (1218 - 1024) = 9, which is exactly the remaining
                        // bytes.
                        if (i + _maxPacketSize > FlashPage.FlashPageSize)
                        {
                            packetSize = (ushort)(_maxPacketSize - ((i + _maxPacketSize) - FlashPage.FlashPageSize));
                        }
                        else
                        {
                            packetSize = _maxPacketSize;
                        }

                        // Skip and Take return fewer bytes than packetSize if Data is shorter than
                        // the page.
                        byte[] packageData = flashPage.Data.Skip(i).Take(packetSize).ToArray();

                        BootloadingApplicationDataTransferPg dataTransfer = new BootloadingApplicationDataTransferPg
                        {
                            SocketId = _parameters.ProductCode,
                            FlashPageStartAddress = flashPage.StartAddress,
                            PackageOffset = i,
                            PacketSize = packetSize,
                            RawData = packageData,

                            EvveTraSource = EvveTraAddress,
                            EvveTraDestination = 255
                        };

                        // Each packet is written straight to the bus without waiting for an
                        // acknowledgement. PackageOffset places the chunk within the page, and the
                        // write-page request that follows carries a CRC of the whole page.
                        Communicator.Write(dataTransfer, J1939.GlobalAddress);
                    }

                    // The CRC is computed over flashPage.Data, and the units are told to check it
                    // over FlashPageSize bytes.
                    BootloadingWritePagePg writePage = new BootloadingWritePagePg
                    {
                        SocketId = _parameters.ProductCode,
                        StartAddress = flashPage.StartAddress,
                        SizeToCalculateCrcOn = FlashPage.FlashPageSize,
                        CrcOfDataInPage = CalculateChecksum(flashPage.Data.ToArray()),
                        EvveTraSource = EvveTraAddress,
                        EvveTraDestination = 255,
                        DestinationAddress = J1939.GlobalAddress
                    };

                    // Reuses the deferred sourceAddresses query, so the address list reflects the
                    // states at the moment it is enumerated, after the header validation may have
                    // changed them.
                    responseManager.EnqueueMultiResponseRequest<BootloadingAcknowledgePg>(writePage,
                                                                                          sourceAddresses,
                                                                                          r => r.AckType == AcknowledgeType.Acknowledge &&
                                                                                               r.GroupFunctionAck == writePage.GroupFunction &&
                                                                                               r.SocketId == writePage.SocketId,
                                                                                          TimeSpan.FromSeconds(5));

                    responseStatuses = await responseManager.WaitAll();
                    ValidateResponses(responseStatuses, resetFailCountOnSuccess: true, forceFailOnError: false);
                    // Progress is computed before pageProgress is incremented. With 4 pages the
                    // reports are 0, 25, 50 and 75, so this step never reports 100 percent itself.
                    OnProgressChange(_stateCollection.GetActiveStates(), FirmwareUpgradeStep.TransferData, (pageProgress * 100) / pageCount);

                    pageProgress++;
                }
            }
        }

        /// <summary>
        /// Sends each active unit the same image description as SetupBootloading to confirm the
        /// full image.
        /// </summary>
        private async Task CompleteProgramming(ParameterGroupResponseManager responseManager)
        {
            _logger?.LogInformation("Programming Complete");

            foreach (FirmwareUpgradeState state in _stateCollection.GetActiveStates())
            {
                // The socket id comes from the parameters, while the file product code comes from
                // each state.
                BootloadingProgrammingCompletePg programmingComplete = new BootloadingProgrammingCompletePg
                {
                    SocketId = _parameters.ProductCode,
                    Access = AccessType.ApplicationData,
                    FileType = BootloaderFileType.EvveTraEncryptedFileFormatV10,
                    TargetUC = BootloaderTargetUC.STArmCortexM3STM32F107,
                    BootloaderFileProductCode = state.ProducCode,
                    TransferProtocol = BootloaderTransferProtocol.DeviceSpecific,
                    TimeOut = 0,
                    ApplicationStart = _flashPageCollection.StartAddress,
                    TotalFlashFileSize = _flashPageCollection.FlashDataSize,
                    CRC32Checksum = CalculateChecksum(_flashPageCollection.FlashPagesWithData
                                                            .OrderBy(fp => fp.StartAddress)
                                                            .SelectMany(fp => fp.Data)
                                                            .ToArray()),
                    EvveTraDestination = state.EvvetraDestinationId,
                    EvveTraSource = EvveTraAddress,
                    DestinationAddress = state.NmeaDestinationAddress
                };

                responseManager.Enqueue<BootloadingAcknowledgePg>(programmingComplete,
                                                                  r => r.AckType == AcknowledgeType.Acknowledge &&
                                                                       r.GroupFunctionAck == programmingComplete.GroupFunction &&
                                                                       r.SocketId == programmingComplete.SocketId,
                                                                  TimeSpan.FromSeconds(10),
                                                                  retryCount: 3);
            }

            IEnumerable<ParameterGroupResponseStatus> responseStatuses = await responseManager.WaitAll();
            // A unit that does not confirm completion is forced to fail.
            ValidateResponses(responseStatuses, false, true);
        }

        /// <summary>
        /// Sends a run command to each active unit, then reconnects and reports progress at 0, 50
        /// and 100 percent.
        /// </summary>
        public async Task RunUserApplication(ParameterGroupResponseManager responseManager)
        {
            _logger?.LogInformation("Run user application");

            foreach (FirmwareUpgradeState state in _stateCollection.ActiveStates)
            {
                var runApplication = new BootloadingRunApplicationPg
                {
                    SocketId = state.ProducCode,
                    ApplicationStartAddress = _flashPageCollection.StartAddress,
                    CommandOverride = CommandOverride.NoOverride,
                    EvveTraDestination = state.EvvetraDestinationId,
                    EvveTraSource = EvveTraAddress,
                    DestinationAddress = state.NmeaDestinationAddress
                };
                _logger?.LogInformation($"Send Run user application {state}");
                // Requests for these two product codes are enqueued without an expected response
                // or timeout.
                if (state.ProducCode == 101 || state.ProducCode == 102)
                {
                    // Do not wait. The Store doesn't reply to this message and will then time out
                    responseManager.Enqueue(runApplication);
                }
                else
                {
                    // Allows a 10-second timeout with up to two retries.
                    responseManager.Enqueue<BootloadingAcknowledgePg>(runApplication,
                                                                      r => r.AckType == AcknowledgeType.Acknowledge &&
                                                                           r.GroupFunctionAck == runApplication.GroupFunction &&
                                                                           r.SocketId == runApplication.SocketId,
                                                                      TimeSpan.FromSeconds(10),
                                                                      retryCount: 2);
                }
            }

            OnProgressChange(_stateCollection.ActiveStates, FirmwareUpgradeStep.RestartApplication, 0);
            IEnumerable<ParameterGroupResponseStatus> responseStatuses = await responseManager.WaitAll();
            ValidateResponses(responseStatuses, false, true);
            OnProgressChange(_stateCollection.ActiveStates, FirmwareUpgradeStep.RestartApplication, 50);

            // Update active state
            if (_interfaceReconnector != null)
            {
                // Errors from reconnecting are swallowed, so the step still reports 100 percent
                // and the run returns normally.
                try
                {
                    await _interfaceReconnector.Reconnect(_parameters.ProductCode, _stateCollection, ProgramType.UserApplication);
                }
                catch
                {
                    // If this fails, it's probably because our interface isn't present anymore
                }
            }

            OnProgressChange(_stateCollection.ActiveStates, FirmwareUpgradeStep.RestartApplication, 100);
        }

        /// <summary>
        /// Applies the outcome of one WaitAll to the states. A status counts as a failure only when
        /// it is not a success and either a response arrived that did not satisfy the filter, or
        /// the request expired; other unsuccessful statuses are ignored.
        /// </summary>
        private void ValidateResponses(IEnumerable<ParameterGroupResponseStatus> responseStatuses, bool resetFailCountOnSuccess = false, bool forceFailOnError = true)
        {
            foreach (ParameterGroupResponseStatus responseStatus in responseStatuses.Where(rs => !rs.IsSuccess))
            {
                if (responseStatus.Response != null || responseStatus.IsExpired)
                {
                    // First throws if no state has this address. When two states share an address,
                    // only the first one is updated.
                    FirmwareUpgradeState state = _stateCollection.First(u => u.NmeaDestinationAddress == responseStatus.NmeaAddress);

                    if (forceFailOnError)
                    {
                        _logger?.LogInformation("Force fail on unit {unit}", state);
                        state.ForceFail();
                    }
                    else
                    {
                        _logger?.LogInformation("Increment fail count on unit {unit}", state);
                        // Incremented fail counts let a unit survive isolated misses during the
                        // data transfer.
                        state.IncrementFailCount();
                    }

                    _onProgressChanged?.Invoke(state);
                }
            }

            if (resetFailCountOnSuccess)
            {
                foreach (ParameterGroupResponseStatus responseStatus in responseStatuses.Where(rs => rs.IsSuccess))
                {
                    FirmwareUpgradeState state = _stateCollection.First(u => u.NmeaDestinationAddress == responseStatus.NmeaAddress);

                    // Failed is read before the reset, so a unit that had been failed is logged
                    // and reported once more through the callback.
                    bool resetFailed = state.Failed;
                    state.ResetFailCount();

                    if (resetFailed)
                    {
                        _logger?.LogInformation("Readded fail unit: {unit}", state);
                        _onProgressChanged?.Invoke(state);
                    }
                }
            }

            // Checks every state, not only those in this batch, so units failed in earlier steps
            // still count. The exception thrown here is caught in DoUpgradeFirmware, which fails
            // the remaining active units and rethrows.
            if (_stateCollection.All(rs => rs.Failed))
            {
                _logger?.LogInformation("All units failed for productCodes {productCodes}", string.Join(",", _stateCollection.Select(s => s.ProducCode)));
                throw new ApplicationException("All units failed for productCodes " + string.Join(", ", _stateCollection.Select(s => s.ProducCode)));
            }
        }

        /// <summary>
        /// Sets the same step and percentage on each given state and fires the callback once per
        /// state. States not in the sequence keep their old values.
        /// </summary>
        private void OnProgressChange(IEnumerable<FirmwareUpgradeState> states, FirmwareUpgradeStep step, int progress)
        {
            foreach (FirmwareUpgradeState state in states)
            {
                state.Step = step;
                state.StepProgress = progress;
                _onProgressChanged?.Invoke(state);
            }
        }

        /// <summary>
        /// Computes a CRC32 using the Crc32 class configured with Crc32.STM32x. The input is first
        /// padded to a multiple of four bytes with 0xFF: 10 bytes get two 0xFF bytes to make 12,
        /// while 12 bytes are hashed as they are. An empty array is hashed with no padding.
        /// </summary>
        private static UInt32 CalculateChecksum(byte[] data)
        {
            // Append padding
            byte[] dataToCalculate = data;

            if (data.Length % 4 > 0) // Data should be disible by 4 for STM32/64! So pad it
            {
                IEnumerable<byte> padding = Enumerable.Range(0, 4 - (data.Length % 4)).Select(i => (byte)255);
                dataToCalculate = dataToCalculate.Concat(padding).ToArray();
            }

            byte[] reversedData = dataToCalculate.ToArray();
            Crc32 crc = new Crc32(Crc32.STM32x);
            // BitConverter.ToUInt32 reads the first four bytes of the hash in the machine's byte
            // order.
            return BitConverter.ToUInt32(crc.ComputeHash(reversedData, 0, reversedData.Length), 0);
        }
    }
}
