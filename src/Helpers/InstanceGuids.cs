using System;
using System.Collections.Generic;

namespace torneTec.SetupGen.Helpers
{
    /// <summary>
    /// Product instances: a product code, upgrade code or main product code names its instance by
    /// its last hex digit ("0" for the base instance).
    /// </summary>
    public static class InstanceGuids
    {
        private static readonly List<char> m_InstanceChars = new List<char>("0123456789ABCDEF");

        /// <summary>
        /// The instance digits, "0" to "9" and "A" to "F" (upper case).
        /// </summary>
        public static List<char> InstanceChars
        {
            get { return m_InstanceChars; }
        }

        /// <summary>
        /// The instance digit of a GUID, in upper case: its last hex digit (before a closing
        /// brace). '\0' if the GUID does not end with a hex digit.
        /// </summary>
        public static char GetLastDigit(this string guid)
        {
            int index = IndexOfLastDigit(guid);
            return index < 0 ? '\0' : Char.ToUpperInvariant(guid[index]);
        }

        /// <summary>
        /// The GUID with its instance digit replaced; a GUID without one is returned as it is.
        /// </summary>
        public static string ReplaceLastDigit(string guid, char digit)
        {
            int index = IndexOfLastDigit(guid);
            if (index < 0)
            {
                return guid;
            }
            return guid.Substring(0, index) + digit + guid.Substring(index + 1);
        }

        /// <summary>
        /// The position of the instance digit, or -1.
        /// </summary>
        private static int IndexOfLastDigit(string guid)
        {
            if (String.IsNullOrEmpty(guid))
            {
                return -1;
            }
            string trimmed = guid.TrimEnd();
            if (trimmed.EndsWith("}"))
            {
                trimmed = trimmed.Substring(0, trimmed.Length - 1);
            }
            int index = trimmed.Length - 1;
            if (index < 0 || !Uri.IsHexDigit(trimmed[index]))
            {
                return -1;
            }
            return index;
        }
    }
}
