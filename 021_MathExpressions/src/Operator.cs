/*
 * Holds one operator's text, its two precedences and whether it is unary or ternary. The converter
 * pops a stacked operator while its StackPrecedence is at least an arriving operator's
 * IngoingPrecedence.
 */
namespace Math.Expressions {
	public class Operator {
		#region Constructors

		/// <summary>
		/// Both precedences get one value, which under that at-least test groups left to right.
		/// </summary>
		public Operator(string operatorString, int inPrecedence)
			: this(operatorString, inPrecedence, inPrecedence) {}

		public Operator(string operatorString, int inPrecedence, bool isUnary)
			: this(operatorString, inPrecedence, inPrecedence, isUnary, false) {}

		public Operator(string operatorString, int inPrecedence, int stackPrecedence)
			: this(operatorString, inPrecedence, stackPrecedence, false, false) {}

		public Operator(string operatorString, int inPrecedence, int stackPrecedence, bool isUnary, bool isTernary) {
			OperatorString = operatorString;
			IngoingPrecedence = inPrecedence;
			StackPrecedence = stackPrecedence;
			IsUnary = isUnary;
			IsTernary = isTernary;
		}

		#endregion

		#region Properties

		public bool IsTernary { get; private set; }
		public string OperatorString { get; private set; }
		public int IngoingPrecedence { get; private set; }
		public int StackPrecedence { get; private set; }
		public bool IsUnary { get; private set; }
	 
		#endregion
	}
}
