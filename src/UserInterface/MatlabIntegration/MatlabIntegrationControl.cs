/*
 * Shows a grid of MATLAB installations that the user can tick for integration, add by folder or
 * remove. The grid's designer columns are bound in Load through bs to the matlabInts collection.
 * InitializeMatlabIntegrationControl fills that collection, and later grid events and button
 * clicks read and change it by row index. Adding a folder runs a chain of checks (install,
 * duplicate, bitness, version) and loops back to the folder dialog until the user picks a valid
 * folder or cancels. SortableSearchableList adds property-based search and sorting to BindingList,
 * so a bound grid can sort items by a column's property.
 */
using torneTec.SetupGen.Bootstrapper.DataStores;
using torneTec.SetupGen.Helpers.Logging;
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Action = System.Action;

namespace torneTec.SetupGen.Bootstrapper.UserInterface.MatlabIntegration
{
    public partial class MatlabIntegrationControl : UserControl
    {
        public MatlabIntegrationControl()
        {
            InitializeComponent();

            Load += MatlabIntegrationControl_Load;
        }

        /// <summary>
        /// Columns are wired to MatlabIntegrationData properties by name, and AutoGenerateColumns
        /// is turned off before binding so the grid does not add an extra column for each public
        /// property such as Matlab64Bit or IsLocal.
        /// </summary>
        private void MatlabIntegrationControl_Load(object sender, EventArgs e)
        {
            Selected.DataPropertyName = "Select";
            MLRelease.DataPropertyName = "MlRelease";
            MatlabVersion.DataPropertyName = "MlVersion";
            RootDir.DataPropertyName = "MatlabRoot";
            dataGridMatlabInstallations.AutoGenerateColumns = false;
            dataGridMatlabInstallations.AllowUserToResizeRows = false;
            dataGridMatlabInstallations.AllowUserToAddRows = false;
            dataGridMatlabInstallations.AllowUserToDeleteRows = false;
            dataGridMatlabInstallations.AllowUserToOrderColumns = false;

            bs.DataSource = matlabInts;
            dataGridMatlabInstallations.DataSource = bs;
            // Sorting only after DataSource is set lets the sort act on the bound list rather than
            // on an empty grid.
            dataGridMatlabInstallations.Sort(MLRelease, ListSortDirection.Descending);
            dataGridMatlabInstallations.ShowCellToolTips = true;

            // CellContentClick is attached here rather than in the designer, so check box clicks
            // are handled only once the grid is bound.
            dataGridMatlabInstallations.CellContentClick += dataGridMatlabInstallations_CellContentClick;
        }

        /// <summary>
        /// Passes every argument unchanged to matlabInts, which holds the supported-version rules
        /// used later by the add and check box handlers.
        /// </summary>
        internal void InitializeMatlabIntegrationControl(MATLABIntegrationHelper.MatlabIntegrationInfoShim matlabIntegrationInfo, string currentInstallationSet, 
            System.Collections.Generic.IEnumerable<MATLABVersion> supportedMatlabVersions, string leastSupportedMatlabVersion32, string leastSupportedMatlabVersion64,
            bool ml64Bit, bool initiallyAllIntegrationsChecked)
        {
            matlabInts.InitializeMatlabIntegrationInfoShim(matlabIntegrationInfo, currentInstallationSet, supportedMatlabVersions, leastSupportedMatlabVersion32, leastSupportedMatlabVersion64, ml64Bit, initiallyAllIntegrationsChecked);
        }

        /// <summary>
        /// A single instance serves as both the grid's data and the public MatlabIntegrationData
        /// property, so callers see the user's ticks and added entries directly.
        /// </summary>
        private MatlabIntegrationsData matlabInts = new MatlabIntegrationsData();
        public MatlabIntegrationsData MatlabIntegrationData { get { return matlabInts; } }
        private BindingSource bs = new BindingSource();

