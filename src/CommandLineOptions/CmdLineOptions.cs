/*
 * Declares the setup bootstrapper's command-line options as attributed members that a
 * CommandLineParser fills by calling property setters and Set methods. Each setter or method
 * validates its own argument and throws InvalidOptionValueException on bad input. ParseCommandLine
 * is the single entry point. It creates the one shared instance and its parser in static
 * properties, adds quotes to raw arguments, runs the parser, logs every resulting value and then
 * enforces cross-option rules that the attributes cannot express. It returns true only when
 * parsing succeeded and no rule failed; showing help also returns false, and the results stay
 * available through the static ClOptions.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.IO;
using Console = System.Console;

using Plossum.CommandLine;

using torneTec.SetupGen.Helpers.Logging;
using torneTec.SetupGen.Bootstrapper.ErrorStates;
using torneTec.SetupGen.Helpers.MsiGuid;
using torneTec.SetupGen.Helpers;

#endregion Imports

namespace torneTec.SetupGen.Bootstrapper.CommandLineOptions
{
	// The CunSora command-line uses the following options:
	//
	// /i|/install /feature:xyz /property:name=value...
	// /repair ProductCode /property:name=value...
	// /uninstall ProductCode
	// /modify ProductCode /feature:xyz... /property:name=value...
	// /h|help
	// 
	// /searchpath:"…\*"
	// /msisearchpath:"…\*"
	// /all
	// /nogui
	// /save:FileName
	// /load:FileName
	// /logfile:Path
	// /norollback
	// (/c|/comment:whatever)
	//
	// Further options aren't documented:
	// /z:ProcessID
	

	[CommandLineOptionGroup("options", Name = "Options")]
	[CommandLineOptionGroup("commands", Name = "Commands")]
	[CommandLineManager(
		 ApplicationName = "torneTec setup",
		 Copyright = "Copyright (C) 2011 torneTec GmbH",
		 EnabledOptionStyles = OptionStyles.Windows | OptionStyles.LongUnix | OptionStyles.ShortUnix | OptionStyles.Group | OptionStyles.File,
		 RequireExplicitAssignment = false)]
	public class CmdLineOptions
	{
		#region Commands

		/// <summary>
		/// Stays false unless the install switch is given; the rule checks in ParseCommandLine
		/// treat false as "no install command".
		/// </summary>
		private bool m_Install = false;

		/// <summary>
		/// Boolean switches bind the attribute to a Set method, not to the property, so the parser
		/// passes the switch value there and the method forwards it; the other flags below follow
		/// the same pattern.
		/// </summary>
		[CommandLineOption(Name = "i", Aliases = "install", Description = "Install this setup. Requires either --all or at " +
			"least one selected feature (--feature).", GroupId = "commands", Prohibits = "z", MaxOccurs = 0)]
		public void SetInstall(bool value)
		{
			Install = value;
		}

		public bool Install
		{
			get { return m_Install; }
			set { m_Install = value; }
		}


		/// <summary>
		/// An empty string means no repair was requested; the rule checks in ParseCommandLine test
		/// Length against zero for that.
		/// </summary>
		private string m_Repair = String.Empty;

		[CommandLineOption(Name = "r", Aliases = "repair", Description = "\"ProductCode\"\r\nRepair the setup with the given " +
			"main product code.", GroupId = "commands", Prohibits = "all,f,s,l,z")]
		public string Repair
		{
			get { return m_Repair; }
			set
			{
				if (string.IsNullOrEmpty(value))
				{
					throw new InvalidOptionValueException("A product code is required for the --repair option.", false);
				}

				// Braces are added only where missing, so bare codes and already-braced codes both
				// end up enclosed once, e.g. "X}" becomes "{X}", before the GUID check runs.
				if (!value.StartsWith("{")) value = "{" + value;

				if (!value.EndsWith("}")) value += "}";

				// Only the true/false result of MsiGuid.IsGuid is used; the parsed Guid is dropped
				// and the braced string is what gets stored.
				Guid temp;
				if (!MsiGuid.IsGuid(value, out temp))
				{
					throw new InvalidOptionValueException(
						 "Invalid GUID in command line: " + value, false);
				}

				m_Repair = value;
			}
		}


		private string m_Modify = string.Empty;

		[CommandLineOption(Name = "m", Aliases = "modify", Description = "\"ProductCode\"\r\nModify the setup with the given " +
			"product code.",
			GroupId = "commands",
			Prohibits = "s,l,z")]
		public string Modify
		{
			get { return m_Modify; }
			set
			{
				// Unlike Repair, the modify product code is stored exactly as given, without brace
				// wrapping or GUID validation.
				if (value == null || value.Length == 0)
				{
					throw new InvalidOptionValueException(
						 "A product code is required for the --modify option.", false);
				}

				m_Modify = value;
			}
		}

		private string m_Uninstall = String.Empty;

		[CommandLineOption(Name = "u", Aliases = "uninstall", Description = "\"ProductCode\"\r\nUninstall the setup with the " +
			"given main product code.", GroupId = "commands", Prohibits = "all,f,s,l,c")]
		public string Uninstall
		{
			get { return m_Uninstall; }
			set
			{
				if (value == null || value.Length == 0)
				{
					throw new InvalidOptionValueException(
						 "A product code is required for the --uninstall option.", false);
				}

				m_Uninstall = value;
			}
		}

		/// <summary>
		/// Set only by SetHelp; when true, ParseCommandLine prints the usage text and returns false
		/// before any rule check.
		/// </summary>
		private bool m_Help = false;

		[CommandLineOption(Name = "h", Aliases = "?,help", Description = "Shows this help text", GroupId = "commands", Prohibits = "z",
			MaxOccurs = 0)]
		public void SetHelp(bool value)
		{
			Help = value;
		}

		public bool Help
		{
			get { return m_Help; }
			set { m_Help = value; }
		}

		#endregion Commands

		#region Options

		/// <summary>
		/// Holds the path with its surrounding quotes removed, after it has been passed through
		/// Filesystem.EndWithPathSeperator.
		/// </summary>
		private string m_SearchPath = String.Empty;

		[CommandLineOption(Name = "searchpath", Description = "\"path\"\r\nSet the path where Setup will search for needed " +
			"files.", GroupId = "options")]
		public string SearchPath
		{
			get { return m_SearchPath; }
			set
			{
				m_SearchPath = value;

				// Both Substring calls run only when the value both starts and ends with a quote;
				// the first drops the leading character and the second the trailing one, so a
				// quoted C:\Setup becomes C:\Setup.
				if (m_SearchPath.StartsWith("\"") && m_SearchPath.EndsWith("\""))
				{
					m_SearchPath = m_SearchPath.Substring(1, m_SearchPath.Length - 1);
					m_SearchPath = m_SearchPath.Substring(0, m_SearchPath.Length - 1);
				}

				// Runs for every value, quoted or not, so the stored path is always the helper's
				// result and never the raw argument.
				m_SearchPath = Helpers.Filesystem.EndWithPathSeperator(m_SearchPath);
			}
		}

		private string m_MsiSearchPath = String.Empty;

		[CommandLineOption(Name = "msisearchpath", Description = "\"path\"\r\nSet the path where Setup will search for the msi " +
			"files.", GroupId = "options")]
		public string MsiSearchPath
		{
			get { return m_MsiSearchPath; }
			set
			{
				// Uses the same quote stripping and separator handling as SearchPath, but for the
				// path that is searched for msi files.
				m_MsiSearchPath = value;

				if (m_MsiSearchPath.StartsWith("\"") && m_MsiSearchPath.EndsWith("\""))
				{
					m_MsiSearchPath = m_MsiSearchPath.Substring(1, m_MsiSearchPath.Length - 1);
					m_MsiSearchPath = m_MsiSearchPath.Substring(0, m_MsiSearchPath.Length - 1);
				}
				m_MsiSearchPath = Helpers.Filesystem.EndWithPathSeperator(m_MsiSearchPath);
			}
		}

		private bool m_NoGui = false;

		[CommandLineOption(Name = "nogui", Description = "Don't display any graphical user interface. Either the --all, " +
			"--feature or --load option must also be specified. All normally in the gui defined properties must be set with " +
			"--property property=value options.", GroupId = "options", Prohibits = "s", MaxOccurs = 0)]
		public void SetNoGui(bool value)
		{
			NoGui = value;
		}

		public bool NoGui
		{
			get { return m_NoGui; }
			set { m_NoGui = value; }
		}

		private bool m_NoReboot = false;

		[CommandLineOption(Name = "noreboot", Description = "Don't ask for reboot. User must check logfile if a reboot is " +
			"reqired. The --nogui option must also be specified.", GroupId = "options", Prohibits = "s", MaxOccurs = 0)]
		public void SetNoReboot(bool value)
		{
			NoReboot = value;
		}

		public bool NoReboot
		{
			get { return m_NoReboot; }
			set { m_NoReboot = value; }
		}


		private bool m_IgnorePendingReboot = false;

		[CommandLineOption(Name = "ignorependingreboot", Description = "Using --ignorependingreboot disables the " +
			"torneTec Setup check for pending reboot.", GroupId = "options", Prohibits = "", MaxOccurs = 0)]
		public void SetIgnorePendingReboot(bool value)
		{
			IgnorePendingReboot = value;
		}

		public bool IgnorePendingReboot
		{
			get { return m_IgnorePendingReboot; }
			set { m_IgnorePendingReboot = value; }
		}

		/// <summary>
		/// Only logged by ParseCommandLine when set; no rule there depends on it.
		/// </summary>
		private bool m_nofeaturesize = false;

		[CommandLineOption(Name = "nofeaturesize", Description = "(For Support only) Using --nofeaturesize disables " +
			"featuresize calculation via msi, this could make problems in some rare cases. " +
			"make sure that you have enougt free disk space.", GroupId = "options", Prohibits = "", MaxOccurs = 0)]
		public void Setnofeaturesize(bool value)
		{
			Nofeaturesize = value;
		}

		public bool Nofeaturesize
		{
			get { return m_nofeaturesize; }
			set { m_nofeaturesize = value; }
		}


		/// <summary>
		/// '\0' means no instance was selected; ParseCommandLine's log line and its final instance
		/// check both test against it.
		/// </summary>
		private char m_Instance = '\0';

		[CommandLineOption(Name = "instance", Description = "\"hex-digit\"\r\nIf this setup has the instance functionality " +
			"enabled, select the instance to install. Must be followed by a hex digit from \"0\" to \"9\" and \"A\" to \"F\" that selects a specific instance.",
			GroupId = "options", Prohibits = "r,m,u")]
		public void SetInstance(string instance)
		{
			if (instance == null || instance.Length == 0)
			{
				throw new InvalidOptionValueException(
					 "An instance selection hex digit parameter is required for the --instance option.", false);
			}

			// Only one-character arguments get past this point, so "0A" or "10" are rejected
			// before the character itself is examined.
			if (2 <= instance.Length)
			{
				throw new InvalidOptionValueException(
					 "The instance selection hex digit parameter for the --instance option must be one " +
					 "of \"0\" to \"9\" and \"A\" to \"F\".", false);
			}

			// The character is uppercased so that "a" and "A" select the same instance; it must
			// then be a member of InstanceGuids.InstanceChars.
			char parsed = instance.ToUpper()[0];
			if (!InstanceGuids.InstanceChars.Contains(parsed))
			{
				throw new InvalidOptionValueException(
					 "The instance selection hex digit parameter for the --instance option must be one " +
					 "of \"0\" to \"9\" and \"A\" to \"F\".", false);
			}

			Instance = parsed;
		}

		public char Instance
		{
			get { return m_Instance; }
			// The setter uppercases as well, so a value assigned directly, not through
			// SetInstance, is normalized the same way.
			set { m_Instance = Char.ToUpper(value); }
		}


		private bool m_All = false;

		[CommandLineOption(Name = "all", Description = "Install all allowed features. This command affects the setup as a whole. " +
			"Requires one of --install or --modify.", GroupId = "options", Prohibits = "f,l", MaxOccurs = 0)]
		public void SetAll(bool value)
		{
			All = value;
		}

		public bool All
		{
			get { return m_All; }
			set { m_All = value; }
		}


		/// <summary>
		/// Filled only through SetFeature; the property has no setter, so entries can only be
		/// appended to this list, not replaced.
		/// </summary>
		private List<String> m_Features = new List<String>();

		[CommandLineOption(Name = "f", Aliases = "feature", Description = "\"featurename\"\r\nSet a feature for the install or modify command. Only the features specified are installed. Can be used more than once. " +
			"Requires one of --install or --modify. Can't be used together with --all or --load.",
			MaxOccurs = 0, GroupId = "options", Prohibits = "r,u,all,l")]
		public void SetFeature(string feature)
		{
			if (feature == null || feature.Length == 0)
			{
				throw new InvalidOptionValueException(
					 "A feature name parameter is required for the --feature option.", false);
			}

			// Reads the shared static ClOptions, which ParseCommandLine sets to this same instance
			// before parsing, so this check sees only the install or modify values already set
			// when the feature option is handled.
			if (!ClOptions.Install && ClOptions.Modify.Length == 0)
			{
				throw new InvalidOptionValueException(
					 "Specifying --feature without --install or --modify doesn't make any sense.", false);
			}

			// A feature name must parse as a Guid. The constructed value is thrown away and only
			// the exception matters. On failure an error level is stored in ErrorState and the
			// cause is logged, then a new InvalidOptionValueException is thrown.
			try { new Guid(feature); }

			catch (Exception ex)
			{
				ErrorState.PreMsiErrorLevel_3 = -100;

				Log.Logger.Error("Invalid formatted feature name \"{0}\", exception: \"{1}\".", feature, ex.Message);

				throw new InvalidOptionValueException(string.Format("Invalid formatted feature name \"{0}\".", feature), false);
			}

			// Duplicates are kept: a feature given twice appears twice in the list.
			Features.Add(feature);
		}

		public List<String> Features
		{
			get { return m_Features; }
		}


		/// <summary>
		/// Keys are property names exactly as typed; a later --property with the same name
		/// overwrites the earlier value.
		/// </summary>
		private IDictionary<string, string> m_Properties =
			 new Dictionary<string, string>();

		[CommandLineOption(Name = "p", Aliases = "property", Description = "\"propertyname=value\"\r\nSet a property to the value specified. If the value contains spaces, enclose the whole parameter in quotes \"property=value\". " +
			"If the gui is shown, the values given here are used as default values. " +
			"If the gui is suppressed with --nogui, the values are used as is for the setup. In this case, all properties normally set in the gui must be specified with the --property option.",
			MaxOccurs = 0, GroupId = "options", Prohibits = "")]

		public void SetProperty(string propertyAssignment)
		{

			if (string.IsNullOrEmpty(propertyAssignment))
			{
				throw new InvalidOptionValueException(
					 "A \"property=value\" parameter is required for the --property option.", false);
			}

			// The shortest valid form is one name character, "=" and one value character, e.g.
			// "A=B" with length 3.
			if (3 > propertyAssignment.Length)
			{
				throw new InvalidOptionValueException(
					 "The parameter of the --property option is to short. It must have the form \"property=value\".", false);
			}

			// The search starts at index 1 and covers Length - 2 characters, so it never looks at
			// the first or last character. For "A=B" only index 1 is checked and the "=" is found,
			// while "=AB" and "AB=" both return -1. The first "=" wins, so "A=B=C" gives name "A"
			// and value "B=C".
			int indexOfEquals = propertyAssignment.IndexOf('=', 1, propertyAssignment.Length - 2);

			if (-1 == indexOfEquals)
			{
				throw new InvalidOptionValueException(
					 "The parameter of the --property option must have the form \"property=value\".", false);
			}

			string propertyName = propertyAssignment.Substring(0, indexOfEquals);

			// Takes everything after the "=": in "INSTALLDIR=C:\x" the "=" is at index 10, so the
			// value is C:\x, with length 15 - 10 - 1 = 4.
			string value = propertyAssignment.Substring(indexOfEquals + 1, propertyAssignment.Length - indexOfEquals - 1);

			Log.Logger.Trace("propertyAssignment            : <{0}>", propertyAssignment);
			Log.Logger.Trace("propertyName                  : <{0}>", propertyName);
			Log.Logger.Trace("value                         : <{0}>", value);

			Filesystem.LongPathToQuote(value, false);
			Filesystem.LongPathToQuote(value, false);

			// The indexer adds a new key or replaces the value of an existing one.
			this.Properties[propertyName] = value;

			Log.Logger.Trace("this.Properties[propertyName] : <{0}>", this.Properties[propertyName]);
		}

		public IDictionary<string, string> Properties
		{
			get { return m_Properties; }
		}

		/// <summary>
		/// An empty string means no save file; the --save rules in ParseCommandLine test its
		/// Length.
		/// </summary>
		private string m_SaveFileName = string.Empty;

		[CommandLineOption(Name = "s", Aliases = "save", Description = "\"filename\"\r\nShow the gui and save the determined " +
			"properties in the specified file. Can only be used with the --install command. ",
				GroupId = "options", Prohibits = "nogui")]
		public string SaveFileName
		{
			get { return m_SaveFileName; }
			set
			{
				if (value == null || value.Length == 0)
				{
					throw new InvalidOptionValueException("A filename is required for the --save option.", false);
				}

				m_SaveFileName = value;
			}
		}

		private bool m_ConfigOnly = false;

		[CommandLineOption(Name = "configonly", Description = "Records the user input only without performing installation " +
			 "itself.", GroupId = "options", Prohibits = "nogui,m,u", MaxOccurs = 0)]
		public void SetConfigOnly(bool value)
		{
			ConfigOnly = value;
		}

		public bool ConfigOnly
		{
			get { return m_ConfigOnly; }
			set { m_ConfigOnly = value; }
		}



		/// <summary>
		/// When set, ParseCommandLine allows --property together with --uninstall or --repair.
		/// </summary>
		private bool m_Cascaded = false;

		[CommandLineOption(Name = "cascaded", Description = "Runs a cascaded setup. Only use in SetupDB!", GroupId = "options", Prohibits = "",
			MaxOccurs = 0)]
		public void SetCascaded(bool value)
		{
			Cascaded = value;
		}

		public bool Cascaded
		{
			get { return m_Cascaded; }
			set { m_Cascaded = value; }
		}



		/// <summary>
		/// Valid only with --uninstall and --nogui; ParseCommandLine enforces this after parsing.
		/// </summary>
		private bool m_Deletefolder = false;

		[CommandLineOption(Name = "deletefolder", Description = "Deletes the entire installation folder after uninstall.",
			GroupId = "options", Prohibits = "i,r,m", MaxOccurs = 0)]
		public void SetDeletefolder(bool value)
		{
			Deletefolder = value;
		}

		public bool Deletefolder
		{
			get { return m_Deletefolder; }
			set { m_Deletefolder = value; }
		}


		private bool m_Verbose = false;

		[CommandLineOption(Name = "verbose", Description = "Ceates a verbose msi-log.", GroupId = "options", Prohibits = "",
			MaxOccurs = 0)]
		public void SetVerbosemsilog(bool value)
		{
			Verbose = value;
		}

		public bool Verbose
		{
			get { return m_Verbose; }
			set { m_Verbose = value; }
		}

		/// <summary>
		/// An empty string means no load file; ParseCommandLine requires a non-empty value when
		/// --install is combined with --nogui.
		/// </summary>
		private string m_LoadFileName = string.Empty;

		[CommandLineOption(Name = "l", Aliases = "load", Description = "\"filename\"\r\nLoad the needed properties from the " +
			"specified file. Can only be used with the --install command. ", GroupId = "options", Prohibits = "all,f")]
		public string LoadFileName
		{
			get { return m_LoadFileName; }
			set
			{
				if (value == null || value.Length == 0)
				{
					throw new InvalidOptionValueException("A filename is required for the --load option.", false);
				}

				m_LoadFileName = value;
			}
		}


		/// <summary>
		/// Only checked for emptiness here; ParseCommandLine later validates the directory and
		/// refuses a path that names an existing file.
		/// </summary>
		private string m_LogFile = string.Empty;

		[CommandLineOption(Name = "logfile", Description = "\"filename\"\r\nCopy the logfiles to the specified directory. ", GroupId = "options")]
		public string LogFile
		{
			get { return m_LogFile; }
			set
			{
				if (value == null || value.Length == 0)
				{
					throw new InvalidOptionValueException("A filename is required for the --logfile option.", false);
				}

				m_LogFile = value;
			}
		}


		private bool m_NoRollback = false;

		[CommandLineOption(Name = "norollback", Description = "If an error occurs during installation, don't do a rollback, " +
			"but continue the installation.\r\n" +
			"Beware: this might work, but also might leave the system in an undefined install state!\r\n" +
			"The use of this option is not supported by torneTec.", GroupId = "options", MaxOccurs = 0)]
		public void SetNoRollback(bool value)
		{
			NoRollback = value;
		}

		public bool NoRollback
		{
			get { return m_NoRollback; }
			set { m_NoRollback = value; }
		}


		/// <summary>
		/// Stored without any validation; in the no-command check a non-empty value counts as a
		/// given option.
		/// </summary>
		private string m_Pid = string.Empty;

		[CommandLineOption(Name = "z", Description = "For internal use only. ",
			GroupId = "options", Prohibits = "searchpath,msisearchpath,all,f,p,s,l,c")]
		public string Pid
		{
			get { return m_Pid; }
			set { m_Pid = value; }
		}


		private IList<string> m_Comments = new List<string>();

		[CommandLineOption(Name = "c", Aliases = "comment", Description = "\"Comment\"\r\nIgnore the parameter. Can be used to give comments in a @ComandLine.txt file.",
			MaxOccurs = 0, GroupId = "options")]
		public void SetComment(string comment)
		{
			// An empty comment is silently ignored, while the other string options throw on an
			// empty value.
			if (comment == null || comment.Length == 0)
			{
				return;
			}

			Comments.Add(comment);
		}

		public IList<string> Comments
		{
			get { return m_Comments; }
		}

		#endregion Options

		#region Properties

		/// <summary>
		/// State shared by the whole class and set once by ParseCommandLine: the options instance,
		/// its parser and the guard flag.
		/// </summary>
		private static CmdLineOptions m_ClOptions;
		private static CommandLineParser m_ClParser;
		private static bool m_IsInitialized = false;

		public static CmdLineOptions ClOptions
		{
			get { return m_ClOptions; }
			private set { m_ClOptions = value; }
		}

		public static CommandLineParser ClParser
		{
			get { return m_ClParser; }
			private set { m_ClParser = value; }
		}

		public static bool IsInitialized
		{
			get { return m_IsInitialized; }
			private set { m_IsInitialized = value; }
		}

		#endregion Properties

		#region Methods

		// method for parsing the command line in args.
		// If containsExecutable is "true" the first element of args must contain
		// the name of the executable itself; args[0] is a mandatory value.
		// If containsExecutable is "false" the first element of args contains the
		// first real command line parameter. There is no mandatory parameter.
		public static bool ParseCommandLine(string[] args, bool containsExecutable)
		{
			// The flag is set before parsing begins, so a second call throws even when the first
			// call returned false.
			if (IsInitialized)
			{
				throw new InvalidOperationException("The ParseCommandLine method can't be called twice.");
			}

			IsInitialized = true;

			ClOptions = new CmdLineOptions();

			// The parser is built around this instance, and it fills the attributed members of
			// that instance.
			ClParser = new CommandLineParser(ClOptions);

			// We don't evaluate any escape sequences in the command line
			// because of problems with long paths that end with a backslash.
			// Perhaps we should switch to another parser that solves this problem.
			ClParser.SetEscapeCharacters(new char[0]);

			string quote = "\"";

			// The loop rewrites the elements of args in place, so after the call the caller's
			// array holds the quoted forms.
			for (int i = 0; i < args.Length; ++i)
			{
				// Arguments in @-file form, such as name=value with no leading dash, slash or quote, are
				// wrapped whole in quotes so the parser takes them as one token. For example,
				// INSTALLDIR=C:\x becomes "INSTALLDIR=C:\x".
				if (!args[i].StartsWith("-") && !args[i].StartsWith("/") && !args[i].StartsWith("\"") && args[i].Contains("=")) // @-Option
				{
					Log.Logger.Trace("Surround complete parameter {0} == <{1}> with quotes (\")", i, args[i]);
					string str = args[i];

					str = quote + str + quote;

					args[i] = str;

					Log.Logger.Trace("Result                       : <{0}>", args[i]);
				}
				else
				{
					// A token that contains a space or tab and does not already start with a quote
					// gets quotes, so the parser keeps it as a single argument.
					if (args[i].Contains(" ") || args[i].Contains("\t"))
					{
						if (!args[i].StartsWith("\""))
						{
							Log.Logger.Trace("Surround parameter value number {0} == <{1}> with quotes (\")", i, args[i]);
							try
							{
								int indexOfFirstEquals = args[i].IndexOf("=");

								// We assume that the first "=", if there is any, separates parameter name and value.
								if (0 <= indexOfFirstEquals)
								{
									// A quote is inserted right after the first "=" and another is
									// appended, so /property:A=B C becomes /property:A="B C".
									string tempstr = args[i].Insert(indexOfFirstEquals + 1, quote);
									args[i] = tempstr.Insert(tempstr.Length, quote);
								}
								else
								{
									// Without any "=", the whole token is wrapped, including a
									// leading slash: /c:a b becomes "/c:a b".
									string tempstr = args[i].Insert(0, quote);
									args[i] = tempstr.Insert(tempstr.Length, quote);
								}

								Log.Logger.Trace("Result                       : <{0}>", args[i]);
							}
							catch (Exception)
							{
								// A failure while rewriting only logs a warning; that argument
								// keeps its value from before the failed step.
								Log.Logger.Warn("Caught exception while changing the command line parameters. Index: {0}", i);
							}

							// Skips the "as is" trace, which is meant only for arguments that were
							// left unchanged.
							continue;
						}
					}

					Log.Logger.Trace("Leaving parameter number {0} == <{1}> as is.", i, args[i]);
				}
			}

			try
			{
				// containsExecutable is passed through so the parser knows whether args[0] is the
				// program name or the first real option.
				ClParser.Parse(args, containsExecutable);
			}
			catch (Exception ex)
			{
				// Any exception from the parser ends up here, including the
				// InvalidOptionValueException thrown by the setters above. It is logged and
				// printed together with the usage text, and the method returns false.
				Log.Logger.Error("Caught exception while parsing the command line parameters: \"{0}\"", ex.Message);
				if (ex.InnerException != null)
				{
					Log.Logger.Error("Caught exception while parsing the command line parameters: \"{0}\"", ex.InnerException.ToString());
				}
				Console.WriteLine("Message: {0}", ex.Message);
				if (ex.InnerException != null)
				{
					Console.WriteLine("Message: {0}", ex.InnerException.ToString());
				}
				Console.WriteLine("Stack trace: {0}", Log.FullStackTrace(ex));

				Console.WriteLine(ClParser.UsageInfo.ToString(78, true));

				Console.WriteLine();
				Console.WriteLine("Error parsing command line parameters, exception: {0}", ex.Message);
				Console.WriteLine("Stack trace: {0}", Log.FullStackTrace(ex));

				return false;
			}


			// log command line options
			Log.Logger.Info("ParseCommandLine:");
			// Every option value is logged before the rule checks, so the log shows the parsed
			// state even when a later rule rejects it.
			Log.Logger.Info("--install              <{0}>", ClOptions.Install);
			Log.Logger.Info("--repair               <{0}>", ClOptions.Repair);
			Log.Logger.Info("--modify               <{0}>", ClOptions.Modify);
			Log.Logger.Info("--uninstall            <{0}>", ClOptions.Uninstall);
			Log.Logger.Info("--help                 <{0}>", ClOptions.Help);
			Log.Logger.Info(string.Empty);
			Log.Logger.Info("--searchpath           <{0}>", ClOptions.SearchPath);
			Log.Logger.Info("--msisearchpath        <{0}>", ClOptions.MsiSearchPath);
			Log.Logger.Info("--nogui                <{0}>", ClOptions.NoGui);
			// An unset instance is shown as the text '\0', not as an unprintable character.
			Log.Logger.Info("--instance             <{0}>", ClOptions.Instance == 0 ? "'\\0'" : ClOptions.Instance.ToString());
			Log.Logger.Info("--all                  <{0}>", ClOptions.All);
			Log.Logger.Info("--feature #:           <{0}>", ClOptions.Features.Count);
			Log.Logger.Info("--cascaded             <{0}>", ClOptions.Cascaded);
			Log.Logger.Info("--verbose              <{0}>", ClOptions.Verbose);
			Log.Logger.Info("--deletefolder         <{0}>", ClOptions.Deletefolder);
			if (ClOptions.Nofeaturesize)
			{
				Log.Logger.Info("--Nofeaturesize         <{0}>", ClOptions.Nofeaturesize);
			}
			foreach (string f in ClOptions.Features)
			{
				Log.Logger.Info("    name:         <{0}>", f);
			}
			Log.Logger.Info("--property #:          <{0}>", ClOptions.Properties.Count);
			foreach (string p in ClOptions.Properties.Keys)
			{
				Log.Logger.Info("    name:        <{0}> value: \"{1}\"", p, ClOptions.Properties[p]);
			}
			Log.Logger.Info("--save                 <{0}>", ClOptions.SaveFileName);
			Log.Logger.Info("--configonly           <{0}>", ClOptions.ConfigOnly);
			Log.Logger.Info("--noreboot             <{0}>", ClOptions.NoReboot);
			Log.Logger.Info("--ignorependingreboot  <{0}>", ClOptions.IgnorePendingReboot);
			Log.Logger.Info("--load                 <{0}>", ClOptions.LoadFileName);
			Log.Logger.Info("--logfile              <{0}>", ClOptions.LogFile);
			Log.Logger.Info("--norollback           <{0}>", ClOptions.NoRollback);
			Log.Logger.Info("--pid                  <{0}>", ClOptions.Pid);
			Log.Logger.Info("--comment #:           <{0}>", ClOptions.Comments.Count);
			foreach (string c in ClOptions.Comments)
			{
				Log.Logger.Info("    value:        <{0}>", c);
			}
			// log command line options end

			if (ClParser.HasErrors)
			{
				Console.WriteLine("Error parsing command line parameters: {0}", ClParser.Errors);
				Console.WriteLine();

				WriteUsageInfoToConsole();

				Log.Logger.Fatal("Error parsing command line parameters: {0}", ClParser.Errors);

				return false;
			}

			if (ClOptions.Help)
			{
				WriteUsageInfoToConsole();
				return false;
			}

			// Check for invalid combination of uninstall and property
			if (ClOptions.Uninstall != null && ClOptions.Uninstall.Length != 0 && !ClOptions.Cascaded && ClOptions.Properties.Keys.Count > 0)
			{
				Console.WriteLine("The option --property may not be used together with --uninstall.");

				Log.Logger.Error("The option --property may not be used together with --uninstall.");

				ErrorState.PreMsiErrorLevel_3 = -100;

				return false;
			}

			// Check for invalid combination of repair and property
			if (ClOptions.Repair != null && ClOptions.Repair.Length != 0 && !ClOptions.Cascaded && ClOptions.Properties.Keys.Count > 0)
			{
				Console.WriteLine("The option --property may not be used together with --repair.");

				Log.Logger.Error("The option --property may not be used together with --repair.");

				ErrorState.PreMsiErrorLevel_3 = -100;

				return false;
			}

			int result;

			// Check write access on log directory
			if (!string.IsNullOrEmpty(ClOptions.LogFile))
			{
				// ValidateLogFilePath returns a code; codes 1 to 4 each lead to their own message
				// and a false return, and any other code falls through to the existing-file test.
				result = DataStores.Helpers.ValidateLogFilePath(ClOptions.LogFile,
					DataStores.Helpers.PathCheckFlags.CHECK_READWRITEACESS);

				if (1 == result)
				{
					Console.WriteLine("The option --logfile contains an invalid directory name: \"{0}\"", ClOptions.LogFile);

					Log.Logger.Error("The option --logfile contains an invalid directory name: \"{0}\"",
						ClOptions.LogFile);

					ErrorState.PreMsiErrorLevel_3 = -100;

					return false;
				}

				if (2 == result)
				{
					Console.WriteLine("The option --logfile contains a path with invalid characters: \"{0}\"", ClOptions.LogFile);

					Log.Logger.Error("The option --logfile contains a path with invalid characters: \"{0}\"",
						ClOptions.LogFile);

					ErrorState.PreMsiErrorLevel_3 = -100;

					return false;
				}

				if (3 == result)
				{
					Console.WriteLine("The option --logfile contains a path that is not supported: \"{0}\"", ClOptions.LogFile);

					Log.Logger.Error("The option --logfile contains a path that is not supported: \"{0}\"",
						ClOptions.LogFile);

					ErrorState.PreMsiErrorLevel_3 = -100;

					return false;
				}

				if (4 == result)
				{
					Console.WriteLine("The option --logfile contains a path with no write acess: \"{0}\"", ClOptions.LogFile);

					Log.Logger.Error("The option --logfile contains a path with no write acess: \"{0}\"",
						ClOptions.LogFile);

					ErrorState.PreMsiErrorLevel_3 = -100;

					return false;
				}

				// The --logfile value must not name a file that already exists.
				if (File.Exists(ClOptions.LogFile))
				{
					Console.WriteLine("The option --logfile contains a path with an existing file name: \"{0}\"", ClOptions.LogFile);

					Log.Logger.Error("The option --logfile contains a path with an existing file name: \"{0}\"",
						ClOptions.LogFile);

					ErrorState.PreMsiErrorLevel_3 = -100;

					return false;
				}
			}

			// check added 2011-06-14, because in this case the gui wasn't shown without further message
			if (!ClOptions.Install && ClOptions.Uninstall.Length == 0 && ClOptions.Modify.Length == 0 && ClOptions.Repair.Length == 0)
			{
				if (ClOptions.All || ClOptions.SearchPath.Length != 0 || ClOptions.MsiSearchPath.Length != 0
					|| ClOptions.NoGui || ClOptions.Instance != 0 || ClOptions.All || ClOptions.Features.Count != 0
					|| ClOptions.Properties.Count != 0 || ClOptions.SaveFileName.Length != 0 || ClOptions.LoadFileName.Length != 0
					|| ClOptions.NoRollback || ClOptions.Pid.Length != 0)
				{
					Console.WriteLine("You must specify a command (--install, --uninstall, --modify, --repair).");

					Log.Logger.Error("You must specify a command (--install, --uninstall, --modify, --repair).");

					ErrorState.PreMsiErrorLevel_3 = -100;

					return false;
				}
			}

			// --all is accepted only together with --install. From this check on, failures return
			// false without storing an error level in ErrorState.
			if (ClOptions.All && !ClOptions.Install)
			{
				Console.WriteLine("The --all option can only be used together with the --install option.");

				Log.Logger.Fatal("The --all option can only be used together with the --install option.");

				return false;
			}

			// Both --save and --load are valid only together with --install.
			if (ClOptions.SaveFileName.Length != 0 || ClOptions.LoadFileName.Length != 0)
			{
				if (!ClOptions.Install)
				{
					Console.WriteLine("The option --save or --load can only be used together with --install.");

					Log.Logger.Error("The option --save or --load can only be used together with --install.");

					return false;
				}
			}

			if (ClOptions.Deletefolder)
			{
				// Either a missing --uninstall or a missing --nogui makes --deletefolder fail.
				if (ClOptions.Uninstall.Length == 0 || !ClOptions.NoGui)
				{
					Console.WriteLine("The option --deletefolder can only be used together with --uninstall and --nogui.");

					Log.Logger.Error("The option --deletefolder can only be used together with --uninstall and --nogui.");

					return false;
				}
			}

			// With --install, --nogui requires a --load file; --nogui combined with other commands
			// is not checked here.
			if (ClOptions.Install && ClOptions.NoGui && ClOptions.LoadFileName.Length == 0)
			{
				Console.WriteLine("The --nogui option must be used with --load option");

				Log.Logger.Error("The --nogui option must be used with --load option");

				return false;
			}

			if (ClOptions.ConfigOnly)
			{
				// --configonly needs both --install and a --save file name.
				if (!ClOptions.Install || ClOptions.SaveFileName.Length == 0)
				{
					Console.WriteLine("The parameter --configonly option must be used with --install and --save option");

					Log.Logger.Error("The parameter --configonly option must be used with --install and --save option");

					return false;
				}
			}

			if (ClOptions.NoReboot && !ClOptions.NoGui)
			{
				Console.WriteLine("The parameter --noreboot option must be used with --nogui option");

				Log.Logger.Error("The parameter --noreboot option must be used with --nogui option");

				return false;
			}

			// Checks the instance character again, because the Instance property can also be
			// assigned without going through SetInstance.
			if (ClOptions.Instance != '\0' && !InstanceGuids.InstanceChars.Contains(ClOptions.Instance))
			{
				Console.WriteLine("The parameter to the --instance option must be a valid hex digit " +
					"(one of '0' to '9' and 'A' to 'F').");

				Log.Logger.Error("The parameter to the --instance option must be a valid hex digit (one of '0' to '9' and 'A' to 'F').");

				return false;
			}

			// This only prints and logs a warning; the method still returns true.
			if (ClOptions.IgnorePendingReboot)
			{
				Console.WriteLine("!!! Warning !!!");
				Console.WriteLine("Using --ignorependingreboot disables the  torneTec Setup check for pending reboot!");

				Log.Logger.Warn("!!! Warning !!!");
				Log.Logger.Warn("Using --ignorependingreboot disables the torneTec Setup check for pending reboot!");
			}

			return true;
		}

		private static void WriteUsageInfoToConsole()
		{
			// Reads the parser's option help as text and writes it to the console line by line.
			StringReader stringReader = new StringReader(ClParser.UsageInfo.GetOptionsAsString(19, 59));

			Console.WriteLine();

			string line = stringReader.ReadLine();

			while (line != null)
			{
				Console.WriteLine(line);
				line = stringReader.ReadLine();
			}

			// The @filename form comes from the File option style on the class, not from a member,
			// so its help line is added by hand.
			Console.WriteLine("   @filename             Read options from file filename in addition to the options on the command line.");
		}

		#endregion Methods
	}

}
