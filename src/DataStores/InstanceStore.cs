/*
 * Keeps one process-wide list of installed instances as ArpMainEntry items, shared through a
 * static property; objects of the class hold no state.
 */
using System.Collections.Generic;

using torneTec.SetupGen.Helpers.Arp;

namespace torneTec.SetupGen.Bootstrapper.DataStores
{
    internal class InstanceStore
    {
        #region Installed instances class functions

        /// <summary>
        /// A static list containing all installed instances of this torneTec product.
        /// </summary>
        public static List<ArpMainEntry> InstalledInstances
        {
            get
            {
                return InstanceStore.m_installedInstances;
            }
            set
            {
                // Assigning a different list clears the old one first, so any caller still holding
                // the previous reference sees it emptied; reassigning the same list keeps its
                // contents.
                if (!object.ReferenceEquals(InstanceStore.m_installedInstances, value))
                    InstanceStore.m_installedInstances.Clear();
                InstanceStore.m_installedInstances = value;
            }

        }

        public InstanceStore()
        {
        }

        private static List<ArpMainEntry> m_installedInstances = new List<ArpMainEntry>();
        #endregion
    }
}
