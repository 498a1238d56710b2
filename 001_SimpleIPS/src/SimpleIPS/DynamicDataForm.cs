/*
 * Lets the user type dynamic data as text and hands it back as bytes ending in byte 12. The caller
 * fills it with SetData and the option properties before showing it, and reads GetData and
 * NextNumber after Ok closes it. The advanced option properties only mirror the checkboxes and the
 * group's enabled state.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

namespace SimpleIPS
{
    public partial class DynamicDataForm : Form
    {
        public bool UseAdvancedOptions { get { return groupBox1.Enabled; } set { groupBox1.Enabled = value; } }
        public bool UseAutoIncrement { get { return cbAutoIncrement.Checked; } set { cbAutoIncrement.Checked = value; } }
        public int NextNumber { get; set; }
        public bool AutoGenerate { get { return cbAutoGenerate.Checked; } set { cbAutoGenerate.Checked = value; } }
        public bool StxEtxWrap { get { return cbStxEtxWrap.Checked; } set { cbStxEtxWrap.Checked = value; } }

        private List<byte> BinData = new List<byte>();

        public DynamicDataForm()
        {
            InitializeComponent();
        }

        private void DynamicDataForm_Load(object sender, EventArgs e)
        {
            if (UseAutoIncrement)
                this.spinStartValue.Value = NextNumber;
            // Called directly because CheckedChanged fires only on a change. If the checkbox was
            // never set, the label and spinner would stay enabled while it is unchecked.
            cbAutoIncrement_CheckedChanged(this, EventArgs.Empty);  // make sure the state is correct
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // Empty text gives an empty array with no terminator. Otherwise one byte 12 is
            // appended unless the text already ends in it, so "AB" becomes 65, 66, 12.
            BinData = new List<byte>(System.Text.Encoding.Default.GetBytes(this.textBox1.Text));
            if (BinData.Count > 0 && BinData[BinData.Count - 1] != 12)
            {
                BinData.Add(12);
            }
            NextNumber = (int)this.spinStartValue.Value;
            Close();
        }

        internal void SetData(byte[] bytes)
        {
            // Strips one trailing byte 12 for display, and until Ok is clicked GetData returns
            // these stripped bytes.
            BinData.Clear();
            if (bytes != null && bytes.Length > 0)
            {
                BinData = new List<byte>(bytes);
                if (BinData[BinData.Count - 1] == 12)
                    BinData.RemoveAt(BinData.Count - 1);
            }
            this.textBox1.Text = System.Text.Encoding.Default.GetString(BinData.ToArray());
        }

        internal byte[] GetData()
        {
            return BinData.ToArray();
        }

        private void cbAutoIncrement_CheckedChanged(object sender, EventArgs e)
        {
            label1.Enabled = cbAutoIncrement.Checked;
            spinStartValue.Enabled = cbAutoIncrement.Checked;
        }

    }
}
