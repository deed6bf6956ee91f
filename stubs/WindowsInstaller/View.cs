// Stands in for the Windows Installer service: the View object of its automation interface.
using System;
using System.Runtime.InteropServices;
using Mono.Data.Sqlite;

namespace WindowsInstaller
{
    /// <summary>
    /// A prepared query on a package database; rows are fetched one by one.
    /// </summary>
    public class View
    {
        private readonly SqliteCommand m_Command;
        private SqliteDataReader m_Reader;

        internal View(SqliteCommand command)
        {
            m_Command = command;
        }

        /// <summary>
        /// Runs the query; the fields of <paramref name="Params"/> fill its '?' markers in order.
        /// </summary>
        public void Execute(Record Params)
        {
            Close();
            m_Command.Parameters.Clear();
            if (Params != null)
            {
                for (int i = 1; i <= Params.FieldCount; i++)
                {
                    m_Command.Parameters.Add(new SqliteParameter { Value = Params.get_StringData(i) });
                }
            }
            try
            {
                m_Reader = m_Command.ExecuteReader();
            }
            catch (SqliteException ex)
            {
                throw new COMException("View.Execute: " + ex.Message, unchecked((int)0x80004005));
            }
        }

        /// <summary>
        /// The next row, or null after the last one.
        /// </summary>
        public Record Fetch()
        {
            if (m_Reader == null || !m_Reader.Read())
            {
                return null;
            }
            object[] fields = new object[m_Reader.FieldCount];
            m_Reader.GetValues(fields);
            return new RowRecord(fields);
        }

        /// <summary>
        /// Ends the query.
        /// </summary>
        public void Close()
        {
            if (m_Reader != null)
            {
                m_Reader.Dispose();
                m_Reader = null;
            }
        }
    }
}
