using System.Collections.Generic;

namespace torneTec.SetupGen.Helpers.MsInstallerInterface
{
    /// <summary>
    /// The format of a table in a Windows Installer database: its name and its columns in order.
    /// </summary>
    public class MsInstallerDbTableDefinition
    {
        /// <summary>
        /// Creates the format of the table <paramref name="tableName"/>.
        /// </summary>
        public MsInstallerDbTableDefinition(string tableName, params string[] columnNames)
        {
            TableName = tableName;
            ColumnNames = new List<string>(columnNames).AsReadOnly();
        }

        /// <summary>
        /// The name of the table.
        /// </summary>
        public string TableName { get; private set; }

        /// <summary>
        /// The names of the columns (column 1 first).
        /// </summary>
        public IList<string> ColumnNames { get; private set; }
    }
}
