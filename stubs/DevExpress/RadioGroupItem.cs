// Replacement of the DevExpress controls (commercial, not served here): one item of a radio group.
namespace DevExpress.XtraEditors.Controls
{
    /// <summary>
    /// One choice of a <see cref="DevExpress.XtraEditors.RadioGroup"/>: a value, the text shown and
    /// whether the user may choose it.
    /// </summary>
    public class RadioGroupItem
    {
        private readonly object m_Value;
        private readonly string m_Description;
        private readonly bool m_Enabled;

        public RadioGroupItem(object value, string description, bool enabled)
        {
            m_Value = value;
            m_Description = description;
            m_Enabled = enabled;
        }

        /// <summary>
        /// The value the item stands for.
        /// </summary>
        public object Value
        {
            get { return m_Value; }
        }

        /// <summary>
        /// The text of the radio button.
        /// </summary>
        public string Description
        {
            get { return m_Description; }
        }

        /// <summary>
        /// False when the radio button is shown but cannot be chosen by the user.
        /// </summary>
        public bool Enabled
        {
            get { return m_Enabled; }
        }
    }
}
