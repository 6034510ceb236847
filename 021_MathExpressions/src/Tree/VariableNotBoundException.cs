/*
 * Thrown when a variable node is evaluated with no bound value.
 */
namespace Math.Expressions.Tree {
	using System;

	public class VariableNotBoundException : Exception {
		public VariableNotBoundException(String message) : base(message) { }
	}
}
