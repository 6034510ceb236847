/*
 * Discovers devices on a J1939/NMEA 2000 bus in two rounds. First it broadcasts an ISO request for
 * address claims and records each new claim. Then it asks for details: EvveTra claimants get a
 * bootloader-info request and other makers a product-information request. Replies are matched to a
 * stored claim by source address, checked against include/exclude filters and merged into the
 * device list by serial number, and DevicesChanged is raised on a pool thread for each add or
 * update. The lists and claim map are guarded by _unitsLock; request flags set during claim
 * handling are consumed by RequestForUnitInfo, which the 500 ms delay timer calls after claims
 * arrive.
 */
using EvveTra.Can.J1939;
using EvveTra.Can.J1939.Pgns;
using EvveTra.Can.Messaging;
using EvveTra.Can.Nmea2000.Pgns;
using EvveTra.Can.Nmea2000.Pgns.EvveTra;
using EvveTra.Infrastructure.Logging;
using EvveTra.Switching.Core;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;

namespace EvveTra.Switching.Services.Devices
{
    public class DeviceScanner : IDisposable
    {
        /// <summary>
        /// Keeps Start from subscribing the handler twice; Stop clears it.
        /// </summary>
        private bool _isStarted;
        private readonly IJ1939Controller _controller;
        /// <summary>
        /// Devices returns a copy of this list, but the DeviceInfo objects in it are shared, and
        /// updates change them in place.
        /// </summary>
        private readonly List<DeviceInfo> _devices = new List<DeviceInfo>();
        /// <summary>
        /// When empty, every device passes both ExcludeDevice checks; otherwise matching exclude
        /// filters win, and include filters decide the rest.
        /// </summary>
        private readonly List<DeviceFilter> _deviceFilters = new List<DeviceFilter>();
        public event DevicesChangeDelegate DevicesChanged;
        private readonly ILogger _logger = DefaultLoggerFactory.CreateLogger<DeviceScanner>();
        /// <summary>
        /// 64-bit NAMEs of claims already handled, so repeated claims from one device are ignored
        /// until RequestUpdates or ClearDeviceLists empties this list.
        /// </summary>
        private readonly List<ulong> _receivedNameList = new List<ulong>();
        /// <summary>
        /// Acts as a one-shot: its Elapsed handler stops it before sending the follow-up requests.
        /// </summary>
        private readonly Timer _delayTimer;
        private readonly object _unitsLock = new object();
        /// <summary>
        /// Latest claim per source address; product-information and bootloader replies are ignored
        /// unless their source address has an entry here.
        /// </summary>
        private readonly Dictionary<int, IsoAddressClaimPg> _receivedAddressClaims = new Dictionary<int, IsoAddressClaimPg>();
        /// <summary>
        /// Pending-request flags, set while handling claims and cleared by RequestForUnitInfo as
        /// each request is written, so several claims before one timer tick lead to a single
        /// broadcast request of each kind.
        /// </summary>
        private bool _requestProductInformation;
        private bool _requestBootloaderInfo;
        private bool _requestAddressClaim;

        /// <summary>
        /// Shared setup for both public constructors; the timer is created stopped and is only
        /// started by a new address claim.
        /// </summary>
        private DeviceScanner(IJ1939Controller controller)
        {
            _controller = controller;
            _delayTimer = new Timer(500);
            _delayTimer.Elapsed += DelayTimer_Elapsed;
        }

