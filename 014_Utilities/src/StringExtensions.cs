/*
 * String helpers that cut a string to a maximum length, optionally adding a suffix after the cut,
 * and lowercase its first character.
 */
using System;

namespace Utilities
{
    public static class StringExtensions
    {
        public static string TrimEndAndAddEllipsisIfTooLong(this string originalString, int maxLength)
        {
            return TrimEndIfTooLong(originalString, maxLength, "...");
        }

        public static string TrimEndIfTooLong(this string originalString, int maxLength)
        {
            return TrimEndIfTooLong(originalString, maxLength, "");
        }

        public static string TrimEndIfTooLong(this string originalString, int maxLength, string longStringSuffix)
        {
            // The suffix is added after cutting, so the result can exceed maxLength: "abcdef" with
            // maxLength 4 and "..." gives "abcd...". A negative maxLength makes Substring throw.
            string result = originalString.Length <= maxLength ?
                originalString :
                $"{originalString.Substring(0, maxLength)}{longStringSuffix}";

            return result;
        }

        public static string FirstLetterToLower(this string originalString)
        {
            // Needs at least one character, since Substring(0, 1) on an empty string throws
            // ArgumentOutOfRangeException; ToLower uses the current culture.
            string firstLetter = originalString.Substring(0, 1);
            string restOfString = originalString.Substring(1);
            return firstLetter.ToLower() + restOfString;
        }
    }
}
