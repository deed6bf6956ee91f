using System;
using System.Collections.Generic;
using System.Text;

namespace torneTec.SetupGen.Helpers.IniFile
{
    /// <summary>
    /// The sections of an ini file in the order they were added; names are compared without
    /// regard to case. Settings are added to the section added (or named) last.
    /// </summary>
    public class IniSectionCollection
    {
        private readonly List<Section> m_Sections = new List<Section>();
        private Section m_Current;

        internal IniSectionCollection()
        {
        }

        /// <summary>
        /// Adds a section, or takes up the existing one of that name; the following settings go
        /// into it.
        /// </summary>
        public void AddSection(string sectionName)
        {
            m_Current = GetSection(sectionName);
            if (m_Current == null)
            {
                m_Current = new Section(sectionName);
                m_Sections.Add(m_Current);
            }
        }

        /// <summary>
        /// Adds a setting to the section added last.
        /// </summary>
        /// <exception cref="InvalidOperationException">No section has been added yet.</exception>
        public void AddSetting(string key, string value)
        {
            if (m_Current == null)
            {
                throw new InvalidOperationException(String.Format("The setting \"{0}\" is outside any section.", key));
            }
            m_Current.Add(key, value);
        }

        /// <summary>
        /// The section of the given name, or null.
        /// </summary>
        public Section GetSection(string sectionName)
        {
            foreach (Section section in m_Sections)
            {
                if (String.Equals(section.Name, sectionName, StringComparison.OrdinalIgnoreCase))
                {
                    return section;
                }
            }
            return null;
        }

        /// <summary>
        /// The names of the sections.
        /// </summary>
        public IEnumerator<string> GetEnumerator()
        {
            foreach (Section section in m_Sections)
            {
                yield return section.Name;
            }
        }

        /// <summary>
        /// Writes all sections, separated by empty lines.
        /// </summary>
        internal void Write(StringBuilder text)
        {
            for (int i = 0; i < m_Sections.Count; i++)
            {
                if (i > 0)
                {
                    text.Append(IniFileHandler.LineBreak);
                }
                m_Sections[i].Write(text);
            }
        }
    }
}