        /// <summary>
        /// Repeats the folder dialog until the user picks an acceptable folder (the entry is added
        /// and the method returns), cancels the folder dialog, or presses Cancel on the error box;
        /// pressing OK on the error box opens the folder dialog again.
        /// </summary>
        private void buttonAddNewMatlabInstallation_Click(object sender, EventArgs e)
        {
            MATLABIntegrationHelper.InstallServiceProviderShim installServiceProvider = new MATLABIntegrationHelper.InstallServiceProviderShim();
            FolderBrowserDialog dialog = new FolderBrowserDialog();
            dialog.ShowNewFolderButton = false;

            bool selectPath = true;
            while (selectPath)
            {
                DialogResult dr = dialog.ShowDialog();

                if (dr != DialogResult.OK)
                    break;

                // The service built for the chosen path supplies the install check, IsNative64Bit
                // and MatlabVersionShort used by every later check.
                MATLABIntegrationHelper.InstallServiceShim installService = installServiceProvider.CreateInstallService(dialog.SelectedPath);
                string usedTitle = UserInterfaceResource.SelectedPathNoMatlabInstErrTitle;
                string usedMessage = UserInterfaceResource.SelectedPathNoMatlabInstErrMsg;
                bool matlabAddable = true;

                //Check if the selected path is a MATLAB installation
                matlabAddable = installService.VerifyMatlabInstallation();

                if (matlabAddable)
                {
                    //Check if the MATLAB installation is already listed
                    foreach (MatlabIntegrationData item in matlabInts)
                    {
                        // Roots are compared ignoring case, so a folder that differs from a listed
                        // root only in letter case counts as a duplicate.
                        if (String.Compare(item.MatlabRoot, dialog.SelectedPath, true) == 0)
                        {
                            usedTitle = UserInterfaceResource.SelectedPathNoMatlabInstErrTitle;
                            usedMessage = UserInterfaceResource.SelectedPathIsAlreadyInListErrMsg;
                            matlabAddable = false;
                            break;
                        }
                    }
                }

                if (matlabAddable)
                {
                    //Check 32 / 64 bit
                    string matlabBitSize = Globals.Properties.GetProperty("MATLABBitSize");
                    // A null, empty or "32" setting means a 32-bit setup, which rejects native
                    // 64-bit MATLAB; "64" rejects non-native-64-bit MATLAB; any other value skips
                    // the bitness check.
                    if (String.IsNullOrEmpty(matlabBitSize) || matlabBitSize.Equals("32"))
                    {
                        //Setup is configured to work with 32 bit
                        if (installService.IsNative64Bit)
                        {
                            //64 bit MATLAB can not be used in a 32 bit setup
                            usedTitle = UserInterfaceResource.MatlabVersionIsNotSupportedTitle;
                            usedMessage = UserInterfaceResource.MatlabVersion64bitNotSupported;
                            matlabAddable = false;
                        }
                    }
                    else if (matlabBitSize.Equals("64") && !installService.IsNative64Bit)
                    {
                        //Setup is configured to work with 64 bit, but the MATLAB installation is "old" school 32 bit
                        usedTitle = UserInterfaceResource.MatlabVersionIsNotSupportedTitle;
                        usedMessage = UserInterfaceResource.MatlabVersion32bitNotSupported;
                        matlabAddable = false;
                    }
                }

                if (matlabAddable)
                {
                    //Check if the version is supported
                    matlabAddable = matlabInts.IsSupportedMatlabVersion(new MATLABVersion(installService.MatlabVersionShort, installService.IsNative64Bit));
                    if (!matlabAddable)
                    {
                        // A version that is not fully supported can still be added if it is
                        // unofficially supported and the user accepts the warning; choosing Cancel
                        // there leads to the error box with the select-again message.
                        if (matlabInts.IsMatlabVersionInofficiallySupported(new MATLABVersion(installService.MatlabVersionShort, installService.IsNative64Bit)))
                        {
                            if (DialogResult.OK == MessageBox.Show(UserInterfaceResource.MatlabVersionIsNotDirectSupportedWarningMsg, UserInterfaceResource.MatlabVersionIsNotSupportedTitle, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning))
                            {
                                matlabAddable = true;
                            }
                            else
                            {
                                usedMessage = UserInterfaceResource.MatlabVersionIsNotDirectSupportedSelectAgainErrMsg;
                            }
                        }
                        else
                        {
                            usedTitle = UserInterfaceResource.MatlabVersionIsNotSupportedTitle;
                            usedMessage = UserInterfaceResource.MatlabVersionIsTooOldErrMsg;
                            matlabAddable = false;
                        }
                    }
                }

                if (matlabAddable)
                {
                    // User picked a valid installation => add it to the list
                    matlabInts.AddNewMatlabInstallation(dialog.SelectedPath, installService.IsNative64Bit);
                    return;
                }
                else
                {
                    var dialogResult = MessageBox.Show(usedMessage, usedTitle, MessageBoxButtons.OKCancel, MessageBoxIcon.Error);
                    if (dialogResult == DialogResult.Cancel)
                    {
                        selectPath = false;
                    }
                }
            }
        }

