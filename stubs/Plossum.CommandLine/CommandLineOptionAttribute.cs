// Part of the replacement of the third-party command-line parser Plossum.CommandLine: the declaration of one option.
using System;

namespace Plossum.CommandLine
{
    /// <summary>
    /// Declares an option. It sits on a method with one parameter or on a property with a setter;
    /// the parser calls that method or setter with the option's value (bool options get true when
    /// given without a value).
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = false)]
    public sealed class CommandLineOptionAttribute : Attribute
    {
        private int m_MaxOccurs = 1;

        /// <summary>
        /// The option's name, matched without regard to case.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Further names of the option, separated by commas.
        /// </summary>
        public string Aliases { get; set; }

        /// <summary>
        /// The text of the option in the usage text; "\r\n" starts a new line.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// The id of the <see cref="CommandLineOptionGroupAttribute"/> the option is listed under.
        /// </summary>
        public string GroupId { get; set; }

        /// <summary>
        /// Names or aliases of options that may not be given together with this one, separated
        /// by commas.
        /// </summary>
        public string Prohibits { get; set; }

        /// <summary>
        /// How often the option may be given; 0 means any number of times. The default is 1.
        /// </summary>
        public int MaxOccurs
        {
            get { return m_MaxOccurs; }
            set { m_MaxOccurs = value; }
        }
    }
}
