using System;
using System.Windows.Forms;

namespace ASCOM.QUANETIX
{
    /// <summary>
    /// The setup dialog. Camera.SetupDialog fills its controls from the profile before it is
    /// shown and saves them when it closes.
    /// </summary>
    public partial class SetupDialogForm : Form
    {
        public SetupDialogForm()
        {
            InitializeComponent();
        }

        private void trackBarGain_ValueChanged(object sender, EventArgs e)
        {
            labelGainNum.Text = trackBarGain.Value.ToString();
        }

        private void trackBarOffset_ValueChanged(object sender, EventArgs e)
        {
            labelOffsetNum.Text = trackBarOffset.Value.ToString();
        }
    }
}
