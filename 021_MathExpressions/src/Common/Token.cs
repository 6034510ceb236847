/*
 * Defines the operator table used by the tokenizer and converter, and classifies a single token
 * string. The static constructor fills the array and its text-keyed lookup before first use.
 * GetTokenCategory then tests parentheses, operators, literals and names in a fixed order, falling
 * back to Fail.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Math.Expressions.Common {
	public class Token {
		/// <summary>
		/// GetTokenCategory never returns Start, End, VarFirst or Operand; the converter uses
		/// Start, VarFirst and Operand to record the previous token.
		/// </summary>
		public enum Category {
			Start = 0,
			TernaryOperatorTrue = 1,
			TernaryOperatorFalse = 2,
			End = 3,
			Fail = 4,
			Operand = 5,
			BinaryOptor = 6,
			UnaryOptor = 7,
			Lpar = 8,
			Rpar = 9,
			VarFirst = 10,
			Var = 11,
			Bool = 12,
			Num = 13,
			Real = 14,
			String = 15
		}

		public static Operator[] ValidOperators;
		public static Dictionary<string, Operator> ValidOperatorsLookup;

		static Token() {
			// Precedences are spaced widely so each level sits clearly above or below
			// the next, from '!' down to '='. Where stack precedence is higher than ingoing, the
			// operator groups left to right. '=' has a lower stack precedence, so it groups right
			// to left.
			ValidOperators = new[] { 
				new Operator("(", int.MaxValue, int.MaxValue - 1), 
				new Operator("!", 1000001, 1000000, true, false),
				new Operator("*", 100000, 100001),
				new Operator("/", 100000, 100001),
				new Operator("+", 10000, 10001),
				new Operator("-", 10000, 10001),
				new Operator("<=", 1000, 1001),
				new Operator(">=", 1000, 1001),
				new Operator("<", 1000, 1001),
				new Operator(">", 1000, 1001),
				new Operator("==", 100, 101),
				new Operator("!=", 100, 101),
				new Operator("&&", 50, 51),
				new Operator("||", 10, 11),
				new Operator("?", 3, 3, false, true),
				new Operator(":", 3, 3, false, true),
				new Operator("=", 2, 1),
				new Operator(")", int.MinValue)
			};
			ValidOperatorsLookup = ValidOperators.ToDictionary(op => op.OperatorString);
		}

		public static Category GetTokenCategory(string token) {
			// Parentheses are tested first because both also sit in the operator lookup and would
			// otherwise come back as BinaryOptor.
			if (token == "(") {
				return Category.Lpar;
			}
			if (token == ")") {
				return Category.Rpar;
			}
			if (ValidOperatorsLookup.ContainsKey(token)) {
				if (ValidOperatorsLookup[token].IsUnary) {
					return Category.UnaryOptor;
				}
				if (ValidOperatorsLookup[token].IsTernary) {
					return token == "?" ? Category.TernaryOperatorTrue : Category.TernaryOperatorFalse;
				}
				return Category.BinaryOptor;
			}
			// Checked before Var, so 'true' or 'FALSE' in any letter case is always a Bool.
			if (Regex.IsMatch(token.ToLowerInvariant(), "^(true|false)$")) {
				return Category.Bool;
			}
			if (Regex.IsMatch(token, "^\\d+$")) {
				return Category.Num;
			}
			// '2.5' is Real, while '2.' and '.5' match nothing below and return Fail.
			if (Regex.IsMatch(token, "^\\d+\\.\\d+$")) {
				return Category.Real;
			}
			if (Regex.IsMatch(token, "^\".*\"$")) {
				return Category.String;
			}
			// Digit-only text was already taken as Num, so a Var here contains a letter, e.g.
			// 'x1'.
			if (Regex.IsMatch(token, "^[a-zA-Z0-9]+$")) {
				return Category.Var;
			}
			return Category.Fail;
		}
	}
}
