/*
 * Returns middle when the condition is true, else right; a condition that is not a bool makes the
 * cast throw InvalidCastException.
 */
namespace Math.Expressions.Tree {
	[OperatorNode("?:")] 
	public class TernaryIf : TernaryOperatorNode {
		#region Methods (1)

		public override object Calculate(object left, object middle, object right) {
			if (!(bool)left) {
				return right;
			} else {
				return middle;
			}
		}
		#endregion Methods (1)

	}
}
