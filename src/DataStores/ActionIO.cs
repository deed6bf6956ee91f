/*
 * Parses an action's standard output as a small command language of SetProperty, SetFeature and
 * Error lines. InterpretCommandOutput walks the text line by line and passes each line to
 * InterpretCommandOutputLine, which applies SetProperty to Globals.Properties and reports any
 * Error messages back. Parsing stops at the first line that is not exactly one valid command, and
 * only the lines before it are returned.
 */
namespace torneTec.SetupGen.Bootstrapper.DataStores
{
    using System;
    using System.IO;
    using System.Text;
    using System.Text.RegularExpressions;

    using torneTec.SetupGen.Helpers.Logging;

    public static class ActionIO
    {
        /// <summary>
        /// Interpret the output of a command's standard output.
        /// </summary>
        /// <param name="commandOutput">Output of the command.</param>
        /// <param name="validCommandLines">Lines with valid commands.</param>
        /// <param name="shortError">Short error message parsed from the output.</param>
        /// <param name="longError">Long error message parsed from the output.</param>
        /// <returns>true for success, false on error.</returns>
        public static bool InterpretCommandOutput(string commandOutput, out string validCommandLines, out string shortError, out string longError)
        {
            Log.Logger.Trace("Interpreting bootstrapper action command output:");

            // Null or empty input counts as success, with all three outputs empty.
            if (null == commandOutput || 0 == commandOutput.Length)
            {
                Log.Logger.Trace("commandOutput is empty, nothing to do, finished.");
                validCommandLines = string.Empty;
                shortError = string.Empty;
                longError = string.Empty;
                return true;
            }

            StringBuilder validLines = new StringBuilder();
            shortError = string.Empty;
            longError = string.Empty;

            // Create a stream reader from the string
            using (TextReader tr = new StringReader(commandOutput))
            {
                // Line numbers start at 1 and appear only in the trace log.
                string line = tr.ReadLine();
                int lineNumber = 0;
                while (line != null)
                {
                    lineNumber++;
                    Log.Logger.Trace("  Line {0}: \"{1}\"", lineNumber, line);

                    // Interpret each line.
                    string lineShortError;
                    string lineLongError;
                    bool validLine = InterpretCommandOutputLine(line, out lineShortError, out lineLongError);
                    // A later Error line replaces the messages of an earlier one, so only the last
                    // error read before parsing stops is reported. Example: Error lines with short
                    // messages "a" then "b" yield shortError "b".
                    if (0 != lineShortError.Length)
                    {
                        shortError = lineShortError;
                        longError = lineLongError;
                    }
                    // Example: for the lines SetProperty A = "1", then hello, then SetProperty B =
                    // "2", A is set, parsing stops at hello, and B is never set or returned.
                    if (validLine)
                    {
                        // If line carries any valid command add it to the output.
                        validLines.AppendLine(line);
                        line = tr.ReadLine();
                    }
                    else
                    {
                        // Log with info level.
                        Log.Logger.Info("Line with no command found. Ignoring the rest of the output.");
                        break;
                    }
                }
            }

            validCommandLines = validLines.ToString();
            Log.Logger.Trace("Finished interpreting bootstrapper action command output.");
            // Success means no Error command was read; the number of valid lines does not affect
            // the result.
            return (0 == shortError.Length);
        }