        /// <summary>
        /// Turns categories into filters. Example: {EvvetraSwithing} alone gives include EvveTra
        /// (any product), exclude EvveTra MFD, and exclude both programming-interface codes;
        /// {EvvetraSwithing, EvveTraWdu} drops the MFD exclude and adds an MFD include instead.
        /// </summary>
        public DeviceScanner(IJ1939Controller controller, IEnumerable<DeviceCategoryFilter> deviceCategoryFilters)
            : this(controller)
        {
            foreach (var filterType in deviceCategoryFilters)
            {
                switch (filterType)
                {
                    case DeviceCategoryFilter.EvvetraSwithing:
                        _deviceFilters.Add(new DeviceFilter(ManufacturingCodes.EvveTra, null, FilterType.Include));
                        // Exclude filters beat include filters in ExcludeDevice, so the MFD
                        // exclude is only added when WDUs were not asked for.
                        if (!deviceCategoryFilters.Any(d => d == DeviceCategoryFilter.EvveTraWdu))
                        {
                            _deviceFilters.Add(new DeviceFilter(ManufacturingCodes.EvveTra, ProductCodes.MFD, FilterType.Exclude));
                        }

                        if (!deviceCategoryFilters.Any(d => d == DeviceCategoryFilter.EvvetraProgrammingInterfaces))
                        {
                            _deviceFilters.Add(new DeviceFilter(ManufacturingCodes.EvveTra, ProductCodes.ProgrammingInterface, FilterType.Exclude));
                            _deviceFilters.Add(new DeviceFilter(ManufacturingCodes.EvveTra, ProductCodes.ProgrammingInterfacev2, FilterType.Exclude));
                        }

                        break;
                    // Used alone, this include makes the product-level check pass only EvveTra MFD
                    // products.
                    case DeviceCategoryFilter.EvveTraWdu:
                        _deviceFilters.Add(new DeviceFilter(ManufacturingCodes.EvveTra, ProductCodes.MFD, FilterType.Include));
                        break;

                    case DeviceCategoryFilter.RMK6:
                        _deviceFilters.Add(new DeviceFilter(ManufacturingCodes.RayMarine, ProductCodes.RMK6, FilterType.Include));
                        break;
                }
            }
        }

        /// <summary>
        /// ToList copies the given filters, so later changes to the caller's sequence have no
        /// effect.
        /// </summary>
        public DeviceScanner(IJ1939Controller controller, IEnumerable<DeviceFilter> deviceFilters) : this(controller)
        {
            _deviceFilters = deviceFilters.ToList();
        }

        public IEnumerable<DeviceInfo> Devices => _devices.ToArray();


        /// <summary>
        /// The log line is written on every call, but only the first call after construction or
        /// Stop subscribes and broadcasts the address-claim request; device lists are not cleared
        /// here.
        /// </summary>
        public void Start()
        {
            _logger?.LogInformation("Device scanner started");
            if (!_isStarted)
            {
                _controller.ParameterGroupReceived += OnParameterGroupReceived;

                _isStarted = true;
                _requestAddressClaim = true;
                RequestForUnitInfo();
            }
        }

        /// <summary>
        /// Device lists, request flags and the delay timer are left as they are, so a later Start
        /// continues with what is already known.
        /// </summary>
        public void Stop()
        {
            _logger?.LogInformation("Device scanner was stopped");
            _controller.ParameterGroupReceived -= OnParameterGroupReceived;
            _isStarted = false;
        }

        /// <summary>
        /// When stopped this only starts. When running, everything known is dropped, so each device
        /// is rediscovered and reported again as Added.
        /// </summary>
        public void Refresh()
        {
            if (!_isStarted)
            {
                Start();
                return;
            }

            ClearDeviceLists();
            _requestAddressClaim = true;
            RequestForUnitInfo();
        }

        /// <summary>
        /// Sends nothing; the claim flag set inside ClearDeviceLists is only acted on by the next
        /// RequestForUnitInfo call, from the timer, Refresh, Start or RequestUpdates.
        /// </summary>
        public void Clear()
        {
            ClearDeviceLists();
        }

        /// <summary>
        /// Unlike Refresh, this keeps _devices and the claim map. A known device replying from the
        /// same address raises no event, and one found at a new address is reported as Updated.
        /// </summary>
        public void RequestUpdates()
        {
            _logger?.LogInformation("Device scanner will request update");
            // This will enable us to receive responses from all devices again, otherwise they would
            // be discarded
            lock (_unitsLock)
            {
                _receivedNameList.Clear();
            }
            _requestAddressClaim = true;
            RequestForUnitInfo();
        }

