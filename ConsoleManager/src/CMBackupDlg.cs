/*
 * Dialog that exports or imports the data file CM_DATA.vme in the data folder under the system
 * path. The two radio buttons pick the mode, show the matching action button and clear any earlier
 * path. The find button then fills the read-only path box from a save or open dialog, and the
 * action button copies the file. Import first moves the current data file aside as a timestamped
 * backup, keeps the system password across the copy, and finally sets DialogResult to OK.
 */
namespace ConsoleManager
{
    using CMControl;
    using CMControl.Controls;
    using global::ConsoleManager.Properties;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.IO;
    using System.Threading;
    using System.Windows.Forms;

    public class CMBackupDlg : FormEx
    {
        private IContainer components;
        private RadioButton ChkExport;
        private RadioButton ChkImport;
        private CMBitmapButton BtnClose;
        private ProgressBar ProgStatus;
        private TextBox TxtPath;
        private CMBitmapButton BtnImport;
        private CMBitmapButton BtnFind;
        private CMBitmapButton BtnExport;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The import and export buttons share one location, so the radio handlers show only one of
        /// them at a time.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager manager = new ComponentResourceManager(typeof(CMBackupDlg));
            this.ChkExport = new RadioButton();
            this.ChkImport = new RadioButton();
            this.ProgStatus = new ProgressBar();
            this.TxtPath = new TextBox();
            this.BtnClose = new CMBitmapButton();
            this.BtnImport = new CMBitmapButton();
            this.BtnFind = new CMBitmapButton();
            this.BtnExport = new CMBitmapButton();
            base.SuspendLayout();
            this.ChkExport.AutoSize = true;
            this.ChkExport.BackColor = Color.Transparent;
            this.ChkExport.Location = new Point(0xba, 0x70);
            this.ChkExport.Name = "ChkExport";
            this.ChkExport.Size = new Size(14, 13);
            this.ChkExport.TabIndex = 15;
            this.ChkExport.TabStop = true;
            this.ChkExport.UseVisualStyleBackColor = false;
            this.ChkExport.CheckedChanged += new EventHandler(this.ChkExport_CheckedChanged);
            this.ChkImport.AutoSize = true;
            this.ChkImport.BackColor = Color.Transparent;
            this.ChkImport.Location = new Point(50, 0x70);
            this.ChkImport.Name = "ChkImport";
            this.ChkImport.Size = new Size(14, 13);
            this.ChkImport.TabIndex = 14;
            this.ChkImport.TabStop = true;
            this.ChkImport.UseVisualStyleBackColor = false;
            this.ChkImport.CheckedChanged += new EventHandler(this.ChkImport_CheckedChanged);
            this.ProgStatus.Location = new Point(50, 0xad);
            this.ProgStatus.Name = "ProgStatus";
            this.ProgStatus.Size = new Size(0x148, 0x17);
            this.ProgStatus.TabIndex = 10;
            this.TxtPath.Location = new Point(0x52, 0x8e);
            this.TxtPath.Name = "TxtPath";
            this.TxtPath.ReadOnly = true;
            this.TxtPath.Size = new Size(0x149, 0x15);
            this.TxtPath.TabIndex = 9;
            this.BtnClose.BackgroundImage = Resources.btn_close_off;
            this.BtnClose.Font = new Font("굴림", 9f);
            this.BtnClose.Location = new Point(0xca, 0xef);
            this.BtnClose.MouseClickImage = Resources.btn_close_click;
            this.BtnClose.MouseDisableImage = Resources.btn_close_disable;
            this.BtnClose.MouseOffImage = Resources.btn_close_off;
            this.BtnClose.MouseOverImage = Resources.btn_close_over;
            this.BtnClose.Name = "BtnClose";
            this.BtnClose.Size = new Size(0x3d, 30);
            this.BtnClose.TabIndex = 0x11;
            this.BtnClose.Click += new EventHandler(this.BtnClose_Click);
            this.BtnImport.BackgroundImage = Resources.btn_import_off;
            this.BtnImport.Font = new Font("굴림", 9f);
            this.BtnImport.Location = new Point(0x17f, 0xa9);
            this.BtnImport.MouseClickImage = Resources.btn_import_click;
            this.BtnImport.MouseDisableImage = Resources.btn_import_disable;
            this.BtnImport.MouseOffImage = Resources.btn_import_off;
            this.BtnImport.MouseOverImage = Resources.btn_import_over;
            this.BtnImport.Name = "BtnImport";
            this.BtnImport.Size = new Size(0x3d, 30);
            this.BtnImport.TabIndex = 0x10;
            this.BtnImport.Click += new EventHandler(this.BtnImport_Click);
            this.BtnFind.BackgroundImage = Resources.btn_find_off;
            this.BtnFind.Font = new Font("굴림", 9f);
            this.BtnFind.Location = new Point(0x1a1, 140);
            this.BtnFind.MouseClickImage = Resources.btn_find_over;
            this.BtnFind.MouseDisableImage = Resources.btn_find_off;
            this.BtnFind.MouseOffImage = Resources.btn_find_off;
            this.BtnFind.MouseOverImage = Resources.btn_find_over;
            this.BtnFind.Name = "BtnFind";
            this.BtnFind.Size = new Size(0x1b, 0x1b);
            this.BtnFind.TabIndex = 0x12;
            this.BtnFind.Click += new EventHandler(this.BtnFind_Click);
            this.BtnExport.BackgroundImage = Resources.btn_export_off;
            this.BtnExport.Font = new Font("굴림", 9f);
            this.BtnExport.Location = new Point(0x17f, 0xa9);
            this.BtnExport.MouseClickImage = Resources.btn_export_click;
            this.BtnExport.MouseDisableImage = Resources.btn_export_disable;
            this.BtnExport.MouseOffImage = Resources.btn_export_off;
            this.BtnExport.MouseOverImage = Resources.btn_export_over;
            this.BtnExport.Name = "BtnExport";
            this.BtnExport.Size = new Size(0x3d, 30);
            this.BtnExport.TabIndex = 0x13;
            this.BtnExport.Click += new EventHandler(this.BtnExport_Click);
            base.AutoScaleMode = AutoScaleMode.None;
            this.BackgroundImage = (Image)manager.GetObject("$this.BackgroundImage");
            base.ClientSize = new Size(0x1da, 0x128);
            base.Controls.Add(this.BtnExport);
            base.Controls.Add(this.BtnFind);
            base.Controls.Add(this.BtnClose);
            base.Controls.Add(this.BtnImport);
            base.Controls.Add(this.ChkExport);
            base.Controls.Add(this.ChkImport);
            base.Controls.Add(this.ProgStatus);
            base.Controls.Add(this.TxtPath);
            base.Name = "CMBackupDlg";
            this.Text = "Import / Export";
            this.Load += new EventHandler(this.CMPImportExport_Load);
            base.ResumeLayout(false);
            base.PerformLayout();
        }

