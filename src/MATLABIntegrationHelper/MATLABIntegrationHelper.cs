using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using torneTec.SetupGen.Bootstrapper.DataStores;
using torneTec.SetupGen.Helpers;
using torneTec.SetupGen.Helpers.Logging;

namespace torneTec.SetupGen.Bootstrapper.MATLABIntegrationHelper
{
    #region Helper Class DelegationShim
    /// <summary>
    /// Helper class used to load the MATLAB/Simulink Installation Service (MLS/IS) Bootstrapper API for conditional MATLAB integration.
    /// This class is designed to private its capabilities to further derived helper classes.
    /// 
    /// Access of the MLS/IS Bootstrapper API requires an assembly reference. This is not provided as a code reference.
    /// With the help of .NET CLR reflection, the API is accessed by passing the assembly reference as a property. 
    /// </summary>
    /// <permission cref="System.Security.Permissions.ReflectionPermission">
    ///     Requires permission to get information about internal members.
    /// </permission>
    /// <permission cref="System.Security.Permissions.StrongNameIdentityPermission">
    ///     Requires permission to verify strong name identity.
    /// </permission>
    internal class DelegationShim
    {
        /// <summary>
        /// Looks up a type exposed by the MATLAB/Simulink assembly using reflection.
        /// The assembly location is taken from the property "_BsMLServiceAssemblyPath".
        /// The MATLABIntegrationFactory can be used to retrieve the location of the 
        /// MatlabQuery API assembly from the GAC.
        /// </summary>
        /// <param name="mlInterface">Name of a specific interface exposed by the MATLAB/Simulink Assembly</param>
        /// <returns>Instance of type System.Type containing assembly details</returns>
        /// <example>
        /// Here's an example how to create an instance of the MatlabQuery class:
        /// <code>
        ///    System.Type matQuery = GetMLInstallServiceInterface(&quot;MatlabQuery&quot;);
        ///    return Activator.CreateInstance(matQuery);
        /// </code>
        /// </example>
        protected static Type GetMLInstallServiceInterface(string mlInterface)
        {
            // The assembly path comes from a setup property; an empty or missing path makes
            // LoadFile throw.
            string mlServiceBootstrapperFilePath = Globals.Properties.GetProperty("_BsMLServiceAssemblyPath");
            System.Type mlClassType = null;
            try
            {
                Assembly MLAssembly = Assembly.LoadFile(mlServiceBootstrapperFilePath);
                Log.Logger.Trace("Loading Assembly: \"{0}\"", mlServiceBootstrapperFilePath);

                Type[] types = MLAssembly.GetTypes();

                foreach (Type type in types)
                {
                    // Names are compared case-sensitively without namespace; if several types
                    // share the name, the last one found wins.
                    if (string.Compare(type.Name, mlInterface) == 0)
                    {
                        mlClassType = type;
                    }
                }
            }
            catch (Exception x)
            {
                // The message is logged and the exception rethrown, so callers see the original
                // failure.
                Log.Logger.Error("{0}", x.Message);
                throw;
            }

            // Returns null when no type matches, which makes later CreateInstance or GetMethod
            // calls throw.
            return mlClassType;
        }

        /// <summary>
        /// Property used for hooking up an object instance with this shim
        /// </summary>
        protected Object ObjectProvider { get; set; }

        /// <summary>
        /// Property used for hooking up an object interface with this shim.
        /// It defines which set of methods/properties an object implments.
        /// </summary>
        protected Type ObjectInterface { get; set; }


        /// <summary>
        /// Create a DelegationShim with a new instance of the specified object
        /// </summary>
        /// <param name="objectName"></param>
        public DelegationShim(string objectName, string interfaceName)
            : this(objectName, interfaceName, null)
        {
        }

        /// <summary>
        /// Create a DelegationShim passing an already instantiated object
        /// </summary>
        /// <param name="objectName"></param>
        /// <param name="interfaceName"></param>
        /// <param name="initialObject"></param>
        public DelegationShim(string objectName, string interfaceName, Object initialObject)
        {
            // The object type is resolved even when an instance is passed, so a missing assembly
            // fails construction in both cases.
            Type objectType = GetMLInstallServiceInterface(objectName);

            if (initialObject == null)
            {
                // Needs a public parameterless constructor on the resolved type.
                ObjectProvider = Activator.CreateInstance(objectType);
            }
            else
            {
                ObjectProvider = initialObject;
            }

            //------------------------------------------------------------------
            // Seemingly objects have the same interface as their filename like:
            // MatlabQuery - IMatlabQuery
            // MatlabIntegrationInfo - IMatlabIntegrationInfo
            // InstallService - IInstallService
            // InstallServiceProvider - ---------------------
            //------------------------------------------------------------------
            if (!string.IsNullOrEmpty(interfaceName))
            {
                // Members are looked up on this interface type and invoked on ObjectProvider, so
                // the provider must implement it.
                ObjectInterface = GetMLInstallServiceInterface(interfaceName);
            }
            //------------------------------------------
            // if there isn't an interface defined
            // use the same type as the object itself
            //------------------------------------------
            else
            {
                // Without an interface name, members are looked up on the object type itself.
                ObjectInterface = objectType;
            }
        }
    }
    #endregion

