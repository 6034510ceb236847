using System;
using System.Collections.Generic;
using System.Linq;
using Math.Expressions.InfixToPostfix;
using Math.Expressions.Tree;
using Math.Expressions.Common;

namespace Math.Expressions {
    /// <summary>
    /// Provides a convenient way for wrapping mathematical expressions.
    /// </summary>
    public class Expression {
        #region Fields

        /// <summary>
        /// Syntax tree.
        /// </summary>
        private Node _root;

        /// <summary>
        /// Expression as string.
        /// </summary>
        private string _expression;
        /// <summary>
        /// Maps each identifier to every node that uses it, so binding a name once sets all its
        /// occurrences.
        /// </summary>
        private Dictionary<string, List<VariableNode>> _variables;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new instance of this class with empty Expression.
        /// </summary>
        public Expression() {}

        /// <summary>
        /// Creates a new instance of this class.
        /// </summary>
        /// <param name="expression">Expression to represent as a string.</param>
        public Expression(string expression) {
            this.ExpressionString = expression;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Set/get our expression.
        /// </summary>
        public string ExpressionString {
            get {
                return _expression;
            }
            // The tree and the variable map are rebuilt before the string is stored. If parsing
            // throws, the previous string, tree and variables all stay in place.
            set {
                // Assigning the same string again keeps the tree and any values already bound to
                // its variables.
                if (_expression == value) {
                    return;
                }
                _root = CreateTree(value);
                this.FindVariableNodes();
                _expression = value;
            }
        }

        #endregion

        #region  Methods

        /// <summary>
        /// Builds one entry per distinct identifier. "a+a*b" gives the keys a and b, and a holds
        /// two nodes.
        /// </summary>
        private void FindVariableNodes() {
            var variableNodes = _root.FindNode<VariableNode>();
            _variables = variableNodes
                .GroupBy(n => n.Identifier)
                .Select(g => new {
                    Identifier = g.Key,
                    Nodes = g
                })
                .ToDictionary(v => v.Identifier, v => v.Nodes.ToList());
        }

        /// <summary>
        /// Get names of all bindable variables in the expression.
        /// </summary>
        public IEnumerable<string> GetVariableIdentifiers() {
            // Throws a NullReferenceException if no expression has been set, because the map is
            // then still null.
            return _variables.Keys.AsEnumerable();
        }

        /// <summary>
        /// Set value of bindable variable with a specific identifier in the expression.
        /// </summary>
        /// <param name="identifier">Name of variable.</param>
        /// <param name="value">Value of variable.</param>
        public void SetVariableValue(string identifier, object value) {
            if (!_variables.ContainsKey(identifier)) {
                throw new ArgumentException("The variable with identifier " + identifier +
                    " does not exist in the expression.");
            }
            // Every occurrence receives the same value, so they never disagree.
            foreach (var variable in _variables[identifier]) {
                variable.Value = value;
            }
        }

        /// <summary>
        /// Get value of bindable variable of a specific identifier in the expression.
        /// </summary>
        /// <param name="identifier">Name of variable.</param>
        public object GetVariableValue(string identifier) {
            if (!_variables.ContainsKey(identifier)) {
                throw new ArgumentException("The variable with identifier " + identifier +
                    " does not exist in the expression.");
            }
            // All nodes for an identifier hold the same value, so reading the first one is enough.
            // It is null until bound.
            var value = _variables[identifier].First().Value;
            return value;
        }

        /// <summary>
        /// Evaluates the expression with the most recently parsed expression.
        /// </summary>
        /// <returns>The result of the expression.</returns>
        public object Evaluate() {
            // Returns null when no expression has been set, instead of throwing.
            var result = _root?.Evaluate();
            return result;
        }

        /// <summary>
        /// Evaluates an expression directly without creating an instance of this class.
        /// </summary>
        /// <param name="expression">String representation of expression.</param>
        /// <returns>The result of the expression</returns>
        public static object Evaluate(string expression) {
            // Null and empty input give null rather than a parse error.
            if (string.IsNullOrEmpty(expression)) {
                return null;
            }
            Node root = CreateTree(expression);
            object result = root.Evaluate();
            return result;
        }

        /// <summary>
        /// Create a syntax tree.
        /// </summary>
        private static Node CreateTree(string expression) {
            // Parsing runs in two stages: text becomes postfix tokens, then postfix becomes a node
            // tree.
            var infixToPostfix = new InfixToPostfix.InfixToPostfix();
            var infix = infixToPostfix.Convert(expression);
            var root = TreeFactory.Create(infix);
            return root;
        }

        #endregion
    }
}
