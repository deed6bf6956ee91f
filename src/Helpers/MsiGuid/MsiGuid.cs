using System;
using System.Text;

namespace torneTec.SetupGen.Helpers.MsiGuid
{
    /// <summary>
    /// GUIDs as Windows Installer writes them.
    /// </summary>
    public static class MsiGuid
    {
        /// <summary>
        /// True if the text is a GUID, with or without braces ("{XXXXXXXX-XXXX-XXXX-XXXX-XXXXXXXXXXXX}").
        /// </summary>
        /// <param name="text">The text.</param>
        /// <param name="guid">The GUID, or Guid.Empty.</param>
        public static bool IsGuid(string text, out Guid guid)
        {
            return Guid.TryParseExact(text, "B", out guid) || Guid.TryParseExact(text, "D", out guid);
        }

        /// <summary>
        /// The packed form of a GUID that Windows Installer uses in registry key names: the 32 hex
        /// digits without braces and dashes, the first three groups reversed, and the two digits of
        /// each following byte swapped. {12345678-ABCD-EF01-2345-6789ABCDEF01} gives
        /// 87654321DCBA10FE32547698BADCFE10.
        /// </summary>
        public static string GetCompressedGUID(string guid)
        {
            string digits = new Guid(guid).ToString("N").ToUpperInvariant();
            StringBuilder packed = new StringBuilder(32);
            packed.Append(Reverse(digits.Substring(0, 8)));
            packed.Append(Reverse(digits.Substring(8, 4)));
            packed.Append(Reverse(digits.Substring(12, 4)));
            for (int i = 16; i < 32; i += 2)
            {
                packed.Append(digits[i + 1]).Append(digits[i]);
            }
            return packed.ToString();
        }

        private static string Reverse(string text)
        {
            char[] chars = text.ToCharArray();
            Array.Reverse(chars);
            return new string(chars);
        }
    }
}