    #region ML-InstallServiceShim Helper Class
    /// <summary>
    /// Helper class for accessing the MATLAB/Simulink Installation Service (MLS/IS).
    /// This class implements all method calls and properties exposed by the Simulink Product Installation Service.
    /// </summary>
    /// <permission cref="System.Security.Permissions.ReflectionPermission">
    ///     Requires permission to get information about internal members.
    /// </permission>
    /// <permission cref="System.Security.Permissions.StrongNameIdentityPermission">
    ///     Requires permission to verify strong name identity.
    /// </permission>
    internal class InstallServiceShim : DelegationShim
    {
        /// <summary>
        /// Creates an instance of type InstallService object using reflection.
        /// The Installation Service is the main gateway providing access to all installation services.
        /// The InstallService is explicitly instantiated by calling methods of a historical InstallService Provider instance.
        /// </summary>
        public InstallServiceShim()
            : base("InstallService", "IInstallService")
        {
        }

        /// <summary>
        /// Creates an instance of type InstallService object using reflection.
        /// This constructor allows explenit passing a reference to an owner process e.g. the Setup Bootstrapper.
        /// </summary>
        /// <param name="installService">Instance of type InstallService</param>
        public InstallServiceShim(Object installService)
            : base("InstallService", "IInstallService", installService)
        {
        }

        /// <summary>
        /// Calls the Installation Service AddDsMatlabHook Method
        /// This method instructs a MATLAB Root location to get integrtated
        /// into the target MATLAB Installation Set.
        /// MATLAB/Simulink resources:
        ///     matlabroot/toolbox/tornetec/dsmatlab.mdl    
        /// </summary>
        public void AddDsMatlabHook()
        {
            // GetMethod returns null for an unknown name, which makes Invoke throw a
            // NullReferenceException; exceptions inside the target arrive wrapped in
            // TargetInvocationException.
            System.Reflection.MethodInfo methodInfo = ObjectInterface.GetMethod("AddDsMatlabHook");
            methodInfo.Invoke(ObjectProvider, null);
        }

        /// <summary>
        /// Calls the Installation Service CanAddDsMatlabHook Property
        /// This property evaluates the access rights required to modify an existing MATLAB Installation.
        /// </summary>
        public Boolean CanAddDsMatlabHook
        {
            get
            {
                System.Reflection.PropertyInfo propertyInfo = ObjectInterface.GetProperty("CanAddDsMatlabHook");
                // The unboxing cast throws if the property returns null or a non-Boolean.
                return (Boolean)propertyInfo.GetValue(ObjectProvider, null);
            }
        }

        /// <summary>
        /// Calls the Installation Service CanRemoveDsMatlabHook Property
        /// This property evaluates the access rights required to remove an existing MATLAB Installation.
        /// </summary>
        public Boolean CanRemoveDsMatlabHook
        {
            get
            {
                System.Reflection.PropertyInfo propertyInfo = ObjectInterface.GetProperty("CanRemoveDsMatlabHook");
                return (Boolean)propertyInfo.GetValue(ObjectProvider, null);
            }
        }

        /// <summary>
        /// Deprecated. Calls the Installation Service GetMatlabSearchPaths Method to retrieve the MATLAB Search path.
        /// </summary>
        /// <returns>A list of paths</returns>
        public IList<String> GetMatlabSearchPaths()
        {
            System.Reflection.MethodInfo methodInfo = ObjectInterface.GetMethod("GetMatlabSearchPaths");
            // The "as" cast yields null if the result is not an IList of strings.
            return methodInfo.Invoke(ObjectProvider, null) as IList<String>;
        }

        /// <summary>
        /// Calls the Installation Service IsDSMatlabHookInstalled Property.
        /// Returns if a MATLAB Root is integrated into an installation set.
        /// </summary>
        public Boolean IsDSMatlabHookInstalled
        {
            get
            {
                System.Reflection.PropertyInfo propertyInfo = ObjectInterface.GetProperty("IsDSMatlabHookInstalled");
                return (Boolean)propertyInfo.GetValue(ObjectProvider, null);
            }
        }

        /// <summary>
        /// Deprecated. Calls the Installation Service IsLocalInstallation Property.
        /// MATLAB/Simulink resources:
        ///     Not available
        /// </summary>
        public Boolean IsLocalInstallation
        {
            get
            {
                System.Reflection.PropertyInfo propertyInfo = ObjectInterface.GetProperty("IsLocalInstallation");
                return (Boolean)propertyInfo.GetValue(ObjectProvider, null);
            }
        }

        /// <summary>
        /// Deprecated. Calls the Installation Service IsNative64Bit Property
        /// </summary>
        public Boolean IsNative64Bit
        {
            get
            {
                System.Reflection.PropertyInfo propertyInfo = ObjectInterface.GetProperty("IsNative64Bit");
                return (Boolean)propertyInfo.GetValue(ObjectProvider, null);
            }
        }