        /// <summary>
        /// Both the known NAMEs and the stored claims are cleared together, so every device's next
        /// claim counts as new.
        /// </summary>
        private void ClearDeviceLists()
        {
            lock (_unitsLock)
            {
                _devices.Clear();
                _requestAddressClaim = true;
                _receivedNameList.Clear();
                _receivedAddressClaims.Clear();
                _logger?.LogInformation("Device list cleared");
            }
        }

        /// <summary>
        /// Writes one broadcast request per pending flag, in the order address claim, product
        /// information, bootloader info, clearing each flag before its write. At Start, Refresh and
        /// RequestUpdates this usually sends only the claim request; the detail requests follow
        /// from the timer once claims have set their flags.
        /// </summary>
        private void RequestForUnitInfo()
        {
            if (_requestAddressClaim)
            {
                _requestAddressClaim = false;
                var request = new IsoRequestPg { RequestedPgn = IsoAddressClaimPg.CommonParameterGroupNumber };

                _logger?.LogInformation("Request for address claim");
                _controller.Write(request);
            }

            if (_requestProductInformation)
            {
                _requestProductInformation = false;
                var request = new IsoRequestPg { RequestedPgn = ProductInformationPg.CommonParameterGroupNumber };

                _logger?.LogInformation("Request for  product information");
                _controller.Write(request);
            }

            if (_requestBootloaderInfo)
            {
                _requestBootloaderInfo = false;
                var request = new BootloadingGetBootloaderInfoPg { EvveTraDestination = 255 };

                _logger?.LogInformation("Request for Bootloader info");
                _controller.Write(request);
            }
        }

        /// <summary>
        /// Runs on whatever thread the controller raises the event on; sourceInfo is not used and
        /// other parameter group types are ignored.
        /// </summary>
        private void OnParameterGroupReceived(IParameterGroup message, SourceInfo sourceInfo)
        {
            switch (message)
            {
                case BootloadingGetBootloaderInfoReplyPg getInfo:
                    OnGetBooloadingInfoReplyReceived(getInfo);
                    break;

                case IsoAddressClaimPg addressClaim:
                    OnAddressClaimReceived(addressClaim);
                    break;

                case ProductInformationPg productInformation:
                    OnProductInformationRecevied(productInformation);
                    break;
            }
        }

        /// <summary>
        /// Records a new claim, starts the delay timer and sets the matching detail-request flag,
        /// all under _unitsLock.
        /// </summary>
        private void OnAddressClaimReceived(IsoAddressClaimPg pg)
        {
            lock (_unitsLock)
            {
                _logger?.LogInformation($"Received address claim from source {nameof(pg.SourceAddress)}: {pg.SourceAddress}, {nameof(pg.ManufacturerCode)}: {pg.ManufacturerCode}");

                // This could be our own address claim
                if (pg.SourceAddress == _controller.Address)
                {
                    return;
                }

                // prevent from processing same ones
                if (_receivedNameList.Any(i => i == pg.GetNAME()))
                {
                    _logger?.LogInformation($"Already received address claim from source {nameof(pg.SourceAddress)}: {pg.SourceAddress} with NAME {pg.GetNAME()}, ignoring this pg");
                    return;
                }

                // The NAME is stored before filtering, so an excluded device is also ignored on
                // later claims until the list is cleared.
                _receivedNameList.Add(pg.GetNAME());
                // Claims that arrive before the timer elapses share one round of detail requests
                // sent by DelayTimer_Elapsed.
                _delayTimer.Start();

                // A claim carries no product code, so the manufacturer-only check is used: exclude
                // filters with a product code are ignored here, and an include filter for this
                // manufacturer lets the claim through for the product-level check on the reply.
                if (ExcludeDevice(pg.ManufacturerCode))
                {
                    _logger?.LogInformation($"Ignoring address claim from source {nameof(pg.SourceAddress)}: {pg.SourceAddress} due to Exclude filter, {nameof(pg.ManufacturerCode)}: {pg.ManufacturerCode} ");
                    return;
                }

                // OnProductInformationRecevied drops product information from EvveTra claimants,
                // so only the bootloader reply can list them.
                if (pg.ManufacturerCode == ManufacturingCodes.EvveTra)
                {
                    _requestBootloaderInfo = true; // evvetra device start with get bootloader_info
                }
                else
                {
                    _requestProductInformation = true;
                }

                // Replaces any earlier claim at this address; entries are only removed by
                // ClearDeviceLists.
                _receivedAddressClaims[pg.SourceAddress] = pg;
            }
        }

