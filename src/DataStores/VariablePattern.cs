/*
 * Expands bracketed placeholders in setup strings and evaluates simple conditions built from them.
 * ReplaceVariables repeatedly finds the leftmost token without nested brackets and passes its
 * optional one-character type and its name to Replace. Replace dispatches to a resolver for
 * properties, feature states, environment variables, registry entries or files, and
 * ReplaceVariables splices the answer back in before searching again. Resolved text that itself
 * contains tokens is expanded recursively. EvaluateCondition splits a condition on "&&", expands
 * each side with ReplaceVariables and combines the comparisons. Resolver failures are logged and
 * recorded by writing fixed negative values into ErrorState.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using torneTec.SetupGen.Bootstrapper.ErrorStates;
using torneTec.SetupGen.Helpers.Logging;
namespace torneTec.SetupGen.Bootstrapper.DataStores
{
    ///<summary>
    /// Class that provides functionality for various information types:
    /// Variables,
    /// Features,
    /// Cf.
    ///</summary>

    public static class  VariablePattern
    {
        ///<summary>
        ///ReplaceVariables allows for substitution of pattens inside input string.
        ///It is possible to chain such patterns:
        ///like: "TargetFolder[%&DS_HIL[&DsHIL]DS_HIL_DEV[?DsHIL]][?DsHIL]DS_DEV_ENV[?base_snsv]"
        ///[&DS_BASE:"DS_BASE" is substituted with "&" feature info for the feature;ds_HIL_DEV":"&DsHIL]
        ///[?DS_HIL:"DS_HIL" is substituted with "?" feature info for the feature "DS_HIL"]
        ///</summary>

        public static string ReplaceVariables(string source) 
        {
            // Null and empty input both return an empty string, never null.
            if (string.IsNullOrEmpty(source))
            {
                return string.Empty;
            }
            // Working copy of the text; each successful pass rebuilds it from prefix, replacement
            // and postfix, so later passes see earlier substitutions.
            StringBuilder result = new StringBuilder(source);
            bool changedSomething;
            do
            {
                changedSomething = false;
                // Because Postfix swallows the rest of the text, each pass yields at most one
                // match. The lazy Prefix and the bracket-free pattern select the leftmost token
                // without nested brackets. For example, "X[%A[B]]" first resolves "[B]" (say to
                // "PATH"), giving "X[%APATH]", and the next pass reads environment variable APATH.
                // Singleline lets tokens span line breaks.
                foreach (Match m in Regex.Matches(result.ToString(), @"(?<Prefix>.*?)\[(?<ReplType>[%&?$#]?)(?<ReplPattern>[^\]\[]+)\](?<Postfix>.*)", RegexOptions.Singleline))
                {
                    changedSomething = true;
                    string prefix = m.Groups["Prefix"].Captures[0].ToString();
                    // ReplType always has a capture, which is empty when no type character
                    // precedes the name; Replace treats that as a property lookup.
                    string replacementType = m.Groups["ReplType"].Captures[0].ToString();
                    string replacementPattern = m.Groups["ReplPattern"].Captures[0].ToString();
                    string postfix = m.Groups["Postfix"].Captures[0].ToString();

                    string replacementString;

                    try
                    {
                        replacementString = Replace(replacementType, replacementPattern);
                    }
                    catch (Exception ex)
                    {
                        // A failing resolver is not swallowed: the GUI/MSI error level is set to a
                        // fixed value and the exception propagates to the caller of
                        // ReplaceVariables or EvaluateCondition.
                        ErrorState.GuiMsiErrorLevel_6 = -100000;
                        Log.Logger.Error("Variable replace: can't replace pattern \"{0}\" of type \"{1}\", exception: \"{2}\"", replacementPattern, replacementType, ex.Message);
                        throw;
                    }
                    // If the replacement still contains the whole current string or its own
                    // bracket pattern, substituting would grow it forever; the loop stops for
                    // this match instead.
                    if (replacementString.Contains(result.ToString()) || replacementString.Contains("[" + replacementType + replacementPattern + "]"))
                    {
                        // Clearing the flag ends the outer loop after this pass, so any tokens
                        // still left in the text are returned unexpanded.
                        changedSomething = false;
                    }
                    else
                    {
                        // Setting Length to 0 empties the builder before the three pieces are
                        // appended, so the whole text is replaced rather than edited in place.
                        result.Length = 0;
                        result.Append(prefix);
                        result.Append(replacementString);
                        result.Append(postfix);
                    }
                }
            } while (true == changedSomething);
            Log.Logger.Trace("Replaced variables in string \"{0}\", result: \"{1}\"", source, result.ToString());
            return result.ToString();
        }

        /// <summary>
        /// Resolves one token's type character and name to text, then expands any tokens inside
        /// that text.
        /// </summary>
        private static string Replace(string typeStr, string pattern)
        {
            // The regex in ReplaceVariables captures at most one type character; a longer type
            // string throws here.
            if (1 < typeStr.Length)
            {
                throw new ArgumentException(string.Format("type (\"{0}\") must not be longer than one character.", typeStr), "type");
            }
            if (null == pattern)
            {
                throw new ArgumentNullException("pattern", "pattern must not be null.");
            }
            if (0 == pattern.Length)
            {
                return string.Empty;
            }
            // '\0' stands for no type character and selects the property lookup below.
            char type = '\0';
            if (1 == typeStr.Length)
            {
                type = typeStr[0];
            }
            string result;
            // No type reads a property, '&' gives a 0 to 3 install/selection code, '?' gives 1 or
            // 0 for a changed selection, '%' reads an environment variable, and '$' and '#' give
            // "1" or "0" for the existence of a registry entry or file.
            switch (type)
            {
                case '\0':
                    result = ReplaceProperty(pattern);
                    break;
                case '&':
                    result = ReplaceFeatureInstallState(pattern);
                    break;
                case '?':
                    result = ReplaceFeatureInstallStateChanged(pattern);
                    break;
                case '%':
                    result = ReplaceEnvironmentVariable(pattern);
                    break;
                case '$':
                    result = ReplaceRegistryKey(pattern);
                    break;
                case '#':
                    result = ReplaceFolderOrFile(pattern);
                    break;
                default:
                    Log.Logger.Warn("Variable replace: ignoring unknown type \"{0}\".", type);
                    result = string.Empty;
                    break;
            }
            string tmpTypeStr = (true == typeStr.Equals('\0'.ToString()) ? string.Empty : typeStr);
            // Rebuilds the token as it appeared in the input: type "%" with pattern "TEMP" gives
            // "[%TEMP]".
            string tmp = "[" + tmpTypeStr + pattern + "]";
            // If property FOO resolves to "a[FOO]", the text is returned as is, and
            // ReplaceVariables then halts on the self-reference. If FOO resolves to "[BAR]", it is
            // expanded further into BAR's value.
            bool match = result.Contains(tmp) || result.Equals(pattern); // if pattern is replaced because its "non existing",
            // don't try to replace anything inside the result.
            if (false == match) 
            {
                // A full recursive pass, so a property whose value is "[OTHER]\bin" yields OTHER's
                // value followed by \bin before it is spliced back.
                result = ReplaceVariables(result);
            }
            return result;
        }


        private static string ReplaceProperty(string propertyName)
        {
            // A missing property comes back as null and becomes an empty string, so unknown names
            // vanish from the text.
            string result = Globals.Properties.GetProperty(propertyName);
            if (null == result)
            {
                return string.Empty;
            }
            return result;
        }
        /// <summary>
        /// Conditions typically compare this code: "[&amp;Feat] == 1" holds only for a feature
        /// about to be added. An unknown feature yields an empty string, which EvaluateCondition
        /// counts as false.
        /// </summary>
        public static string ReplaceFeatureInstallState(string featureName)
        {
            string result = string.Empty;

            Feature currentFeature = Globals.Features.GetFeature(featureName);

            if (null != currentFeature)
            {
                if (false == currentFeature.OldInstallationState && false == currentFeature.NewSelectionState)
                {
                    // not installed -> not selected, no difference
                    // value == 0
                    result = "0";
                }
                else if (false == currentFeature.OldInstallationState && true == currentFeature.NewSelectionState)
                {
                    // not installed -> selected, to be added
                    // value == 1
                    result = "1";
                }
                else if (true == currentFeature.OldInstallationState && true == currentFeature.NewSelectionState)
                {
                    // installed -> selected, no difference
                    // value == 2
                    result = "2";
                }
                else if (true == currentFeature.OldInstallationState && false == currentFeature.NewSelectionState)
                {
                    // installed -> not selected, to be removed
                    result = "3";
                }

                Log.Logger.Trace("Feature selection difference for: \"{0}\" is: \"{1}\"", currentFeature.Package.Name, result);
            }
            else
            {
                // features that are not offered at all resolve to ''
                result = string.Empty;
            }
            return result;
        }
        private static string ReplaceFeatureInstallStateChanged(string featureName)
        {
            string result;
            Feature currentFeature = Globals.Features.GetFeature(featureName);
            if (null != currentFeature)
            {
                // Yields "1" when the planned install state differs from the initial or twin
                // selection, so "[?Feat]" tells whether the selection changed. An unknown feature
                // gives an empty string.
                if (currentFeature.ToBeInstalled != currentFeature.InitialSelectedOrTwinSelectedState)
                {
                    result = "1";
                }
                else
                {
                    result = "0";
                }

            }
            else
            {
                result = string.Empty;
            }
            return result;
        }


        private static string ReplaceEnvironmentVariable(string environmentVariableName)
        {
            string result = string.Empty;
            // machine values take precedence over process values
            IDictionary systemEnvironment = Environment.GetEnvironmentVariables(EnvironmentVariableTarget.Machine);
            IDictionary processEnvironment= Environment.GetEnvironmentVariables(EnvironmentVariableTarget.Process);

            // Names match case-insensitively through ToUpper, so "path" finds "Path". A matching
            // entry with a null value becomes an empty string.
            foreach (System.Collections.DictionaryEntry varEntry in processEnvironment)
            {
                string key = (string)varEntry.Key;

                if (key.ToUpper() == environmentVariableName.ToUpper())
                {
                    result = (string)varEntry.Value;
                    if (null != result)
                    {
                        break;
                    }
                    else
                    {
                        result = string.Empty;
                        break;
                    }
                }
            }

            // The machine scan runs second and overwrites any process value, which gives machine
            // values their precedence. A name absent from both yields an empty string.
            foreach (System.Collections.DictionaryEntry varEntry in systemEnvironment)
            {
                string key = (string)varEntry.Key;

                if (key.ToUpper() == environmentVariableName.ToUpper())
                {
                    result = (string)varEntry.Value;
                    if (null != result)
                    {
                        break;
                    }
                    else
                    {
                        result = string.Empty;
                        break;
                    }
                }
            }

            return result;
        }
        
        /// <summary>
        /// Returns "1" when the named registry value exists, or, with a trailing backslash, when
        /// the key exists. It returns "0" otherwise, including for unknown hives and access errors.
        /// </summary>
        private static string ReplaceRegistryKey(string registryKeyName)
        {
            // registry key example:HKLM\SYSTEM\ControlSet001\Services\LogisVol\Parameters\Partition0
            Microsoft.Win32.RegistryKey rootKey = null;
            // Only the prefixes HKCU\, HKLM\ and HKCR\, written in upper case, are recognised;
            // anything else counts as missing and sets the execute error level.
            if (registryKeyName.StartsWith("HKCU\\"))
            {
                rootKey = Microsoft.Win32.Registry.CurrentUser;
            }
            else if (registryKeyName.StartsWith("HKLM\\"))
            {
                rootKey = Microsoft.Win32.Registry.LocalMachine;

            }
            else if (registryKeyName.StartsWith("HKCR\\"))
            {
                rootKey = Microsoft.Win32.Registry.ClassesRoot;
            }
            else
            {
                ErrorState.ExecuteErrorLevel_4 = -1000;
                Log.Logger.Error("Can't check registry key for existence: unknown registry base \"{0}\". Assuming the key does not exist.", registryKeyName);
                return "0";
            }
            // All three prefixes are five characters long, so this strips the hive name and its
            // backslash.
            string pathToValue = registryKeyName.Substring(5, registryKeyName.Length - 5);
            // pathToValue: SYSTEM\ControlSet001\Services\LogisVol\Parameters\Partition0
            // pathToValue can end in ""\"

            string tmpVarName;

            // The last segment names a value, not a subkey. "HKLM\SOFTWARE\Foo\Bar" checks for
            // value Bar in SOFTWARE\Foo, while "HKLM\SOFTWARE\Foo\" only checks that the key
            // exists.
            if (pathToValue.EndsWith(@"\"))
            {
                tmpVarName = string.Empty;
            }
            else
            {
                int lastSeparator = pathToValue.LastIndexOf(@"\");
                if (-1 == lastSeparator)
                {
                    //precondition not met. set:
                    tmpVarName = pathToValue;
                    pathToValue = String.Empty;
                }
                else if (0 == lastSeparator)
                {
                    // A separator at position 0 comes from a doubled backslash after the hive, as
                    // in "HKLM\\Name"; it is logged and the name is looked up under the hive
                    // itself.
                    ErrorState.ExecuteErrorLevel_4 = -1000;
                    Log.Logger.Error("Ignoring double \"\\\" in regKey: {0}.", registryKeyName);

                    // -> ignore, remove '\' from start of pathToValue:
                    tmpVarName = pathToValue.Substring(1);
                    pathToValue = String.Empty;
                }
                else
                {
                    tmpVarName = pathToValue.Substring(lastSeparator + 1);
                    pathToValue = pathToValue.Substring(0, lastSeparator);
                }
            }
            Microsoft.Win32.RegistryKey regKey = null;
            string result = "0";
            try
            {
                if (0 != pathToValue.Length)
                {
                    // OpenSubKey opens read-only and returns null for a missing key, which leaves
                    // the result at "0".
                    regKey = rootKey.OpenSubKey(pathToValue);
                }
                else
                {
                    regKey = rootKey;
                }
                if (null != regKey)
                {
                    if (0 != tmpVarName.Length)
                    {
                        // Value names are compared with ==, so the match is case-sensitive.
                        foreach (String valueName in regKey.GetValueNames())
                        {
                            if (valueName == tmpVarName)
                            {
                                result = "1";
                            }
                        }
                    }
                    else
                    {
                        // VariableValue == null -> only the key exists, not a variable in it: -> result = 1;
                        result = "1";
                    }
                }
            }
            catch (Exception ex)
            {   // Unfortunately, registry access can fail for all kinds of reasons, but there is no documented list of exceptions that are
                // thrown. 
                ErrorState.ExecuteErrorLevel_4 = -1000;
                // rootKey is set at this point because the unknown-hive case returned earlier.
                Log.Logger.Error("Can't check registry key for existence: error accessing registry at \"{0}\\{1}\\{2}\", exception: \"{3}\". Assuming the key does not exist.", rootKey.Name, pathToValue, tmpVarName, ex.Message);
                Log.Logger.Error("Stack trace: {0}", Log.FullStackTrace(ex));
            }
            return result;
        }

        /// <summary>
        /// Returns "1" when the file exists, or, with a trailing backslash, when the folder exists;
        /// it returns "0" otherwise or on error.
        /// </summary>
        private static string ReplaceFolderOrFile(string folderOrFileName)
        {
            string folderPath;
            string fileName;

            // Same split as for registry entries: "C:\Tools\a.exe" checks for a.exe in C:\Tools,
            // and "C:\Tools\" checks only the folder.
            if(folderOrFileName.EndsWith(@"\"))
            {
                folderPath = folderOrFileName.Substring(0, folderOrFileName.Length-1);
                fileName = String.Empty;
            }
            else
            {
                int lastSeparator = folderOrFileName.LastIndexOf(@"\");
                if (-1 == lastSeparator)
                {
                    // A bare name is looked up in the current working directory.
                    folderPath = ".";
                    fileName = folderOrFileName;
                }
                else if (0 == lastSeparator)
                {
                    // A single leading backslash refers to the root of the current drive.
                    folderPath = @"\";
                    fileName = folderOrFileName.Substring(1);
                }
                else
                {
                    folderPath = folderOrFileName.Substring(0, lastSeparator);
                    fileName = folderOrFileName.Substring(lastSeparator + 1);
                }
            }

            string result = "0";
            try
            {
                DirectoryInfo folderDir = new DirectoryInfo(folderPath);
                if (null != folderDir && true == folderDir.Exists)
                {
                    if (0 != fileName.Length)
                    {
                        // GetFiles lists files only, and names are compared case-sensitively. A
                        // folder name without a trailing backslash, or a differently cased file
                        // name, therefore yields "0".
                        foreach (FileInfo file in folderDir.GetFiles())
                        {
                            if (file.Name == fileName)
                            {
                                result = "1";
                                break;
                            }
                        }
                    }
                    else
                    {
                        result = "1";
                    }
                }
            }
            catch (Exception ex)
            {
                // Access errors count as not existing and also set the execute error level.
                ErrorState.ExecuteErrorLevel_4 = -1000;
                Log.Logger.Error("Can't get information about file/directory \"{0}\\{1}\", exception: \"{2}\". Assuming the file/directory does not exist.", folderPath, fileName, ex.Message);
                Log.Logger.Error("Stack trace: {0}", Log.FullStackTrace(ex));
            }
            return result;
        }

        /// <summary>
        /// Evaluate a complex condition
        /// conditions are seperated with "&&" operator
        /// </summary>
        public static bool EvaluateCondition(string condition)
        {
            Log.Logger.Trace("Evaluate condition: \"{0}\"", condition);
            // A null or empty condition counts as unconditional. A whitespace-only condition
            // passes this check, ends up as an empty part and evaluates to false.
            if (null == condition || string.Empty == condition)
            {
                return true; 
            }

            IList<string> partialConditions = new List<string>();

            bool splitSucceeded;
            string tmpCondition; // string containting the not yet parsed part of the condition.
            string parsedPart; // string containting the parsed part of the condition.
            string rest = condition;
            int idx;
            do
            {
                splitSucceeded = false;
                parsedPart = string.Empty;
                // Splits on every "&&" with no precedence, parentheses or OR; the single "&" in
                // tokens such as "[&Feat]" is left alone. "A && B && C" gives the parts "A", "B"
                // and "C".
                idx = rest.IndexOf("&&");
                if (-1 != idx)
                {
                    splitSucceeded = true;
                    parsedPart = rest.Substring(0, idx).Trim();
                    rest = rest.Substring(idx + 2, rest.Length - (idx + 2)).Trim();
                    partialConditions.Add(parsedPart);

                }
            } while (true == splitSucceeded);
            tmpCondition = rest.Trim();
            // The remainder is always added, so a trailing "&&" adds an empty part, which makes
            // the whole condition false.
            partialConditions.Add(tmpCondition);

            bool result = true; // all to be evaluated parts must hold the condition for the whole condition to evaluate to true
            string lhs; // left hand side
            string rhs; // right hand side

            // Every part is expanded even after an earlier one failed, so resolver side effects
            // such as logging and error levels occur for all of them.
            foreach (string cond in partialConditions)
            {
                lhs = string.Empty;
                rhs = string.Empty;
                // locate the == operator
                int idxEq = cond.IndexOf("==");
                int idxNeq = cond.IndexOf("!=");
                // When a part contains both operators, "==" wins regardless of position. Both
                // sides are trimmed, expanded and compared as ordinal, case-sensitive strings, so
                // "[&DsHIL] == 1" holds when the feature is about to be added.
                if (-1 != idxEq)
                {
                    lhs = cond.Substring(0, idxEq).Trim();
                    rhs = cond.Substring(idxEq + 2, cond.Length - (idxEq + 2)).Trim();
                    lhs = ReplaceVariables(lhs);
                    rhs = ReplaceVariables(rhs);
                    result = result && (lhs == rhs);
                }
                else if (-1 != idxNeq)
                {
                    lhs = cond.Substring(0, idxNeq).Trim();
                    rhs = cond.Substring(idxNeq + 2, cond.Length - (idxNeq + 2)).Trim();
                    lhs = ReplaceVariables(lhs);
                    rhs = ReplaceVariables(rhs);
                    result = result && (lhs != rhs);
                }
                else 
                {
                    // A part without an operator is a truth test on its expanded value; any value
                    // other than empty or "0", including "false", leaves the result true.
                    lhs = cond;
                    lhs = ReplaceVariables(lhs).Trim();
                    // an empty result or "0" counts as false
                    if (String.Empty == lhs || "0" == lhs)
                    {
                        result = false;
                    }
                }
                
            }

            Log.Logger.Trace("Evaluated condition: \"{0}\", result: \"{1}\"", condition, result);
            return result;
        }
    }

}
