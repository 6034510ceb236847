using Math.Expressions;
using Math.Expressions.Tree;
using Xunit;

namespace EvveTra.Tests.MathExpressions
{
    public class ExpressionTests
    {
        // As ComponentEvaluateExpressionHelper and ChannelGroupVisibilityEvaluator use it: parse,
        // bind every identifier the expression names, evaluate.
        [Fact]
        public void EvaluatesAnInfixExpressionWithBoundVariables()
        {
            var expression = new Expression("hw1 && (prop3 + 2 * channelnr > 10)");
            Assert.Equal(new[] { "hw1", "prop3", "channelnr" }, expression.GetVariableIdentifiers());

            expression.SetVariableValue("hw1", true);
            expression.SetVariableValue("prop3", 5L);
            expression.SetVariableValue("channelnr", 3L);
            Assert.Equal(true, expression.Evaluate());

            expression.SetVariableValue("channelnr", 2L);
            Assert.Equal(false, expression.Evaluate());
        }

        [Fact]
        public void AVariableLeftUnboundFailsTheEvaluation()
        {
            var expression = new Expression("hw1 || hw2");
            expression.SetVariableValue("hw1", false);

            Assert.Throws<VariableNotBoundException>(() => expression.Evaluate());
        }

        // Token.cs ranks '?' below every operator but '=': the condition is all that stands
        // before it.
        [Fact]
        public void TheTernaryConditionIsTheWholeExpressionBeforeTheQuestionMark()
        {
            var expression = new Expression("a > 3 ? 1 : 2");
            expression.SetVariableValue("a", 5L);
            Assert.Equal(1L, expression.Evaluate());
            expression.SetVariableValue("a", 2L);
            Assert.Equal(2L, expression.Evaluate());

            Assert.Equal(8L, Expression.Evaluate("1 == 2 || 2 > 1 ? 4 * 2 : 16"));
            // An operator after the false branch belongs to that branch.
            Assert.Equal(5L, Expression.Evaluate("1 > 2 ? 1 : 2 + 3"));
        }

        // '&&' binds tighter than '||'.
        [Fact]
        public void AndBindsTighterThanOr()
        {
            Assert.Equal(true, Expression.Evaluate("true || true && false"));
        }

        // '=' is allowed only after the variable that opens the expression: it assigns the value
        // of the right side to that (bound) variable.
        [Fact]
        public void AssignmentSetsTheLeadingVariable()
        {
            var expression = new Expression("x = y * 2 + 1");
            expression.SetVariableValue("x", 0L);
            expression.SetVariableValue("y", 4L);

            Assert.Equal(9L, expression.Evaluate());
            Assert.Equal(9L, expression.GetVariableValue("x"));
            Assert.Throws<Math.Expressions.InfixToPostfix.InfixException>(() => new Expression("y * 2 = x"));
        }
    }
}
