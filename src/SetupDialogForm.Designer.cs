namespace ASCOM.QUANETIX
{
    partial class SetupDialogForm
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.labelGain = new System.Windows.Forms.Label();
            this.trackBarGain = new System.Windows.Forms.TrackBar();
            this.labelGainNum = new System.Windows.Forms.Label();
            this.labelOffset = new System.Windows.Forms.Label();
            this.trackBarOffset = new System.Windows.Forms.TrackBar();
            this.labelOffsetNum = new System.Windows.Forms.Label();
            this.groupBoxSpeed = new System.Windows.Forms.GroupBox();
            this.radioButtonHighSpeed = new System.Windows.Forms.RadioButton();
            this.radioButtonNormalSpeed = new System.Windows.Forms.RadioButton();
            this.radioButtonSlowSpeed = new System.Windows.Forms.RadioButton();
            this.checkBoxTEC = new System.Windows.Forms.CheckBox();
            this.checkBoxClamp = new System.Windows.Forms.CheckBox();
            this.checkFocus = new System.Windows.Forms.CheckBox();
            this.checkBoxEffectiveAreaOnly = new System.Windows.Forms.CheckBox();
            this.checkShowBar = new System.Windows.Forms.CheckBox();
            this.cmdOK = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarGain)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarOffset)).BeginInit();
            this.groupBoxSpeed.SuspendLayout();
            this.SuspendLayout();
            // 
            // labelGain
            // 
            this.labelGain.Location = new System.Drawing.Point(12, 20);
            this.labelGain.Name = "labelGain";
            this.labelGain.Size = new System.Drawing.Size(50, 20);
            this.labelGain.Text = "Gain";
            // 
            // trackBarGain
            // 
            this.trackBarGain.Location = new System.Drawing.Point(62, 12);
            this.trackBarGain.Maximum = 255;
            this.trackBarGain.Name = "trackBarGain";
            this.trackBarGain.Size = new System.Drawing.Size(220, 45);
            this.trackBarGain.TickFrequency = 16;
            this.trackBarGain.ValueChanged += new System.EventHandler(this.trackBarGain_ValueChanged);
            // 
            // labelGainNum
            // 
            this.labelGainNum.Location = new System.Drawing.Point(288, 20);
            this.labelGainNum.Name = "labelGainNum";
            this.labelGainNum.Size = new System.Drawing.Size(40, 20);
            this.labelGainNum.Text = "0";
            // 
            // labelOffset
            // 
            this.labelOffset.Location = new System.Drawing.Point(12, 70);
            this.labelOffset.Name = "labelOffset";
            this.labelOffset.Size = new System.Drawing.Size(50, 20);
            this.labelOffset.Text = "Offset";
            // 
            // trackBarOffset
            // 
            this.trackBarOffset.Location = new System.Drawing.Point(62, 62);
            this.trackBarOffset.Maximum = 255;
            this.trackBarOffset.Name = "trackBarOffset";
            this.trackBarOffset.Size = new System.Drawing.Size(220, 45);
            this.trackBarOffset.TickFrequency = 16;
            this.trackBarOffset.ValueChanged += new System.EventHandler(this.trackBarOffset_ValueChanged);
            // 
            // labelOffsetNum
            // 
            this.labelOffsetNum.Location = new System.Drawing.Point(288, 70);
            this.labelOffsetNum.Name = "labelOffsetNum";
            this.labelOffsetNum.Size = new System.Drawing.Size(40, 20);
            this.labelOffsetNum.Text = "0";
            // 
            // groupBoxSpeed
            // 
            this.groupBoxSpeed.Controls.Add(this.radioButtonHighSpeed);
            this.groupBoxSpeed.Controls.Add(this.radioButtonNormalSpeed);
            this.groupBoxSpeed.Controls.Add(this.radioButtonSlowSpeed);
            this.groupBoxSpeed.Location = new System.Drawing.Point(12, 112);
            this.groupBoxSpeed.Name = "groupBoxSpeed";
            this.groupBoxSpeed.Size = new System.Drawing.Size(316, 48);
            this.groupBoxSpeed.Text = "Readout speed";
            // 
            // radioButtonHighSpeed
            // 
            this.radioButtonHighSpeed.Location = new System.Drawing.Point(10, 18);
            this.radioButtonHighSpeed.Name = "radioButtonHighSpeed";
            this.radioButtonHighSpeed.Size = new System.Drawing.Size(90, 24);
            this.radioButtonHighSpeed.Text = "High";
            // 
            // radioButtonNormalSpeed
            // 
            this.radioButtonNormalSpeed.Location = new System.Drawing.Point(110, 18);
            this.radioButtonNormalSpeed.Name = "radioButtonNormalSpeed";
            this.radioButtonNormalSpeed.Size = new System.Drawing.Size(90, 24);
            this.radioButtonNormalSpeed.Text = "Normal";
            // 
            // radioButtonSlowSpeed
            // 
            this.radioButtonSlowSpeed.Location = new System.Drawing.Point(210, 18);
            this.radioButtonSlowSpeed.Name = "radioButtonSlowSpeed";
            this.radioButtonSlowSpeed.Size = new System.Drawing.Size(90, 24);
            this.radioButtonSlowSpeed.Text = "Slow";
            // 
            // checkBoxTEC
            // 
            this.checkBoxTEC.Location = new System.Drawing.Point(12, 170);
            this.checkBoxTEC.Name = "checkBoxTEC";
            this.checkBoxTEC.Size = new System.Drawing.Size(316, 22);
            this.checkBoxTEC.Text = "TEC protection (cooler drive at most 200/255)";
            // 
            // checkBoxClamp
            // 
            this.checkBoxClamp.Location = new System.Drawing.Point(12, 194);
            this.checkBoxClamp.Name = "checkBoxClamp";
            this.checkBoxClamp.Size = new System.Drawing.Size(316, 22);
            this.checkBoxClamp.Text = "Clamp";
            // 
            // checkFocus
            // 
            this.checkFocus.Location = new System.Drawing.Point(12, 218);
            this.checkFocus.Name = "checkFocus";
            this.checkFocus.Size = new System.Drawing.Size(316, 22);
            this.checkFocus.Text = "Focus mode";
            // 
            // checkBoxEffectiveAreaOnly
            // 
            this.checkBoxEffectiveAreaOnly.Location = new System.Drawing.Point(12, 242);
            this.checkBoxEffectiveAreaOnly.Name = "checkBoxEffectiveAreaOnly";
            this.checkBoxEffectiveAreaOnly.Size = new System.Drawing.Size(316, 22);
            this.checkBoxEffectiveAreaOnly.Text = "Effective area only";
            // 
            // checkShowBar
            // 
            this.checkShowBar.Location = new System.Drawing.Point(12, 266);
            this.checkShowBar.Name = "checkShowBar";
            this.checkShowBar.Size = new System.Drawing.Size(316, 22);
            this.checkShowBar.Text = "Show progress bar";
            // 
            // cmdOK
            // 
            this.cmdOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.cmdOK.Location = new System.Drawing.Point(253, 296);
            this.cmdOK.Name = "cmdOK";
            this.cmdOK.Size = new System.Drawing.Size(75, 24);
            this.cmdOK.Text = "OK";
            // 
            // SetupDialogForm
            // 
            this.AcceptButton = this.cmdOK;
            this.ClientSize = new System.Drawing.Size(340, 332);
            this.Controls.Add(this.labelGain);
            this.Controls.Add(this.trackBarGain);
            this.Controls.Add(this.labelGainNum);
            this.Controls.Add(this.labelOffset);
            this.Controls.Add(this.trackBarOffset);
            this.Controls.Add(this.labelOffsetNum);
            this.Controls.Add(this.groupBoxSpeed);
            this.Controls.Add(this.checkBoxTEC);
            this.Controls.Add(this.checkBoxClamp);
            this.Controls.Add(this.checkFocus);
            this.Controls.Add(this.checkBoxEffectiveAreaOnly);
            this.Controls.Add(this.checkShowBar);
            this.Controls.Add(this.cmdOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "SetupDialogForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "QUANETIX Setup";
            ((System.ComponentModel.ISupportInitialize)(this.trackBarGain)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackBarOffset)).EndInit();
            this.groupBoxSpeed.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Label labelGain;
        public System.Windows.Forms.TrackBar trackBarGain;
        public System.Windows.Forms.Label labelGainNum;
        private System.Windows.Forms.Label labelOffset;
        public System.Windows.Forms.TrackBar trackBarOffset;
        public System.Windows.Forms.Label labelOffsetNum;
        private System.Windows.Forms.GroupBox groupBoxSpeed;
        public System.Windows.Forms.RadioButton radioButtonHighSpeed;
        public System.Windows.Forms.RadioButton radioButtonNormalSpeed;
        public System.Windows.Forms.RadioButton radioButtonSlowSpeed;
        public System.Windows.Forms.CheckBox checkBoxTEC;
        public System.Windows.Forms.CheckBox checkBoxClamp;
        public System.Windows.Forms.CheckBox checkFocus;
        public System.Windows.Forms.CheckBox checkBoxEffectiveAreaOnly;
        public System.Windows.Forms.CheckBox checkShowBar;
        public System.Windows.Forms.Button cmdOK;
    }
}