        /// <summary>
        /// Builds or updates a DeviceInfo from a non-EvveTra product-information reply, taking
        /// manufacturer code and device instance from the stored claim.
        /// </summary>
        private void OnProductInformationRecevied(ProductInformationPg pg)
        {
            _logger?.LogDebug($"Product information received from source {pg.SourceAddress}, {pg.ToText()}");

            DeviceInfo unitScannerResult;
            DeviceScannerAction action;

            lock (_unitsLock)
            {
                if (!_receivedAddressClaims.ContainsKey(pg.SourceAddress))
                {
                    _logger?.LogDebug($"No address claim has beed received for source {pg.SourceAddress} product information is ignored");
                    return;
                }

                var addressClaim = _receivedAddressClaims[pg.SourceAddress];

                if (addressClaim.ManufacturerCode == ManufacturingCodes.EvveTra)
                {
                    _logger?.LogDebug($"This is a evvetra device ignoring pg in favour of bootloading info {nameof(pg.SourceAddress)}: {pg.SourceAddress}, {nameof(addressClaim.ManufacturerCode)}: {addressClaim.ManufacturerCode}, {nameof(pg.ProductCode)}: {pg.ProductCode}");
                    return;
                }

                // Device might already be in the list
                var existingDevice = _devices.FirstOrDefault(u => u.NmeaAddress == pg.SourceAddress && u.ManufacturerCode == addressClaim.ManufacturerCode && u.OriginalProductCode == pg.ProductCode);
                // The match uses address, manufacturer and reported product code, so a repeated
                // reply from an unchanged device raises no event.
                if (existingDevice != null)
                {
                    _logger?.LogDebug($"Device already found {existingDevice}");
                    return;
                }

                // Here the product-level check applies. For example, with only the RMK6 include
                // filter, a RayMarine device with another product code is excluded.
                if (ExcludeDevice(addressClaim.ManufacturerCode, pg.ProductCode))
                {
                    _logger?.LogDebug($"Product information from {nameof(pg.SourceAddress)}: {pg.SourceAddress}, {nameof(addressClaim.ManufacturerCode)}: {addressClaim.ManufacturerCode}, {nameof(pg.ProductCode)}: {pg.ProductCode} excluded due to filter");
                    return;
                }

                // ModelSerialCode is text; a device whose serial is not a plain unsigned integer,
                // such as "A123" or an empty string, is never listed.
                if (!uint.TryParse(pg.ModelSerialCode, out var serial))
                {
                    _logger?.LogDebug($"Serial number could not be parsed as an integer, ignoring device: {nameof(pg.SourceAddress)}: {pg.SourceAddress}, {nameof(addressClaim.ManufacturerCode)}: {addressClaim.ManufacturerCode}, {nameof(pg.ProductCode)}: {pg.ProductCode} excluded due to filter");
                    return;
                }

                // For RMK6, ProductCode gets ProductCodes.RMK6HackProductCode while
                // OriginalProductCode keeps the reported code, which is the one the duplicate
                // check above compares.
                var tempProductCode = pg.ProductCode == ProductCodes.RMK6 ? ProductCodes.RMK6HackProductCode : pg.ProductCode;

                // The serial number alone identifies a device across addresses. SingleOrDefault
                // throws InvalidOperationException if more than one listed device has this serial.
                var existin = _devices.SingleOrDefault(u => u.SerialNumber == serial);
                if (existin != null)
                {
                    // ManufacturerCode, ProductVersion and BootloaderInfo keep their earlier
                    // values.
                    existin.EvvetraId = addressClaim.DeviceInstance;
                    existin.NmeaAddress = pg.SourceAddress;
                    existin.ProductCode = (uint)tempProductCode;
                    existin.OriginalProductCode = (uint)pg.ProductCode;
                    unitScannerResult = existin;
                    action = DeviceScannerAction.Updated;
                }
                else
                {
                    unitScannerResult =
                            new DeviceInfo
                            {
                                ManufacturerCode = addressClaim.ManufacturerCode,
                                EvvetraId = addressClaim.DeviceInstance,
                                NmeaAddress = pg.SourceAddress,
                                SerialNumber = serial,
                                ProductCode = (uint)tempProductCode,
                                OriginalProductCode = (uint)pg.ProductCode,
                                BootloaderInfo = null
                            };

                    _devices.Add(unitScannerResult);
                    action = DeviceScannerAction.Added;
                }
            }

            // The event is raised after the lock is released; OnUnitsChanged queues it on the
            // thread pool.
            _logger?.LogInformation($"Non evvetra device, Action {action}, device: {unitScannerResult}");
            OnUnitsChanged(unitScannerResult, action);

        }

