namespace Math.Expressions.Tree {
	/// <summary>
	/// "x = expression": the converter allows it only after the variable that opens the
	/// expression, groups it right to left and gives it the lowest precedence. The variable must
	/// be bound (its value gives its type); it takes the value of the right side, which is also
	/// the result, so GetVariableValue reads it afterwards.
	/// </summary>
	[OperatorNode("=")] 
	public class AssignmentNode : BinaryOperatorNode {
		#region Methods (1)

		public override object Calculate(object left, object right) {
			((VariableNode)this.Left).Value = right;
			return right;
		}
		#endregion Methods (1)

	}
}