        /// <summary>
        /// Calls the Installation Service MatlabRelease Property
        /// Returns a string describing the MATLAB release associated with this MATLAB Installation.
        /// This corresponds to a line in the MATLAB Version History.
        /// </summary>
        public String MatlabRelease
        {
            get
            {
                System.Reflection.PropertyInfo propertyInfo = ObjectInterface.GetProperty("MatlabRelease");
                // String results are null rather than an exception when the value is not a string.
                return propertyInfo.GetValue(ObjectProvider, null) as String;
            }
        }

        /// <summary>
        /// Calls the Installation Service MatlabRootFullPath Property
        /// Returns a string describing the location of a MATLAB Root.
        /// </summary>
        public String MatlabRootFullPath
        {
            get
            {
                System.Reflection.PropertyInfo propertyInfo = ObjectInterface.GetProperty("MatlabRootFullPath");
                return propertyInfo.GetValue(ObjectProvider, null) as String;
            }
        }

        /// <summary>
        /// Calls the Installation Service MatlabVersionLong Property
        /// </summary>
        public String MatlabVersionLong
        {
            get
            {
                System.Reflection.PropertyInfo propertyInfo = ObjectInterface.GetProperty("MatlabVersionLong");
                return propertyInfo.GetValue(ObjectProvider, null) as String;
            }
        }
        
        /// <summary>
        /// Calls the Installation Service MatlabVersionNormal Property.
        /// </summary>
        public String MatlabVersionNormal
        {
            get
            {
                System.Reflection.PropertyInfo propertyInfo = ObjectInterface.GetProperty("MatlabVersionNormal");
                return propertyInfo.GetValue(ObjectProvider, null) as String;
            }
        }

        /// <summary>
        /// Calls the Installation Service MatlabVersionShort Property
        /// Returns MatlabVersionNormal when using Simulink 2018a or newer. Returns only major/minor otherwise.
        /// </summary>
        public String MatlabVersionShort
        {
            get
            {
                System.Reflection.PropertyInfo propertyInfo = ObjectInterface.GetProperty("MatlabVersionShort");
                return propertyInfo.GetValue(ObjectProvider, null) as String;
            }
        }

        /// <summary>
        /// Calls the Installation Service RealTimeWorkshopVersionLong Property
        /// </summary>
        public String RealTimeWorkshopVersionLong
        {
            get
            {
                System.Reflection.PropertyInfo propertyInfo = ObjectInterface.GetProperty("RealTimeWorkshopVersionLong");
                return propertyInfo.GetValue(ObjectProvider, null) as String;
            }
        }

        /// <summary>
        /// Calls the Installation Service RealTimeWorkshopVersionNormal Property
        /// </summary>
        public String RealTimeWorkshopVersionNormal
        {
            get
            {
                System.Reflection.PropertyInfo propertyInfo = ObjectInterface.GetProperty("RealTimeWorkshopVersionNormal");
                return propertyInfo.GetValue(ObjectProvider, null) as String;
            }
        }

        /// <summary>
        /// Calls the Installation Service RealTimeWorkshopVersionShort Property
        /// Returns RealTimeWorkshopVersionNormal when using Simulink 2018a or newer. Returns only major/minor otherwise.
        /// </summary>
        public String RealTimeWorkshopVersionShort
        {
            get
            {
                System.Reflection.PropertyInfo propertyInfo = ObjectInterface.GetProperty("RealTimeWorkshopVersionShort");
                return propertyInfo.GetValue(ObjectProvider, null) as String;
            }
        }

        /// <summary>
        /// Calls the Installation Service RemoveDsMatlabHook Method
        /// This method instructs a MATLAB Root location to get removed
        /// from the target MATLAB Installation Set.
        /// MATLAB/Simulink resources:
        ///     matlabroot/toolbox/tornetec/dsmatlab.mdl    
        /// </summary>
        public void RemoveDsMatlabHook()
        {
            System.Reflection.MethodInfo methodInfo = ObjectInterface.GetMethod("RemoveDsMatlabHook");
            methodInfo.Invoke(ObjectProvider, null);
        }

        /// <summary>
        /// Calls the Installation Service SimulinkVersionLong Property
        /// </summary>
        public String SimulinkVersionLong
        {
            get
            {
                System.Reflection.PropertyInfo propertyInfo = ObjectInterface.GetProperty("SimulinkVersionLong");
                return propertyInfo.GetValue(ObjectProvider, null) as String;
            }
        }

        /// <summary>
        /// Calls the Installation Service SimulinkVersionNormal Property
        /// </summary>
        public String SimulinkVersionNormal
        {
            get
            {
                System.Reflection.PropertyInfo propertyInfo = ObjectInterface.GetProperty("SimulinkVersionNormal");
                return propertyInfo.GetValue(ObjectProvider, null) as String;
            }
        }

        /// <summary>
        /// Calls the Installation Service SimulinkVersionShort Property
        /// Returns SimulinkVersionNormal when using Simulink 2018a or newer. Returns only major/minor otherwise.
        /// </summary>
        public String SimulinkVersionShort
        {
            get
            {
                System.Reflection.PropertyInfo propertyInfo = ObjectInterface.GetProperty("SimulinkVersionShort");
                return propertyInfo.GetValue(ObjectProvider, null) as String;
            }
        }

