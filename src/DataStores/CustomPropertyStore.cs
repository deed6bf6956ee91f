using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;

using torneTec.SetupGen.Helpers.Logging;
using torneTec.SetupGen.Helpers.MsInstallerInterface;
using torneTec.SetupGen.Helpers.MsiFileAccess;
using torneTec.SetupGen.Helpers.Parser;
using WindowsInstaller;

namespace torneTec.SetupGen.Bootstrapper.DataStores
{
   /// <summary>
   /// Holds name/value pairs from the CT_Custom_Properties table of an MSI file, or an empty set
   /// when built with the parameterless constructor and filled through Info.
   /// </summary>
   internal class CustomPropertyStore
   {

      /// <summary>
      /// The loaded Custom properties.
      /// </summary>
      public IDictionary<string, string> Info
      {
         get { return m_Info; }
         // The cast throws InvalidCastException unless the assigned object is a Dictionary<string,
         // string>, so any other IDictionary implementation is rejected at assignment.
         internal set { m_Info = (Dictionary<string, string>)value; }
      }
      private Dictionary<string, string> m_Info = new Dictionary<string, string>();


      /// <summary>
      /// Initializes a new instance of the CustomPropertyStore class.
      /// </summary>
      /// <param name="cnMsiDB">Represents a database in a Windows Installer container.</param>
      internal CustomPropertyStore(MsInstallerConnector cnMsiDB)
      {
         if (cnMsiDB == null)
         {
            // The reported parameter name differs from the actual parameter name cnMsiDB.
            throw new ArgumentNullException("msiDB", "msiDB must not be null.");
         }

         // COLLECT INFO PROPERTIES
         Log.Logger.Trace("Collecting info properties from custom table CT_Custom_Properties of MSI file \"{0}\".", cnMsiDB.MsiFile.FullName);

         // Any failure while reading, including one raised inside the row callback, sets
         // PreMsiErrorLevel_3 to -100 and is rethrown as MsiAccessException with the original as
         // inner exception.
         try
         {
       // FEATURE MSID BEGIN
         cnMsiDB.ReadTable(MsiContainerConstants.CustomPropertyTableFormat, 
                           "SELECT * FROM `CT_Custom_Properties`",
                           null,
                           delegate(WindowsInstaller.Record rowRecord)
                           {
                              // NAME, VALUE
                              string name = rowRecord.get_StringData (MsiContainerConstants.PkgSetupGenMsidCustomPropertiesCol_Name);
                              string value = rowRecord.get_StringData(MsiContainerConstants.PkgSetupGenMsidCustomPropertiesCol_Value);

                              // Dictionary.Add throws on a duplicate name, and the catch below
                              // then turns that into MsiAccessException, so table names must be
                              // unique.
                              Info.Add(name, value);
                              Log.Logger.Trace("  name: \"{0}\" value: \"{1}\"", name, value);

                              // CALLBACK SUCCESSFUL RETURN
                              return true;
                           });
         }
   // FEATURE MSID END
         catch (Exception caught)
         {
            // Mark a fatal error during Bootstrapper MSI table read in Pre-MSI process.
            ErrorStates.ErrorState.PreMsiErrorLevel_3 = -100;
            string exceptionMessage = string.Format("Could not get the cutom properties from MSI file \"{0}\".", cnMsiDB.MsiFile.FullName);
            Log.Logger.Error("Could not get the cutom properties from MSI file \"{0}\".", cnMsiDB.MsiFile.FullName);
            throw new MsiAccessException(exceptionMessage, caught);
         }

         Log.Logger.Trace("Finished collecting custom properties");
      }

      /// <summary>
      /// Initializes a new instance of the CustomPropertyStore class.
      /// </summary>
      internal CustomPropertyStore()
      {}

      /// <summary>
      /// Save an info list to a string.
      /// </summary>
      /// <param name="infoList">The info list to be saved.</param>
      internal static string InfoListToString(IDictionary<string, string> infoList)
      {
         Log.Logger.Trace("Saving info list to string.");

         StringBuilder infoListsAsText = new StringBuilder();

         // Each pair becomes one line "<Name><Value>"; only the value is escaped, so a name
         // containing '>' or a line break would not read back.
         try
         {
            foreach (KeyValuePair<string, string> currentInfo in infoList)
            {
               infoListsAsText.Append("<");
               infoListsAsText.Append(currentInfo.Key);
               infoListsAsText.Append("><");
               infoListsAsText.Append(Parser.EscapeSaveString(currentInfo.Value));
               infoListsAsText.AppendLine(">");
            }
         }
         catch (Exception caught)
         {
            // Mark a fatal error in Pre-MSI process.
            ErrorStates.ErrorState.PreMsiErrorLevel_3 = -100;
            Log.Logger.Error("Can't save the info list: exception \"{0}\".", caught);
            throw new InvalidOperationException("Can't save the info list");
         }

         Log.Logger.Trace("Finished saving info list to string.");

         // The text is passed through Compact; InfoListFromString calls Expand before parsing, so
         // both sides must stay paired.
         return Helpers.Compact(infoListsAsText.ToString());
      }

      /// <summary>
      /// Reconstruct an info list from a string.
      /// </summary>
      /// <param name="infoListString">The string an info list to be reconstructed from.</param>
      /// <param name="infoList">The reconstructed info list.</param>
      /// <returns>True if reconstruction was successful else false.</returns>
      internal static bool InfoListFromString(string infoListString, out IDictionary<string, string> infoList)
      {
         Log.Logger.Trace("Loading info list from string.");

         // infoList is always assigned, and on any failure it is returned empty together with
         // false.
         infoList = new Dictionary<string, string>();
         bool returnValue = true;

         try
         {
            using (TextReader tr = new StringReader(Helpers.Expand(infoListString)))
            {
               string line = tr.ReadLine();

               // Reading stops at the first empty line, so pairs after an empty line are ignored
               // without error.
               while ((null != line) && (0 != line.Length) && (false != returnValue))
               {
                  // <Name><Value>
                  Match pairMatch = Regex.Match(line, @"<(?<Name>[^>]+)><(?<Value>[^>]*)>");

                  // One unmatched line ends the whole read, sets PreMsiErrorLevel_3 to -100 and
                  // discards pairs already read.
                  if (true == pairMatch.Success)
                  {
                     string name = pairMatch.Groups["Name"].Captures[0].ToString();
                     string value = Parser.UnescapeSaveString(pairMatch.Groups["Value"].Captures[0].ToString());

                     // A repeated name throws here and is handled by the catch below, which
                     // returns false and an empty list.
                     infoList.Add(name, value);
                  }
                  else
                  {
                     // Mark a fatal error in Pre-MSI process.
                     ErrorStates.ErrorState.PreMsiErrorLevel_3 = -100;
                     Log.Logger.Error("Error parsing info list line: \"{0}\".", line);
                     returnValue = false;
                     infoList.Clear();
                     break;
                  }
                  line = tr.ReadLine();
               }
            }
         }
         catch (Exception caught)
         {
            Log.Logger.Fatal("Can't reconstruct info list. Exception: \"{0}\".", caught.Message);
            returnValue = false;
            infoList.Clear();
         }

         Log.Logger.Trace("Finished loading info list from string.");
         return returnValue;
      }
   }
}
