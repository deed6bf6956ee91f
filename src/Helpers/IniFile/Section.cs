using System;
using System.Collections.Generic;
using System.Text;

namespace torneTec.SetupGen.Helpers.IniFile
{
    /// <summary>
    /// A section of an ini file: its name and its settings "key=value" in the order they were
    /// added. A key may occur many times; keys are compared without regard to case.
    /// </summary>
    public class Section
    {
        private readonly string m_Name;
        private readonly List<KeyValuePair<string, string>> m_Lines = new List<KeyValuePair<string, string>>();

        internal Section(string name)
        {
            m_Name = name;
        }

        /// <summary>
        /// The name of the section, as written.
        /// </summary>
        public string Name
        {
            get { return m_Name; }
        }

        /// <summary>
        /// Each key (as first written) with all its values, in the order of the keys' first
        /// occurrence.
        /// </summary>
        public IEnumerable<KeyValuePair<string, IList<string>>> Settings
        {
            get
            {
                List<KeyValuePair<string, IList<string>>> settings = new List<KeyValuePair<string, IList<string>>>();
                Dictionary<string, IList<string>> valuesByKey = new Dictionary<string, IList<string>>(StringComparer.OrdinalIgnoreCase);
                foreach (KeyValuePair<string, string> line in m_Lines)
                {
                    IList<string> values;
                    if (!valuesByKey.TryGetValue(line.Key, out values))
                    {
                        values = new List<string>();
                        valuesByKey.Add(line.Key, values);
                        settings.Add(new KeyValuePair<string, IList<string>>(line.Key, values));
                    }
                    values.Add(line.Value);
                }
                return settings;
            }
        }

        /// <summary>
        /// All values of the key, in order; none if the key is missing.
        /// </summary>
        public IEnumerable<string> AllSettings(string key)
        {
            List<string> values = new List<string>();
            foreach (KeyValuePair<string, string> line in m_Lines)
            {
                if (String.Equals(line.Key, key, StringComparison.OrdinalIgnoreCase))
                {
                    values.Add(line.Value);
                }
            }
            return values;
        }

        /// <summary>
        /// True if the section has the key.
        /// </summary>
        public bool ContainsSetting(string key)
        {
            return Setting(key) != null;
        }

        /// <summary>
        /// The first value of the key, or null if the key is missing.
        /// </summary>
        public string Setting(string key)
        {
            foreach (KeyValuePair<string, string> line in m_Lines)
            {
                if (String.Equals(line.Key, key, StringComparison.OrdinalIgnoreCase))
                {
                    return line.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Adds a setting at the end of the section; a null value is kept as empty.
        /// </summary>
        internal void Add(string key, string value)
        {
            m_Lines.Add(new KeyValuePair<string, string>(key, value ?? String.Empty));
        }

        /// <summary>
        /// Writes the section header and its settings, one a line.
        /// </summary>
        internal void Write(StringBuilder text)
        {
            text.Append('[').Append(m_Name).Append(']').Append(IniFileHandler.LineBreak);
            foreach (KeyValuePair<string, string> line in m_Lines)
            {
                text.Append(line.Key).Append('=').Append(line.Value).Append(IniFileHandler.LineBreak);
            }
        }
    }
}
