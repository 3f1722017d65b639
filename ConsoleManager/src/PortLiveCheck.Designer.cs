namespace ConsoleManager
{
    partial class PortLiveCheck
    {
        /// <summary>
        /// 필수 디자이너 변수입니다.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 사용중인 모든 리소스를 정리합니다.
        /// </summary>
        /// <param name="disposing">관리되는 리소스를 삭제해야 하면 true이고, 그렇지 않으면 false입니다.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// 디자이너 지원에 필요한 메서드입니다. 
        /// 이 메서드의 내용을 코드 편집기로 수정하지 마세요.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(PortLiveCheck));
            this.nudCheckHour = new System.Windows.Forms.NumericUpDown();
            this.chkCheckUse = new System.Windows.Forms.CheckBox();
            this.lsvPort = new System.Windows.Forms.ListView();
            this.columnHeader6 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.columnHeader1 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.columnHeader2 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.columnHeader3 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.columnHeader4 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.cboDevice = new System.Windows.Forms.ComboBox();
            this.txtPortCommand = new System.Windows.Forms.TextBox();
            this.txtPortId = new System.Windows.Forms.TextBox();
            this.txtPortPassword = new System.Windows.Forms.TextBox();
            this.lsvMail = new System.Windows.Forms.ListView();
            this.columnHeader5 = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.txtMail = new System.Windows.Forms.TextBox();
            this.chkMailUse = new System.Windows.Forms.CheckBox();
            this.chkAll = new System.Windows.Forms.CheckBox();
            this.chkPortCheckUse = new System.Windows.Forms.CheckBox();
            this.btnCancel = new CMControl.Controls.CMBitmapButton();
            this.btnOK = new CMControl.Controls.CMBitmapButton();
            this.btnApply = new CMControl.Controls.CMBitmapButton();
            this.btnPortModify = new CMControl.Controls.CMBitmapButton();
            this.btnMailDelete = new CMControl.Controls.CMBitmapButton();
            this.btnMailInsert = new CMControl.Controls.CMBitmapButton();
            ((System.ComponentModel.ISupportInitialize)(this.nudCheckHour)).BeginInit();
            this.SuspendLayout();
            // 
            // nudCheckHour
            // 
            this.nudCheckHour.Location = new System.Drawing.Point(115, 121);
            this.nudCheckHour.Maximum = new decimal(new int[] {
            9999,
            0,
            0,
            0});
            this.nudCheckHour.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.nudCheckHour.Name = "nudCheckHour";
            this.nudCheckHour.Size = new System.Drawing.Size(61, 21);
            this.nudCheckHour.TabIndex = 1;
            this.nudCheckHour.Value = new decimal(new int[] {
            24,
            0,
            0,
            0});
            this.nudCheckHour.ValueChanged += new System.EventHandler(this.nudCheckHour_ValueChanged);
            // 
            // chkCheckUse
            // 
            this.chkCheckUse.AutoSize = true;
            this.chkCheckUse.Location = new System.Drawing.Point(39, 86);
            this.chkCheckUse.Name = "chkCheckUse";
            this.chkCheckUse.Size = new System.Drawing.Size(15, 14);
            this.chkCheckUse.TabIndex = 0;
            this.chkCheckUse.UseVisualStyleBackColor = true;
            this.chkCheckUse.CheckedChanged += new System.EventHandler(this.chkCheckUse_CheckedChanged);
            // 
            // lsvPort
            // 
            this.lsvPort.CheckBoxes = true;
            this.lsvPort.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader6,
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3,
            this.columnHeader4});
            this.lsvPort.FullRowSelect = true;
            this.lsvPort.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.lsvPort.HideSelection = false;
            this.lsvPort.Location = new System.Drawing.Point(23, 418);
            this.lsvPort.MultiSelect = false;
            this.lsvPort.Name = "lsvPort";
            this.lsvPort.Size = new System.Drawing.Size(233, 119);
            this.lsvPort.TabIndex = 9;
            this.lsvPort.UseCompatibleStateImageBehavior = false;
            this.lsvPort.View = System.Windows.Forms.View.Details;
            this.lsvPort.ItemChecked += new System.Windows.Forms.ItemCheckedEventHandler(this.lsvPort_ItemChecked);
            this.lsvPort.SelectedIndexChanged += new System.EventHandler(this.lsvPort_SelectedIndexChanged);
            this.lsvPort.MouseDown += new System.Windows.Forms.MouseEventHandler(this.lsvPort_MouseDown);
            // 
            // columnHeader6
            // 
            this.columnHeader6.Text = "";
            this.columnHeader6.Width = 25;
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Port Title";
            this.columnHeader1.Width = 140;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Port No";
            this.columnHeader2.Width = 70;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "User ID";
            this.columnHeader3.Width = 100;
            // 
            // columnHeader4
            // 
            this.columnHeader4.Text = "Command";
            this.columnHeader4.Width = 100;
            // 
            // cboDevice
            // 
            this.cboDevice.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboDevice.FormattingEnabled = true;
            this.cboDevice.Location = new System.Drawing.Point(79, 359);
            this.cboDevice.Name = "cboDevice";
            this.cboDevice.Size = new System.Drawing.Size(176, 20);
            this.cboDevice.TabIndex = 8;
            this.cboDevice.SelectedIndexChanged += new System.EventHandler(this.cboDevice_SelectedIndexChanged);
            // 
            // txtPortCommand
            // 
            this.txtPortCommand.Location = new System.Drawing.Point(355, 464);
            this.txtPortCommand.Name = "txtPortCommand";
            this.txtPortCommand.Size = new System.Drawing.Size(133, 21);
            this.txtPortCommand.TabIndex = 12;
            // 
            // txtPortId
            // 
            this.txtPortId.Location = new System.Drawing.Point(355, 414);
            this.txtPortId.Name = "txtPortId";
            this.txtPortId.Size = new System.Drawing.Size(133, 21);
            this.txtPortId.TabIndex = 10;
            // 
            // txtPortPassword
            // 
            this.txtPortPassword.Location = new System.Drawing.Point(355, 439);
            this.txtPortPassword.Name = "txtPortPassword";
            this.txtPortPassword.PasswordChar = '*';
            this.txtPortPassword.Size = new System.Drawing.Size(133, 21);
            this.txtPortPassword.TabIndex = 11;
            // 
            // lsvMail
            // 
            this.lsvMail.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader5});
            this.lsvMail.FullRowSelect = true;
            this.lsvMail.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.lsvMail.HideSelection = false;
            this.lsvMail.Location = new System.Drawing.Point(54, 258);
            this.lsvMail.MultiSelect = false;
            this.lsvMail.Name = "lsvMail";
            this.lsvMail.Size = new System.Drawing.Size(434, 67);
            this.lsvMail.TabIndex = 7;
            this.lsvMail.UseCompatibleStateImageBehavior = false;
            this.lsvMail.View = System.Windows.Forms.View.Details;
            // 
            // columnHeader5
            // 
            this.columnHeader5.Text = "E-mail Address";
            this.columnHeader5.Width = 400;
            // 
            // txtMail
            // 
            this.txtMail.Location = new System.Drawing.Point(54, 231);
            this.txtMail.Name = "txtMail";
            this.txtMail.Size = new System.Drawing.Size(175, 21);
            this.txtMail.TabIndex = 4;
            // 
            // chkMailUse
            // 
            this.chkMailUse.AutoSize = true;
            this.chkMailUse.Location = new System.Drawing.Point(39, 181);
            this.chkMailUse.Name = "chkMailUse";
            this.chkMailUse.Size = new System.Drawing.Size(15, 14);
            this.chkMailUse.TabIndex = 3;
            this.chkMailUse.UseVisualStyleBackColor = true;
            this.chkMailUse.CheckedChanged += new System.EventHandler(this.chkMailUse_CheckedChanged);
            // 
            // chkAll
            // 
            this.chkAll.AutoSize = true;
            this.chkAll.Location = new System.Drawing.Point(30, 422);
            this.chkAll.Name = "chkAll";
            this.chkAll.Size = new System.Drawing.Size(15, 14);
            this.chkAll.TabIndex = 18;
            this.chkAll.UseVisualStyleBackColor = true;
            this.chkAll.CheckedChanged += new System.EventHandler(this.chkAll_CheckedChanged);
            // 
            // chkPortCheckUse
            // 
            this.chkPortCheckUse.AutoSize = true;
            this.chkPortCheckUse.Location = new System.Drawing.Point(298, 395);
            this.chkPortCheckUse.Name = "chkPortCheckUse";
            this.chkPortCheckUse.Size = new System.Drawing.Size(15, 14);
            this.chkPortCheckUse.TabIndex = 19;
            this.chkPortCheckUse.UseVisualStyleBackColor = true;
            // 
            // btnCancel
            // 
            this.btnCancel.BackgroundImage = global::ConsoleManager.Properties.Resources.btn_cancel_off;
            this.btnCancel.Font = new System.Drawing.Font("굴림", 9F);
            this.btnCancel.Location = new System.Drawing.Point(441, 549);
            this.btnCancel.MouseClickImage = global::ConsoleManager.Properties.Resources.btn_cancel_click;
            this.btnCancel.MouseDisableImage = global::ConsoleManager.Properties.Resources.btn_cancel_off;
            this.btnCancel.MouseOffImage = global::ConsoleManager.Properties.Resources.btn_cancel_off;
            this.btnCancel.MouseOverImage = global::ConsoleManager.Properties.Resources.btn_cancel_over;
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(61, 30);
            this.btnCancel.TabIndex = 17;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOK
            // 
            this.btnOK.BackgroundImage = global::ConsoleManager.Properties.Resources.btn_ok_off;
            this.btnOK.Font = new System.Drawing.Font("굴림", 9F);
            this.btnOK.Location = new System.Drawing.Point(374, 549);
            this.btnOK.MouseClickImage = global::ConsoleManager.Properties.Resources.btn_ok_click;
            this.btnOK.MouseDisableImage = global::ConsoleManager.Properties.Resources.btn_ok_off;
            this.btnOK.MouseOffImage = global::ConsoleManager.Properties.Resources.btn_ok_off;
            this.btnOK.MouseOverImage = global::ConsoleManager.Properties.Resources.btn_ok_over;
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(61, 30);
            this.btnOK.TabIndex = 17;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnApply
            // 
            this.btnApply.BackgroundImage = global::ConsoleManager.Properties.Resources.btn_apply_off;
            this.btnApply.Font = new System.Drawing.Font("굴림", 9F);
            this.btnApply.Location = new System.Drawing.Point(39, 549);
            this.btnApply.MouseClickImage = global::ConsoleManager.Properties.Resources.btn_apply_click;
            this.btnApply.MouseDisableImage = global::ConsoleManager.Properties.Resources.btn_apply_disable;
            this.btnApply.MouseOffImage = global::ConsoleManager.Properties.Resources.btn_apply_off;
            this.btnApply.MouseOverImage = global::ConsoleManager.Properties.Resources.btn_apply_over;
            this.btnApply.Name = "btnApply";
            this.btnApply.Size = new System.Drawing.Size(61, 30);
            this.btnApply.TabIndex = 17;
            this.btnApply.Click += new System.EventHandler(this.btnApply_Click);
            // 
            // btnPortModify
            // 
            this.btnPortModify.BackgroundImage = global::ConsoleManager.Properties.Resources.btn_modify_off;
            this.btnPortModify.Font = new System.Drawing.Font("굴림", 9F);
            this.btnPortModify.Location = new System.Drawing.Point(416, 494);
            this.btnPortModify.MouseClickImage = global::ConsoleManager.Properties.Resources.btn_modify_click;
            this.btnPortModify.MouseDisableImage = global::ConsoleManager.Properties.Resources.btn_modify_disable;
            this.btnPortModify.MouseOffImage = global::ConsoleManager.Properties.Resources.btn_modify_off;
            this.btnPortModify.MouseOverImage = global::ConsoleManager.Properties.Resources.btn_modify_over;
            this.btnPortModify.Name = "btnPortModify";
            this.btnPortModify.Size = new System.Drawing.Size(61, 30);
            this.btnPortModify.TabIndex = 17;
            this.btnPortModify.Click += new System.EventHandler(this.btnPortModify_Click);
            // 
            // btnMailDelete
            // 
            this.btnMailDelete.BackgroundImage = global::ConsoleManager.Properties.Resources.btn_delete1_off;
            this.btnMailDelete.Font = new System.Drawing.Font("굴림", 9F);
            this.btnMailDelete.Location = new System.Drawing.Point(411, 222);
            this.btnMailDelete.MouseClickImage = global::ConsoleManager.Properties.Resources.btn_delete1_click;
            this.btnMailDelete.MouseDisableImage = global::ConsoleManager.Properties.Resources.btn_delete1_disable;
            this.btnMailDelete.MouseOffImage = global::ConsoleManager.Properties.Resources.btn_delete1_off;
            this.btnMailDelete.MouseOverImage = global::ConsoleManager.Properties.Resources.btn_delete1_over;
            this.btnMailDelete.Name = "btnMailDelete";
            this.btnMailDelete.Size = new System.Drawing.Size(61, 30);
            this.btnMailDelete.TabIndex = 17;
            this.btnMailDelete.Click += new System.EventHandler(this.btnMailDelete_Click);
            // 
            // btnMailInsert
            // 
            this.btnMailInsert.BackgroundImage = global::ConsoleManager.Properties.Resources.btn_add1_off;
            this.btnMailInsert.Font = new System.Drawing.Font("굴림", 9F);
            this.btnMailInsert.Location = new System.Drawing.Point(344, 222);
            this.btnMailInsert.MouseClickImage = global::ConsoleManager.Properties.Resources.btn_add1_click;
            this.btnMailInsert.MouseDisableImage = global::ConsoleManager.Properties.Resources.btn_add1_disable;
            this.btnMailInsert.MouseOffImage = global::ConsoleManager.Properties.Resources.btn_add1_off;
            this.btnMailInsert.MouseOverImage = global::ConsoleManager.Properties.Resources.btn_add1_over;
            this.btnMailInsert.Name = "btnMailInsert";
            this.btnMailInsert.Size = new System.Drawing.Size(61, 30);
            this.btnMailInsert.TabIndex = 17;
            this.btnMailInsert.Click += new System.EventHandler(this.btnMailInsert_Click);
            // 
            // PortLiveCheck
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("$this.BackgroundImage")));
            this.ClientSize = new System.Drawing.Size(542, 595);
            this.ControlBox = false;
            this.Controls.Add(this.chkPortCheckUse);
            this.Controls.Add(this.chkAll);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnApply);
            this.Controls.Add(this.btnPortModify);
            this.Controls.Add(this.btnMailDelete);
            this.Controls.Add(this.btnMailInsert);
            this.Controls.Add(this.lsvMail);
            this.Controls.Add(this.txtPortCommand);
            this.Controls.Add(this.nudCheckHour);
            this.Controls.Add(this.txtPortId);
            this.Controls.Add(this.txtPortPassword);
            this.Controls.Add(this.chkMailUse);
            this.Controls.Add(this.txtMail);
            this.Controls.Add(this.chkCheckUse);
            this.Controls.Add(this.cboDevice);
            this.Controls.Add(this.lsvPort);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PortLiveCheck";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Port Live Check";
            this.Load += new System.EventHandler(this.PortLiveCheck_Load);
            ((System.ComponentModel.ISupportInitialize)(this.nudCheckHour)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.CheckBox chkCheckUse;
        private System.Windows.Forms.ListView lsvPort;
        private System.Windows.Forms.ComboBox cboDevice;
        private System.Windows.Forms.TextBox txtPortCommand;
        private System.Windows.Forms.TextBox txtPortId;
        private System.Windows.Forms.TextBox txtPortPassword;
        private System.Windows.Forms.NumericUpDown nudCheckHour;
        private System.Windows.Forms.CheckBox chkMailUse;
        private System.Windows.Forms.TextBox txtMail;
        private System.Windows.Forms.ListView lsvMail;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private System.Windows.Forms.ColumnHeader columnHeader4;
        private System.Windows.Forms.ColumnHeader columnHeader5;
        private CMControl.Controls.CMBitmapButton btnMailInsert;
        private CMControl.Controls.CMBitmapButton btnMailDelete;
        private CMControl.Controls.CMBitmapButton btnPortModify;
        private CMControl.Controls.CMBitmapButton btnApply;
        private CMControl.Controls.CMBitmapButton btnOK;
        private CMControl.Controls.CMBitmapButton btnCancel;
        private System.Windows.Forms.ColumnHeader columnHeader6;
        private System.Windows.Forms.CheckBox chkAll;
        private System.Windows.Forms.CheckBox chkPortCheckUse;
    }
}
