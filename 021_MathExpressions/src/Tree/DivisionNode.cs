/*
 * Divides two longs or two doubles; long division truncates, so 7 / 2 gives 3, and a zero long
 * divisor throws DivideByZeroException.
 */
namespace Math.Expressions.Tree {
	[OperatorNode("/")] 
	public class DivisionNode : BinaryOperatorNode {
		#region Methods (1)

		public override object Calculate(object left, object right) {
			if (left is long) {
				return (long)left / (long)right;
			} else if (left is double) {
				return (double)left / (double)right;
			}
			throw new IncompatibleTypesException("Could not calculate operator due to a bug.");
		}
		#endregion Methods (1)

	}
}
