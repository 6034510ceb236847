/*
 * Tests left > right for two longs or two doubles; the override admits only those two types, so
 * string or bool operands throw IncompatibleTypesException before Calculate.
 */
namespace Math.Expressions.Tree {
	[OperatorNode(">")]
	public class GreaterThanNode : BinaryOperatorNode {
		public override bool CheckTypeCompability(object left, object right) {
			return base.CheckTypeCompability(left, right) && (left is long || left is double);
		}

		#region Methods (1)

		public override object Calculate(object left, object right) {
			if (left is long) {
				return (long)left > (long)right;
			} else if (left is double) {
				return (double)this.Left.Evaluate() > (double)this.Right.Evaluate();
			}
			throw new IncompatibleTypesException("Could not calculate operator due to a bug.");
		}
		#endregion Methods (1)

	}
}
