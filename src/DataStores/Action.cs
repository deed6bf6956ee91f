/*
 * Runs a configured external bootstrapper action as a child process and turns its standard output
 * into setup commands. Execute rejects UI actions, evaluates QueryValue to pick the true or false
 * argument string, resolves the executable through the command-line search path and hands it to
 * ExecuteCommand. ExecuteCommand starts the process with a merged machine and process environment,
 * collects stdout and stderr asynchronously, waits for exit and maps the exit code to a result, or
 * to an exception for vital actions. Non-empty stdout then goes to
 * ActionIO.InterpretCommandOutput, whose parsed error decides the final result. Failure paths set
 * ErrorState.ExecuteErrorLevel_4 to -1000 before logging or throwing.
 */
namespace torneTec.SetupGen.Bootstrapper.DataStores
{
	using System;
	using System.Collections;
	using System.Diagnostics;
	using System.IO;
	using System.Text;
	using System.Windows.Forms;

	using torneTec.SetupGen.Helpers.Logging;

	using torneTec.SetupGen.Bootstrapper.CommandLineOptions;
    using torneTec.SetupGen.Bootstrapper.DataStores.Exceptions;
    using torneTec.SetupGen.Bootstrapper.ErrorStates;
    using torneTec.SetupGen.Bootstrapper.UserInterface;

	using torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources;
    
