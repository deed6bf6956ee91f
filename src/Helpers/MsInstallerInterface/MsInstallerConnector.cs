using System;
using System.IO;

namespace torneTec.SetupGen.Helpers.MsInstallerInterface
{
    /// <summary>
    /// An opened Windows Installer database (read only), read table by table.
    /// </summary>
    public class MsInstallerConnector
    {
        /// <summary>
        /// Gets one row of a table; returns false to stop reading.
        /// </summary>
        /// <param name="rowRecord">the row; columns are 1-based</param>
        public delegate bool ReadRow(WindowsInstaller.Record rowRecord);

        private WindowsInstaller.Database m_Database;

        /// <summary>
        /// Opens the database of the MSI file.
        /// </summary>
        /// <exception cref="MsiAccessException">the file is no installer database</exception>
        public MsInstallerConnector(string msiFileName)
        {
            MsiFile = new FileInfo(msiFileName);
            try
            {
                m_Database = new WindowsInstaller.Installer().OpenDatabase(MsiFile.FullName, WindowsInstaller.MsiOpenDatabaseMode.msiOpenDatabaseModeReadOnly);
            }
            catch (Exception ex)
            {
                throw new MsiAccessException(string.Format("Can't open the MSI file \"{0}\".", MsiFile.FullName), ex);
            }
        }

        /// <summary>
        /// The MSI file.
        /// </summary>
        public FileInfo MsiFile { get; private set; }

        /// <summary>
        /// Runs the query on the table of <paramref name="tableDefinition"/> and hands every row to
        /// <paramref name="readRow"/> until it returns false.
        /// </summary>
        /// <param name="tableDefinition">the table and the columns each row must have</param>
        /// <param name="sqlQuery">the query (installer SQL)</param>
        /// <param name="queryParameters">the values of the '?' markers of the query, or null</param>
        /// <param name="readRow">gets the rows</param>
        /// <exception cref="MsiTableNotFoundException">the database has no such table</exception>
        /// <exception cref="MsiAccessException">the query failed or a row has too few columns</exception>
        public void ReadTable(MsInstallerDbTableDefinition tableDefinition, string sqlQuery, WindowsInstaller.Record queryParameters, ReadRow readRow)
        {
            if (m_Database == null)
            {
                throw new ObjectDisposedException(GetType().FullName);
            }
            if (m_Database.get_TablePersistent(tableDefinition.TableName) != WindowsInstaller.MsiEvaluateCondition.msiEvaluateConditionTrue)
            {
                throw new MsiTableNotFoundException(string.Format("There is no table \"{0}\" in the MSI file \"{1}\".", tableDefinition.TableName, MsiFile.FullName));
            }

            WindowsInstaller.View view;
            try
            {
                view = m_Database.OpenView(sqlQuery);
                view.Execute(queryParameters);
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                throw new MsiAccessException(string.Format("Query \"{0}\" failed on the MSI file \"{1}\".", sqlQuery, MsiFile.FullName), ex);
            }
            try
            {
                for (WindowsInstaller.Record record = view.Fetch(); record != null; record = view.Fetch())
                {
                    if (record.FieldCount < tableDefinition.ColumnNames.Count)
                    {
                        throw new MsiAccessException(string.Format("Table \"{0}\" in the MSI file \"{1}\" has {2} columns, {3} expected.",
                            tableDefinition.TableName, MsiFile.FullName, record.FieldCount, tableDefinition.ColumnNames.Count));
                    }
                    if (!readRow(record))
                    {
                        break;
                    }
                }
            }
            finally
            {
                view.Close();
            }
        }

        /// <summary>
        /// Closes the database.
        /// </summary>
        public void Close()
        {
            if (m_Database != null)
            {
                m_Database.Dispose();
                m_Database = null;
            }
        }
    }
}
