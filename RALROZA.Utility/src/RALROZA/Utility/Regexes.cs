using System;
using System.Text;
using System.Text.RegularExpressions;

namespace RALROZA.Utility
{
    public static class Regexes
    {
        private static Regex EscapeRegex = new Regex(@"[^0-9A-Za-zàÀâÂäÄçÇéÉèÈêÊëËîÎïÏôÔùÙûÛüÜ]");
        
        /// <summary>
        /// Adds a "\" to the beginning of any character that is not a letter or digit.
        /// </summary>
        /// <param name="value">A string to examine.</param>
        /// <returns>A character escaped string.</returns>
        public static string EscapeString(string value)
        {
            return EscapeRegex.Replace(value, excapeInserter);
        }

        /// <summary>
        /// Removes all escape characters from a string.
        /// </summary>
        /// <param name="value">A string to examine</param>
        /// <returns>A string with excape characters removed.</returns>
        public static string UnscapeString(string value)
        {
            StringBuilder sb = new StringBuilder();
            bool isEscape = false;
            for (int i = 0; i < value.Length; i++)
            {
                char c = value[i];
                if (!isEscape && c == '\\') { isEscape = true; continue; } // First text of an escape character.
                else { sb.Append(c); isEscape = false; }
            }
            return sb.ToString();
        }

        /// <summary>
        /// Helper method to EscapeString.  Use this method to specify
        /// what should be done when a match is found.  In this case, we add a "\" to
        /// the string.
        /// </summary>
        /// <param name="m">A match object.</param>
        /// <returns>The matched text with a "\" appended at the beginning</returns>
        private static string excapeInserter(Match m)
        {
            return "\\" + m.Value;
        }

        /// <summary>
        /// Shortens a location text to the specified value by replacing the
        /// third degree filepath with "...".
        /// </summary>
        /// <param name="locationText">The current displayed text.</param>
        /// <param name="maxLength">The maximum length of the text.</param>
        /// <returns>The formatted string meeting the max length.</returns>
        public static string FormatURL(string locationText, int maxLength)
        {
            int delta = locationText.Length - maxLength;
            string[] result = Regex.Split(locationText, "(/)");
            StringBuilder sb = new StringBuilder();
            int count = 0;

            int cutIndex;
            foreach (string str in result)
            {
                if (str == "/")
                {
                    count++;
                }
                if (count == 3)
                {
                    sb.Append(str + "...");
                    break;
                }
                sb.Append(str);
            }

            // Grab the modified text and the cut index
            string modifiedText = sb.ToString();
            if (delta <= 0 || count < 3)
            {
                return locationText;
            }
            cutIndex = Math.Min(modifiedText.Length + delta, locationText.Length);

            // Build the final string
            return modifiedText + locationText.Substring(cutIndex, locationText.Length - cutIndex);
        }
    }
}
