/*
 * Builds the evaluation tree from postfix tokens. The static constructor maps each
 * OperatorNodeAttribute token to its class by scanning this assembly. Create walks the tokens with
 * a node stack, turning operators into nodes that take their operands from the stack, and turning
 * other tokens into variable or literal leaves typed by Token.GetTokenCategory.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Math.Expressions.Common;

namespace Math.Expressions.Tree {
	public class TreeFactory {
		#region Fields
		private static readonly Dictionary<string, Type> OperatorNodeTypes;
		#endregion
		
		#region Constructors
		/// <summary>
		/// Constructs a look-up table for all operator nodes.
		/// </summary>
		static TreeFactory() {
			OperatorNodeTypes = new Dictionary<string, Type>();
			// This also matches OperatorNode itself and the abstract bases; they carry no
			// attribute and are skipped.
			var types = typeof(TreeFactory).Assembly.GetTypes().Where(type => typeof(OperatorNode).IsAssignableFrom(type));
			foreach (var type in types) {
				var attributes = type.GetCustomAttributes(false);
				var nodeAttribute = attributes.Where(a => a is OperatorNodeAttribute).Cast<OperatorNodeAttribute>().LastOrDefault();
				if (nodeAttribute != null) {
					// Add throws on a repeated token, and an exception here surfaces as
					// TypeInitializationException on the first use of TreeFactory.
					OperatorNodeTypes.Add(nodeAttribute.Token, type);
				}
			}
		}
		#endregion
		
		#region Methods
		/// <summary>
		/// Uses an enumerable of postfix expression substrings to construct a syntax tree.
		/// </summary>
		/// <param name="infix">The postfix expression to construct a tree from.</param>
		/// <returns>The root of the expression tree.</returns>
		public static Node Create(IEnumerable<string> infix) {
			var stack = new Stack<Node>();

			foreach (var item in infix) {
				Node node;
				if (OperatorNodeTypes.ContainsKey(item)) {
					var type = OperatorNodeTypes[item];
					var operatorNode = Activator.CreateInstance(type) as OperatorNode;
					if (operatorNode is BinaryOperatorNode) {
						var binaryNode = operatorNode as BinaryOperatorNode;
						// Right is popped first because it was pushed last: for '2 3 4 * +', '*'
						// takes Right 4 and Left 3, then '+' takes Right (3 * 4) and Left 2.
						binaryNode.Right = stack.Pop();
						binaryNode.Left = stack.Pop();
					}
					else if (operatorNode is TernaryOperatorNode) {
						var ternaryNode = operatorNode as TernaryOperatorNode;
						// Popped in reverse of 'condition middle right ?:', so Left ends up as the
						// condition.
						ternaryNode.Right = stack.Pop();
						ternaryNode.Middle = stack.Pop();
						ternaryNode.Left = stack.Pop();
					}
					else if (operatorNode is UnaryOperatorNode) {
						var unaryNode = operatorNode as UnaryOperatorNode;
						unaryNode.Right = stack.Pop();
					}
					node = operatorNode;
				} else {
					var tokenCategory = Token.GetTokenCategory(item);
					if (tokenCategory == Token.Category.Var) {
						// Value stays null until Expression.SetVariableValue binds it.
						var operand = new VariableNode { Identifier = item };
						node = operand;
					} else {
						Type type = null;
						switch (tokenCategory) {
							case Token.Category.Bool:
								type = typeof(bool);
								break;
							case Token.Category.Num:
								type = typeof(long);
								break;
							case Token.Category.Real:
								type = typeof(double);
								break;
							case Token.Category.String:
								type = typeof(string);
								break;
							default:
								throw new Exception("Unknown token category.");
						}
						var converter = TypeDescriptor.GetConverter(type);
						var value = converter.ConvertFrom(item);
						var operand = new OperandNode { Value = value };
						node = operand;
					}
				}
				stack.Push(node);
			}

			// The last node pushed is the root; an empty token sequence, as from an all-space
			// input, makes this Pop throw InvalidOperationException.
			return stack.Pop();
		}
		#endregion
	}
}