        /// <summary>
        /// Calls the Installation Service StateflowVersionLong Property
        /// </summary>
        public String StateflowVersionLong
        {
            get
            {
                System.Reflection.PropertyInfo propertyInfo = ObjectInterface.GetProperty("StateflowVersionLong");
                return propertyInfo.GetValue(ObjectProvider, null) as String;
            }
        }

        /// <summary>
        /// Calls the Installation Service StateflowVersionNormal Property
        /// </summary>
        public String StateflowVersionNormal
        {
            get
            {
                System.Reflection.PropertyInfo propertyInfo = ObjectInterface.GetProperty("StateflowVersionNormal");
                return propertyInfo.GetValue(ObjectProvider, null) as String;
            }
        }

        /// <summary>
        /// Calls the Installation Service StateflowVersionShort Property
        /// Returns StateflowVersionNormal when using Simulink 2018a or newer. Returns only major/minor otherwise.
        /// </summary>
        public String StateflowVersionShort
        {
            get
            {
                System.Reflection.PropertyInfo propertyInfo = ObjectInterface.GetProperty("StateflowVersionShort");
                return propertyInfo.GetValue(ObjectProvider, null) as String;
            }
        }

        /// <summary>
        /// Calls the Installation Service VerifyMatlabInstallation Method
        /// Returns whether the target MATLAB Root corresponds to a registered MATLAB Installation.
        /// </summary>
        public Boolean VerifyMatlabInstallation()
        {
            System.Reflection.MethodInfo methodInfo = ObjectInterface.GetMethod("VerifyMatlabInstallation");
            // The unboxing cast requires the target to return a Boolean.
            return (Boolean)methodInfo.Invoke(ObjectProvider, null);
        }
    }
    #endregion

    #region ML-InstallServiceProviderShim Helper Class
    /// <summary>
    /// Helper class to access the provider for the MATLAB/Simulink Installation Service
    /// This class is the main entry point to the MLS/IS.
    /// </summary>
    /// <permission cref="System.Security.Permissions.ReflectionPermission">
    ///     Requires permission to get information about internal members.
    /// </permission>
    /// <permission cref="System.Security.Permissions.StrongNameIdentityPermission">
    ///     Requires permission to verify strong name identity.
    /// </permission>
    internal class InstallServiceProviderShim : DelegationShim
    {
        /// <summary>
        /// Creates an instance of type InstallServiceProvider object using reflection.
        /// The InstallServiceProvider constructor doesn't require to pass an owner object reference.
        /// </summary>
        public InstallServiceProviderShim()
            : base("InstallServiceProvider", null)
        {
        }

        /// <summary>
        /// Creates an instance of type InstallServiceProvider object using reflection.
        /// This constructor allows explenit passing a reference to an owner process e.g. the Setup Bootstrapper.
        /// </summary>
        /// <param name="installServiceProvider">Instance of type InstallServiceProvider</param>
        public InstallServiceProviderShim(Object installServiceProvider)
            : base("InstallServiceProvider", null, installServiceProvider)
        {
        }

        /// <summary>
        /// Calls the Service CreateInstallService Method
        /// 
        /// This method instructs to verify whether the provided location
        /// corresponds to a valid MATLAB Installation.
        /// 
        /// This method wraps the result in an instance of type InstallServiceShim.
        /// </summary>
        public InstallServiceShim CreateInstallService(String path)
        {
            System.Reflection.MethodInfo methodInfo = ObjectInterface.GetMethod("CreateInstallService");
            // The returned object is wrapped without a null check; the shim constructor creates a
            // fresh instance if the call returns null.
            return new InstallServiceShim(methodInfo.Invoke(ObjectProvider, new object[] { path }));
        }

        /// <summary>
        /// Calls the Service CreateMatlabQuery Method
        /// 
        /// This method returns a MatlabQuery Object instance
        /// </summary>
        public MatlabQueryShim CreateMatlabQuery()
        {
            System.Reflection.MethodInfo methodInfo = ObjectInterface.GetMethod("CreateMatlabQuery");
            // A null result leads the shim constructor to create a new MatlabQuery instead.
            return new MatlabQueryShim(methodInfo.Invoke(ObjectProvider, null));
        }

        /// <summary>
        /// Calls the Service CreateMatlabIntegrationInfo Method
        /// 
        /// This method returns a MatlabIntegrationInfo Object instance.
        /// </summary>
        public MatlabIntegrationInfoShim CreateMatlabIntegrationInfo()
        {
            System.Reflection.MethodInfo methodInfo = ObjectInterface.GetMethod("CreateMatlabIntegrationInfo");
            return new MatlabIntegrationInfoShim(methodInfo.Invoke(ObjectProvider, null));
        }
    }
    #endregion