        /// <summary>
        /// Interpret a line of action command output.
        /// </summary>
        /// <param name="line">Line to interpret</param>
        /// <returns>true if a valid command is found.</returns>
        private static bool InterpretCommandOutputLine(string line, out string shortError, out string longError)
        {
            // Lines come from ReadLine on non-empty text, but an empty line inside the output
            // can reach here. It carries no command.
            if (null == line || 0 == line.Length)
            {
                shortError = string.Empty;
                longError = string.Empty;
                return false;
            }

            shortError = string.Empty;
            longError = string.Empty;

            // True only when exactly one command matches the whole line. The kinds are tried in
            // order, and a later kind is tried only while the line is still invalid.
            bool validLine = false;
            // Counts matches across all three kinds; a second match makes the line invalid.
            uint foundCommands = 0;

            // 1. SetProperty command
            foreach (Match match in Regex.Matches(line, @"^(?<Command>(SetProperty))[ \t]+(?<PropertyName>[A-Za-z_][A-Za-z0-9._]*)[ \t]*=[ \t]*""(?<PropertyValue>[^""]*)""[ \t]*$"))
            {
                // SetProperty needs a name that starts with a letter or underscore, followed by
                // letters, digits, dots or underscores, then a double-quoted value with no inner
                // quotes, e.g. SetProperty Target = "Full".
                validLine = true;
                foundCommands++;
                if (1 < foundCommands)
                {
                    validLine = false;
                    break;
                }

                string commandName = match.Groups["Command"].Captures[0].ToString();
                string varName = match.Groups["PropertyName"].Captures[0].ToString();
                string varValue = match.Groups["PropertyValue"].Captures[0].ToString();
                Log.Logger.Trace("  Found {0} command: name: \"{1}\" value: \"{2}\"", commandName, varName, varValue);

                // A PropertyValue of Length 0 means: Delete this property.
                if (0 != varValue.Length)
                {
                    Globals.Properties.AddProperty(varName, varValue);
                    Globals.Properties.AddProperty(varName, varValue);
                }
                else
                {
                    // An empty quoted value deletes the property, e.g. SetProperty Target = "".
                    Globals.Properties.DeleteProperty(varName);
                }
            }

            // 2. SetFeature command
            if (false == validLine)
            {
                // SetFeature needs a quoted name that starts with a letter or underscore and may
                // contain inner spaces but not end in one, then settings in parentheses, e.g.
                // SetFeature "Core Tools" (visible selected forced).
                foreach (Match match in Regex.Matches(line, @"^(?<Command>(SetFeature))[ \t]+""(?<FeatureName>([a-zA-Z_]([a-zA-Z0-9._ -]*[a-zA-Z0-9._-])?))""[ \t]*\((?<FeatureSettings>[^)]*)\)[ \t]*$"))
                {
                    validLine = true;
                    foundCommands++;
                    if (1 < foundCommands)
                    {
                        validLine = false;
                        break;
                    }

                    string commandName = match.Groups["Command"].Captures[0].ToString();
                    string featureName = match.Groups["FeatureName"].Captures[0].ToString();
                    string featureSettings = match.Groups["FeatureSettings"].Captures[0].ToString();
                    Log.Logger.Trace("  Found {0} command: name: \"{1}\", settings: \"{2}\"", commandName, featureName, featureSettings);

                    uint foundSettings = 0;
                    // Settings are three words in fixed order: visibility (visible, invisible,
                    // keep), selection (selected, unselected, keep) and forcing (forced,
                    // notforced, forbidden, allowed, keep). The pattern is not anchored, so two
                    // triples inside the parentheses make the line invalid, while parentheses with
                    // no triple leave it valid.
                    foreach (Match match2 in Regex.Matches(featureSettings, @"[ \t]*(?<Setting1>((?<SetVisible>(visible))|(?<SetInvisible>(invisible))|(?<SetVisibleKeep>(keep))))[ \t]+(?<Setting2>((?<SetSelected>(selected))|(?<SetUnselected>(unselected))|(?<SetSelectedKeep>(keep))))[ \t]+(?<Setting3>((?<SetForced>(forced))|(?<SetNotForced>(notforced))|(?<SetForbidden>(forbidden))|(?<SetAllowed>(allowed))|(?<SetForcedKeep>(keep))))[ \t]*"))
                    {
                        foundSettings++;
                        if (1 < foundSettings)
                        {
                            validLine = false;
                            break;
                        }

                        string setting1 = match2.Groups["Setting1"].Captures[0].ToString();
                        string setting2 = match2.Groups["Setting2"].Captures[0].ToString();
                        string setting3 = match2.Groups["Setting3"].Captures[0].ToString();

                        // Each flag is true when its named alternative took part in the match;
                        // keep sets none of the flags for its position.
                        bool settingVisible  = !(0 == match2.Groups["SetVisible"].Captures.Count);
                        bool settingInvisible = !(0 == match2.Groups["SetInvisible"].Captures.Count);
                        bool settingSelected = !(0 == match2.Groups["SetSelected"].Captures.Count);
                        bool settingUnselected = !(0 == match2.Groups["SetUnselected"].Captures.Count);
                        bool settingForced = !(0 == match2.Groups["SetForced"].Captures.Count);
                        bool settingNotForced = !(0 == match2.Groups["SetNotForced"].Captures.Count);
                        bool settingForbidden = !(0 == match2.Groups["SetForbidden"].Captures.Count);
                        bool settingAllowed = !(0 == match2.Groups["SetAllowed"].Captures.Count);

                       Log.Logger.Trace("  Settings: visible={0} invisible={1} selected={2} unselected={3} forced={4} notForced = {5} forbidden={6} allowed={7}",
                           settingVisible, settingInvisible, settingSelected, settingUnselected, settingForced, settingNotForced, settingForbidden, settingAllowed);
                    }
                }
            }

            // 3. Error commands
            if (false == validLine)
            {
                // Error needs a non-empty quoted short message and a quoted long message in
                // parentheses that may be empty, e.g. Error "Disk full" ("Free space and retry").
                // The Command group spans the whole line, so the trace shows the full text as the
                // command name.
                foreach (Match match in Regex.Matches(line, @"^(?<Command>(Error)[ \t]*\""(?<ShortMessage>[^\""]+)\""[ \t]*\([ \t]*\""(?<LongMessage>[^\""]*)\""[ \t]*\))$"))
                {
                    validLine = true;
                    foundCommands++;
                    if (1 < foundCommands)
                    {
                        validLine = false;
                        break;
                    }

                    string commandName = match.Groups["Command"].Captures[0].ToString();
                    string shortMessage = match.Groups["ShortMessage"].Captures[0].ToString();
                    string longMessage = match.Groups["LongMessage"].Captures[0].ToString();
                    Log.Logger.Trace("  Found {0} command: short message: \"{1}\" long message: \"{2}\"", commandName, shortMessage, longMessage);
                    // Messages are appended within the line, and the caller keeps only the last
                    // such pair.
                    shortError += shortMessage;
                    longError += longMessage;
                }
            }

            return validLine;
        }
    }
}
