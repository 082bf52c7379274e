/*
 * Normalizes a space-separated command: null or empty input gives an empty string, each word
 * starting with '*' loses the asterisk and gains "'s", and the rejoined text is XML-escaped.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security;

public static class StringExtensions
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string NormalizeCommand(this string unsanitizedText)
    {
        if (String.IsNullOrEmpty(unsanitizedText))
            return String.Empty;
        var currentStrings = unsanitizedText.Trim().Split(' ');
        for (int i = 0; i < currentStrings.Length; i++)
        {
            // The length check skips empty pieces left by repeated spaces; for example "*bob hat"
            // becomes "bob's hat" before escaping.
            if (currentStrings[i].Length > 0 && currentStrings[i][0] == '*')
            {
                currentStrings[i] = currentStrings[i].Substring(1) + "'s";
                continue;
            }
        }
        return SecurityElement.Escape(String.Join(" ", currentStrings));
    }
}
