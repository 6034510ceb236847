/*
 * Decides whether a channel group is visible by evaluating a boolean expression whose identifiers
 * starting with "hw" are bound to the support flags of matching hardware types.
 */
using EvveTra.Studio.Model;
using Expressions = Math.Expressions;
using System.Linq;

namespace EvveTra.Studio.Models.FirmwareManager
{
    public static class ChannelGroupVisibilityEvaluator
    {
        public static bool EvaluateVisibility(string expressionString, HardwareTypeSupport[] hardwareTypeSupport)
        {
            // A null or empty expression means hidden, and it is never parsed.
            if (string.IsNullOrEmpty(expressionString))
            {
                return false;
            }

            var expression = new Expressions.Expression(expressionString);
            
            foreach (var identifier in expression.GetVariableIdentifiers())
            {
                if (identifier.StartsWith("hw"))
                {
                    // Single throws unless exactly one entry produces this identifier. For
                    // example, "hw7" needs exactly one hardware type with Id 7.
                    var hwType = hardwareTypeSupport.Single(h => $"hw{h.HardwareType.Id}" == identifier);
                    expression.SetVariableValue(identifier, hwType.IsSupported);
                }
            }
            // The cast requires the evaluated expression to yield a boolean.
            return (bool)expression.Evaluate();
        }

    }
}
