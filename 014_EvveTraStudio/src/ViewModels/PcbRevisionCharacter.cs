/*
 * Turns a 1-based revision number into a single capital letter for display.
 */
using System;

namespace EvveTra.Studio.ViewModels
{
	public class PcbRevisionCharacter
	{
		/// <summary>
		/// The revision is used as is, with no range check; 26 gives "Z".
		/// </summary>
		public PcbRevisionCharacter(int revision)
		{
			//     A               1                  1         +  65 - 1 = 65
			//     B               2                  2         +  65 - 1 = 66
			//     C               3                  3         +  65 - 1 = 67
			//     D               4                  4         +  65 - 1 = 68
			//     E               5                  5         +  65 - 1 = 69

			_text = Convert.ToChar((65 + (revision - 1))).ToString();
		}

		public override string ToString()
		{
			return _text;
		}

		private readonly string _text;
	}
}