        /// <summary>
        /// Handles EvveTra bootloader-info replies. It needs a stored claim for the source address,
        /// but takes manufacturer, product code, version and serial from the reply itself, and
        /// stores the reply in BootloaderInfo for new devices.
        /// </summary>
        private void OnGetBooloadingInfoReplyReceived(BootloadingGetBootloaderInfoReplyPg pg)
        {
            _logger?.LogDebug($"Get bootloading info reply received from source {pg.SourceAddress}");

            DeviceInfo unitScannerResult;
            DeviceScannerAction action;

            lock (_unitsLock)
            {
                if (!_receivedAddressClaims.ContainsKey(pg.SourceAddress))
                {
                    _logger?.LogDebug($"No address claim has beed received for source {pg.SourceAddress} bootloader information is ignored");
                    return;
                }

                // Filters with the reply's own manufacturer code, not the one in the stored claim.
                if (ExcludeDevice(pg.ManufacturerCode, (int)pg.GlobalInformation.ProductCode))
                {
                    _logger?.LogDebug($"Get bootloading info reply {nameof(pg.SourceAddress)}: {pg.SourceAddress}, {nameof(pg.ManufacturerCode)}: {pg.ManufacturerCode}, {nameof(pg.GlobalInformation.ProductCode)}: {pg.GlobalInformation.ProductCode} excluded due to filter");
                    return;
                }


                var serial = pg.GlobalInformation.SerialNumber;
                // When serial, address and EvveTra source id all match, nothing changed and no
                // event is raised.
                var existing = _devices.FirstOrDefault(u => u.SerialNumber == serial && u.NmeaAddress == pg.SourceAddress && u.EvvetraId == pg.EvveTraSource);
                if (existing != null)
                {
                    _logger?.LogDebug($"Device already found {existing} ");
                    return;
                }

                // A device with the same serial but a different address or id is updated in place;
                // its ManufacturerCode and BootloaderInfo keep their earlier values.
                var existin = _devices.SingleOrDefault(u => u.SerialNumber == serial);
                if (existin != null)
                {
                    existin.EvvetraId = pg.EvveTraSource;
                    existin.NmeaAddress = pg.SourceAddress;
                    existin.ProductCode = pg.GlobalInformation.ProductCode;
                    existin.OriginalProductCode = pg.GlobalInformation.ProductCode;
                    existin.ProductVersion = pg.GlobalInformation.ProductVersion;

                    unitScannerResult = existin;
                    _logger?.LogInformation($"Updated device {existin}");
                    action = DeviceScannerAction.Updated;
                }
                else
                {
                    unitScannerResult =
                            new DeviceInfo
                            {
                                ManufacturerCode = pg.ManufacturerCode,
                                EvvetraId = pg.EvveTraSource,
                                NmeaAddress = pg.SourceAddress,
                                SerialNumber = serial,
                                ProductCode = pg.GlobalInformation.ProductCode,
                                OriginalProductCode = pg.GlobalInformation.ProductCode,
                                ProductVersion = pg.GlobalInformation.ProductVersion,
                                BootloaderInfo = pg
                            };


                    _devices.Add(unitScannerResult);
                    action = DeviceScannerAction.Added;
                }

            }
            _logger?.LogInformation($"Empribus device changed, Action: {action} device. {unitScannerResult}");
            OnUnitsChanged(unitScannerResult, action);
        }

