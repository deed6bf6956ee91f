using System;
using System.Collections.Generic;
using torneTec.SetupGen.PackageDB;

namespace torneTec.SetupGen.Bootstrapper.DataStores.Interfaces
{
    /// <summary>
    /// The features of the product, one per package of the package tree, with their selection state.
    /// </summary>
    public interface IFeatureStore
    {
        /// <summary>
        /// The package tree the features were built from.
        /// </summary>
        PackageTree PackageTree { get; }

        /// <summary>
        /// All features, top-level or child.
        /// </summary>
        ICollection<Feature> Features { get; }

        /// <summary>
        /// The features of the root packages, in tree order.
        /// </summary>
        ICollection<Feature> TopLevelFeatures { get; }

        /// <summary>
        /// The package GUIDs of the features to be installed.
        /// </summary>
        ICollection<Guid> SelectedPackageGuids { get; }

        /// <summary>
        /// The feature of a package GUID or package name, or null.
        /// </summary>
        Feature GetFeature(string featureId);

        /// <summary>
        /// The to-be-installed state of every feature as a string for TreeStateFromString.
        /// </summary>
        string TreeStateToString();

        /// <summary>
        /// Sets the to-be-installed state of the features from a string of TreeStateToString.
        /// </summary>
        bool TreeStateFromString(string treeStateInfo);

        /// <summary>
        /// Marks every feature as not to be installed.
        /// </summary>
        void resetToBeInstalled();

        /// <summary>
        /// Sets the new selection state of every feature to its old installation state.
        /// </summary>
        void syncNewSelectionStateWithOldState();

        /// <summary>
        /// Sets the new selection state of every feature to not installed.
        /// </summary>
        void changeNewSelectionStateToUninstall();

        /// <summary>
        /// Sets the new selection state of every feature to its to-be-installed state.
        /// </summary>
        void setNewSelectionState();
    }
}
