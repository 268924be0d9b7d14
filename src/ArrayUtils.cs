/*
 * Left-pads each digit run to ten characters, so "a2" becomes "a0000000002"; runs that are already
 * longer stay as they are.
 */
using System.Text.RegularExpressions;

public class ArrayUtils {
    public static string PadNumbers(string input) {
        return Regex.Replace(input, "[0-9]+", match => match.Value.PadLeft(10, '0'));
    }
}
