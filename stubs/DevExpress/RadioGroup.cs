// Replacement of the DevExpress controls (commercial, not served here): a radio group over WinForms radio buttons.
using System;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
    /// <summary>
    /// A control that shows the items of <see cref="Properties"/> as radio buttons, one below the
    /// other (scrolling when they do not fit), of which at most one is selected.
    /// </summary>
    public class RadioGroup : Control
    {
        private readonly RepositoryItemRadioGroup m_Properties = new RepositoryItemRadioGroup();
        private readonly FlowLayoutPanel m_Panel = new FlowLayoutPanel();
        private int m_SelectedIndex = -1;

        public RadioGroup()
        {
            m_Panel.Dock = DockStyle.Fill;
            m_Panel.FlowDirection = FlowDirection.TopDown;
            m_Panel.WrapContents = false;
            m_Panel.AutoScroll = true;
            Controls.Add(m_Panel);

            m_Properties.Items.Changed += new EventHandler(Items_Changed);
        }

        /// <summary>
        /// The settings of the group, with its items.
        /// </summary>
        public RepositoryItemRadioGroup Properties
        {
            get { return m_Properties; }
        }

        /// <summary>
        /// The index of the selected item, -1 when none is selected. Setting it selects the item
        /// even when the item is disabled.
        /// </summary>
        public int SelectedIndex
        {
            get { return m_SelectedIndex; }
            set
            {
                m_SelectedIndex = value;
                ShowSelection();
            }
        }

        private void Items_Changed(object sender, EventArgs e)
        {
            RadioGroupItemCollection items = m_Properties.Items;
            if (m_SelectedIndex >= items.Count)
            {
                m_SelectedIndex = -1;
            }

            m_Panel.SuspendLayout();
            Control[] oldButtons = new Control[m_Panel.Controls.Count];
            m_Panel.Controls.CopyTo(oldButtons, 0);
            m_Panel.Controls.Clear();
            foreach (Control button in oldButtons)
            {
                button.Dispose();
            }
            for (int index = 0; index < items.Count; index++)
            {
                RadioButton button = new RadioButton();
                button.AutoSize = true;
                button.Text = items[index].Description;
                button.Enabled = items[index].Enabled;
                button.CheckedChanged += new EventHandler(Button_CheckedChanged);
                m_Panel.Controls.Add(button);
            }
            m_Panel.ResumeLayout();

            ShowSelection();
        }

        private void Button_CheckedChanged(object sender, EventArgs e)
        {
            RadioButton button = (RadioButton)sender;
            if (button.Checked)
            {
                m_SelectedIndex = m_Panel.Controls.IndexOf(button);
            }
        }

        /// <summary>
        /// Checks the button of the selected item and no other.
        /// </summary>
        private void ShowSelection()
        {
            for (int index = 0; index < m_Panel.Controls.Count; index++)
            {
                ((RadioButton)m_Panel.Controls[index]).Checked = (index == m_SelectedIndex);
            }
        }
    }
}