        public override string ToString()
        {
            return matlabInts.ToString();
        }

        public void SetGuiDescriptions(string connectTo, string matlabRelease, string matlabVersion, string matlabRootDir, string removeMatlabInstallation, string buttonAddInstallation)
        {
            Selected.HeaderText = connectTo;
            MLRelease.HeaderText = matlabRelease;
            MatlabVersion.HeaderText = matlabVersion;
            RootDir.HeaderText = matlabRootDir;
            buttonAddNewMatlabInstallation.Text = buttonAddInstallation;
        }

        /// <summary>
        /// The grid row index is used directly as the index into matlabInts, which relies on the
        /// grid rows and the list sharing one order; local entries are never removed.
        /// </summary>
        private void buttonRemoveNewMatlabInstallation_Click(object sender, EventArgs e)
        {
            if (dataGridMatlabInstallations.SelectedRows != null && dataGridMatlabInstallations.SelectedRows.Count > 0)
            {
                int index = dataGridMatlabInstallations.SelectedRows[0].Index;
                if (!matlabInts[index].IsLocal)
                {
                    matlabInts.RemoveMatlabInstallation(index);
                }
            }
        }

        /// <summary>
        /// Enables Remove only for non-local rows; when no row is selected the button keeps its
        /// previous state.
        /// </summary>
        private void dataGridMatlabInstallations_SelectionChanged(object sender, EventArgs e)
        {
            if (dataGridMatlabInstallations.SelectedRows != null && dataGridMatlabInstallations.SelectedRows.Count > 0)
            {
                int index = dataGridMatlabInstallations.SelectedRows[0].Index;

                buttonRemoveNewMatlabInstallation.Enabled = !matlabInts[index].IsLocal;
            }
        }

        private void dataGridMatlabInstallations_CellContentClick(object sender, DataGridViewCellEventArgs e)
        {
            // Column 0 is the Selected check box column, and RowIndex -1 is the header row, so
            // only clicks on a row's check box toggle the entry.
            if ((e.ColumnIndex == 0) && (e.RowIndex >= 0))
            {
                // Clearing the tick is always allowed. Setting it runs checks that may turn it
                // back to false: a version containing "?" is refused without a message, a version
                // that is not even unofficially supported shows an error, and an unofficially
                // supported one asks Yes/No.
                bool value = !matlabInts[e.RowIndex].Select;
                if (value)
                {
                    string matlabVersion = matlabInts[e.RowIndex].MlVersion;
                    var matlab64Bit = matlabInts[e.RowIndex].Matlab64Bit;
                    if (!matlabVersion.Contains("?"))
                    {
                        if (!MatlabIntegrationData.IsMatlabVersionInofficiallySupported(new MATLABVersion(matlabVersion, matlab64Bit)))
                        {
                            string title = UserInterfaceResource.MatlabVersionIsNotSupportedTitle;
                            string message = UserInterfaceResource.MatlabVersionIsTooOldErrMsg;
                            MessageBox.Show(message, title, MessageBoxButtons.OKCancel, MessageBoxIcon.Error);
                            value = false;
                        }
                        else if (!MatlabIntegrationData.IsSupportedMatlabVersion(new MATLABVersion(matlabVersion, matlab64Bit)))
                        {
                            string title = UserInterfaceResource.MatlabVersionIsNotSupportedTitle;
                            string message = UserInterfaceResource.MatlabVersionIsNotDirectSupportedActivateWarningMsg;
                            if (DialogResult.No == MessageBox.Show(message, title, MessageBoxButtons.YesNo, MessageBoxIcon.Warning))
                            {
                                value = false;
                            }
                        }
                    }
                    else
                    {
                        value = false;
                    }
                }

                // Setting Select also records or clears the integration on the row's info object,
                // so this single assignment both updates the row and commits the choice.
                matlabInts[e.RowIndex].Select = value;

                // The rebind is queued with BeginInvoke so it runs after this click handler
                // returns, so the grid is not reset while it is still handling its own cell event.
                Action updateEntries = () => { matlabInts.ResetBindings(); };
                BeginInvoke(updateEntries);
            }
        }

