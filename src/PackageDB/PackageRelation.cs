namespace torneTec.SetupGen.PackageDB
{
    /// <summary>
    /// The link from a package to one of its child packages; the child is required or optional
    /// with its parent.
    /// </summary>
    public class PackageRelation
    {
        #region Private data
        private readonly Package m_DestinationPackage;
        private readonly bool m_IsRequired;
        private readonly bool m_IsOptional;
        #endregion

        #region Public data
        /// <summary>
        /// The child package.
        /// </summary>
        public Package DestinationPackage
        {
            get { return m_DestinationPackage; }
        }

        /// <summary>
        /// True when the child is installed with its parent.
        /// </summary>
        public bool IsRequired
        {
            get { return m_IsRequired; }
        }

        /// <summary>
        /// True when the child may be selected with its parent.
        /// </summary>
        public bool IsOptional
        {
            get { return m_IsOptional; }
        }
        #endregion

        internal PackageRelation(Package destinationPackage, bool isRequired, bool isOptional)
        {
            m_DestinationPackage = destinationPackage;
            m_IsRequired = isRequired;
            m_IsOptional = isOptional;
        }
    }
}
