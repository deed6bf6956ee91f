// Part of the replacement of the third-party command-line parser Plossum.CommandLine: one declared option.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Plossum.CommandLine
{
    /// <summary>
    /// An option found on the option class: its declaration, the method that takes its value, and
    /// how often it was given in the present parse.
    /// </summary>
    internal class Option
    {
        /// <summary>
        /// Creates the option for the given declaration and value-taking method.
        /// </summary>
        public Option(CommandLineOptionAttribute attribute, MethodInfo setter, Type valueType)
        {
            Attribute = attribute;
            Setter = setter;
            ValueType = valueType;

            Names = new List<string>();
            Names.Add(attribute.Name);
            Names.AddRange(SplitList(attribute.Aliases));
        }

        /// <summary>
        /// The declaration.
        /// </summary>
        public CommandLineOptionAttribute Attribute { get; private set; }

        /// <summary>
        /// The method (or property setter) that takes the value.
        /// </summary>
        public MethodInfo Setter { get; private set; }

        /// <summary>
        /// The type of the value: bool for a flag, else string.
        /// </summary>
        public Type ValueType { get; private set; }

        /// <summary>
        /// The name followed by the aliases.
        /// </summary>
        public List<string> Names { get; private set; }

        /// <summary>
        /// How often the option was given in the present parse.
        /// </summary>
        public int Occurrences { get; set; }

        /// <summary>
        /// The option as it was first written on the command line, for messages.
        /// </summary>
        public string GivenAs { get; set; }

        /// <summary>
        /// The names in the entries of a comma-separated list, without surrounding blanks.
        /// </summary>
        public static IEnumerable<string> SplitList(string list)
        {
            if (list == null)
            {
                yield break;
            }

            foreach (string entry in list.Split(','))
            {
                string name = entry.Trim();
                if (name.Length != 0)
                {
                    yield return name;
                }
            }
        }

        /// <summary>
        /// The name as shown in the usage text: "-n" for one letter, "--name" otherwise.
        /// </summary>
        public static string Display(string name)
        {
            return (name.Length == 1 ? "-" : "--") + name;
        }
    }
}
