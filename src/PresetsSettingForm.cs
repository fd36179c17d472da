/*
 * Gives the user one editable row per gain/offset preset slot, built in code because the row count
 * comes from Common.presetKeywordList, while the designer supplies only the header labels and the
 * buttons. The constructor copies each slot from Common into a keyword box and two NumericUpDowns.
 * The gain and offset columns are only enabled for the camera's capabilities and ranges. The OK
 * button's click handler copies the boxes back into Common before the dialog closes with OK.
 * Cancel closes without touching Common.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace ASCOM.TalteVia
{
    [ComVisible(false)]					// Form not registered for COM!
    public partial class PresetsSettingForm : Form
    {
        /// <summary>
        /// Parallel arrays: index i in each is preset slot i in Common.
        /// </summary>
        private TextBox[] keywordBoxes;
        private NumericUpDown[] gainBoxes;
        private NumericUpDown[] offsetBoxes;

        public PresetsSettingForm()
        {
            InitializeComponent();

            // One row for each preset slot: keyword, gain and offset, filled from Common. The
            // gain and offset boxes are only shown when the camera has that control.
            int rows = Common.presetKeywordList.Length;
            // Sized from the keyword list; Common's gain and offset arrays are read with the same
            // index, so they need at least this many entries.
            keywordBoxes = new TextBox[rows];
            gainBoxes = new NumericUpDown[rows];
            offsetBoxes = new NumericUpDown[rows];
            for (int i = 0; i < rows; i++)
            {
                // Rows start 30 px down, below the header labels at 9, and sit 31 px apart; with
                // six slots the last row is at 30 + 5 × 31 = 185, above the buttons at 226.
                int y = 30 + i * 31;

                keywordBoxes[i] = new TextBox();
                keywordBoxes[i].Name = "textBox_keyword" + i;
                keywordBoxes[i].Location = new System.Drawing.Point(12, y);
                keywordBoxes[i].Size = new System.Drawing.Size(130, 21);
                keywordBoxes[i].Text = Common.presetKeywordList[i];
                Controls.Add(keywordBoxes[i]);

                gainBoxes[i] = new NumericUpDown();
                gainBoxes[i].Name = "numericUpDown_gain" + i;
                gainBoxes[i].Location = new System.Drawing.Point(150, y);
                gainBoxes[i].Size = new System.Drawing.Size(80, 21);
                // A hidden box is still created and added, so the arrays keep one entry per slot;
                // it keeps the NumericUpDown default range and value.
                gainBoxes[i].Visible = Common.canSetGain;
                if (Common.canSetGain)
                {
                    // NumericUpDown throws if Value is outside Minimum..Maximum, so the range is
                    // set before the value.
                    gainBoxes[i].Minimum = Convert.ToDecimal(Common.gainmin);
                    gainBoxes[i].Maximum = Convert.ToDecimal(Common.gainmax);
                    // A gainstep of 0 makes the arrows change nothing.
                    gainBoxes[i].Increment = Convert.ToDecimal(Common.gainstep);
                    // Throws ArgumentOutOfRangeException when a stored preset lies outside
                    // gainmin..gainmax, e.g. 150 with a maximum of 100.
                    gainBoxes[i].Value = Convert.ToDecimal(Common.presetsGainList[i]);
                }
                Controls.Add(gainBoxes[i]);

                offsetBoxes[i] = new NumericUpDown();
                offsetBoxes[i].Name = "numericUpDown_offset" + i;
                offsetBoxes[i].Location = new System.Drawing.Point(240, y);
                offsetBoxes[i].Size = new System.Drawing.Size(80, 21);
                offsetBoxes[i].Visible = Common.canSetOffset;
                if (Common.canSetOffset)
                {
                    offsetBoxes[i].Minimum = Convert.ToDecimal(Common.offsetmin);
                    offsetBoxes[i].Maximum = Convert.ToDecimal(Common.offsetmax);
                    offsetBoxes[i].Increment = Convert.ToDecimal(Common.offsetstep);
                    offsetBoxes[i].Value = Convert.ToDecimal(Common.presetOffsetList[i]);
                }
                Controls.Add(offsetBoxes[i]);
            }
        }

        /// <summary>
        /// Runs before the form closes with its OK result, so the caller sees updated Common arrays
        /// after ShowDialog returns OK.
        /// </summary>
        private void cmdOK_Click(object sender, EventArgs e) // OK button event handler
        {
            for (int i = 0; i < keywordBoxes.Length; i++)
            {
                Common.presetKeywordList[i] = keywordBoxes[i].Text;
                // A slot whose gain box was hidden keeps the gain already stored in Common.
                if (Common.canSetGain)
                {
                    // The value lies within gainmin..gainmax, both UInt32, so the conversion
                    // cannot overflow.
                    Common.presetsGainList[i] = Convert.ToUInt32(gainBoxes[i].Value);
                }
                if (Common.canSetOffset)
                {
                    Common.presetOffsetList[i] = Convert.ToUInt32(offsetBoxes[i].Value);
                }
            }
        }
    }
}
