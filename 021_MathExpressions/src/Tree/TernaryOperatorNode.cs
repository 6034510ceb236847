/*
 * Base for three-operand nodes: FindNode walks this node and then Left, Middle and Right, and
 * Evaluate computes all three before Calculate chooses. Only Middle and Right must share a runtime
 * type, so 'c ? 1 : 2.5' throws, while the condition's type is left to Calculate.
 */
using System.Collections.Generic;
using System.Linq;

namespace Math.Expressions.Tree {
	public abstract class TernaryOperatorNode : OperatorNode {
		#region Properties

		public abstract object Calculate(object left, object middle, object right);
		public Node Left { get; set; }

		public Node Middle { get; set; }

		public Node Right { get; set; }
		
		#endregion

		#region Methods

		public override IEnumerable<TNode> FindNode<TNode>() {
			return base.FindNode<TNode>().Concat(this.Left.FindNode<TNode>()).Concat(this.Middle.FindNode<TNode>()).Concat(this.Right.FindNode<TNode>());
		}

		/// <summary>
		/// Both branches are evaluated, so an unbound variable in the branch not taken still
		/// throws.
		/// </summary>
		public override object Evaluate() {
			var left = this.Left.Evaluate();
			var middle = this.Middle.Evaluate();
			var right = this.Right.Evaluate();
			if (!CheckTypeCompability(middle, right)) {
				throw new IncompatibleTypesException("Incompatible types for middle and right values in ternary operator.");
			}
			var result = this.Calculate(left, middle, right);
			return result;
		}

		public virtual bool CheckTypeCompability(object middle, object right) {
			return (middle.GetType() == right.GetType());
		}
		#endregion
	}
}
