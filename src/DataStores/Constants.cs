namespace torneTec.SetupGen.Bootstrapper.DataStores
{
   /// <summary>
   /// Global definitions
   /// </summary>
   public static class Constants
   {
      // ----------------------------- BOOTSTRAPPER NAME -----------------------------

      #region GENERAL

      /// <summary>
      /// The MSI file search expression (which is "*.msi")
      /// </summary>
      public const string GlobalsMsiSearchString = "*.msi";

      #endregion

      // ------------------------- BOOTSTRAPPER VALUES -------------------------------

      #region BOOTSTRAPPER VALUES

      /// <summary>
      /// The full Bootstrapper directory path as template.
      /// The name of the Bootstrapper directory to be inserted as
      /// first replacement parameter.
      /// Example:
      /// [%CommonProgramFiles]\torneTec\Setup\{7A6B555B-2132-408D-8496-327EB4FCB836}\Bootstrapper
      /// </summary>
      public const string GlobalsBootstrapperPathTemplate =
         @"[%CommonProgramFiles]\torneTec\Setup\[MAINPRODUCTCODE]\Bootstrapper\";

      /// <summary>
      /// The full Bootstrapper EXE path name  as template.
      /// The name of the Bootstrapper directory and the EXE to be inserted as
      /// replacement parameters.
      /// Example:
      /// [%CommonProgramFiles]\torneTec\Setup\7A6B555B-2132-408D-8496-327EB4FCB836\Bootstrapper\Bootstrapper.exe
      /// </summary>
      public const string GlobalsBootstrapperPathNameTemplate =
         @"[%CommonProgramFiles]\torneTec\Setup\[MAINPRODUCTCODE]\Bootstrapper\Bootstrapper.exe";

      /// <summary>
      /// The template for the full Bootstrapper save file to save objects.
      /// It describes the name of the Bootstrapper directory and the save file
      /// to be inserted as replacement parameters.
      /// Example: 
      /// [%CommonProgramFiles]\torneTec\Setup\{7A6B555B-2132-408D-8496-327EB4FCB836}\Bootstrapper\Bootstrapper.data
      /// </summary>
      public const string GlobalsSaveFileNameTemplate =
         @"[%CommonProgramFiles]\torneTec\Setup\[MAINPRODUCTCODE]\Bootstrapper\Bootstrapper.data";

      /// <summary>
      /// The Bootstrapper temporary save file name.
      /// This file will saved to a specific place later by the batch file. 
      /// Usable in Normal-Mode and in Singlestep-Mode.
      /// Example: 
      /// Bootstrapper
      /// </summary>
      public const string GlobalsSaveFileTemporaryName = "Bootstrapper";

      /// <summary>
      /// The Bootstrapper temporary save file extension.
      /// This file will saved to a specific place later by the batch file. 
      /// Usable in Normal-Mode and in Singlestep-Mode.
      /// Example: 
      /// data
      /// </summary>
      public const string GlobalsSaveFileTemporaryExtension = ".data";

      /// <summary>
      /// The directory name of torneTec Installer logdirectory.
      /// </summary>
      public const string GlobalsTORNETECInstallerLogdirExt = "torneTecInstaller";
      #endregion

      // ------------------------------ HELPERS ---------------------------------------

      #region HELPERS

      /// <summary>
      /// User instance of the tepmorary directory.
      /// </summary>
      public const string HelpersTempDirName = "dSPACEtemp";

      /// <summary>
      /// User instance fo the temporary directory extension.
      /// </summary>
      public const string HelpersTempDirExtension = "dir";

      /// <summary>
      /// The name of the cascated MSI batch file (without extension).
      /// </summary>
      public const string HelpersBatchFileName = @"dSPACEfinal";

      /// <summary>
      /// The batch file extension.
      /// </summary>
      public const string HelpersBatchFileExtension = @".bat";

      #endregion

      // --------------------------------- PARENT ---------------------------------------

      #region FACADE CONSTANTS

      /// <summary>
      /// The registry branch name where the MasterSetup stores all the relevant values.
      /// </summary>
      public const string DsMasterSetupKey = @"Software\torneTec\MasterSetup\Settings";

      /// <summary>
      /// The MasterSetup's sub dir where to find the unzipped additional keys.
      /// </summary>
      public const string DsUnzippedKeysSubDirName = @"UnzippedKeys";

      /// <summary>
      /// The name of the setup demonstration program to start this program.
      /// </summary>
      public const string ParentProcessSetupName = @"setup.exe";

      /// <summary>
      /// The the default property program files folder template.
      /// Don't change it because of the applied strings for sorting.
      /// </summary>
      public const string DefaultProperty_ProgramFilesFolder_Template = "[%ProgramFiles]\\";

      /// <summary>
      /// The default property for getting the system version.
      /// </summary>
      public const string DefaultProperty_GetSystemVersionFilePath = @"windir";

      /// <summary>
      /// The default property for getting the system version.
      /// </summary>
      public const string DefaultProperty_GetSystemVersionFileName = @"\System32\kernel32.dll";

      #endregion

      // ------------------------------ FEATURE TREE ------------------------------------

      #region FEATURE TREE

      /// <summary>
      /// Describes a feature name (without braces).
      /// </summary>
      public const string FeatureNameRegex = @"([a-zA-Z_]([a-zA-Z0-9._ -]*[a-zA-Z0-9._-])?)";

      /// <summary>
      /// Describes a feature ID name (without braces or with).
      /// </summary>
      public const string FeatureIdRegex = @"(([a-zA-Z_]([a-zA-Z0-9._ -]*[a-zA-Z0-9._-])?)|(\{[a-fA-F0-9]{8}-[a-fA-F0-9]{4}-[a-fA-F0-9]{4}-[a-fA-F0-9]{4}-[a-fA-F0-9]{12}\}))";

      /// <summary>
      /// The find pattern to extract from a file or strinng.
      /// </summary>
      public const string FindReplacementPatternRegex = @"(?<Prefix>.*?)\[(?<ReplType>[%&?$#]?)(?<ReplPattern>[^\]\[]+)\](?<Postfix>.*)";

      /// <summary>
      /// The grouping index for the mandatory prefix.
      /// This index is wanted to extract the prefix from the complete line by using MatchGroups.
      /// </summary>
      public const string ReplacementPatternPrefixMatchGroupsIndex = "Prefix";

      /// <summary>
      /// The grouping index for the optional postfix.
      /// This index is wanted to extract the postfix from the complete line by using MatchGroups.
      /// </summary>
      public const string ReplacementPatternPostfixMatchGroupsIndex = "Postfix";

      /// <summary>
      /// The grouping index for the optional type.
      /// This index is wanted to extract the type from the pattern by using MatchGroups.
      /// </summary>
      public const string ReplacementPatternTypeGroupsIndex = "ReplType";

      /// <summary>
      /// The grouping index for the mandatory pattern.
      /// This index is wanted to extract the pattern from the complete line by using MatchGroups.
      /// </summary>
      public const string ReplacementPatternMatchGroupsIndex = "ReplPattern";

      #endregion

      // ------------------------------ EXECUTE LOGIC ------------------------------------

      #region EXECUTE LOGIC

      /// <summary>
      /// The SetProperty command name.
      /// </summary>
      public const string SetpropertyCommandName = @"SetProperty";

      /// <summary>
      /// The find pattern to extract SetProperty lines from the file.
      /// </summary>
      public const string FindSetpropertyCommandInComandOutputRegex = @"^(?<Command>(" + Constants.SetpropertyCommandName + @"))[ \t]+(?<PropertyName>[A-Za-z_][A-Za-z0-9._]*)[ \t]*=[ \t]*""(?<PropertyValue>[^""]*)""[ \t]*$";

      /// <summary>
      /// The grouping index for the command.
      /// This index is wanted to extract the command from the complete line by using MatchGroups.
      /// </summary>
      public const string SetpropertyCommandMatchGroupsIndex = "Command";

      /// <summary>
      /// The grouping index for the property name.
      /// This index is wanted to extract the properry name from the complete line by using MatchGroups.
      /// </summary>
      public const string SetpropertyNameMatchGroupsIndex = "PropertyName";

      /// <summary>
      /// The grouping index for the property value.
      /// This index is wanted to extract the property value from the complete line by using MatchGroups.
      /// </summary>
      public const string SetpropertyValueMatchGroupsIndex = "PropertyValue";

      /// <summary>
      /// The SetFeature command name.
      /// </summary>
      public const string SetfeatureCommandName = @"SetFeature";

      /// <summary>
      /// The find pattern to extract SetFeature lines from the file.
      /// </summary>
      public const string FindSetfeatureCommandInComandOutputRegex = @"^(?<Command>(" + Constants.SetfeatureCommandName + @"))[ \t]+""(?<FeatureName>([a-zA-Z_]([a-zA-Z0-9._ -]*[a-zA-Z0-9._-])?))""[ \t]*\((?<FeatureSettings>[^)]*)\)[ \t]*$";

      /// <summary>
      /// The grouping index for the command.
      /// This index is wanted to extract the command from the complete line by using MatchGroups.
      /// </summary>
      public const string SetfeatureCommandMatchGroupsIndex = "Command";

      /// <summary>
      /// The grouping index for the feature name.
      /// This index is wanted to extract the feature name from the complete line by using MatchGroups.
      /// </summary>
      public const string SetfeatureNameMatchGroupsIndex = "FeatureName";

      /// <summary>
      /// The grouping index for the feature state.
      /// This index is wanted to extract the feature state from the complete line by using MatchGroups.
      /// </summary>
      public const string SetfeatureSettingsMatchGroupsIndex = "FeatureSettings";

      /// <summary>
      /// The settings to make a feature visible.
      /// </summary>
      public const string SetfeatureSettingsVisibleName = "visible";

      /// <summary>
      /// The settings to make a feature invisible.
      /// </summary>
      public const string SetfeatureSettingsInvisibleName = "invisible";

      /// <summary>
      /// The settings to let the visibility of a feature unchanged.
      /// </summary>
      public const string SetfeatureSettingsKeepName = "keep";

      /// <summary>
      /// The settings to select a feature.
      /// </summary>
      public const string SetfeatureSettingsSelectedName = "selected";

      /// <summary>
      /// The settings to unselect a feature.
      /// </summary>
      public const string SetfeatureSettingsUnselectedName = "unselected";

      /// <summary>
      /// The settings to change the behavior of selecting the children of a feature.
      /// </summary>
      public const string SetfeatureSettingsForcedName = "forced";

      /// <summary>
      /// The settings to change the behavior of selecting the children of a feature.
      /// </summary>
      public const string SetfeatureSettingsNotForcedName = "notforced";

      /// <summary>
      /// The settings to change the behavior of selecting the children of a feature.
      /// </summary>
      public const string SetfeatureSettingsForbiddenName = "forbidden";

      /// <summary>
      /// The settings to change the behavior of selecting the children of a feature.
      /// </summary>
      public const string SetfeatureSettingsAllowedName = "allowed";

      /// <summary>
      /// The find pattern to extract the feature state setting lines from the file.
      /// </summary>
      public const string SetfeatureSettingsStringsRegexp = @"[ \t]*(?<Setting1>((?<" + Constants.SetfeatureVisibleMatchGroupsIndex + @">(" + Constants.SetfeatureSettingsVisibleName + @"))|(?<" + Constants.SetfeatureInvisibleMatchGroupsIndex + @">(" + Constants.SetfeatureSettingsInvisibleName +
                                                                                   @"))|(?<" + Constants.SetfeatureVisibleKeepMatchGroupsIndex + @">(" + Constants.SetfeatureSettingsKeepName + @"))))[ \t]+(?<Setting2>((?<" + Constants.SetfeatureSelectedMatchGroupsIndex + @">(" + Constants.SetfeatureSettingsSelectedName + @"))|(?<" + Constants.SetfeatureUnselectedMatchGroupsIndex + @">(" + Constants.SetfeatureSettingsUnselectedName + @"))|(?<" + Constants.SetfeatureSelectedKeepMatchGroupsIndex + @">(" + Constants.SetfeatureSettingsKeepName + @"))))[ \t]+(?<Setting3>((?<" + Constants.SetfeatureForcedMatchGroupsIndex + @">(" + Constants.SetfeatureSettingsForcedName + @"))|(?<" + Constants.SetfeatureNotForcedMatchGroupsIndex + @">(" + Constants.SetfeatureSettingsNotForcedName + @"))|(?<" + Constants.SetfeatureForbiddenMatchGroupsIndex + @">(" + Constants.SetfeatureSettingsForbiddenName + @"))|(?<" + Constants.SetfeatureAllowedMatchGroupsIndex + @">(" + Constants.SetfeatureSettingsAllowedName + @"))|(?<" + Constants.SetfeatureForcedKeepMatchGroupsIndex + @">(" + Constants.SetfeatureSettingsKeepName + @"))))[ \t]*";

      /// <summary>
      /// The grouping index for the first feature state.
      /// This index is wanted to extract the first feature state from the complete line by using MatchGroups.
      /// </summary>
      public const string SetfeatureSetting1MatchGroupsIndex = "Setting1";

      /// <summary>
      /// The grouping index for the second feature state.
      /// This index is wanted to extract the second feature state from the complete line by using MatchGroups.
      /// </summary>
      public const string SetfeatureSetting2MatchGroupsIndex = "Setting2";

      /// <summary>
      /// The grouping index for the third feature state.
      /// This index is wanted to extract the third feature state from the complete line by using MatchGroups.
      /// </summary>
      public const string SetfeatureSetting3MatchGroupsIndex = "Setting3";

      /// <summary>
      /// The grouping index for visible feature state.
      /// </summary>
      public const string SetfeatureVisibleMatchGroupsIndex = "SetVisible";

      /// <summary>
      /// The grouping index for invisible feature state.
      /// </summary>
      public const string SetfeatureInvisibleMatchGroupsIndex = "SetInvisible";

      /// <summary>
      /// The grouping index for keep visibility feature state.
      /// </summary>
      public const string SetfeatureVisibleKeepMatchGroupsIndex = "SetVisibleKeep";

      /// <summary>
      /// The grouping index for selected feature state.
      /// </summary>
      public const string SetfeatureSelectedMatchGroupsIndex = "SetSelected";

      /// <summary>
      /// The grouping index for unselected feature state.
      /// </summary>
      public const string SetfeatureUnselectedMatchGroupsIndex = "SetUnselected";

      /// <summary>
      /// The grouping index for keep selection feature state.
      /// </summary>
      public const string SetfeatureSelectedKeepMatchGroupsIndex = "SetSelectedKeep";

      /// <summary>
      /// The grouping index for forced feature state.
      /// </summary>
      public const string SetfeatureForcedMatchGroupsIndex = "SetForced";

      /// <summary>
      /// The grouping index for not forced feature state.
      /// </summary>
      public const string SetfeatureNotForcedMatchGroupsIndex = "SetNotForced";

      /// <summary>
      /// The grouping index for forbidden feature state.
      /// </summary>
      public const string SetfeatureForbiddenMatchGroupsIndex = "SetForbidden";

      /// <summary>
      /// The grouping index for allowed feature state.
      /// </summary>
      public const string SetfeatureAllowedMatchGroupsIndex = "SetAllowed";

      /// <summary>
      /// The grouping index for keep evaluate feature state.
      /// </summary>
      public const string SetfeatureForcedKeepMatchGroupsIndex = "SetForcedKeep";

      /// <summary>
      /// The Error command name.
      /// </summary>
      public const string ErrorCommandName = @"Error";

      /// <summary>
      /// The find pattern to extract Error( lines from the file.
      /// </summary>
      public const string FindErrorCommandInComandOutputRegex = @"^(?<Command>(" + Constants.ErrorCommandName + @")[ \t]*\""(?<ShortMessage>[^\""]+)\""[ \t]*\([ \t]*\""(?<LongMessage>[^\""]*)\""[ \t]*\))$";

      /// <summary>
      /// The grouping index for the command.
      /// This index is wanted to extract the command from the complete line by using MatchGroups.
      /// </summary>
      public const string ErrorCommandMatchGroupsIndex = "Command";

      /// <summary>
      /// The grouping index for the error short message.
      /// This index is wanted to extract the error short message from the complete line by using MatchGroups.
      /// </summary>
      public const string ErrorShortMessageMatchGroupsIndex = "ShortMessage";

      /// <summary>
      /// The grouping index for the error long message.
      /// This index is wanted to extract the error long message from the complete line by using MatchGroups.
      /// </summary>
      public const string ErrorLongMessageMatchGroupsIndex = "LongMessage";

      #endregion

      #region INI DATEI SECTION NAMES

      /// <summary>
      /// The name of the ini file section System Info.
      /// </summary>
      public const string IniFileSystemInfoSection = @"SystemInfo";

      /// <summary>
      /// The name of the ini file section CustomFeatureTreeDeSelection.
      /// </summary>
      public const string IniFileCustomFeatureTreeDeSelectionSection = @"CustomFeatureTreeDeSelection";
      #endregion


      #region TORNETEC CUSTOM RETURN STATES

      /// <summary>
      /// This return state will be set in the Bootstrapper field ExcecuteReturnState if the 
      /// executed batch file finished. This means all Executes are done and MSI is going to 
      /// be started. The cross-check is made by string comparison.
      /// </summary>
      public const string BsFinishExcecuteReturnString = "BOOTSTRAPPER_FINISH_EXCECUTE";
      #endregion

      /// <summary>
      /// The registry value name of the command used to call a tool to open DSP ASCII files (e.g Keys.dsp).
      /// </summary>
      public const string InstallToolPathExtensionRegValueName = "InstallToolPath";

      /// <summary>
      /// The name of the install transaction.
      /// </summary>
      public const string InstallTransactionName = "torneTec Setup Install";

      /// <summary>
      /// The name of the maintenance transaction.
      /// </summary>
      public const string ModifyTransactionName = "torneTec Setup Maintenance";

      /// <summary>
      /// The name of the repair transaction.
      /// </summary>
      public const string RepairTransactionName = "torneTec Setup Repair";

      /// <summary>
      /// The name of the uninstall transaction.
      /// </summary>
      public const string UninstallTransactionName = "torneTec Setup Uninstall";

      /// <summary>
      /// The find pattern to extract product codes in parentheses.
      /// </summary>
      public const string TornetecCreatedArpFlagToInstalledProductCodesRegex = @"\((?<PkgCode>\{[0-9a-fA-F]{8}(-[0-9a-fA-F]{4}){3}-[0-9a-fA-F]{12}\})\)";


      /// <summary>
      /// The grouping index in the above RegEx.
      /// </summary>
      public const string ProductCodesMatchGroupsIndex = @"PkgCode";
      /// <summary>
      /// The ARP registry tree root path.
      /// </summary>
      public const string ArpRegistryRootPath = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";

      /// <summary>
      /// The uninstall registry key name which defines a transaction independant uninstall path.
      /// </summary>
      public const string ArpTornetecCreatedRegistryKeyName = @"torneTecCreated";

      #region CUSTOM ACTION DEFINES

      #region USER INTERFACE

      #region DLGAMS1-1

      /// <summary>
      /// The name of the Bootstrapper dialog used for choosing the installation path (GetInstallPath.xml).
      /// </summary>
      public const string GetInstallPathDialogName = "GetInstallPathDialog";

      /// <summary>
      /// The default path of the public setup path (GetInstallPath.xml).
      /// </summary>
      public const string GetInstallPathDialogDefaultPath = @"[%ProgramFiles]\torneTec";
      #endregion
      #region DLGAMS1-1 mod
      /// <summary>
      /// The name of the  Bootstrapper dialog used for choosing the default MATLAB installation path (GetMATLABPath.xml).
      /// </summary>
      public const string GetMATLABPathDialogName = "GetMATLABPathDialog";

      /// <summary>
      /// The default path of the MATLAB installation (GetMATLABPath.xml).
      /// </summary>
      public const string GetMATLABPathDialogDefaultPath = @"[%ProgramFiles]\MATLAB";
      #endregion

      #region DQNXPathDialog
      /// <summary>
      /// The name of the Bootstrapper dialog. (GetQNXPath.xml).
      /// </summary>
      public const string GetQNXPathDialogName = "GetQNXPathDialog";

      /// <summary>
      /// The default path of the public setup path. (GetQNXPath.xml).
      /// </summary>
      public const string DefaultQNXPathPath = @"[%ProgramFiles]\QNX";
      #endregion

      #region DLGAMS1-2
      /// <summary>
      /// The name of the Bootstrapper dialog used for choosing a license file (GetLicenseFilePath.xml).
      /// </summary>
      public const string GetLicenseFilePathDialogName = "GetLicenseFilePathDialog";

      /// <summary>
      /// The name of the Bootstrapper dialog used for skipping the license setting (GetLicenseFilePathSkip.xml).
      /// </summary>
      public const string GetLicenseFilePathSkipDialogName = "GetLicenseFilePathSkipDialog";

      /// <summary>
      /// The name of the Bootstrapper dialog used for choosing a license server (GetLicenseServer.xml).
      /// </summary>
      public const string GetLicenseServerDialogName = "GetLicenseServerDialog";

      /// <summary>
      /// The default path of license file.
      /// </summary>
      public const string DefaultLicenseFilePath = @"";

      /// <summary>
      /// The name of the default ASCII key file name.
      /// </summary>
      public const string DefaultKeyFileName = @"Keys.dsp";

      /// <summary>
      /// The name of the default ASCII license file name.
      /// </summary>
      public const string DefaultLicenseFileName = @"License.dsp";

     /// <summary>
      /// The name of the default legacy binary license file name.
      /// </summary>
      public const string DefaultLicenseDatFileName = @"License.dat";

      /// <summary>
      /// The name of the default last minute infos text file name.
      /// </summary>
      public const string DefaultLastMinuteTextFileName = @"ReadMe.txt";

      /// <summary>
      /// The name of the default EULA text file name.
      /// </summary>
      public const string DefaultEulaTextFileName = @"torneTec_EULA.txt";

      /// <summary>
      /// The name of the default EULA RTF file name.
      /// </summary>
      public const string DefaultEulaRtfFileName = @"torneTec_EULA.rtf";
      #endregion

      #region DLGAMS-5

      /// <summary>
      /// The default extension of a license file.
      /// </summary>
      public const string GetLicenseFilePathDialogDefaultExtension = "dsp";

      /// <summary>
      /// The default search filter to search for a conservation file.
      /// </summary>
      public static string GetLicenseFilePathDialogDefaultFilter = torneTec.SetupGen.Bootstrapper.UserInterface.Forms.Resources.Resources.GetLicenseFilePathDialog_DefaultFilter ;
      #endregion

      /// <summary>
      /// The name of the setup welcome dialog (WelcomeDialog.xml).
      /// </summary>
      public const string WelcomeDialogName = "WelcomeDialog";

      /// <summary>
      /// The name of the setup ASkInstall64BitProductVersion dialog syncronization dialog (AskInstall-64BitProductVersion.xml).
      /// </summary>
      public const string AskInstall64BitProductVersionDialogName = "AskInstall64BitProductVersion";

      /// <summary>
      /// The name of the setup Block shared uninstall syncronization dialog (BlockSharedUninstallDialog.xml).
      /// </summary>
      public const string BlockSharedUninstallDialogName = "BlockSharedUninstall";

      /// <summary>
      /// The name of the DOORS connect and sync syncronization dialog (DoorsConnectAndSyncNoDoors.xml).
      /// </summary>
      public const string DoorsConnectAndSyncNoDoorsDialogName = "DoorsConnectAndSyncNoDoorsDialog";

      /// <summary>
      /// The name of the setup License syncronization dialog (LastMinuteInfoDialog.xml).
      /// </summary>
      public const string LastMinuteInfoDialogName = "LastMinuteInfoDialog";

      /// <summary>
      /// The name of the LicenseAgreement dialog (EulaDialog.xml).
      /// </summary>
      public const string EulaDialogName = "EulaDialog";

      ///<summary>
      /// The name of the Pre-Release Disclaimer dialog (PreReleaseDisclaimerDialog.xml).
      ///</summary>
      public const string PreReleaseDisclaimerDialogName = "PreReleaseDisclaimerDialog";

      /// <summary>
      /// The name of the setup AskMatlabSupportDialog (AskMatlabSupportDialog.xml).
      /// </summary>
      public const string AskMatlabSupportDialog = "AskMatlabSupportDialog";

      /// <summary>
      /// The name of the setup AskPreferredMatlabSupportDialog (AskPreferredMatlabSupportDialog.xml).
      /// </summary>
      public const string AskPreferredMatlabSupportDialog = "AskPreferredMatlabSupportDialog";

      /// <summary>
      /// The name of the setup Tornetec3DLibraryConfigurationDialog (Tornetec3DLibraryConfigurationDialog.xml).
      /// </summary>
      public const string Tornetec3DLibraryConfigurationDialog= "Tornetec3DLibraryConfigurationDialog";

      /// <summary>
      /// The name of the setup GetThreeDLibraryPathDialogName dialog used for choosing the installation path (GetThreeDLibraryPath.xml).
      /// </summary>
      public const string GetThreeDLibraryPathDialogName= "GetThreeDLibraryPathDialog";
      /// <summary>
      /// The name of the setup ShowGetCustomObjectsPathDialogName dialog used for choosing the installation path 
      /// (GetCustomSource.xml / GetCustomDef.xml).
      /// </summary>
      public const string ShowGetCustomObjectsPathDialogName = "ShowGetCustomObjectsPathDialog";
      #region GetTMS320C2xCompilerPathDialog
      /// <summary>
      /// The name of the  Bootstrapper dialog used for choosing the TMS320C2x path (GetTMS320C2xCompilerPath.xml).
      /// </summary>
      public const string GetTMS320C2xCompilerPathDialogName = "GetTMS320C2xCompilerPathDialogName";


      #endregion
      #region GetTMS320C3xCompilerPathDialog
      /// <summary>
      /// The name of the  Bootstrapper dialog used for choosing the TMS320C3x path (GetTMS320C3xCompilerPath.xml).
      /// </summary>
      public const string GetTMS320C3xCompilerPathDialogName = "GetTMS320C3xCompilerPathDialogName";
      #endregion

      #region DLGAMS-9

      /// <summary>
      /// The name of the dialog "GetSDComponentsPath".
      /// </summary>
      public const string GetSDGCC345PathDialogName = "GetSDGCC345PathDialog";

      /// <summary>
      /// The default path for the SDGCC345.
      /// </summary>
      public const string DefaultSDGCC345Root = @"[%CommonProgramFiles]\torneTec\GCC3.4.5";

      /// <summary>
      /// The default path extension for the SDGCC345 for VEOS.
      /// </summary>
      public const string DefaultVEOSGCC345Root = @"torneTec\GCC3.4.5";

      /// <summary>
      /// The default path for the QNX.
      /// </summary>
      public const string DefaultQNXRoot = @"[%CommonProgramFiles]\torneTec\QNX";

      /// <summary>
      /// The default path for the 3D library
      /// </summary>
      public const string DefaultThreeDLibraryPath = @"C:\3DLibrary";
      #endregion

      #region DLGAMS-10

      /// <summary>
      /// The name of the dialog.
      /// Let the user select the features of the feature tree.
      /// </summary>
      public const string FeatureTreeSelectionDialogName = "FeatureTreeSelectionDialog";

      /// <summary>
      /// The name of the dialog.
      /// Tell the user that the feature tree can't be configured in this setup.
      /// </summary>
      public const string NoFeatureTreeSelectionDialogName = "NoFeatureTreeSelectionDialog";
      #endregion

      #region Change INSTALLMODE / OPERATIONMODE
      /// <summary>
      /// The name of the dialog.
      /// Tell the user that the setup will be started from scratch.
      /// </summary>
      public const string StartCopyDialogName = "StartCopyDialog";

      #endregion

      #region ModifyRepairOrUninstall
      /// <summary>
      /// The name of the dialog sequence.
      /// Ask the user for the desired operation giveb a modify-, a repair-, or
      /// an uninstallable setup instance.
      /// </summary>
      public const string ModifyRepairOrUninstallDialogName = "ModifyRepairOrUninstallDialog";

      /// <summary>
      /// The name of the dialog.
      /// Ask the user which setup instance is to be modified, repaired or uninstalled.
      /// </summary>
      public const string SelectProductInstanceToModifyDialogName = "SelectProductInstanceToModifyDialog";

      /// <summary>
      /// The name of the dialog.
      /// Ask the user which setup instance is to be modified.
      /// </summary>
      public const string SelectProductInstanceToInstallDialogName = "SelectProductInstanceToInstallDialog";
      #endregion
      #region Singlestep

      /// <summary>
      /// The name of the setup sim kernel server path selection dialog (AskSimKernelServer.xml).
      /// </summary>
      public const string SDAskSimKernelServerDialogName = "AskSimKernelServerDialog";

      /// <summary>
      /// The default path of public SimKernelServer.
      /// </summary>
      public const string DefaultSimKernelServerDir = @"[%CommonProgramFiles]\torneTec\OfflineSimulator\SimulatorKernel2.1";

      #endregion

      /// <summary>
      /// The name of the dialog asking for the MSI search path.
      /// </summary>
      public const string AskMsiSearchPathDialogName = "AskMsiSearchPathDialog";

      /// <summary>
      /// The name of the dialog "DialogLaunchSDCompilerPathEditor".
      /// </summary>
      public const string DialogLaunchSDCompilerPathEditor = "DialogLaunchSDCompilerPathEditor";

      /// <summary>
      /// The name of the dialog "DialogLaunchInstallGCCCompiler".
      /// </summary>
      public const string DialogLaunchInstallGCCCompiler = "DialogLaunchInstallGCCCompiler";

      /// <summary>
      /// The name of the dialog "DialogLaunchTLPreferencesEditor".
      /// </summary>
      public const string DialogLaunchTLPreferencesEditor = "DialogLaunchTLPreferencesEditor";

      /// <summary>
      /// The name of the dialog "BlockInactiveRCPHILModify".
      /// </summary>
      public const string BlockInactiveRCPHILModify = "BlockInactiveRCPHILModify";

      /// <summary>
      /// The name of the dialog "BlockNewerDCIGSIInstalled".
      /// </summary>
      public const string BlockNewerDCIGSIInstalled = "BlockNewerDCIGSIInstalled";

      /// <summary>
      /// The name of the dialog "BlockNewerFirmwareManagerInstalled".
      /// </summary>
      public const string BlockNewerFirmwareManagerInstalled = "BlockNewerFirmwareManagerInstalled";

      /// <summary>
      /// The name of the dialog "BlockNewerCANAPIInstalled".
      /// </summary>
      public const string BlockNewerCANAPIInstalled = "BlockNewerCANAPIInstalled";

      /// <summary>
      /// The name of the dialog "BlockNewerVersionInstalled".
      /// </summary>
      public const string BlockNewerVersionInstalled = "BlockNewerVersionInstalled";

      /// <summary>
      /// The name of the dialog "BlockVEOSVersionAlreadyInstalled".
      /// </summary>
      public const string BlockVEOSVersionAlreadyInstalled = "BlockVEOSVersionAlreadyInstalled";

      /// <summary>
      /// The name of the dialog "BlockSearchPathNotFound".
      /// </summary>
      public const string BlockSearchPathNotFound = "BlockSearchPathNotFound";

      /// <summary>
      /// The destination folder of the license file.
      /// </summary>
      public const string LicenseFileDestinationFolder = @"[DSTARGETDIR]\Config\";

      #endregion

      #region CUSTOM ACTION NAMES

      /// <summary>
      /// The name of the CreateInstallationSetInstance custom action.
      /// </summary>
      public const string CreateInstallationSetInstance = "CreateInstallationSetInstance";

      /// <summary>
      /// The name of the CreateInstallationSetInstanceProduct custom action.
      /// </summary>
      public const string CreateInstallationSetInstanceProduct = "CreateInstallationSetInstanceProduct";

      /// <summary>
      /// The name of the ConfigureMatlab custom action.
      /// </summary>
      public const string ConfigureMatlab = "ConfigureMatlab";

      /// <summary>
      /// The name of the CreateLicenseStore custom action.
      /// </summary>
      public const string CreateLicenseStore = "CreateLicenseStore";

      /// <summary>
      /// The name of the ConfigureConfigurationDesk custom action.
      /// </summary>
      public const string ConfigureConfigurationDesk = "ConfigureConfigurationDesk";

      /// <summary>
      /// The name of the RCPHIL custom action.
      /// </summary>
      public const string RCPHIL = "RCPHIL";

      /// <summary>
      /// The name of the XILAPI custom action.
      /// </summary>
      public const string XILAPI = "XILAPI";

      /// <summary>
      /// The name of the General custom action.
      /// </summary>
      public const string General = "General";

      /// <summary>
      /// The name of the AUDConnectAndSync custom action.
      /// </summary>
      public const string AUDConnectAndSync = "AUDConnectAndSync";

      /// <summary>
      /// The name of the AutomationDesk custom action.
      /// </summary>
      public const string AutomationDesk = "AutomationDesk";

      /// <summary>
      /// The name of the AUDCreateShortcuts custom action.
      /// </summary>
      public const string AUDCreateShortcuts = "AUDCreateShortcuts";

      /// <summary>
      /// The name of the AUDRemoveShortcuts custom action.
      /// </summary>
      public const string AUDRemoveShortcuts = "AUDRemoveShortcuts";

      /// <summary>
      /// The name of the AUDDeleteFile custom action.
      /// </summary>
      public const string AUDDeleteFile = "AUDDeleteFile";

      /// <summary>
      /// The name of the InstallMSIFile custom action.
      /// </summary>
      public const string InstallMSIFile = "InstallMSIFile";

      /// <summary>
      /// The name of the InstallGlobalResources custom action.
      /// </summary>
      public const string InstallGlobalResources = "InstallGlobalResources";

      /// <summary>
      /// The name of the RepairModifyCascadedSetup custom action.
      /// </summary>
      public const string RepairModifyCascadedSetup = "RepairModifyCascadedSetup";

      /// <summary>
      /// The name of the SetDefaultProperty custom action.
      /// </summary>
      public const string SetDefaultProperty = "SetDefaultProperty";

      /// <summary>
      /// The name of the UninstallOldDeviceDriverPackage custom action.
      /// </summary>
      public const string UninstallOldDeviceDriverPackage = "UninstallOldDeviceDriverPackage";


      /// <summary>
      /// SQLServerSetup
      /// </summary>
      public const string InstallSQLServer = "InstallSQLServer";

      /// <summary>
      /// The name of the SDCreateSKVFile custom action.
      /// </summary>
      public const string SDCreateSKVFile = "SDCreateSKVFile";

      /// <summary>
      /// The name of the SDRemoveSKVFile custom action.
      /// </summary>
      public const string SDRemoveSKVFile = "SDRemoveSKVFile";

      /// <summary>
      /// The name of the MatlabInstallationSetDirectory custom action.
      /// </summary>
      public const string SetMatlabIntegrationInstallationSetDirectory = "SetMatlabIntegrationInstallationSetDirectory";

      /// <summary>
      /// The name of the ConfigurePredefinedInstallationSetInfo custom action.
      /// </summary>
      public const string ConfigurePredefinedInstallationSetInfo = "ConfigurePredefinedInstallationSetInfo";

      /// <summary>
      /// The name of the ConfigurePredefinedInstallationSetProductEntry custom action.
      /// </summary>
      public const string ConfigurePredefinedInstallationSetProductEntry = "ConfigurePredefinedInstallationSetProductEntry";

      /// <summary>
      /// The name of the ConfigureSystemDeskStandard custom action.
      /// </summary>
      public const string ConfigureSystemDeskStandard = "ConfigureSystemDeskStandard";

      /// <summary>
      /// The name of the ConfigurePredefinedInstallationSetInfoDSOffSim custom action.
      /// </summary>
      public const string ConfigurePredefinedInstallationSetInfoDSOffSim = "ConfigurePredefinedInstallationSetInfoDSOffSim";

      /// <summary>
      /// The name of the ConfigurePredefinedInstallationSetInfoOfflineSimulator custom action.
      /// </summary>
      public const string ConfigurePredefinedInstallationSetInfoOfflineSimulator = "ConfigurePredefinedInstallationSetInfoOfflineSimulator";

      /// <summary>
      /// The name of the ConfigureModelCompare custom action.
      /// </summary>
      public const string ConfigureModelCompare = "ConfigureModelCompare";

      /// <summary>
      /// The name of the CheckOldMOC custom action.
      /// </summary>
      public const string CheckOldMOC = "CheckOldMOC";

      /// <summary>
      /// The name of the ConfigureTargetLink custom action.
      /// </summary>
      public const string ConfigureTargetLink = "ConfigureTargetLink";

      /// <summary>
      /// The name of the CheckOldTL custom action.
      /// </summary>
      public const string CheckOldTL = "CheckOldTL";

      /// <summary>
      /// The name of the ISIRemoveProductEntry custom action.
      /// </summary>
      public const string ISIRemoveProductEntry = "ISIRemoveProductEntry";

      /// <summary>
      /// The name of the RepairMSIFile custom action.
      /// </summary>
      public const string RepairMSIFile = "RepairMSIFile";

      /// <summary>
      /// The name of the CheckSDInstalled custom action.
      /// </summary>
      public const string CheckSDInstalled = "CheckSDInstalled";

      /// <summary>
      /// The name of the ConfigureOfflineSimulator custom action.
      /// </summary>
      public const string ConfigureOfflineSimulator = "ConfigureOfflineSimulator";

      /// <summary>
      /// The name of the CreatePlatformManagerShortcut custom action.
      /// </summary>
      public const string CDNGCreatePlatformManagerShortcut = "CDNGCreatePlatformManagerShortcut";

      /// <summary>
      /// The name of the ConfigureDataDictionaryManager custom action.
      /// </summary>
      public const string DDConfigureDataDictionaryManager = "ConfigureDataDictionaryManager";

      /// <summary>
      /// The name of the ConfigureControlDeskNG custom action.
      /// </summary>
      public const string ConfigureControlDeskNG = "ConfigureControlDeskNG";

      /// <summary>
      /// The name of the ControlDeskNG_InstallDSCANApi custom action.
      /// </summary>
      public const string ControlDeskNGInstallDSCANApi = "ControlDeskNGInstallDSCANApi";

      /// <summary>
      /// The name of the CreateCDNGLoaaderHelpDeskShortcut custom action.
      /// </summary>
      public const string CreateCDNGLoaaderHelpDeskShortcut = "CreateCDNGLoaaderHelpDeskShortcut";

      /// <summary>
      /// The name of the CreateCDNGHelpDeskShortcut custom action.
      /// </summary>
      public const string CreateCDNGHelpDeskShortcut = "CreateCDNGHelpDeskShortcut";

      /// <summary>
      /// The name of the RemoveCDNGHelpDeskShortcut custom action.
      /// </summary>
      public const string RemoveCDNGHelpDeskShortcut = "RemoveCDNGHelpDeskShortcut";

      /// <summary>
      /// The name of the CreateHILAPIMaintenanceShortcut custom action.
      /// </summary>
      public const string CreateHILAPIMaintenanceShortcut = "CreateHILAPIMaintenanceShortcut";

      /// <summary>
      /// The name of the RemoveHILAPIMaintenanceShortcut custom action.
      /// </summary>
      public const string RemoveHILAPIMaintenanceShortcut = "RemoveHILAPIMaintenanceShortcut";

      /// <summary>
      /// The name of the CDNGConfigureIn2softConfigXml custom action.
      /// </summary>
      public const string CDNGConfigureIn2softConfigXml = "CDNGConfigureIn2softConfigXml";

      /// <summary>
      /// The name of the CDNGConfigureIn2softPduapiIni custom action.
      /// </summary>
      public const string CDNGConfigureIn2softPduapiIni = "CDNGConfigureIn2softPduapiIni";

      /// <summary>
      /// The name of the ConfigureControlDeskNGPluginsXml custom action.
      /// </summary>
      public const string ConfigureControlDeskNGPluginsXml = "ConfigureControlDeskNGPluginsXml";


      /// <summary>
      /// The name of the CDNGConfigurePythonSearchPath custom action.
      /// </summary>
      public const string CDNGConfigurePythonSearchPath = "CDNGConfigurePythonSearchPath";

      /// <summary>
      /// The name of the ConfigurePythonExtensionsSearchPath custom action.
      /// </summary>
      public const string ConfigurePythonExtensionsSearchPath = "ConfigurePythonExtensionsSearchPath";

      /// <summary>
      /// The name of the PythonExtensionsCreateMaintenanceShortcut custom action.
      /// </summary>
      public const string PythonExtensionsCreateMaintenanceShortcut = "PythonExtensionsCreateMaintenanceShortcut";

      /// <summary>
      /// The name of the PythonExtensionsRemoveMaintenanceShortcut custom action.
      /// </summary>
      public const string PythonExtensionsRemoveMaintenanceShortcut = "PythonExtensionsRemoveMaintenanceShortcut";

      /// <summary>
      /// The name of the RemoveMaintenanceShortcut custom action.
      /// </summary>
      public const string RTTRemoveMaintenanceShortcut = "RTTRemoveMaintenanceShortcut";

      /// <summary>
      /// The name of the ConfigureRtt custom action.
      /// </summary>
      public const string RTTConfigureRtt = "RTTConfigureRtt";

      /// <summary>
      /// The name of the CleanupRtt custom action.
      /// </summary>
      public const string RTTCleanupRtt = "RTTCleanupRtt";

      /// <summary>
      /// The name of the ECUFlashProgrammingToolCreateFileAssociations custom action.
      /// </summary>
      public const string ECUFlashProgrammingToolCreateFileAssociations = "ECUFlashProgrammingToolCreateFileAssociations";

      /// <summary>
      /// The name of the DialogEFPTFileAssociations custom action.
      /// </summary>
      public const string DialogEFPTFileAssociations= "DialogEFPTFileAssociations";
      
      /// <summary>
      /// The name of the BlockNewerEFPTInstalled custom action.
      /// </summary>
      public const string BlockNewerEFPTInstalled = "BlockNewerEFPTInstalled";

      /// <summary>
      /// The name of the ConfigurePythonExtensions custom action.
      /// </summary>
      public const string ConfigurePythonExtensions = "ConfigurePythonExtensions";


      /// <summary>
      /// The name of the CDNGCleanUpPythonSearchPath custom action.
      /// </summary>
      public const string CDNGCleanUpPythonSearchPath = "CDNGCleanUpPythonSearchPath";

      /// <summary>
      /// The name of the CleanUpPythonExtensionsSearchPath custom action.
      /// </summary>
      public const string CleanUpPythonExtensionsSearchPath = "CleanUpPythonExtensionsSearchPath";

      /// <summary>
      /// The name of the ConfigureMsiPythonPath custom action.
      /// </summary>
      public const string ConfigureMsiPythonPath = "ConfigureMsiPythonPath";

      /// <summary>
      /// The name of the CompilePythonFiles custom action.
      /// </summary>
      public const string CompilePythonFiles = "CompilePythonFiles";

      /// <summary>
      /// The name of the RemoveCompiledPythonFiles custom action.
      /// </summary>
      public const string RemoveCompiledPythonFiles = "RemoveCompiledPythonFiles";


      /// <summary>
      /// The name of the CopyPython251SetupFiles custom action.
      /// </summary>
      public const string CopyPython251SetupFiles = "CopyPython251SetupFiles";
      
      /// <summary>
      /// The name of the CopyMCD3ClientSetupFiles custom action.
      /// </summary>
      public const string CopyMCD3ClientSetupFiles = "CopyMCD3ClientSetupFiles";
      
      /// <summary>
      /// The name of the CopyRealTimeTestingSetupFiles custom action.
      /// </summary>
      public const string CopyRealTimeTestingSetupFiles = "CopyRealTimeTestingSetupFiles";
      
      /// <summary>
      /// The name of the InstallRealTimeTestingSetup custom action.
      /// </summary>
      public const string InstallRealTimeTestingSetup = "InstallRealTimeTestingSetup";

      /// <summary>
      /// The name of the ModifyRealTimeTestingSetup custom action.
      /// </summary>
      public const string ModifyRealTimeTestingSetup = "ModifyRealTimeTestingSetup";

      /// <summary>
      /// The name of the ExecuteCustomBatchFile custom action.
      /// </summary>
      public const string ExecuteCustomBatchFile = "ExecuteCustomBatchFile";

      /// <summary>
      /// The name of the RunBootstrapperSetup custom action.
      /// </summary>
      public const string RunBootstrapperSetup = "RunBootstrapperSetup";

      /// <summary>
      /// The name of the PrepareUpdateBsMsi custom action.
      /// </summary>
      public const string PrepareUpdateBsMsi = "PrepareUpdateBsMsi";


      /// <summary>
      /// The name of the SetInstallRefCount custom action.
      /// </summary>
      public const string SetInstallRefCount = "SetInstallRefCount";

      /// <summary>
      /// The name of the ForceReboot custom action.
      /// </summary>
      public const string ForceReboot = "ForceReboot";

      /// <summary>
      /// The name of the InitializeMatlabIntegrationInfo custom action.
      /// </summary>
      public const string InitializeMatlabIntegrationInfo = "InitializeMatlabIntegrationInfo";


      /// <summary>
      /// The name of the RemoveEmptyDirectoryRecursive custom action.
      /// </summary>
      public const string RemoveEmptyDirectoryRecursive = "RemoveEmptyDirectoryRecursive";

      /// <summary>
      /// The name of the SetVersionStringForISIxml custom action.
      /// </summary>
      public const string SetVersionStringForISIxml = "SetVersionStringForISIxml";


      /// <summary>
      /// The name of the SetProductInstalledFlagISIxml custom action.
      /// </summary>
      public const string SetProductInstalledFlagISIxml = "SetProductInstalledFlagISIxml";


      /// <summary>
      /// The name of the DeleteProductConfig custom action.
      /// </summary>
      public const string DeleteProductConfig = "DeleteProductConfig";


      /// <summary>
      /// The name of the dialog "ShowPreferredMATLABDialog".
      /// </summary>
      public const string ShowPreferredMATLABDialog = "ShowPreferredMATLABDialog";

      /// <summary>
      /// The name of the "SetReadonlyFlagToFile" custom action.
      /// </summary>
      public const string SetReadonlyFlagToFile = "SetReadonlyFlagToFile";

      /// <summary>
      /// The name of the "OfflineSimulatorCreateSKVFile" custom action.
      /// </summary>
      public const string OfflineSimulatorCreateSKVFile = "OfflineSimulatorCreateSKVFile";

      /// <summary>
      /// The name of the "OfflineSimulatorRemoveSKVFile" custom action.
      /// </summary>
      public const string OfflineSimulatorRemoveSKVFile = "OfflineSimulatorRemoveSKVFile";

      /// <summary>
      /// The name of the "DCIGSISetupRegistry" custom action.
      /// </summary>
      public const string DCIGSISetupRegistry = "DCIGSISetupRegistry";

      /// <summary>
      /// The name of the "DCIGSIDeleteRegistry" custom action.
      /// </summary>
      public const string DCIGSIDeleteRegistry = "DCIGSIDeleteRegistry";

      /// <summary>
      /// The name of the "DCISetupRegistry" custom action.
      /// </summary>
      public const string DCISetupRegistry = "DCISetupRegistry";

      /// <summary>
      /// The name of the "DCIDeleteRegistry" custom action.
      /// </summary>
      public const string DCIDeleteRegistry = "DCIDeleteRegistry";

      /// <summary>
      /// The name of the "RemoveOldDCIConfigTool" custom action.
      /// </summary>
      public const string RemoveOldDCIConfigTool = "RemoveOldDCIConfigTool";

      /// <summary>
      /// The name of the "RemoveOldDCIGSIConfigPackage" custom action.
      /// </summary>
      public const string RemoveOldDCIGSIConfigPackage = "RemoveOldDCIGSIConfigPackage";

      /// <summary>
      /// The name of the "RemoveOnlySingleFile" custom action.
      /// </summary>
      public const string RemoveOnlySingleFile = "RemoveOnlySingleFile";


      #endregion

      #endregion
   }
}
