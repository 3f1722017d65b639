/*
 * Shows one syslog pattern detection in a read-only dialog. SetData fills the text boxes from a
 * string array, writes a log entry and builds the syslog file path. When the form's Load event
 * fires, that file is read as plain text into the log viewer, so SetData must be called before the
 * form is shown.
 */
namespace ConsoleManager
{
    public class CMPatternDectDlg : CMControl.Controls.FormEx
    {
        private string[] PatternInfo;
        private string SyslogFile;
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TextBox TxtDevice;
        private System.Windows.Forms.TextBox TxtPort;
        private System.Windows.Forms.TextBox TxtPattern;
        private System.Windows.Forms.TextBox TxtDate;
        private CMControl.Controls.CMRichViewEx TxtLog;
        private CMControl.Controls.CMBitmapButton BtnClose;
        private System.Windows.Forms.Timer ReloadTimer;

        public CMPatternDectDlg()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Info needs at least six elements. Elements 0–3 fill the device, port, pattern and date
        /// boxes, and elements 4 and 5 are joined with no separator to form the file path.
        /// </summary>
        internal void SetData(string[] Info)
        {
            this.PatternInfo = Info;
            // Only the title uses trimmed values. For example, "SW1 " and " 3" give "SW1 - 3",
            // while the boxes keep the raw strings.
            this.Text = Info[0].Trim() + " - " + Info[1].Trim();
            this.TxtDevice.Text = Info[0];
            this.TxtPort.Text = Info[1];
            this.TxtPattern.Text = Info[2];
            this.TxtDate.Text = Info[3];
            CMControl.CMLogManager.GetInstance().SetLog($"Syslog Pattern Detect!!\n{this.TxtDevice.Text}-{this.TxtPort.Text}({this.TxtPattern.Text})");
            this.SyslogFile = Info[4] + Info[5];
        }

        private void BtnClose_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// LoadFile replaces the viewer's contents with the file at SyslogFile.
        /// </summary>
        private void CMPatternDectDlg_Load(object sender, System.EventArgs e)
        {
            ((System.Windows.Forms.RichTextBox)this.TxtLog).LoadFile(this.SyslogFile, System.Windows.Forms.RichTextBoxStreamType.PlainText);
        }

        private void ReloadTimer_Tick(object sender, System.EventArgs e)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager componentResourceManager = new System.ComponentModel.ComponentResourceManager(typeof(global::ConsoleManager.CMPatternDectDlg));
            this.TxtDevice = new System.Windows.Forms.TextBox();
            this.TxtPort = new System.Windows.Forms.TextBox();
            this.TxtPattern = new System.Windows.Forms.TextBox();
            this.TxtDate = new System.Windows.Forms.TextBox();
            this.TxtLog = new CMControl.Controls.CMRichViewEx();
            this.BtnClose = new CMControl.Controls.CMBitmapButton();
            this.ReloadTimer = new System.Windows.Forms.Timer(this.components);
            base.SuspendLayout();
            this.TxtDevice.Location = new System.Drawing.Point(133, 131);
            this.TxtDevice.Name = "TxtDevice";
            this.TxtDevice.ReadOnly = true;
            this.TxtDevice.Size = new System.Drawing.Size(246, 21);
            this.TxtDevice.TabIndex = 0;
            this.TxtPort.Location = new System.Drawing.Point(133, 163);
            this.TxtPort.Name = "TxtPort";
            this.TxtPort.ReadOnly = true;
            this.TxtPort.Size = new System.Drawing.Size(246, 21);
            this.TxtPort.TabIndex = 1;
            this.TxtPattern.Location = new System.Drawing.Point(449, 163);
            this.TxtPattern.Name = "TxtPattern";
            this.TxtPattern.ReadOnly = true;
            this.TxtPattern.Size = new System.Drawing.Size(222, 21);
            this.TxtPattern.TabIndex = 3;
            this.TxtDate.Location = new System.Drawing.Point(449, 131);
            this.TxtDate.Name = "TxtDate";
            this.TxtDate.ReadOnly = true;
            this.TxtDate.Size = new System.Drawing.Size(222, 21);
            this.TxtDate.TabIndex = 2;
            this.TxtLog.AccessibleRole = System.Windows.Forms.AccessibleRole.StaticText;
            this.TxtLog.Location = new System.Drawing.Point(23, 244);
            this.TxtLog.Name = "TxtLog";
            this.TxtLog.ReadOnly = true;
            this.TxtLog.Size = new System.Drawing.Size(664, 186);
            this.TxtLog.TabIndex = 4;
            this.TxtLog.Text = "";
            this.BtnClose.BackgroundImage = global::ConsoleManager.Properties.Resources.btn_close1_off;
            this.BtnClose.Font = new System.Drawing.Font("굴림", 9f);
            this.BtnClose.Location = new System.Drawing.Point(323, 438);
            this.BtnClose.MouseClickImage = global::ConsoleManager.Properties.Resources.btn_close1_click;
            this.BtnClose.MouseDisableImage = global::ConsoleManager.Properties.Resources.btn_close1_disable;
            this.BtnClose.MouseOffImage = global::ConsoleManager.Properties.Resources.btn_close1_off;
            this.BtnClose.MouseOverImage = global::ConsoleManager.Properties.Resources.btn_close1_over;
            this.BtnClose.Name = "BtnClose";
            this.BtnClose.Size = new System.Drawing.Size(61, 30);
            this.BtnClose.TabIndex = 5;
            this.BtnClose.Click += new System.EventHandler(BtnClose_Click);
            this.ReloadTimer.Tick += new System.EventHandler(ReloadTimer_Tick);
            base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackgroundImage = (System.Drawing.Image)componentResourceManager.GetObject("$this.BackgroundImage");
            base.ClientSize = new System.Drawing.Size(707, 477);
            base.ControlBox = true;
            base.Controls.Add(this.BtnClose);
            base.Controls.Add(this.TxtLog);
            base.Controls.Add(this.TxtPattern);
            base.Controls.Add(this.TxtDate);
            base.Controls.Add(this.TxtPort);
            base.Controls.Add(this.TxtDevice);
            base.Icon = (System.Drawing.Icon)componentResourceManager.GetObject("$this.Icon");
            base.MinimizeBox = false;
            base.Name = "CMPatternDectDlg";
            base.StartPosition = System.Windows.Forms.FormStartPosition.WindowsDefaultLocation;
            this.Load += new System.EventHandler(CMPatternDectDlg_Load);
            base.ResumeLayout(false);
            base.PerformLayout();
        }
    }
}
