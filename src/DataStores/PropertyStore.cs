using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

using torneTec.SetupGen.Helpers.Parser;

namespace torneTec.SetupGen.Bootstrapper.DataStores
{
    /// <summary>
    /// The store of named setup properties. Default properties are rebuilt on each run and are only
    /// used while no property of the same name is set; set properties override them. Properties whose
    /// names start with "_Bs" belong to the bootstrapper itself and are not saved with the product.
    /// </summary>
    public class PropertyStore
    {
        #region Private data
        private const string BootstrapperPropertyPrefix = "_Bs";

        private static PropertyStore m_GlobalProperties = new PropertyStore();

        private readonly Dictionary<string, string> m_DefaultProperties = new Dictionary<string, string>(StringComparer.Ordinal);
        private readonly Dictionary<string, string> m_Properties = new Dictionary<string, string>(StringComparer.Ordinal);
        #endregion

        #region Public data
        /// <summary>
        /// The store all parts of the bootstrapper share.
        /// </summary>
        public static PropertyStore GlobalProperties
        {
            get { return m_GlobalProperties; }
            set { m_GlobalProperties = value; }
        }

        /// <summary>
        /// A copy of the set properties that belong to the product, i.e. neither default properties
        /// nor the bootstrapper's own "_Bs" properties.
        /// </summary>
        public IDictionary<string, string> NonBootstrapperProperties
        {
            get
            {
                Dictionary<string, string> result = new Dictionary<string, string>(StringComparer.Ordinal);
                foreach (KeyValuePair<string, string> property in m_Properties)
                {
                    if (!property.Key.StartsWith(BootstrapperPropertyPrefix, StringComparison.Ordinal))
                    {
                        result.Add(property.Key, property.Value);
                    }
                }
                return result;
            }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Sets the default value of a property; it is used while the property itself is not set.
        /// </summary>
        public void AddDefaultProperty(string name, string value)
        {
            m_DefaultProperties[name] = value;
        }

        /// <summary>
        /// Sets a property, replacing an earlier value.
        /// </summary>
        public void AddProperty(string name, string value)
        {
            m_Properties[name] = value;
        }

        /// <summary>
        /// Sets all given properties, replacing earlier values.
        /// </summary>
        public void AddProperties(IDictionary<string, string> properties)
        {
            foreach (KeyValuePair<string, string> property in properties)
            {
                AddProperty(property.Key, property.Value);
            }
        }

        /// <summary>
        /// True if the property is set or has a default value.
        /// </summary>
        public bool Contains(string name)
        {
            return m_Properties.ContainsKey(name) || m_DefaultProperties.ContainsKey(name);
        }

        /// <summary>
        /// Removes the property and its default value.
        /// </summary>
        public void DeleteProperty(string name)
        {
            m_Properties.Remove(name);
            m_DefaultProperties.Remove(name);
        }

        /// <summary>
        /// The value of the property, else its default value, else null.
        /// </summary>
        public string GetProperty(string name)
        {
            string value;
            if (m_Properties.TryGetValue(name, out value) || m_DefaultProperties.TryGetValue(name, out value))
            {
                return value;
            }
            return null;
        }

        /// <summary>
        /// Writes the properties one a line as name=value, each value escaped as the other saved
        /// strings are (Parser.EscapeSaveString), so that no line is empty and each value stays on
        /// its line.
        /// </summary>
        public static string PropertiesToString(IDictionary<string, string> properties)
        {
            StringBuilder builder = new StringBuilder();
            foreach (KeyValuePair<string, string> property in properties)
            {
                builder.Append(property.Key).Append('=').Append(Parser.EscapeSaveString(property.Value)).Append("\r\n");
            }
            return builder.ToString();
        }

        /// <summary>
        /// Reads properties written by PropertiesToString. Returns false, with no properties, if a
        /// line is not of the form name=value or a value is not escaped as written.
        /// </summary>
        public static bool PropertiesFromString(string text, out IDictionary<string, string> properties)
        {
            properties = null;
            Dictionary<string, string> result = new Dictionary<string, string>(StringComparer.Ordinal);
            using (StringReader reader = new StringReader(text ?? String.Empty))
            {
                for (string line = reader.ReadLine(); line != null; line = reader.ReadLine())
                {
                    if (line.Length == 0)
                    {
                        continue;
                    }
                    int separator = line.IndexOf('=');
                    if (separator <= 0)
                    {
                        return false;
                    }
                    try
                    {
                        result[line.Substring(0, separator)] = Parser.UnescapeSaveString(line.Substring(separator + 1));
                    }
                    catch (FormatException)
                    {
                        return false;
                    }
                }
            }
            properties = result;
            return true;
        }
        #endregion
    }
}
