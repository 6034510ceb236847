/*
 * Writes new EvveTra bus IDs to a list of units, one unit at a time. Configure builds a single-use
 * instance whose Execute puts type-201 units first. For each unit it sends either a group-function
 * command (type 202) or a broadcast configuration write, awaits the acknowledgement through one
 * shared response manager, and reports progress. Without ContinueOnError the first failed unit
 * throws; with it, results are pooled and the run throws only if no response succeeded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using EvveTra.Can.J1939;
using EvveTra.Can.Messaging;
using EvveTra.Can.Nmea2000.Pgns;
using EvveTra.Can.Nmea2000.Pgns.ComplexRequest;
using EvveTra.Can.Nmea2000.Pgns.EvveTra;
using EvveTra.Can.Nmea2000.Pgns.EvveTra.Configuration;
using Microsoft.Extensions.Logging;

namespace EvveTra.Switching.Services.EvveTraId;

/// <summary>
/// Writes new EvveTra bus IDs to each listed unit, one unit at a time, reporting progress after
/// each.
/// </summary>
public class EvveTraIdConfigurator
{
    private readonly EvveTraIdConfiguratorStatus _currentState;
    private readonly EvveTraIdConfiguratorParameters _parameters;
    private readonly IJ1939Controller _controller;
    private readonly CancellationToken _cancellationToken;
    private readonly Action<EvveTraIdConfiguratorStatus> _onProgressChanged;
    private readonly ILogger _logger = EvveTra.Infrastructure.Logging.DefaultLoggerFactory.CreateLogger<EvveTraIdConfigurator>();

    /// <summary>
    /// Execute is async, so failures, including the ApplicationException, surface through the
    /// returned task rather than from this call.
    /// </summary>
    public static Task Configure(EvveTraIdConfiguratorParameters parameters, IJ1939Controller controller, CancellationToken cancellationToken,
        Action<EvveTraIdConfiguratorStatus> onProgressChanged = null)
    {
        var configurator = new EvveTraIdConfigurator(parameters, controller, cancellationToken, onProgressChanged);
        return configurator.Execute();
    }

    private EvveTraIdConfigurator(EvveTraIdConfiguratorParameters parameters, IJ1939Controller controller, CancellationToken cancellationToken, Action<EvveTraIdConfiguratorStatus> onProgressChanged = null)
    {
        _parameters = parameters;
        _controller = controller;
        _cancellationToken = cancellationToken;
        _onProgressChanged = onProgressChanged;
        _currentState = new EvveTraIdConfiguratorStatus {Step = ConfigureEvvetraIdsStep.ConfigureEvvetraIds, StepProgress = 0};
    }

    private async Task Execute()
    {
        // Opening report: 0 percent with no unit given, so CurrentUnitWriteFailed reads false.
        OnProgressChange(ConfigureEvvetraIdsStep.ConfigureEvvetraIds, null, null, null, 0);

        var responseManager = new ParameterGroupResponseManager(_controller, _cancellationToken);
        
        _logger?.LogInformation("About to configure EvveTra Ids");

        // The per-unit percentages divide by this count; with no units the loop never runs, so it
        // never divides by zero.
        var maxCount = _parameters.UnitsToConfigure.Count();
        var currentCount = 0;

        var responseStatusList = new List<ParameterGroupResponseStatus>();

        // The comparer ranks type-201 units highest, so a descending sort puts them first; the
        // sort is stable, so other units keep their listed order.
        var units = _parameters.UnitsToConfigure.OrderByDescending(u => u, new Sp8FirstUnitOrderComparer()).ToList();

        foreach (var unit in units)
        {
            currentCount++;

            // Type-202 units take the new ID as two commanded fields: field 3 gets the low three
            // bits and field 4 the rest, so ID 21 gives 5 and 2.
            if (unit.TypeId == 202)
            {
                var pg = new CommandGroupFunctionPg
                {
                    DestinationAddress = unit.NmeaAddress,
                    CommandedPgn = 60928,
                    CommandFieldsData = new byte[] {3, (byte) (unit.EvveTraId & 7), 4, (byte) (unit.EvveTraId >> 3)},
                    NumberOfPairsOfCommandedParametersToFollow = 2
                };

                responseManager.Enqueue<AcknowledgeGroupFunctionPg>(pg, r => r.PgnErrorCode == PgnErrorCode.NoError);
            }
            else
            {
                // Other units get a configuration write sent to the global address, carrying their
                // serial number and type; the acknowledgement must come from the unit's NMEA
                // address within 5 seconds.
                var request = new WriteUnitConfigurationPg
                {
                    DestinationAddress = J1939.GlobalAddress,
                    EvveTraSource = _parameters.ServiceEvveTraId,
                    EvveTraDestination = 255,
                    Parameters = new List<UnitConfigurationParameter>
                    {
                        new UnitConfigurationParameter(UnitConfigurationParameterIdType.EvveTraCanBusId, new[] { unit.EvveTraId })
                    },
                    UnitSerial = unit.SerialNumber,
                    ConfigurationType = unit.TypeId
                };

                responseManager.Enqueue<ConfigurationAcknowledgementPg>(request, unit.NmeaAddress, r => r.AckType == AcknowledgeType.Acknowledge, TimeSpan.FromSeconds(5));
            }

            // Awaiting inside the loop keeps only one unit's request outstanding at a time.
            var responseStatus = await responseManager.WaitAll();

            if (_parameters.ContinueOnError)
            {
                responseStatusList.AddRange(responseStatus);
            }
            else
            {
                // This throws before the progress report below, so a failing unit is never
                // reported to the callback.
                ValidateResponses(responseStatus);
            }

            // Integer percentage: the 1st of 3 units gives 33, the 3rd gives 100.
            OnProgressChange(ConfigureEvvetraIdsStep.ConfigureEvvetraIds, unit.NmeaAddress,
                unit.SerialNumber, responseStatus.All(s => s.IsSuccess), currentCount * 100 / maxCount);
        }

        // Pooled results let a run with at least one successful response finish normally.
        if (_parameters.ContinueOnError)
        {
            if (responseStatusList.All(r => !r.IsSuccess))
                throw new ApplicationException("Configure EvveTra Id's failed");
        }

        _logger?.LogInformation("Done configure EvveTra Ids");
    }

    /// <summary>
    /// A single failed status aborts the run; an empty set passes.
    /// </summary>
    private void ValidateResponses(IEnumerable<ParameterGroupResponseStatus> responseStatuses)
    {
        if (responseStatuses.Any(rs => !rs.IsSuccess))
        {
            throw new ApplicationException("Configure EvveTra Id's failed");
        }
    }

    private void OnProgressChange(ConfigureEvvetraIdsStep step, byte? sourceAddress, uint? serialNumber, bool? isSuccess, int progress)
    {
        _currentState.StepProgress = progress;
        _currentState.Step = step;

        // A fresh object per report, so a callback that keeps it is unaffected by later reports.
        var currentUnitStatus = new EvveTraIdConfiguratorStatus
        {
            Step = step,
            StepProgress = progress,
            CurrentUnitSerialNumber = serialNumber,
            CurrentUnitSourceAddress = sourceAddress,
            CurrentUnitWriteFailed = isSuccess.HasValue && !isSuccess.Value
        };

        _onProgressChanged?.Invoke(currentUnitStatus);
    }
}
