/*
 * Thrown by tree nodes when operand types do not suit an operator.
 */
namespace Math.Expressions.Tree {
	using System;

	public class IncompatibleTypesException : Exception {
		public IncompatibleTypesException(String message) : base(message) { }
	}
}
