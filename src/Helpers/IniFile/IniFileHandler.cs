using System;
using System.IO;
using System.Text;
using torneTec.SetupGen.Helpers.Logging;

namespace torneTec.SetupGen.Helpers.IniFile
{
    /// <summary>
    /// Reads and writes ini files such as the saved setup answers and Bootstrapper.data:
    /// "[Section]" lines start a section, "key=value" lines add a setting to it (the value is
    /// all after the first "=", as it stands), empty lines and lines starting with ";" are
    /// skipped. Files are written in UTF-8 with Windows line breaks.
    /// </summary>
    public class IniFileHandler
    {
        internal const string LineBreak = "\r\n";

        private readonly IniSectionCollection m_Sections = new IniSectionCollection();

        /// <summary>
        /// The sections.
        /// </summary>
        public IniSectionCollection Sections
        {
            get { return m_Sections; }
        }

        /// <summary>
        /// The section of the given name, or null.
        /// </summary>
        public Section GetSection(string sectionName)
        {
            return m_Sections.GetSection(sectionName);
        }

        /// <summary>
        /// Adds the sections and settings of an ini text. Lines that are neither a section, a
        /// setting of a section, a comment nor empty are logged and skipped.
        /// </summary>
        /// <returns>False if such a line was found.</returns>
        public bool FromString(string text)
        {
            bool ok = true;
            bool inSection = false;
            int lineNumber = 0;
            using (StringReader reader = new StringReader(text))
            {
                for (string line = reader.ReadLine(); line != null; line = reader.ReadLine())
                {
                    lineNumber++;
                    string trimmed = line.Trim();
                    if (trimmed.Length == 0 || trimmed.StartsWith(";"))
                    {
                        continue;
                    }
                    if (trimmed.StartsWith("[") && trimmed.EndsWith("]"))
                    {
                        m_Sections.AddSection(trimmed.Substring(1, trimmed.Length - 2).Trim());
                        inSection = true;
                        continue;
                    }
                    int separator = line.IndexOf('=');
                    if (!inSection || separator < 0 || line.Substring(0, separator).Trim().Length == 0)
                    {
                        Log.Logger.Warn("Ini text line {0} is not a setting of a section: \"{1}\".", lineNumber, line);
                        ok = false;
                        continue;
                    }
                    m_Sections.AddSetting(line.Substring(0, separator).Trim(), line.Substring(separator + 1));
                }
            }
            return ok;
        }

        /// <summary>
        /// Reads an ini file.
        /// </summary>
        /// <exception cref="InvalidDataException">The file holds lines that are not ini lines.</exception>
        public void ReadFile(string fileName)
        {
            if (!FromString(File.ReadAllText(fileName)))
            {
                throw new InvalidDataException(String.Format("\"{0}\" is not a valid ini file.", fileName));
            }
        }

        /// <summary>
        /// Writes the ini text to a file, replacing it.
        /// </summary>
        public void WriteFile(string fileName)
        {
            File.WriteAllText(fileName, ToString(), Encoding.UTF8);
        }

        /// <summary>
        /// The ini text: each section with its settings, sections separated by empty lines.
        /// </summary>
        public override string ToString()
        {
            StringBuilder text = new StringBuilder();
            m_Sections.Write(text);
            return text.ToString();
        }
    }
}