        /// <summary>
        /// Both action buttons stay hidden until a mode is chosen, and the Load handler selects
        /// export.
        /// </summary>
        public CMBackupDlg()
        {
            this.InitializeComponent();
            this.BtnImport.Visible = false;
            this.BtnExport.Visible = false;
        }

        /// <summary>
        /// Unchecking the import button fires its handler, which does nothing because it only acts
        /// when checked. Path and progress are cleared because a path picked in one mode came from
        /// the other mode's file dialog.
        /// </summary>
        private void ChkExport_CheckedChanged(object sender, EventArgs e)
        {
            if (this.ChkExport.Checked)
            {
                this.ChkImport.Checked = false;
                this.BtnImport.Visible = false;
                this.BtnExport.Visible = true;
                this.TxtPath.Text = "";
                this.ProgStatus.Value = 0;
            }
        }

        private void ChkImport_CheckedChanged(object sender, EventArgs e)
        {
            if (this.ChkImport.Checked)
            {
                this.ChkExport.Checked = false;
                this.BtnImport.Visible = true;
                this.BtnExport.Visible = false;
                this.TxtPath.Text = "";
                this.ProgStatus.Value = 0;
            }
        }

        /// <summary>
        /// With neither mode checked this does nothing, and cancelling either dialog keeps the
        /// previous path.
        /// </summary>
        private void BtnFind_Click(object sender, EventArgs e)
        {
            if (this.ChkExport.Checked)
            {
                SaveFileDialog dialog = new SaveFileDialog {
                    Filter = "Files (*.vme)|*.vme",
                    Title = "Save Export File"
                };
                if (dialog.ShowDialog() == DialogResult.OK)
                {
                    this.TxtPath.Text = dialog.FileName;
                }
            }
            else if (this.ChkImport.Checked)
            {
                OpenFileDialog dialog2 = new OpenFileDialog {
                    Filter = "Files (*.vme)|*.vme",
                    Title = "Open Import File"
                };
                if (dialog2.ShowDialog() == DialogResult.OK)
                {
                    this.TxtPath.Text = dialog2.FileName;
                }
            }
        }

