/*
 * Adds two longs or two doubles, or joins two strings by evaluating both child nodes again. Bool
 * operands pass the shared type check and reach the IncompatibleTypesException branch.
 */
using System;
using System.Text;

namespace Math.Expressions.Tree {
	[OperatorNode("+")] 
	public class AdditionNode : BinaryOperatorNode {
		#region Methods (1)

		public override object Calculate(object left, object right) {
			if (left is string) {
				var builder = new StringBuilder(); 
				builder.Append(this.Left.Evaluate()); 
				builder.Append(this.Right.Evaluate());
				return builder.ToString();
			} else if (left is long) {
				return (long)left + (long)right;
			} else if (left is double) {
				return (double)left + (double)right;
			} else {
				throw new IncompatibleTypesException("Could not calculate operator due to a bug.");
			}
		}
		#endregion Methods (1)

	}
}
