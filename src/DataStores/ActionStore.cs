/*
 * Loads bootstrapper actions from the CT_BS_Action table of an MSI database into two lists keyed
 * by sequence number, one run before and one after the MSI installation, and runs them in
 * ascending key order. Execute picks a list and hands it to ExecuteActionList, which sends each
 * entry to ExecuteUIAction, to ExecuteInternalFunction or to the action's own Execute method,
 * stores result strings per sequence number, and lets UI actions step Back through
 * UIActionCallStack. UI results of the pre-MSI run can be written to an ini file by
 * SaveResultStringsToIniFile; LoadResultStringsFromIniFile reads such a file into
 * LoadedPreMsiActionResults, which ExecuteUIAction consumes, so a load has to happen before the
 * pre-MSI list runs to have any effect. ActionListToString and ActionListFromString turn an action
 * list into one text line per action and back. Failures set fields of ErrorState, are logged and,
 * unless the NoGui or Cascaded option is set, are shown in a message box.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using torneTec.SetupGen.Bootstrapper.CommandLineOptions;
using torneTec.SetupGen.Bootstrapper.DataStores.Exceptions;
using torneTec.SetupGen.Bootstrapper.DataStores.Interfaces;
using torneTec.SetupGen.Bootstrapper.ErrorStates;
using torneTec.SetupGen.Bootstrapper.UserInterface;
using torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources;
using torneTec.SetupGen.Helpers;
using torneTec.SetupGen.Helpers.IniFile;
using torneTec.SetupGen.Helpers.Logging;
using torneTec.SetupGen.Helpers.MsiFileAccess;
using torneTec.SetupGen.Helpers.MsInstallerInterface;
using torneTec.SetupGen.Helpers.Parser;

namespace torneTec.SetupGen.Bootstrapper.DataStores
{
    /// <summary>
    /// This store holds the custom actions to be executed by the Bootstrapper.
    /// </summary>
    public class ActionStore : IActionStore
    {
        #region Pre / Post MSI Actions

        /// <summary>
        /// Both lists are keyed by the action's SequenceNumber, so their Keys and enumeration come
        /// out in ascending sequence order; the MSI-reading constructor makes every pre-MSI key
        /// smaller than every post-MSI key.
        /// </summary>
        private SortedList<uint, Action> m_PreMsiActions = new SortedList<uint, Action>();
        private SortedList<uint, Action> m_PostMsiActions = new SortedList<uint, Action>();

        /// <summary>
        /// Readonly property for pre-MSI BS-Actions.
        /// </summary>
        public SortedList<uint, Action> PreMsiActions
        {
            get { return m_PreMsiActions; }
            // The internal setter replaces the whole list, and the sequence number checks of the
            // constructor do not run for a list set this way.
            internal set { m_PreMsiActions = value; }
        }

        /// <summary>
        /// Readonly property for post-MSI BS-Actions.
        /// </summary>
        public SortedList<uint, Action> PostMsiActions
        {
            get { return m_PostMsiActions; }
            internal set { m_PostMsiActions = value; }
        }

        /// <summary>
        /// SortedList with results of pre-MSI UIActions.
        /// </summary>
        private SortedList<uint, string> m_PreMsiActionResults = new SortedList<uint, string>();
        /// <summary>
        /// SortedList with results of pre-MSI UIActions.
        /// </summary>
        public SortedList<uint, string> PreMsiActionResults
        {
            // Keys are sequence numbers of pre-MSI actions; values are the filtered output of UI
            // actions that finished with Next or Skip and the output of external actions that
            // succeeded. SaveResultStringsToIniFile writes only the entries whose action is a UI
            // action.
            get { return m_PreMsiActionResults; }
        }

        /// <summary>
        /// Keyed by UI action id, which is the action's Executable and also the ini section name,
        /// not by sequence number. LoadResultStringsFromIniFile fills it; ExecuteUIAction applies
        /// an entry the first time that action is shown and then removes it; both loading paths
        /// clear it when loading fails.
        /// </summary>
        private IDictionary<string, string> m_LoadedPreMsiActionResults = new Dictionary<string, string>();
        /// <summary>
        /// SortedList with results of pre-MSI UIActions.
        /// </summary>
        public IDictionary<string, string> LoadedPreMsiActionResults
        {
            get { return m_LoadedPreMsiActionResults; }
        }

        /// <summary>
        /// SortedList with results of post-MSI UIActions
        /// </summary>
        private SortedList<uint, string> m_PostMsiActionResults = new SortedList<uint, string>();
        /// <summary>
        /// SortedList with results of post-MSI UIActions
        /// </summary>
        public SortedList<uint, string> PostMsiActionResults
        {
            // Filled by the post-MSI run in the same way as PreMsiActionResults; no method of this
            // class writes it to a file.
            get { return m_PostMsiActionResults; }
        }

        /// <summary>
        /// Lookup of UI actions by id; ExecuteUIAction and LoadResultStringsFromIniFile require an
        /// action's Executable or an ini section name to be a key of its Actions dictionary.
        /// </summary>
        private UIActionStore m_UIActions = new UIActionStore();
        /// <summary>
        /// Library of available UI-Actions.
        /// </summary>
        public UIActionStore UIActions
        {
            get { return m_UIActions; }
        }

        /// <summary>
        /// Context stack for UI-Actions.
        /// </summary>
        private Stack<uint> m_UIActionCallStack = new Stack<uint>();
        /// <summary>
        /// Context stack for UI-Actions.
        /// </summary>
        public Stack<uint> UIActionCallStack
        {
            // Holds list positions of UI actions that finished with Next or Skip, most recent on
            // top; these are indexes into the sorted key list, not sequence numbers.
            // ExecuteActionList clears it at the start of each list and pops it on Back.
            get { return m_UIActionCallStack; }
        }

        /// <summary>
        /// Registry of internal functions; ExecuteInternalFunction checks an action's Executable
        /// against its InternalBsActions keys before running it.
        /// </summary>
        private InternalBsActionStore m_InternalBSActions = new InternalBsActionStore();
        /// <summary>
        /// Readonly property for internal bootstrapper actions of type <see cref="InternalBootstrapperActionDelegate"/>. 
        /// </summary>
        public InternalBsActionStore InternalBSActions
        {
            get { return m_InternalBSActions; }
        }

        /// <summary>
        /// Column layout handed to ReadTable when the constructor reads the action table.
        /// </summary>
        private static MsInstallerDbTableDefinition BSActionsCustomTableFormat =
            MsiContainerConstants.BSActionsCustomTableFormat;

        /// <summary>
        /// Used both in the SELECT query and in every error message about the table's content.
        /// </summary>
        private const string BSActionsCustomTableName = "CT_BS_Action";

        /// <summary>
        /// Number of columns in each row of the action table; the constructor reads fields 1
        /// through 11.
        /// </summary>
        private const uint BSActionsCustomTableNumColumns = 11;

        #endregion

        #region Constructor

        /// <summary>
        /// Reads the bootstrapper action definition table from the MSI 
        /// and creates the pre- and post-MSI <see cref="Action"/> lists.
        /// </summary>
        /// <param name="cnMsiDB">An opened <see cref="MsInstallerConnector"/>
        /// to the MSI file.</param> 
        public ActionStore(MsInstallerConnector cnMsiDB)
        {
            // Null is rejected before anything is logged, because the log call below already reads
            // cnMsiDB.MsiFile.
            if (null == cnMsiDB)
            {
                ErrorState.PreMsiErrorLevel_3 = -100;
                throw new ArgumentNullException("msiDB", "msiDB must not be null.");
            }

            Log.Logger.Info("Reading bootstrapper actions from the Msi file \"{0}\":", cnMsiDB.MsiFile.FullName);

            try
            {
                // These two bounds let each new row be checked against all earlier rows of the
                // other kind, whatever order the rows arrive in. Starting at 0 and uint.MaxValue
                // leaves room for any pre-MSI number when no post-MSI row exists yet; the start
                // value 0 also means a post-MSI row with sequence number 0 is always rejected.
                uint largestPreMsiIndex = 0;
                uint smallestPostMsiIndex = uint.MaxValue;
                // The delegate turns one table row into an Action and files it into the pre- or
                // post-MSI list; it rejects a row by throwing MsiAccessException after setting
                // PreMsiErrorLevel_3 to -200.
                cnMsiDB.ReadTable(BSActionsCustomTableFormat,
                    "SELECT * FROM `" + BSActionsCustomTableName + "`",
                    null,
                    delegate(WindowsInstaller.Record rowRecord)
                    {
                        // Record fields are numbered from 1 and are read in the column order of
                        // the custom table.
                        Action nextAction = new Action();

                        //Name 1 string 
                        nextAction.Name = rowRecord.get_StringData(1);

                        //Query 2 string 
                        nextAction.QueryValue = rowRecord.get_StringData(2);

                        //IsUI 3 integer 
                        nextAction.IsUI = !(0 == rowRecord.get_IntegerData(3));

                        //Executable 4 string 
                        nextAction.Executable = rowRecord.get_StringData(4);

                        //TrueActionArguments 5 string 
                        nextAction.TrueActionArguments = rowRecord.get_StringData(5);

                        //FalseActionArguments 6 string 
                        nextAction.FalseActionArguments = rowRecord.get_StringData(6);

                        // Column 7 holds the UiErrorMessage text. The boolean columns are read in
                        // two ways: columns 3 and 8 count any nonzero value as true, while columns
                        // 9 and 11 count only exactly 1, so a 2 in column 9 gives a pre-MSI action
                        // and a 2 in column 11 a non-internal one.
                        nextAction.UiErrorMessage = rowRecord.get_StringData(7);

                        //IsVital 8 integer 
                        nextAction.IsVital = !(0 == rowRecord.get_IntegerData(8));

                        //PreMsiInstall 9 integer 
                        nextAction.ExecutePostMsiInstall = 1 == rowRecord.get_IntegerData(9);

                        //Index 10 integer 
                        int seqNum = rowRecord.get_IntegerData(10);
                        // Negative values are rejected here because the value is cast to uint
                        // below, where -1 would otherwise become 4294967295 and sort after every
                        // other action.
                        if (seqNum < 0)
                        {
                            ErrorState.PreMsiErrorLevel_3 = -200;
                            Log.Logger.Fatal(
                                "Custom table \"{0}\" in MSI file \"{1}\": negative sequence number " +
                                " \"{2}\".",
                                BSActionsCustomTableName,
                                cnMsiDB.MsiFile.FullName,
                                rowRecord.get_IntegerData(10)
                            );
                            throw new MsiAccessException(
                                String.Format(
                                    "Custom table \"{0}\" in MSI file \"{1}\": negative sequence number " +
                                    " \"{2}\".",
                                    BSActionsCustomTableName,
                                    cnMsiDB.MsiFile.FullName,
                                    rowRecord.get_IntegerData(10)
                                )
                            );
                        }
                        nextAction.SequenceNumber = (uint)seqNum;

                        nextAction.IsInternal = 1 == rowRecord.get_IntegerData(11);

                        // A row whose column 9 is not exactly 1 goes into the pre-MSI list.
                        if (!nextAction.ExecutePostMsiInstall)
                        {
                            // Duplicates are checked per list. The same number in both lists is
                            // still rejected, by the ordering checks: with pre 10 stored, a post
                            // 10 gives Min(..., 10) = 10 <= 10, and with post 10 stored, a pre 10
                            // gives 10 >= 10.
                            if (PreMsiActions.ContainsKey(nextAction.SequenceNumber))
                            {
                                ErrorState.PreMsiErrorLevel_3 = -200;
                                Log.Logger.Fatal(
                                    "Custom table \"{0}\" in MSI file \"{1}\": duplicate sequence number " +
                                    "\"{2}\".",
                                    BSActionsCustomTableName,
                                    cnMsiDB.MsiFile.FullName,
                                    nextAction.SequenceNumber
                                );
                                throw new MsiAccessException(
                                    String.Format(
                                        "Custom table \"{0}\" in MSI file \"{1}\": duplicate sequence number " +
                                        "\"{2}\".",
                                        BSActionsCustomTableName,
                                        cnMsiDB.MsiFile.FullName,
                                        nextAction.SequenceNumber
                                    )
                                );
                            }
                            // Every pre-MSI number must stay below the smallest post-MSI number
                            // seen so far. Example: after pre 10 and post 20, a pre row with 15
                            // gives Max(10, 15) = 15 < 20 and is accepted, while a pre row with 25
                            // gives 25 >= 20 and throws.
                            if (Math.Max(largestPreMsiIndex, nextAction.SequenceNumber) >= smallestPostMsiIndex)
                            {
                                ErrorState.PreMsiErrorLevel_3 = -200;

                                string msiaeString = String.Format(
                                    "Custom table \"{0}\" in MSI file \"{1}\": BSAction nr. \"{2}\" is flagged as " +
                                    "pre-msi-action, but comes after a post-msi-action.",
                                    BSActionsCustomTableName,
                                    cnMsiDB.MsiFile.FullName,
                                    nextAction.SequenceNumber
                                );
                                Log.Logger.Fatal(msiaeString);
                                throw new MsiAccessException(msiaeString);
                            }
                            largestPreMsiIndex = Math.Max(largestPreMsiIndex, nextAction.SequenceNumber);
                            PreMsiActions.Add(nextAction.SequenceNumber, nextAction);
                            Log.Logger.Trace("  New pre-MSI action: \"{0}\", sequence: {1}", nextAction.Name, nextAction.SequenceNumber);
                        }
                        else
                        {
                            // Same duplicate rule as above, applied to the post-MSI list.
                            if (PostMsiActions.ContainsKey(nextAction.SequenceNumber))
                            {
                                ErrorState.PreMsiErrorLevel_3 = -200;
                                Log.Logger.Fatal(
                                    "Custom table \"{0}\" in MSI file \"{1}\": duplicate sequence number " +
                                    "\"{2}\".",
                                    BSActionsCustomTableName,
                                    cnMsiDB.MsiFile.FullName,
                                    nextAction.SequenceNumber
                                );
                                throw new MsiAccessException(
                                    String.Format(
                                        "Custom table \"{0}\" in MSI file \"{1}\": duplicate sequence number " +
                                        "\"{2}\".",
                                        BSActionsCustomTableName,
                                        cnMsiDB.MsiFile.FullName,
                                        nextAction.SequenceNumber
                                    )
                                );
                            }
                            // Mirror of the pre-MSI check: every post-MSI number must lie above
                            // the largest pre-MSI number. With largest pre 10 and smallest post
                            // 20, a post row with 5 gives Min(20, 5) = 5 <= 10 and throws, while
                            // 12 is accepted and becomes the new smallest post-MSI number.
                            if (Math.Min(smallestPostMsiIndex, nextAction.SequenceNumber) <= largestPreMsiIndex)
                            {
                                ErrorState.PreMsiErrorLevel_3 = -200;
                                Log.Logger.Fatal(
                                    "Custom table \"{0}\" in MSI file \"{1}\": sequence number " +
                                    "\"{2}\" to small.",
                                    BSActionsCustomTableName,
                                    cnMsiDB.MsiFile.FullName,
                                    nextAction.SequenceNumber
                                );
                                throw new MsiAccessException(
                                    String.Format(
                                        "Custom table \"{0}\" in MSI file \"{1}\": sequence number " +
                                        "\"{2}\" to small.",
                                        BSActionsCustomTableName,
                                        cnMsiDB.MsiFile.FullName,
                                        nextAction.SequenceNumber
                                    )
                                );
                            }
                            smallestPostMsiIndex = Math.Min(smallestPostMsiIndex, nextAction.SequenceNumber);
                            PostMsiActions.Add(nextAction.SequenceNumber, nextAction);
                            Log.Logger.Trace("  New post-MSI action: \"{0}\", sequence: {1}", nextAction.Name, nextAction.SequenceNumber);
                        }
                        // Every accepted row ends here with true; a rejected row leaves the
                        // delegate by exception instead.
                        return true;
                    }
            );
            }
            catch (MsiTableNotFoundException)
            {
                // A missing table is not an error: the store keeps two empty lists and Execute
                // then runs nothing.
                Log.Logger.Trace("No bootstrapper actions defined in the Msi file.");
            }
            catch (Exception exc)
            {
                // Any other failure that reaches this handler, including a MsiAccessException from
                // the delegate, is logged and rethrown as MsiAccessException with the original as
                // inner exception, and PreMsiErrorLevel_3 becomes -300, replacing the -200 the
                // delegate set.
                ErrorState.PreMsiErrorLevel_3 = -300;
                Log.Logger.Fatal("Could not get the list of BootstrapperActions from MSI file \"{0}\", exception: \"{1}\".",
                    cnMsiDB.MsiFile.FullName, exc.Message);
                throw new MsiAccessException(
                    String.Format("Could not get the list of BootstrapperActions from MSI file \"{0}\".",
                    cnMsiDB.MsiFile.FullName), 
                    exc);
            }

            // The counts show how many rows landed in each list after all ordering checks passed.
            Log.Logger.Trace("Created {0} pre-MSI actions.", PreMsiActions.Count);
            Log.Logger.Trace("Created {0} post-MSI actions.", PostMsiActions.Count);

            Log.Logger.Trace("Finished reading bootstrapper actions from the Msi file.");

        }
        #region FxCop Rule Check: Constructors should be documented
        /// <inheritdoc />
        public ActionStore()
        {
        }
        #endregion FxCop Rule Check: Constructors should be documented

        #endregion Constructor

        #region Pre-Msi category

        /// <summary>
        /// Execute bootstrapper actions and evaluate the results.
        /// </summary>
        /// <param name="installPoint">Specifies whether to execute <see cref="ActionExecutePoint.PreMsi">
        /// pre Msi</see> or <see cref="ActionExecutePoint.PostMsi">post Msi</see> actions</param>
        /// <returns><b>true</b>, if all actions executed successfully, the customer cancelled the 
        /// installation, or some action failed which are not 'vital'; <b>false</b> if
        /// an action, which was declared 'vital' failed. In doubt, the 'post Msi' list should be 
        /// executed, to ensure that BootstrapperActions are causing a rollback. </returns>
        public bool Execute(ActionExecutePoint installPoint)
        {
            Log.Logger.Trace("Executing {0} bootstrapper actions.", installPoint.ToString());

            bool continueSetup;
            // Only PreMsi and PostMsi select a list, and each list is paired with its own result
            // list, so pre- and post-MSI results never mix. Any other enum value sets
            // PreMsiErrorLevel_3 and throws ArgumentOutOfRangeException.
            if (ActionExecutePoint.PreMsi == installPoint)
            {
                continueSetup =
                     ExecuteActionList(
                     this.PreMsiActions,
                     this.PreMsiActionResults
                     );
            }
            else
                if (ActionExecutePoint.PostMsi == installPoint)
                {
                    continueSetup =
                         ExecuteActionList(
                         this.PostMsiActions,
                         this.PostMsiActionResults
                        );
                }
                else
                {
                    ErrorState.PreMsiErrorLevel_3 = -100;
                    Log.Logger.Fatal("Illegal installPoint value: {0}.", installPoint);

                    throw new ArgumentOutOfRangeException("installPoint", installPoint, "Illegal installPoint value.");
                }

            Log.Logger.Trace(
                "Finished executing {0} bootstrapper actions. continueSetup = {1}",
                 installPoint.ToString(),
                 continueSetup
                );

            // Blocks the calling thread for two seconds after either list, whatever its outcome,
            // before the result is passed back.
            Thread.Sleep(2000);

            // The value is whatever ExecuteActionList returned: false after a user cancel, a
            // failed vital action, an abandoned wait for another MSI operation, or an internal
            // action that ended the run; an exception from a UI action propagates instead of
            // producing false.
            return continueSetup;
        }



        /// <summary>
        /// Walks the list by position rather than by key, so that Back can return to an earlier
        /// position. posInList indexes the sorted key list; each pass either advances it, moves it
        /// back on Back, leaves it unchanged, or ends the loop by setting bSkipInstallation.
        /// Results are written into actionResults under the action's sequence number, replacing any
        /// earlier value for that key. The method returns false exactly when bSkipInstallation was
        /// set.
        /// </summary>
        private bool ExecuteActionList(
            SortedList<uint, Action> bsActions,
            SortedList<uint, string> actionResults
            )
        {

            //current position in the BsAction list:
            uint posInList = 0;

            // Positions recorded for an earlier list do not apply to this one.
            UIActionCallStack.Clear();

            //get a sorted copy of the keys:
            IList<uint> sortedActionKeys = bsActions.Keys;

            //flag for the cancel button:
            bool bSkipInstallation = false;

            // execute all actions in the action list 
            while (posInList < sortedActionKeys.Count && !bSkipInstallation)
            {
                // dont forget [ ] access needs an integer index variable, not uint!
                // Get the next action in the list
                uint sortedActionsIndex = sortedActionKeys[((int)posInList)];
                // sortedActionsIndex is a sequence number (a key), while posInList is a position;
                // results are stored by key and the call stack holds positions.
                Action action = bsActions[sortedActionsIndex];


                // Starts as success for each action; on the UI path it only turns false on the
                // exception path.
                bool bActionRes = true;

                if (action.IsUI)
                {
                    //default progress information:
                    BackgroundWindow.SetProgressBarActivity(
                        Resources.BackgroundWindow_Activity_CollectingUserInput);

                    // Process UI actions
                    UIAction.UIActionResult actionResult;
                    string actionResultString;
                    try
                    {
                        // ExecuteUIAction throws for an unknown UI action id, for a loaded result
                        // it cannot apply, or when showing the action fails; all of these arrive
                        // in the handler below.
                        actionResult = ExecuteUIAction(action, out actionResultString);
                    }
                    catch (Exception e)
                    {
                        // The failure is logged, shown and rethrown wrapped, so an exception from
                        // a UI action leaves ExecuteActionList and Execute instead of making them
                        // return false. ExecuteUIAction may already have set GuiMsiErrorLevel_6 to
                        // -100000; the assignment here replaces it with 100000.
                        bActionRes = false;
                        ErrorState.GuiMsiErrorLevel_6 = 100000;

                        Log.Logger.Error("Got exception while executing UI action \"{0}\", exception: \"{1}\".",
                            action.Name, e.Message);
                        Log.Logger.Error("Stack trace: {0}", e.FullStackTrace());

                        // Message boxes appear only when neither the NoGui nor the Cascaded
                        // command-line option is set; in those modes the log is the only record of
                        // the failure.
                        if (!CmdLineOptions.ClOptions.NoGui
                            && !CmdLineOptions.ClOptions.Cascaded)
                        {
                            MessageBox.Show(
                                BackgroundWindow.backgroundForm,
                                string.Format("Got exception while executing UI action \"{0}\", exception: \"{1}\".",
                                    action.Name, e.Message),
                                Resources.Title_TornetecSetup,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Warning
                            );
                        }

                        bSkipInstallation = true;

                        throw new ActionExecutionException(
                            string.Format("Got exception while executing UI action \"{0}\".",
                                action.Name),
                            e);
                    }


                    switch (actionResult)
                    {
                        // Next and Skip are handled the same way: the output is kept and the loop
                        // moves to the next position.
                        case UIAction.UIActionResult.Next:
                        case UIAction.UIActionResult.Skip:
                        {

                            string actionResultRaw;
                            // Feature tree dialogs keep their raw output unchanged; every other UI
                            // action's output goes through ActionIO.InterpretCommandOutput, and
                            // only its actionResultRaw output is stored, whatever that call
                            // returns.
                            if (("FeatureTreeSelectionDialog" == action.Executable) || ("NoFeatureTreeSelectionDialog" == action.Executable))
                            {
                                actionResultRaw = actionResultString;
                            }
                            else
                            {
                                // The error texts are not needed here.
                                string shortError;
                                string longError;
                                ActionIO.InterpretCommandOutput(actionResultString, out actionResultRaw, out shortError,
                                                                out longError);
                            }
                            // The position pushed is that of this UI action, so a later Back
                            // returns here. Non-UI actions and UI actions skipped by a false
                            // condition are never pushed.
                            UIActionCallStack.Push(posInList);
                            actionResults[sortedActionsIndex] = actionResultRaw;
                            ++posInList;

                            // increment progress bar
                            BackgroundWindow.ProgressBarIncrement(1);

                            break;
                        }
                        // Cancel ends the loop without advancing; the default property
                        // _BsSkipSetupByUser is set to 1 and ExecuteActionList returns false.
                        case UIAction.UIActionResult.Cancel:
                            {
                                bSkipInstallation = true;
                                Globals.Properties.AddDefaultProperty("_BsSkipSetupByUser", "1");
                                break;
                            }
                        // Example with keys 10, 20, 30, 40, where 20 is not a UI action: after
                        // Next on 10 and 30, Back at 40 pops position 2, drops the results of 30
                        // and 40 and resumes at 30; Back at 30 then pops position 0, drops 10, 20
                        // and 30 and resumes at 10, so action 20 runs again on the way forward.
                        case UIAction.UIActionResult.Back:
                            {
                                // Back with no earlier UI action leaves posInList unchanged, so
                                // the same action is shown again on the next pass.
                                if (UIActionCallStack.Count == 0)
                                {
                                    // null operation
                                    break;
                                }

                                // Get old value of pos in list and remove later action results
                                uint prevPosInList = UIActionCallStack.Pop();
                                // Results from the restored position up to and including the
                                // current one are removed, including stored outputs of non-UI
                                // actions in between. The popped position is never above the
                                // current one, so the unsigned difference passed to the progress
                                // bar wraps, and in C#'s default unchecked context the int cast
                                // turns it into the negative step count: 0 - 2 moves the bar back
                                // by 2.
                                for (uint resIdx = prevPosInList; resIdx <= posInList; ++resIdx)
                                {
                                    actionResults.Remove(sortedActionKeys[(int)resIdx]);
                                }

                                // increment progress bar
                                BackgroundWindow.ProgressBarIncrement((int)(prevPosInList - posInList));

                                // restore previous position
                                posInList = prevPosInList;

                                break;
                            }
                        // A UI action whose condition was false advances without pushing its
                        // position or storing a result, so Back passes over it.
                        case UIAction.UIActionResult.SkippedFalseCondition:
                            {
                                ++posInList;
                                // increment progress bar

                                BackgroundWindow.ProgressBarIncrement(1);
                                break;
                            }
                        default:
                            {
                                Log.Logger.Warn("Ignoring unexpected UI return value \"{0}\".",
                                                      actionResult);
                                // Any other result value is logged and then handled exactly like
                                // Next.
                                goto case UIAction.UIActionResult.Next;
                            }
                    }

                }
                else
                {

                    // Pre-MSI actions, and post-MSI actions whose Executable is InstallSQLServer,
                    // first wait until no other MSI operation is running; other post-MSI actions
                    // start straight away.
                    if (!action.ExecutePostMsiInstall
                        || action.Executable.Equals("InstallSQLServer")//action.ExecutePostMsiInstall is still true
                        )
                    {
                        // ensure no other Msi installation is already running:

                        BackgroundWindow.SetProgressBarActivity(
                            Resources.BackgroundWindow_Activity_WaitMSI);

                        //wait for a long time: external msi invocations during setup are not a sound practice! 
                        if (MsiInProgress.PollIsMsiInProgress(1, 60))
                        {
                            // A true result from PollIsMsiInProgress means an MSI operation was
                            // still running when polling ended.
                            Log.Logger.Warn("An external MSI operation is still in progress. torneTec Setup has timed out.");

                            if (!CmdLineOptions.ClOptions.NoGui
                                && !CmdLineOptions.ClOptions.Cascaded)
                            {

                                bool waitForMsi = true;
                                // With a UI, Retry polls again and shows the prompt again while an
                                // operation is still running, and Cancel gives up and ends the
                                // list; without a UI there is no retry and the list ends at once.
                                while (waitForMsi)
                                {
                                    DialogResult res = MessageBox.Show(
                                        BackgroundWindow.backgroundForm,
                                        Resources.Msg_Timeout_PendingMsiOperations,
                                        Resources.Title_TornetecSetup,
                                        MessageBoxButtons.RetryCancel,
                                        MessageBoxIcon.Warning
                                        );
                                    if (DialogResult.Cancel == res)
                                    {
                                        Log.Logger.Info("User cancelled waiting for pending external MSI Operations dialog. torneTec Setup aborts now.");
                                        waitForMsi = false;
                                        bSkipInstallation = true;
                                    }
                                    else
                                    {
                                        waitForMsi = MsiInProgress.PollIsMsiInProgress(1, 60);
                                    }
                                }

                            }
                            else
                            {

                                Log.Logger.Error("An external MSI operation is still in progress. torneTec Setup can't continue.");
                                bSkipInstallation = true;


                            }
                        }
                    }

                    BackgroundWindow.SetProgressBarActivity(
                        Resources.BackgroundWindow_Activity_ProcessingUserInput);

                    // A skip set while waiting for MSI means this action is neither run nor
                    // counted on the progress bar, and the loop ends.
                    if (!bSkipInstallation)
                    {
                        // Process other actions

                        string errorString;
                        BackgroundWindow.SetProgressBarActivity(string.Format(
                            Resources.BackgroundWindow_Activity_Processing_Name, action.Name));

                        // Internal actions are looked up by Executable in InternalBSActions; all
                        // other non-UI actions run through the action's own Execute method.
                        if (action.IsInternal)
                        {
                            try
                            {
                                // ExecuteInternalFunction returns false only when the function ran
                                // and handed back text other than empty or
                                // BOOTSTRAPPER_FINISH_EXCECUTE; an internal action's output is
                                // never stored in actionResults.
                                bActionRes = ExecuteInternalFunction(action, out errorString);

                                if (!bActionRes)
                                {
                                    Log.Logger.Error("Error executing action \"{0}\".", action.Name);

                                    // A failed vital action ends the list; a failed non-vital
                                    // action is only logged and the loop moves on to the next
                                    // position.
                                    if (action.IsVital)
                                    {
                                        Log.Logger.Error(
                                            "Internal BS Action is marked as vital. Can't continue.");
                                        bSkipInstallation = true;
                                        // This break leaves the while loop, not only the try
                                        // block, so the position is not advanced and the method
                                        // returns false.
                                        break;
                                    }

                                }
                                // For these two functions, output equal to
                                // BOOTSTRAPPER_FINISH_EXCECUTE ends the list at once, so no later
                                // action runs and the method returns false.
                                if (action.Executable.Equals("PrepareUpdateBsMsi") 
                                    || action.Executable.Equals("SetInstallRefCount"))
                                {
                                    //This IBSA had forced a new execution of the bootstrapper
                                    //and the user accepted that.  In this case nothing more
                                    //must be executed and SetupGen must be shut down ASAP.  

                                    if (!string.IsNullOrEmpty(errorString)
                                        && "BOOTSTRAPPER_FINISH_EXCECUTE".Equals(errorString) )
                                    {
                                        //write warning to log file: shutting down Setup soon.
                                        Log.Logger.Trace(errorString);                                        
                                        //nothing more to execute:
                                        errorString = string.Empty;
                                        bSkipInstallation = true;
                                        break;
                                    }
                                }


                            }
                            catch (Exception e)
                            {
                                // An exception from an internal function is logged and shown;
                                // IsVital is not consulted on this path, so the position still
                                // advances and the loop goes on.
                                bActionRes = false;
                                ErrorState.InternalBSActionStoreErrorLevel_5 = -10000;

                                Log.Logger.Error("Error while executing internal action \"{0}\", exception: \"{1}\".",
                                    action.Name, e.Message);
                                Log.Logger.Error("Stack trace: {0}", e.FullStackTrace());

                                if (!CmdLineOptions.ClOptions.NoGui
                                    && !CmdLineOptions.ClOptions.Cascaded)
                                {
                                    MessageBox.Show(
                                        BackgroundWindow.backgroundForm,
                                        string.Format("Error while executing internal action \"{0}\", reason: \"{1}\".",
                                            action.Name, e.Message),
                                        Resources.Title_TornetecSetup,
                                        MessageBoxButtons.OK,
                                        MessageBoxIcon.Warning
                                    );
                                }
                            }
                        }
                        else
                        {
                            // External actions run synchronously through Action.Execute, whose
                            // output comes back in errorString.
                            try
                            {
                                //execute while setup is waiting, show no hourglass
                                bActionRes = action.Execute(out errorString);
                            }
                            catch (Exception e)
                            {
                                // errorString is cleared because the language requires the out
                                // variable to be assigned before it is read below; the exception
                                // then counts as a failed action and follows the IsVital rule
                                // below.
                                bActionRes = false;
                                errorString = string.Empty;
                                ErrorState.ExecuteErrorLevel_4 = -1000;

                                Log.Logger.Error("Error while executing action \"{0}\", exception: \"{1}\".",
                                    action.Name, e.Message);
                                Log.Logger.Error("Stack trace: {0}", e.FullStackTrace());

                                if (!CmdLineOptions.ClOptions.NoGui
                                    && !CmdLineOptions.ClOptions.Cascaded)
                                {
                                    MessageBox.Show(
                                        BackgroundWindow.backgroundForm,
                                        string.Format("Error while executing action \"{0}\", reason: \"{1}\".",
                                            action.Name, e.Message),
                                        Resources.Title_TornetecSetup,
                                        MessageBoxButtons.OK,
                                        MessageBoxIcon.Warning
                                    );
                                }
                            }
                            // Only a successful external action stores its output, under its
                            // sequence number; a failed one stores nothing.
                            if (bActionRes)
                            {
                                actionResults[sortedActionsIndex] = errorString;
                            }
                            else
                            {
                                Log.Logger.Error("Error executing action \"{0}\".", action.Name);
                                if (action.IsVital)
                                {
                                    Log.Logger.Error(
                                        "Action is marked as vital. Can't continue.");
                                    bSkipInstallation = true;
                                    break;
                                }
                            }
                        }
                        // Each non-UI action that was attempted and did not end the list advances
                        // the position by one, whether it succeeded or not.
                        ++posInList;
                        BackgroundWindow.ProgressBarIncrement(1);
                    }
                }
            }

            if (bSkipInstallation)
            {
                Log.Logger.Warn("Cancelled Actions");     
                return false;
            }

            return true;
        }

        /// <summary>
        /// Looks up the UI action by the action's Executable, evaluates QueryValue, applies any
        /// loaded result for that id, then shows the action with its variable-expanded
        /// TrueActionArguments and returns the action's result code together with its output text.
        /// An unknown id, a loaded result that cannot be applied, or an exception from showing the
        /// action ends in an exception; a false condition shows nothing and returns
        /// SkippedFalseCondition with empty output.
        /// </summary>
        private UIAction.UIActionResult ExecuteUIAction(
            Action action, out string actionResultString)
        {

            Log.Logger.Trace("........................................................................................................");
            Log.Logger.Trace("Processing bootstrapper action (UI) name: \"{0}\", excecutable: \"{1}\" .", action.Name, action.Executable);
            Log.Logger.Trace("........................................................................................................");

            string uiActionId = action.Executable;
            if (false == UIActions.Actions.ContainsKey(uiActionId))
            {
                ErrorState.PreMsiErrorLevel_3 = -100;
                Log.Logger.Fatal(string.Format(Resources.Msg_Unknown_UIAction, uiActionId));

                if (!CmdLineOptions.ClOptions.NoGui
                    && !CmdLineOptions.ClOptions.Cascaded)
                {
                    MessageBox.Show(BackgroundWindow.backgroundForm, string.Format(Resources.Msg_Unknown_UIAction, uiActionId),
                                    Resources.Title_TornetecSetup, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                throw new ActionExecutionException(string.Format(Resources.Msg_Unknown_UIAction, uiActionId));
            }

            UIAction uiAction = UIActions.Actions[uiActionId];

            //condition check:            
            bool bConditionMet = VariablePattern.EvaluateCondition(action.QueryValue);
            // A false condition is not an error: the caller advances past the action without
            // storing a result.
            if (!bConditionMet)
            {
                Log.Logger.Trace("Condition evaluated false \"{0}\": action will be skipped.", action.Name);

                actionResultString = string.Empty;
                return UIAction.UIActionResult.SkippedFalseCondition;
            }
            else
            {
                // Continue executing UI action

                Log.Logger.Trace("Condition evaluated true: execute action: \"{0}\"", action.Name);

                #region Restore settings from loaded configuration

                string actionResult;
                // A loaded result is applied before the action is shown and removed right after,
                // so it only seeds the first showing; after Back the action is shown without it.
                // The Count check only spares the lookup when nothing was loaded.
                if ((LoadedPreMsiActionResults.Count > 0)
                    && LoadedPreMsiActionResults.TryGetValue(uiActionId, out actionResult))
                {
                    if ((uiActionId == "FeatureTreeSelectionDialog")
                        || (uiActionId == "NoFeatureTreeSelectionDialog"))
                    {
                        Log.Logger.Trace("Restoring the state of the feature tree from the loaded value.");

                        // These literals end in the line end because LoadResultStringsFromIniFile builds
                        // the text with AppendLine before storing it.
                        if (actionResult.Equals("all" + Environment.NewLine, StringComparison.OrdinalIgnoreCase))
                        {
                            // On success exactly one of _BsTreeStateAll, _BsTreeStateCustom and
                            // _BsSavedTreeState ends up 1 in these branches, recording whether the
                            // loaded tree state was all, custom, or a saved tree.
                            Globals.Properties.AddProperty("_BsSavedTreeState", "0");
                            Globals.Properties.AddProperty("_BsTreeStateCustom", "0");
                            Globals.Properties.AddProperty("_BsTreeStateAll", "1");
                        }
                        else if (actionResult.Equals("custom" + Environment.NewLine, StringComparison.OrdinalIgnoreCase))
                        {
                            Globals.Properties.AddProperty("_BsSavedTreeState", "0");
                            Globals.Properties.AddProperty("_BsTreeStateAll", "0");
                            Globals.Properties.AddProperty("_BsTreeStateCustom", "1");
                        }
                        else
                        {
                            //make sure this property is empty:
                            Globals.Properties.AddProperty("_BsTreeStateAll", "0");
                            Globals.Properties.AddProperty("_BsTreeStateCustom", "0");
                            // Any other text is taken as a saved tree state; if
                            // TreeStateFromString rejects it, the method throws and
                            // _BsSavedTreeState is not set to 1.
                            bool bTreeStateRestoreSucceeded = Globals.Features.TreeStateFromString(actionResult);
                            if (!bTreeStateRestoreSucceeded)
                            {
                                ErrorState.PreMsiErrorLevel_3 = -100;
                                Log.Logger.Fatal("Error restoring the feature tree state.");
                                throw new InvalidOperationException(
                                    string.Format("Error restoring the feature tree state.")
                                    );
                            }

                            Globals.Properties.AddProperty("_BsSavedTreeState", "1");
                        }
                    }
                    else
                    {
                        Log.Logger.Trace("Applying the loaded action results for action {0}.", uiActionId);
                        string validCommandLines;
                        string shortError;
                        string longError;
                        // Other UI actions run the loaded text through
                        // ActionIO.InterpretCommandOutput, whose interpreted output is not kept
                        // here; a false return, which the log message ties to an Error directive,
                        // aborts with an exception.
                        bool success = ActionIO.InterpretCommandOutput(actionResult,
                                                                               out validCommandLines, out shortError,
                                                                               out longError);
                        if (!success)
                        {
                            ErrorState.PreMsiErrorLevel_3 = -100;
                            Log.Logger.Fatal(
                                "Error applying loaded results of action \"{0}\": \"Error\" directive not allowed.",
                                uiActionId);
                            throw new InvalidOperationException(
                                string.Format(
                                    "Error applying loaded results of action \"{0}\": \"Error\" directive not allowed.",
                                    uiActionId));
                        }
                    }
                    // The entry is removed whichever branch applied it, so a second action with
                    // the same Executable gets no loaded result.
                    LoadedPreMsiActionResults.Remove(uiActionId);
                }
                #endregion

                UIAction.UIActionResult actionResultCode;

                try
                {
                    // Variables in TrueActionArguments are expanded first; when the result is null
                    // or empty the action is shown with a null argument array rather than an array
                    // holding one empty string.
                    string trueActionArguments = VariablePattern.ReplaceVariables(action.TrueActionArguments);
                    if (!string.IsNullOrEmpty(trueActionArguments))
                    {
                        // The expanded text is passed as the single parameter, without further
                        // conversion of user input.
                        object[] parameters = new object[]
                                          {
                                              //DON'T convert any user input
                                              trueActionArguments
                                          };
                        Log.Logger.Trace("True Actions Argument is: {0}", trueActionArguments);
                        actionResultCode = uiAction.ShowWithArgs(out actionResultString, parameters);
                    }
                    else
                    {
                        actionResultCode = uiAction.ShowWithArgs(out actionResultString, null);
                    }
                }
                catch (Exception e)
                {
                    // ShowWithArgs failures set GuiMsiErrorLevel_6, are logged and shown, and are
                    // rethrown wrapped; ExecuteActionList then reports them a second time.
                    ErrorState.GuiMsiErrorLevel_6 = -100000;

                    Log.Logger.Error("Got exception while executing UI action \"{0}\", exception: \"{1}\".",
                        uiActionId, e.Message);
                    Log.Logger.Error("Stack trace: {0}", e.FullStackTrace());

                    if (!CmdLineOptions.ClOptions.NoGui
                        && !CmdLineOptions.ClOptions.Cascaded)
                    {
                        MessageBox.Show(
                            BackgroundWindow.backgroundForm,
                            string.Format("Got exception while executing UI action \"{0}\", exception: \"{1}\".",
                                uiActionId, e.Message),
                            Resources.Title_TornetecSetup,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Warning
                        );
                    }

                    throw new ActionExecutionException(
                        string.Format("Got exception while executing UI action \"{0}\".",
                            uiActionId),
                        e);
                }

                Log.Logger.Trace("Finished processing bootstrapper UI action \"{0}\".", action.Name);
                return actionResultCode;
            }
        }

        /// <summary>
        /// Runs the internal function named by the action's Executable through the static
        /// InternalBsActionStore.ExecuteFunction with the variable-expanded TrueActionArguments,
        /// but only when QueryValue evaluates true. Returns true when the condition is false, or
        /// when the function's output is empty or BOOTSTRAPPER_FINISH_EXCECUTE; any other output
        /// counts as an error and returns false. The output is handed back through
        /// actionResultString, and an unknown function id throws ActionExecutionException.
        /// </summary>
        private bool ExecuteInternalFunction(
            Action action, out string actionResultString
            )
        {

            string actionArgument = string.Empty;
            // The output starts empty, so a false condition or an unknown id never hands back
            // stale text.
            actionResultString = "";

            string internalActIdKey = action.Executable;

            Log.Logger.Trace("........................................................................................................");
            Log.Logger.Trace("Processing bootstrapper action (internal) name: \"{0}\", excecutable: \"{1}\" .", action.Name, action.Executable);
            Log.Logger.Trace("........................................................................................................");
            if (!InternalBSActions.InternalBsActions.ContainsKey(internalActIdKey))
            {
                ErrorState.PreMsiErrorLevel_3 = -100;
                Log.Logger.Fatal(
                    string.Format(Resources.Msg_Error_InternalActionUnknown, internalActIdKey)
                );

                if (!CmdLineOptions.ClOptions.NoGui
                    && !CmdLineOptions.ClOptions.Cascaded)
                {
                    MessageBox.Show(
                        BackgroundWindow.backgroundForm,
                        string.Format(Resources.Msg_Error_InternalActionUnknown, internalActIdKey),
                        Resources.Title_TornetecSetup, MessageBoxButtons.OK, MessageBoxIcon.Error
                    );
                }

                throw new ActionExecutionException(
                    string.Format(Resources.Msg_Error_InternalActionUnknown, internalActIdKey)
                );
            }

            //default argument string if condition evaluates to true:
            actionArgument = VariablePattern.ReplaceVariables(action.TrueActionArguments);



            //condition check: 

            bool bConditionMet = VariablePattern.EvaluateCondition(action.QueryValue);
            // With a false condition the function is not called and the method still returns true.
            if (!bConditionMet)
            {
                Log.Logger.Info("Condition evaluated false \"{0}\": Don't execute internal BootStrapper action.", action.Name);

                actionArgument = VariablePattern.ReplaceVariables(action.FalseActionArguments);
            }
            else
            {
                Log.Logger.Info("Condition evaluated true: execute internal BootStrapper action: \"{0}\"", action.Name);
                Log.Logger.Trace("Arguments = \"{0}\"", actionArgument);

                //execute while setup is waiting, show no hourglass
                InternalBsActionStore.ExecuteFunction(internalActIdKey, actionArgument, out actionResultString);

                // Success is judged only by the output text: empty or the finish marker pass,
                // anything else fails and sets InternalBSActionStoreErrorLevel_5.
                if (!string.IsNullOrEmpty(actionResultString) && !"BOOTSTRAPPER_FINISH_EXCECUTE".Equals(actionResultString) )
                {
                    ErrorState.InternalBSActionStoreErrorLevel_5 = -10000;
                    Log.Logger.Error("internal BootStrapper action returns: {0}", actionResultString);

                    return false;
                }
                
                Log.Logger.Info("Finished internal BootStrapper action: \"{0}\"", action.Name);

            }

            return true;
        }

        /// <summary>
        /// Stores the result strings from UI actions in an easily loadable ini file.
        /// </summary>
        /// <param name="saveFileName">Full path name of the ini file to write.</param>
        public void SaveResultStringsToIniFile(string saveFileName)
        {
            // A null or empty file name writes nothing and does not throw.
            if (!string.IsNullOrEmpty(saveFileName))
            {
                IniFileHandler iniFile = new IniFileHandler();

                // Only pre-MSI results are saved, and only those whose action is a UI action; each
                // goes into a section named after the action's Executable.
                foreach (KeyValuePair<uint, string> keyValuePair in PreMsiActionResults)
                {
                    Action action = PreMsiActions[keyValuePair.Key];
                    if (action.IsUI)
                    {
                        Section section = iniFile.Sections.GetSection(action.Executable);
                        if (section == null)
                        {
                            // A new section gets the setting g=true, which
                            // LoadResultStringsFromIniFile requires before it reads a section back
                            // as a UI result.
                            iniFile.Sections.AddSection(action.Executable);
                            iniFile.Sections.AddSetting("g", "true");
                        }
                        TextReader textReader;
                        string actionResultString;
                        if (PreMsiActionResults.TryGetValue(keyValuePair.Key, out actionResultString))
                        {
                            textReader = new StringReader(actionResultString);
                        }
                        else
                        {
                            textReader = new StringReader(string.Empty);
                        }

                        // Feature tree dialog output is saved line by line as f settings; reading
                        // stops at the first empty line, so lines after a blank one are not saved.
                        if (("FeatureTreeSelectionDialog" == action.Executable)
                            || ("NoFeatureTreeSelectionDialog" == action.Executable))
                        {
                            string resultLine = textReader.ReadLine();
                            while (!string.IsNullOrEmpty(resultLine))
                            {
                                iniFile.Sections.AddSetting("f", resultLine);
                                resultLine = textReader.ReadLine();
                            }
                        }
                        else
                        {
                            StringBuilder actionResultPropertyString = new StringBuilder();
                            StringBuilder actionResultFeatureString = new StringBuilder();
                            StringBuilder actionResultErrorString = new StringBuilder();
                            string resultLine = textReader.ReadLine();
                            while (!string.IsNullOrEmpty(resultLine))
                            {
                                // Other output is trimmed and grouped by prefix into SetProperty,
                                // SetFeature and Error lines, then written as p, f and e settings
                                // in that group order regardless of the original line order; lines
                                // with any other prefix are logged and dropped.
                                resultLine = resultLine.Trim();
                                if (resultLine.StartsWith("SetProperty"))
                                {
                                    actionResultPropertyString.AppendLine(resultLine);
                                }
                                else
                                    if (resultLine.StartsWith("SetFeature"))
                                    {
                                        actionResultFeatureString.AppendLine(resultLine);
                                    }
                                    else
                                        if (resultLine.StartsWith("Error"))
                                        {
                                            actionResultErrorString.AppendLine(resultLine);
                                        }
                                        else
                                        {
                                            Log.Logger.Error("Ignoring unknown action result command: \"{0}\".", resultLine);
                                        }
                                resultLine = textReader.ReadLine();
                            }

                            textReader = new StringReader(actionResultPropertyString.ToString());
                            resultLine = textReader.ReadLine();
                            while (!string.IsNullOrEmpty(resultLine))
                            {
                                iniFile.Sections.AddSetting("p", resultLine);
                                resultLine = textReader.ReadLine();
                            }
                            // Feature lines pass through Helpers.Compact before being split into f
                            // settings; LoadResultStringsFromIniFile applies Helpers.Expand to
                            // them when reading them back.
                            textReader = new StringReader(Helpers.Compact(actionResultFeatureString.ToString()));
                            resultLine = textReader.ReadLine();
                            while (!string.IsNullOrEmpty(resultLine))
                            {
                                iniFile.Sections.AddSetting("f", resultLine);
                                resultLine = textReader.ReadLine();
                            }
                            textReader = new StringReader(actionResultErrorString.ToString());
                            resultLine = textReader.ReadLine();
                            while (!string.IsNullOrEmpty(resultLine))
                            {
                                iniFile.Sections.AddSetting("e", resultLine);
                                resultLine = textReader.ReadLine();
                            }
                        }

                    }
                }

                // SystemInfo holds OS values and MAINPRODUCTCODE, the latter stored with its last
                // digit replaced by 0 through InstanceGuids.ReplaceLastDigit.
                // LoadResultStringsFromIniFile refuses a file without this section and compares
                // only MAINPRODUCTCODE from it.
                iniFile.Sections.AddSection("SystemInfo");

                iniFile.Sections.AddSetting("OSVersionMajor", Globals.Properties.GetProperty("OSVersionMajor"));
                iniFile.Sections.AddSetting("OSVersionMinor", Globals.Properties.GetProperty("OSVersionMinor"));
                iniFile.Sections.AddSetting("OSVersionBuild", Globals.Properties.GetProperty("OSVersionBuild"));
                iniFile.Sections.AddSetting("OSVersionRevision", Globals.Properties.GetProperty("OSVersionRevision"));
                iniFile.Sections.AddSetting("OSInstallLanguageId", Globals.Properties.GetProperty("OSInstallLanguageId"));
                iniFile.Sections.AddSetting("OSName", Globals.Properties.GetProperty("OSName"));
                iniFile.Sections.AddSetting("OSBitSize", Globals.Properties.GetProperty("OSBitSize"));

                {
                    //allow installation across different internal versions:

                    iniFile.Sections.AddSetting("MAINPRODUCTCODE",
                        InstanceGuids.ReplaceLastDigit(Globals.Properties.GetProperty("MAINPRODUCTCODE"), '0'));
                }

                // Write errors are logged and rethrown unchanged to the caller.
                try
                {
                    iniFile.WriteFile(saveFileName);
                }
                catch (Exception e)
                {
                    Log.Logger.Fatal("Can't write ini file \"{0}\", exception: \"{1}\"",
                        saveFileName, e.Message);
                    Log.Logger.Fatal(e.FullStackTrace());
                    throw;
                }
            }
        }

        /// <summary>
        /// Loads the saved UI action values from an ini file (written by SaveResultStringsToIniFile).
        /// </summary>
        /// <param name="loadFileName">Full path name of the ini file to load.</param>
        /// <returns><b>true</b> if load and interpretation was without fatal error.</returns>
        public bool LoadResultStringsFromIniFile(string loadFileName)
        {
            // loadOk turns false without an exception only for unknown keys inside a UI section; a
            // product code mismatch returns false directly, and every other problem ends in
            // InvalidOperationException.
            bool loadOk = true;

            Log.Logger.Info("Loading ini file \"{0}\".", loadFileName);

            IniFileHandler iniFileHandler = new IniFileHandler();

            try
            {
                // A file that cannot be read is reported as InvalidOperationException with the
                // original exception inside, before any state is changed.
                iniFileHandler.ReadFile(loadFileName);
            }
            catch (Exception e)
            {
                Log.Logger.Fatal("Can't read configuration file \"{0}\", exception: \"{1}\".",
                    loadFileName, e.Message);
                Log.Logger.Fatal(e.FullStackTrace());
                throw new InvalidOperationException(
                    string.Format(
                        "Can't read configuration file \"{0}\".",
                        loadFileName
                    ),
                    e
                );
            }


            try
            {
                Section section = iniFileHandler.Sections.GetSection("SystemInfo");
                if (section == null)
                {
                    Log.Logger.Error("No saved computer state found in configuration file \"{0}\".",
                        loadFileName);
                    // This exception is thrown inside the try, so the handler at the end catches
                    // it, clears LoadedPreMsiActionResults and rethrows it once more, wrapped
                    // under the interpretation message.
                    throw new InvalidOperationException(
                        String.Format(
                            "No saved computer state found in configuration file \"{0}\".",
                            loadFileName
                        )
                    );
                }

                // Test whether saved values for SystemInfo settings match to current OS  
                Log.Logger.Trace("Comparing the saved system settings with the active values.");
                bool settingsMatch = true;

                // Test MAINPRODUCTCODE

                //allow installation across different internal versions:
                string thisMainProductCode = Globals.Properties.GetProperty("MAINPRODUCTCODE");
                string savedMainProductCode = section.Setting("MAINPRODUCTCODE");

                // Helpers.ValidateMainProductCode decides whether the current and saved codes
                // match. A mismatch sets PreMsiErrorLevel_3 and returns false before any section
                // is read, so LoadedPreMsiActionResults is left as it was.
                settingsMatch &= Helpers.ValidateMainProductCode(thisMainProductCode, savedMainProductCode);

                if (!settingsMatch)
                {
                    ErrorState.PreMsiErrorLevel_3 = -100;
                    Log.Logger.Warn(Resources.Msg_ConfigFileIncompatible_Mpc);

                    if (!CmdLineOptions.ClOptions.NoGui
                        && !CmdLineOptions.ClOptions.Cascaded)
                    {
                        MessageBox.Show(
                            BackgroundWindow.backgroundForm,
                            Resources.Msg_ConfigFileIncompatible_Mpc,
                            Resources.Title_TornetecSetup,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
                    }

                    return false;
                }

                // The optional CustomFeatureTreeDeSelection section adds each value of its c key
                // to a shared list; other keys in that section are ignored.
                Section customTreeDeselection;
                // null is also ACCEPTED
                if (null != (customTreeDeselection =
                        iniFileHandler.Sections.GetSection("CustomFeatureTreeDeSelection")))
                {
                    Log.Logger.Trace("Found CustomFeatureTreeDeSelection section.");
                    foreach (KeyValuePair<string, IList<string>> keyValuePair in customTreeDeselection.Settings)
                    {
                        if ("c" == keyValuePair.Key)
                        {
                            foreach (string customDeselection in keyValuePair.Value)
                            {
                                Log.Logger.Trace("Found CustomFeatureTreeDeSelection:{0}",
                                    customDeselection);
                                Datastores.CustomFeatureTreeDeSelection.
                                    LoadedCustomFeatureTreeDeSelection.Add(customDeselection);
                            }
                        }
                    }
                }


                // Only sections whose g setting is exactly the string true are read as saved UI
                // results; sections without it, such as SystemInfo as written by
                // SaveResultStringsToIniFile, are only logged.
                foreach (string iniFileSectionName in iniFileHandler.Sections)
                {
                    Section iniFileSection = iniFileHandler.GetSection(iniFileSectionName);
                    Log.Logger.Trace("Section \"{0}\"", iniFileSectionName);

                    if (iniFileSection.ContainsSetting("g") && "true" == iniFileSection.Setting("g"))
                    {
                        // Such a section must be named after a known UI action; its rebuilt text
                        // is stored under the section name, replacing any earlier entry. An
                        // unknown name discards everything loaded so far and fails with an
                        // exception.
                        if (UIActions.Actions.ContainsKey(iniFileSection.Name))
                        {
                            StringBuilder stringBuilder = new StringBuilder();

                            // Feature tree sections are rebuilt from their non-empty f values, one
                            // per line, each ending in Environment.NewLine, which is why
                            // ExecuteUIAction compares against all and custom with that line end.
                            if (("FeatureTreeSelectionDialog" == iniFileSection.Name)
                                || ("NoFeatureTreeSelectionDialog" == iniFileSection.Name))
                            {
                                // Preselect FeatureTreeSelectionDialog State by ini file if defined
                                foreach (KeyValuePair<string, IList<string>> keyValuePair in
                                    iniFileSection.Settings)
                                {
                                    if ("f" == keyValuePair.Key)
                                    {
                                        foreach (string f in keyValuePair.Value)
                                        {
                                            if (!string.IsNullOrEmpty(f))
                                            {
                                                stringBuilder.AppendLine(f);
                                                Log.Logger.Trace("Ini file information \"{0}\"", f);
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Other sections rebuild the text in the order properties,
                                // features, errors, which is the order SaveResultStringsToIniFile
                                // writes them.
                                StringBuilder propertyString = new StringBuilder();
                                StringBuilder featureString = new StringBuilder();
                                StringBuilder errorString = new StringBuilder();

                                // iniFileSection.Settings == key + dictionary of values for each key
                                foreach (KeyValuePair<string, IList<string>> keyValuePair in
                                    iniFileSection.Settings)
                                {
                                    if ("p" == keyValuePair.Key)
                                    {
                                        foreach (string setting in keyValuePair.Value)
                                        {
                                            propertyString.AppendLine(setting);
                                        }
                                        continue;
                                    }

                                    if ("f" == keyValuePair.Key)
                                    {
                                        foreach (string setting in keyValuePair.Value)
                                        {
                                            featureString.AppendLine(setting);
                                        }
                                        continue;
                                    }

                                    if ("e" == keyValuePair.Key)
                                    {
                                        foreach (string setting in keyValuePair.Value)
                                        {
                                            errorString.AppendLine(setting);
                                        }
                                        continue;
                                    }

                                    if ("g" == keyValuePair.Key)
                                    {
                                        // Skip the 'g' part of the sections
                                        continue;
                                    }

                                    // An unknown key makes the method return false but does not
                                    // stop the load; the section's known keys are still used.
                                    loadOk = false;
                                    Log.Logger.Error("Unknown key: \"{0}\".", keyValuePair.Key);
                                    continue;
                                }

                                // Property lines are copied up to the first empty line.
                                TextReader textReader = new StringReader(propertyString.ToString());
                                string lineString = textReader.ReadLine();
                                while (!string.IsNullOrEmpty(lineString))
                                {
                                    stringBuilder.AppendLine(lineString);
                                    lineString = textReader.ReadLine();
                                }

                                if (featureString.Length > 0)
                                {
                                    if (featureString.ToString().Equals("all", StringComparison.OrdinalIgnoreCase))
                                    {
                                        stringBuilder.Append(featureString.ToString());
                                    }
                                    else
                                    {
                                        if (featureString.ToString().Equals("custom", StringComparison.OrdinalIgnoreCase))
                                        {
                                            stringBuilder.Append(featureString.ToString());
                                        }
                                        else
                                        {
                                            // Feature lines go through Helpers.Expand, the
                                            // counterpart of the Compact step used when saving,
                                            // and are copied up to the first empty line.
                                            textReader = new StringReader(Helpers.Expand(featureString.ToString()));
                                            lineString = textReader.ReadLine();
                                            while (!string.IsNullOrEmpty(lineString))
                                            {
                                                stringBuilder.AppendLine(lineString);
                                                lineString = textReader.ReadLine();
                                            }
                                        }
                                    }
                                }

                                // This may happen if there arent any errors to show.
                                textReader = new StringReader(errorString.ToString());
                                lineString = textReader.ReadLine();
                                while (!string.IsNullOrEmpty(lineString))
                                {
                                    stringBuilder.AppendLine(lineString);
                                    lineString = textReader.ReadLine();
                                }

                            }
                            // Save result string

                            this.LoadedPreMsiActionResults[iniFileSection.Name] = stringBuilder.ToString();
                        }
                        else
                        {
                            loadOk = false;
                            Log.Logger.Fatal(
                                "Invalid ini file: no UI action with the same name as section \"{0}\" found.",
                                iniFileSection.Name
                            );
                            LoadedPreMsiActionResults.Clear();
                            throw new InvalidOperationException(
                                string.Format(
                                    "Invalid ini file: no UI action with the same name as section \"{0}\" found.",
                                    iniFileSection.Name
                                )
                            );
                        }
                    }
                    else
                    {
                        Log.Logger.Trace(
                            "Ignoring ini file section \"{0}\": contains no \"gui\" setting.",
                            iniFileSection.Name);
                    }
                }

            }
            catch (Exception e)
            {
                // Every exception from the interpretation step, including the ones thrown above,
                // clears the loaded results, sets PreMsiErrorLevel_3 and is rethrown as
                // InvalidOperationException with the original inside.
                loadOk = false;
                Log.Logger.Fatal("Error interpreting configuration file \"{0}\". Reason: \"{1}\".",
                    loadFileName, e.Message);
                Log.Logger.Fatal(e.FullStackTrace());
                ErrorState.PreMsiErrorLevel_3 = -100;
                LoadedPreMsiActionResults.Clear();
                throw new InvalidOperationException(
                    string.Format(
                        "Error interpreting configuration file \"{0}\".",
                        loadFileName
                    ),
                    e
                );
            }
            return loadOk;
        }

        /// <summary>
        /// Checks whether the value given for a system setting, read from an ini file,  
        /// matches the current value.
        /// </summary>
        /// <param name="settingName">Name of the system setting.</param>
        /// <param name="savedSystemInfo">Section of the saved ini file with saved system settings.</param>
        /// <returns><b>true</b> if match, <b>false</b> else</returns>
        private static bool CheckSavedSystemSetting(
            string settingName, Section savedSystemInfo
            )
        {
            // A setting missing from the saved section counts as a mismatch; otherwise the saved
            // and current strings must be equal under ordinal comparison, so a null current value
            // never matches a saved one.
            string savedValue = savedSystemInfo.Setting(settingName);
            string currentValue = Globals.Properties.GetProperty(settingName);

            if (null == savedValue
                || currentValue != savedValue
                )
            {
                ErrorState.PreMsiErrorLevel_3 = -100;
                Log.Logger.Error("Value {0} does not match. Saved: \"{1}\", active: \"{2}\".", settingName,
                    savedValue, currentValue);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Converts an <see cref="ActionStore"/> list into an unescaped string.
        /// </summary>
        /// <param name="actionList">The action list to convert.</param>
        /// <returns>The <see cref="string"/> representation of the action list.</returns>
        public static string ActionListToString(SortedList<uint, Action> actionList)
        {
            // Each action becomes one line of eleven fields, each wrapped in angle brackets, in
            // the order SequenceNumber, Name, IsUI, IsVital, ExecutePostMsiInstall, IsInternal,
            // Executable, TrueActionArguments, FalseActionArguments, QueryValue, UiErrorMessage,
            // which is the order the regex in ActionListFromString expects. Booleans are written
            // as True or False, which bool.Parse accepts; only the last five fields go through
            // Parser.EscapeSaveString.
            StringBuilder stringBuilder = new StringBuilder();

            try
            {
                foreach (KeyValuePair<uint, Action> keyValuePair in actionList)
                {

                    stringBuilder.Append("<");
                    stringBuilder.Append(keyValuePair.Value.SequenceNumber);

                    stringBuilder.Append("><");
                    stringBuilder.Append(keyValuePair.Value.Name);

                    stringBuilder.Append("><");
                    stringBuilder.Append(keyValuePair.Value.IsUI);

                    stringBuilder.Append("><");
                    stringBuilder.Append(keyValuePair.Value.IsVital);

                    stringBuilder.Append("><");
                    stringBuilder.Append(keyValuePair.Value.ExecutePostMsiInstall);

                    stringBuilder.Append("><");
                    stringBuilder.Append(keyValuePair.Value.IsInternal);

                    stringBuilder.Append("><");
                    stringBuilder.Append(Parser.EscapeSaveString(keyValuePair.Value.Executable));

                    stringBuilder.Append("><");
                    stringBuilder.Append(Parser.EscapeSaveString(keyValuePair.Value.TrueActionArguments));

                    stringBuilder.Append("><");
                    stringBuilder.Append(Parser.EscapeSaveString(keyValuePair.Value.FalseActionArguments));

                    stringBuilder.Append("><");
                    stringBuilder.Append(Parser.EscapeSaveString(keyValuePair.Value.QueryValue));

                    stringBuilder.Append("><");
                    stringBuilder.Append(Parser.EscapeSaveString(keyValuePair.Value.UiErrorMessage));
                    stringBuilder.AppendLine(">");
                }
            }
            catch (Exception e)
            {
                // Any failure while building the text is logged with the exception and reported as
                // InvalidOperationException.
                ErrorState.PreMsiErrorLevel_3 = -100;
                Log.Logger.Error("Can't save the action list: exception \"{0}\".",
                    e);
                throw new InvalidOperationException(
                    "Can't save the action list"
                );
            }

            // The whole text goes through Helpers.Compact; ActionListFromString applies
            // Helpers.Expand before splitting it into lines.
            return Helpers.Compact(stringBuilder.ToString());
        }

        /// <summary>
        /// Converts an unescaped string into an <see cref="ActionStore"/> list.
        /// </summary>
        /// <param name="actionListInfoString">The string representation of the action list.</param>
        /// <param name="actionList">The action list to construct.</param>
        /// <returns><b>true</b> if reconstruction was successful, <b>false</b> else.</returns>
        public static bool ActionListFromString(
            string actionListInfoString, out SortedList<uint, Action> actionList
            )
        {
            Log.Logger.Trace("Loading action list from string.");

            // actionList is always assigned and is left empty whenever the method returns false.
            actionList = new SortedList<uint, Action>();
            bool ok = true;
            try
            {
                using (TextReader textReader = new StringReader(Helpers.Expand(actionListInfoString)))
                {
                    string nextLine = textReader.ReadLine();
                    // Reading stops at the end of the text, at the first empty line, or after the
                    // first line that does not match.
                    while (!string.IsNullOrEmpty(nextLine)
                           && ok != false)
                    {
                        // The first six fields must be non-empty and no field may contain a
                        // closing angle bracket; the pattern is not anchored, so text before the
                        // first field or after the last one is ignored.
                        Match match =
                            Regex.Match(nextLine,
                                        @"<(?<SequenceNumber>[^>]+)><(?<Name>[^>]+)><" +
                                        @"(?<IsUI>[^>]+)><(?<IsVital>[^>]+)><" +
                                        @"(?<ExecutePostMsiInstall>[^>]+)><(?<IsInternal>[^>]+)>" +
                                        @"<(?<Executable>[^>]*)><"
                                        + @"(?<TrueActionArguments>[^>]*)><" + @"(?<FalseActionArguments>[^>]*)><" +
                                        @"(?<QueryValue>[^>]*)><" + @"(?<UiErrorMessage>[^>]*)>"
                                );
                        if (match.Success)
                        {
                            // uint.Parse and bool.Parse throw on values such as -1 or yes; the
                            // handler below turns that into a false return and an empty list.
                            uint SequenceNumber = uint.Parse(match.Groups["SequenceNumber"].Captures[0].ToString());
                            string Name = match.Groups["Name"].Captures[0].ToString();
                            bool IsUI = bool.Parse(match.Groups["IsUI"].Captures[0].ToString());
                            bool IsVital = bool.Parse(match.Groups["IsVital"].Captures[0].ToString());
                            bool ExecutePostMsiInstall = bool.Parse(match.Groups["ExecutePostMsiInstall"].Captures[0].ToString());
                            bool IsInternal = bool.Parse(match.Groups["IsInternal"].Captures[0].ToString());
                            string Executable = Parser.UnescapeSaveString(match.Groups["Executable"].Captures[0].ToString());
                            string TrueActionArguments = Parser.UnescapeSaveString(match.Groups["TrueActionArguments"].Captures[0].ToString());
                            string FalseActionArguments = Parser.UnescapeSaveString(match.Groups["FalseActionArguments"].Captures[0].ToString());
                            string QueryValue = Parser.UnescapeSaveString(match.Groups["QueryValue"].Captures[0].ToString());
                            string UiErrorMessage = Parser.UnescapeSaveString(match.Groups["UiErrorMessage"].Captures[0].ToString());

                            Action action = new Action();
                            action.SequenceNumber = SequenceNumber;
                            action.Name = Name;
                            action.IsUI = IsUI;
                            action.IsVital = IsVital;
                            action.ExecutePostMsiInstall = ExecutePostMsiInstall;
                            action.IsInternal = IsInternal;
                            action.Executable = Executable;

                            action.TrueActionArguments = TrueActionArguments;
                            action.FalseActionArguments = FalseActionArguments;
                            action.QueryValue = QueryValue;
                            action.UiErrorMessage = UiErrorMessage;

                            // For a repeated sequence number the first definition is kept; later
                            // ones are only logged at Debug level and do not make the result
                            // false.
                            if (!actionList.ContainsKey(SequenceNumber))
                            {
                                actionList.Add(SequenceNumber, action);
                            }
                            else
                            {
                                string reason = string.Format("Bootstrapper action with sequence number {0} has multiple definitions in bootstrapper.data.", SequenceNumber);
                                Log.Logger.Debug(reason);
                            }
                        }
                        else
                        {
                            // One line that does not match makes the whole result empty and false,
                            // even when earlier lines were valid.
                            Log.Logger.Error("Error parsing action list line: \"{0}\".", nextLine);
                            ok = false;
                            actionList.Clear();
                            break;
                        }
                        nextLine = textReader.ReadLine();
                    }
                }
            }
            catch (Exception e)
            {
                // Exceptions are not passed on: they are logged, and the caller sees false and an
                // empty list.
                Log.Logger.Fatal("Can't reconstruct action list from string. Exception: \"{0}\".",
                    e.Message);
                ok = false;
                actionList.Clear();
            }

            Log.Logger.Trace("Finished loading action list from string.");
            return ok;
        }

        #endregion

    }
}