        /// <summary>
        /// Product-level check. Example with include EvveTra (any product) and exclude EvveTra MFD:
        /// an EvveTra MFD matches the exclude and gives true; another EvveTra product matches only
        /// the include and gives false; a RayMarine device matches neither and gives true. A null
        /// productCode only matches filters that have no product code.
        /// </summary>
        private bool ExcludeDevice(int manufacturerCode, int? productCode)
        {
            if (!_deviceFilters.Any()) // no filters no need to search further
            {
                return false; // include all devices
            }

            // Filters determines if a device should be excluded from scanning.
            // It will always be excluded if it matches an exclude filter as shown y the code below
            // The next part means if there are some include filters it will be excluded if
            // The device doesnt have a filter that will include the device.
            // so include filters is exclusive.

            // Are there any exclude filters that match the unit
            if (_deviceFilters.Any(d => d.Type == FilterType.Exclude && d.ManufacturingCode == manufacturerCode && (!d.ProductCode.HasValue || d.ProductCode == productCode)))
            {
                return true;
            }

            // if there is an include filter but the unit doesnt match the filter, exclud the unit.
            return _deviceFilters.Any(d => d.Type == FilterType.Include && d.ManufacturingCode == manufacturerCode && (!d.ProductCode.HasValue || d.ProductCode == productCode)) == false;
        }

        /// <summary>
        /// Claim-level check: only exclude filters without a product code can reject here, and an
        /// include filter for the manufacturer passes whatever its product code. With include
        /// EvveTra and exclude EvveTra MFD, every EvveTra claim passes, and the MFD is rejected
        /// later when its reply is checked.
        /// </summary>
        private bool ExcludeDevice(int manufacturerCode)
        {
            if (!_deviceFilters.Any()) // no filters no need to search further
            {
                return false; // include all devices
            }

            // Filters determines if a device should be excluded from scanning.
            // It will always be excluded if it matches an exclude filter
            // as shown y the code below
            // The next part means if there are some include filters
            // it will be excluded if
            // The device doesnt have a filter that will include the device.
            // so include filters is exclusive.

            // if there are any exclude filters that match the unit,
            // don't do anything more - don't include this unit.
            if (_deviceFilters.Any(d => d.Type == FilterType.Exclude && d.ManufacturingCode == manufacturerCode && !d.ProductCode.HasValue))
            {
                return true;
            }

            // if there is an include filter but the unit doesnt match the filter, exclud this unit,
            // otherwise it has a filter and should be included
            return _deviceFilters.Any(d => d.Type == FilterType.Include && d.ManufacturingCode == manufacturerCode) == false;
        }

        /// <summary>
        /// Task.Run keeps subscribers off the receive thread and outside _unitsLock. Separate tasks
        /// give no ordering, so events can reach subscribers in a different order than the changes
        /// happened.
        /// </summary>
        private void OnUnitsChanged(DeviceInfo unitScannerResult, DeviceScannerAction action)
        {
            Task.Run(() => DevicesChanged?.Invoke(unitScannerResult, action));
        }

        /// <summary>
        /// Runs on a pool thread; stopping first keeps the timer from raising Elapsed again before
        /// new claims restart it.
        /// </summary>
        private void DelayTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            _delayTimer.Stop();
            RequestForUnitInfo();
        }

        /// <summary>
        /// Disposing only unsubscribes from the controller, through Stop.
        /// </summary>
        public void Dispose()
        {
            Stop();
        }
    }
}
