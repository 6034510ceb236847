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
    }
}