    #region MATLAB Integration Factory Helper Class
    /// <summary>
    /// Factory for instantiating MATLAB Integration API Objects.
    /// For accessing the Bootstrapper API the Assemblies must be loaded from the .NET Global Assemblies Cache (GAC).
    /// 
    /// The API can not be accessed using code reference, since the required assemblies change location whenever a
    /// new version of the API gets released.
    /// </summary>
    public class MATLABIntegrationFactory
    {
        /// <summary>
        /// Get the filelocation of the MATLAB installation service assembly
        /// either from the setup application folder or from the Windows Global Assembly Cache (GAC). 
        /// The GAC allows for keeping track of different versions. This method will always return the latest, compatible assembly filepath.
        /// </summary>
        /// <remarks>
        /// If the assembly path is needed in some other method, the best thing would be to store it in an (Setup Bootstrapper) variable.
        /// That function will return the path to the assembly file if found, and an empty string if not. If the Bootstrapper assembly
        /// cannot be found, no MATLAB/Simulink integration activities can happen.
        /// </remarks>
        /// <permission cref="System.Security.Permissions.FileIOPermission">
        ///     Requires permission to check the existance of an assebly
        /// </permission>
        /// <permission cref="System.Security.Permissions.FileIOPermission">
        ///     Requires permission to detect version information
        /// </permission>
        /// <returns>The full pathname of the latest available assembly file.</returns>
        /// <example>
        /// The following example finds the latest available version and returns its pathname:
        /// <code>
        /// string filePath = GetMlServiceAssemblyPath();
        /// if (!String.IsNullOrEmpty(filePath))
        ///     Log.Logger.Trace("Assembly \"{0}\" found", filePath);
        /// else
        ///     Log.Logger.Trace("Assembly \"{0}\" not found", filePath);
        /// </code>
        /// </example>
        public static string GetMlServiceAssemblyPath()
        {
            // An empty string is returned when the local bootstrapper file is missing; the
            // assembly cache is then not searched at all.
            string assemblyFilepath = string.Empty;
            string localVersion = "0.0.0.0";
            string gacVersion = "0.0.0.0";
            string latestVersion = "0.0.0.0";

            string filepath = Filesystem.EndWithPathSeperator(Application.StartupPath) + "CmnDsMLInstallServiceBootstrapper.dll";
            if (File.Exists(filepath))
            {
                assemblyFilepath = filepath;
                localVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(filepath).FileVersion;
                Log.Logger.Trace("\"{0}\" Version: {1}", filepath, localVersion);

                // Searches the legacy assembly cache folder under the Windows directory
                // recursively, which can be slow and can throw on inaccessible subfolders.
                string gacFolder = Environment.ExpandEnvironmentVariables("%WINDIR%\\assembly");
                string[] assembliesInGAC = Directory.GetFiles(gacFolder, "CmnDsMLInstallService.dll", SearchOption.AllDirectories);
                foreach (string gacFilepath in assembliesInGAC)
                {
                    // skip temporary copies
                    if (!gacFilepath.ToUpper().Contains("TEMP") && !gacFilepath.ToUpper().Contains("TMP"))
                    {
                        gacVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(gacFilepath).FileVersion;
                        Log.Logger.Trace("Found in GAC: \"{0}\", FileVersion: {1}", gacFilepath, gacVersion);
                        if (File.Exists(gacFilepath))
                        {
                            Log.Logger.Trace("\"{0}\" Version: {1}", gacFilepath, gacVersion);
                            if (CompareFileVersions(gacVersion, latestVersion) > 0 && CompareFileVersions(gacVersion, localVersion) >= 0)
                            {
                                latestVersion = gacVersion;
                                // The cache copy is a different file name than the local one, so
                                // the chosen path may point to either assembly.
                                assemblyFilepath = gacFilepath;
                                Log.Logger.Trace("Found newer or equal FileVersion in GAC: \"{0}\" ({1})", assemblyFilepath, gacVersion);
                            }
                        }
                    }
                }
            }

            return assemblyFilepath;
        }

        /// <summary>
        /// Compares two file version strings numerically, falling back to a string comparison
        /// if one of them is not a plain version number.
        /// </summary>
        private static int CompareFileVersions(string left, string right)
        {
            Version leftVersion;
            Version rightVersion;
            // Numeric comparison avoids "10.0" sorting below "9.0" as strings would.
            if (Version.TryParse(left, out leftVersion) && Version.TryParse(right, out rightVersion))
            {
                return leftVersion.CompareTo(rightVersion);
            }
            // Falls back to a culture-sensitive string comparison, e.g. when FileVersion holds
            // extra text or is null.
            return string.Compare(left, right);
        }
    }
    #endregion

    #region MatlabIntegrationInfo Helper Class
    /// <summary>
    /// Allows a client, e.g. the Installation Tool to utilize all capabilities of the MatlabIntegrationInfo
    /// provided via the MLServiceAssembly. All that class' methods and properties are exposed via this class.
    /// </summary>
    /// <permission cref="System.Security.Permissions.ReflectionPermission">
    ///     Requires permission to get information about internal members.
    /// </permission>
    /// <permission cref="System.Security.Permissions.StrongNameIdentityPermission">
    ///     Requires permission to verify strong name identity.
    /// </permission>
    internal class MatlabIntegrationInfoShim : DelegationShim
    {
        /// <summary>
        /// Basic constructor of that class.
        /// It can (and should) verify whether the MLServiceAssembly can be found, and only if so utilize the other methods.
        /// </summary>
        internal MatlabIntegrationInfoShim()
            : base("MatlabIntegrationInfo", "IMatlabIntegrationInfo")
        {
        }

