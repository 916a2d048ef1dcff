using System;
using System.Drawing;
using System.Windows.Forms;

namespace ASCOM.QUANETIX
{
    /// <summary>
    /// The quick-settings window, shown while the camera is connected. Gain, offset and speed
    /// changed here go into Common, so the next exposure uses them, and the next
    /// CCDTemperature read saves them. The bars show the exposure and the download.
    /// </summary>
    public partial class FastSetting : Form
    {
        public FastSetting()
        {
            InitializeComponent();
        }

        private void buttonSpeed_Click(object sender, EventArgs e)
        {
            if (Common.C_ReadoutSpeed == 0)
            {
                Common.C_ReadoutSpeed = 1;
                buttonSpeed.BackColor = Color.FromArgb(255, 128, 128);
                buttonSpeed.Text = "High Speed";
            }
            else
            {
                Common.C_ReadoutSpeed = 0;
                buttonSpeed.BackColor = Color.FromArgb(128, 255, 128);
                buttonSpeed.Text = "Normal Speed";
            }
            Common.FastSettingChanged = true;
        }

        private void numericGain_ValueChanged(object sender, EventArgs e)
        {
            if (Common.C_Gain != (byte)numericGain.Value)
            {
                Common.C_Gain = (byte)numericGain.Value;
                Common.FastSettingChanged = true;
            }
        }

        private void numericOffset_ValueChanged(object sender, EventArgs e)
        {
            if (Common.C_Offset != (byte)numericOffset.Value)
            {
                Common.C_Offset = (byte)numericOffset.Value;
                Common.FastSettingChanged = true;
            }
        }

        /// <summary>
        /// Shows the values in force, which the driver and its setup dialog also set.
        /// </summary>
        private void timerRefresh_Tick(object sender, EventArgs e)
        {
            numericGain.Value = Common.C_Gain;
            numericOffset.Value = Common.C_Offset;
        }
    }
}
