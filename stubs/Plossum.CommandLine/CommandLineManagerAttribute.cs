// Part of the replacement of the third-party command-line parser Plossum.CommandLine: the class-level settings.
using System;

namespace Plossum.CommandLine
{
    /// <summary>
    /// Marks a class as the target of a <see cref="CommandLineParser"/> and holds the parser settings
    /// and the texts of the usage header.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class CommandLineManagerAttribute : Attribute
    {
        private OptionStyles m_EnabledOptionStyles = OptionStyles.Windows | OptionStyles.LongUnix |
            OptionStyles.ShortUnix | OptionStyles.Group | OptionStyles.File;

        /// <summary>
        /// The program name shown at the top of the usage text.
        /// </summary>
        public string ApplicationName { get; set; }

        /// <summary>
        /// The copyright line shown below the program name in the usage text.
        /// </summary>
        public string Copyright { get; set; }

        /// <summary>
        /// The option styles the parser accepts.
        /// </summary>
        public OptionStyles EnabledOptionStyles
        {
            get { return m_EnabledOptionStyles; }
            set { m_EnabledOptionStyles = value; }
        }

        /// <summary>
        /// If true, a value must be joined to its option with ":" or "="; if false, the next
        /// argument may also be the value.
        /// </summary>
        public bool RequireExplicitAssignment { get; set; }
    }
}
