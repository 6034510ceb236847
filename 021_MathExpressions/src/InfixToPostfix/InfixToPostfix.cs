/*
 * Turns an infix string into a postfix token sequence for TreeFactory.Create, rejecting malformed
 * input with InfixException. StringTokenize cuts out quoted strings, strips spaces and splits the
 * rest on operator text. Convert classifies each token, checks it against the category of the
 * token before it, sends operands straight to the output and routes operators through a stack
 * ordered by the precedences in Token.ValidOperators. Parenthesis depth is counted, and an open
 * '?' is remembered per depth until its ':' arrives; leftovers of either raise errors before the
 * stack is flushed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Math.Expressions.Common;

namespace Math.Expressions.InfixToPostfix {
    /// <summary>
    /// Provides a mechanism to convert from an expression in infix notation to an 
    /// expression in postfix notation.
    /// </summary>
    public class InfixToPostfix {
        /// <summary>
        /// Convert from infix expression to postfix expression
        /// </summary>
        /// <param name="input">Input infix expression</param>
        public IEnumerable<string> Convert(string input) {
            // Keyed by operator text for the precedence comparisons below. The "?:" pushed for a
            // ternary ranks as its ':'.
            var validOperatorsLookup = Token.ValidOperators.ToDictionary(o => o.OperatorString);
            // The loops below look up whatever is on top of the stack, and "?:" can be on top, so
            // without this entry they would throw KeyNotFoundException.
            validOperatorsLookup["?:"] = validOperatorsLookup[":"];

            // Keyed by parenthesis depth; a key exists from a '?' until its ':' at the same depth.
            // In 'a ? (b ? 1 : 2) : 3' depth 0 is added, then depth 1, and the two ':' remove
            // depth 1 and then depth 0.
            var ternaryMiddleChildren = new Dictionary<int, bool>();

            var output = new List<string>();
            var stack = new Stack<string>();
            // Raised by '(' and lowered by ')'; it must be zero after the last token.
            var parenthesisCounter = 0;
            // Start marks the beginning, VarFirst a variable that was the very first token, and
            // Operand any literal or later variable.
            var previousCategory = Token.Category.Start;
            var tokens = StringTokenize(input);
            foreach (var token in tokens) {
                // Regex.Split leaves empty strings where operators touch or open the text.
                if (string.IsNullOrEmpty(token)) {
                    continue;
                }
                switch (Token.GetTokenCategory(token)) {
                    // '-' has no unary form here, so '-5' fails with the first of these errors.
                    case Token.Category.BinaryOptor:
                        switch (previousCategory) {
                            case Token.Category.Start:
                                throw new InfixException("Cannot start expression with binary operator.");
                            case Token.Category.BinaryOptor:
                                throw new InfixException("Cannot have two binary operators in a row.");
                            case Token.Category.Lpar:
                                throw new InfixException("Cannot have binary operator directly after opening parenthesis.");
                            default:
                                // Accepted only straight after a variable that opened the
                                // expression, as in 'x = 1 + 2'; in 'x + y = 3' y is recorded as
                                // Operand, so '=' is refused.
                                if (token == "=" && previousCategory != Token.Category.VarFirst) {
                                    throw new InfixException("'=' in unallowed position.");
                                }
                                previousCategory = Token.Category.BinaryOptor;
                                // For '1 - 2 - 3' the second '-' (ingoing 10000) pops the first
                                // (stack 10001), giving '1 2 - 3 -', i.e. (1 - 2) - 3. For '2 + 3
                                // * 4' the '*' (ingoing 100000) does not pop '+' (stack 10001),
                                // giving '2 3 4 * +'.
                                while (stack.Count > 0 && stack.Peek() != "(" && validOperatorsLookup[stack.Peek()].StackPrecedence >= validOperatorsLookup[token].IngoingPrecedence) {
                                    var childItem = stack.Pop();
                                    output.Add(childItem);
                                }
                                stack.Push(token);
                                break;
                        }
                        break;
                    case Token.Category.UnaryOptor:
                        switch (previousCategory) {
                            case Token.Category.Operand:
                                throw new InfixException("Cannot have a unary operator directly after an operand.");
                            case Token.Category.UnaryOptor:
                                throw new InfixException("Cannot have two unary operators in a row.");
                            case Token.Category.Rpar:
                                throw new InfixException("Cannot have unary operator directly after a closing parenthesis.");
                            default:
                                previousCategory = Token.Category.UnaryOptor;
                                // '!' enters at 1000001, above every stack value but '(', where
                                // the loop stops anyway, so nothing is popped; in '!a && b' the
                                // '&&' (ingoing 50) later pops it, giving 'a ! b &&'.
                                while (stack.Count > 0 && stack.Peek() != "(" && validOperatorsLookup[stack.Peek()].StackPrecedence >= validOperatorsLookup[token].IngoingPrecedence) {
                                    var childItem = stack.Pop();
                                    output.Add(childItem);
                                }
                                stack.Push(token);
                                break;
                        }
                        break;
                    case Token.Category.TernaryOperatorTrue:
                        switch (previousCategory) {
                            case Token.Category.Start:
                                throw new InfixException("Cannot start expression with ternary operator.");
                            case Token.Category.TernaryOperatorTrue:
                                throw new InfixException("Cannot have two ternary operators in a row.");
                            default:
                                // '?' pushes nothing. Only its depth is recorded, and the
                                // final ':' stands in for the whole ternary.
                                if (ternaryMiddleChildren.ContainsKey(parenthesisCounter)) {
                                    // One open ternary per depth: 'a ? b ? 1 : 2 : 3' is refused
                                    // here, while 'a ? (b ? 1 : 2) : 3' is accepted.
                                    throw new InfixException("Cannot have two ternary start tokens in same parenthesis.");
                                }
                                ternaryMiddleChildren.Add(parenthesisCounter, true);
                                previousCategory = Token.Category.TernaryOperatorTrue;
                                // The condition is complete here: operators that bind tighter than
                                // '?' are popped, so "a > 3 ? 1 : 2" tests a > 3.
                                while (stack.Count > 0 && stack.Peek() != "(" && validOperatorsLookup[stack.Peek()].StackPrecedence >= validOperatorsLookup[token].IngoingPrecedence) {
                                    output.Add(stack.Pop());
                                }
                                break;
                        }
                        break;
                    case Token.Category.TernaryOperatorFalse:
                        switch (previousCategory) {
                            case Token.Category.Start:
                                throw new InfixException("Cannot start expression with ternary operator.");
                            case Token.Category.TernaryOperatorFalse:
                                throw new InfixException("Cannot have two ternary operators in a row.");
                            default:
                                // A ':' must close a '?' opened at the same depth, so '(a ? 1) :
                                // 2' fails here.
                                if (!ternaryMiddleChildren.ContainsKey(parenthesisCounter)) {
                                    throw new InfixException("Cannot start ternary operator with right value token.");
                                }
                                // Removing the key lets a later '?' reopen this depth. In 'a ? 1 :
                                // b ? 2 : 3' that second '?' pops the first "?:" (stack 3 against
                                // ingoing 3), giving 'a 1 b ?: 2 3 ?:', which groups as (a ? 1 :
                                // b) ? 2 : 3.
                                ternaryMiddleChildren.Remove(parenthesisCounter);
                                previousCategory = Token.Category.TernaryOperatorFalse;
                                // The middle operand's operators all rank above 3 and are popped,
                                // so 'c ? 1 + 2 : 3' emits '1 2 +' before the ternary is pushed.
                                while (stack.Count > 0 && stack.Peek() != "(" && validOperatorsLookup[stack.Peek()].StackPrecedence >= validOperatorsLookup[token].IngoingPrecedence) {
                                    var childItem = stack.Pop();
                                    output.Add(childItem);
                                }
                                // The combined "?:" takes condition, middle and right as its three
                                // operands, and TreeFactory maps this text to TernaryIf; 'x > 3 ?
                                // 1 : 2' becomes 'x 3 > 1 2 ?:'.
                                stack.Push("?:");                                
                                break;
                        }
                        break;
                    case Token.Category.Lpar:
                        switch (previousCategory) {
                            case Token.Category.Operand:
                                throw new InfixException("Cannot have left parenthesis directly after operand.");
                            case Token.Category.Rpar:
                                throw new InfixException("Cannot have left parenthesis directly after right parenthesis.");
                            default:
                                previousCategory = Token.Category.Lpar;
                                // A '?' inside these parentheses is keyed one level deeper than
                                // one outside them.
                                parenthesisCounter++;
                                stack.Push(token);
                                break;
                        }
                        break;
                    case Token.Category.Rpar:
                        switch (previousCategory) {
                            case Token.Category.Start:
                                throw new InfixException("Cannot start an expression with a right parenthesis");
                            case Token.Category.BinaryOptor:
                                throw new InfixException("Cannot have a right parenthesis directly after an operator.");
                            case Token.Category.Lpar:
                                throw new InfixException("Cannot have an empty parenthesis.");
                            default:
                                // The depth equals the number of '(' on the stack, so at zero the
                                // Pop below would have no '(' to remove.
                                if (parenthesisCounter == 0) {
                                    throw new InfixException("Is missing left parenthesis for right parenthesis.");
                                }
                                previousCategory = Token.Category.Rpar;
                                parenthesisCounter--;
                                // Emits everything pushed since the matching '(', including a "?:"
                                // completed inside.
                                while (stack.Count > 0 && stack.Peek() != "(") {
                                    var childItem = stack.Pop();
                                    output.Add(childItem);
                                }
                                stack.Pop();
                                break;
                        }
                        break;
                    case Token.Category.Bool:
                    case Token.Category.Num:
                    case Token.Category.Real:
                    case Token.Category.String:
                        switch (previousCategory) {
                            case Token.Category.Operand:
                                throw new InfixException("Cannot have two operand in a row.");
                            case Token.Category.Rpar:
                                throw new InfixException("Cannot have operand right after right parenthesis.");
                            case Token.Category.VarFirst:
                                throw new InfixException("Cannot have operand directly after variable.");
                            default:
                                previousCategory = Token.Category.Operand;
                                output.Add(token);
                                break;
                        }
                        break;
                    case Token.Category.Var:
                        switch (previousCategory) {
                            case Token.Category.Operand:
                                throw new InfixException("Cannot have a variable directly after an operand.");
                            case Token.Category.Rpar:
                                throw new InfixException("Cannot have a variable right after right parenthesis.");
                        }
                        // After a leading variable a second one is refused here; after later
                        // variables the Operand case above already throws.
                        if (previousCategory == Token.Category.VarFirst) {
                            throw new InfixException("Cannot have two variables in a row.");
                        }
                        // Only the very first token becomes VarFirst, which is what makes a
                        // following '=' legal.
                        previousCategory = previousCategory == Token.Category.Start ? Token.Category.VarFirst : Token.Category.Operand;
                        output.Add(token);
                        break;
                    case Token.Category.Fail:
                        // E.g. '2.' or a name containing '_'.
                        throw new InfixException(string.Format("Invalid token in expression: {0}", token));
                }
            }

            // Check for unclosed parentheses.
            if (parenthesisCounter > 0) {
                throw new InfixException("Unclosed parenthesis.");
            }

            // Check for unfinished ternary operators.
            if (ternaryMiddleChildren.Any()) {
                // A key left over means a '?' never got its ':', e.g. 'a ? 1'.
                throw new InfixException("Unfinished ternary operators.");
            }

            // Flushed top first; no '(' can remain because the depth is zero here.
            while (stack.Count > 0) {
                var childItem = stack.Pop();
                output.Add(childItem);
            }

            return output.AsEnumerable();
        }

        /// <summary>
        /// Tokenizes a string based on operators.
        /// </summary>
        /// <param name="input">The string to tokenize.</param>
        /// <returns>An enumeration of tokenized strings.</returns>
        public IEnumerable<string> StringTokenize(string input) {
            // Every operator character gets a backslash prefix, e.g. '<=' becomes '\<\=', inside a
            // capturing group, so Regex.Split keeps each operator as its own element. Sorting by
            // length makes '<=', '!=' and '==' match before '<', '!' and '='.
            var operatorPattern = string.Join("|", Token.ValidOperators.Select(t => string.Format("({0})", Regex.Replace(t.OperatorString, ".", @"\$0"))).OrderByDescending(s => s.Length).ToArray());
            var outputContent = new List<string>();
            // The capturing group keeps each quoted run as a separate element; a literal ends at
            // the next double quote, so it cannot contain one.
            var stringArray = Regex.Split(input, "(\"[^\"]*\")+");
            for (var s = 0; s < stringArray.Count(); s++) {
                var content = stringArray[s];
                if (string.IsNullOrEmpty(content)) {
                    continue;
                }
                // Quoted pieces stay whole, quotes included, so operators and spaces inside them
                // are not split.
                if (content.StartsWith("\"")) {
                    // Do not split quoted strings.
                    outputContent.Add(content);
                } else {
                    // Remove whitespace before we split.
                    content = content.Replace(" ", "");
                    // Only spaces are removed beforehand, so '1 2' reaches the parser as the
                    // single token '12'.
                    outputContent.AddRange(Regex.Split(content, operatorPattern));
                }
            }
            return outputContent;
        }
    }
}
