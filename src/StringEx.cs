using System;
using System.Text.RegularExpressions;
using System.Collections.Generic;

namespace Torritix.Obviria.FrameworkCore
{
    /// <summary>
    /// Utility and extension methods for System.String
    /// </summary>
    public static class StringEx
    {
        /// <summary>
        /// Matches ${Name}, where Name is letters, digits or underscore.
        /// </summary>
        private static readonly Regex _ArgRegex = new Regex(@"\$\{(?<ArgName>\w+?)\}", RegexOptions.Compiled);

        public const string OBFUSCATED_STRING = "******";

        public const int MIN_USER_NAME_LENGTH = 5;

        public static string Format(string strFormat, Dictionary<string, object> objArgsDict)
        {
            // E.g. "Hi ${User}" with User = "bob" gives "Hi bob". A missing key throws
            // KeyNotFoundException. A null dictionary or null value renders "null".
            return _ArgRegex.Replace(strFormat, match => $"{objArgsDict?[match.Groups["ArgName"].Value]?.ToString() ?? "null"}");
        }

        /// <summary>
        /// Replaces "Torritix.Obviria." static with String.Empty, 
        /// It's Helper method for ToStringValue
        /// </summary>
        /// <param name="logString">string to be Sanitized</param>
        /// <returns>Sanitized string</returns>
        public static string SanitizeString(string logString)
        {
            // Removes every occurrence, case-sensitively. E.g.
            // "Torritix.Obviria.FrameworkCore.TypeData" becomes "FrameworkCore.TypeData".
            return string.IsNullOrEmpty(logString) ? logString : logString.Replace("Torritix.Obviria.", string.Empty);
        }

        /// <summary>
        /// Obfuscates the user name from given string.
        /// </summary>
        /// <param name="logString">string to be Obfuscated</param>
        /// <param name="userNames">list of user names to be removed</param>
        /// <returns>Obfuscated string</returns>
        public static string ObfuscateUserName(string logString, string[] userNames)
        {
            if (userNames != null)
            {
                foreach (var userName in userNames)
                {
                    // Names shorter than MIN_USER_NAME_LENGTH stay visible, e.g. "bob". Entries
                    // must not be null.
                    if (userName.Length >= MIN_USER_NAME_LENGTH)
                    {
                        // Case-insensitive, replacing every occurrence.
                        logString = StringEx.Replace(logString, userName, OBFUSCATED_STRING);
                    }
                }
            }

            return logString;
        }

        /// <summary>
        /// If string is not Null or Empty insert NewLine to the end of the string.
        /// It's Helper method for ToStringValue
        /// </summary>
        /// <returns>New Line if string is not null or empty, String.Empty if string is null or empty</returns>
        public static string InsertNewlineIfStringNotNullOrEmpty(string logString)
        {
            // Returns only the separator, not the string, so the caller appends it.
            return string.IsNullOrEmpty(logString) ? string.Empty : Environment.NewLine;
        }

        /// <summary>
        /// Replace the pattern in the original string by the provided replacement.
        /// This method is used to escape hidden content and can also help obfuscating secure information.
        /// </summary>
        /// <example>
        /// string s1 = "DOMAIN\\username";
        /// string s2 = StringEx.Replace(s1, "DOMAIN\\username", "******");
        /// Console.WriteLine(s2);
        /// ******
        /// </example>
        public static string Replace(string original, string pattern, string replacement)
        {
            if (string.IsNullOrEmpty(original) || string.IsNullOrEmpty(pattern))
            {
                return original;
            }

            // Matches use OrdinalIgnoreCase.
            int index = original.IndexOf(pattern, StringComparison.OrdinalIgnoreCase);
            if (index < 0)
            {
                return original;
            }

            // A null replacement removes the matches.
            if (replacement == null)
            {
                replacement = string.Empty;
            }

            if (index == 0)
            {
                if (pattern.Length == original.Length)
                {
                    return replacement;
                }

                // Recursion continues on the remainder only, so replacement text is never
                // rescanned. E.g. Replace("aa", "a", "aa") gives "aaaa".
                return replacement + StringEx.Replace(original.Substring(pattern.Length), pattern, replacement);
            }

            if (index + pattern.Length == original.Length)
            {
                return original.Substring(0, index) + replacement;
            }

            return original.Substring(0, index) + replacement + StringEx.Replace(original.Substring(index + pattern.Length), pattern, replacement);
        }
    }
}
