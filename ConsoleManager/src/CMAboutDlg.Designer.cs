namespace ConsoleManager
{
    partial class CMAboutDlg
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

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CMAboutDlg));
            this.BtnOK = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.TxtLabel_01 = new System.Windows.Forms.Label();
            this.TxtLabel_02 = new System.Windows.Forms.Label();
            this.LnkInc = new System.Windows.Forms.LinkLabel();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // BtnOK
            // 
            this.BtnOK.Location = new System.Drawing.Point(383, 24);
            this.BtnOK.Name = "BtnOK";
            this.BtnOK.Size = new System.Drawing.Size(75, 23);
            this.BtnOK.TabIndex = 0;
            this.BtnOK.Text = "&OK";
            this.BtnOK.UseVisualStyleBackColor = true;
            this.BtnOK.Click += new System.EventHandler(this.BtnOK_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(12, 12);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(38, 35);
            this.pictureBox1.TabIndex = 1;
            this.pictureBox1.TabStop = false;
            // 
            // TxtLabel_01
            // 
            this.TxtLabel_01.AutoSize = true;
            this.TxtLabel_01.Location = new System.Drawing.Point(71, 12);
            this.TxtLabel_01.Name = "TxtLabel_01";
            this.TxtLabel_01.Size = new System.Drawing.Size(38, 12);
            this.TxtLabel_01.TabIndex = 2;
            this.TxtLabel_01.Text = "label1";
            // 
            // TxtLabel_02
            // 
            this.TxtLabel_02.AutoSize = true;
            this.TxtLabel_02.Location = new System.Drawing.Point(71, 35);
            this.TxtLabel_02.Name = "TxtLabel_02";
            this.TxtLabel_02.Size = new System.Drawing.Size(38, 12);
            this.TxtLabel_02.TabIndex = 3;
            this.TxtLabel_02.Text = "label2";
            // 
            // LnkInc
            // 
            this.LnkInc.AutoSize = true;
            this.LnkInc.Location = new System.Drawing.Point(146, 67);
            this.LnkInc.Name = "LnkInc";
            this.LnkInc.Size = new System.Drawing.Size(61, 12);
            this.LnkInc.TabIndex = 4;
            this.LnkInc.TabStop = true;
            this.LnkInc.Text = "linkLabel1";
            this.LnkInc.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LnkInc_LinkClicked);
            // 
            // CMAboutDlg
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(470, 98);
            this.Controls.Add(this.LnkInc);
            this.Controls.Add(this.TxtLabel_02);
            this.Controls.Add(this.TxtLabel_01);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.BtnOK);
            this.Name = "CMAboutDlg";
            this.Text = "About VTS Manager";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button BtnOK;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Label TxtLabel_01;
        private System.Windows.Forms.Label TxtLabel_02;
        private System.Windows.Forms.LinkLabel LnkInc;
    }
}
