namespace torneTec.SetupGen.Bootstrapper.InternalBSFunctions
{
    /// <summary>
    /// Configures the XIL API implementation of the installation.
    /// </summary>
    public class XILAPI
    {
        /// <summary>
        /// Fills the installed implementation manifest: every property reference such as
        /// [DSTARGETDIR] in its attributes and texts gets the property's value, so that the
        /// manifest names the installed assemblies.
        /// </summary>
        /// <param name="file">The implementation manifest (XML).</param>
        public void ConfigureImplementationManifest(string file)
        {
            ProductConfiguration.ExpandPropertiesInXmlFile(file);
        }
    }
}
