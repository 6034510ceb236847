/*
 * Receives command group function messages and applies their commanded field values to this node's
 * parameter groups. A matching message stops propagation, and it is only carried out when
 * addressed to this node's address or to the global address. The values are applied by an optional
 * custom function from the options or by ApplyCommand, which asks the host for the parameter
 * groups of the commanded PGN and collects one error code per field. Addressed commands are then
 * answered with an acknowledge group function. Commands on PGN 60928 also trigger an address claim
 * broadcast built from the controller configuration. Initialize must supply a host before Handle
 * runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EvveTra.Can.J1939;
using EvveTra.Can.J1939.Handlers;
using EvveTra.Can.J1939.Pgns;
using EvveTra.Can.Messaging;
using EvveTra.Can.Nmea2000.Pgns;
using EvveTra.Can.Nmea2000.Pgns.ComplexRequest;
using EvveTra.Infrastructure.Logging;
using Microsoft.Extensions.Logging;

namespace EvveTra.Can.Nmea2000.Handlers
{
    public class CommandGroupFunctionHandlerResult
    {
        public bool IsHandled { get; set; }

        /// <summary>
        /// May be null; Handle then acknowledges with an empty list. ApplyCommand leaves it null
        /// when the host returns no parameter group.
        /// </summary>
        public IEnumerable<ParameterErrorCode> ParmeterErrorCodes { get; set; }

        public PgnErrorCode PgnErrorCode { get; set; }
    }

    public class CommandGroupFunctionHandlerOptions
    {
        /// <summary>
        /// When set, runs in place of ApplyCommand; a result with IsHandled false makes Handle run
        /// ApplyCommand afterwards as well.
        /// </summary>
        public Func<CommandGroupFunctionPg, IParameterGroupReceivedHandlerHost, CommandGroupFunctionHandlerResult>? CustomApplyCommandFunction { get; set; }
    }

    public class CommandGroupFunctionReceivedHandler : IParameterGroupReceivedHandler
    {
        private readonly ILogger? _logger = DefaultLoggerFactory.CreateLogger<CommandGroupFunctionReceivedHandler>();

        /// <summary>
        /// Null until Initialize is called; Handle and Configuration dereference it, so Initialize
        /// must come first.
        /// </summary>
        private IParameterGroupReceivedHandlerHost _host = null!;


        public CommandGroupFunctionHandlerOptions Options { get; }

        private J1939ControllerConfiguration Configuration => _host.ControllerConfiguration;
        public bool IsInitialized => _host != null;

        public CommandGroupFunctionReceivedHandler(CommandGroupFunctionHandlerOptions options)
        {
            Options = options;
        }


        public void Initialize(IParameterGroupReceivedHandlerHost host)
        {
            _host = host;
        }

        public void Handle(IParameterGroup parameterGroup, SourceInfo sourceInfo, ParameterGroupReceivedContext context)
        {
            if (!CanHandle(parameterGroup)) return;
            _ = parameterGroup.SourceAddress;

            // Runs before the destination test, so commands meant for other nodes are consumed
            // here without any reply or further handling.
            context.StopProgagation();

            // Only the node addressed, or every node for a global command, carries it out.
            if (parameterGroup.DestinationAddress != _host.GetAddress() && parameterGroup.DestinationAddress != J1939.J1939.GlobalAddress)
                return;

            // Kept so the acknowledgement goes back over the connection the command arrived on;
            // the address claim below uses the default Can method.
            var connectionMethod = sourceInfo.ConnectionMethod;

            var commandGroupFunctionPg = parameterGroup as CommandGroupFunctionPg;

            _logger?.LogDebug($"Command group Function received. FunctionCode {commandGroupFunctionPg.GroupFunctionCode}, Commanded Pgn {commandGroupFunctionPg.CommandedPgn}, DestinationAddress {parameterGroup.DestinationAddress}");

            var result = Options.CustomApplyCommandFunction != null
                ? Options.CustomApplyCommandFunction(commandGroupFunctionPg, _host)
                : ApplyCommand(commandGroupFunctionPg, _host);

            if (!result.IsHandled)
            {
                result = ApplyCommand(commandGroupFunctionPg, _host);
            }

            // Materialised once because it is both sent in the acknowledgement and checked for the
            // address-claim decision.
            var parameterErrorCodes = result.ParmeterErrorCodes != null
                ? result.ParmeterErrorCodes.ToArray()
                : Array.Empty<ParameterErrorCode>();

            //* AcknowledgeGroupFunction
            if (parameterGroup.DestinationAddress != J1939.J1939.GlobalAddress)
            {
                // Only addressed commands are acknowledged. The acknowledge message carries the
                // global destination, while host.Write receives the sender's address as target.
                // NumberOfRequestedParameters echoes the command's pair count.
                var acknowledgeGroupFunctionPg = new AcknowledgeGroupFunctionPg
                {
                    DestinationAddress = J1939.J1939.GlobalAddress,
                    RequestedPgn = commandGroupFunctionPg.CommandedPgn,
                    PgnErrorCode = result.PgnErrorCode,
                    NumberOfRequestedParameters = commandGroupFunctionPg.NumberOfPairsOfCommandedParametersToFollow,
                    RequestFieldsErrorCodes = parameterErrorCodes,
                };
                Write(acknowledgeGroupFunctionPg, parameterGroup.SourceAddress, _host, connectionMethod);
            }

            if (commandGroupFunctionPg.CommandedPgn == 60928)
            {
                /*
                 * After the AddressClaim Acknowledge comes empty, this device MUST broadcast an address claim (PGN 60928) if someone else try to claim the same address
                 * NMEA 2000 defines: B.1.8.2 c) If the command is valid, the receiving device shall answer with Acknowledge Group function PGN 126208 (either ACK or NAK).
                 * Furthermore, if the receiving device is able and validation conditions are met, it shall change the value of the source address and broadcast PGN 60928 (IsoAddressClaim) as well.
                 */
                var requestedFieldsAreOk = !parameterErrorCodes.Any(e => (byte) e != 0);
                // Any nonzero code blocks the claim. With no codes at all, as when ApplyCommand
                // set only PgnNotSupported, the check passes and the claim is still broadcast.
                if (requestedFieldsAreOk)
                {
                    var isoAddressClaimPg = new IsoAddressClaimPg {
                        UniqueNumber = Configuration.UniqueNumber,
                        ManufacturerCode = Configuration.ManufacturerCode,
                        DeviceInstance = Configuration.DeviceInstance,
                        DeviceFunction = Configuration.DeviceFunction,
                        IndustryGroup = Configuration.IndustryGroup,
                        SystemInstance = Configuration.SystemInstance,
                        DeviceClass = Configuration.DeviceClass,
                        SelfConfigurable = Configuration.SelfConfigurable,
                        SourceAddress = _host.GetAddress()
                    };

                    Write(isoAddressClaimPg, J1939.J1939.GlobalAddress, _host);
                }
            }
        }

        private bool CanHandle(IParameterGroup parameterGroup)
        {
            return parameterGroup is CommandGroupFunctionPg;
        }

        private void Write(IParameterGroup parameterGroup, int destinationAddress, IParameterGroupReceivedHandlerHost host, ConnectionMethod connectionMethod = ConnectionMethod.Can)
        {
            host.Write(parameterGroup, destinationAddress, connectionMethod);
        }

        /// <summary>
        /// Public so a custom function can reuse it. Every group returned for the commanded PGN
        /// receives the same field values and is then passed to OnParameterGroupUpdated; codes from
        /// all groups are concatenated, so two groups with three fields give six codes.
        /// </summary>
        public CommandGroupFunctionHandlerResult ApplyCommand(CommandGroupFunctionPg command, IParameterGroupReceivedHandlerHost host)
        {
            var result = new CommandGroupFunctionHandlerResult {
                IsHandled = true
            };

            var commandedParameterGroups = host.OnParameterGroupRequested(command.CommandedPgn, command) ?? Enumerable.Empty<IParameterGroup>();

            if (commandedParameterGroups.Any())
            {
                var errorCodes = new List<ParameterErrorCode>();

                foreach (var parameterGroup in commandedParameterGroups)
                {
                    var parameterErrorCodes = ApplyCommandedFieldValues(command, parameterGroup);

                    errorCodes.AddRange(parameterErrorCodes);

                    host.OnParameterGroupUpdated(parameterGroup);
                }

                result.ParmeterErrorCodes = errorCodes;
            }
            else
            {
                // IsHandled stays true here, so Handle does not call ApplyCommand a second time.
                result.PgnErrorCode = PgnErrorCode.PgnNotSupported;
            }

            return result;
        }

        /// <summary>
        /// Sets the priority, then walks CommandFieldsData as field-number bytes each followed by
        /// that field's value bytes, adding NoError or ReadOrWriteNotSupported per field in order.
        /// </summary>
        private static IEnumerable<ParameterErrorCode> ApplyCommandedFieldValues(CommandGroupFunctionPg command, IParameterGroup commandedPgn)
        {
            // Settings up to Priority7 map directly onto Priority, ReturnPriorityToDefault
            // restores DefaultPriority, and any other setting leaves the priority unchanged.
            if (command.PrioritySetting <= PrioritySetting.Priority7)
            {
                commandedPgn.Priority = (Priority)command.PrioritySetting;
            }
            else if (command.PrioritySetting == PrioritySetting.ReturnPriorityToDefault)
            {
                commandedPgn.Priority = commandedPgn.DefaultPriority;
            }

            var errors = new List<ParameterErrorCode>();

            if (command.NumberOfPairsOfCommandedParametersToFollow == 0) return errors;

            var marker = 0;

            // The loop ends when the marker reaches the end of CommandFieldsData, so the data
            // length, not the pair count, decides how many fields are processed.
            do
            {
                var field = command.CommandFieldsData[marker];
                var fieldLength = commandedPgn.GetFieldSize(field);
                // Rounds the bit size up to whole bytes: 12 bits gives 12/8 + 1 = 2 bytes, 16 bits
                // gives 2 + 0 = 2.
                var lengthInBytes = fieldLength / 8 + (fieldLength % 8 > 0 ? 1 : 0);
                var data = command.CommandFieldsData.Skip(marker + 1).Take(lengthInBytes).ToArray();

                data = BitHelper.ApplyBitMask(data, fieldLength);

                if (commandedPgn.SetFieldValue(field, data))
                {
                    errors.Add(ParameterErrorCode.NoError);
                }
                else
                {
                    errors.Add(ParameterErrorCode.ReadOrWriteNotSupported);
                }

                // Skips the field number and the value bytes: after a 2-byte field at marker 0,
                // the next field number is read at index 3.
                marker += data.Length + 1;

            } while (marker < command.CommandFieldsData.Length);

            return errors;
        }
    }
}
