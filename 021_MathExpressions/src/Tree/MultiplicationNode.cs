/*
 * Multiplies two longs or two doubles; bool or string pairs pass the shared equal-type check and
 * reach the IncompatibleTypesException branch.
 */
namespace Math.Expressions.Tree {
	[OperatorNode("*")] 
	public class MultiplicationNode : BinaryOperatorNode {
		#region Methods (1)

		public override object Calculate(object left, object right) {
			if (left is long) {
				return (long)left * (long)right;
			} else if (left is double) {
				return (double)left * (double)right;
			}
			throw new IncompatibleTypesException("Could not calculate operator due to a bug.");
		}
		#endregion Methods (1)

	}
}
