// Part of the replacement of the third-party command-line parser Plossum.CommandLine: the error an option setter throws.
using System;

namespace Plossum.CommandLine
{
    /// <summary>
    /// Thrown by an option's method or setter to reject the value; the parser records the message
    /// as a parse error and goes on with the next argument.
    /// </summary>
    public class InvalidOptionValueException : Exception
    {
        /// <summary>
        /// Creates the exception. If <paramref name="includeDefaultMessage"/> is true, the parser puts
        /// its own text naming the option and the value in front of the message.
        /// </summary>
        public InvalidOptionValueException(string message, bool includeDefaultMessage)
            : base(message)
        {
            IncludeDefaultMessage = includeDefaultMessage;
        }

        /// <summary>
        /// Whether the parser's text naming the option and the value precedes the message.
        /// </summary>
        public bool IncludeDefaultMessage { get; private set; }
    }
}
