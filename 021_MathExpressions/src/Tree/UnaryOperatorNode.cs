/*
 * Base for one-operand nodes: the sealed Evaluate computes Right, asks the subclass's
 * CheckTypeCompability, then calls Calculate. FindNode yields this node before any under Right.
 */
using System.Collections.Generic;
using System.Linq;
namespace Math.Expressions.Tree {
	public abstract class UnaryOperatorNode : OperatorNode {
		#region Properties

		public abstract bool CheckTypeCompability(object right);
		public abstract object Calculate(object right);
		public Node Right { get; set; }
		
		#endregion

		#region Methods

		public override IEnumerable<TNode> FindNode<TNode>() {
			return base.FindNode<TNode>().Concat(this.Right.FindNode<TNode>());
		}

		public sealed override object Evaluate() {
			var right = this.Right.Evaluate();
			if (!CheckTypeCompability(right)) {
				throw new IncompatibleTypesException("Incompatible type for unary operator.");
			}
			var result = this.Calculate(right);
			return result;
		}
		#endregion
	}
}