        /// <summary>
        /// Create an object from this class, using a already existing MatlabIntegrationInfo COM object. Handing over the
        /// COM object may be feasible, if the PAD uses the MatlabIntegrationInfo implicitly and not explicitly.
        /// </summary>
        /// <param name="matlabIntegrationInfo">Object from the MatlabIntegrationInfo class.</param>
        internal MatlabIntegrationInfoShim(Object matlabIntegrationInfo)
            : base("MatlabIntegrationInfo", "IMatlabIntegrationInfo", matlabIntegrationInfo)
        {
        }

        /// <summary>
        /// Add a MATLAB installation to the registry of the local machine. Use the string [this.matlabRootDirectory] since it
        /// replaces variables (e.g. "[INSTALLFOLDER]") in a string. 
        /// This does <strong>not</strong> check whether the given root is a valid MATLAB installation directory.
        /// </summary>
        /// <param name="matlabRoot">MATLAB installation root.</param>
        public void AddMatlabInstallation(String matlabRoot)
        {
            Log.Logger.Trace("MLAddMatlabInstallation()");
            System.Reflection.MethodInfo methodInfo = ObjectInterface.GetMethod("AddMatlabInstallation");
            methodInfo.Invoke(ObjectProvider, new object[] { matlabRoot });
        }

        /// <summary>
        /// Set a MATLAB installation as a preferred one from a False back to a True.
        /// Use the strings [this.matlabRootDirectory] and [INSTALLFOLDER] since they replace variables (e.g. INSTALLFOLDER") in a string.
        /// This does <strong>not</strong> check whether the given roots are valid installation directories.
        /// </summary>
        /// <param name="installationSetRoot">Path to an installation installer tool (IT), e.g. SystemDesk, RapidPro.</param>
        /// <param name="matlabRoot">MATLAB installation root.</param>
        public void SetPreferredMatlabInstallation(String installationSetRoot, String matlabRoot)
        {
            Log.Logger.Trace("MLSetPreferredMatlabInstallation()");
            System.Reflection.MethodInfo methodInfo = ObjectInterface.GetMethod("SetPreferredMatlabInstallation");
            methodInfo.Invoke(ObjectProvider, new object[] { installationSetRoot, matlabRoot });
        }

        /// <summary>
        /// Clear the "Is integrated" property in the registry (of this MATLAB installation towards this IT).
        /// Use the strings [this.matlabRootDirectory] and [INSTALLFOLDER] since they replace variables (e.g. INSTALLFOLDER") in a string.
        /// This does <strong>not</strong> check whether the given roots are valid installation directories.
        /// </summary>
        /// <param name="installationSetRoot">Path to an installation installer tool (IT), e.g. SystemDesk, RapidPro.</param>
        /// <param name="matlabRoot">MATLAB installation root.</param>
        public void ClearIntegrated(String installationSetRoot, String matlabRoot)
        {
            Log.Logger.Trace("MLClearIntegrated()");
            System.Reflection.MethodInfo methodInfo = ObjectInterface.GetMethod("ClearIntegrated");
            methodInfo.Invoke(ObjectProvider, new object[] { installationSetRoot, matlabRoot });
        }

        /// <summary>
        /// Get list of all IT installation sets in the registry of the computer.
        /// These are the installation set's roots; NOT the MATLAB integration's root on the drive.
        /// </summary>
        /// <param name="matlabRoot">MATLAB installation root.</param>
        /// <returns>The List with the .NET Type IList&lt;string&gt;.</returns>
        public IList<String> GetAssociatedInstallationsSets(String matlabRoot)
        {
            Log.Logger.Trace("MLGetAssociatedInstallationsSets()");
            System.Reflection.MethodInfo methodInfo = ObjectInterface.GetMethod("GetAssociatedInstallationsSets");
            // The result is null if the returned list is not an IList of strings.
            return methodInfo.Invoke(ObjectProvider, new object[] { matlabRoot }) as IList<String>;
        }

        /// <summary>
        /// Get a list of all MATLAB installation roots on this computer. 
        /// There can be more than one, e.g. when there are several (32bit and 64bit) platforms.
        /// </summary>
        /// <returns>The List with the .NET Type IList&lt;string&gt;.</returns>
        public IList<String> GetMatlabInstallations(MatlabPlatformFilter platforms)
        {
            Log.Logger.Trace("MLGetMatlabInstallations()");
            System.Reflection.MethodInfo methodInfo = ObjectInterface.GetMethod("GetMatlabInstallations");
            // The filter enum is passed as is, so the target must accept this exact enum type.
            return methodInfo.Invoke(ObjectProvider, new object[] { platforms }) as IList<String>;
        }

