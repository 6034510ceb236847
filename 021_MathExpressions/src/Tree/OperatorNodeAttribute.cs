/*
 * Names the postfix token that TreeFactory maps to the marked class, e.g. "?:" for TernaryIf.
 */
using System;
namespace Math.Expressions.Tree {
	[AttributeUsage(AttributeTargets.Class)]
	public class OperatorNodeAttribute : Attribute {
		public OperatorNodeAttribute(string token) {
			Token = token;
		}

		public string Token { get; private set; }
	}
}
