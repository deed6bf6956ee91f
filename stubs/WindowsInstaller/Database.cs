// Stands in for the Windows Installer service: the Database object of its automation interface.
using System;
using System.Runtime.InteropServices;
using Mono.Data.Sqlite;

namespace WindowsInstaller
{
    /// <summary>
    /// Results of <see cref="Database.get_TablePersistent"/>.
    /// </summary>
    public enum MsiEvaluateCondition
    {
        msiEvaluateConditionFalse = 0,
        msiEvaluateConditionTrue = 1,
        msiEvaluateConditionNone = 2,
        msiEvaluateConditionError = 3
    }

    /// <summary>
    /// An opened package database, read only. Disposing it stands for releasing the COM object.
    /// </summary>
    public class Database : IDisposable
    {
        private SqliteConnection m_Connection;

        internal Database(string path)
        {
            SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder();
            builder.DataSource = path;
            builder.ReadOnly = true;
            m_Connection = new SqliteConnection(builder.ConnectionString);
            try
            {
                m_Connection.Open();
                // Reading the schema fails at once for a file that is no database.
                using (SqliteCommand command = new SqliteCommand("SELECT count(*) FROM sqlite_master", m_Connection))
                {
                    command.ExecuteScalar();
                }
            }
            catch (Exception ex)
            {
                m_Connection.Dispose();
                m_Connection = null;
                throw new COMException(string.Format("OpenDatabase,DatabasePath,OpenMode: \"{0}\" is no installer database: {1}", path, ex.Message), unchecked((int)0x80004005));
            }
        }

        /// <summary>
        /// Whether the table exists (True) or not (None).
        /// </summary>
        public MsiEvaluateCondition get_TablePersistent(string Table)
        {
            using (SqliteCommand command = new SqliteCommand("SELECT count(*) FROM sqlite_master WHERE type = 'table' AND name = ?", Connection))
            {
                command.Parameters.Add(new SqliteParameter { Value = Table });
                return Convert.ToInt64(command.ExecuteScalar()) > 0 ? MsiEvaluateCondition.msiEvaluateConditionTrue : MsiEvaluateCondition.msiEvaluateConditionNone;
            }
        }

        /// <summary>
        /// Prepares a query; identifiers may be quoted with backticks as in installer SQL, values
        /// are given as '?' markers filled by <see cref="View.Execute"/>.
        /// </summary>
        public View OpenView(string Sql)
        {
            return new View(new SqliteCommand(Sql, Connection));
        }

        /// <summary>
        /// Closes the database file.
        /// </summary>
        public void Dispose()
        {
            if (m_Connection != null)
            {
                m_Connection.Dispose();
                m_Connection = null;
            }
        }

        private SqliteConnection Connection
        {
            get
            {
                if (m_Connection == null)
                {
                    throw new ObjectDisposedException("Database");
                }
                return m_Connection;
            }
        }
    }
}
