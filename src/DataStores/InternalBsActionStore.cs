/*
 * Runs the bootstrapper's built-in setup steps by name, inside the current process. An instance of
 * InternalBsActionStore fills a dictionary with the known action names. The static ExecuteFunction
 * does not read that dictionary: it compares the name against its own chain of string literals and
 * passes the raw argument string to the matching private Local* routine. Each routine parses its
 * own arguments, mostly by splitting on ';' (some on a space) for CmdArgParser, calls a helper
 * class, and turns the exceptions it catches into an error text in its out parameter. Its boolean
 * tells ExecuteFunction whether to log success or to set the shared ErrorState value and log an
 * error. Many routines read or write global properties and the shared Globals.MATLABStore, so an
 * action can depend on state left by an earlier one.
 */
namespace torneTec.SetupGen.Bootstrapper.DataStores
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    using torneTec.SetupGen.Bootstrapper.ErrorStates;
    using torneTec.SetupGen.Bootstrapper.InternalBSFunctions;
    using torneTec.SetupGen.Helpers;
    using torneTec.SetupGen.Helpers.Logging;

    /// <summary>
    /// Provides storage for the internal actions of the bootstrapper.
    /// </summary>
    public class InternalBsActionStore
    {
        /// <summary>
        /// Contains all internal supported actions.
        /// </summary>
        private Dictionary<string, InternalBSAction> internalBsActions = new Dictionary<string, InternalBSAction>();

        /// <summary>
        /// Initializes a new instance of the <see cref="InternalBsActionStore" /> class.
        /// </summary>        
        public InternalBsActionStore()
        {
            // initialize knowledge about executables
            InternalBSAction internalBsActionObject = new InternalBSAction("CreateInstallationSetInstance");
            // Dictionary.Add throws ArgumentException when the key is already present, so each
            // action name may appear only once in this constructor, and constructing a second
            // store in the same process is fine because each instance has its own dictionary. In
            // every entry here the key and the name given to InternalBSAction are the same
            // literal, so a lookup by key returns an object carrying that same name.
            this.internalBsActions.Add("CreateInstallationSetInstance", internalBsActionObject);

            // The one local variable is reused for every registration. Each assignment creates a
            // new InternalBSAction before Add is called, so every dictionary value is a separate
            // object, not one object stored under many keys.
            internalBsActionObject = new InternalBSAction("CreateInstallationSetInstanceProduct");
            this.internalBsActions.Add("CreateInstallationSetInstanceProduct", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("ConfigureMatlab");
            this.internalBsActions.Add("ConfigureMatlab", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("CreateLicenseStore");
            this.internalBsActions.Add("CreateLicenseStore", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("ConfigureConfigurationDesk");
            this.internalBsActions.Add("ConfigureConfigurationDesk", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("RCPHIL");
            this.internalBsActions.Add("RCPHIL", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("XILAPI");
            this.internalBsActions.Add("XILAPI", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("General");
            this.internalBsActions.Add("General", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("AUDConnectAndSync");
            this.internalBsActions.Add("AUDConnectAndSync", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("AutomationDesk");
            this.internalBsActions.Add("AutomationDesk", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("AUDCreateShortcuts");
            this.internalBsActions.Add("AUDCreateShortcuts", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("AUDRemoveShortcuts");
            this.internalBsActions.Add("AUDRemoveShortcuts", internalBsActionObject);
            
            internalBsActionObject = new InternalBSAction("AUDDeleteFile");
            this.internalBsActions.Add("AUDDeleteFile", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("InstallMSIFile");
            this.internalBsActions.Add("InstallMSIFile", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("InstallGlobalResources");
            this.internalBsActions.Add("InstallGlobalResources", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("RepairModifyCascadedSetup");
            this.internalBsActions.Add("RepairModifyCascadedSetup", internalBsActionObject);            

            internalBsActionObject = new InternalBSAction("SetDefaultProperty");
            this.internalBsActions.Add("SetDefaultProperty", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("UninstallOldDeviceDriverPackage");
            this.internalBsActions.Add("UninstallOldDeviceDriverPackage", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("InstallSQLServer");
            this.internalBsActions.Add("InstallSQLServer", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("SDCreateSKVFile");
            this.internalBsActions.Add("SDCreateSKVFile", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("SDRemoveSKVFile");
            this.internalBsActions.Add("SDRemoveSKVFile", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("SetMatlabIntegrationInstallationSetDirectory");
            // From here on most registrations go through the InternalBsActions property rather
            // than the field. The getter returns the field itself, so both forms add to the same
            // dictionary and the mix has no effect on the result.
            this.InternalBsActions.Add("SetMatlabIntegrationInstallationSetDirectory", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("ConfigurePredefinedInstallationSetInfo");
            this.InternalBsActions.Add("ConfigurePredefinedInstallationSetInfo", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("ConfigurePredefinedInstallationSetProductEntry");
            this.InternalBsActions.Add("ConfigurePredefinedInstallationSetProductEntry", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("ConfigureSystemDeskStandard");
            this.InternalBsActions.Add("ConfigureSystemDeskStandard", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("ConfigurePredefinedInstallationSetInfoDSOffSim");
            this.InternalBsActions.Add("ConfigurePredefinedInstallationSetInfoDSOffSim", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("ConfigureModelCompare");
            this.InternalBsActions.Add("ConfigureModelCompare", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("CheckOldMOC");
            this.InternalBsActions.Add("CheckOldMOC", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("ConfigureTargetLink");
            this.InternalBsActions.Add("ConfigureTargetLink", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("CheckOldTL");
            this.InternalBsActions.Add("CheckOldTL", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("ConfigurePredefinedInstallationSetInfoOfflineSimulator");
            this.InternalBsActions.Add("ConfigurePredefinedInstallationSetInfoOfflineSimulator", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("RepairMSIFile");
            this.InternalBsActions.Add("RepairMSIFile", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("ISIRemoveProductEntry");
            this.InternalBsActions.Add("ISIRemoveProductEntry", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("CheckSDInstalled");
            this.InternalBsActions.Add("CheckSDInstalled", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("ConfigureOfflineSimulator");
            this.InternalBsActions.Add("ConfigureOfflineSimulator", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("CDNGCreatePlatformManagerShortcut");
            this.InternalBsActions.Add("CDNGCreatePlatformManagerShortcut", internalBsActionObject);            
            
            internalBsActionObject = new InternalBSAction("ConfigureDataDictionaryManager");
            this.InternalBsActions.Add("ConfigureDataDictionaryManager", internalBsActionObject);
            
            internalBsActionObject = new InternalBSAction("ConfigureControlDeskNG");
            this.internalBsActions.Add("ConfigureControlDeskNG", internalBsActionObject);
            
            internalBsActionObject = new InternalBSAction("CreateCDNGLoaaderHelpDeskShortcut");
            this.InternalBsActions.Add("CreateCDNGLoaaderHelpDeskShortcut", internalBsActionObject);
            
            internalBsActionObject = new InternalBSAction("CreateCDNGHelpDeskShortcut");
            this.InternalBsActions.Add("CreateCDNGHelpDeskShortcut", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("RemoveCDNGHelpDeskShortcut");
            this.InternalBsActions.Add("RemoveCDNGHelpDeskShortcut", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("CreateHILAPIMaintenanceShortcut");
            this.InternalBsActions.Add("CreateHILAPIMaintenanceShortcut", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("RemoveHILAPIMaintenanceShortcut");
            this.InternalBsActions.Add("RemoveHILAPIMaintenanceShortcut", internalBsActionObject);
            
            internalBsActionObject = new InternalBSAction("CDNGConfigureIn2softPduapiIni");
            this.InternalBsActions.Add("CDNGConfigureIn2softPduapiIni", internalBsActionObject);
            
            internalBsActionObject = new InternalBSAction("ControlDeskNGInstallDSCANApi");
            this.InternalBsActions.Add("ControlDeskNGInstallDSCANApi", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("CDNGConfigureIn2softConfigXml");
            this.InternalBsActions.Add("CDNGConfigureIn2softConfigXml", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("ConfigureControlDeskNGPluginsXml");
            this.InternalBsActions.Add("ConfigureControlDeskNGPluginsXml", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("CDNGConfigurePythonSearchPath");
            this.InternalBsActions.Add("CDNGConfigurePythonSearchPath", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("ConfigurePythonExtensionsSearchPath");
            this.InternalBsActions.Add("ConfigurePythonExtensionsSearchPath", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("ConfigurePythonExtensions");
            this.InternalBsActions.Add("ConfigurePythonExtensions", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("PythonExtensionsCreateMaintenanceShortcut");
            this.InternalBsActions.Add("PythonExtensionsCreateMaintenanceShortcut", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("PythonExtensionsRemoveMaintenanceShortcut");
            this.InternalBsActions.Add("PythonExtensionsRemoveMaintenanceShortcut", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("RTTRemoveMaintenanceShortcut");
            this.InternalBsActions.Add("RTTRemoveMaintenanceShortcut", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("RTTConfigureRtt");
            this.InternalBsActions.Add("RTTConfigureRtt", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("RTTCleanupRtt");
            this.InternalBsActions.Add("RTTCleanupRtt", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("ECUFlashProgrammingToolCreateFileAssociations");
            this.InternalBsActions.Add("ECUFlashProgrammingToolCreateFileAssociations", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("CDNGCleanUpPythonSearchPath");
            this.InternalBsActions.Add("CDNGCleanUpPythonSearchPath", internalBsActionObject);
            
            internalBsActionObject = new InternalBSAction("CleanUpPythonExtensionsSearchPath");
            this.InternalBsActions.Add("CleanUpPythonExtensionsSearchPath", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("ConfigureMsiPythonPath");
            this.InternalBsActions.Add("ConfigureMsiPythonPath", internalBsActionObject);
            
            internalBsActionObject = new InternalBSAction("CompilePythonFiles");
            this.InternalBsActions.Add("CompilePythonFiles", internalBsActionObject);
            
            internalBsActionObject = new InternalBSAction("RemoveCompiledPythonFiles");
            this.InternalBsActions.Add("RemoveCompiledPythonFiles", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("CopyPython251SetupFiles");
            this.InternalBsActions.Add("CopyPython251SetupFiles", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("CopyMCD3ClientSetupFiles");
            this.InternalBsActions.Add("CopyMCD3ClientSetupFiles", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("CopyRealTimeTestingSetupFiles");
            this.InternalBsActions.Add("CopyRealTimeTestingSetupFiles", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("InstallRealTimeTestingSetup");
            this.InternalBsActions.Add("InstallRealTimeTestingSetup", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("ModifyRealTimeTestingSetup");
            this.InternalBsActions.Add("ModifyRealTimeTestingSetup", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("ExecuteCustomBatchFile");
            this.InternalBsActions.Add("ExecuteCustomBatchFile", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("RunBootstrapperSetup");
            this.InternalBsActions.Add("RunBootstrapperSetup", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("PrepareUpdateBsMsi");
            this.InternalBsActions.Add("PrepareUpdateBsMsi", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("SetInstallRefCount");
            this.InternalBsActions.Add("SetInstallRefCount", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("ForceReboot");
            this.internalBsActions.Add("ForceReboot", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("InitializeMatlabIntegrationInfo");
            this.InternalBsActions.Add("InitializeMatlabIntegrationInfo", internalBsActionObject);
            
            internalBsActionObject = new InternalBSAction("RemoveEmptyDirectoryRecursive");
            this.InternalBsActions.Add("RemoveEmptyDirectoryRecursive", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("SetVersionStringForISIxml");
            this.InternalBsActions.Add("SetVersionStringForISIxml", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("SetProductInstalledFlagISIxml");
            this.InternalBsActions.Add("SetProductInstalledFlagISIxml", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("DeleteProductConfig");
            this.InternalBsActions.Add("DeleteProductConfig", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("ShowPreferredMATLABDialog");
            this.InternalBsActions.Add("ShowPreferredMATLABDialog", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("SetReadonlyFlagToFile");
            this.InternalBsActions.Add("SetReadonlyFlagToFile", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("OfflineSimulatorCreateSKVFile");
            this.InternalBsActions.Add("OfflineSimulatorCreateSKVFile", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("OfflineSimulatorRemoveSKVFile");
            this.InternalBsActions.Add("OfflineSimulatorRemoveSKVFile", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("DCIGSISetupRegistry");
            this.InternalBsActions.Add("DCIGSISetupRegistry", internalBsActionObject);
            
            internalBsActionObject = new InternalBSAction("DCIGSIDeleteRegistry");
            this.InternalBsActions.Add("DCIGSIDeleteRegistry", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("RemoveOldDCIConfigTool");
            this.InternalBsActions.Add("RemoveOldDCIConfigTool", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("RemoveOldDCIGSIConfigPackage");
            this.InternalBsActions.Add("RemoveOldDCIGSIConfigPackage", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("DCIDeleteRegistry");
            this.InternalBsActions.Add("DCIDeleteRegistry", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("DCISetupRegistry");
            this.InternalBsActions.Add("DCISetupRegistry", internalBsActionObject);

            internalBsActionObject = new InternalBSAction("RemoveOnlySingleFile");
            // A registration alone does not make an action runnable. ExecuteFunction is static,
            // never reads this dictionary, and runs only names that also have a branch in its
            // if/else chain, so a new action needs an entry here and a branch there.
            this.InternalBsActions.Add("RemoveOnlySingleFile", internalBsActionObject);
        }

        /// <summary>
        /// Gets the internal supported actions.
        /// </summary>
        public Dictionary<string, InternalBSAction> InternalBsActions
        {
            // The getter has no setter counterpart, so the field cannot be replaced from outside.
            // The dictionary it holds can still be changed.
            get
            {
                // Returns the live dictionary, not a copy. A caller that adds or removes entries
                // changes what every other user of this store sees.
                return this.internalBsActions;
            }
        }

        /// <summary>
        /// Executes an internal function.
        /// </summary>
        /// <param name="actionname">action to be executed</param>
        /// <param name="args">arguments for the action</param>
        /// <param name="result">execution result, null on success, error message otherwise</param>
        public static void ExecuteFunction(string actionname, string args, out string result)
        {
            // succeeded starts false. A name that matches no branch leaves it false and reaches
            // the failure path at the end without any routine having run.
            bool succeeded = false;
            // "Not defined" stays in result only when no branch matches. Because it is non-empty,
            // the failure path keeps it as the error text instead of replacing it with the generic
            // message, and the error log shows it.
            result = "Not defined";
            // The trace is written before the name is checked, so it appears even for names that
            // run no routine.
            Log.Logger.Trace("Entering Execute Function method");

            // string.Equals on an instance compares ordinally and with case, so "configurematlab"
            // matches no branch and fails as "Not defined". A null actionname throws
            // NullReferenceException here, before any logging of success or failure. Every branch
            // tests for equality, so the order of the branches does not change which routine runs.
            if (actionname.Equals("CreateInstallationSetInstance"))
            {
                // Each routine assigns result through its out parameter, replacing "Not defined",
                // and nearly all of them first set it to string.Empty. A routine that fails
                // without writing a message leaves result empty for the fallback text below.
                succeeded = LocalCreateInstallationSetInstance(args, out result);
            }
            else if (actionname.Equals("CreateInstallationSetInstanceProduct"))
            {
                succeeded = LocalCreateInstallationSetInstanceProduct(args, out result);
            }
            else if (actionname.Equals("ConfigureMatlab"))
            {
                succeeded = LocalConfigureMatlab(args, out result);
            }
            else if (actionname.Equals("CreateLicenseStore"))
            {
                // This is the one branch that drops args, because LocalCreateLicenseStore takes no
                // argument string.
                succeeded = LocalCreateLicenseStore(out result);
            }
            else if (actionname.Equals("ConfigureConfigurationDesk"))
            {
                succeeded = LocalConfigureConfigurationDesk(args, out result);
            }
            else if (actionname.Equals("RCPHIL"))
            {
                succeeded = LocalRCPHIL(args, out result);
            }
            else if (actionname.Equals("XILAPI"))
            {
                succeeded = LocalXILAPI(args, out result);
            }
            else if (actionname.Equals("General"))
            {
                // General, RCPHIL, XILAPI, AUDConnectAndSync and AutomationDesk choose a
                // second-level command inside their routine, based on the text of args, so one
                // action name here covers several operations.
                succeeded = LocalGeneral(args, out result);
            }
            else if (actionname.Equals("AUDConnectAndSync"))
            {
                succeeded = LocalAUDConnectAndSync(args, out result);
            }
            else if (actionname.Equals("AutomationDesk"))
            {
                succeeded = LocalAutomationDesk(args, out result);
            }
            else if (actionname.Equals("AUDCreateShortcuts"))
            {
                succeeded = LocalAUDCreateShortcuts(args, out result);
            }
            else if (actionname.Equals("AUDRemoveShortcuts"))
            {
                succeeded = LocalAUDRemoveShortcuts(args, out result);
            }
            else if (actionname.Equals("AUDDeleteFile"))
            {
                succeeded = LocalAUDDeleteFile(args, out result);
            }
            else if (actionname.Equals("InstallMSIFile"))
            {
                succeeded = LocalInstallMSIFile(args, out result);
            }
            else if (actionname.Equals("InstallGlobalResources"))
            {
                succeeded = LocalInstallGlobalResources(args, out result);
            }
            else if (actionname.Equals("RepairModifyCascadedSetup"))
            {
                succeeded = LocalRepairModifyCascadedSetup(args, out result);
            }           
            else if (actionname.Equals("SetDefaultProperty"))
            {
                succeeded = LocalSetDefaultProperty(args, out result);
            }
            else if (actionname.Equals("UninstallOldDeviceDriverPackage"))
            {
                succeeded = LocalUninstallOldDeviceDriverPackage(args, out result);
            }
            else if (actionname.Equals("InstallSQLServer"))
            {
                succeeded = LocalInstallSQLServer(args, out result);
            }
            else if (actionname.Equals("SDCreateSKVFile"))
            {
                succeeded = LocalSdCreateSkvFile(args, out result);
            }
            else if (actionname.Equals("SDRemoveSKVFile"))
            {
                succeeded = LocalSdRemoveSkvFile(args, out result);
            }
            else if (actionname.Equals("SetMatlabIntegrationInstallationSetDirectory"))
            {
                succeeded = LocalSetMatlabIntegrationInstallationSetDirectory(args, out result);
            }
            else if (actionname.Equals("ConfigurePredefinedInstallationSetInfo"))
            {
                // The action name and the routine name differ here:
                // ConfigurePredefinedInstallationSetInfo runs
                // LocalAlterPredefinedInstallationSetInstance.
                succeeded = LocalAlterPredefinedInstallationSetInstance(args, out result);
            }
            else if (actionname.Equals("ConfigurePredefinedInstallationSetProductEntry"))
            {
                // In the same way, ConfigurePredefinedInstallationSetProductEntry runs
                // LocalAlterPredefinedInstallationSetProductEntry.
                succeeded = LocalAlterPredefinedInstallationSetProductEntry(args, out result);
            }
            else if (actionname.Equals("ConfigureSystemDeskStandard"))
            {
                succeeded = LocalConfigureSystemDeskStandard(args, out result);
            }
            else if (actionname.Equals("ConfigurePredefinedInstallationSetInfoDSOffSim"))
            {
                succeeded = LocalConfigurePredefinedInstallationSetInfoDSOffsim(args, out result);
            }
            else if (actionname.Equals("ConfigureModelCompare"))
            {
                succeeded = LocalConfigureModelCompare(args, out result);
            }
            else if (actionname.Equals("CheckOldMOC"))
            {
                succeeded = LocalCheckOldMOC(args, out result);
            }
            else if (actionname.Equals("ConfigureTargetLink"))
            {
                succeeded = LocalConfigureTargetLink(args, out result);
            }
            else if (actionname.Equals("CheckOldTL"))
            {
                succeeded = LocalCheckOldTL(args, out result);
            }
            else if (actionname.Equals("ConfigurePredefinedInstallationSetInfoOfflineSimulator"))
            {
                succeeded = LocalConfigurePredefinedInstallationSetInfoOfflineSimulator(args, out result);
            }
            else if (actionname.Equals("ISIRemoveProductEntry"))
            {
                succeeded = LocalISIRemoveProductEntry(args, out result);
            }
            else if (actionname.Equals("RepairMSIFile"))
            {
                succeeded = LocalRepairMsiFile(args, out result);
            }
            else if (actionname.Equals("CheckSDInstalled"))
            {
                succeeded = LocalCheckSDInstalled(args, out result);
            }
            else if (actionname.Equals("ConfigureOfflineSimulator"))
            {
                succeeded = LocalConfigureOfflineSimulator(args, out result);
            }
            else if (actionname.Equals("CDNGCreatePlatformManagerShortcut"))
            {
                succeeded = LocalCDNGCreatePlatformManagerShortcut(args, out result);
            }
            else if (actionname.Equals("ConfigureDataDictionaryManager"))
            {
                succeeded = LocalConfigureDataDictionaryManager(args, out result);
            }
            else if (actionname.Equals("ConfigureControlDeskNG"))
            {
                succeeded = LocalConfigureControlDeskNG(args, out result);
            }
            else if (actionname.Equals("CreateCDNGLoaaderHelpDeskShortcut"))
            {
                succeeded = LocalCreateCDNGLoaaderHelpDeskShortcut(args, out result);
            }
            else if (actionname.Equals("CreateCDNGHelpDeskShortcut"))
            {
                succeeded = LocalCreateCDNGHelpDeskShortcut(args, out result);
            }
            else if (actionname.Equals("RemoveCDNGHelpDeskShortcut"))
            {
                succeeded = LocalRemoveCDNGHelpDeskShortcut(args, out result);
            }
            else if (actionname.Equals("CreateHILAPIMaintenanceShortcut"))
            {
                succeeded = LocalCreateHILAPIMaintenanceShortcut(args, out result);
            }
            else if (actionname.Equals("RemoveHILAPIMaintenanceShortcut"))
            {
                succeeded = LocalRemoveHILAPIMaintenanceShortcut(args, out result);
            }            
            else if (actionname.Equals("CDNGConfigureIn2softConfigXml"))
            {
                succeeded = LocalCDNGConfigureIn2softConfigXml(args, out result);
            }
            else if (actionname.Equals("CDNGConfigureIn2softPduapiIni"))
            {
                succeeded = LocalCDNGConfigureIn2softPduapiIni(args, out result);
            }
            else if (actionname.Equals("ConfigureControlDeskNGPluginsXml"))
            {
                succeeded = LocalConfigureControlDeskNGPluginsXml(args, out result);
            }
            else if (actionname.Equals("CDNGConfigurePythonSearchPath"))
            {
                succeeded = LocalCDNGConfigurePythonSearchPath(args, out result);
            }
            else if (actionname.Equals("ConfigurePythonExtensionsSearchPath"))
            {
                succeeded = LocalConfigurePythonExtensionsSearchPath(args, out result);
                
            }
            else if (actionname.Equals("PythonExtensionsCreateMaintenanceShortcut"))
            {
                succeeded = LocalPythonExtensionsCreateMaintenanceShortcut(args, out result);

            }
            else if (actionname.Equals("PythonExtensionsRemoveMaintenanceShortcut"))
            {
                succeeded = LocalPythonExtensionsRemoveMaintenanceShortcut(args, out result);
            }
            else if (actionname.Equals("RTTRemoveMaintenanceShortcut"))
            {
                succeeded = LocalRTTRemoveMaintenanceShortcut(args, out result);

            }
            else if (actionname.Equals("RTTConfigureRtt"))
            {
                succeeded = LocalRTTConfigureRtt(args, out result);

            }
            else if (actionname.Equals("RTTCleanupRtt"))
            {
                succeeded = LocalRTTCleanupRtt(args, out result);

            }
            else if (actionname.Equals("ECUFlashProgrammingToolCreateFileAssociations"))
            {
                succeeded = LocalECUFlashProgrammingToolCreateFileAssociations(args, out result);
            }
            else if (actionname.Equals("CDNGCleanUpPythonSearchPath"))
            {
                succeeded = LocalCDNGCleanUpPythonSearchPath(args, out result);
            }
            else if (actionname.Equals("ConfigurePythonExtensions"))
            {
                succeeded = LocalConfigurePythonExtensions(args, out result);
            }
            else if (actionname.Equals("ControlDeskNGInstallDSCANApi"))
            {
                succeeded = LocalControlDeskNGInstallDSCANApi(args, out result);
            }
            else if (actionname.Equals("CleanUpPythonExtensionsSearchPath"))
            {
                succeeded = LocalCleanUpPythonExtensionsSearchPath(args, out result);
            }
            else if (actionname.Equals("ConfigureMsiPythonPath"))
            {
                succeeded = LocalConfigureMsiPythonPath(args, out result);
            }
            else if (actionname.Equals("CompilePythonFiles"))
            {
                succeeded = LocalCompilePythonFiles(args, out result);
            }
            else if (actionname.Equals("RemoveCompiledPythonFiles"))
            {
                succeeded = LocalRemoveCompiledPythonFiles(args, out result);
            }
            else if (actionname.Equals("CopyPython251SetupFiles"))
            {
                succeeded = LocalCopyPython251SetupFiles(args, out result);
            }
            else if (actionname.Equals("CopyMCD3ClientSetupFiles"))
            {
                succeeded = LocalCopyMCD3ClientSetupFiles(args, out result);
            }
            else if (actionname.Equals("CopyRealTimeTestingSetupFiles"))
            {
                succeeded = LocalCopyRealTimeTestingSetupFiles(args, out result);
            }
            else if (actionname.Equals("InstallRealTimeTestingSetup"))
            {
                succeeded = LocalInstallRealTimeTestingSetup(args, out result);
            }
            else if (actionname.Equals("ModifyRealTimeTestingSetup"))
            {
                succeeded = LocalModifyRealTimeTestingSetup(args, out result);
            }
            else if (actionname.Equals("RunBootstrapperSetup"))
            {
                succeeded = LocalRunBootstrapperSetup(args, out result);
            }
            else if (actionname.Equals("PrepareUpdateBsMsi"))
            {
                succeeded = LocalPrepareUpdateBsMsi(args, out result);
            }
            else if (actionname.Equals("SetInstallRefCount"))
            {
                succeeded = LocalSetInstallRefCount(args, out result);
            }
            else if (actionname.Equals("ExecuteCustomBatchFile"))
            {
                succeeded = LocalExecuteCustomBatchFile(args, out result);
            }
            else if (actionname.Equals("ForceReboot"))
            {
                succeeded = LocalForceReboot(args, out result);
            }
            else if (actionname.Equals("InitializeMatlabIntegrationInfo"))
            {
                succeeded = LocalInitializeMatlabIntegrationInfo(args, out result);
            }
            else if (actionname.Equals("RemoveEmptyDirectoryRecursive"))
            {
                succeeded = LocalRemoveEmptyDirectoryRecursive(args, out result);
            }
            else if (actionname.Equals("SetVersionStringForISIxml"))
            {
                succeeded = LocalSetVersionStringForISIxml(args, out result);
            }
            else if (actionname.Equals("SetProductInstalledFlagISIxml"))
            {
                succeeded = LocalSetProductInstalledFlagISIxml(args, out result);
            }
            else if (actionname.Equals("DeleteProductConfig"))
            {
                succeeded = LocalDeleteProductConfig(args, out result);
            }
            else if (actionname.Equals("OfflineSimulatorCreateSKVFile"))
            {
                succeeded = LocalOfflineSimulatorCreateSKVFile(args, out result);
            }
            else if (actionname.Equals("OfflineSimulatorRemoveSKVFile"))
            {
                succeeded = LocalOfflineSimulatorRemoveSKVFile(args, out result);
            }
            else if (actionname.Equals("DCIGSISetupRegistry"))
            {
                succeeded = LocalDCIGSISetupRegistry(args, out result);
            }
            else if (actionname.Equals("DCIGSIDeleteRegistry"))
            {
                succeeded = LocalDCIGSIDeleteRegistry(args, out result);
            }
            else if (actionname.Equals("DCISetupRegistry"))
            {
                succeeded = LocalDCISetupRegistry(args, out result);
            }
            else if (actionname.Equals("DCIDeleteRegistry"))
            {
                succeeded = LocalDCIDeleteRegistry(args, out result);
            }
            else if (actionname.Equals("RemoveOldDCIConfigTool"))
            {
                succeeded = LocalRemoveOldDCIConfigTool(args, out result);
            }
            else if (actionname.Equals("RemoveOldDCIGSIConfigPackage"))
            {
                succeeded = LocalRemoveOldDCIGSIConfigPackage(args, out result);
            }
            else if (actionname.Equals("SetReadonlyFlagToFile"))
            {
                succeeded = LocalSetReadonlyFlagToFile(args, out result);
            }
            else if (actionname.Equals("RemoveOnlySingleFile"))
            {
                succeeded = LocalRemoveOnlySingleFile(args, out result);
            }

            // A routine that succeeds may still leave a non-empty result. PrepareUpdateBsMsi and
            // SetInstallRefCount write a marker string there, and DeleteProductConfig and
            // RemoveOldDCIGSIConfigPackage can leave a message. This branch does not touch result,
            // so the caller receives that text as it is.
            if (succeeded)
            {
                Log.Logger.Info("Internal bootstrapper action executable {0} succeeded.", actionname);
            }
            else
            {
                // The static error level is set on every failure and is not reset anywhere in this
                // class. One failed action therefore leaves it set for the rest of the process,
                // even if later actions succeed.
                ErrorState.InternalBSActionStoreErrorLevel_5 = -10000;
                // The caller sees the failure only through a non-empty result.
                if (string.IsNullOrEmpty(result))
                {
                    // Example: LocalConfigureMatlab returns false without ever writing an error
                    // text. A failure there ends with the result "Internal bootstrapper action
                    // ConfigureMatlab failed.", while a routine that supplied a message keeps its
                    // own text.
                    result = string.Format("Internal bootstrapper action {0} failed.", actionname);
                }

                // An exception that a routine does not catch skips both log lines and the error
                // level and propagates to the caller of ExecuteFunction. Several routines
                // deliberately catch only one exception type, so this path is reachable.
                Log.Logger.Error("Internal bootstrapper action executable {0} fails. Error message: {1}", actionname, result);
            }
        }

        /// <summary>
        /// Executes the CreateInstallationsetInstance operation.
        /// </summary>
        /// <param name="args">List with Arguments for the executable</param>
        /// <param name="result">error message on failure</param>
        /// <returns>true on success, false on failure</returns>
        private static bool LocalCreateInstallationSetInstance(string args, out string result)
        {
            // result starts empty and is filled only from a caught
            // InstallationSetInstanceException. Any other exception type from the constructor or
            // from CreateRegistryEntry propagates out of ExecuteFunction.
            result = string.Empty;
            Log.Logger.Trace("Executing CreateInstallationsetInstance method");
            try
            {
                // The raw args string goes straight to the constructor; this routine does no
                // parsing or validation of its own. CreateRegistryEntry runs only if construction
                // succeeded.
                InstallationSetInstance instSetInst = new InstallationSetInstance(args);
                instSetInst.CreateRegistryEntry();
            }
            catch (InstallationSetInstanceException ex)
            {
                result = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Executes the CreateInstallationsetInstanceProduct operation.
        /// </summary>
        /// <param name="args">List with Arguments for the executable</param>
        /// <param name="result">error message on failure</param>
        /// <returns>true on success, false on failure</returns>
        private static bool LocalCreateInstallationSetInstanceProduct(string args, out string result)
        {
            result = string.Empty;
            Log.Logger.Trace("Executing CreateInstallationsetInstanceProduct method");
            try
            {
                // The object is built only for what its constructor does and is discarded at once.
                // No other call follows, so all the work and all the failures happen inside the
                // constructor, and only InstallationSetInstanceProductException is turned into a
                // result.
                new InstallationSetInstanceProduct(args);
            }
            catch (InstallationSetInstanceProductException ex)
            {
                result = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Executes the configure Matlab operation.
        /// </summary>
        /// <param name="args">List with Arguments for the executable</param>
        /// <param name="result">error message on failure</param>
        /// <returns>true on success, false on failure</returns>
        private static bool LocalConfigureMatlab(string args, out string result)
        {
            // success is cleared only by the outer catch. Failures inside the per-installation
            // loop are logged as warnings and never change it, so one broken installation does not
            // fail the action.
            bool success = true;
            // No error text is written to result anywhere in this method. On failure
            // ExecuteFunction falls back to its generic "failed" message.
            result = string.Empty;

            Log.Logger.Trace("Executing ConfigureMatlab method");

            try
            {
                // verify from a repair installation
                string repair = Globals.Properties.GetProperty("_BsRepair");
                // Any non-empty _BsRepair value other than "0" counts as a repair run, and the
                // integration info is loaded before the feature state is read.
                if (!string.IsNullOrEmpty(repair) && repair != "0")
                {
                    string initResult;
                    // Both the return value and initResult are ignored.
                    // LocalInitializeMatlabIntegrationInfo does work only while the
                    // _BsMatlabIntegrationInfoInitielized property is empty, so once any call has
                    // set it, the later calls in this method return at once without reloading.
                    LocalInitializeMatlabIntegrationInfo(string.Empty /* args */, out initResult);
                }

                // check if integration is required at all
                string matlabIntegration = VariablePattern.ReplaceFeatureInstallState("GBL_MATLAB_Integration");
                // The value logged here picks the branch below. It comes from
                // ReplaceFeatureInstallState on the feature name, not from a property of that
                // name.
                Log.Logger.Trace("GBL_MATLAB_Integration value: {0}", matlabIntegration);

                // "3" or "0" selects the clearing branch and "1" or "2" the integrating branch.
                // Any other value, including an empty one, takes neither branch, and the method
                // returns true without loading, clearing or saving anything.
                if (!string.IsNullOrEmpty(matlabIntegration) && (matlabIntegration == "3" || matlabIntegration == "0"))
                {
                    // re-init
                    String initInfo;
                    LocalInitializeMatlabIntegrationInfo(string.Empty /* args */, out initInfo);

                    // remove all installed versions
                    IList<string> matlabInstallList = Globals.MATLABStore.matlabIntegrationInfo.GetMatlabInstallations(Globals.MATLABStore.PlatformFilterMatlab);

                    // ClearIntegrated runs for every installation that GetMatlabInstallations
                    // returns for the platform filter. The installations are not verified first,
                    // so broken ones are cleared too. An exception in this loop is not caught per
                    // item: it leaves through the outer catch, and SaveChanges below is skipped.
                    foreach (string matlabInstall in matlabInstallList)
                    {
                        Globals.MATLABStore.matlabIntegrationInfo.ClearIntegrated(Globals.MATLABStore.InstallationSetDirectory, matlabInstall);
                    }

                    // The cleared state is written once after the loop, not after each
                    // installation.
                    Globals.MATLABStore.matlabIntegrationInfo.SaveChanges();
                }
                else if (!string.IsNullOrEmpty(matlabIntegration) && (matlabIntegration == "1" || matlabIntegration == "2"))
                {
                    // re-init
                    String initInfo;
                    LocalInitializeMatlabIntegrationInfo(string.Empty /* args */, out initInfo);
                    // SaveChanges is called before the loop and again after it. The state as
                    // initialized is stored even if every installation is then skipped.
                    Globals.MATLABStore.matlabIntegrationInfo.SaveChanges();

                    // PREFERREDMATLAB is compared below with each installation path, ignoring
                    // case. A null or empty value means no installation is marked as preferred.
                    string preferredMatlab = Globals.Properties.GetProperty("PREFERREDMATLAB");

                    // process all Matlab versions which was found until now.
                    IList<string> matlabInstallListProcess = Globals.MATLABStore.matlabIntegrationInfo.GetMatlabInstallations(Globals.MATLABStore.PlatformFilterMatlab);

                    // Each installation has its own try block. One broken or unsupported entry is
                    // logged and skipped, and the remaining installations are still processed in
                    // the order the list returns them.
                    foreach (string matlabInstall in matlabInstallListProcess)
                    {
                        try
                        {
                            // A new provider and install service are created for each
                            // installation. CreateInstallService binds the service to that path,
                            // and every later check and hook call goes through it.
                            MATLABIntegrationHelper.InstallServiceProviderShim installerProvider
                                = new MATLABIntegrationHelper.InstallServiceProviderShim();

                            MATLABIntegrationHelper.InstallServiceShim installer = installerProvider.CreateInstallService(matlabInstall);

                            // An installation that fails this check skips every step below,
                            // including the preferred-installation step, and is only reported with
                            // a warning.
                            if (installer.VerifyMatlabInstallation())
                            {
                                // The lookup builds a MATLABVersion from both the short version
                                // string and the 64-bit flag. Both values take part in the
                                // Contains check, so a version listed for one bitness does not
                                // cover the other unless it is listed twice.
                                bool supportedMatlab
                                    = Globals.MATLABStore.SupportedMatlabVersionList.Contains(new MATLABVersion(installer.MatlabVersionShort, installer.IsNative64Bit));

                                if (!supportedMatlab)
                                {
                                    /* 
                                     * If we have integrated this installation already, 
                                     * do not remove the version - this can happen for very new versions.
                                     */
                                    Log.Logger.Trace("{0} contains a not supported MATLAB version.", matlabInstall);

                                    // An unsupported version is still treated as supported when
                                    // IsIntegrated reports it as already integrated with the
                                    // current InstallationSetDirectory. The 7.5 floor applied
                                    // further down can still turn it off.
                                    supportedMatlab
                                        = Globals.MATLABStore.matlabIntegrationInfo.IsIntegrated(
                                                Globals.MATLABStore.InstallationSetDirectory, matlabInstall);
                                }

                                // Set PreferredMatlabInstallation
                                if (!string.IsNullOrEmpty(preferredMatlab)
                                    && preferredMatlab.Equals(matlabInstall, StringComparison.OrdinalIgnoreCase))
                                {
                                    // The preferred installation is set for any verified
                                    // installation whose path equals PREFERREDMATLAB. This happens
                                    // before, and independent of, the support and minimum-version
                                    // decisions, so an installation can be preferred without being
                                    // hooked.
                                    Log.Logger.Trace("SetPreferredMatlabInstallation InstallationSetDirectory: \"{0}\", MATLAB Path: \"{1}\"",
                                                     Globals.MATLABStore.InstallationSetDirectory,
                                                     preferredMatlab);

                                    Globals.MATLABStore.matlabIntegrationInfo.SetPreferredMatlabInstallation(
                                                Globals.MATLABStore.InstallationSetDirectory, preferredMatlab);
                                }

                                // check for matlabs < 7.5
                                System.Version minimumMatlabVersionSupported = new System.Version("7.5.0.0");
                                // The 64-bit flag only changes the trace text here; the hook steps
                                // below do not branch on it.
                                if (installer.IsNative64Bit)
                                {
                                    Log.Logger.Trace("Integrate MatlabVersion {0} (64-bit)", installer.MatlabVersionShort);
                                }
                                else
                                {
                                    Log.Logger.Trace("Integrate MatlabVersion {0} (32-bit)", installer.MatlabVersionShort);
                                }

                                System.Version matlabVersionToBeWorkedOn = new System.Version("0.0.0.0");
                                string[] matlabVersionString = installer.MatlabVersionShort.Split('.');
                                if (matlabVersionString != null)
                                {
                                    string fullversion = String.Empty;

                                    // create a complete MATLAB version string...
                                    if (matlabVersionString.Length < 3)
                                    {
                                        fullversion = matlabVersionString[0] + "." +
                                                      matlabVersionString[1] + "." + "0" + "." + "0";
                                    }
                                    else if (matlabVersionString.Length < 4)
                                    {
                                        fullversion = matlabVersionString[0] + "." +
                                                      matlabVersionString[1] + "." + matlabVersionString[2] + "." + "0";
                                    }

                                    matlabVersionToBeWorkedOn = new System.Version(fullversion);
                                }

                                Log.Logger.Trace("Current MATLAB version to be worked on: {0}",
                                                 matlabVersionToBeWorkedOn.ToString());

                                // check for versions < 7.5
                                if (matlabVersionToBeWorkedOn.CompareTo(minimumMatlabVersionSupported) < 0)
                                {
                                    // do not touch versions smaller than than 7.5
                                    supportedMatlab = false;
                                    Log.Logger.Trace("Do not integrate with MATLAB versions older than R2007b.");
                                }

                                // integrate hooks for current MATLAB into ungenerated MSI
                                if (supportedMatlab)
                                {
                                    // 0. If the old hook is integrated first remove it
                                    if (installer.CanRemoveDsMatlabHook)
                                    {
                                        // The old hook is removed whenever CanRemoveDsMatlabHook
                                        // allows it, before any new hook is added. The
                                        // installation is then verified again, and AddDsMatlabHook
                                        // is tried only if CanAddDsMatlabHook also holds.
                                        installer.RemoveDsMatlabHook();
                                    }

                                    if (installer.VerifyMatlabInstallation()
                                        && installer.CanAddDsMatlabHook)
                                    {
                                        // A successful add is only traced. Nothing is recorded
                                        // through matlabIntegrationInfo here, so the save after
                                        // the loop writes only what the preferred-installation
                                        // step and initialization changed.
                                        installer.AddDsMatlabHook();
                                        Log.Logger.Trace("Installation Set integrated with MATLAB at: \"{0}\"",
                                                             matlabInstall);

                                    }
                                    else
                                    {
                                        Log.Logger.Trace("No integration due to not verified ML version or impossible hook.");
                                    }
                                }
                                else
                                {
                                    Log.Logger.Trace("No MATLAB integration into installation at {0}.", matlabInstall);
                                }
                            }
                            else
                            {
                                Log.Logger.Warn("Ignoring invalid / broken MATLAB installation at: \"{0}\"", matlabInstall);
                            }
                        }
                        catch (Exception ex)
                        {
                            // The exception is only logged as a warning, with the inner exception
                            // message when there is one. The action still succeeds, and the loop
                            // goes on to the next installation.
                            Log.Logger.Warn("Failed to configure MATLAB installation at \"{0}\". Ignoring this version.",
                                            matlabInstall);

                            Log.Logger.Warn("Reason \"{0}\"", ex.Message);
                            if (ex.InnerException != null)
                            {
                                Log.Logger.Warn("Reason \"{0}\"", ex.InnerException.Message);
                            }
                        }
                    }

                    // Writes the changes made through matlabIntegrationInfo during the loop, such
                    // as SetPreferredMatlabInstallation, once all installations have been handled.
                    // If this call throws, the outer catch fails the action.
                    Globals.MATLABStore.matlabIntegrationInfo.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                // Only failures outside the per-installation try reach here: in initialization,
                // feature-state lookup, GetMatlabInstallations, or either SaveChanges. They are
                // logged as Fatal with the full stack trace and make the method return false.
                Log.Logger.Fatal("InstallServiceException occurred in LocalConfigureMatlab: {0}",
                                 ex.Message);

                Log.Logger.Fatal("Stack trace: {0}", Log.FullStackTrace(ex));
                success = false;
            }

            // return result code
            return success;
        }

        /// <summary>
        /// Creates LicenseStore (empty placeholder for other actions) if required.
        /// </summary>
        /// <param name="result">error message on failure</param>
        /// <returns>true on success, false on failure</returns>
        private static bool LocalCreateLicenseStore(out string result)
        {
            // args is never consulted. The action has no failure path of its own.
            result = string.Empty;
            // No exception is caught here. A failure inside CreateLocalLicenseStorage propagates
            // out of ExecuteFunction instead of becoming a false result; if the call returns, the
            // action always succeeds.
            RegistryManipulator.CreateLocalLicenseStorage();
            return true;
        }

        /// <summary>
        /// Executes the configurations specific to ConfigurationDesk.
        /// </summary>
        /// <param name="args">List with Arguments for the executable</param>
        /// <param name="result">error message on failure</param>
        /// <returns>true on success, false on failure</returns>
        private static bool LocalConfigureConfigurationDesk(string args, out string result)
        {
            result = string.Empty;
            // A null args throws NullReferenceException on Length. An empty string is refused with
            // the fixed FalseActionArgument message, before any object is created.
            if (args.Length < 1)
            {
                result = "Don't call action with FalseActionArgument.";
                return false;
            }

            // The constructor runs outside the try, so any exception it throws propagates out of
            // ExecuteFunction. Only a ConfigureConfigurationDeskException from DoConfiguration
            // becomes a result.
            ConfigureConfigurationDesk configureCd = new ConfigureConfigurationDesk(args);

            try
            {
                configureCd.DoConfiguration();
            }
            catch (ConfigureConfigurationDeskException ex)
            {
                result = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Configures PythonExtensions.
        /// </summary>
        /// <param name="args">List with Arguments for the executable</param>
        /// <param name="result">error message on failure</param>
        /// <returns>true on success, false on failure</returns>
        private static bool LocalConfigurePythonExtensions(string args, out string result)
        {
            result = string.Empty;

            try
            {
                // args goes to the helper unparsed. Any exception at all is caught, and its
                // message becomes the result.
                PythonExtensionsFunctions.ConfigurePythonExtensions(args);
            }
            catch (Exception ex)
            {
                result = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Creates a maintenance shortcut for PythonExtension.
        /// </summary>
        /// <param name="args">List with Arguments for the executable</param>
        /// <param name="result">error message on failure</param>
        /// <returns>true on success, false on failure</returns>
        private static bool LocalPythonExtensionsCreateMaintenanceShortcut(string args, out string result)
        {
            result = string.Empty;

            // args is split on ';' and the pieces go to CmdArgParser. The action needs ver: it
            // fails with a fixed message when the parser returns null for the key or for its first
            // value. The same check recurs across the shortcut routines below.
            CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(';'));
            if (null == parsedCommandLine["ver"] || null == parsedCommandLine["ver"][0])
            {
                result = "No parameter ver issued.";
                return false;
            }

            try
            {
                // Only the first value given for ver is used; later ones are ignored.
                PythonExtensionsFunctions.CreateMaintenanceShortcut(parsedCommandLine["ver"][0].ToString());
            }
            catch (Exception ex)
            {
                result = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Removes a maintenance shortcut for PythonExtension.
        /// </summary>
        /// <param name="args">List with Arguments for the executable</param>
        /// <param name="result">error message on failure</param>
        /// <returns>true on success, false on failure</returns>
        private static bool LocalPythonExtensionsRemoveMaintenanceShortcut(string args, out string result)
        {
            result = string.Empty;

            // Same ver check as the create counterpart. The only difference is that the version
            // goes to RemoveMaintenanceShortcut, and every exception becomes the result.
            CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(';'));
            if (null == parsedCommandLine["ver"] || null == parsedCommandLine["ver"][0])
            {
                result = "No parameter ver issued.";
                return false;
            }

            try
            {
                PythonExtensionsFunctions.RemoveMaintenanceShortcut(parsedCommandLine["ver"][0].ToString());
            }
            catch (Exception ex)
            {
                result = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Removes a maintenance shortcut for RTT.
        /// </summary>
        /// <param name="args">List with Arguments for the executable</param>
        /// <param name="result">error message on failure</param>
        /// <returns>true on success, false on failure</returns>
        private static bool LocalRTTRemoveMaintenanceShortcut(string args, out string result)
        {
            result = string.Empty;

            // Needs ver in the same way. The shortcut removal is done by the static
            // RealTimeTesting helper, and all exceptions are caught.
            CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(';'));
            if (null == parsedCommandLine["ver"] || null == parsedCommandLine["ver"][0])
            {
                result = "No parameter ver issued.";
                return false;
            }

            try
            {
                RealTimeTesting.RemoveMaintenanceShortcut(parsedCommandLine["ver"][0].ToString());
            }
            catch (Exception ex)
            {
                result = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Cleans up registry and shortcuts for RTT.
        /// </summary>
        /// <param name="args">List with Arguments for the executable</param>
        /// <param name="result">error message on failure</param>
        /// <returns>true on success, false on failure</returns>
        private static bool LocalRTTCleanupRtt(string args, out string result)
        {
            result = string.Empty;

            // ver is required before the optional x64 switch is looked at, so a call with only x64
            // fails on ver.
            CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(';'));
            if (null == parsedCommandLine["ver"] || null == parsedCommandLine["ver"][0])
            {
                result = "No parameter ver issued.";
                return false;
            }

            bool x64install = false;
            // x64 is a switch. Any non-null parser entry for it selects the 64-bit variant,
            // whatever value it carries.
            if (null != parsedCommandLine["x64"])
            {
                // process 64-bit
                x64install = true;
            }

            try
            {
                // The version text and the bitness flag are passed together; any exception becomes
                // the result.
                RealTimeTesting.CleanupRtt(parsedCommandLine["ver"][0].ToString(), x64install);
            }
            catch (Exception ex)
            {
                result = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Configures RTT.
        /// </summary>
        /// <param name="args">List with Arguments for the executable</param>
        /// <param name="result">error message on failure</param>
        /// <returns>true on success, false on failure</returns>
        private static bool LocalRTTConfigureRtt(string args, out string result)
        {
            result = string.Empty;

            // Parsing and the ver requirement match LocalRTTCleanupRtt, so configure and cleanup
            // accept the same argument string.
            CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(';'));
            if (null == parsedCommandLine["ver"] || null == parsedCommandLine["ver"][0])
            {
                result = "No parameter ver issued.";
                return false;
            }

            bool x64install = false;
            // Same switch rule as in cleanup: the presence of x64 is enough, and a trace line
            // records the 64-bit choice.
            if (null != parsedCommandLine["x64"])
            {
                // process 64-bit
                Log.Logger.Trace("Configure 64-bit.");
                x64install = true;
            }

            try
            {
                RealTimeTesting.ConfigureRtt(parsedCommandLine["ver"][0].ToString(), x64install);
            }
            catch (Exception ex)
            {
                result = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// ECUFlashProgrammingTool CreateFileAssociations.
        /// </summary>
        /// <param name="args">List with Arguments for the executable</param>
        /// <param name="result">error message on failure</param>
        /// <returns>true on success, false on failure</returns>
        private static bool LocalECUFlashProgrammingToolCreateFileAssociations(string args, out string result)
        {
            result = string.Empty;

            CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(';'));

            // targetdir is required, and only its first value is passed on.
            if (null == parsedCommandLine["targetdir"] || null == parsedCommandLine["targetdir"][0])
            {
                result = "No parameter targetdir issued.";
                return false;
            }
            // The call sits outside any try, so its exceptions propagate out of ExecuteFunction.
            // If it returns, the action always succeeds.
            ECUFlashProgrammingTool.CreateFileAssociations(parsedCommandLine["targetdir"][0].ToString());
            return true;
        }

        /// <summary>
        /// Executes the AutomationDesk operations.
        /// </summary>
        /// <param name="args">List with Arguments for the executable</param>
        /// <param name="result">error message on failure</param>
        /// <returns>true on success, false on failure</returns>
        private static bool LocalAutomationDesk(string args, out string result)
        {
            result = string.Empty;

            // One instance serves the sub-commands that use instance methods;
            // ConfigureAutomationDesk and DeleteFile are called statically on the class instead.
            AutomationDesk automationDesk = new AutomationDesk();
            // The sub-command is the start of args, matched with StartsWith while ignoring case,
            // and tried in the order written, so the first matching prefix wins. The whole args
            // string, leading token included, is then split on ';' for CmdArgParser.
            if (args.StartsWith("CreateMaintenanceShortcut", StringComparison.OrdinalIgnoreCase))
            {
                result = string.Empty;

                CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(';'));

                // check argument 
                if (null == parsedCommandLine["ver"] || null == parsedCommandLine["ver"][0])
                {
                    result = "No parameter ver issued.";
                    return false;
                }

                try
                {
                    string ver = parsedCommandLine["ver"][0].ToString();
                    // Only the first ver value is used, and the call happens inside the try, so
                    // every exception it throws becomes the result.
                    automationDesk.CreateMaintenanceShortcut(ver);
                }
                catch (Exception ex)
                {
                    result = ex.Message;
                    return false;
                }

                return true;
            }
            else if (args.StartsWith("RemoveMaintenanceShortcut", StringComparison.OrdinalIgnoreCase))
            {
                result = string.Empty;

                CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(';'));

                // check argument 
                if (null == parsedCommandLine["ver"] || null == parsedCommandLine["ver"][0])
                {
                    result = "No parameter ver issued.";
                    return false;
                }

                try
                {
                    string ver = parsedCommandLine["ver"][0].ToString();

                    // Mirrors the create branch, calling RemoveMaintenanceShortcut with the same
                    // single ver value.
                    automationDesk.RemoveMaintenanceShortcut(ver);
                }
                catch (Exception ex)
                {
                    result = ex.Message;
                    return false;
                }

                return true;
            }
            else if (args.StartsWith("CallPythonFiles", StringComparison.OrdinalIgnoreCase))
            {
                result = string.Empty;

                CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(';'));

                // check argument for pyFile
                if (null == parsedCommandLine["pyFile"] || null == parsedCommandLine["pyFile"][0])
                {
                    result = "No parameter pyFile issued.";
                    return false;
                }

                try
                {
                    string pyFile = parsedCommandLine["pyFile"][0].ToString();
                    
                    // pyFile is passed as the second argument, with string.Empty as the first. Any
                    // exception becomes the result.
                    GlobalResourcesSetups.ExecuteandDeletePythonScript(string.Empty, pyFile);
                }
                catch (Exception ex)
                {
                    result = ex.Message;
                    return false;
                }

                return true;
            }
            else if (args.StartsWith("ConfigureInstall", StringComparison.OrdinalIgnoreCase))
            {
                result = string.Empty;

                try
                {
                    // ConfigureInstall and ConfigureRemove read no parameters; each passes only a
                    // fixed mode string to the static helper.
                    AutomationDesk.ConfigureAutomationDesk("install");
                }
                catch (Exception ex)
                {
                    result = ex.Message;
                    return false;
                }

                return true;
            }
            else if (args.StartsWith("ConfigureRemove", StringComparison.OrdinalIgnoreCase))
            {
                result = string.Empty;

                try
                {
                    AutomationDesk.ConfigureAutomationDesk("remove");
                }
                catch (Exception ex)
                {
                    result = ex.Message;
                    return false;
                }

                return true;
            }
            
            // A sub-command that matches no prefix returns false with result still empty, so
            // ExecuteFunction reports the generic failure text for AutomationDesk.
            return false;
        }

        /// <summary>
        /// Executes the AUDConnectAndSync operations.
        /// </summary>
        /// <param name="args">List with Arguments for the executable</param>
        /// <param name="result">error message on failure</param>
        /// <returns>true on success, false on failure</returns>
        private static bool LocalAUDConnectAndSync(string args, out string result)
        {
            result = string.Empty;

            // A null args throws on Length. An empty one is refused before the helper object is
            // created.
            if (args.Length < 1)
            {
                result = "Don't call action with FalseActionArgument.";
                return false;
            }

            AUDConnectAndSync audConnectAndSync = new AUDConnectAndSync();

            // These sub-commands must equal args exactly, ignoring case. Unlike the prefix-based
            // routines, any trailing parameters make the command unrecognised, and the method
            // returns false.
            if (args.Equals("CheckDoors", StringComparison.OrdinalIgnoreCase))
            {
               try
               {
                   audConnectAndSync.GetDoorsPath();

                   // DSTARGETDIR is overwritten with the path GetDoorsPath found. Later actions
                   // that read this property see the new target, and ReplacePath in LocalRCPHIL
                   // also reads it.
                   Globals.Properties.AddProperty("DSTARGETDIR", audConnectAndSync.DoorsPath);
               }
               catch (Exception ex)
               {
                   result = ex.Message;
                   return false;
               }

               return true;
            }
            else if (args.Equals("DeleteInstallationSetDir", StringComparison.OrdinalIgnoreCase))
            {
                // DeleteInstallationSetDir and SetTargetDir run outside any try, so their
                // exceptions propagate out of ExecuteFunction. If they return, the action
                // succeeds.
                audConnectAndSync.DeleteInstallationSetDir();
                return true;
            }
            else if (args.Equals("SetTargetDir", StringComparison.OrdinalIgnoreCase))
            {
                audConnectAndSync.SetTargetDir();
                return true;
            }

            // An unrecognised sub-command fails with an empty result, which ExecuteFunction
            // replaces with the generic message.
            return false;
        }

        /// <summary>
        /// Performs the General operations.
        /// </summary>
        /// <param name="args">List with Arguments for the executable</param>
        /// <param name="result">error message on failure</param>
        /// <returns>true on success, false on failure</returns>
        private static bool LocalGeneral(string args, out string result)
        {
            result = string.Empty;

            // The same empty-argument guard as the other multi-command routines, applied before
            // the sub-command is looked at.
            if (args.Length < 1)
            {
                result = "Don't call action with FalseActionArgument.";
                return false;
            }

            General general = new General();

            // Sub-commands are matched by prefix, ignoring case, in the order written. A new
            // sub-command whose name starts with an existing one must be tested before it, or the
            // shorter one would capture it.
            if (args.StartsWith("AddToFirewall", StringComparison.OrdinalIgnoreCase))
            {
                result = string.Empty;

                CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(';'));

                // check argument exe
                if (null == parsedCommandLine["exe"] || null == parsedCommandLine["exe"][0])
                {
                    result = "No parameter exe issued.";
                    return false;
                }

                // check argument desc
                if (null == parsedCommandLine["desc"] || null == parsedCommandLine["desc"][0])
                {
                    result = "No parameter desc issued.";
                    return false;
                }

                // name is optional. When it is missing or empty, desc doubles as the rule name.
                string firewallName = null;
                try
                {
                    // optional parameter
                    if (null != parsedCommandLine["name"] && null != parsedCommandLine["name"][0])
                    {
                        firewallName = parsedCommandLine["name"][0].ToString();
                    }
                }
                catch
                {
                    // non existing args are ok here
                }

                try
                {
                    if (string.IsNullOrEmpty(firewallName))
                    {
                        firewallName = parsedCommandLine["desc"][0].ToString();
                    }

                    string disp = string.Empty;
                    // The display name comes from the info store and is always appended in
                    // parentheses, whether the rule name came from name or from desc.
                    Globals.InfoStore.Info.TryGetValue("DisplayName", out disp);

                    // Example: with desc "Tool", no name, and DisplayName "Suite 1", the rule name
                    // is "Tool (Suite 1)". Supplying name "Svc" instead gives "Svc (Suite 1)".
                    firewallName = firewallName + " (" + disp + ")";

                    // The arguments go in the order executable, rule name, description; the raw
                    // desc is passed as the description even when it also served as the name.
                    general.ConfigureFirewall(parsedCommandLine["exe"][0].ToString(), firewallName, parsedCommandLine["desc"][0].ToString());
                }
                catch (Exception ex)
                {
                    result = ex.Message;
                    return false;
                }

                return true;
            }
            else if (args.StartsWith("CreateFolder", StringComparison.OrdinalIgnoreCase))
            {
                result = string.Empty;

                CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(';'));

                // check argument 
                if (null == parsedCommandLine["folder"] || null == parsedCommandLine["folder"][0])
                {
                    result = "No parameter folder issued.";
                    return false;
                }

                try
                {
                    string folder = parsedCommandLine["folder"][0].ToString();
                    // Only the first folder value is used; an exception from CreateDirectory
                    // becomes the result.
                    general.CreateDirectory(folder);
                }
                catch (Exception ex)
                {
                    result = ex.Message;
                    return false;
                }

                return true;
            }
            else if (args.StartsWith("DeleteFolder", StringComparison.OrdinalIgnoreCase))
            {
                result = string.Empty;

                CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(';'));

                // check argument 
                if (null == parsedCommandLine["folder"] || null == parsedCommandLine["folder"][0])
                {
                    result = "No parameter folder issued.";
                    return false;
                }

                try
                {
                    string folder = parsedCommandLine["folder"][0].ToString();

                    // Same folder rule as CreateFolder, with the removal done by DeleteDirectory.
                    general.DeleteDirectory(folder);
                }
                catch (Exception ex)
                {
                    result = ex.Message;
                    return false;
                }

                return true;
            }
            else if (args.StartsWith("CreateInitialConfigDir", StringComparison.OrdinalIgnoreCase))
            {
                result = string.Empty;

                CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(';'));

                // check argument 
                if (null == parsedCommandLine["folder"] || null == parsedCommandLine["folder"][0])
                {
                    result = "No parameter folder issued.";
                    return false;
                }

                try
                {
                    string folder = parsedCommandLine["folder"][0].ToString();
                    // Needs folder like the two plain directory commands, but calls the dedicated
                    // CreateInitialConfigDir helper.
                    general.CreateInitialConfigDir(folder);
                }
                catch (Exception ex)
                {
                    result = ex.Message;
                    return false;
                }

                return true;
            }
            else if (args.StartsWith("DeleteInitialConfigDir", StringComparison.OrdinalIgnoreCase))
            {
                result = string.Empty;

                CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(';'));

                // check argument 
                if (null == parsedCommandLine["folder"] || null == parsedCommandLine["folder"][0])
                {
                    result = "No parameter folder issued.";
                    return false;
                }

                try
                {
                    string folder = parsedCommandLine["folder"][0].ToString();

                    // Needs folder, and passes it to DeleteInitialConfigDir.
                    general.DeleteInitialConfigDir(folder);
                }
                catch (Exception ex)
                {
                    result = ex.Message;
                    return false;
                }

                return true;
            }
            else if (args.StartsWith("ExecuteRegFreeManifestCollectorsInDir", StringComparison.OrdinalIgnoreCase))
            {
                result = string.Empty;

                CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(';'));

                // check argument 
                if (null == parsedCommandLine["folder"] || null == parsedCommandLine["folder"][0])
                {
                    result = "No parameter folder issued.";
                    return false;
                }

                try
                {
                    // The folder is passed straight from the parser without being copied to a
                    // local first; any exception becomes the result.
                    general.ExecuteAllRegFreeManifestCollectorsInDir(parsedCommandLine["folder"][0].ToString());
                }
                catch (Exception ex)
                {
                    result = ex.Message;
                    return false;
                }

                return true;
            }
            else if (args.StartsWith("ExecuteAllRegFreeManifestCollectors", StringComparison.OrdinalIgnoreCase))
            {
                result = string.Empty;

                try
                {
                    // Reads no parameters; everything in args after the sub-command name is
                    // ignored.
                    general.ExecuteAllRegFreeManifestCollectors();
                }
                catch (Exception ex)
                {
                    result = ex.Message;
                    return false;
                }

                return true;
            }
            else if (args.StartsWith("CheckInstallationSetInstance", StringComparison.OrdinalIgnoreCase))
            {
                result = string.Empty;
                
                try
                {
                    // Also reads no parameters; the outcome depends only on
                    // CheckInstallationSetInstance throwing or not.
                    general.CheckInstallationSetInstance();
                }
                catch (Exception ex)
                {
                    result = ex.Message;
                    return false;
                }

                return true;
            }
            else if (args.StartsWith("CreateMaintenanceShortcut", StringComparison.OrdinalIgnoreCase))
            {
                result = string.Empty;

                CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(';'));

                // check name
                if (null == parsedCommandLine["name"] || null == parsedCommandLine["name"][0])
                {
                    result = "Shortcut name missing.";
                    return false;
                }

                // check description
                if (null == parsedCommandLine["desc"] || null == parsedCommandLine["desc"][0])
                {
                    result = "Description missing.";
                    return false;
                }

                // check menufolder
                if (null == parsedCommandLine["menufolder"] || null == parsedCommandLine["menufolder"][0])
                {
                    result = "Menufolder missing.";
                    return false;
                }
                
                try
                {
                    string shortcutName = parsedCommandLine["name"][0].ToString();
                    string description = parsedCommandLine["desc"][0].ToString();
                    string menufolder = parsedCommandLine["menufolder"][0].ToString();

                    // name, desc and menufolder are all required. The checks run in that order,
                    // and only the first one that is missing is reported.
                    general.CreateMaintenanceShortcut(shortcutName, description, menufolder);
                }
                catch (Exception ex)
                {
                    result = ex.Message;
                    return false;
                }

                return true;
            }
            else if (args.StartsWith("RemoveMaintenanceShortcut", StringComparison.OrdinalIgnoreCase))
            {
                result = string.Empty;

                CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(';'));

                // check name
                if (null == parsedCommandLine["name"] || null == parsedCommandLine["name"][0])
                {
                    result = "Shortcut name missing.";
                    return false;
                }

                // check menufolder
                if (null == parsedCommandLine["menufolder"] || null == parsedCommandLine["menufolder"][0])
                {
                    result = "Menufolder missing.";
                    return false;
                }

                try
                {
                    string shortcutName = parsedCommandLine["name"][0].ToString();
                    string menufolder = parsedCommandLine["menufolder"][0].ToString();

                    // Removal needs name and menufolder but not desc, which is why desc is not
                    // checked in this branch.
                    general.RemoveMaintenanceShortcut(shortcutName, menufolder);
                }
                catch (Exception ex)
                {
                    result = ex.Message;
                    return false;
                }

                return true;
            }
            else if (args.StartsWith("CleanupTargetdirOnUninstall", StringComparison.OrdinalIgnoreCase))
            {
                result = string.Empty;

                try
                {
                    // Reads no parameters; the helper decides what to remove.
                    general.CleanupTargetdirOnUninstall();
                }
                catch (Exception ex)
                {
                    result = ex.Message;
                    return false;
                }

                return true;
            }
            else if (args.StartsWith("CopyStandardEULAFiles", StringComparison.OrdinalIgnoreCase))
            {
                result = string.Empty;

                CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(';'));

                // check folder
                if (null == parsedCommandLine["folder"] || null == parsedCommandLine["folder"][0])
                {
                    result = "Folder name missing.";
                    return false;
                }

                try
                {
                    string folder = parsedCommandLine["folder"][0].ToString();
                    // Needs only folder; the file set to copy is chosen by the helper.
                    general.CopyStandardEULAFiles(folder);
                }
                catch (Exception ex)
                {
                    result = ex.Message;
                    return false;
                }

                return true;
            }
            else if (args.StartsWith("CopyMocEULAFile", StringComparison.OrdinalIgnoreCase))
            {
                result = string.Empty;

                CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(';'));

                // check folder
                if (null == parsedCommandLine["folder"] || null == parsedCommandLine["folder"][0])
                {
                    result = "Folder name missing.";
                    return false;
                }

                try
                {
                    string folder = parsedCommandLine["folder"][0].ToString();
                    // Same folder requirement as CopyStandardEULAFiles, calling the single-file
                    // helper.
                    general.CopyMocEULAFile(folder);
                }
                catch (Exception ex)
                {
                    result = ex.Message;
                    return false;
                }

                return true;
            }
            else if (args.StartsWith("CopyEULAFile", StringComparison.OrdinalIgnoreCase))
            {
                result = string.Empty;

                CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(';'));

                // check file
                if (null == parsedCommandLine["file"] || null == parsedCommandLine["file"][0])
                {
                    result = "File name missing.";
                    return false;
                }

                // check folder
                if (null == parsedCommandLine["folder"] || null == parsedCommandLine["folder"][0])
                {
                    result = "Folder name missing.";
                    return false;
                }

                // check shortcut
                if (null == parsedCommandLine["shortcut"] || null == parsedCommandLine["shortcut"][0])
                {
                    result = "Shortcut name missing.";
                    return false;
                }

                // check desciption
                if (null == parsedCommandLine["description"] || null == parsedCommandLine["description"][0])
                {
                    result = "Description missing.";
                    return false;
                }

                try
                {
                    string file = parsedCommandLine["file"][0].ToString();
                    string folder = parsedCommandLine["folder"][0].ToString();
                    string shortcutName = parsedCommandLine["shortcut"][0].ToString();
                    string description = parsedCommandLine["description"][0].ToString();

                    // file, folder, shortcut and description are required and checked in that
                    // order. All four are passed in the same order after the checks succeed.
                    general.CopyEULAFile(file, folder, shortcutName, description);
                }
                catch (Exception ex)
                {
                    result = ex.Message;
                    return false;
                }

                return true;
            }
            else if (args.StartsWith("SetInstallationSet", StringComparison.OrdinalIgnoreCase))
            {
                result = string.Empty;
                // The rest of SetInstallationSet does work only when this property is exactly "1".
                // Any other value, including an absent property, goes straight to a successful
                // return.
                string install = Globals.Properties.GetProperty("_BsConfigureInstallationSetInstance");

                string mappingXmlPath = string.Empty;

                CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(';'));
                if (null != parsedCommandLine["MappingXmlPath"] && null != parsedCommandLine["MappingXmlPath"][0])
                {
                    // MappingXmlPath is optional and stays empty when it is not given.
                    mappingXmlPath = parsedCommandLine["MappingXmlPath"][0].ToString();
                }

                if ("1".Equals(install))
                {
                    try
                    {
                        // create an identifier array with package names and install state
                        // create a temporary collection which contains a unique list
                        // of packageguids since in uisequence feature-independent panels
                        // can introduce redundant packages
                        ICollection<Guid> packageGuidCollectionUnique = new System.Collections.ObjectModel.Collection<Guid>();
                        packageGuidCollectionUnique.Clear();

                        ICollection<Feature> featureList = Globals.Features.Features;
                        // Each feature adds its PackageGuid to the collection, which drives the
                        // list built below.
                        foreach (Feature f in featureList)
                        {
                            // add related packages to the collection
                            packageGuidCollectionUnique.Add(f.PackageGuid);
                        }

                        // form and transported this information in a list of string arrays
                        // create an array list
                        ArrayList packageInformationList = new ArrayList();

                        // iterate over the unique collection of package guids
                        foreach (Guid guid in packageGuidCollectionUnique)
                        {
                            // In a repair run the install state is reduced to two values: "1" or
                            // "2" become "1", and every other state becomes "0". For example, a
                            // package in state "2" is reported as "1" and one in state "3" as "0".
                            // Outside a repair run the raw state string is passed on as it is.
                            if (Globals.Properties.GetProperty("_BsRepair") != null
                                && Globals.Properties.GetProperty("_BsRepair").Equals("1"))
                            {
                                if (VariablePattern.ReplaceFeatureInstallState(
                                        Globals.Features.PackageTree.GetPackageByGuid(guid).Name).Equals("1")
                                        || VariablePattern.ReplaceFeatureInstallState(
                                        Globals.Features.PackageTree.GetPackageByGuid(guid).Name).Equals("2"))
                                {
                                    string[] packageInformation = new[]
                                     {
                                         Globals.Features.PackageTree.GetPackageByGuid(guid).Name, 
                                         "1"
                                     };

                                    packageInformationList.Add(packageInformation);
                                }
                                else
                                {
                                    string[] packageInformation = new[]
                                     {
                                         Globals.Features.PackageTree.GetPackageByGuid(guid).Name, 
                                         "0"
                                     };

                                    packageInformationList.Add(packageInformation);
                                }
                            }
                            else
                            {
                                // collect the data for the set instance
                                string[] packageInformation = new[]
                                     {
                                         Globals.Features.PackageTree.GetPackageByGuid(guid).Name, 
                                         VariablePattern.ReplaceFeatureInstallState(
                                         Globals.Features.PackageTree.GetPackageByGuid(guid).Name)
                                     };

                                // Each entry is a two-element array of package name and state;
                                // ToArray below turns the list into the string[][] that
                                // SetInstallationSet expects.
                                packageInformationList.Add(packageInformation);
                            }
                        }

                        // sanity check
                        if (packageInformationList.Count > 0)
                        {
                            // transform the package information list into an array of string arrays
                            string[][] packageInformationArray =
                                packageInformationList.ToArray(typeof(string[])) as string[][];

                            // set the installation set
                            general.SetInstallationSet(packageInformationArray, mappingXmlPath);
                        }
                    }
                    catch (Exception ex)
                    {
                        result = ex.Message;
                        return false;
                    }
                }

                // Also reached when no packages were collected. SetInstallationSet is then not
                // called, yet the sub-command still succeeds.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Executes the RCPHIL operations.
        /// </summary>
        /// <param name="args">List with Arguments for the executable</param>
        /// <param name="result">error message on failure</param>
        /// <returns>true on success, false on failure</returns>
        private static bool LocalRCPHIL(string args, out string result)
        {
            result = string.Empty;

            // Empty arguments are refused before the helper object is created, just as in
            // LocalGeneral.
            if (args.Length < 1)
            {
                result = "Don't call action with FalseActionArgument.";
                return false;
            }

            RCPHIL rcphil = new RCPHIL();

            // CreateConfigWorkDir and SetEnvironment must equal args exactly, ignoring case. The
            // later sub-commands match by prefix, so they may carry ';'-separated parameters.
            if (args.Equals("CreateConfigWorkDir", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    rcphil.CreateConfigWorkDir();
                }
                catch (Exception ex)
                {
                    result = ex.Message;
                    return false;
                }

                return true;
            }
            else if (args.Equals("SetEnvironment", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    rcphil.SetEnvironment();
                }
                catch (Exception ex)
                {
                    result = ex.Message;
                    return false;
                }

                return true;
            }
            else if (args.StartsWith("RemoveWellKnownPaths", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    // Matched by prefix but reads no parameters; any exception becomes the result.
                    rcphil.RemoveWellKnownPaths();
                }
                catch (Exception ex)
                {
                    result = ex.Message;
                    return false;
                }

                return true;
            }
            else if (args.StartsWith("MasterSetupReg", StringComparison.OrdinalIgnoreCase))
            {
                result = string.Empty;

                CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(';'));

                // check programFolder
                if (null == parsedCommandLine["programFolder"] || null == parsedCommandLine["programFolder"][0])
                {
                    result = "No parameter programFolder issued.";
                    return false;
                }

                // check release
                if (null == parsedCommandLine["release"] || null == parsedCommandLine["release"][0])
                {
                    result = "No parameter release issued.";
                    return false;
                }

                try
                {
                    // programFolder and release are both required and passed in that order.
                    rcphil.MasterSetupReg(parsedCommandLine["programFolder"][0].ToString(), parsedCommandLine["release"][0].ToString());
                }
                catch (Exception ex)
                {
                    result = ex.Message;
                    return false;
                }

                return true;
            }
            else if (args.StartsWith("RemoveMasterSetupReg", StringComparison.OrdinalIgnoreCase))
            {
                result = string.Empty;

                CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(';'));

                // check release
                if (null == parsedCommandLine["release"] || null == parsedCommandLine["release"][0])
                {
                    result = "No parameter release issued.";
                    return false;
                }

                try
                {
                    // Only release is needed here, unlike MasterSetupReg, which also needs
                    // programFolder.
                    rcphil.RemoveMasterSetupReg(parsedCommandLine["release"][0].ToString());
                }
                catch (Exception ex)
                {
                    result = ex.Message;
                    return false;
                }

                return true;
            }
            else if (args.StartsWith("CleanUpASM", StringComparison.OrdinalIgnoreCase))
            {
                result = string.Empty;

                try
                {
                    // The CleanUp* sub-commands that follow read no parameters. Each calls one
                    // helper method and turns any exception into the result.
                    rcphil.CleanUpASM();
                }
                catch (Exception ex)
                {
                    result = ex.Message;
                    return false;
                }

                return true;
            }
            else if (args.StartsWith("CleanUpMotionDesk", StringComparison.OrdinalIgnoreCase))
            {
                result = string.Empty;

                try
                {
                    rcphil.CleanUpMotionDesk();
                }
                catch (Exception ex)
                {
                    result = ex.Message;
                    return false;
                }

                return true;
            }
            else if (args.StartsWith("CleanUpCFGCFG", StringComparison.OrdinalIgnoreCase))
            {
                result = string.Empty;

                try
                {
                    rcphil.CleanUpCFGCFG();
                }
                catch (Exception ex)
                {
                    result = ex.Message;
                    return false;
                }

                return true;
            }
            else if (args.StartsWith("CleanUpCFGImpl", StringComparison.OrdinalIgnoreCase))
            {
                result = string.Empty;

                try
                {
                    rcphil.CleanUpCFGImpl();
                }
                catch (Exception ex)
                {
                    result = ex.Message;
                    return false;
                }

                return true;
            }
            else if (args.StartsWith("CleanUpBypass", StringComparison.OrdinalIgnoreCase))
            {
                result = string.Empty;

                try
                {
                    rcphil.CleanUpBypass();
                }
                catch (Exception ex)
                {
                    result = ex.Message;
                    return false;
                }

                return true;
            }
            else if (args.StartsWith("CleanUpUninstall", StringComparison.OrdinalIgnoreCase))
            {
                result = string.Empty;

                try
                {
                    rcphil.CleanUpUninstall();
                }
                catch (Exception ex)
                {
                    result = ex.Message;
                    return false;
                }

                return true;
            }
            else if (args.StartsWith("DeactivateTornetecSet", StringComparison.OrdinalIgnoreCase))
            {
                result = string.Empty;

                try
                {
                    // Reads no parameters, like the CleanUp* group.
                    rcphil.DeactivateTornetecSet();
                }
                catch (Exception ex)
                {
                    result = ex.Message;
                    return false;
                }

                return true;
            }
            else if (args.StartsWith("CleanupShortcuts", StringComparison.OrdinalIgnoreCase))
            {
                result = string.Empty;

                CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(';'));

                // check release
                if (null == parsedCommandLine["release"] || null == parsedCommandLine["release"][0])
                {
                    result = "No parameter release issued.";
                    return false;
                }

                try
                {
                    // The sub-command is spelled CleanupShortcuts but calls CleanUpShortcuts.
                    // StartsWith ignores case, so either spelling in args matches. release is
                    // required.
                    rcphil.CleanUpShortcuts(parsedCommandLine["release"][0].ToString());
                }
                catch (Exception ex)
                {
                    result = ex.Message;
                    return false;
                }

                return true;
            }
            else if (args.StartsWith("DeleteMotionDeskShortcuts", StringComparison.OrdinalIgnoreCase))
            {
                result = string.Empty;

                CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(';'));

                // check release
                if (null == parsedCommandLine["release"] || null == parsedCommandLine["release"][0])
                {
                    result = "No parameter release issued.";
                    return false;
                }

                // check version
                if (null == parsedCommandLine["version"] || null == parsedCommandLine["version"][0])
                {
                    result = "No parameter version issued.";
                    return false;
                }

                try
                {
                    // release and version are both required and are passed to
                    // DeleteMotionDeskMenuFolder in that order.
                    rcphil.DeleteMotionDeskMenuFolder(parsedCommandLine["release"][0].ToString(), parsedCommandLine["version"][0].ToString());
                }
                catch (Exception ex)
                {
                    result = ex.Message;
                    return false;
                }

                return true;
            }
            else if (args.StartsWith("CreateCustomObjectsDir", StringComparison.OrdinalIgnoreCase))
            {
                result = string.Empty;

                // check custom objects path
                try
                {
                    string customObjectsPath = Globals.Properties.GetProperty("CUSTOMOBJECTS");

                    // The folder is created only when CUSTOMOBJECTS is set and the folder does not
                    // exist yet. An empty property succeeds silently, and
                    // Directory.CreateDirectory also creates any missing parent folders.
                    if (!string.IsNullOrEmpty(customObjectsPath) && !System.IO.Directory.Exists(customObjectsPath))
                    {
                        System.IO.Directory.CreateDirectory(customObjectsPath);
                    }
                }
                catch (Exception ex)
                {
                    result = ex.Message;
                    return false;
                }

                return true;
            }
            else if (args.StartsWith("ShowCustomObjectsPathDialog", StringComparison.OrdinalIgnoreCase))
            {
                result = string.Empty;

                // determine if the dialog for the prompt for the custom objects path shall be shown
                try
                {
                    string installStateMdsk = VariablePattern.ReplaceFeatureInstallState("ModelDesk");
                    string installStateMotionDesk = VariablePattern.ReplaceFeatureInstallState("MotionDesk");

                    // SHOWCUSTOMOBJECTSPATHDIALOG becomes "1" when either feature has state "1" or
                    // "2", and "0" otherwise. Both states are read before the comparison, so an
                    // exception from either lookup fails the sub-command through the catch.
                    if (installStateMdsk.Equals("1") || installStateMdsk.Equals("2")
                        || installStateMotionDesk.Equals("1") || installStateMotionDesk.Equals("2"))
                    {
                        Globals.Properties.AddProperty("SHOWCUSTOMOBJECTSPATHDIALOG", "1");
                    }
                    else
                    {
                        Globals.Properties.AddProperty("SHOWCUSTOMOBJECTSPATHDIALOG", "0");
                    }
                }
                catch (Exception ex)
                {
                    result = ex.Message;
                    return false;
                }

                return true;
            }
            else if (args.StartsWith("TMS320C3x", StringComparison.OrdinalIgnoreCase))
            {
                result = string.Empty;

                // TMS320C3x installation?
                try
                {
                    string installState1005 = VariablePattern.ReplaceFeatureInstallState("CRTI_RTLIB_1005");
                    string installState1006 = VariablePattern.ReplaceFeatureInstallState("CRTI_RTLIB_1006");

                    if (installState1005.Equals("1") || installState1005.Equals("2")
                        || installState1006.Equals("1") || installState1006.Equals("2"))
                    {
                        // Unlike the neighbouring branches, this one writes
                        // PropertyStore.GlobalProperties rather than Globals.Properties. TMS320C3X
                        // is "1" when either runtime-library feature has state "1" or "2".
                        PropertyStore.GlobalProperties.AddProperty("TMS320C3X", "1");
                    }
                    else
                    {
                        PropertyStore.GlobalProperties.AddProperty("TMS320C3X", "0");
                    }
                }
                catch (Exception ex)
                {
                    result = ex.Message;
                    return false;
                }

                return true;
            }
            else if (args.StartsWith("SetCompilerEnv", StringComparison.OrdinalIgnoreCase))
            {
                result = string.Empty;

                // set the TMS320C2x / TMS320C3x compiler path
                try
                {
                    string installState1103 = VariablePattern.ReplaceFeatureInstallState("CRTI_RTLIB_1103");

                    // C2X_ROOT is written only for states "1" and "2" and cleared for "3" and "0".
                    // Any other state leaves the machine variable as it was.
                    if (installState1103.Equals("1") || installState1103.Equals("2"))
                    {
                        // determine path for TMS320C2x compiler path
                        String tms320c2xCompilerPath = Globals.Properties.GetProperty("TMS320C2XCOMPILERPATH");

                        // A null or empty TMS320C2XCOMPILERPATH falls to the else branch below,
                        // which clears the variable instead of writing an empty path.
                        if ((null != tms320c2xCompilerPath) && (!tms320c2xCompilerPath.Equals("")))
                        {
                            /*
                             * Code Composer Studio path records need additional subfolder extensions.
                             */
                            if (System.IO.File.Exists(Filesystem.EndWithPathSeperator(tms320c2xCompilerPath) 
                                                        + "tic3x4x\\c3x4x\\cgtools\\bin\\cl30.exe"))
                            {
                                Log.Logger.Trace("The path \"{0}\" points to the Code Composer Studio. Extending it with \"{1}\".",
                                                 tms320c2xCompilerPath,
                                                 "tic3x4x\\c3x4x\\cgtools");
                                
                                // When the configured folder contains
                                // tic3x4x\c3x4x\cgtools\bin\cl30.exe, the variable receives the
                                // configured path joined with tic3x4x\c3x4x\cgtools. Without that
                                // file, the configured path is used as it is.
                                tms320c2xCompilerPath = Filesystem.EndWithPathSeperator(tms320c2xCompilerPath) + "tic3x4x\\c3x4x\\cgtools";
                            }

                            // EnvironmentVariableTarget.Machine writes the system-wide variable,
                            // which normally needs administrative rights. A refused write throws
                            // and is reported through the catch of this sub-command.
                            Environment.SetEnvironmentVariable("C2X_ROOT", tms320c2xCompilerPath, EnvironmentVariableTarget.Machine);
                        }
                        else
                        {
                            // Setting a machine variable to an empty string deletes it rather than
                            // storing an empty value.
                            Environment.SetEnvironmentVariable("C2X_ROOT", "", EnvironmentVariableTarget.Machine);
                        }
                    }

                    // set TMS320C2x env variable to an empty string on change reinstallation mode or remove
                    if (installState1103.Equals("3") || installState1103.Equals("0"))
                    {
                        // This second test can follow the first because "3" and "0" never match
                        // "1" or "2", so the two writes to C2X_ROOT never both run.
                        Environment.SetEnvironmentVariable("C2X_ROOT", "", EnvironmentVariableTarget.Machine);
                    }

                    // determine path for TMS320C3x compiler path
                    String tms320c3xCompilerPath = Globals.Properties.GetProperty("TMS320C3XCOMPILERPATH");
                    // TI_ROOT is kept only when its path is non-empty and the run is not an
                    // uninstall (_BsUninstall not "1"); otherwise it is removed. This does not
                    // depend on the feature state that controls C2X_ROOT.
                    if ((null != tms320c3xCompilerPath) && (!tms320c3xCompilerPath.Equals(""))
                        && (Globals.Properties.GetProperty("_BsUninstall") != "1"))
                    {
                         /*
                         * Code Composer Studio path records need additional subfolder extensions.
                         */
                        if (System.IO.File.Exists(Filesystem.EndWithPathSeperator(tms320c3xCompilerPath)
                                                   + "tic2xx\\c2000\\cgtools\\bin\\dspcl.exe"))
                        {
                            Log.Logger.Trace("The path \"{0}\" points to the Code Composer Studio. Extending it with \"{1}\".",
                                                tms320c3xCompilerPath,
                                                "tic2xx\\c2000\\cgtools");

                            // Same extension rule as for C2X_ROOT, here testing for
                            // tic2xx\c2000\cgtools\bin\dspcl.exe and appending
                            // tic2xx\c2000\cgtools.
                            tms320c3xCompilerPath = Filesystem.EndWithPathSeperator(tms320c3xCompilerPath) + "tic2xx\\c2000\\cgtools";
                        }

                        Environment.SetEnvironmentVariable("TI_ROOT", tms320c3xCompilerPath, EnvironmentVariableTarget.Machine);
                    }
                    else
                    {
                        Environment.SetEnvironmentVariable("TI_ROOT", "", EnvironmentVariableTarget.Machine);
                    }
                }
                catch (Exception ex)
                {
                    result = ex.Message;
                    return false;
                }

                return true;
            }
            else if (args.StartsWith("ReplacePath", StringComparison.OrdinalIgnoreCase))
            {
                result = string.Empty;

                // get cmd line file name
                String loadFileName = CommandLineOptions.CmdLineOptions.ClOptions.LoadFileName;

                // check whether backup is loaded
                if (string.IsNullOrEmpty(loadFileName))
                {
                    // The rename happens only when no load file was passed on the command line.
                    // The instance name comes from MAINPRODUCTCODE, and DSTARGETDIR must end with
                    // it for anything to change.
                    string instance = Helpers.GetDisplayInstanceName(Globals.Properties.GetProperty("MAINPRODUCTCODE"));
                    Log.Logger.Info("GetDisplayInstanceName: {0}", instance);

                    string target = Globals.Properties.GetProperty("DSTARGETDIR");
                    Log.Logger.Info("DSTARGETDIR: {0}", target);

                    // A null DSTARGETDIR makes EndsWith throw. This branch has no try, so that
                    // exception leaves ExecuteFunction.
                    if (!string.IsNullOrEmpty(instance) && target.EndsWith(instance))
                    {
                        string instanceStr = string.Empty;
                        string displayInstance = PropertyStore.GlobalProperties.GetProperty("UIINSTANCE");
                        if (string.IsNullOrEmpty(displayInstance))
                        {
                            instanceStr = string.Empty;
                        }
                        else
                        {
                            // UIINSTANCE must hold at least two characters here, because Remove(0,
                            // 2) throws otherwise. The first two characters are dropped and every
                            // ')' is removed. Example: "ab3)" yields "3", and the target then ends
                            // with "Set3".
                            instanceStr = displayInstance.Remove(0, 2);
                            instanceStr = instanceStr.Replace(")", string.Empty);
                        }

                        Log.Logger.Info("target.EndsWith(instance) == TRUE");
                        // string.Replace swaps every occurrence of the instance name in the path,
                        // not only the trailing one the EndsWith test found. A name that also
                        // appears earlier in the path is replaced there too.
                        string newTargetDir = target.Replace(instance, "Set" + instanceStr);

                        Log.Logger.Info("New Targetdir: {0}", newTargetDir);
                        Globals.Properties.AddProperty("DSTARGETDIR", newTargetDir);
                    }
                }

                // Succeeds whether or not the target directory was changed.
                return true;
            }

            // An unrecognised sub-command fails with an empty result, which ExecuteFunction
            // replaces with its generic message.
            return false;
        }

        /// <summary>
        /// Executes the XILAPI operations.
        /// </summary>
        /// <param name="args">List with Arguments for the executable</param>
        /// <param name="result">error message on failure</param>
        /// <returns>true on success, false on failure</returns>
        private static bool LocalXILAPI(string args, out string result)
        {
            result = string.Empty;

            if (args.Length < 1)
            {
                result = "Don't call action with FalseActionArgument.";
                return false;
            }

            // The helper object is created before the sub-command is checked, even though only one
            // sub-command uses it.
            XILAPI xilapi = new XILAPI();

            // Start of the check for ConfigureImplementationManifest operation
            if (args.StartsWith("ConfigureImplementationManifest", StringComparison.OrdinalIgnoreCase))
            {
                // ConfigureImplementationManifest is the only sub-command. It needs file, and
                // anything else in args returns false with an empty result.
                CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(';'));

                // check argument file
                if (null == parsedCommandLine["file"] || null == parsedCommandLine["file"][0])
                {
                    result = "No parameter file issued.";
                    return false;
                }

                try
                {
                    xilapi.ConfigureImplementationManifest(parsedCommandLine["file"][0].ToString());
                }
                catch (Exception ex)
                {
                    result = ex.Message;
                    return false;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Executes the InstallMSIFile operation.
        /// </summary>
        /// <param name="args">Arguments for the executable.</param>
        /// <param name="result">Error message on failure.</param>
        /// <returns>True on success, false on failure</returns>
        private static bool LocalInstallMSIFile(string args, out string result)
        {
            result = string.Empty;

            // sanity check of arguments
            if (args.Length < 1)
            {
                // A null args throws on Length. An empty one is refused with this message before
                // any parsing.
                result = "No arguments given. Action will not be executed.";
                return false;
            }

            // catch parsing errors etc.
            try
            {
                // Parsing happens inside the try, but only InternalMSIHelperException is caught.
                // An exception from the parser or from reading parameters propagates out of
                // ExecuteFunction.
                CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(';'));

                // get file argument
                if (null == parsedCommandLine["file"] || null == parsedCommandLine["file"][0])
                {
                    result = "No file parameter supplied.";
                    return false;
                }

                // file is the only required parameter, and only its first value is used.
                string fileName = parsedCommandLine["file"][0].ToString();

                // optional additional files
                string[] additionalFiles = {string.Empty, string.Empty, string.Empty, string.Empty, string.Empty};
                // additionalFiles always has five slots, filled from additionalFile1 to
                // additionalFile5. A missing key leaves its slot empty instead of shifting later
                // ones up, so additionalFile3 given alone lands at index 2 after two empty slots.
                // The count is used only for logging.
                int additionalFileCount = 0;

                // get additionalFile1 argument
                if (null != parsedCommandLine["additionalFile1"] && null != parsedCommandLine["additionalFile1"][0])
                {
                    additionalFiles[0] = parsedCommandLine["additionalFile1"][0].ToString();
                    additionalFileCount++;
                }
                else
                {
                    additionalFiles[0] = string.Empty;
                }

                // get additionalFile2 argument
                if (null != parsedCommandLine["additionalFile2"] && null != parsedCommandLine["additionalFile2"][0])
                {
                    additionalFiles[1] = parsedCommandLine["additionalFile2"][0].ToString();
                    additionalFileCount++;
                }
                else
                {
                    additionalFiles[1] = string.Empty;
                }

                // get additionalFile3 argument
                if (null != parsedCommandLine["additionalFile3"] && null != parsedCommandLine["additionalFile3"][0])
                {
                    additionalFiles[2] = parsedCommandLine["additionalFile3"][0].ToString();
                    additionalFileCount++;
                }
                else
                {
                    additionalFiles[2] = string.Empty;
                }

                // get additionalFile4 argument
                if (null != parsedCommandLine["additionalFile4"] && null != parsedCommandLine["additionalFile4"][0])
                {
                    additionalFiles[3] = parsedCommandLine["additionalFile4"][0].ToString();
                    additionalFileCount++;
                }
                else
                {
                    additionalFiles[3] = string.Empty;
                }

                // get additionalFile5 argument
                if (null != parsedCommandLine["additionalFile5"] && null != parsedCommandLine["additionalFile5"][0])
                {
                    additionalFiles[4] = parsedCommandLine["additionalFile5"][0].ToString();
                    additionalFileCount++;
                }
                else
                {
                    additionalFiles[4] = string.Empty;
                }

                // log additional files if present
                if (additionalFileCount > 0)
                {
                    Log.Logger.Trace("{0} additional files supplied.", additionalFileCount);
                    // Once at least one extra file is present, all five slots are logged, empty
                    // ones included, numbered from 1.
                    for (int i = 0; i < 5; ++i)
                    {
                        Log.Logger.Trace("#{0}: \"{1}\".", i + 1, additionalFiles[i]);
                    }
                }

                // get targetdir argument (optional parameter after all)
                string targetDir = string.Empty;
                if (null != parsedCommandLine["targetdir"] && null != parsedCommandLine["targetdir"][0])
                {
                    // targetdir is optional; when it is absent an empty string is passed on.
                    targetDir = parsedCommandLine["targetdir"][0].ToString();
                }

                // forcerepair argument
                bool forceRepair = false;
                // forcerepair is a switch. Its presence alone sets the flag, whatever value it
                // carries.
                if (null != parsedCommandLine["forcerepair"])
                {
                    forceRepair = true;
                }

                // backup restore file argument
                string bsRestoreFile = string.Empty;
                if (null != parsedCommandLine["bscmd"] && null != parsedCommandLine["bscmd"][0])
                {
                    bsRestoreFile = parsedCommandLine["bscmd"][0].ToString();
                }

                // do installation
                InternalMSIHelper msiHelper = new InternalMSIHelper();
                // The main file, the five-slot array, the target directory and the repair flag are
                // passed in that order.
                msiHelper.InstallSingleMSIFile(fileName, additionalFiles, targetDir, forceRepair);
            }
            catch (InternalMSIHelperException ex)
            {
                result = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Executes the InstallGlobalResources operation.
        /// </summary>
        /// <param name="args">Arguments for the executable.</param>
        /// <param name="result">Error message on failure.</param>
        /// <returns>True on success, false on failure</returns>
        private static bool LocalInstallGlobalResources(string args, out string result)
        {
            result = string.Empty;

            bool debugmode = false;
            // Debug mode is on only when args equals "Debug", ignoring case. Any other text,
            // including an empty or null args, is ignored, so this action never fails on its
            // arguments.
            if (!string.IsNullOrEmpty(args) && args.Equals("Debug", StringComparison.OrdinalIgnoreCase))
            {
                debugmode = true;
            }

            try
            {
                // collect global resources to install or remove (if not selected)
                ICollection<Guid> packageGuidCollection = Globals.Features.SelectedPackageGuids;

                // create an array list and fill it up with package names
                ArrayList packageInformationList = new ArrayList();

                // Each selected package is described by a two-element array: the package name and
                // the install state that ReplaceFeatureInstallState returns for that name.
                foreach (Guid guid in packageGuidCollection)
                {
                    // collect the data for the InstallGlobalResources
                    string[] packageInformation = new[]
                                     {
                                         Globals.Features.PackageTree.GetPackageByGuid(guid).Name, 
                                         VariablePattern.ReplaceFeatureInstallState(
                                         Globals.Features.PackageTree.GetPackageByGuid(guid).Name)
                                     };

                    packageInformationList.Add(packageInformation);
                }

                // forward the call to the helper class
                if (packageInformationList.Count > 0)
                {
                    // transform the package information list into an array of string arrays
                    string[][] packageInformationArray =
                        packageInformationList.ToArray(typeof(string[])) as string[][];

                    // The helper is called only when at least one package is selected. With none,
                    // the action succeeds without doing anything.
                    GlobalResourcesSetups.InstallGlobalResources(packageInformationArray, debugmode);
                }
            }
            catch (Exception ex)
            {
                result = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Executes the RepairModifyCascadedSetup operation.
        /// </summary>
        /// <param name="args">Arguments for the executable.</param>
        /// <param name="result">Error message on failure.</param>
        /// <returns>True on success, false on failure</returns>
        private static bool LocalRepairModifyCascadedSetup(string args, out string result)
        {
            result = string.Empty;
            
            bool modify = false;

            // args is split on ';' without a null or empty check first, so a null args throws
            // here.
            CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(';'));
            // foldername and guid are required and checked in that order. modify is a switch whose
            // presence is passed on as the third argument.
            if (null == parsedCommandLine["foldername"] || null == parsedCommandLine["foldername"][0])
            {
                result = "No property foldername supplied.";
                return false;
            }

            if (null == parsedCommandLine["guid"] || null == parsedCommandLine["guid"][0])
            {
                result = "No value guid supplied.";
                return false;
            }

            if (null != parsedCommandLine["modify"])
            {
                modify = true;
            }

            try
            {
                // All exceptions from the cascaded setup helper are caught and become the result.
                GlobalResourcesSetups.RepairModifyCascadedSetup(parsedCommandLine["foldername"][0].ToString(), parsedCommandLine["guid"][0].ToString(), modify);
            }
            catch (Exception ex)
            {
                result = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Executes the SetDefaultProperty operation.
        /// </summary>
        /// <param name="args">Arguments for the executable.</param>
        /// <param name="result">Error message on failure.</param>
        /// <returns>True on success, false on failure</returns>
        private static bool LocalSetDefaultProperty(string args, out string result)
        {
            result = string.Empty;

            CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(';'));
            // property and value are both required. Only their first values are used, and the
            // value is stored as it is.
            if (null == parsedCommandLine["property"] || null == parsedCommandLine["property"][0])
            {
                result = "No property parameter supplied.";
                return false;
            }

            if (null == parsedCommandLine["value"] || null == parsedCommandLine["value"][0])
            {
                result = "No value parameter supplied.";
                return false;
            }

            // The pair is written to PropertyStore.GlobalProperties with no try, so a failing
            // AddProperty propagates out of ExecuteFunction.
            PropertyStore.GlobalProperties.AddProperty(
                parsedCommandLine["property"][0].ToString(),
                parsedCommandLine["value"][0].ToString());

            Log.Logger.Trace("SetProperty {0}=\"{1}\"", parsedCommandLine["property"][0].ToString(), parsedCommandLine["value"][0].ToString());

            return true;
        }

        /// <summary>
        /// Executes the UninstallOldDeviceDriverPackage operation.
        /// </summary>
        /// <param name="args">Arguments for the executable.</param>
        /// <param name="result">Error message on failure.</param>
        /// <returns>True on success, false on failure</returns>
        private static bool LocalUninstallOldDeviceDriverPackage(string args, out string result)
        {
            result = string.Empty;

            // sanity check of arguments
            if (args.Length < 1)
            {
                result = "No arguments given. Action will not be executed.";
                return false;
            }

            // catch parsing errors etc.
            try
            {
                // path is required. reboot is optional.
                CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(';'));

                // get path argument
                if (null == parsedCommandLine["path"] || null == parsedCommandLine["path"][0])
                {
                    result = "No Path parameter supplied.";
                    return false;
                }

                string path = parsedCommandLine["path"][0].ToString();

                bool reboot = false;

                // reboot is honoured only when its first value is exactly "1". Any other value, or
                // an absent key, keeps it false.
                if (null != parsedCommandLine["reboot"] && "1" == parsedCommandLine["reboot"][0].ToString())
                {
                    reboot = true;
                }

                // do un-installation of driver packages
                InternalMSIHelper msiHelper = new InternalMSIHelper();
                if (msiHelper.UnInstallOldDriver(path, reboot))
                {
                    // A true return from UnInstallOldDriver sets _BsActionRebootNeeded to "1", the
                    // same flag that LocalForceReboot sets.
                    Globals.Properties.AddProperty("_BsActionRebootNeeded", "1");
                }
            }
            catch (InternalMSIHelperException ex)
            {
                result = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Executes the InstallSQLServer operation.
        /// </summary>
        /// <param name="args">Arguments for the executable.</param>
        /// <param name="result">Error message on failure.</param>
        /// <returns>True on success, false on failure</returns>
        private static bool LocalInstallSQLServer(string args, out string result)
        {
            result = string.Empty;

            try
            {
                // args is not used. Only SystemDeskFunctionsException is converted into the
                // result.
                SystemDeskFunctions SQL = new SystemDeskFunctions();
                SQL.InstallSQLServer();
            }
            catch (SystemDeskFunctionsException ex)
            {
                result = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Creates a SKV file for SystemDesk.
        /// </summary>
        /// <param name="systemDeskVersion">The SystemDesk version.</param>
        /// <param name="result">Error message on failure.</param>
        /// <returns>True on success, false on failure</returns>
        private static bool LocalSdCreateSkvFile(string systemDeskVersion, out string result)
        {
            // args is taken directly as the version string, without parsing. A null throws at the
            // length check, and an empty string is refused.
            result = string.Empty;

            // sanity check of arguments
            if (systemDeskVersion.Length < 1)
            {
                result = "No arguments given. Action will not be executed.";
                return false;
            }

            try
            {
                // create Skv file
                SystemDeskFunctions sd = new SystemDeskFunctions();
                // Only SystemDeskFunctionsException becomes the result; other exception types
                // propagate.
                sd.CreateSKVFile(systemDeskVersion);
            }
            catch (SystemDeskFunctionsException ex)
            {
                result = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Deletes the SKV file for SystemDesk.
        /// </summary>
        /// <param name="systemDeskVersion">The SystemDesk Version.</param>
        /// <param name="result">Error message on failure.</param>
        /// <returns>True on success, false on failure</returns>
        private static bool LocalSdRemoveSkvFile(string systemDeskVersion, out string result)
        {
            // Same contract as LocalSdCreateSkvFile: the whole args string is the version, and it
            // must be non-empty.
            result = string.Empty;

            // sanity check of arguments
            if (systemDeskVersion.Length < 1)
            {
                result = "No arguments given. Action will not be executed.";
                return false;
            }

            try
            {
                // delete SKVFile for SystemDesk
                SystemDeskFunctions sd = new SystemDeskFunctions();
                sd.RemoveSKVFile(systemDeskVersion);
            }
            catch (SystemDeskFunctionsException ex)
            {
                result = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sets the installation set directory for MATLAB integration actions.
        /// </summary>
        /// <param name="args">MATLAB installation set directory.</param>
        /// <param name="result">Error message on failure.</param>
        /// <returns>True on success, false on failure</returns>
        private static bool LocalSetMatlabIntegrationInstallationSetDirectory(string args, out string result)
        {
            result = string.Empty;

            if (args.Length > 0)
            {
                // LocalConfigureMatlab reads InstallationSetDirectory when it clears, checks and
                // marks integration, so this action has to run first in the same process to affect
                // it. The string is stored exactly as given, without trimming.
                Globals.MATLABStore.InstallationSetDirectory = args;
                return true;
            }

            // A null args throws on Length above, while an empty one fails here with a message
            // naming the action.
            result = "No argument supplied to SetMatlabIntegrationInstallationSetDirectory!";
            return false;
        }

        /// <summary>
        /// Alters the InstallationSet-Registry Entries for the pre-defined Installation Set
        /// shipped together with single setups.
        /// </summary>
        /// <param name="args">File name of InstallationSetInstance template.</param>
        /// <param name="result">error message on failure</param>
        /// <returns>True on success, false on failure</returns>
        private static bool LocalAlterPredefinedInstallationSetInstance(string args, out string result)
        {
            result = string.Empty;
            
            // An empty args is a silent success: no parameters are checked and nothing is changed.
            if (args.Length > 0)
            {
                try
                {
                    char sep = ' ';
                    // ';' is the separator whenever it appears anywhere in args; otherwise a space
                    // is used. Without ';', a value that contains a space is split apart.
                    if (args.Contains(";"))
                    {
                        sep = ';';
                    }

                    CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(sep));

                    // un, sbn and ver are required in that order, and the first one missing is
                    // reported.
                    if (null == parsedCommandLine["un"] || null == parsedCommandLine["un"][0])
                    {
                        result = "Missing parameter un for unique name";
                        return false;
                    }

                    if (null == parsedCommandLine["sbn"] || null == parsedCommandLine["sbn"][0])
                    {
                        result = "Missing parameter setup build number.";
                        return false;
                    }

                    if (null == parsedCommandLine["ver"] || null == parsedCommandLine["ver"][0])
                    {
                        result = "Missing parameter version";
                        return false;
                    }

                    string uniqueName = parsedCommandLine["un"][0].ToString();
                    string version = parsedCommandLine["ver"][0].ToString();
                    string sbnumber = parsedCommandLine["sbn"][0].ToString();

                    // uniqueName is compared with case against five fixed names. Every other value
                    // goes to the global-resource branch at the end.
                    if (uniqueName.Equals("SystemDesk"))
                    {
                        try
                        {
                            SystemDeskFunctions SD = new SystemDeskFunctions();
                            SD.CreateSDInstallationSetInfo(sbnumber, version);
                        }
                        catch (SystemDeskFunctionsException ex)
                        {
                            result = ex.Message;
                            return false;
                        }
                    }
                    else if (uniqueName.Equals("ModelCompare"))
                    {
                        try
                        {
                            ModelCompareFunctions.CreateMOCInstallationSetInfo(sbnumber, version);
                        }
                        catch (ModelCompareFunctionsException ex)
                        {
                            result = ex.Message;
                            return false;
                        }
                    }
                    else if (uniqueName.Equals("ControlDeskNG"))
                    {
                        // This branch has no try of its own, so only a NullReferenceException is
                        // caught by the outer handler, and any other exception from the
                        // ControlDeskNG helper propagates.
                        ControlDeskNGFunctions CDNG = new ControlDeskNGFunctions();
                        CDNG.CreateCDNGInstallationSetInfo(sbnumber, version);
                    }
                    else if (uniqueName.Equals("TargetLink"))
                    {
                        try
                        {
                            TargetLinkFunctions.CreateTLFFInstallationSetInfo(sbnumber, version);
                        }
                        catch (TargetLinkFunctionsException ex)
                        {
                            result = ex.Message;
                            return false;
                        }
                    }
                    else if (uniqueName.Equals("TargetLinkBS"))
                    {
                        try
                        {
                            TargetLinkFunctions.CreateTLBSInstallationSetInfo(sbnumber, version);
                        }
                        catch (TargetLinkFunctionsException ex)
                        {
                            result = ex.Message;
                            return false;
                        }
                    }
                    else
                    {
                        // The fallback reads file without checking that it is present. If the
                        // parser returns null for it, indexing throws a NullReferenceException,
                        // which the catch below turns into the result.
                        InstallationSetInstance instSetInst = new InstallationSetInstance();
                        instSetInst.AlterPredefinedInstallationSetInfoGlobalResource(
                            parsedCommandLine["file"][0].ToString(), sbnumber, version);
                    }
                }
                catch (NullReferenceException ex)
                {
                    result = ex.Message;
                    return false;
                }
            }
            
            // Reached both after a successful update and when args was empty.
            return true;
        }

        /// <summary>
        /// Alters the InstallationSetProduct Registry Entries for the pre-defined Installation Set
        /// shipped together with single setups.
        /// </summary>
        /// <param name="args">File name of InstallationSetInstance template.</param>
        /// <param name="result">error message on failure</param>
        /// <returns>True on success, false on failure</returns>
        private static bool LocalAlterPredefinedInstallationSetProductEntry(string args, out string result)
        {
            result = string.Empty;
            
            // Unlike the instance variant, this always splits on ';' and needs un even when args
            // is empty.
            CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(';'));

            if (null == parsedCommandLine["un"] || null == parsedCommandLine["un"][0])
            {
                result = "Parameter UniqueName missing.";
                return false;
            }

            try
            {
                string uniqueName = parsedCommandLine["un"][0].ToString();
                Log.Logger.Debug("Altering Product entry for {0}.", uniqueName);
                InstallationSetInstanceProduct instSetInstProd = new InstallationSetInstanceProduct();

                // Only InstallationSetInstanceProductException becomes the result; the parser and
                // constructor are also inside the try, but their other exceptions propagate.
                instSetInstProd.ChangeProductEntry(uniqueName);
            }
            catch (InstallationSetInstanceProductException ex)
            {
                result = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Configures SystemDesk Standard.
        /// </summary>
        /// <param name="args">SystemDesk Standard version string.</param>
        /// <param name="result">error message on failure</param>
        /// <returns>True on success, false on failure</returns>
        private static bool LocalConfigureSystemDeskStandard(string args, out string result)
        {
            result = string.Empty;

            try
            {
                // Arguments are split on spaces here, not on ';'.
                CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(' '));
                bool configInstall = false;

                // check install/remove
                if ((null == parsedCommandLine["install"]) && (null == parsedCommandLine["remove"]))
                {
                    // At least one of install and remove must be present before ver is checked.
                    result = "Neither install nor remove have been specified as valid command.";
                    return false;
                }

                // check ver
                if ((null == parsedCommandLine["ver"]) || (null == parsedCommandLine["ver"][0]))
                {
                    result = "No parameter ver specified.";
                    return false;
                }

                // set install or uninstall depending on the option install / remove
                if (null != parsedCommandLine["install"])
                {
                    // If both install and remove are given, install wins.
                    configInstall = true;
                }

                // setup the version to configure
                string version = parsedCommandLine["ver"][0].ToString();
                if (string.IsNullOrEmpty(version))
                {
                    // An empty ver value falls back to "3.0". A missing one was already refused
                    // above.
                    version = "3.0"; 
                }

                SystemDeskFunctions sd = new SystemDeskFunctions();
                sd.ConfigureSystemDeskStandard(configInstall, version);
            }
            catch (SystemDeskFunctionsException ex)
            {
                result = ex.Message;
                return false;
            }
            catch (ArgumentException ex)
            {
                // ArgumentException is the second exception type caught. Other types propagate out
                // of ExecuteFunction.
                result = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Alters the InstallationSet-Registry Entries for the pre-defined Installation Set
        /// shipped together with single setups.
        /// </summary>
        /// <param name="args">File name of InstallationSetInstance template, sbn, version.</param>
        /// <param name="result">error message on failure</param>
        /// <returns>True on success, false on failure</returns>
        private static bool LocalConfigurePredefinedInstallationSetInfoDSOffsim(string args, out string result)
        {
            result = string.Empty;
            
            // An empty args succeeds without any change, as in the other
            // predefined-installation-set routines.
            if (args.Length > 0)
            {
                try
                {
                    // Split on spaces, like LocalConfigureSystemDeskStandard. sbn and ver are
                    // checked before the install or remove switch.
                    CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(' '));

                    // check sbn
                    if (null == parsedCommandLine["sbn"] || null == parsedCommandLine["sbn"][0])
                    {
                        result = "Missing parameter sbn.";
                        return false;
                    }

                    // check ver
                    if (null == parsedCommandLine["ver"] || null == parsedCommandLine["ver"][0])
                    {
                        result = "Missing parameter ver.";
                        return false;
                    }

                    // setup the version to configure
                    string sbNumber = parsedCommandLine["sbn"][0].ToString();
                    string version = parsedCommandLine["ver"][0].ToString();
                    bool configInstall = false;

                    // check install/remove
                    if ((null == parsedCommandLine["install"]) && (null == parsedCommandLine["remove"]))
                    {
                        result = "Neither install nor remove have been specified as valid command.";
                        return false;
                    }

                    // set install or uninstall depending on the option install / remove
                    if (null != parsedCommandLine["install"])
                    {
                        // Install wins when both switches are present. The helper receives
                        // version, build number and the flag in that order.
                        configInstall = true;
                    }

                    // config install set
                    SystemDeskFunctions sd = new SystemDeskFunctions();
                    sd.ConfigureDSOffSimInstallationSetInstance(version, sbNumber, configInstall);
                }
                catch (SystemDeskFunctionsException ex)
                {
                    result = ex.Message;
                    return false;
                }
            }
            
            return true;
        }

        /// <summary>
        /// Executes the configurations specific to ModelCompare.
        /// </summary>
        /// <param name="args">List with Arguments for the executable</param>
        /// <param name="result">error message on failure</param>
        /// <returns>true on success, false on failure</returns>
        private static bool LocalConfigureModelCompare(string args, out string result)
        {
            result = string.Empty;

            try
            {
                // Split on ';'. The install or remove switch is checked first, then version, then
                // bitsize.
                CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(';'));
                bool install = false;

                // check argument install/remove
                if ((null == parsedCommandLine["install"]) && (null == parsedCommandLine["remove"]))
                {
                    result = "Neither install nor remove have been specified as valid command.";
                    return false;
                }

                // check argument version
                if (null == parsedCommandLine["version"] || null == parsedCommandLine["version"][0])
                {
                    result = "No parameter version issued.";
                    return false;
                }

                // check argument bitsize
                if (null == parsedCommandLine["bitsize"] || null == parsedCommandLine["bitsize"][0])
                {
                    result = "No parameter bitsize issued.";
                    return false;
                }

                // set install or uninstall depending on the option install / remove
                if (null != parsedCommandLine["install"])
                {
                    // Install wins when both switches are present.
                    install = true;
                }

                string modelCompareVersion = parsedCommandLine["version"][0].ToString();
                Log.Logger.Trace("Model Compare Version: {0}", modelCompareVersion);
                string modelCompareBitSize = parsedCommandLine["bitsize"][0].ToString();
                Log.Logger.Trace("Bitsize: {0}", modelCompareBitSize);

                // The inner and outer catch handle the same exception type. The outer one covers
                // the parsing and checks, and anything else propagates.
                try
                {
                    // config install
                    ModelCompareFunctions.ConfigureModelCompare(install, modelCompareVersion, modelCompareBitSize);
                }

                catch (ModelCompareFunctionsException ex)
                {
                    result = ex.Message;
                    return false;
                }

            }
            catch (ModelCompareFunctionsException ex)
            {
                result = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks for old Model Compare installations.
        /// </summary>
        /// <param name="args">List with Arguments for the executable</param>
        /// <param name="result">error message on failure</param>
        /// <returns>true on success, false on failure</returns>
        private static bool LocalCheckOldMOC(string args, out string result)
        {
            result = string.Empty;

            try
            {
                // args is not used. Only ModelCompareFunctionsException becomes the result.
                ModelCompareFunctions.CheckOldMOC();
            }
            catch (ModelCompareFunctionsException ex)
            {
                result = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks for old TargetLink installations.
        /// </summary>
        /// <param name="args">List with Arguments for the executable</param>
        /// <param name="result">error message on failure</param>
        /// <returns>true on success, false on failure</returns>
        private static bool LocalCheckOldTL(string args, out string result)
        {
            result = string.Empty;

            try
            {
                // args is not used. Only TargetLinkFunctionsException becomes the result.
                TargetLinkFunctions.CheckOldTL();
            }
            catch (TargetLinkFunctionsException ex)
            {
                result = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Executes the configurations specific to TargetLink.
        /// </summary>
        /// <param name="args">List with Arguments for the executable</param>
        /// <param name="result">error message on failure</param>
        /// <returns>true on success, false on failure</returns>
        private static bool LocalConfigureTargetLink(string args, out string result)
        {
            result = string.Empty;

            try
            {
                // Four checks run in order: install or remove, version, bitsize, blockset. The
                // first one missing is reported.
                CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(';'));
                bool install = false;

                // check argument install/remove
                if ((null == parsedCommandLine["install"]) && (null == parsedCommandLine["remove"]))
                {
                    result = "Neither install nor remove have been specified as valid command.";
                    return false;
                }

                // check argument version
                if (null == parsedCommandLine["version"] || null == parsedCommandLine["version"][0])
                {
                    result = "No parameter version issued.";
                    return false;
                }

                // check argument bitsize
                if (null == parsedCommandLine["bitsize"] || null == parsedCommandLine["bitsize"][0])
                {
                    result = "No parameter bitsize issued.";
                    return false;
                }

                // check argument blockset
                if (null == parsedCommandLine["blockset"] || null == parsedCommandLine["blockset"][0])
                {
                    result = "No parameter blockset issued.";
                    return false;
                }

                // set install or uninstall depending on the option install / remove
                if (null != parsedCommandLine["install"])
                {
                    // Install wins when both switches are present.
                    install = true;
                }

                string targetLinkVersion = parsedCommandLine["version"][0].ToString();
                Log.Logger.Trace("TargetLink Version: {0}", targetLinkVersion);

                string targetLinkBitSize = parsedCommandLine["bitsize"][0].ToString();
                Log.Logger.Trace("Bitsize: {0}", targetLinkBitSize);

                // Example: a blockset of "1" yields "Blockset " with a trailing space, while "0"
                // or any other value yields an empty string.
                string targetLinkBSString = parsedCommandLine["blockset"][0].ToString() == "1" ? "Blockset " : string.Empty;
                Log.Logger.Trace("blockset: {0}", targetLinkBSString);

                string mainProductCode;
                try
                {
                    // config install
                    mainProductCode = PropertyStore.GlobalProperties.GetProperty("MAINPRODUCTCODE");

                    // The display instance name comes from MAINPRODUCTCODE, the same lookup the
                    // ReplacePath sub-command uses. The install flag, version, bitsize, blockset
                    // label and instance are passed in that order.
                    TargetLinkFunctions.ConfigureTargetLink(
                        install, 
                        targetLinkVersion, 
                        targetLinkBitSize, 
                        targetLinkBSString,
                        Helpers.GetDisplayInstanceName(mainProductCode));
                }

                catch (TargetLinkFunctionsException ex)
                {
                    result = ex.Message;
                    return false;
                }
            }
            catch (TargetLinkFunctionsException ex)
            {
                result = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Alters the InstallationSet-Registry Entries for the pre-defined Installation Set
        /// shipped together with single setups.
        /// </summary>
        /// <param name="args">Setup build number and version.</param>
        /// <param name="result">error message on failure</param>
        /// <returns>True on success, false on failure</returns>
        private static bool LocalConfigurePredefinedInstallationSetInfoOfflineSimulator(string args, out string result)
        {
            result = string.Empty;
            
            if (args.Length > 0)
            {
                try
                {
                    // Split on spaces. sbn and ver are required. There is no install or remove
                    // switch for this action.
                    CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(' '));

                    // check sbn
                    if (null == parsedCommandLine["sbn"] || null == parsedCommandLine["sbn"][0])
                    {
                        result = "Missing parameter sbn.";
                        return false;
                    }

                    // check ver
                    if (null == parsedCommandLine["ver"] || null == parsedCommandLine["ver"][0])
                    {
                        result = "Missing parameter ver.";
                        return false;
                    }

                    // setup the version to configure
                    string sbNumber = parsedCommandLine["sbn"][0].ToString();
                    string version = parsedCommandLine["ver"][0].ToString();

                    SystemDeskFunctions sd = new SystemDeskFunctions();
                    // Note the order: build number first, then version. This is the reverse of
                    // ConfigureDSOffSimInstallationSetInstance, which takes the version first.
                    sd.ConfigureSimKernelServerInstallationSetInstance(sbNumber, version);
                }
                catch (NullReferenceException ex)
                {
                    result = ex.Message;
                    return false;
                }
                catch (SystemDeskFunctionsException ex)
                {
                    result = ex.Message;
                    return false;
                }
            }
            
            return true;
        }

        /// <summary>
        /// Executes the ISIRemoveProductEntry operation.
        /// </summary>
        /// <param name="args">Arguments for the executable.</param>
        /// <param name="result">Error message on failure.</param>
        /// <returns>True on success, false on failure</returns>
        private static bool LocalISIRemoveProductEntry(string args, out string result)
        {
            result = string.Empty;
            
            // An empty args succeeds without removing anything.
            if (args.Length > 0)
            {
                try
                {
                    CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(';'));

                    // check un
                    if (null == parsedCommandLine["un"] || null == parsedCommandLine["un"][0])
                    {
                        result = "Missing parameter un.";
                        return false;
                    }

                    string uniqueName = parsedCommandLine["un"][0].ToString();

                    Log.Logger.Trace("UniqueName to remove: {0}", uniqueName);

                    InstallationSetInstanceProduct instSetInstProd = new InstallationSetInstanceProduct();
                    // un is the only parameter. A NullReferenceException or an
                    // InstallationSetInstanceProductException becomes the result.
                    instSetInstProd.RemoveProductEntry(uniqueName);
                }
                catch (NullReferenceException ex)
                {
                    result = ex.Message;
                    return false;
                }
                catch (InstallationSetInstanceProductException ex)
                {
                    result = ex.Message;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Executes the repair MSI file operation.
        /// </summary>
        /// <param name="args">The package name of the MSI file to repair</param>
        /// <param name="result">Error message on failure</param>
        /// <returns>True on success, false on failure</returns>
        private static bool LocalRepairMsiFile(string args, out string result)
        {
            result = string.Empty;

            try
            {
                InternalMSIHelper msiHelper = new InternalMSIHelper();
                // args is passed as it is, as the package to repair. Only
                // InternalMSIHelperException becomes the result.
                msiHelper.RepairMsiFile(args);
            }
            catch (InternalMSIHelperException ex)
            {
                result = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Executes the check to determine if SystemDesk is installed.
        /// </summary>
        /// <param name="args">Arguments for the executable.</param>
        /// <param name="result">Error message on failure.</param>
        /// <returns>True on success, false on failure</returns>
        private static bool LocalCheckSDInstalled(string args, out string result)
        {
            result = string.Empty;
            SystemDeskFunctions sd = new SystemDeskFunctions();
            // The check is called outside any try, so its exceptions propagate. If it returns, the
            // action succeeds, and args is not used.
            sd.CheckSDInstalled();            
            return true;
        }

        /// <summary>
        /// Executes the configurations specific to the Offline Simulator.
        /// </summary>
        /// <param name="args">List with Arguments for the executable</param>
        /// <param name="result">error message on failure</param>
        /// <returns>true on success, false on failure</returns>
        private static bool LocalConfigureOfflineSimulator(string args, out string result)
        {
            result = string.Empty;

            try
            {
                // Split on spaces. The install or remove switch is checked before ver, and install
                // wins when both are given.
                CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(' '));
                SystemDeskFunctions sd = new SystemDeskFunctions();

                string odsVersion = string.Empty;
                /* true if install else false */
                bool configInstall = false;

                // check argument install/remove
                if ((null == parsedCommandLine["install"]) && (null == parsedCommandLine["remove"]))
                {
                    result = "Neither install nor remove have been specified as valid command.";
                    return false;
                }
                
                // set install or uninstall depending on the option install / remove
                if (null != parsedCommandLine["install"])
                {
                    configInstall = true;
                }

                // determine version
                if ((null == parsedCommandLine["ver"]) || (null == parsedCommandLine["ver"][0]))
                {
                    result = "No Offline Simulator version specified.";
                    return false;
                }

                odsVersion = parsedCommandLine["ver"][0].ToString();
                // The version and the install flag go to ConfigureOfflineSimulator. Only
                // SystemDeskFunctionsException becomes the result.
                sd.ConfigureOfflineSimulator(odsVersion, configInstall);
            }
            catch (SystemDeskFunctionsException ex)
            {
                result = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Creates an AutomationDesk.Exe Shortcut.
        /// </summary>
        /// <param name="args">List with Arguments for the executable</param>
        /// <param name="result">error message on failure</param>
        /// <returns>true on success, false on failure</returns>
        private static bool LocalAUDCreateShortcuts(string args, out string result)
        {
            result = string.Empty;

            CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(';'));

            // check argument ver
            if (null == parsedCommandLine["ver"] || null == parsedCommandLine["ver"][0])
            {
                result = "No parameter ver issued.";
                return false;
            }
            
            try
            {
                AutomationDesk AUDFunction = new AutomationDesk();
                string version = parsedCommandLine["ver"][0].ToString();

                // ver is required. Any exception from creating the shortcut becomes the result.
                AUDFunction.CreateAutomationDesk_exe_Shortcut(version);
            }
            catch (Exception e)
            {
                result = e.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Removes an AutomationDesk.Exe Shortcut.
        /// </summary>
        /// <param name="args">List with Arguments for the executable</param>
        /// <param name="result">error message on failure</param>
        /// <returns>true on success, false on failure</returns>
        private static bool LocalAUDRemoveShortcuts(string args, out string result)
        {
            result = string.Empty;

            CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(';'));

            // check argument ver
            if (null == parsedCommandLine["ver"] || null == parsedCommandLine["ver"][0])
            {
                result = "No parameter ver issued.";
                return false;
            }

            try
            {
                AutomationDesk AUDFunction = new AutomationDesk();
                string version = parsedCommandLine["ver"][0].ToString();

                // Same ver requirement as the create counterpart. Any exception becomes the
                // result.
                AUDFunction.RemoveAutomationDesk_exe_Shortcut(version);
            }
            catch (Exception e)
            {
                result = e.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Deletes a given file after the installation 
        /// </summary>
        /// <param name="args">List with Arguments for the executable</param>
        /// <param name="result">error message on failure</param>
        /// <returns>true on success, false on failure</returns>
        private static bool LocalAUDDeleteFile(string args, out string result)
        {
            result = string.Empty;

            try
            {
                // args is the file path as given, without parsing or trimming. Any exception from
                // the delete becomes the result.
                AutomationDesk.DeleteFile(args);
            }
            catch (Exception e)
            {
                result = e.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Executes the ConfigureDataDictionaryManager operations.
        /// </summary>
        /// <param name="args">List with Arguments for the executable</param>
        /// <param name="result">error message on failure</param>
        /// <returns>true on success, false on failure</returns>
        private static bool LocalConfigureDataDictionaryManager(string args, out string result)
        {
            result = string.Empty;

            // catch parsing errors etc.
            try
            {
                // Split on spaces. At least one of install and remove must be present.
                CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(' '));

                // check argument install/remove
                if ((null == parsedCommandLine["install"]) && (null == parsedCommandLine["remove"]))
                {
                    result = "Neither install nor remove have been specified as parameter.";
                    return false;
                }

                // Defaults to install, and remove wins when both switches are present. This is the
                // reverse of the install-first rule in ConfigureSystemDeskStandard and
                // ConfigureModelCompare.
                bool install = true;

                // set install or uninstall depending on the option install / remove
                if (null != parsedCommandLine["remove"])
                {
                    install = false;
                }

                TargetLinkFunctions.ConfigureDataDictionaryManager(install);
            }
            catch (Exception ex)
            {
                result = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Executes the ConfigureControlDeskNG operations.
        /// </summary>
        /// <param name="args">List with Arguments for the executable</param>
        /// <param name="result">error message on failure</param>
        /// <returns>true on success, false on failure</returns>
        private static bool LocalConfigureControlDeskNG(string args, out string result)
        {
            result = string.Empty;

            // catch parsing errors etc.
            try
            {
                CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(';'));

                // check argument install/modify/repair/remove
                if ((null == parsedCommandLine["install"]) && (null == parsedCommandLine["remove"]) && 
                    (null == parsedCommandLine["modify"]) && (null == parsedCommandLine["repair"]))
                {
                    result = "Exactly one of -install, -modify, -repair or -remove must be specified as parameter.";
                    return false;
                }

                // determine maintenance mode
                string maintenanceMode = string.Empty;

                // The four switches are examined in the order install, modify, repair, remove, and
                // each later one fails if an earlier one already set the mode. Example: install
                // plus repair reaches the repair check with the mode already "install" and returns
                // the "Only one" message.
                if (null != parsedCommandLine["install"])
                {
                    maintenanceMode = "install";
                }

                if (null != parsedCommandLine["modify"])
                {
                    if (string.Empty != maintenanceMode)
                    {
                        result = "Only one of -install, -modify, -repair or -remove must be specified as parameter.";
                        return false;
                    }

                    maintenanceMode = "modify";
                }

                if (null != parsedCommandLine["repair"])
                {
                    if (string.Empty != maintenanceMode)
                    {
                        result = "Only one of -install, -modify, -repair or -remove must be specified as parameter.";
                        return false;
                    }

                    maintenanceMode = "repair";
                }

                if (null != parsedCommandLine["remove"])
                {
                    if (string.Empty != maintenanceMode)
                    {
                        result = "Only one of -install, -modify, -repair or -remove must be specified as parameter.";
                        return false;
                    }

                    maintenanceMode = "remove";
                }

                ControlDeskNGFunctions CDNGFunctions = new ControlDeskNGFunctions();
                // The mode is one of four lower-case strings when this runs. Any exception,
                // including from parsing, is logged as Fatal and becomes the result.
                CDNGFunctions.ConfigureControlDeskNG(maintenanceMode);
            }
            catch (Exception ex)
            {
                Log.Logger.Fatal("Caught exception executing LocalConfigureControlDeskNG \"{0}\".", ex.Message);
                Log.FullStackTrace(ex);
                result = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Creates a PlatformManager shortcut.
        /// </summary>
        /// <param name="args">List with Arguments for the executable</param>
        /// <param name="result">error message on failure</param>
        /// <returns>true on success, false on failure</returns>
        private static bool LocalCDNGCreatePlatformManagerShortcut(string args, out string result)
        {
            result = string.Empty;

            CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(';'));

            // check argument ver
            if (null == parsedCommandLine["ver"] || null == parsedCommandLine["ver"][0])
            {
                result = "No parameter ver issued.";
                return false;
            }

            try
            {
                ControlDeskNGFunctions CDNG = new ControlDeskNGFunctions();
                string version = parsedCommandLine["ver"][0].ToString();

                // ver is required. Only SystemDeskFunctionsException is converted into the result,
                // and other exceptions from ControlDeskNGFunctions propagate.
                CDNG.CreatePlatformManagerShortcut(version);
            }
            catch (SystemDeskFunctionsException ex)
            {
                result = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Executes the CreateCDNGLoaaderHelpDeskShortcut operations.
        /// </summary>
        /// <param name="args">List with Arguments for the executable</param>
        /// <param name="result">error message on failure</param>
        /// <returns>true on success, false on failure</returns>
        private static bool LocalCreateCDNGLoaaderHelpDeskShortcut(string args, out string result)
        {
            result = string.Empty;

            CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(';'));

            // check argument ver
            if (null == parsedCommandLine["ver"] || null == parsedCommandLine["ver"][0])
            {
                result = "No parameter ver issued.";
                return false;
            }

            // check argument release
            if (null == parsedCommandLine["release"] || null == parsedCommandLine["release"][0])
            {
                result = "No parameter release issued.";
                return false;
            }

            try
            {
                ControlDeskNGFunctions CDNG = new ControlDeskNGFunctions();

                // ver and release are both required and passed in that order. The catch covers the
                // same single exception type as the platform-manager shortcut.
                CDNG.CreateCDNGLoaaderHelpDeskShortcut(parsedCommandLine["ver"][0].ToString(), parsedCommandLine["release"][0].ToString());
            }
            catch (SystemDeskFunctionsException ex)
            {
                result = ex.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Executes the CreateCDNGHelpDeskShortcut operations.
        /// </summary>
        /// <param name="args">List with Arguments for the executable</param>
        /// <param name="result">error message on failure</param>
        /// <returns>true on success, false on failure</returns>
        private static bool LocalCreateCDNGHelpDeskShortcut(string args, out string result)
        {
            result = string.Empty;

            CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(';'));

            // check argument ver
            if (null == parsedCommandLine["ver"] || null == parsedCommandLine["ver"][0])
            {
                result = "No parameter ver issued.";
                return false;
            }

            // check argument release
            if (null == parsedCommandLine["release"] || null == parsedCommandLine["release"][0])
            {
                result = "No parameter release issued.";
                return false;
            }

            try
            {
                ControlDeskNGFunctions CDNG = new ControlDeskNGFunctions();

                // Same two required parameters and the same exception handling as the
                // CreateCDNGLoaaderHelpDeskShortcut routine; only the target helper method
                // differs.
                CDNG.CreateCDNGHelpDeskShortcut(parsedCommandLine["ver"][0].ToString(), parsedCommandLine["release"][0].ToString());
            }
            catch (SystemDeskFunctionsException ex)
            {
                result = ex.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Executes the RemoveCDNGHelpDeskShortcut operations.
        /// </summary>
        /// <param name="args">List with Arguments for the executable</param>
        /// <param name="result">error message on failure</param>
        /// <returns>true on success, false on failure</returns>
        private static bool LocalRemoveCDNGHelpDeskShortcut(string args, out string result)
        {
            result = string.Empty;

            CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(';'));

            // check argument ver
            if (null == parsedCommandLine["ver"] || null == parsedCommandLine["ver"][0])
            {
                result = "No parameter ver issued.";
                return false;
            }

            try
            {
                // remove all uninstalled helpdesk shortcuts
                string ver = parsedCommandLine["ver"][0].ToString();

                ControlDeskNGFunctions CDNG = new ControlDeskNGFunctions();

                // Remove Shortcut
                CDNG.RemoveHelpDeskShortcut(ver);
            }
            catch (SystemDeskFunctionsException ex)
            {
                result = ex.Message;
                return false;
            }
            return true;
        }
     
        /// <summary>
        /// Executes the CreateHILAPIMaintenanceShortcut operations.
        /// </summary>
        /// <param name="args">List with Arguments for the executable</param>
        /// <param name="result">error message on failure</param>
        /// <returns>true on success, false on failure</returns>
        private static bool LocalCreateHILAPIMaintenanceShortcut(string args, out string result)
        {
            result = string.Empty;

            CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(';'));

            // check argument ver
            if (null == parsedCommandLine["ver"] || null == parsedCommandLine["ver"][0])
            {
                result = "No parameter ver issued.";
                return false;
            }

            try
            {
                string ver = parsedCommandLine["ver"][0].ToString();

                HILAPIFunctions HILAPIFunction = new HILAPIFunctions();

                // ver is required. Any exception from the HILAPI helper becomes the result.
                HILAPIFunction.CreateMaintenanceShortcut(ver);
            }
            catch (Exception ex)
            {
                result = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Executes the RemoveHILAPIMaintenanceShortcut operations.
        /// </summary>
        /// <param name="args">List with Arguments for the executable</param>
        /// <param name="result">error message on failure</param>
        /// <returns>true on success, false on failure</returns>
        private static bool LocalRemoveHILAPIMaintenanceShortcut(string args, out string result)
        {
            result = string.Empty;

            CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(';'));

            // check argument ver
            if(null == parsedCommandLine["ver"] || null == parsedCommandLine["ver"][0])
            {
                result = "No parameter ver issued.";
                return false;
            }

            try
            {
                string ver = parsedCommandLine["ver"][0].ToString();

                HILAPIFunctions HILAPIFunction = new HILAPIFunctions();

                // Mirrors the create routine, calling RemoveMaintenanceShortcut.
                HILAPIFunction.RemoveMaintenanceShortcut(ver);
            }
            catch (Exception ex)
            {
                result = ex.Message;
                return false;
            }

            return true;
        }      

        /// <summary>
        /// Executes the ControlDeskNGInstallDSCANApi operations.
        /// </summary>
        /// <param name="args">List with Arguments for the executable</param>
        /// <param name="result">error message on failure</param>
        /// <returns>true on success, false on failure</returns>
        private static bool LocalControlDeskNGInstallDSCANApi(string args, out string result)
        {
            result = string.Empty;

            CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(';'));

            // check argument ver
            if (null == parsedCommandLine["ver"] || null == parsedCommandLine["ver"][0])
            {
                result = "No parameter ver issued.";
                return false;
            }

            // check argument filename
            if (null == parsedCommandLine["filename"] || null == parsedCommandLine["filename"][0])
            {
                result = "No parameter filename issued.";
                return false;
            }

            try
            {
                ControlDeskNGFunctions CDNG = new ControlDeskNGFunctions();

                // ver and filename are required and passed in that order.
                // ControlDeskNGFunctionsException is the type converted into the result.
                CDNG.InstallDSCANApi(parsedCommandLine["ver"][0].ToString(), parsedCommandLine["filename"][0].ToString());
            }
            catch (ControlDeskNGFunctionsException ex)
            {
                result = ex.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Executes the CDNGConfigureIn2softConfigXml operations.
        /// </summary>
        /// <param name="args">List with Arguments for the executable</param>
        /// <param name="result">error message on failure</param>
        /// <returns>true on success, false on failure</returns>
        private static bool LocalCDNGConfigureIn2softConfigXml(string args, out string result)
        {
            result = string.Empty;

            CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(';'));

            // check argument file
            if (null == parsedCommandLine["file"] ||  null == parsedCommandLine["file"][0])
            {
                result="No parameter file issued.";
                return false;
            }

            try
            {
                string pathToIn2softConfig_Xml = parsedCommandLine["file"][0].ToString();
                // An empty file value is logged as an error, but the action still reports success.
                // Only an exception from the configuration call fails it.
                if (string.IsNullOrEmpty(pathToIn2softConfig_Xml))
                {
                    Log.Logger.Error("path to In2softConfig.xml must not be empty.");
                }
                else
                {
                    ControlDeskNGFunctions CDNG = new ControlDeskNGFunctions();
                    CDNG.ConfigureIn2softConfigXml(pathToIn2softConfig_Xml);
                }
            }
            catch (ControlDeskNGFunctionsException ex)
            {
                Log.Logger.Error("Caught exception executing ConfigureIn2softConfigXml \"{0}\".", ex.Message);
                Log.FullStackTrace(ex);
                result = ex.Message;
                return false;
            }
            return true;
        }


         /// <summary>
        /// Executes the CDNGConfigureIn2softPduapiIni operations.
        /// </summary>
        /// <param name="args">List with Arguments for the executable</param>
        /// <param name="result">error message on failure</param>
        /// <returns>true on success, false on failure</returns>
        private static bool LocalCDNGConfigureIn2softPduapiIni(string args, out string result)
        {
            result = string.Empty;

            CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(';'));

            // check argument file
            if (null == parsedCommandLine["file"] ||  null == parsedCommandLine["file"][0])
            {
                result="No parameter file issued.";
                return false;
            }

            try
            {
                string pathToPDUAPI_IN2SOFT_Ini = parsedCommandLine["file"][0].ToString();

                // Same rule as the config XML routine: an empty path is only logged, and the
                // action succeeds.
                if (string.IsNullOrEmpty(pathToPDUAPI_IN2SOFT_Ini))
                {
                    Log.Logger.Error("path to PDUAPI_IN2SOFT.ini must not be empty.");
                }
                else
                {
                    ControlDeskNGFunctions CDNG = new ControlDeskNGFunctions();
                    CDNG.ConfigureIn2softPduapiIni(pathToPDUAPI_IN2SOFT_Ini);
                }
            }
            catch (ControlDeskNGFunctionsException ex)
            {
                Log.Logger.Error("Caught exception executing ConfigureIn2softPduapiIni \"{0}\".", ex.Message);
                Log.FullStackTrace(ex);
                result = ex.Message;
                return false;
            }
            return true;
        }


        /// <summary>
        /// Executes the ConfigureControlDeskNGPluginsXml operation.
        /// </summary>
        /// <param name="args">Arguments for the executable.</param>
        /// <param name="result">Error message on failure.</param>
        /// <returns>True on success, false on failure</returns>
        private static bool LocalConfigureControlDeskNGPluginsXml(string args, out string result)
        {
            result = string.Empty;
            try
            {
                // sourceDir and destDir are both required and checked together. The failure
                // message does not say which one is missing.
                CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(';'));

                // sanity check of arguments
                if (null == parsedCommandLine["sourceDir"] || null == parsedCommandLine["sourceDir"][0]
                    || null == parsedCommandLine["destDir"] || null == parsedCommandLine["destDir"][0])
                {
                    Log.Logger.Error(
                        "Source and destination have to be specified as parameter to the ConfigureControlDeskNGPluginsXml action.");
                    result = "Source and destination have to be specified as parameter.";
                    return false;
                }

                string sourceDir = parsedCommandLine["sourceDir"][0].ToString();
                string destDir = parsedCommandLine["destDir"][0].ToString();

                System.Collections.Specialized.StringCollection removePlugins =
                    new System.Collections.Specialized.StringCollection();

                // Any exception here, including one caused by a feature that the lookup cannot
                // find, is caught by the catch-all at the end of this routine and fails the action
                // with that message.
                Feature cdBaseFeature = Globals.Features.GetFeature("CDNG_FE_ControlDesk Base");

                // don't execute when the BaseFeature is not to be installed
                if (cdBaseFeature.ToBeInstalled)
                {
                    // Each optional feature that is not marked ToBeInstalled adds its plugin name
                    // to removePlugins. Example: with ECUDiagnostics and SignalEditor not
                    // selected, removePlugins holds DiagnosticsManagement and SignalEditor.
                    Feature ecuDiagFeature = Globals.Features.GetFeature("CDNG_FE_ECUDiagnostics");
                    if (!ecuDiagFeature.ToBeInstalled)
                    {
                        removePlugins.Add("DiagnosticsManagement");
                    }

                    Feature failureSimFeature = Globals.Features.GetFeature("CDNG_FE_FailureSimulation");
                    if (!failureSimFeature.ToBeInstalled)
                    {
                        removePlugins.Add("FailureSimulation");
                    }

                    Feature signalEditorFeature = Globals.Features.GetFeature("CDNG_FE_SignalEditor");
                    if (!signalEditorFeature.ToBeInstalled)
                    {
                        removePlugins.Add("SignalEditor");
                    }

                    Feature mcd3Feature = Globals.Features.GetFeature("CDNG_FE_MCD3 Automation");
                    if (!mcd3Feature.ToBeInstalled)
                    {
                        removePlugins.Add("MCD3Automation");
                    }
                }

                // The list is logged even when the base feature is not to be installed, in which
                // case it is empty.
                Log.Logger.Trace("------------- Config-input start ----------------");
                foreach (string removeString in removePlugins)
                {
                    Log.Logger.Trace("{0}", removeString);
                }
                Log.Logger.Trace("------------- Config-input end ----------------");

                // only configure if the installationSet is selected
                if (cdBaseFeature.ToBeInstalled)
                {
                    // The helper receives the source folder, the names to remove and the
                    // destination folder. When the base feature is not to be installed, this is
                    // skipped and the action still succeeds.
                    ControlDeskNGFunctions ConfigureXml = new ControlDeskNGFunctions();

                    ConfigureXml.ConfigureControlDeskNGPluginsXml(sourceDir, removePlugins, destDir);
                }
                else
                {
                    Log.Logger.Info("{0} will not be installed. Skipping the configuration of Plugins.Xml.",
                                    cdBaseFeature.Package.Name);
                }
            }
            catch (Exception ex)
            {
                Log.Logger.Error(
                    "Caught exception executing ControlDeskNGPluginsXml \"{0}\".", 
                    ex.Message);

                Log.FullStackTrace(ex);
                result = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Executes the ConfigureMsiPythonPath operation.
        /// </summary>
        /// <param name="args">Arguments for the executable.</param>
        /// <param name="result">Error message on failure.</param>
        /// <returns>True on success, false on failure</returns>
        private static bool LocalConfigureMsiPythonPath(string args, out string result)
        {
            result = string.Empty;
            try
            {
                CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(';'));

                // sanity check of arguments
                if (null == parsedCommandLine["propertyName"] || null == parsedCommandLine["propertyName"][0])
                {
                    Log.Logger.Error(
                        "The property name has to be specified as parameter.");
                    result = "The property name has to be specified as parameter.";
                    return false;
                }

                // propertyName is required, and only its name is forwarded; the helper decides how
                // to use it. Any exception becomes the result.
                string propertyName = parsedCommandLine["propertyName"][0].ToString();

                GlobalResourcesSetups.ConfigureMsiPythonPath(propertyName); 
            }
            catch (Exception ex)
            {
                result = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Executes the OfflineSimulatorCreateSKVFile operation.
        /// </summary>
        /// <param name="args">Arguments for the executable.</param>
        /// <param name="result">Error message on failure.</param>
        /// <returns>True on success, false on failure</returns>
        private static bool LocalOfflineSimulatorCreateSKVFile(string args, out string result)
        {
            result = string.Empty;
            try
            {
                CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(';'));

                // sanity check of arguments
                if (null == parsedCommandLine["ver"] || null == parsedCommandLine["ver"][0])
                {
                    Log.Logger.Error("The property name has to be specified as parameter.");
                    result = "The property name has to be specified as parameter.";
                    return false;
                }

                // ver is required. The version text is passed to the static helper, and any
                // exception becomes the result.
                GlobalResourcesSetups.OfflineSimulatorCreateSKVFile(parsedCommandLine["ver"][0].ToString());
            }
            catch (Exception ex)
            {
                result = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Executes the OfflineSimulatorRemoveSKVFile operation.
        /// </summary>
        /// <param name="args">Arguments for the executable.</param>
        /// <param name="result">Error message on failure.</param>
        /// <returns>True on success, false on failure</returns>
        private static bool LocalOfflineSimulatorRemoveSKVFile(string args, out string result)
        {
            result = string.Empty;
            try
            {
                CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(';'));

                // sanity check of arguments
                if (null == parsedCommandLine["ver"] || null == parsedCommandLine["ver"][0])
                {
                    Log.Logger.Error("The property name has to be specified as parameter.");
                    result = "The property name has to be specified as parameter.";
                    return false;
                }

                // Same contract as the create counterpart: ver is required and any exception
                // becomes the result.
                GlobalResourcesSetups.OfflineSimulatorRemoveSKVFile(parsedCommandLine["ver"][0].ToString());
            }
            catch (Exception ex)
            {
                result = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Executes the DCIGSISetupRegistry operation.
        /// </summary>
        /// <param name="args">Arguments for the executable.</param>
        /// <param name="result">Error message on failure.</param>
        /// <returns>True on success, false on failure</returns>
        private static bool LocalDCIGSISetupRegistry(string args, out string result)
        {
            result = string.Empty;
            try
            {
                CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(';'));

                // sanity check of arguments
                if (null == parsedCommandLine["ver"] || null == parsedCommandLine["ver"][0])
                {
                    Log.Logger.Error("The property name has to be specified as parameter.");
                    result = "The property name has to be specified as parameter.";
                    return false;
                }

                // ver is required. Any exception from the registry helper becomes the result.
                GlobalResourcesSetups.DCIGSISetupRegistry(parsedCommandLine["ver"][0].ToString());
            }
            catch (Exception ex)
            {
                result = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Executes the DCIGSIDeleteRegistry operation.
        /// </summary>
        /// <param name="args">Arguments for the executable.</param>
        /// <param name="result">Error message on failure.</param>
        /// <returns>True on success, false on failure</returns>
        private static bool LocalDCIGSIDeleteRegistry(string args, out string result)
        {
            result = string.Empty;
            try
            {
                // Needs no arguments. args is ignored, and any exception becomes the result.
                GlobalResourcesSetups.DCIGSIDeleteRegistry();
            }
            catch (Exception ex)
            {
                result = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Executes the DCISetupRegistry operation.
        /// </summary>
        /// <param name="args">Arguments for the executable.</param>
        /// <param name="result">Error message on failure.</param>
        /// <returns>True on success, false on failure</returns>
        private static bool LocalDCISetupRegistry(string args, out string result)
        {
            result = string.Empty;
            try
            {
                CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(';'));

                // sanity check of arguments
                if (null == parsedCommandLine["ver"] || null == parsedCommandLine["ver"][0])
                {
                    Log.Logger.Error("The property name has to be specified as parameter.");
                    result = "The property name has to be specified as parameter.";
                    return false;
                }

                // ver is required, as in the GSI counterpart, and only its first value is passed.
                GlobalResourcesSetups.DCISetupRegistry(parsedCommandLine["ver"][0].ToString());
            }
            catch (Exception ex)
            {
                result = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Executes the DCIDeleteRegistry operation.
        /// </summary>
        /// <param name="args">Arguments for the executable.</param>
        /// <param name="result">Error message on failure.</param>
        /// <returns>True on success, false on failure</returns>
        private static bool LocalDCIDeleteRegistry(string args, out string result)
        {
            result = string.Empty;
            try
            {
                // Needs no arguments. args is ignored.
                GlobalResourcesSetups.DCIDeleteRegistry();
            }
            catch (Exception ex)
            {
                result = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Executes the RemoveOldDCIConfigTool operation.
        /// </summary>
        /// <param name="args">Arguments for the executable.</param>
        /// <param name="result">Error message on failure.</param>
        /// <returns>True on success, false on failure</returns>
        private static bool LocalRemoveOldDCIConfigTool(string args, out string result)
        {
            result = string.Empty;
            try
            {
                CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(';'));

                // sanity check of arguments
                if (null == parsedCommandLine["ver"] || null == parsedCommandLine["ver"][0])
                {
                    Log.Logger.Error("The property name has to be specified as parameter.");
                    result = "The property name has to be specified as parameter.";
                    return false;
                }

                // ver is required. Any exception from the removal becomes the result.
                GlobalResourcesSetups.RemoveOldDCIConfigTool(parsedCommandLine["ver"][0].ToString());
            }
            catch (Exception ex)
            {
                result = ex.Message;
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Executes the RemoveOldDCIGSIConfigPackage operation.
        /// </summary>
        /// <param name="args">Arguments for the executable.</param>
        /// <param name="result">Error message on failure.</param>
        /// <returns>True on success, false on failure</returns>
        private static bool LocalRemoveOldDCIGSIConfigPackage(string args, out string result)
        {
            result = string.Empty;
            try
            {
                // The helper receives args unparsed and fills result itself. The action reports
                // success whenever it returns, even if it wrote a message, and ExecuteFunction
                // then passes that message on.
                GlobalResourcesSetups.RemoveOldDCIGSIConfigPackage(args, out result);
            }
            catch (Exception ex)
            {
                result = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Executes the CDNGConfigurePythonSearchPath operation.
        /// </summary>
        /// <param name="args">Arguments for the executable.</param>
        /// <param name="result">Error message on failure.</param>
        /// <returns>True on success, false on failure</returns>
        private static bool LocalCDNGConfigurePythonSearchPath(string args, out string result)
        {
            result = string.Empty;

            // catch parsing errors etc.
            try
            {
                String pythonPathString;

                // GetPythonInstallPath chooses the folder. A non-null install path is joined with
                // Lib\site-packages, while null falls back to a fixed Python25 site-packages
                // folder under CommonFilesFolder. args is not used.
                String pythonInstallPath = GlobalResourcesSetups.GetPythonInstallPath();
                if (pythonInstallPath == null)
                {
                    // If Python doesn't seem to exist (e.g. pip install scenario), we use the old Way
                    pythonPathString = Filesystem.EndWithPathSeperator(Globals.Properties.GetProperty("CommonFilesFolder")) + "torneTec\\Python25\\Lib\\site-packages";
                }
                else
                {
                    pythonPathString = Filesystem.EndWithPathSeperator(pythonInstallPath)
                                                + "Lib\\site-packages";
                }
                    
                ControlDeskNGFunctions CDNGFunctions = new ControlDeskNGFunctions();

                // Only ControlDeskNGFunctionsException is caught, so failures in the path lookup
                // or property read propagate out of ExecuteFunction.
                CDNGFunctions.ConfigurePythonSearchPath(pythonPathString);
            }
            catch (ControlDeskNGFunctionsException ex)
            {
                Log.Logger.Error("Caught exception executing ConfigurePythonSearchPath: \"{0}\".", ex.Message);
                Log.FullStackTrace(ex);
                result = ex.Message;
                return false;
            }

            return true;
        }

          /// <summary>
        /// Executes the LocalCDNGCleanUpPythonSearchPath operation.
        /// </summary>
        /// <param name="args">Arguments for the executable.</param>
        /// <param name="result">Error message on failure.</param>
        /// <returns>True on success, false on failure</returns>
        private static bool LocalCDNGCleanUpPythonSearchPath(string args, out string result)
        {
            result = string.Empty;

            // catch parsing errors etc.
            try
            {
                String pythonPathString;

                // Uses the same path derivation as LocalCDNGConfigurePythonSearchPath, so
                // configure and cleanup resolve the same folder.
                String pythonInstallPath = GlobalResourcesSetups.GetPythonInstallPath();
                if (pythonInstallPath == null)
                {
                    // If Python doesn't seem to exist (e.g. pip install scenario), we use the old Way
                    pythonPathString = Filesystem.EndWithPathSeperator(Globals.Properties.GetProperty("CommonFilesFolder")) + "torneTec\\Python25\\Lib\\site-packages";
                }
                else
                {
                    pythonPathString = Filesystem.EndWithPathSeperator(pythonInstallPath)
                                                + "Lib\\site-packages";
                }

                ControlDeskNGFunctions CDNGFunctions = new ControlDeskNGFunctions();

                // The same single exception type is caught here as in the configure routine.
                CDNGFunctions.CleanUpPythonSearchPath(pythonPathString);
            }
            catch (ControlDeskNGFunctionsException ex)
            {
                Log.Logger.Error("Caught exception executing CleanUpPythonSearchPath: \"{0}\".", ex.Message);
                Log.FullStackTrace(ex);
                result = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Executes the LocalConfigurePythonExtensionsSearchPath operation.
        /// </summary>
        /// <param name="args">Arguments for the executable.</param>
        /// <param name="result">Error message on failure.</param>
        /// <returns>True on success, false on failure</returns>
        private static bool LocalConfigurePythonExtensionsSearchPath(string args, out string result)
        {
            result = string.Empty;

            bool x64install = false;
            // Only an args equal to "x64", ignoring case, selects DSPYTHON27ROOT_64. Other text,
            // including an empty string, selects DSPYTHON27ROOT. A null args throws here, outside
            // the try.
            if (args.Equals("x64", StringComparison.OrdinalIgnoreCase))
            {
                x64install = true;
                Log.Logger.Trace("Configure PythonExtensions x64 searchpath.");
            }    
            // catch parsing errors etc.
            try
            {
                string pythonPathString = string.Empty;
                string pythonInstallPath = string.Empty;

                if (x64install)
                {
                    pythonInstallPath = Globals.Properties.GetProperty("DSPYTHON27ROOT_64");
                }
                else
                {
                    pythonInstallPath = Globals.Properties.GetProperty("DSPYTHON27ROOT");
                }

                // Only a null property triggers the fallback to the Python27 folder under
                // CommonFilesFolder, with a warning. An empty property value takes the first
                // branch.
                if (pythonInstallPath != null)
                {
                    pythonPathString = Filesystem.EndWithPathSeperator(pythonInstallPath) + "Lib\\site-packages";
                }
                else
                {
                    pythonPathString = Filesystem.EndWithPathSeperator(Globals.Properties.GetProperty("CommonFilesFolder")) + "torneTec\\Python27\\Lib\\site-packages";
                    Log.Logger.Warn("No Python 2.7 installation found!");
                }

                PythonExtensionsFunctions PEFunctions = new PythonExtensionsFunctions();

                // Only ControlDeskNGFunctionsException is converted into the result. Other
                // exception types propagate out of ExecuteFunction.
                PEFunctions.ConfigurePythonSearchPath(pythonPathString);
            }
            catch (ControlDeskNGFunctionsException ex)
            {
                Log.Logger.Error("Caught exception executing ConfigurePythonSearchPath: \"{0}\".", ex.Message);
                Log.FullStackTrace(ex);
                result = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Executes the LocalCleanUpPythonExtensionsSearchPath operation.
        /// </summary>
        /// <param name="args">Arguments for the executable.</param>
        /// <param name="result">Error message on failure.</param>
        /// <returns>True on success, false on failure</returns>
        private static bool LocalCleanUpPythonExtensionsSearchPath(string args, out string result)
        {
            result = string.Empty;
            bool x64install = false;
            // The same x64 test and path choice as the configure routine, so the cleanup targets
            // the folder that configure wrote.
            if (args.Equals("x64", StringComparison.OrdinalIgnoreCase))
            {
                x64install = true;
                Log.Logger.Trace("Cleanup PythonExtensions x64 searchpath.");
            }    
            // catch parsing errors etc.
            try
            {
                string pythonPathString = string.Empty;
                string pythonInstallPath = string.Empty;

                if (x64install)
                {
                    pythonInstallPath = Globals.Properties.GetProperty("DSPYTHON27ROOT_64");
                }
                else
                {
                    pythonInstallPath = Globals.Properties.GetProperty("DSPYTHON27ROOT");
                }

                if (pythonInstallPath != null)
                {
                    pythonPathString = Filesystem.EndWithPathSeperator(pythonInstallPath)
                                                + "Lib\\site-packages";
                }
                else
                {
                    pythonPathString = Filesystem.EndWithPathSeperator(Globals.Properties.GetProperty("CommonFilesFolder")) + "torneTec\\Python27\\Lib\\site-packages";
                    Log.Logger.Warn("No Python installation found!");
                }

                PythonExtensionsFunctions PEFunctions = new PythonExtensionsFunctions();

                // The fallback warning here names no version, but the fallback folder is the same
                // Python27 one the configure routine uses.
                PEFunctions.CleanUpPythonSearchPath(pythonPathString);
            }
            catch (ControlDeskNGFunctionsException ex)
            {
                Log.Logger.Error("Caught exception executing CleanUpPythonSearchPath: \"{0}\".", ex.Message);
                Log.FullStackTrace(ex);
                result = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Executes the CompilePythonFiles operation.
        /// </summary>
        /// <param name="args">Arguments for the executable.</param>
        /// <param name="result">Error message on failure.</param>
        /// <returns>True on success, false on failure</returns>
        private static bool LocalCompilePythonFiles(string args, out string result)
        {
            result = string.Empty;
            try
            {
                // args is ignored. Any exception is logged with its stack trace and becomes the
                // result.
                GlobalResourcesSetups.CompilePythonFiles();
            }
            catch (Exception ex)
            {
                Log.Logger.Error("Caught exception executing CompilePythonFiles: \"{0}\".", ex.Message);
                Log.FullStackTrace(ex);
                result = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Executes the RemoveCompiledPythonFiles operation.
        /// </summary>
        /// <param name="args">Arguments for the executable.</param>
        /// <param name="result">Error message on failure.</param>
        /// <returns>True on success, false on failure</returns>
        private static bool LocalRemoveCompiledPythonFiles(string args, out string result)
        {
            result = string.Empty;
            try
            {
                // The same pattern as LocalCompilePythonFiles, calling the removal helper.
                GlobalResourcesSetups.RemoveCompiledPythonFiles();
            }
            catch (Exception ex)
            {
                Log.Logger.Error("Caught exception executing RemoveCompiledPythonFiles: \"{0}\".", ex.Message);
                Log.FullStackTrace(ex);
                result = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Executes the CopyPython251SetupFiles operation.
        /// </summary>
        /// <param name="args">Arguments for the executable.</param>
        /// <param name="result">Error message on failure.</param>
        /// <returns>True on success, false on failure</returns>
        private static bool LocalCopyPython251SetupFiles(string args, out string result)
        {
            result = string.Empty;
            try
            {
                CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(';'));

                // sanity check of arguments
                if (null == parsedCommandLine["sourceDir"] || null == parsedCommandLine["sourceDir"][0] 
                    || null == parsedCommandLine["sourceFile"] || null == parsedCommandLine["sourceFile"][0])
                {
                    Log.Logger.Error("Source directory and file have to be specified as parameters.");
                    result = "Source directory and file have to be specified as parameter.";
                    return false;
                }

                string sourceDir = parsedCommandLine["sourceDir"][0].ToString();
                string sourceFile = parsedCommandLine["sourceFile"][0].ToString();

                // sourceDir and sourceFile are both required and passed in that order. Any
                // exception becomes the result.
                GlobalResourcesSetups.CopyPython251SetupFiles(sourceDir, sourceFile);
            }
            catch (Exception ex)
            {
                result = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Executes the CopyMCD3ClientSetupFiles operation.
        /// </summary>
        /// <param name="args">Arguments for the executable.</param>
        /// <param name="result">Error message on failure.</param>
        /// <returns>True on success, false on failure</returns>
        private static bool LocalCopyMCD3ClientSetupFiles(string args, out string result)
        {
            result = string.Empty;
            try
            {
                CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(';'));

                // sanity check of arguments
                if (null == parsedCommandLine["sourceDir"] || null == parsedCommandLine["sourceDir"][0]
                    || null == parsedCommandLine["sourceFile"] || null == parsedCommandLine["sourceFile"][0])
                {
                    Log.Logger.Error("Source directory and file have to be specified as parameter.");
                    result = "Source directory and file have to be specified as parameter.";
                    return false;
                }

                string sourceDir = parsedCommandLine["sourceDir"][0].ToString();
                string sourceFile = parsedCommandLine["sourceFile"][0].ToString();

                // The same two required parameters and the same catch-all as
                // LocalCopyPython251SetupFiles.
                GlobalResourcesSetups.CopyMCD3ClientSetupFiles(sourceDir, sourceFile);
            }
            catch (Exception ex)
            {
                result = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Executes the CopyRealTimeTestingSetupFiles operation.
        /// </summary>
        /// <param name="args">Arguments for the executable.</param>
        /// <param name="result">Error message on failure.</param>
        /// <returns>True on success, false on failure</returns>
        private static bool LocalCopyRealTimeTestingSetupFiles(string args, out string result)
        {
            result = string.Empty;

            try
            {
                CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(';'));

                // sanity check of arguments
                if (null == parsedCommandLine["sourceDir"] || null == parsedCommandLine["sourceDir"][0]
                    || null == parsedCommandLine["sourceFile"] || null == parsedCommandLine["sourceFile"][0]
                    || null == parsedCommandLine["RTTFeatureName"] || null == parsedCommandLine["RTTFeatureName"][0])
                {
                    string err = "Source directory and filename, as well as the RTTFeatureName have to be specified as parameter.";
                    Log.Logger.Error(err);
                    result = err;
                    return false;
                }

                string rttSourceRoot = parsedCommandLine["sourceDir"][0].ToString();
                string rttSetupFile = parsedCommandLine["sourceFile"][0].ToString();

                string rttFeatureName = parsedCommandLine["RTTFeatureName"][0].ToString();
                // The feature is looked up by the name given in RTTFeatureName. A null lookup
                // result fails with an error that quotes that name.
                Feature rttFeature = Globals.Features.GetFeature(rttFeatureName);

                if (rttFeature == null)
                {
                    string err = string.Format("No feature with name \"{0}\" found.", rttFeatureName);
                    Log.Logger.Error(err);
                    result = err;
                    return false;
                }

                bool isRttFeatureToBeInstalled = rttFeature.ToBeInstalled;

                if (isRttFeatureToBeInstalled)
                {
                    // Files are copied only when the feature is to be installed. Otherwise the
                    // action succeeds without copying.
                    GlobalResourcesSetups.CopyRealTimeTestingSetupFiles(rttSourceRoot, rttSetupFile);
                }
            }
            catch (Exception ex)
            {
                result = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Executes the InstallRealTimeTestingSetup operation.
        /// </summary>
        /// <param name="args">Arguments for the executable.</param>
        /// <param name="result">Error message on failure.</param>
        /// <returns>True on success, false on failure</returns>
        private static bool LocalInstallRealTimeTestingSetup(string args, out string result)
        {
            result = string.Empty;

            try
            {
                CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(';'));

                // sanity check of arguments
                if (null == parsedCommandLine["sourceDir"] || null == parsedCommandLine["sourceDir"][0]
                    || null == parsedCommandLine["sourceFile"] || null == parsedCommandLine["sourceFile"][0]
                    || null == parsedCommandLine["RTTFeatureName"] || null == parsedCommandLine["RTTFeatureName"][0])
                {
                    string err = "Source directory and filename, as well as the RTTFeatureName have to be specified as parameter.";
                    Log.Logger.Error(err);
                    result = err;
                    return false;
                }

                string rttSourceRoot = parsedCommandLine["sourceDir"][0].ToString();
                string rttSetupFile = parsedCommandLine["sourceFile"][0].ToString();

                string rttFeatureName = parsedCommandLine["RTTFeatureName"][0].ToString();
                Feature rttFeature = Globals.Features.GetFeature(rttFeatureName);

                if (rttFeature == null)
                {
                    string err = string.Format("No feature with name \"{0}\" found.", rttFeatureName);
                    Log.Logger.Error(err);
                    result = err;
                    return false;
                }

                bool isRttFeatureToBeInstalled = rttFeature.ToBeInstalled;

                // The setup path is sourceDir joined with sourceFile through EndWithPathSeperator,
                // so sourceFile is taken relative to sourceDir.
                string rttSetupAbsolutePath = Filesystem.EndWithPathSeperator(rttSourceRoot) + rttSetupFile;

                // The ToBeInstalled flag is passed to the helper instead of being used to skip the
                // call, so the helper runs in both cases. Only GlobalResourcesSetupsException is
                // caught.
                GlobalResourcesSetups.InstallRealTimeTestingSetup(rttSetupAbsolutePath, isRttFeatureToBeInstalled);
            }
            catch (GlobalResourcesSetupsException ex)
            {
                result = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Executes the ModifyRealTimeTestingSetup operation.
        /// </summary>
        /// <param name="args">Arguments for the executable.</param>
        /// <param name="result">Error message on failure.</param>
        /// <returns>True on success, false on failure</returns>
        private static bool LocalModifyRealTimeTestingSetup(string args, out string result)
        {
            result = string.Empty;

            try
            {
                CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(';'));

                // sanity check of arguments
                if (null == parsedCommandLine["sourceDir"] || null == parsedCommandLine["sourceDir"][0]
                    || null == parsedCommandLine["sourceFile"] || null == parsedCommandLine["sourceFile"][0]
                    || null == parsedCommandLine["RTTFeatureName"] || null == parsedCommandLine["RTTFeatureName"][0])
                {
                    string err =
                        "Source directory and filename, as well as the RTTFeatureName have to be specified as parameter.";
                    Log.Logger.Error(err);
                    result = err;
                    return false;
                }

                string rttSourceRoot = parsedCommandLine["sourceDir"][0].ToString();
                string rttSetupFile = parsedCommandLine["sourceFile"][0].ToString();

                string rttFeatureName = parsedCommandLine["RTTFeatureName"][0].ToString();
                Feature rttFeature = Globals.Features.GetFeature(rttFeatureName);

                if (rttFeature == null)
                {
                    string err = string.Format("No feature with name \"{0}\" found.", rttFeatureName);
                    Log.Logger.Error(err);
                    result = err;
                    return false;
                }

                bool isRttFeatureToBeInstalled = rttFeature.ToBeInstalled;

                string rttSetupAbsolutePath = Filesystem.EndWithPathSeperator(rttSourceRoot) + rttSetupFile;

                // Same parameter checks, path building and flag passing as the install routine,
                // calling ModifyRealTimeTestingSetup instead.
                GlobalResourcesSetups.ModifyRealTimeTestingSetup(rttSetupAbsolutePath, isRttFeatureToBeInstalled);
            }
            catch (GlobalResourcesSetupsException ex)
            {
                result = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Executes the RunBootstrapperSetup operation.
        /// </summary>
        /// <param name="args">Arguments for the executable.</param>
        /// <param name="result">Error message on failure.</param>
        /// <returns>True on success, false on failure</returns>
        private static bool LocalRunBootstrapperSetup(string args, out string result)
        {
            result = string.Empty;

            /* sanity check of arguments */
            if (args.Length < 1)
            {
                result = "No arguments given. Action will not be executed.";
                return false;
            }

            string runResult;
            try
            {
                BootStrapperCascaded BSCascaded = new BootStrapperCascaded();
                // args goes unparsed to ExecuteBootstrapperSetup, which returns an integer code.
                // Zero is the only success.
                int retVal = BSCascaded.ExecuteBootstrapperSetup(args);

                if (0 == retVal)
                {
                    // all set, ok
                    result = string.Empty;
                    Log.Logger.Info("BootStrapper instance has sucessfully finished. Result is: {0}", retVal.ToString());
                    return true;
                }

                runResult = string.Format("Failed to run BootStrapper based installation! Return value is: {0}", retVal.ToString());
                // -1 and every other non-zero code take the same path: result holds the return
                // value text and the action fails. Example: code 3 gives "Failed to run
                // BootStrapper based installation! Return value is: 3".
                if (-1 == retVal)
                {
                    result = runResult;
                    Log.Logger.Error(result);
                    return false;
                }

                result = runResult;
                Log.Logger.Error(result);
                return false;
            }
            catch (Exception ex)
            {
                // Any exception is logged as Fatal, and its message becomes the result.
                result = ex.Message;
                Log.Logger.Fatal(result);
                return false;
            }
        }

        /// <summary>
        /// Executes the PrepareUpdateBsMsi operation.
        /// </summary>
        /// <param name="args">Arguments for the executable.</param>
        /// <param name="result">Error message on failure.</param>
        /// <returns>True on success, false on failure</returns>
        private static bool LocalPrepareUpdateBsMsi(string args, out string result)
        {
            result = string.Empty;

            string fileStr = string.Empty;
            string targetStr = string.Empty;
            int returnValue = 0;

            // An empty or null args leaves targetStr empty. Otherwise targetdir is the only
            // parameter read.
            if (string.IsNullOrEmpty(args))
            {
                args = string.Empty;
            }
            else
            {
                // catch parsing errors etc.
                CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(';'));

                // check argument targetdir
                if (null != parsedCommandLine["targetdir"] && null != parsedCommandLine["targetdir"][0])
                {
                    targetStr = parsedCommandLine["targetdir"][0].ToString();
                }
                else
                {
                    targetStr = string.Empty;
                }
            }

            // obtain msi file name from fixed folder - allow nothing else to be there
            string searchPath = Globals.Properties.GetProperty("MsiSearchPath");
            // Directory.GetFiles runs outside the try, so a missing or null MsiSearchPath throws
            // out of ExecuteFunction. Only the top folder is searched, for files ending in .msi.
            string[] msis = System.IO.Directory.GetFiles(searchPath, "*.msi", System.IO.SearchOption.TopDirectoryOnly);
            if (msis.Length < 1)
            {
                result = string.Format("No MSI file found in: <{0}>. Action will not be executed.", searchPath);
                return false;
            }

            // When several MSI files are present, the first entry returned is used.
            // Directory.GetFiles does not guarantee any order.
            fileStr = msis[0];

            // catch parsing errors etc.
            try
            {
                InternalMSIHelper msiHelper = new InternalMSIHelper();
                // Only InternalMSIHelperException is caught; its message becomes the result.
                returnValue = msiHelper.PrepareUpdateBsMsi(fileStr, targetStr);
            }
            catch (InternalMSIHelperException ex)
            {
                result = ex.Message;
                return false;
            }

            // A zero return puts the marker text in result. ExecuteFunction passes it to its
            // caller unchanged because the action succeeded. Any other return value also succeeds,
            // with an empty result.
            if (0 == returnValue)
            {
                /* set result accordingly */
                result = "BOOTSTRAPPER_FINISH_EXCECUTE";
                
                Log.Logger.Trace(result);
            }

            return true;
        }

        /// <summary>
        /// Executes the SetInstallRefCount operation.
        /// </summary>
        /// <param name="args">Arguments for the executable.</param>
        /// <param name="result">Error message on failure.</param>
        /// <returns>True on success, false on failure</returns>
        private static bool LocalSetInstallRefCount(string args, out string result)
        {
            result = string.Empty;
            // RegistryManipulator fills result through its own out parameter, and a zero return
            // replaces that with the marker text. The action succeeds for every return value, and
            // any message written on a non-zero return is passed on as it is.
            int returnValue = RegistryManipulator.SetInstallRefCount(out result);

            if (0 == returnValue)
            {
                /* set result accordingly */
                result = "BOOTSTRAPPER_FINISH_EXCECUTE";
                
                Log.Logger.Trace(result);
            }

            return true;
        }

        /// <summary>
        /// Executes a custom batch file found in the MSI search path.
        /// </summary>
        /// <param name="args">Arguments for the executable.</param>
        /// <param name="result">Error message on failure.</param>
        /// <returns>True on success, false on failure</returns>
        private static bool LocalExecuteCustomBatchFile(string args, out string result)
        {
            result = string.Empty;

            // catch parsing errors etc.
            try
            {
                string msiSearchPath = Globals.Properties.GetProperty("MsiSearchPath");
                // A missing MsiSearchPath is only logged, and the action still succeeds.
                if (string.IsNullOrEmpty(msiSearchPath))
                {
                    Log.Logger.Error("The property \"{0}\" is not set. Can not search for the custom batch file."
                            , "MsiSearchPath");
                }
                else
                {
                    CustomInstallBatch customInstallBatch = new CustomInstallBatch(msiSearchPath);
                    // The batch runner is built on the search folder and executed there. Only
                    // CustomInstallBatchException becomes the result.
                    customInstallBatch.Execute();
                }
            }
            catch (CustomInstallBatchException ex)
            {
                Log.Logger.Error("Caught exception executing CustomInstallBatch \"{0}\".", ex.Message);
                Log.FullStackTrace(ex);
                result = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Executes the ForceReboot operation.
        /// </summary>
        /// <param name="args">Arguments for the executable.</param>
        /// <param name="result">Error message on failure.</param>
        /// <returns>True</returns>
        private static bool LocalForceReboot(string args, out string result)
        {
            // The action only raises the _BsActionRebootNeeded flag, the same flag
            // LocalUninstallOldDeviceDriverPackage sets. Acting on it is left to whatever reads
            // that property later.
            result = string.Empty;
            
            // "do not" reboot right away...
            Globals.Properties.AddProperty("_BsActionRebootNeeded", "1");

            // Always succeeds, and args is ignored.
            return true;
        }

        /// <summary>
        /// Executes the InitializeMatlabIntegrationInfo operation.
        /// </summary>
        /// <param name="args">Arguments for the executable.</param>
        /// <param name="result">Error message on failure.</param>
        /// <returns>True</returns>
        internal static bool LocalInitializeMatlabIntegrationInfo(string args, out string result)
        {
            // Internal, so it can be called from elsewhere in the assembly as well as from
            // LocalConfigureMatlab, which calls it up to twice per run.
            result = string.Empty;

            // do not initialize multiple times
            string initialized = Globals.Properties.GetProperty("_BsMatlabIntegrationInfoInitielized");            
            // The guard only tests for emptiness; any non-empty value counts as initialized.
            if (string.IsNullOrEmpty(initialized))
            {
                try
                {
                    // try to read exsisting matlabintegration.xml file in installation set folder
                    Globals.MATLABStore.matlabIntegrationInfo.Initialize();
                }
                catch (Exception ex)
                {
                    // If the first Initialize throws, the stored info is cleared and loaded once
                    // more. An exception from this second attempt is not caught and propagates.
                    Log.Logger.Warn("matlabintegration.xml corrupted: {0}. Creating a new one.", ex.Message);
                    Globals.MATLABStore.matlabIntegrationInfo.Clear();
                    Globals.MATLABStore.matlabIntegrationInfo.Initialize();
                }

                // store in global properties for eventually future calls
                Globals.Properties.AddProperty("_BsMatlabIntegrationInfoInitielized", "initialized");
                // The guard is set before InitMatlabInstallList runs. If that call then fails,
                // this call returns false, and every later call returns true without retrying.
                Log.Logger.Info("_BsMatlabIntegrationInfoInitielized: initialized.");

                try
                {
                    // init InstallationSetEntries
                    Globals.MATLABStore.InitMatlabInstallList();
                }
                catch (Exception ex)
                {
                    result = ex.Message;
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Executes the RemoveEmptyDirectoryRecursive operation.
        /// </summary>
        /// <param name="args">Arguments for the executable.</param>
        /// <param name="result">Error message on failure.</param>
        /// <returns>True</returns>
        private static bool LocalRemoveEmptyDirectoryRecursive(string args, out string result)
        {
            result = string.Empty;

            // catch parsing errors etc.
            CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(';'));

            // check argument dirToDelete
            if (null == parsedCommandLine["dirToDelete"] || null == parsedCommandLine["dirToDelete"][0])
            {
                string err = "At least one directory to be deleted has to be specified as parameter.";
                Log.Logger.Error(err);
                result = err;
                return false;
            }

            // Every value given for dirToDelete is processed, not just the first. Empty entries
            // are skipped with an error log, and exceptions from DeleteEmptyDirectoryRecursive are
            // not caught.
            foreach (string dir in parsedCommandLine["dirToDelete"])
            {
                if (string.IsNullOrEmpty(dir))
                {
                    Log.Logger.Error("Ignoring empty supplied directory name.");
                    continue;
                }

                Filesystem.DeleteEmptyDirectoryRecursive(dir);
            }

            return true;
        }

        /// <summary>
        /// Executes the ISISetVersionString operation.
        /// </summary>
        /// <param name="args">Arguments for the executable.</param>
        /// <param name="result">Error message on failure.</param>
        /// <returns>True</returns>
        private static bool LocalSetVersionStringForISIxml(string args, out string result)
        {
            result = string.Empty;

            // sanity check of arguments (if actually need filename relative to CWD!!)
            string filename = args;
            // The whole args string, with surrounding whitespace trimmed, is the file name. A null
            // args throws here.
            filename = filename.Trim();
            if (!System.IO.File.Exists(filename))
            {
                result = string.Format("Invalid filename, file or directory does not exist! {0}", filename);
                return false;
            }

            // modify archive flag
            System.IO.FileInfo fileInfo = new System.IO.FileInfo(filename);
            // The read-only attribute is cleared before the update and is not set again
            // afterwards.
            fileInfo.IsReadOnly = false;
            InstallationSetInstance instanceModifier = new InstallationSetInstance();
            bool result2 = instanceModifier.SetVersionStringForISIxml(filename);

            // verify success
            if (false == result2)
            {
                result = string.Format("Failed updating install flag for: {0}!", filename);
            }

            // The helper's boolean is the action's result. On false, result names the file.
            return result2;
        }

        /// <summary>
        /// Executes the ISISetInstalledFlag operation.
        /// </summary>
        /// <param name="args">Arguments for the executable.</param>
        /// <param name="result">Error message on failure.</param>
        /// <returns>True</returns>
        private static bool LocalSetProductInstalledFlagISIxml(string args, out string result)
        {
            result = string.Empty;

            // sanity check of arguments
            CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(';'));

            // file must be present and must name an existing file. Then uniquename and installed
            // must be present and non-empty, checked in that order.
            if (null == parsedCommandLine["file"] || null == parsedCommandLine["file"][0])
            {
                result = "Invalid filename, file or directory does not exist!";
                return false;
            }

            string filename = parsedCommandLine["file"][0].ToString();
            if (!System.IO.File.Exists(filename))
            {
                result = string.Format("File does not exist: {0}", filename);
                return false;
            }

            // read and check unique name
            if (null == parsedCommandLine["uniquename"] || null == parsedCommandLine["uniquename"][0])
            {
                result = "uniquename argument is missing!";
                return false;
            }

            string uniqueName = parsedCommandLine["uniquename"][0].ToString();
            if (string.IsNullOrEmpty(uniqueName))
            {
                result = "uniquename argument is missing or empty!";
                return false;
            }

            // read and check install flag
            if (null == parsedCommandLine["installed"] || null == parsedCommandLine["installed"][0])
            {
                result = "install argument is missing!";
                return false;
            }

            string installed = parsedCommandLine["installed"][0].ToString();
            if (string.IsNullOrEmpty(installed))
            {
                result = "install argument is empty!";
                return false;
            }

            bool cmdinstalled = true;

            // Only "0" means not installed. Any other non-empty value, such as "1" or "no", means
            // installed.
            if (installed.Equals("0", StringComparison.OrdinalIgnoreCase))
            {
                cmdinstalled = false;
            }
                        
            // modify install flag
            InstallationSetInstance instanceModifier = new InstallationSetInstance();
            // The helper's boolean decides the outcome. On false, result names the file.
            bool result2 = instanceModifier.SetProductInstalledFlagISIxml(filename, uniqueName, cmdinstalled);
            
            // verify success
            if (false == result2)
            {
                result = string.Format("Failed updating install flag for: {0}!", filename);
            }

            return result2;
        }

        /// <summary>
        /// Executes the operation to delete the specified product directory under 
        /// initial config directory.
        /// </summary>
        /// <param name="args">Arguments supplied must be the product directory.</param>
        /// <param name="result">Error message on failure.</param>
        /// <returns>True</returns>
        private static bool LocalDeleteProductConfig(string args, out string result)
        {
            result = string.Empty;
            bool delete = true;

            // args is the folder name under the initial-config directory. Null or empty fails with
            // "Wrong parameter!".
            if (args != null && !args.Equals(string.Empty))
            {
                // Replace for DSINITALCONFIG variables
                string initialconfigDirectory = VariablePattern.ReplaceVariables(PropertyStore.GlobalProperties.GetProperty("DSINITIALCONFIG"));

                // prepare path
                string path = string.Concat(initialconfigDirectory, System.IO.Path.DirectorySeparatorChar, args);
                // Example: DSINITIALCONFIG resolving to C:\Cfg and args Prod give C:\Cfg\Prod on a
                // backslash system. A directory that already ends with a separator gets a second
                // one.
                Log.Logger.Info("Delete directory {0}", path);

                // delete directory
                try
                {
                    if (System.IO.Directory.Exists(path))
                    {
                        // Deletes recursively, including every file and subfolder.
                        System.IO.Directory.Delete(path, true);
                        Log.Logger.Info("Delete directory {0} succeeded.", path);
                       delete = true; 
                    }
                    else
                    {
                        // A missing directory is only logged and counts as success.
                        Log.Logger.Info("Directory {0} does not exist.", path);
                    }
                }
                catch (Exception ex)
                {
                    // The exception text stays in result while the action still succeeds.
                    // ExecuteFunction logs success and passes the message on.
                    result = ex.Message;
                    delete = false;
                }

                // no hard fail
                delete = true;
            }
            else
            {
                result = "Wrong parameter!";
                delete = false;
            }

            // Reports false only for a null or empty argument.
            return delete;
        }

        /// <summary>
        /// Executes the operation to set the readonly flag for a file.
        /// </summary>
        /// <param name="args">Arguments supplied must be the filename.</param>
        /// <param name="result">Error message on failure.</param>
        /// <returns>True on success else false</returns>
        private static bool LocalSetReadonlyFlagToFile(string args, out string result)
        {
            result = string.Empty;

            // sanity check of arguments
            CmdArgParser parsedCommandLine = new CmdArgParser(args.Split(';'));

            // check requered argument filename
            if (null == parsedCommandLine["FileName"] || null == parsedCommandLine["FileName"][0])
            {
                string err = "The Parameter FileName is mandatory.";
                Log.Logger.Error(err);
                result = err;
                return false;
            }

            // FileName is required, and only its first value is used.
            string filename = parsedCommandLine["FileName"][0].ToString();

            System.IO.FileInfo file = new System.IO.FileInfo(filename);
            // A missing file fails the action. An existing one goes to
            // Filesystem.SetReadonlyFlagToFile outside any try, so its exceptions propagate.
            if (file.Exists)
            {
                Filesystem.SetReadonlyFlagToFile(filename);
            }
            else
            {
                string err = "The Path does not exist";
                Log.Logger.Error(err);
                result = err;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Executes the LocalRemoveOnlySingleFile operation. 
        /// It will remove onlly a single file.
        /// </summary>
        /// <param name="deletionFileName">File to be deleted.</param>
        /// <param name="result">Error message on failure.</param>
        /// <returns>
        /// True on success, false on failure
        /// </returns>
        private static bool LocalRemoveOnlySingleFile(string deletionFileName, out string result)
        {
            result = string.Empty;

            Log.Logger.Debug("Remove file.");

            // get a CLR 'view' on the file and check for existence
            System.IO.FileInfo file;
            try
            {
                // args is the path as given. FileInfo rejects an empty or malformed path by
                // throwing, which is reported with a fixed message.
                file = new System.IO.FileInfo(deletionFileName);
            }
            catch (Exception ex)
            {
                Log.Logger.Error("Could not get file info for the file to delete \"{0}\". Exception: \"{1}\".", deletionFileName, ex.Message);
                string err = "Cannot get file info for the file to delete";
                Log.Logger.Error(err);
                result = err;
                return false;
            }

            // A file that does not exist counts as success and is only logged.
            if (!file.Exists)
            {
                Log.Logger.Info("File \"{0}\" not found.", file);
            }
            else
            {
                // remove file
                try
                {
                    // The read-only attribute is cleared first so the delete is not refused
                    // because of it. Any exception fails the action with a fixed message.
                    file.IsReadOnly = false;
                    file.Delete();
                    Log.Logger.Debug("File \"{0}\" removed.", file);
                }
                catch (Exception ex)
                {
                    Log.Logger.Error("Cannot delete the file \"{0}\". Exception: \"{1}\".", deletionFileName, ex.Message);
                    string err = "Cannot delete the file";
                    Log.Logger.Error(err);
                    result = err;
                    return false;
                }
            }

            return true;
        }
    }
}
