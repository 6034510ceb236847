/*
 * Leaf node whose Evaluate returns the stored Value unchanged.
 */
namespace Math.Expressions.Tree {
	public class OperandNode : Node {
		public object Value { get; set; }
		
		public override object Evaluate() {
			return Value;
		}
	}
}
