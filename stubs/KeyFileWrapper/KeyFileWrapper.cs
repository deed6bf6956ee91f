// Stand-in for the maker's native licence-key library, which can't be had: it refuses every key file.
namespace torneTec.Common._torneTecManagedWrapper
{
    /// <summary>
    /// Stand-in for the native key-file wrapper. No key file loads, so the list stays empty and no
    /// key matches: the licence check stays in force.
    /// </summary>
    public class KeyFileWrapper
    {
        /// <summary>
        /// The result code of a key file that could not be loaded.
        /// </summary>
        public const int KeyFileRefused = 1;

        private int m_KeyCount;

        /// <summary>
        /// Empties the list of loaded keys.
        /// </summary>
        public void MWClearKeyList()
        {
            m_KeyCount = 0;
        }

        /// <summary>
        /// Refuses the key file: returns a nonzero result and loads no key.
        /// </summary>
        public int MWLoadKeyFile(string path)
        {
            return KeyFileRefused;
        }

        /// <summary>
        /// The number of loaded keys.
        /// </summary>
        public int MWGetKeyCount()
        {
            return m_KeyCount;
        }

        /// <summary>
        /// No key is loaded, so none matches.
        /// </summary>
        public bool MWCheckKey(string name, string version)
        {
            return false;
        }
    }
}
