using System;
using Expressions = Math.Expressions;

namespace EvveTra.Studio.Validators.ChannelSettings
{
    /// <summary>
    /// Evaluates a channel setting's visibility expression, asking the caller for the value of
    /// each identifier in it.
    /// </summary>
    public static class ExpressionEvaluator
    {
        /// <summary>
        /// A null or empty expression means hidden, as for channel groups. The expression must
        /// evaluate to a bool.
        /// </summary>
        public static bool Evaluate(string expressionString, Func<string, object> getIdentifierValue)
        {
            if (string.IsNullOrEmpty(expressionString))
            {
                return false;
            }

            var expression = new Expressions.Expression(expressionString);
            foreach (var identifier in expression.GetVariableIdentifiers())
            {
                expression.SetVariableValue(identifier, getIdentifierValue(identifier));
            }

            return (bool)expression.Evaluate();
        }
    }
}
