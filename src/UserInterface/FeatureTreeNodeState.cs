namespace torneTec.SetupGen.Bootstrapper.UserInterface
{
    /// <summary>
    /// Display state of a node in the feature tree. The numeric values are the indexes of the
    /// state images of the feature tree dialog, in this order.
    /// </summary>
    public enum FeatureTreeNodeState
    {
        /// <summary>Not selected; the user can select it.</summary>
        Unselected,
        /// <summary>Not selected; not licensed or not clickable.</summary>
        UnselectedForbiddenOrNotAlterable,
        /// <summary>Selected together with all of its children.</summary>
        SelectedAllChildrenSelected,
        /// <summary>Selected, but not all of its children are.</summary>
        SelectedNotAllChildrenSelected,
        /// <summary>Selected by force (not clickable) together with all of its children.</summary>
        SelectedForcedOrNotAlterableAllChildrenSelected,
        /// <summary>Selected by force (not clickable), but not all of its children are.</summary>
        SelectedForcedOrNotAlterableNotAllChildrenSelected
    }
}
