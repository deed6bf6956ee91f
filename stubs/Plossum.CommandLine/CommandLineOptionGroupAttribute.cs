// Part of the replacement of the third-party command-line parser Plossum.CommandLine: an option group of the usage text.
using System;

namespace Plossum.CommandLine
{
    /// <summary>
    /// Declares a group of options on the option class; options name it in
    /// <see cref="CommandLineOptionAttribute.GroupId"/> and are listed under its name in the usage text.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class CommandLineOptionGroupAttribute : Attribute
    {
        /// <summary>
        /// Declares the group with the given id.
        /// </summary>
        public CommandLineOptionGroupAttribute(string id)
        {
            Id = id;
        }

        /// <summary>
        /// The id options refer to.
        /// </summary>
        public string Id { get; private set; }

        /// <summary>
        /// The heading of the group in the usage text.
        /// </summary>
        public string Name { get; set; }
    }
}
