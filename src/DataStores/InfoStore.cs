/*
 * Holds name/value info pairs for the bootstrapper and converts them between rows of the
 * CT_BS_Info custom table in an MSI file, an in-memory dictionary and a line-based text form. The
 * connector constructor has the MSI connector query that table and call ReadRowStaticS once per
 * row, which adds each pair to Info. The two static methods are inverses: InfoListToString writes
 * one line per entry and passes the text through Helpers.Compact, and InfoListFromString runs
 * Helpers.Expand before parsing the lines back. Failures set ErrorState.PreMsiErrorLevel_3 to -100
 * before being logged.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;

using torneTec.SetupGen.Helpers.Logging;
using torneTec.SetupGen.Helpers.MsInstallerInterface;
using torneTec.SetupGen.Bootstrapper.ErrorStates;
using torneTec.SetupGen.Helpers;
using torneTec.SetupGen.Helpers.MsiFileAccess;
using torneTec.SetupGen.Helpers.Parser;

namespace torneTec.SetupGen.Bootstrapper.DataStores
{
    internal class InfoStore
    {
        #region Info list
        /// <summary>
        /// Exposed as an interface, but the setter casts to Dictionary, so assigning any other
        /// IDictionary implementation throws InvalidCastException, while null is stored as is.
        /// </summary>
        public System.Collections.Generic.IDictionary<string, string> Info 
        {
            get
            {
                return this.m_Info;
            }
            internal set 
            {
                this.m_Info = (System.Collections.Generic.Dictionary<string, string>)value;
            }
        }
        private Dictionary<string, string> m_Info = new Dictionary<string, string>();   // info list
        #endregion

        #region Constructor and Destructor

        internal InfoStore(MsInstallerConnector cnMsiDB)
        {
            // The check runs before the trace below, which dereferences the connector.
            if (cnMsiDB == null)
            {
                throw new ArgumentNullException("msiDB", "msiDB must not be null.");
            }

            Log.Logger.Trace("Collecting info properties from custom table CT_BS_Info of MSI file \"{0}\".", cnMsiDB.MsiFile.FullName);

            // set parameters
            try
            {
                // ReadTable calls this delegate for each returned row; any exception from it,
                // including a duplicate name from Dictionary.Add, is caught below and rethrown as
                // MsiAccessException with the original as inner exception.
                MsInstallerConnector.ReadRow readRow = new MsInstallerConnector.ReadRow(this.ReadRowStaticS);
                cnMsiDB.ReadTable(MsiContainerConstants.BSInfoCustomTableFormat, "SELECT * FROM `CT_BS_Info`", null, readRow);
            }
            catch (System.Exception ex)
            {
                ErrorState.PreMsiErrorLevel_3 = -100;
                Log.Logger.Error("Could not get the info properties from MSI file \"{0}\".", cnMsiDB.MsiFile.FullName);
                throw new MsiAccessException(string.Format("Could not get the info properties from MSI file \"{0}\".", cnMsiDB.MsiFile.FullName), ex);
            }
            Log.Logger.Trace("Finished collecting info properties");
        }

        internal InfoStore() {}
        
        #endregion

        #region Low-level (de)serialization
        /// <summary>
        /// Entries are written in the dictionary's enumeration order: key Lang with value de
        /// becomes the line &lt;Lang&gt;&lt;X&gt;, where X is EscapeSaveString of de. Keys are not
        /// escaped, so the text only parses back if no key is empty or contains '&gt;'. Any failure
        /// surfaces as InvalidOperationException without the inner exception.
        /// </summary>
        internal static string InfoListToString(System.Collections.Generic.IDictionary<string, string> infoList)
        {
            Log.Logger.Trace("Saving info list to string.");
            StringBuilder sb = new StringBuilder();
            try
            {
                foreach (KeyValuePair<string, string> info in infoList)
                {
                    sb.Append("<");
                    sb.Append(info.Key);
                    sb.Append("><");
                    sb.Append(Parser.EscapeSaveString(info.Value));
                    sb.AppendLine(">");
                }
            }
            catch (System.Exception ex)
            {
                ErrorState.PreMsiErrorLevel_3 = -100;
                Log.Logger.Error("Can't save the info list: exception \"{0}\".", ex);
                throw new System.InvalidOperationException("Can't save the info list");
            }
            Log.Logger.Trace("Finished saving info list to string.");
            return Helpers.Compact(sb.ToString());
        }

        /// <summary>
        /// Returns true with the parsed pairs, or false with an empty dictionary; infoList is never
        /// null on return. Reading stops at the end of the text or at the first empty line, so
        /// lines after a blank one are ignored.
        /// </summary>
        internal static bool InfoListFromString(string infoListString, out System.Collections.Generic.IDictionary<string, string> infoList)
        {
            Log.Logger.Trace("Loading info list from string.");
            infoList = new System.Collections.Generic.Dictionary<string, string>();

            bool returnStatus = true;

            try
            {
                using (TextReader r = new StringReader(Helpers.Expand(infoListString)))
                {
                    string line = r.ReadLine();

                    while ((line != null) && (line.Length > 0) && (returnStatus != false))
                    {
                        // The name must be one or more characters other than '>', the value may be
                        // empty; for <A><1> the name is A and the raw value 1. The pattern is not
                        // anchored, so text around the first match on a line is ignored.
                        Match lineMatch = Regex.Match(line, "<(?<" + "Name" + ">[^>]+)><(?<" + "Value" + ">[^>]*)>");

                        if (lineMatch.Success)
                        {
                            string name = lineMatch.Groups["Name"].Captures[0].ToString();
                            string val = Parser.UnescapeSaveString(lineMatch.Groups["Value"].Captures[0].ToString());

                            // On a repeated name the first value wins and the repeat is only
                            // logged at debug level.
                            if (!infoList.ContainsKey(name))
                            {
                                infoList.Add(name, val);
                            }
                            else
                            {
                                string message = string.Format("Duplicate info {0} defined in bootstrapper.data.", name);
                                Log.Logger.Debug(message);
                            }
                        }
                        else
                        {
                            // One malformed line discards everything read so far, so callers never
                            // get a partial list.
                            ErrorState.PreMsiErrorLevel_3 = -100;
                            Log.Logger.Error("Error parsing info list line: \"{0}\".", line);

                            returnStatus = false;
                            infoList.Clear();
                            break;
                        }
                        line = r.ReadLine();
                    }
                }
            }
            catch (System.Exception ex)
            {
                Log.Logger.Fatal("Can't reconstruct info list. Exception: \"{0}\".", ex.Message);
                returnStatus = false;
                infoList.Clear();
            }
            Log.Logger.Trace("Finished loading info list from string.");
            return returnStatus;
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Column 1 is the name and column 2 the value, as Windows Installer record fields are
        /// 1-based.
        /// </summary>
        private bool ReadRowStaticS(WindowsInstaller.Record rowRecord)
        {
            string infoName = rowRecord.get_StringData(1);
            string infoValue = rowRecord.get_StringData(2);

            Info.Add(infoName, infoValue);
            Log.Logger.Trace("  name: \"{0}\" value: \"{1}\"", infoName, infoValue);
            return true;
        }
        #endregion
    }
}
