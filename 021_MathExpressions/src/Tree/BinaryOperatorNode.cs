/*
 * Base for two-operand nodes: Evaluate computes both children, requires exactly matching runtime
 * types, then calls Calculate. Both sides always run, so 'false && x' with x unbound still throws,
 * and '1 + 1.5' fails because long and double differ.
 */
using System.Collections.Generic;
using System.Linq;

namespace Math.Expressions.Tree {
	public abstract class BinaryOperatorNode : OperatorNode {
		#region Properties

		public abstract object Calculate(object left, object right);
		public Node Left { get; set; }

		public Node Right { get; set; }

		#endregion

		#region Methods

		public override IEnumerable<TNode> FindNode<TNode>() {
			return base.FindNode<TNode>().Concat(this.Left.FindNode<TNode>()).Concat(this.Right.FindNode<TNode>());
		}

		public sealed override object Evaluate() {
			var left = this.Left.Evaluate();
			var right = this.Right.Evaluate();
			if (!CheckTypeCompability(left, right)) {
				throw new IncompatibleTypesException("Incompatible types for binary operator.");
			}
			var result = this.Calculate(left, right);
			return result;
		}

		public virtual bool CheckTypeCompability(object left, object right) {
			return (left.GetType() == right.GetType());
		}
		#endregion
	}
}
