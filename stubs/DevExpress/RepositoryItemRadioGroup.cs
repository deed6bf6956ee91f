// Replacement of the DevExpress controls (commercial, not served here): the settings of a radio group.
using DevExpress.XtraEditors.Controls;

namespace DevExpress.XtraEditors.Repository
{
    /// <summary>
    /// The settings of a <see cref="DevExpress.XtraEditors.RadioGroup"/>: its items.
    /// </summary>
    public class RepositoryItemRadioGroup
    {
        private readonly RadioGroupItemCollection m_Items = new RadioGroupItemCollection();

        /// <summary>
        /// The items of the group, one radio button each.
        /// </summary>
        public RadioGroupItemCollection Items
        {
            get { return m_Items; }
        }
    }
}