        /// <summary>
        /// Get a list of all MATLAB installation roots that are associated to an installation set (on installation tool's root), 
        /// i.e. that are currently integrated to that IT.
        /// </summary>
        /// <param name="installationSetRoot">Path to an installation installer tool (IT), e.g. SystemDesk, RapidPro.</param>
        /// <returns>The List with the .NET Type IList&lt;string&gt;.</returns>
        public IList<String> GetAssociatedMatlabInstallations(String installationSetRoot)
        {
            Log.Logger.Trace("MLGetAssociatedMatlabInstallations()");
            System.Reflection.MethodInfo methodInfo = ObjectInterface.GetMethod("GetAssociatedMatlabInstallations");
            return methodInfo.Invoke(ObjectProvider, new object[] { installationSetRoot }) as IList<String>;
        }

        /// <summary>
        /// Call this function before accessing other methods.
        /// </summary>
        public void Initialize()
        {
            Log.Logger.Trace("MLInitialize()");
            System.Reflection.MethodInfo methodInfo = ObjectInterface.GetMethod("Initialize");
            methodInfo.Invoke(ObjectProvider, null);
        }

        /// <summary>
        /// Clear the database of all registered installation.
        /// </summary>
        public void Clear()
        {
            Log.Logger.Trace("MLClear()");
            System.Reflection.MethodInfo methodInfo = ObjectInterface.GetMethod("Clear");
            methodInfo.Invoke(ObjectProvider, null);
        }

        /// <summary>
        /// Get a list of all registered installation sets.
        /// </summary>
        /// <returns>The List with the .NET Type IList&lt;string&gt;.</returns>
        public IList<String> InstallationSets
        {
            get
            {
                System.Reflection.PropertyInfo propertyInfo = ObjectInterface.GetProperty("InstallationSets");
                return propertyInfo.GetValue(ObjectProvider, null) as IList<String>;
            }
        }

        /// <summary>
        /// Query whether the current matlabRootDirectory is integrated into the installation root.
        /// Use the strings [this.matlabRootDirectory] and [INSTALLFOLDER] since they replace variables (e.g. INSTALLFOLDER") in a string.
        /// This does <strong>not</strong> check whether the given roots are valid installation directories.
        /// </summary>
        /// <param name="installationSetRoot">Path to an installation installer tool (IT), e.g. SystemDesk, RapidPro.</param>
        /// <param name="matlabRoot">MATLAB installation root.</param>
        /// <returns>A boolean with value true, if MATLAB is integrated.</returns>
        public bool IsIntegrated(String installationSetRoot, String matlabRoot)
        {
            Log.Logger.Trace("MLIsIntegrated()");
            System.Reflection.MethodInfo methodInfo = ObjectInterface.GetMethod("IsIntegrated");
            // The unboxing cast requires the target to return a Boolean.
            return (Boolean)methodInfo.Invoke(ObjectProvider, new object[] { installationSetRoot, matlabRoot });
        }

        /// <summary>
        /// Remove this MATLAB installation root from the Registry of the computer.
        /// </summary>
        /// <param name="matlabRoot">MATLAB installation root.</param>
        public void RemoveMatlabInstallation(String matlabRoot)
        {
            Log.Logger.Trace("MLRemoveMatlabInstallation()");
            System.Reflection.MethodInfo methodInfo = ObjectInterface.GetMethod("RemoveMatlabInstallation");
            methodInfo.Invoke(ObjectProvider, new object[] { matlabRoot });
        }

        /// <summary>
        /// Finish the methods. Must be called after the transaction is finished in SystemDesk.
        /// </summary>
        public void SaveChanges()
        {
            Log.Logger.Trace("MLSaveChanges()");
            System.Reflection.MethodInfo methodInfo = ObjectInterface.GetMethod("SaveChanges");
            methodInfo.Invoke(ObjectProvider, null);
        }

        /// <summary>
        /// Set the MATLAB installation root to IT in the registry from a False to True.
        /// Use the strings [this.matlabRootDirectory] and [INSTALLFOLDER] since they replace variables (e.g. INSTALLFOLDER") in a string.
        /// This does <strong>not</strong> check whether the given roots are valid installation directories.
        /// </summary>
        /// <param name="installationSetRoot">Path to an installation installer tool (IT), e.g. SystemDesk, RapidPro.</param>
        /// <param name="matlabRoot">MATLAB installation root.</param>
        public void SetIntegrated(String installationSetRoot, String matlabRoot)
        {
            Log.Logger.Trace("MLSetIntegrated()");
            System.Reflection.MethodInfo methodInfo = ObjectInterface.GetMethod("SetIntegrated");
            methodInfo.Invoke(ObjectProvider, new object[] { installationSetRoot, matlabRoot });
        }
    }
    #endregion