	/// <summary>
	/// Name, Executable, QueryValue, the argument strings, IsUI and IsVital are not declared in
	/// this class, so they come from BSAction.
	/// </summary>
	public class Action
        : torneTec.SetupGen.SetupGenDB.BSAction, Interfaces.IAction
	{
		/// <summary>
		/// Returns true when the action was skipped, or when it exited with 0 and printed no Error
		/// command; validActionResultString then holds the accepted output lines, or is empty if
		/// nothing ran. Returns false when a non-vital command exited non-zero or any command
		/// printed an Error line. Throws ActionExecutionException for UI actions, an executable
		/// that cannot be found, and a vital non-zero exit.
		/// </summary>
		public bool Execute(out string validActionResultString)
		{
			// A UI action always ends in an exception. The fatal log entry and the error level are
			// written in every case, and the message box appears only in interactive, non-cascaded
			// runs.
			if(IsUI)
			{
				// SetupGen cannot start a UI action. Instead it refuses with
				// an error message.
                ErrorState.ExecuteErrorLevel_4 = -1000;
				Log.Logger.Fatal(String.Format(Resources.Msg_ErrorUIAction, this.Name));
                if (!CmdLineOptions.ClOptions.NoGui && !CmdLineOptions.ClOptions.Cascaded)
                {
                    // Only show gui message if started in GUI mode.
                    MessageBox.Show(BackgroundWindow.backgroundForm,
                        String.Format(Resources.Msg_ErrorUIAction, this.Name),
                        Resources.Title_TornetecSetup,
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Hand);
                }
                throw new ActionExecutionException(
                    String.Format(Resources.Msg_ErrorUIAction, this.Name));
			}
			else
			{
				Log.Logger.Debug("........................................................................................................");
                Log.Logger.Debug("Processing bootstrapper action (external) name: \"{0}\", excecutable: \"{1}\" .",
					this.Name, this.Executable);
				Log.Logger.Debug("........................................................................................................");
			
				// Variables are expanded before the search path lookup, so the expanded name can
				// differ from this.Executable; both are reported if the file is not found.
				string executable = VariablePattern.ReplaceVariables(this.Executable);

                FileInfo resolvedExecutable;
                string commandParameters;

                // The condition chooses which of the two argument strings is used, and an empty
                // chosen string usually means the action is skipped and reported as a success with
                // an empty result.
                bool conditionTrue = VariablePattern.EvaluateCondition(this.QueryValue);
                if (conditionTrue)
                {
                    // A true condition skips only when the true arguments are empty and false
                    // arguments exist. Example: true args "" with false args "/remove" skips; with
                    // both empty the command still runs with no parameters.
                    if (this.TrueActionArguments.Length == 0 && 0 < this.FalseActionArguments.Length)
                    {
                        Log.Logger.Trace("Condition evaluated true and no true arguments: \"{0}\", but false arguments supplied: will not be executed.",
                            this.Name);
                        validActionResultString = string.Empty;
                        return true;
                    }

                    commandParameters = VariablePattern.ReplaceVariables(this.TrueActionArguments);
                    Log.Logger.Trace("Condition evaluated true: \"{0}\". Arguments = \"{1}\"",
                        this.Name, commandParameters);
                }
                else
                {
                    // A false condition skips whenever the false arguments are empty, whatever the
                    // true arguments hold.
                    if (this.FalseActionArguments.Length == 0)
                    {
                        Log.Logger.Trace("Condition evaluated false: \"{0}\", but no arguments supplied: will not be executed.",
                            this.Name);
                        validActionResultString = string.Empty;
                        return true;
                    }

                    commandParameters = VariablePattern.ReplaceVariables(this.FalseActionArguments);
                    Log.Logger.Trace("Condition evaluated false: \"{0}\". Arguments = \"{1}\"",
                        this.Name, commandParameters);
                }

                // Resolve the executable taking the searchpath into account
                resolvedExecutable = torneTec.SetupGen.Helpers.Filesystem.FindFile(
					executable,
                    CmdLineOptions.ClOptions.SearchPath);
				// A null from FindFile is treated as not found and is fatal regardless of IsVital.
				if(null == resolvedExecutable)
				{
			        ErrorState.ExecuteErrorLevel_4 = -1000;
                    Log.Logger.Fatal("Can't find executable {0} ({1}).", this.Executable, executable);
					throw new ActionExecutionException(
						String.Format("Executable {0} ({1}) could not be found.", this.Executable, executable));
				}
                
				// Build the fully qualified commandline and execute the command.
				string commandOutput;
				// The return value is kept for the final result. A vital non-zero exit has already thrown, and
				// a non-vital one still yields its output for parsing.
				bool commandSucceeded = this.ExecuteCommand(resolvedExecutable, commandParameters, out commandOutput);

				// Retrieve the valid output lines from the overall output:
				string shortError, longError;
				// It should be safe to call this function even if 'commandOutput' is
				// 'null' or 'String.Empty'.
				if(commandOutput != null && 0 < commandOutput.Length)
				{
					// Only the leading run of valid command lines comes back; parsing stops at the
					// first line that is not a command.
					ActionIO.InterpretCommandOutput(commandOutput, out validActionResultString,
                    out shortError, out longError);
				}
				else
				{
					validActionResultString = String.Empty;
					shortError = String.Empty;
					longError = String.Empty;
				}

                // An Error command in the output fails the action even with exit code 0. Vital
                // actions only set the error level and log here, and return false rather than
                // throwing as a vital non-zero exit does.
                if (null != shortError && String.Empty != shortError)
				{
                    Log.Logger.Trace("Command raised the following error: \"{0}\"", shortError);
                    if (null != longError && 0 < longError.Length)
					{
                        Log.Logger.Trace("Command returned the long error message: \"{0}\"", longError);
					}
					if(this.IsVital)
					{
				        ErrorState.ExecuteErrorLevel_4 = -1000;
						Log.Logger.Fatal("Command is marked as vital. Can't continue.");
					}
					return false;
				}

				Log.Logger.Trace("Finished processing bootstrapper action name: \"{0}\", excecutable: \"{1}\" .",
					this.Name, this.Executable);

				// Reached only when no error was parsed, so the result is the exit status: true
				// for 0, false for a non-vital non-zero exit.
				return commandSucceeded;
			}
		}

		/// <summary>
		/// Returns true only for exit code 0, and output receives the collected stdout even on
		/// failure. A non-zero code, a launch exception (recorded as -1) or a successful kill all
		/// count as failure, and vital actions then throw instead of returning false.
		/// </summary>
		private bool ExecuteCommand(FileInfo execFile, string cmdlineParameters, out string output)
		{
			Log.Logger.Trace("Executing BootstrapperAction \"{0}\": command \"{1}\" with parameters \"{2}\".",
				Name, execFile.FullName, cmdlineParameters);

            // Paired with RemovePathExtensionRegistryValue in the finally block, so the value is
            // removed whether the run succeeds or throws.
            Helpers.SetPathExtensionRegistryValue();

			// Filled by the asynchronous handlers on other threads and read only after the final
			// parameterless WaitForExit.
			StringBuilder collectedOutput = new StringBuilder();
			StringBuilder collectedErrorOutput = new StringBuilder();

            // get the environment
            IDictionary environmentVariables = Environment.GetEnvironmentVariables();

			// Stays 0 only if the child exits with 0; it becomes -1 on a launch exception or a
			// successful kill.
			int errorCode = 0;

            Process process = null;
			try
			{
                process = new Process();
                process.StartInfo.FileName = execFile.FullName;
                process.StartInfo.Arguments = cmdlineParameters;

                // Both environment dumps go to trace level, so the log shows exactly what the
                // child received.
                Log.Logger.Trace("Original environment:");
                foreach (DictionaryEntry pair in process.StartInfo.EnvironmentVariables) {
                    Log.Logger.Trace("Name: \"{0}\", Value: \"{1}\"", pair.Key, pair.Value);
                }

                // clear the environment of the new process ..
                process.StartInfo.EnvironmentVariables.Clear();

                // get the environment of the machine and of the current process
                IDictionary machineVariables = System.Environment.GetEnvironmentVariables(
                    EnvironmentVariableTarget.Machine );
                IDictionary processVariables = System.Environment.GetEnvironmentVariables(
                    EnvironmentVariableTarget.Process );

                // Copy the machine variables, then let the process variables add to or override them.
                foreach (DictionaryEntry pair in machineVariables) {
                    // We don't expect and contradictions and thus expect the add operation to succeed.
                    process.StartInfo.EnvironmentVariables.Add((String)pair.Key, (String)pair.Value);
                }
                // Process-level values win. A name present in both sets keeps the current process
                // value, for example a PATH extended by this process rather than the machine PATH.
                foreach (DictionaryEntry pair in processVariables) {
                    if(!process.StartInfo.EnvironmentVariables.ContainsKey((String)pair.Key)) {
                        // We don't expect and contradictions and thus expect the add operation to succeed.
                        process.StartInfo.EnvironmentVariables.Add((String)pair.Key, (String)pair.Value);
                    } else {
                        process.StartInfo.EnvironmentVariables[(String)pair.Key] = (String)pair.Value;
                    }
                }

                Log.Logger.Trace("New environment:");
                foreach (DictionaryEntry pair in process.StartInfo.EnvironmentVariables) {
                    Log.Logger.Trace("Name: \"{0}\", Value: \"{1}\"", pair.Key, pair.Value);
                }

                // UseShellExecute must be false for stream redirection and a custom environment to
                // take effect.
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.UseShellExecute = false;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                process.EnableRaisingEvents = true;
                // Each non-empty line is appended with a newline, so blank lines do not reach
                // ActionIO from this source.
                process.OutputDataReceived += (ob, args) =>
                        {
                                // Sometimes there seem to be empty strings passed, especially at the end.
                                if(null != args.Data && 0 < args.Data.Length )
                                {
                                        collectedOutput.Append(args.Data + Environment.NewLine);
                                }
                        };

                // Stderr is kept separately and only logged; it is never parsed for commands.
                process.ErrorDataReceived += (ob, args) =>
                        {
                                // Sometimes there seem to be empty strings passed, especially at the end.
                                if(null != args.Data && 0 < args.Data.Length )
                                {
                                        collectedErrorOutput.Append(args.Data + Environment.NewLine);
                                }
                        };

                process.Start();

                // Reading must start after Start and before waiting; otherwise a child that fills
                // a pipe buffer could block while this thread waits on it.
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();

                Log.Logger.Trace("Waiting for the command to end");
                bool returnValue = false;
                // Polls in 10-second slices and writes a trace line after each one. There is no
                // overall timeout, so a command that never ends keeps this loop running.
                while(false == returnValue)
                {
                        returnValue = process.WaitForExit(10000);
                        Log.Logger.Trace("WaitForExit returned {0}: {1}.", returnValue,
                                returnValue?"the command exited normally":"the command did not finish yet");

                        if(returnValue)
                        {
                                // Call WaitForExit once more with no timeout, see description:
                                // http://msdn.microsoft.com/en-us/library/ty0d8k56.aspx
                                Log.Logger.Trace("Final WaitForExit ...");
                                // The parameterless overload also waits until the redirected
                                // streams have delivered all their events, so collectedOutput is
                                // complete before ExitCode is read.
                                process.WaitForExit();

                                errorCode = process.ExitCode;
                                break;
                        }

                        // Covers a timed wait that returned false although the process had already
                        // exited.
                        if(process.HasExited)
                        {
                                // Call WaitForExit once more with no timeout, see description:
                                // http://msdn.microsoft.com/en-us/library/ty0d8k56.aspx
                                Log.Logger.Trace("Final WaitForExit ...");
                                process.WaitForExit();

                                Log.Logger.Warn("The process for the command is no longer running. To make sure that the command is no longer active, try to kill it.");

                                errorCode = process.ExitCode;

                                // If Kill succeeds, the exit code is replaced by -1 and the action
                                // fails. If Kill throws, the exit code read above is kept, so a 0
                                // still means success.
                                try {
                                        process.Kill();

                                        // HasExited == true doesn't guarantee that the process is really finished,
                                        // so we kill it - but this can fail if the process is already finished.
                                        Log.Logger.Warn("Killing the command succeeded.");
                                        errorCode = -1;
                                        break;
                                }
                                catch(Exception exc) {
                                        Log.Logger.Warn("Killing the command failed. Exception: \"{0}\".", exc.Message);
                                        break;
                                }
                        }
                }
			}
			catch(Exception exception)
			{
				// Any exception while starting or waiting lands here. errorCode -1 then leads to
				// the failure handling below, including the throw for vital actions.
				ErrorState.ExecuteErrorLevel_4 = -1000;
				Log.Logger.Error(
					"Error executing command \"{0}\" with parameters \"{1}\", exception: \"{2}\"",
					execFile, cmdlineParameters, exception.Message);

				Log.Logger.Error(
					"Stack trace: {0}",
					Log.FullStackTrace(exception));
				errorCode = -1;
			}
			finally
			{
                // Restore the environment
                foreach (DictionaryEntry pair in environmentVariables) {
                    Environment.SetEnvironmentVariable((String)pair.Key, (String)pair.Value);
                }

                // Close the process object.
                if(process != null) {
                    // Close releases the Process object's resources; it does not stop a child that
                    // is still running.
                    process.Close();
                }

                // remove the registry value
                Helpers.RemovePathExtensionRegistryValue();
			}

			// Stdout is returned in every case, so a non-vital caller can still parse Error lines
			// after a failure.
			output = collectedOutput.ToString();
			// Both branches log stdout and stderr at error level. They differ only in that a vital
			// action throws while a non-vital one returns false.
			if(errorCode != 0)
			{
				if(this.IsVital)
				{
					ErrorState.ExecuteErrorLevel_4 = -1000;
					Log.Logger.Error("Executing command \"{0}\" with parameters \"{1}\" exited with non-zero error code {2} (0x{2:x8}).",
						execFile, cmdlineParameters, errorCode);
					if(0 < collectedOutput.Length)
					{
						Log.Logger.Error("Command returned the following output:");
						Log.Logger.Error("--------------------------------------");
						Log.Logger.Error(collectedOutput);
						Log.Logger.Error("--------------------------------------");
					}
					else
					{
						Log.Logger.Trace("No collectedOutput");
					}
					if(0 < collectedErrorOutput.Length)
					{
						Log.Logger.Error("Command returned the following error output:");
						Log.Logger.Error("--------------------------------------");
						Log.Logger.Error(collectedErrorOutput);
						Log.Logger.Error("--------------------------------------");
					}
					else
					{
						Log.Logger.Trace("No collectedErrorOutput");
					}
					Log.Logger.Error("Command is marked as vital. Can't continue.");

					throw new ActionExecutionException(
						"Command exited with non-zero error code and is marked as vital");
				}
				else
				{
					ErrorState.ExecuteErrorLevel_4 = -1000;
					Log.Logger.Error("Executing command \"{0}\" with parameters \"{1}\" exited with non-zero error code {2} (0x{2:x8}).",
						execFile, cmdlineParameters, errorCode);
					if(0 < collectedOutput.Length)
					{
						Log.Logger.Error("Command returned the following output:");
						Log.Logger.Error("--------------------------------------");
						Log.Logger.Error(collectedOutput);
						Log.Logger.Error("--------------------------------------");
					}
					else
					{
						Log.Logger.Trace("No collectedOutput");
					}
					if(0 < collectedErrorOutput.Length)
					{
						Log.Logger.Error("Command returned the following error output:");
						Log.Logger.Error("--------------------------------------");
						Log.Logger.Error(collectedErrorOutput);
						Log.Logger.Error("--------------------------------------");
					}
					else
					{
						Log.Logger.Trace("No collectedErrorOutput");
					}
					Log.Logger.Warn("Command is not marked as vital. Continuing.");

					return false;
				}
			}
			else
			{
				// On success both streams are logged at trace level only.
				Log.Logger.Trace("Executing command \"{0}\" with parameters \"{1}\" exited with zero error code.",
							execFile, cmdlineParameters, errorCode);
					if(0 < collectedOutput.Length)
					{
						Log.Logger.Trace("Command returned the following output:");
						Log.Logger.Trace("--------------------------------------");
						Log.Logger.Trace(collectedOutput);
						Log.Logger.Trace("--------------------------------------");
					}
					else
					{
						Log.Logger.Trace("No collectedOutput");
					}
					if(0 < collectedErrorOutput.Length)
					{
						Log.Logger.Trace("Command returned the following error output:");
						Log.Logger.Trace("--------------------------------------");
						Log.Logger.Trace(collectedErrorOutput);
						Log.Logger.Trace("--------------------------------------");
					}
					else
					{
						Log.Logger.Trace("No collectedErrorOutput");
					}
			}

			return true;
		}

	}
}
