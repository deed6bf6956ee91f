// Part of the replacement of the third-party command-line parser Plossum.CommandLine: the usage text.
using System.Collections.Generic;
using System.Text;

namespace Plossum.CommandLine
{
    /// <summary>
    /// The usage text of a <see cref="CommandLineParser"/>: the options by group, each with its names
    /// and its description, wrapped to the given widths.
    /// </summary>
    public class UsageInfo
    {
        private const string Indent = "   ";
        private const string Gap = "   ";

        private readonly CommandLineManagerAttribute m_Manager;
        private readonly List<CommandLineOptionGroupAttribute> m_Groups;
        private readonly List<Option> m_Options;
        private readonly List<string> m_Errors;

        internal UsageInfo(CommandLineManagerAttribute manager, List<CommandLineOptionGroupAttribute> groups,
            List<Option> options, List<string> errors)
        {
            m_Manager = manager;
            m_Groups = groups;
            m_Options = options;
            m_Errors = errors;
        }

        /// <summary>
        /// The options by group in the order of declaration. Each line is indented by three blanks;
        /// the names take <paramref name="nameColumnWidth"/> columns, then after three blanks the
        /// description takes <paramref name="descriptionColumnWidth"/> columns. Names too long for
        /// their column stand on a line of their own.
        /// </summary>
        public string GetOptionsAsString(int nameColumnWidth, int descriptionColumnWidth)
        {
            List<string> groupIds = new List<string>();
            foreach (Option option in m_Options)
            {
                if (!groupIds.Contains(option.Attribute.GroupId))
                {
                    groupIds.Add(option.Attribute.GroupId);
                }
            }

            StringBuilder text = new StringBuilder();
            foreach (string groupId in groupIds)
            {
                if (text.Length != 0)
                {
                    text.AppendLine();
                }

                if (groupId != null)
                {
                    string heading = groupId;
                    foreach (CommandLineOptionGroupAttribute group in m_Groups)
                    {
                        if (group.Id == groupId && group.Name != null)
                        {
                            heading = group.Name;
                        }
                    }
                    text.AppendLine(heading + ":");
                }

                foreach (Option option in m_Options)
                {
                    if (option.Attribute.GroupId == groupId)
                    {
                        AppendOption(text, option, nameColumnWidth, descriptionColumnWidth);
                    }
                }
            }

            return text.ToString();
        }

        /// <summary>
        /// The whole usage text wrapped to <paramref name="columns"/>: program name and copyright,
        /// the errors of the last parse if <paramref name="includeErrors"/> is true, then the options.
        /// </summary>
        public string ToString(int columns, bool includeErrors)
        {
            StringBuilder text = new StringBuilder();

            foreach (string header in new string[] { m_Manager.ApplicationName, m_Manager.Copyright })
            {
                if (header != null)
                {
                    foreach (string line in Wrap(header, columns))
                    {
                        text.AppendLine(line);
                    }
                }
            }
            text.AppendLine();

            if (includeErrors && m_Errors.Count != 0)
            {
                text.AppendLine("Errors:");
                foreach (string error in m_Errors)
                {
                    foreach (string line in Wrap(error, columns - Indent.Length))
                    {
                        text.Append(Indent).AppendLine(line);
                    }
                }
                text.AppendLine();
            }

            // A quarter of what the indent and the gap leave goes to the names.
            int available = columns - Indent.Length - Gap.Length;
            int nameColumnWidth = available / 4;
            text.Append(GetOptionsAsString(nameColumnWidth, available - nameColumnWidth));

            return text.ToString();
        }

        private static void AppendOption(StringBuilder text, Option option, int nameColumnWidth, int descriptionColumnWidth)
        {
            List<string> displayNames = new List<string>();
            foreach (string name in option.Names)
            {
                displayNames.Add(Option.Display(name));
            }

            List<string> names = Wrap(string.Join(", ", displayNames), nameColumnWidth);
            List<string> description = Wrap(option.Attribute.Description ?? string.Empty, descriptionColumnWidth);

            int next = 0;
            foreach (string name in names)
            {
                if (name.Length > nameColumnWidth || next == description.Count)
                {
                    text.Append(Indent).AppendLine(name);
                }
                else
                {
                    text.Append(Indent).Append(name.PadRight(nameColumnWidth)).Append(Gap).AppendLine(description[next++]);
                }
            }

            for (; next < description.Count; ++next)
            {
                text.Append(Indent).Append(' ', nameColumnWidth).Append(Gap).AppendLine(description[next]);
            }
        }

        /// <summary>
        /// Wraps the text at blanks into lines of at most <paramref name="width"/> characters; line
        /// breaks in the text are kept, and a longer word stands on a line of its own.
        /// </summary>
        private static List<string> Wrap(string text, int width)
        {
            List<string> lines = new List<string>();

            foreach (string paragraph in text.Replace("\r\n", "\n").Split('\n'))
            {
                StringBuilder line = new StringBuilder();
                foreach (string word in paragraph.Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries))
                {
                    if (line.Length != 0 && line.Length + 1 + word.Length > width)
                    {
                        lines.Add(line.ToString());
                        line.Clear();
                    }

                    if (line.Length != 0)
                    {
                        line.Append(' ');
                    }
                    line.Append(word);
                }
                lines.Add(line.ToString());
            }

            return lines;
        }
    }
}
