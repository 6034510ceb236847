/*
 * Tests two same-typed values for inequality, whether string, long, double or bool; strings
 * compare by content, and differing types are rejected before Calculate.
 */
namespace Math.Expressions.Tree {
	[OperatorNode("!=")] 
	public class NotEqualNode : BinaryOperatorNode {

		#region Methods (1)

		public override object Calculate(object left, object right) {
			if (left is string) {
				return (string)left != (string)right;
			} else if (left is long) {
				return (long)left != (long)right;
			} else if (left is double) {
				return (double)left != (double)right;
			} else if (left is bool) {
				return (bool)left != (bool)right;
			}
			throw new IncompatibleTypesException("Could not calculate operator due to a bug.");
		}
		#endregion Methods (1)

	}
}
