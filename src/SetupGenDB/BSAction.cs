namespace torneTec.SetupGen.SetupGenDB
{
    /// <summary>
    /// One row of the bootstrapper action table of an installation set: what to run, when, with which
    /// arguments for a true or false condition.
    /// </summary>
    public class BSAction
    {
        #region Properties
        /// <summary>
        /// The name of the action.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The condition that selects the true or the false arguments.
        /// </summary>
        public string QueryValue { get; set; }

        /// <summary>
        /// True for an action that shows a wizard page.
        /// </summary>
        public bool IsUI { get; set; }

        /// <summary>
        /// The program, the wizard page or the internal function to run.
        /// </summary>
        public string Executable { get; set; }

        /// <summary>
        /// The arguments when the condition is true.
        /// </summary>
        public string TrueActionArguments { get; set; }

        /// <summary>
        /// The arguments when the condition is false.
        /// </summary>
        public string FalseActionArguments { get; set; }

        /// <summary>
        /// The error message of the action table row.
        /// </summary>
        public string UiErrorMessage { get; set; }

        /// <summary>
        /// True when a failure of the action stops the setup.
        /// </summary>
        public bool IsVital { get; set; }

        /// <summary>
        /// True for an action that runs after the packages are installed.
        /// </summary>
        public bool ExecutePostMsiInstall { get; set; }

        /// <summary>
        /// The position of the action in its list.
        /// </summary>
        public uint SequenceNumber { get; set; }

        /// <summary>
        /// True for a function of the bootstrapper itself.
        /// </summary>
        public bool IsInternal { get; set; }
        #endregion
    }
}