        /// <summary>
        /// Whatever header is clicked, the grid is sorted again by release in descending order, so
        /// the list keeps one fixed order.
        /// </summary>
        private void dataGridMatlabInstallations_ColumnHeaderMouseClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            dataGridMatlabInstallations.Sort(MLRelease, ListSortDirection.Descending); 
        }
    }

    /// <summary>
    /// Sorting and searching match items by the value of a named public property of T, read by
    /// reflection.
    /// </summary>
    public class SortableSearchableList<T> : BindingList<T>
    {
        bool isSortedValue;
        ListSortDirection sortDirectionValue;
        PropertyDescriptor sortPropertyValue;

        protected override bool SupportsSortingCore
        {
            get { return true; }
        }

        protected override bool IsSortedCore
        {
            get { return isSortedValue; }
        }

        /// <summary>
        /// Returns the index of the first item whose property value Equals key, or -1 when key is
        /// null or no item matches.
        /// </summary>
        protected override int FindCore(PropertyDescriptor prop, object key)
        {
            var pi = typeof(T).GetProperty(prop.Name);
            if (key != null)
            {
                for (int i = 0; i < Count; i++)
                {
                    T item = Items[i];
                    if (pi.GetValue(item, null).Equals(key))
                    {
                        return i;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// The property name is looked up ignoring case; an unknown name gives -1 without
        /// searching.
        /// </summary>
        public int Find(string property, object key)
        {
            // Get the properties for the object
            PropertyDescriptorCollection properties = TypeDescriptor.GetProperties(
                typeof(T));

            // Find the property descriptor for the property (case insensitive)
            PropertyDescriptor prop = properties.Find(property, true);

            // Check to see if we have a valid property descriptor
            if (prop == null)
            {
                return -1;
            }
            return FindCore(prop, key);
        }

        /// <summary>
        /// Property values are sorted on their own, and then items are swapped into place one
        /// position at a time. Example with values B, C, A: sorted A, B, C; at x=0 A is found at 2
        /// and swapped, giving A, C, B; at x=1 B is found at 2 and swapped, giving A, B, C; at x=2
        /// C is already in place.
        /// </summary>
        protected override void ApplySortCore(PropertyDescriptor prop,
            ListSortDirection direction)
        {
            System.Collections.ArrayList values = new System.Collections.ArrayList();
            if (prop.PropertyType.GetInterface("IComparable") != null)
            {
                sortPropertyValue = prop;
                sortDirectionValue = direction;
                System.Collections.ArrayList originalList
                   = new System.Collections.ArrayList(Count);

                //Assemble the un-sorted list, and sort it
                foreach (T o in Items)
                {
                    object value = o;
                    values.Add(prop.GetValue(value));
                    originalList.Add(value);
                }
                values.Sort();

                // Descending order is produced by reversing the ascending result, so both
                // directions use the same comparisons.
                if (direction == ListSortDirection.Descending)
                {
                    values.Reverse();
                }
                for (int x = 0; x < Count; x++)
                {
                    int valueIndex = Find(prop.Name, values[x]);
                    if (valueIndex != x)
                    {
                        T temp = this[x];
                        this[x] = this[valueIndex];
                        this[valueIndex] = temp;
                    }
                }
                isSortedValue = true;
                // One Reset notification at the end tells bound controls to reload the whole list
                // after the swaps.
                OnListChanged(new ListChangedEventArgs(ListChangedType.Reset, -1));
            }
            else
            {
                // Properties whose type does not implement IComparable are not sorted: the list
                // keeps its order and IsSortedCore stays unchanged.
                Log.Logger.Trace("Cannot sort by " + prop.Name);
            }
        }
    }
}
