/*
 * Adds LINQ filters over sequences of signal view models. Each filter is lazy and keeps the
 * signals that match its condition.
 */
using System.Collections.Generic;
using System.Linq;
using EvveTra.Studio.HelpClasses;
using EvveTra.Studio.Model;

namespace EvveTra.Studio.ViewModels
{
    public static class SignalQueryExtensions
    {
        public static IEnumerable<SignalViewModel> Hidden(this IEnumerable<SignalViewModel> signals)
        {
            return signals.Where(s => s.IsHidden);
        }

        public static IEnumerable<SignalViewModel> WithConnections(this IEnumerable<SignalViewModel> signals)
        {
            return signals.Where(s => s.Connections.Any());
        }

        public static IEnumerable<SignalViewModel> HiddenByNode(this IEnumerable<SignalViewModel> signals, ComponentNode node)
        {
            // Keeps signals whose schema node is a ComponentNodeViewModel and whose stored
            // expression evaluates to true against the given node. Signals on any other node type
            // are dropped without evaluating the expression.
            return signals.Where(s => s.ConnectableSchemaNode is ComponentNodeViewModel && ComponentEvaluateExpressionHelper.EvaluateExpression<bool>(s.Info.ExpressionString, node));
        }
    }
}
