/*
 * Logical OR of two bools; both sides are evaluated first, and the override rejects operands that
 * are not bool.
 */
namespace Math.Expressions.Tree {
	[OperatorNode("||")] 
	public class ConditionalOrNode : BinaryOperatorNode {
		public override bool CheckTypeCompability(object left, object right) {
			return base.CheckTypeCompability(left, right) && left is bool;
		}

		#region Methods (1)

		public override object Calculate(object left, object right) {
			return ((bool)left || (bool)right);
		}
		#endregion Methods (1)

	}
}
