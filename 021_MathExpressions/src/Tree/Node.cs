/*
 * Base tree node; FindNode yields this node when it is of the requested type, and composite nodes
 * add their children.
 */
using System.Collections.Generic;

namespace Math.Expressions.Tree {
	public abstract class Node {
		#region Methods

		public abstract object Evaluate();

		public virtual IEnumerable<TNode> FindNode<TNode>() where TNode : class {
			if (this is TNode) {
				yield return this as TNode;
			}
		}

		#endregion
	}
}
