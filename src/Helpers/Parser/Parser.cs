using System;
using System.Globalization;
using System.Text;

namespace torneTec.SetupGen.Helpers.Parser
{
    /// <summary>
    /// Text conversions for the saved setup state.
    /// </summary>
    public static class Parser
    {
        /// <summary>
        /// The characters that have a meaning in saved lines: the escape character itself, the
        /// field brackets, the list separator and line breaks.
        /// </summary>
        private const string SpecialChars = "%<>,\r\n";

        /// <summary>
        /// The text with each special character written as "%" and its two hex digits (e.g. ">"
        /// as "%3E"), so that it can stand in a "&lt;...&gt;" field or a comma-separated list of
        /// one line. Null gives an empty string.
        /// </summary>
        public static string EscapeSaveString(string text)
        {
            if (text == null)
            {
                return String.Empty;
            }
            StringBuilder escaped = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                if (SpecialChars.IndexOf(c) >= 0)
                {
                    escaped.Append('%').Append(((int)c).ToString("X2", CultureInfo.InvariantCulture));
                }
                else
                {
                    escaped.Append(c);
                }
            }
            return escaped.ToString();
        }

        /// <summary>
        /// Reverses EscapeSaveString.
        /// </summary>
        /// <exception cref="FormatException">A "%" is not followed by two hex digits.</exception>
        public static string UnescapeSaveString(string text)
        {
            StringBuilder unescaped = new StringBuilder(text.Length);
            for (int i = 0; i < text.Length; i++)
            {
                if (text[i] == '%')
                {
                    if (i + 2 >= text.Length)
                    {
                        throw new FormatException(String.Format("Incomplete escape sequence in \"{0}\".", text));
                    }
                    unescaped.Append((char)Int32.Parse(text.Substring(i + 1, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture));
                    i += 2;
                }
                else
                {
                    unescaped.Append(text[i]);
                }
            }
            return unescaped.ToString();
        }

        /// <summary>
        /// The text as UTF-16 (little endian) bytes, without byte order mark.
        /// </summary>
        public static byte[] ToUnicodeByteArray(string text)
        {
            return Encoding.Unicode.GetBytes(text);
        }

        /// <summary>
        /// The text of the first count bytes of a UTF-16 (little endian) byte array.
        /// </summary>
        public static string FromUnicodeByteArray(byte[] bytes, int count)
        {
            return Encoding.Unicode.GetString(bytes, 0, count);
        }
    }
}
