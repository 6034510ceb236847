/*
 * Returns true when any part of the input matches the unanchored digits.digits.digits pattern,
 * such as "1.0.0".
 */
using System.Text.RegularExpressions;

namespace EvveTra.Studio.Business.Helpers
{
    public static class StringExtensions
    {
        public static bool IsFirmwareVersion(this string input)
        {
            return Regex.IsMatch(input, FirmwareHelper.FirmwareVersionRegex);
        }
    }
}
