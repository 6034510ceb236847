/*
 * Named leaf whose Value is set through Expression; evaluating it before binding throws
 * VariableNotBoundException.
 */
namespace Math.Expressions.Tree {
	public class VariableNode : OperandNode {
		public string Identifier { get; set; }
		public override object Evaluate() {
			if (this.Value == null) {
				throw new VariableNotBoundException("The variable " + this.Identifier + " has not been bound to a value.");
			}
			return base.Evaluate();
		}
	}
}
