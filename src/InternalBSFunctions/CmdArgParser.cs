namespace torneTec.SetupGen.Bootstrapper.InternalBSFunctions
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// Parses the parts of an internal action's argument string, e.g. "CreateFolder", "folder=C:\Data".
    /// Each part is "name=value" or a bare "name"; a name given several times collects all its values.
    /// </summary>
    public class CmdArgParser
    {
        /// <summary>
        /// The values of every name, in the order given.
        /// </summary>
        private Dictionary<string, ArrayList> m_parameters = new Dictionary<string, ArrayList>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Initializes a new instance of the <see cref="CmdArgParser" /> class.
        /// </summary>
        /// <param name="args">The parts of the argument string.</param>
        public CmdArgParser(string[] args)
        {
            foreach (string arg in args)
            {
                string part = arg.Trim();
                if (part.Length == 0)
                {
                    continue;
                }

                // Everything after the first '=' is the value, so a value may hold '=' itself;
                // a bare name gets a null value.
                string name = part;
                string value = null;
                int separator = part.IndexOf('=');
                if (separator > 0)
                {
                    name = part.Substring(0, separator).Trim();
                    value = part.Substring(separator + 1);
                }

                ArrayList values;
                if (!m_parameters.TryGetValue(name, out values))
                {
                    values = new ArrayList();
                    m_parameters.Add(name, values);
                }

                values.Add(value);
            }
        }

        /// <summary>
        /// Gets the values given for a name: null when the name is absent, a list whose elements are
        /// null for a name given without value.
        /// </summary>
        /// <param name="param">The name.</param>
        /// <returns>The values or null.</returns>
        public ArrayList this[string param]
        {
            get
            {
                ArrayList values;
                m_parameters.TryGetValue(param, out values);
                return values;
            }
        }
    }
}
