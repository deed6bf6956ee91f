// Replacement of the DevExpress controls (commercial, not served here): the items of a radio group.
using System;
using System.Collections.ObjectModel;

namespace DevExpress.XtraEditors.Controls
{
    /// <summary>
    /// The items of a radio group, in display order; the group shows a radio button per item.
    /// </summary>
    public class RadioGroupItemCollection : Collection<RadioGroupItem>
    {
        /// <summary>
        /// Raised after an item was added, replaced or removed, or the collection was cleared.
        /// </summary>
        internal event EventHandler Changed;

        protected override void InsertItem(int index, RadioGroupItem item)
        {
            base.InsertItem(index, item);
            OnChanged();
        }

        protected override void SetItem(int index, RadioGroupItem item)
        {
            base.SetItem(index, item);
            OnChanged();
        }

        protected override void RemoveItem(int index)
        {
            base.RemoveItem(index);
            OnChanged();
        }

        protected override void ClearItems()
        {
            base.ClearItems();
            OnChanged();
        }

        private void OnChanged()
        {
            if (null != Changed)
            {
                Changed(this, EventArgs.Empty);
            }
        }
    }
}
