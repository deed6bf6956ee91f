// Part of the replacement of the third-party command-line parser Plossum.CommandLine: the option styles.
using System;

namespace Plossum.CommandLine
{
    /// <summary>
    /// The ways an option may be written on the command line. They can be combined.
    /// </summary>
    [Flags]
    public enum OptionStyles
    {
        /// <summary>
        /// <c>/name</c>, with a value as <c>/name:value</c> or <c>/name=value</c>.
        /// </summary>
        Windows = 1,

        /// <summary>
        /// <c>--name</c>, with a value as <c>--name=value</c> or <c>--name:value</c>.
        /// </summary>
        LongUnix = 2,

        /// <summary>
        /// <c>-n</c> (or <c>-name</c>), with a value as <c>-n=value</c> or <c>-n:value</c>.
        /// </summary>
        ShortUnix = 4,

        /// <summary>
        /// <c>-abc</c>: several one-letter flags after one dash.
        /// </summary>
        Group = 8,

        /// <summary>
        /// <c>@filename</c>: the file's contents are read as further arguments.
        /// </summary>
        File = 16
    }
}
