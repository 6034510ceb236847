/*
 * Common base that TreeFactory scans for when registering operator classes.
 */
namespace Math.Expressions.Tree {
	public abstract class OperatorNode : Node {
		#region Constructors
		#endregion
	}
}
