/*
 * Negates a bool; any other operand type fails the check and throws IncompatibleTypesException.
 */
namespace Math.Expressions.Tree {
	[OperatorNode("!")]
	public class NotOperator : UnaryOperatorNode {
		public override bool CheckTypeCompability(object right) {
			return right is bool;
		}
		#region Methods (1)

		public override object Calculate(object right) {
			return !(bool)right;
		}
		#endregion Methods (1)

	}
}
