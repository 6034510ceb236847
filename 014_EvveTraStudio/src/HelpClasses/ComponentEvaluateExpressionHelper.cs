/*
 * Binds the variables of a Math.Expressions expression to values read from a component's channel,
 * unit, hardware support and properties, then evaluates it. Variable names follow fixed prefixes:
 * "hwN" and "uhwN" become hardware-type support flags and "propN" becomes a property value. On
 * channels, "prop0", "prop1", "prop2" and "channelnr" are filled from the channel itself. The
 * boolean and generic EvaluateExpression overloads read live model data.
 * ValidateExpressionAndEvaluateDefaultValue checks the same names against a component definition
 * and its default values. The two signal-name methods use the generic overload to turn a signal's
 * name or short form into display text, and fall back to the raw text on any error.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Math.Expressions;
using EvveTra.Studio.Model;
using EvveTra.Studio.ViewModels;

namespace EvveTra.Studio.HelpClasses
{
    public class ComponentEvaluateExpressionHelper
    {
        /// <summary>
        /// Returns false for a null or empty expression. Channel and property data come from
        /// channelNode, channel hardware flags from systemChannel.HardwareSupport, and unit
        /// hardware flags from the passed list, so the caller chooses which channel and unit supply
        /// hardware support. Each lookup uses Single, so an identifier with no match or with more
        /// than one match throws InvalidOperationException instead of being evaluated.
        /// </summary>
        public static bool EvaluateExpression(string expressionString, ChannelNode channelNode, Channel systemChannel, List<HardwareTypeSupport> systemUnitHardwareSupport)
        {
            if (string.IsNullOrEmpty(expressionString))
                return false;

            var expression = new Expression(expressionString);
            var hasChannelNode = false;

            // hasChannelNode is set to true here unconditionally, so every branch below that tests
            // it is taken whenever its name matches.
            hasChannelNode = true;

            foreach (var identifier in expression.GetVariableIdentifiers())
            {
                // For "hw3 && prop7 > 10", hw3 is bound to IsSupported of the entry whose
                // HardwareType.Id is 3, and prop7 goes to the property branch. "uhw" does not
                // start with "hw", so the two prefixes never take each other's identifiers.
                if (hasChannelNode && identifier.StartsWith("hw"))
                {
                    //check against hardware data
                    var hardwareSupport = systemChannel.HardwareSupport.Single(h => $"hw{h.HardwareType.Id}" == identifier);
                    expression.SetVariableValue(identifier, hardwareSupport.IsSupported);
                }
                else if (hasChannelNode && identifier.StartsWith("uhw"))
                {
                    //check against hardware data
                    var hardwareSupport = systemUnitHardwareSupport.Single(h => $"uhw{h.HardwareType.Id}" == identifier);
                    expression.SetVariableValue(identifier, hardwareSupport.IsSupported);
                }
                else
                {
                    // Identifiers that are not hardware go here. The reserved channel names are
                    // handled first. Anything else takes the Data.Value of the property whose
                    // "prop" plus PropertyInfo.Id equals the identifier, with no conversion.
                    var varValue = new object();
                    if (hasChannelNode)
                    {
                        // These four names are resolved from the channel before the property list
                        // is searched, so a property that produces the same name is never
                        // consulted. Each of them is bound as an Int64.
                        if (identifier == "prop0" || identifier == "prop1" || identifier == "prop2" || identifier == "channelnr")
                        {
                            switch (identifier)
                            {
                                case "prop0":
                                    varValue = Convert.ToInt64(channelNode.Channel.PhysicalChannelIdentifier);
                                    break;
                                case "prop1":
                                    if (channelNode.Direction == ChannelDirection.Input)
                                    {
                                        if (channelNode.Channel.InMainChannelSetting != null)
                                        {
                                            varValue = Convert.ToInt64(channelNode.Channel.InMainChannelSetting.Id);
                                            break;
                                        }
                                    }
                                    else if (channelNode.Direction == ChannelDirection.Output)
                                    {
                                        if (channelNode.Channel.OutMainChannelSetting != null)
                                        {
                                            varValue = Convert.ToInt64(channelNode.Channel.OutMainChannelSetting.Id);
                                            break;
                                        }
                                    }
                                    // This line is reached when the direction-specific main
                                    // setting is null or the direction is neither Input nor
                                    // Output. The whole method then returns true at once, without
                                    // binding the remaining identifiers or evaluating the
                                    // expression.
                                    return true;
                                case "prop2":
                                    if (channelNode.Direction == ChannelDirection.Input)
                                    {
                                        if (channelNode.Channel.InChannelSetting != null)
                                        {
                                            varValue = Convert.ToInt64(channelNode.Channel.InChannelSetting.Id);
                                            break;
                                        }
                                    }
                                    else if (channelNode.Direction == ChannelDirection.Output)
                                    {
                                        if (channelNode.Channel.OutChannelSetting != null)
                                        {
                                            varValue = Convert.ToInt64(channelNode.Channel.OutChannelSetting.Id);
                                            break;
                                        }
                                    }
                                    // Gives the same early true result as prop1 does, here for a
                                    // missing direction-specific channel setting.
                                    return true;
                                case "channelnr":
                                    varValue = Convert.ToInt64(channelNode.Channel.Number);
                                    break;
                            }
                            expression.SetVariableValue(identifier, varValue);
                            continue;
                        }
                    }

                    //check against properties
                    varValue = channelNode.Properties.Single(p => $"prop{p.PropertyInfo.Id}" == identifier).Data.Value;
                    expression.SetVariableValue(identifier, varValue);
                }
            }
            var result = expression.Evaluate();
            // Convert.ToBoolean accepts a bool, a number (non-zero gives true) or the strings
            // "True" and "False". Other results throw.
            var converted = Convert.ToBoolean(result);
            return converted;

        }

        #region with Model

        /// <summary>
        /// Returns default(T) for an empty expression. Unlike the boolean overload, hardware flags
        /// come from the node itself. A channel reads its own hardware and its parent unit's
        /// hardware through UnitChannelGroup.Unit, and a unit reads its own hardware for "hw"
        /// names.
        /// </summary>
        public static T EvaluateExpression<T>(string expressionString, ComponentNode node)
        {
            if (string.IsNullOrEmpty(expressionString))
                return default(T);

            var expression = new Expression(expressionString);

            var isChannel = false;
            var isUnit = false;
            ChannelNode channelNode = null;
            UnitNode unitNode = null;
            // Only ChannelNode and UnitNode set a flag. Any other node type leaves both flags
            // false, so all its identifiers go to the property lookup at the end.
            switch (node)
            {
                case ChannelNode cNode:
                    channelNode = cNode;
                    isChannel = true;
                    break;
                case UnitNode unode:
                    unitNode = unode;
                    isUnit = true;
                    break;
            }



            foreach (var identifier in expression.GetVariableIdentifiers())
            {
                if (isChannel && identifier.StartsWith("hw"))
                {
                    //check against hardware data
                    var hardwareSupport = channelNode.Channel.HardwareSupport.Single(h => $"hw{h.HardwareType.Id}" == identifier);
                    expression.SetVariableValue(identifier, hardwareSupport.IsSupported);
                }
                else if (isChannel && identifier.StartsWith("uhw"))
                {
                    //check against hardware data
                    var hardwareSupport = channelNode.Channel.UnitChannelGroup.Unit.HardwareSupport.Single(h => $"uhw{h.HardwareType.Id}" == identifier);
                    expression.SetVariableValue(identifier, hardwareSupport.IsSupported);
                }
                else if (isUnit && identifier.StartsWith("hw"))
                {
                    //check against hardware data
                    var hardwareSupport = unitNode.Unit.HardwareSupport.Single(h => $"hw{h.HardwareType.Id}" == identifier);
                    expression.SetVariableValue(identifier, hardwareSupport.IsSupported);
                }
                else
                {
                    object varValue = new object();
                    if (isChannel)
                    {
                        if (identifier == "prop0" || identifier == "prop1" || identifier == "prop2" || identifier == "channelnr")
                        {
                            switch (identifier)
                            {
                                case "prop0":
                                    varValue = Convert.ToInt64(channelNode.Channel.PhysicalChannelIdentifier);
                                    break;
                                case "prop1":
                                    if (channelNode.Direction == ChannelDirection.Input)
                                    {
                                        if (channelNode.Channel.InMainChannelSetting != null)
                                        {
                                            varValue = Convert.ToInt64(channelNode.Channel.InMainChannelSetting.Id);
                                            break;
                                        }
                                    }
                                    else if (channelNode.Direction == ChannelDirection.Output)
                                    {
                                        if (channelNode.Channel.OutMainChannelSetting != null)
                                        {
                                            varValue = Convert.ToInt64(channelNode.Channel.OutMainChannelSetting.Id);
                                            break;
                                        }
                                    }
                                    // When the needed setting is missing, evaluation stops early.
                                    // A bool result is true, and any other T gets default(T), for
                                    // example null for string.
                                    if (typeof(T) == typeof(Boolean))
                                    {
                                        return (T)(object)true;
                                    }
                                    return default(T);
                                case "prop2":
                                    if (channelNode.Direction == ChannelDirection.Input)
                                    {
                                        if (channelNode.Channel.InChannelSetting != null)
                                        {
                                            varValue = Convert.ToInt64(channelNode.Channel.InChannelSetting.Id);
                                            break;
                                        }
                                    }
                                    else if (channelNode.Direction == ChannelDirection.Output)
                                    {
                                        if (channelNode.Channel.OutChannelSetting != null)
                                        {
                                            varValue = Convert.ToInt64(channelNode.Channel.OutChannelSetting.Id);
                                            break;
                                        }
                                    }
                                    if (typeof(T) == typeof(Boolean))
                                    {
                                        return (T)(object)true;
                                    }
                                    return default(T);
                                case "channelnr":
                                    varValue = Convert.ToInt64(channelNode.Channel.Number);
                                    break;
                            }
                            expression.SetVariableValue(identifier, varValue);
                            continue;
                        }

                        //check against properties
                        varValue = channelNode.Properties.Single(p => $"prop{p.PropertyInfo.Id}" == identifier).Data.Value;
                        expression.SetVariableValue(identifier, varValue);
                    }
                    else
                    {
                        // Unit nodes and other nodes use node.Properties. On a unit, a "uhw" name
                        // also reaches this lookup and is matched against the "prop" names.
                        varValue = node.Properties.Single(p => $"prop{p.PropertyInfo.Id}" == identifier).Data.Value;
                        expression.SetVariableValue(identifier, varValue);
                    }
                }
            }
            var result = expression.Evaluate();
            // The cast unboxes or casts the evaluator's object result directly, with no
            // conversion. A result of another type throws InvalidCastException; for example, an
            // Int64 result does not cast to int.
            return (T)result;

        }

        #endregion

        #region With ViewModel 

        /// <summary>
        /// Checks an expression against the component definition rather than live data. Hardware
        /// must be listed in AvailableHardware (a channel's unit hardware in AvailableUnitHardware),
        /// and properties are bound to their default values. A lookup failure or a result of the
        /// wrong type raises ArgumentException.
        /// </summary>
        public static T ValidateExpressionAndEvaluateDefaultValue<T>(string expressionString, ComponentInfoViewModel componentInfoVm)
        {
            var expression = new Expression(expressionString);
            // Type decides which hardware names are allowed: "hw" needs a channel or unit
            // component, and "uhw" is recognised only on channels.
            bool isChannel = componentInfoVm.Type == ComponentType.ChannelComponent;
            bool isUnit = componentInfoVm.Type == ComponentType.UnitComponent;


            foreach (var identifier in expression.GetVariableIdentifiers())
            {
                if (identifier.StartsWith("hw"))
                {
                    if (!isChannel && !isUnit)
                        throw new ArgumentException("The expression is not valid. No available hardwares as component is neither of channel nor unit type");

                    // Select(hw => true) yields true for a match, and SingleOrDefault gives false
                    // when nothing matches, so a missing hardware id throws the ArgumentException
                    // below. Two matches make SingleOrDefault throw InvalidOperationException
                    // instead.
                    var value = componentInfoVm.AvailableHardware
                       .Where(hw => $"hw{hw.Id}" == identifier)
                       .Select(hw => true)
                       .SingleOrDefault();
                    if (!value)
                        throw new ArgumentException("The expression is not valid. Hardware " + identifier + " not found ");
                    expression.SetVariableValue(identifier, value);
                }
                else if (isChannel && identifier.StartsWith("uhw"))
                {
                    // Unit hardware belongs to the parent unit; the unit type's hardware is in
                    // AvailableUnitHardware when the editor is opened from a channel editor.
                    if (componentInfoVm.AvailableUnitHardware?.Any(hw => $"uhw{hw.Id}" == identifier) != true)
                        throw new ArgumentException("The expression is not valid. Unit hardware " + identifier + " not found ");
                    expression.SetVariableValue(identifier, true);
                }
                else
                {
                    object value;
                    if (isChannel)
                    {
                        if (identifier == "prop0" || identifier == "prop1" || identifier == "prop2" || identifier == "channelnr")
                        {
                            // The reserved channel names are bound to 0L, the same Int64 type the
                            // live evaluation binds, so the type of the result matches what live
                            // data would give.
                            value = 0L;
                            expression.SetVariableValue(identifier, value);
                            continue;
                        }
                    }
                    // A property whose DefaultValue is null is treated the same as a missing one
                    // and throws. On a unit, "uhw" names also end up here and fail as unknown
                    // properties.
                    value = componentInfoVm.Properties
                        .Where(p => $"prop{p.Id}" == identifier)
                        .Select(p => p.DefaultValue)
                        .SingleOrDefault();
                    if (value == null)
                        throw new ArgumentException("The expression is not valid. Property " + identifier + " not found ");
                    expression.SetVariableValue(identifier, value);
                }
            }

            var result = expression.Evaluate();

            // The check compares the exact runtime type. For example, an expression that yields a
            // number when T is bool is rejected here with a message naming both types.
            if (result.GetType() != typeof(T))
                throw new ArgumentException($"The expression is not valid. Wrong type, was {result.GetType()}, expected {typeof(T)}");

            return (T)result;
        }
        #endregion

        /// <summary>
        /// Uses ShortForm when it is set, otherwise Name. Returns an empty string when both are
        /// empty or when evaluation gives null or an empty result.
        /// </summary>
        public static string EvaluateSignalDisplayShortName(SignalInfo signalInfo, ComponentNode node)
        {
            var displayName = "";
            if (string.IsNullOrEmpty(signalInfo.ShortForm))
            {
                if (!string.IsNullOrEmpty(signalInfo.Name))
                {
                    try
                    {
                        // Name is wrapped in quotes so that it evaluates as a string literal. For
                        // example, the name Temp becomes "Temp", and the result Temp is used. A
                        // quote already present at either end is not added again.
                        var expression = signalInfo.Name;
                        if (!signalInfo.Name.StartsWith("\""))
                        {
                            expression = "\"" + expression;
                        }
                        if (!signalInfo.Name.EndsWith("\""))
                        {
                            expression = expression + "\"";
                        }
                        var result = EvaluateExpression<string>(expression, node);
                        if (!string.IsNullOrEmpty(result))
                        {
                            displayName = Convert.ToString(result).Trim('\"');
                        }
                    }
                    catch (Exception e)
                    {
                        // Any failure, including a non-string result failing the cast in
                        // EvaluateExpression<string>, falls back to the raw name with its
                        // surrounding quotes trimmed.
                        displayName = signalInfo.Name.Trim('\"');
                    }
                }
            }
            else
            {
                try
                {
                    // Unlike Name, ShortForm is evaluated as written, so it must already be a
                    // valid expression, such as a quoted literal or one that uses prop names.
                    var result = EvaluateExpression<string>(signalInfo.ShortForm, node);
                    if (!string.IsNullOrEmpty(result))
                    {
                        displayName = Convert.ToString(result).Trim('\"');
                    }
                }
                catch (Exception e)
                {
                    displayName = signalInfo.ShortForm.Trim('\"');
                }
            }
            return displayName;
        }

        /// <summary>
        /// Prefers Name. When Name is empty, it defers to EvaluateSignalDisplayShortName, which
        /// then evaluates ShortForm because Name is empty. When both are empty, the result is an
        /// empty string.
        /// </summary>
        public static string EvaluateSignalDisplayName(SignalInfo signalInfo, ComponentNode node)
        {
            var displayName = "";
            if (string.IsNullOrEmpty(signalInfo.Name))
            {
                if (!string.IsNullOrEmpty(signalInfo.ShortForm))
                {
                    return EvaluateSignalDisplayShortName(signalInfo, node);
                }
            }
            else
            {
                try
                {
                    var expression = signalInfo.Name;
                    if (!signalInfo.Name.StartsWith("\""))
                    {
                        expression = "\"" + expression;
                    }
                    if (!signalInfo.Name.EndsWith("\""))
                    {
                        expression = expression + "\"";
                    }
                    var result = EvaluateExpression<string>(expression, node);
                    if (!string.IsNullOrEmpty(result))
                    {
                        displayName = Convert.ToString(result).Trim('\"');
                    }
                }
                catch (Exception e)
                {
                    displayName = signalInfo.Name.Trim('\"');
                }
            }
            return displayName;
        }
    }
}
