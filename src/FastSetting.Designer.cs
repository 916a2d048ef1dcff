namespace ASCOM.QUANETIX
{
    partial class FastSetting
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
            this.components = new System.ComponentModel.Container();
            this.buttonSpeed = new System.Windows.Forms.Button();
            this.labelGain = new System.Windows.Forms.Label();
            this.numericGain = new System.Windows.Forms.NumericUpDown();
            this.labelOffset = new System.Windows.Forms.Label();
            this.numericOffset = new System.Windows.Forms.NumericUpDown();
            this.progressBarExpTime = new System.Windows.Forms.ProgressBar();
            this.progressBarDownload = new System.Windows.Forms.ProgressBar();
            this.timerRefresh = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.numericGain)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericOffset)).BeginInit();
            this.SuspendLayout();
            // 
            // buttonSpeed
            // 
            this.buttonSpeed.Location = new System.Drawing.Point(4, 4);
            this.buttonSpeed.Name = "buttonSpeed";
            this.buttonSpeed.Size = new System.Drawing.Size(100, 23);
            this.buttonSpeed.Text = "Normal Speed";
            this.buttonSpeed.Click += new System.EventHandler(this.buttonSpeed_Click);
            // 
            // labelGain
            // 
            this.labelGain.Location = new System.Drawing.Point(110, 8);
            this.labelGain.Name = "labelGain";
            this.labelGain.Size = new System.Drawing.Size(34, 16);
            this.labelGain.Text = "Gain";
            // 
            // numericGain
            // 
            this.numericGain.Location = new System.Drawing.Point(144, 5);
            this.numericGain.Maximum = new decimal(new int[] { 255, 0, 0, 0 });
            this.numericGain.Name = "numericGain";
            this.numericGain.Size = new System.Drawing.Size(52, 20);
            this.numericGain.ValueChanged += new System.EventHandler(this.numericGain_ValueChanged);
            // 
            // labelOffset
            // 
            this.labelOffset.Location = new System.Drawing.Point(202, 8);
            this.labelOffset.Name = "labelOffset";
            this.labelOffset.Size = new System.Drawing.Size(42, 16);
            this.labelOffset.Text = "Offset";
            // 
            // numericOffset
            // 
            this.numericOffset.Location = new System.Drawing.Point(244, 5);
            this.numericOffset.Maximum = new decimal(new int[] { 255, 0, 0, 0 });
            this.numericOffset.Name = "numericOffset";
            this.numericOffset.Size = new System.Drawing.Size(52, 20);
            this.numericOffset.ValueChanged += new System.EventHandler(this.numericOffset_ValueChanged);
            // 
            // progressBarExpTime
            // 
            this.progressBarExpTime.Location = new System.Drawing.Point(4, 40);
            this.progressBarExpTime.Name = "progressBarExpTime";
            this.progressBarExpTime.Size = new System.Drawing.Size(292, 10);
            // 
            // progressBarDownload
            // 
            this.progressBarDownload.Location = new System.Drawing.Point(4, 54);
            this.progressBarDownload.Name = "progressBarDownload";
            this.progressBarDownload.Size = new System.Drawing.Size(292, 10);
            // 
            // timerRefresh
            // 
            this.timerRefresh.Enabled = true;
            this.timerRefresh.Interval = 500;
            this.timerRefresh.Tick += new System.EventHandler(this.timerRefresh_Tick);
            // 
            // FastSetting
            // 
            this.ClientSize = new System.Drawing.Size(300, 66);
            this.ControlBox = false;
            this.Controls.Add(this.buttonSpeed);
            this.Controls.Add(this.labelGain);
            this.Controls.Add(this.numericGain);
            this.Controls.Add(this.labelOffset);
            this.Controls.Add(this.numericOffset);
            this.Controls.Add(this.progressBarExpTime);
            this.Controls.Add(this.progressBarDownload);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "FastSetting";
            this.ShowInTaskbar = false;
            this.Text = "QUANETIX";
            ((System.ComponentModel.ISupportInitialize)(this.numericGain)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numericOffset)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        public System.Windows.Forms.Button buttonSpeed;
        private System.Windows.Forms.Label labelGain;
        public System.Windows.Forms.NumericUpDown numericGain;
        private System.Windows.Forms.Label labelOffset;
        public System.Windows.Forms.NumericUpDown numericOffset;
        public System.Windows.Forms.ProgressBar progressBarExpTime;
        public System.Windows.Forms.ProgressBar progressBarDownload;
        private System.Windows.Forms.Timer timerRefresh;
    }
}
