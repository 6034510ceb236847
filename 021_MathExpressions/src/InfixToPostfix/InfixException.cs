namespace Math.Expressions.InfixToPostfix {
    using System;
    /// <summary>
    /// Represents errors that occur while converting infix expression to postfix expression.
    /// </summary>
    public class InfixException : Exception {
        /// <summary>
        /// constructs the exception
        /// </summary>
        /// <param name="message">error message of this exception</param>
        public InfixException(string message)
            : base(message) {
        }
    }
}