    #region MatlabQuery Helper Class
    /// <summary>
    /// Allows a client, e.g. the Installation Tool to utilize all capabilities of the MatlabQuery
    /// provided via the MLServiceAssembly. All that class' methods and properties are exposed via this class.
    /// </summary>
    /// <permission cref="System.Security.Permissions.ReflectionPermission">
    ///     Requires permission to get information about internal members.
    /// </permission>
    /// <permission cref="System.Security.Permissions.StrongNameIdentityPermission">
    ///     Requires permission to verify strong name identity.
    /// </permission>
    internal class MatlabQueryShim : DelegationShim
    {
        /// <summary>
        /// Basic constructor of that class.
        /// It can (and should) verify whether the MLServiceAssembly can be found, and only if so utilize the other methods.
        /// </summary>
        internal MatlabQueryShim()
            : base("MatlabQuery", "IMatlabQuery")
        {
        }

        /// <summary>
        /// Create an object from this class, using a already existing MatlabQuery COM object. Handing over the
        /// COM object may be feasible, if the PAD uses the MatlabQuery implicitly and not explicitly.
        /// </summary>
        /// <param name="matlabQuery">Object from the MatlabQuery class.</param>
        internal MatlabQueryShim(Object matlabQuery)
            : base("MatlabQuery", "IMatlabQuery", matlabQuery)
        {
        }

        /// <summary>
        /// Calls the MatlabQuery ActiveMatlab Method and returns its string result.
        /// </summary>
        internal String ActiveMatlab()
        {
            System.Reflection.MethodInfo methodInfo = ObjectInterface.GetMethod("ActiveMatlab");
            return methodInfo.Invoke(ObjectProvider, null) as String;
        }

        /// <summary>
        /// Checks, if the versions of source and destination installation are at least on the 
        /// same release (as the 10th character of release is taken into account).
        /// </summary>
        /// <param name="sourceVersion">source MATLAB-Version (calling installation, e.g. SystemDesk)</param>
        /// <param name="destinationVersion">MATLAB version of the DSMaltabHook installation</param>
        /// <returns>True if the same versions, False otherwise</returns>
        internal Boolean AreVersionsEqual(String sourceVersion, String destinationVersion)
        {
            System.Reflection.MethodInfo methodInfo = ObjectInterface.GetMethod("AreVersionsEqual");
            return (Boolean)methodInfo.Invoke(ObjectProvider, new object[] { sourceVersion, destinationVersion });
        }

        /// <summary>
        /// Check whether the MATLAB installation is associated to a torneTec installation and get MATLAB root from that installation.
        /// </summary>
        /// <param name="tornetecRoot">torneTec installation root.</param>
        /// <param name="matlabRoot">Out: matlabRoot directory.</param>
        /// <returns>True, if the MATLAB installation is associated to given torneTec installation.</returns>
        internal Boolean GetMatlabInstallationForClassicTornetecInstallation(String tornetecRoot, out String matlabRoot)
        {
            // Marks the second parameter as by-reference so the out overload is selected.
            System.Reflection.ParameterModifier[] mods = new System.Reflection.ParameterModifier[1];
            mods[0] = new System.Reflection.ParameterModifier(2);
            mods[0][0] = false;
            mods[0][1] = true;

            System.Type[] types = new System.Type[2];
            types.SetValue(System.Type.GetType("System.String"), 0);
            // "System.String&" is the by-reference string type matching an out string parameter.
            types.SetValue(System.Type.GetType("System.String&"), 1);

            System.Reflection.MethodInfo methodInfo = ObjectInterface.GetMethod("GetMatlabInstallationForClassicTornetecInstallation", types, mods);

            // Invoke writes the out value back into this array, so it must be read from the same
            // array afterwards.
            object[] parameters = new object[2];
            parameters.SetValue(tornetecRoot, 0);

            Boolean bRetVal = (Boolean)methodInfo.Invoke(ObjectProvider, parameters);
            // A missing or non-string out value yields null.
            matlabRoot = parameters[1] as String;
            return bRetVal;

        }

        /// <summary>
        /// Returns if the source revision is greater than the destination revision.
        /// </summary>
        /// <param name="sourceVersion">source MATLAB-Version (calling installation, e.g. SystemDesk)</param>
        /// <param name="destinationVersion">MATLAB version of the DSMaltabHook installation</param>
        /// <returns>True if the source-version is greater than the destination-version; false otherwise</returns>
        internal Boolean IsSourceVersionGreaterDestinationVersion(String sourceVersion, String destinationVersion)
        {
            System.Reflection.MethodInfo methodInfo = ObjectInterface.GetMethod("IsSourceVersionGreaterDestinationVersion");
            return (Boolean)methodInfo.Invoke(ObjectProvider, new object[] { sourceVersion, destinationVersion });

        }

        /// <summary>
        /// Get all available (i.e. installed) MATLAB installations of this machine.
        /// </summary>
        internal IList<String> GetLocalMatlabInstallations(MatlabPlatformFilter platformFilter)
        {            
            System.Reflection.MethodInfo methodInfo = ObjectInterface.GetMethod("GetLocalMatlabInstallations");
            // The enum is passed as is, so the target must accept this exact enum type.
            return methodInfo.Invoke(ObjectProvider, new object[] { platformFilter }) as IList<String>;
        }
    }
    #endregion

}