        private void BtnImport_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show("Import 완료 후 프로그램이 자동종료되며, 재실행해 주셔야합니다.\n계속 진행하시겠습니까?", "VTS Manager", MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation) != DialogResult.Cancel)
            {
                if (this.TxtPath.Text == "")
                {
                    this.BtnClose.Enabled = true;
                    MessageBox.Show("Import 파일을 선택하여주세요.", "VTS Manager", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                else
                {
                    this.BtnClose.Enabled = false;
                    this.ProgStatus.Value = 0;
                    string fullName = CMSystem.SYSTEM_PATH + @"data\CM_DATA.vme";
                    // The backup name carries the current time to the second. Any file with that
                    // name is deleted first because File.Move fails when the destination exists.
                    string destFileName = CMSystem.SYSTEM_PATH + @"data\BD_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".vme";
                    if (this.TxtPath.Text != "")
                    {
                        // The password is read before the data file is replaced and written back
                        // after the copy, so the value in effect before the import is restored.
                        string password = CMSystem.GetInstance().GetSystemPassword();
                        this.ProgStatus.Value = 0;
                        if (File.Exists(destFileName))
                        {
                            File.Delete(destFileName);
                        }
                        // If the move fails while the data file still exists, no backup was made,
                        // so the import stops before overwriting it. If the file is absent, there
                        // was nothing to back up and the copy proceeds.
                        try
                        {
                            File.Move(fullName, destFileName);
                        }
                        catch (Exception)
                        {
                            if (File.Exists(fullName))
                            {
                                this.BtnClose.Enabled = true;
                                MessageBox.Show("기존 데이터 파일을 백업할 수 없어 Import를 중단합니다.", "VTS Manager", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                                return;
                            }
                        }
                        File.Copy(this.TxtPath.Text, fullName, true);
                        // The log records the backup path, not the imported file.
                        CMLogManager.GetInstance().SetLog("Import Data : " + destFileName);
                        // Progress advances in ten 200 ms steps on the UI thread after the copy
                        // has already finished. It therefore reflects elapsed time rather than
                        // copy progress, and it holds the dialog for about two seconds.
                        for (int i = 0; i < 10; i++)
                        {
                            this.ProgStatus.Value = (i + 1) * 10;
                            Thread.Sleep(200);
                        }
                        CMSystem.GetInstance().SetSystemPassword(password);
                    }
                    else
                    {
                        MessageBox.Show("Import 파일을 선택하여주세요.", "VTS Manager", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        return;
                    }
                    this.ProgStatus.Value = 100;
                    this.BtnClose.Enabled = true;
                    if (MessageBox.Show("Import 작업이 완료되었습니다.\n확인을 누르시면 VTS Manager가 자동종료됩니다.", "VTS Manager", MessageBoxButtons.OK, MessageBoxIcon.Asterisk) == DialogResult.OK)
                    {
                        // Setting DialogResult closes the form and returns OK to a caller that
                        // showed it modally.
                        base.DialogResult = DialogResult.OK;
                    }
                }
            }
        }

        private void BtnExport_Click(object sender, EventArgs e)
        {
            this.BtnClose.Enabled = false;
            this.ProgStatus.Value = 0;
            string str = CMSystem.SYSTEM_PATH + @"data\CM_DATA.vme";
            if (this.TxtPath.Text != "")
            {
                // Overwrites any file at the chosen path without asking. The log records the
                // source data file path.
                File.Copy(str, this.TxtPath.Text, true);
                CMLogManager.GetInstance().SetLog("Export Data : " + str);
                for (int i = 0; i < 10; i++)
                {
                    this.ProgStatus.Value = (i + 1) * 10;
                    Thread.Sleep(200);
                }
            }
            else
            {
                this.BtnClose.Enabled = true;
                MessageBox.Show("Export 파일을 선택하여주세요.");
                return;
            }
            this.ProgStatus.Value = 100;
            MessageBox.Show("Export 작업이 완료되었습니다.", "VTS Manager", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            this.BtnClose.Enabled = true;
        }

        private void ProgTimer_Tick(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Setting Checked may already raise the handler, and calling it again is harmless because
        /// it only resets state.
        /// </summary>
        private void CMPImportExport_Load(object sender, EventArgs e)
        {
            this.ChkExport.Checked = true;
            this.ChkExport_CheckedChanged(this, new EventArgs());
        }

        private void BtnClose_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
