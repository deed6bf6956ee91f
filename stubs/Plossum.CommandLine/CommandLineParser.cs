// Part of the replacement of the third-party command-line parser Plossum.CommandLine: the parser itself.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace Plossum.CommandLine
{
    /// <summary>
    /// Parses command-line arguments into an object whose methods and properties are declared as
    /// options by <see cref="CommandLineOptionAttribute"/>. Problems with the arguments do not throw;
    /// they are collected in <see cref="Errors"/>.
    /// </summary>
    public class CommandLineParser
    {
        private const char Quote = '"';

        private readonly object m_Target;
        private readonly CommandLineManagerAttribute m_Manager;
        private readonly List<Option> m_Options = new List<Option>();
        private readonly Dictionary<string, Option> m_OptionsByName =
            new Dictionary<string, Option>(StringComparer.OrdinalIgnoreCase);
        private readonly List<string> m_Errors = new List<string>();
        private readonly UsageInfo m_UsageInfo;
        private char[] m_EscapeCharacters = new char[] { '\\' };

        /// <summary>
        /// Creates a parser for the options declared on the given object's class; parsed values are
        /// passed to that object.
        /// </summary>
        public CommandLineParser(object commandLineOptionObject)
        {
            m_Target = commandLineOptionObject;
            Type type = commandLineOptionObject.GetType();

            m_Manager = (CommandLineManagerAttribute)System.Attribute.GetCustomAttribute(type,
                typeof(CommandLineManagerAttribute)) ?? new CommandLineManagerAttribute();

            const BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

            foreach (MethodInfo method in type.GetMethods(flags))
            {
                CommandLineOptionAttribute attribute = method.GetCustomAttribute<CommandLineOptionAttribute>();
                if (attribute != null)
                {
                    m_Options.Add(new Option(attribute, method, method.GetParameters()[0].ParameterType));
                }
            }

            foreach (PropertyInfo property in type.GetProperties(flags))
            {
                CommandLineOptionAttribute attribute = property.GetCustomAttribute<CommandLineOptionAttribute>();
                if (attribute != null)
                {
                    m_Options.Add(new Option(attribute, property.GetSetMethod(true), property.PropertyType));
                }
            }

            // Methods and property setters are both method definitions, numbered in the order of the
            // source, so this restores the order of declaration for the usage text.
            m_Options.Sort((a, b) => a.Setter.MetadataToken.CompareTo(b.Setter.MetadataToken));

            foreach (Option option in m_Options)
            {
                foreach (string name in option.Names)
                {
                    m_OptionsByName.Add(name, option);
                }
            }

            List<CommandLineOptionGroupAttribute> groups = new List<CommandLineOptionGroupAttribute>();
            foreach (System.Attribute group in System.Attribute.GetCustomAttributes(type, typeof(CommandLineOptionGroupAttribute)))
            {
                groups.Add((CommandLineOptionGroupAttribute)group);
            }

            m_UsageInfo = new UsageInfo(m_Manager, groups, m_Options, m_Errors);
        }

        /// <summary>
        /// The errors of the last parse, one a line; empty if there were none.
        /// </summary>
        public string Errors
        {
            get { return string.Join(Environment.NewLine, m_Errors); }
        }

        /// <summary>
        /// Whether the last parse found errors.
        /// </summary>
        public bool HasErrors
        {
            get { return m_Errors.Count != 0; }
        }

        /// <summary>
        /// The usage text of the options.
        /// </summary>
        public UsageInfo UsageInfo
        {
            get { return m_UsageInfo; }
        }

        /// <summary>
        /// Sets the characters that, put before a quote, make it a plain character instead of the
        /// start or end of a quoted part. The default is the backslash; an empty array turns this off,
        /// so a backslash before a closing quote stays a backslash.
        /// </summary>
        public void SetEscapeCharacters(char[] escapeCharacters)
        {
            m_EscapeCharacters = escapeCharacters;
        }

        /// <summary>
        /// Parses the arguments and passes every option's value to the option object, in the order
        /// given. Each argument is read as a Windows command line does: quotes are removed and
        /// enclose blanks. If <paramref name="containsExecutable"/> is true, the first argument is the
        /// program and is skipped.
        /// </summary>
        public void Parse(string[] args, bool containsExecutable)
        {
            m_Errors.Clear();
            foreach (Option option in m_Options)
            {
                option.Occurrences = 0;
                option.GivenAs = null;
            }

            List<string> tokens = new List<string>();
            for (int i = containsExecutable ? 1 : 0; i < args.Length; ++i)
            {
                // An empty argument stays an (empty) argument.
                if (args[i].Length == 0)
                {
                    tokens.Add(string.Empty);
                }
                else
                {
                    tokens.AddRange(Split(args[i]));
                }
            }

            int index = 0;
            while (index < tokens.Count)
            {
                string token = tokens[index++];

                if (IsEnabled(OptionStyles.File) && token.Length > 1 && token[0] == '@')
                {
                    ReadFile(token.Substring(1), tokens, index);
                    continue;
                }

                string prefix;
                string name;
                string value;
                if (!SplitOption(token, out prefix, out name, out value))
                {
                    m_Errors.Add(string.Format("Unexpected argument \"{0}\".", token));
                    continue;
                }

                Option option = FindOption(prefix, name);
                if (option == null)
                {
                    if (!(prefix == "-" && value == null && ParseGroup(name)))
                    {
                        m_Errors.Add(string.Format("Unknown option \"{0}\".", token));
                    }
                    continue;
                }

                // The next argument is the value unless it is an option or a file reference itself.
                if (value == null && option.ValueType != typeof(bool) && !m_Manager.RequireExplicitAssignment &&
                    index < tokens.Count && !IsOptionOrFile(tokens[index]))
                {
                    value = tokens[index++];
                }

                SetValue(option, prefix + name, value);
            }

            CheckProhibits();
        }

        private bool IsEnabled(OptionStyles style)
        {
            return (m_Manager.EnabledOptionStyles & style) != 0;
        }

        /// <summary>
        /// Reads one argument like a Windows command line: blanks outside quotes separate arguments,
        /// quotes are removed, and an escape character before a quote makes it a plain quote.
        /// </summary>
        private List<string> Split(string text)
        {
            List<string> result = new List<string>();
            StringBuilder current = new StringBuilder();
            bool inQuotes = false;
            bool started = false;

            for (int i = 0; i < text.Length; ++i)
            {
                char c = text[i];

                if (Array.IndexOf(m_EscapeCharacters, c) >= 0 && i + 1 < text.Length && text[i + 1] == Quote)
                {
                    current.Append(Quote);
                    started = true;
                    ++i;
                }
                else if (c == Quote)
                {
                    inQuotes = !inQuotes;
                    started = true;
                }
                else if (!inQuotes && char.IsWhiteSpace(c))
                {
                    if (started)
                    {
                        result.Add(current.ToString());
                        current.Clear();
                        started = false;
                    }
                }
                else
                {
                    current.Append(c);
                    started = true;
                }
            }

            if (started)
            {
                result.Add(current.ToString());
            }

            return result;
        }

        /// <summary>
        /// Inserts the arguments written in the given file (separated by blanks or lines) at the given
        /// place of the token list.
        /// </summary>
        private void ReadFile(string fileName, List<string> tokens, int index)
        {
            string text;
            try
            {
                text = File.ReadAllText(fileName);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                m_Errors.Add(string.Format("The file \"{0}\" could not be read: {1}", fileName, ex.Message));
                return;
            }

            tokens.InsertRange(index, Split(text));
        }

        /// <summary>
        /// Splits an argument written in an enabled option style into the prefix, the name and the
        /// value after the first ":" or "=" (null if there is none). False if it is no option.
        /// </summary>
        private bool SplitOption(string token, out string prefix, out string name, out string value)
        {
            prefix = null;
            name = null;
            value = null;

            if (IsEnabled(OptionStyles.LongUnix) && token.StartsWith("--") && token.Length > 2)
            {
                prefix = "--";
            }
            else if (IsEnabled(OptionStyles.ShortUnix | OptionStyles.Group) && token.StartsWith("-") && token.Length > 1)
            {
                prefix = "-";
            }
            else if (IsEnabled(OptionStyles.Windows) && token.StartsWith("/") && token.Length > 1)
            {
                prefix = "/";
            }
            else
            {
                return false;
            }

            name = token.Substring(prefix.Length);
            int assignment = name.IndexOfAny(new char[] { ':', '=' });
            if (0 <= assignment)
            {
                value = name.Substring(assignment + 1);
                name = name.Substring(0, assignment);
            }

            return true;
        }

        /// <summary>
        /// The option of the given name, or null. A single dash finds options only if the ShortUnix
        /// style is enabled.
        /// </summary>
        private Option FindOption(string prefix, string name)
        {
            Option option;
            if ((prefix != "-" || IsEnabled(OptionStyles.ShortUnix)) && m_OptionsByName.TryGetValue(name, out option))
            {
                return option;
            }

            return null;
        }

        /// <summary>
        /// Whether an argument that follows an option needing a value is not that value. Arguments
        /// with a slash count as options only if they name one, as absolute paths also start with it.
        /// </summary>
        private bool IsOptionOrFile(string token)
        {
            string prefix;
            string name;
            string value;

            if (IsEnabled(OptionStyles.File) && token.Length > 1 && token[0] == '@')
            {
                return true;
            }

            if (!SplitOption(token, out prefix, out name, out value))
            {
                return false;
            }

            return prefix != "/" || FindOption(prefix, name) != null;
        }

        /// <summary>
        /// Sets the flags of a group such as "-abc" if the Group style is enabled and every letter is
        /// a one-letter flag; false otherwise.
        /// </summary>
        private bool ParseGroup(string letters)
        {
            if (!IsEnabled(OptionStyles.Group))
            {
                return false;
            }

            List<Option> group = new List<Option>();
            foreach (char letter in letters)
            {
                Option option;
                if (!m_OptionsByName.TryGetValue(letter.ToString(), out option) || option.ValueType != typeof(bool))
                {
                    return false;
                }
                group.Add(option);
            }

            for (int i = 0; i < group.Count; ++i)
            {
                SetValue(group[i], "-" + letters[i], null);
            }

            return true;
        }

        /// <summary>
        /// Counts the occurrence and passes the value (null: none given) to the option's method or
        /// setter; a value the setter rejects becomes an error.
        /// </summary>
        private void SetValue(Option option, string givenAs, string value)
        {
            ++option.Occurrences;
            if (option.GivenAs == null)
            {
                option.GivenAs = givenAs;
            }

            int maxOccurs = option.Attribute.MaxOccurs;
            if (maxOccurs > 0 && option.Occurrences > maxOccurs)
            {
                m_Errors.Add(string.Format("The option \"{0}\" may be given at most {1} time(s).", givenAs, maxOccurs));
                return;
            }

            object argument;
            if (option.ValueType == typeof(bool))
            {
                bool flag = true;
                if (value != null && !bool.TryParse(value, out flag))
                {
                    m_Errors.Add(string.Format("The option \"{0}\" takes \"true\", \"false\" or no value, not \"{1}\".", givenAs, value));
                    return;
                }
                argument = flag;
            }
            else
            {
                if (value == null)
                {
                    m_Errors.Add(string.Format("The option \"{0}\" requires a value.", givenAs));
                    return;
                }
                argument = value;
            }

            try
            {
                option.Setter.Invoke(m_Target, new object[] { argument });
            }
            catch (TargetInvocationException ex) when (ex.InnerException is InvalidOptionValueException)
            {
                InvalidOptionValueException invalid = (InvalidOptionValueException)ex.InnerException;
                if (invalid.IncludeDefaultMessage)
                {
                    m_Errors.Add(string.Format("Invalid value \"{0}\" for option \"{1}\": {2}", value, givenAs, invalid.Message));
                }
                else
                {
                    m_Errors.Add(invalid.Message);
                }
            }
        }

        /// <summary>
        /// Records an error for every pair of given options of which one prohibits the other.
        /// </summary>
        private void CheckProhibits()
        {
            HashSet<string> reported = new HashSet<string>();

            for (int i = 0; i < m_Options.Count; ++i)
            {
                Option option = m_Options[i];
                if (option.Occurrences == 0)
                {
                    continue;
                }

                foreach (string name in Option.SplitList(option.Attribute.Prohibits))
                {
                    Option other;
                    if (!m_OptionsByName.TryGetValue(name, out other) || other == option || other.Occurrences == 0)
                    {
                        continue;
                    }

                    int j = m_Options.IndexOf(other);
                    if (reported.Add(Math.Min(i, j) + "," + Math.Max(i, j)))
                    {
                        m_Errors.Add(string.Format("The option \"{0}\" may not be used together with \"{1}\".",
                            option.GivenAs, other.GivenAs));
                    }
                }
            }
        }
    }
}
