namespace Garmeto.Console
{
    using System;
    using System.Drawing;
    using System.ComponentModel;
    using System.Windows.Forms;

    public partial class CConsole
    {
        /// <summary>
        /// 필수 디자이너 변수입니다.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.ContextMenuStrip m_cmsConsole;
        private System.Windows.Forms.ToolStripMenuItem MNU_COPY;
        private System.Windows.Forms.ToolStripMenuItem MNU_PASTE;
        private System.Windows.Forms.ToolStripMenuItem MNU_COPYPASTE;
        private System.Windows.Forms.ToolStripSeparator m_tsmSep01;
        private System.Windows.Forms.ToolStripMenuItem MNU_SELECTSCREEN;
        private System.Windows.Forms.ToolStripMenuItem MNU_SELECTALL;
        private System.Windows.Forms.ListBox m_lstIME;

        /// <summary>
        /// 사용 중인 모든 리소스를 정리합니다.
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

        #region Windows Form 디자이너에서 생성한 코드

        /// <summary>
        /// 이 메서드는 인스턴스 수정식을 사용하지 마십시오.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CConsole));
            this.m_cmsConsole = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.MNU_COPY = new System.Windows.Forms.ToolStripMenuItem();
            this.MNU_PASTE = new System.Windows.Forms.ToolStripMenuItem();
            this.MNU_COPYPASTE = new System.Windows.Forms.ToolStripMenuItem();
            this.m_tsmSep01 = new System.Windows.Forms.ToolStripSeparator();
            this.MNU_SELECTSCREEN = new System.Windows.Forms.ToolStripMenuItem();
            this.MNU_SELECTALL = new System.Windows.Forms.ToolStripMenuItem();
            this.m_lstIME = new System.Windows.Forms.ListBox();
            this.m_cmsConsole.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_cmsConsole
            // 
            this.m_cmsConsole.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_cmsConsole.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.MNU_COPY,
            this.MNU_PASTE,
            this.MNU_COPYPASTE,
            this.m_tsmSep01,
            this.MNU_SELECTSCREEN,
            this.MNU_SELECTALL});
            this.m_cmsConsole.Name = "m_ctmConsole";
            this.m_cmsConsole.Size = new System.Drawing.Size(162, 120);
            // 
            // MNU_COPY
            // 
            this.MNU_COPY.Name = "MNU_COPY";
            this.MNU_COPY.ShortcutKeyDisplayString = "";
            this.MNU_COPY.ShortcutKeys = ((System.Windows.Forms.Keys)(((((System.Windows.Forms.Keys.LButton | System.Windows.Forms.Keys.MButton) 
            | System.Windows.Forms.Keys.Back) 
            | System.Windows.Forms.Keys.Space) 
            | System.Windows.Forms.Keys.Control)));
            this.MNU_COPY.Size = new System.Drawing.Size(161, 22);
            this.MNU_COPY.Text = "&Copy";
            this.MNU_COPY.Click += new System.EventHandler(this.CConsole_ContextMenu);
            // 
            // MNU_PASTE
            // 
            this.MNU_PASTE.Name = "MNU_PASTE";
            this.MNU_PASTE.ShortcutKeyDisplayString = "";
            this.MNU_PASTE.ShortcutKeys = ((System.Windows.Forms.Keys)(((((System.Windows.Forms.Keys.LButton | System.Windows.Forms.Keys.MButton) 
            | System.Windows.Forms.Keys.Back) 
            | System.Windows.Forms.Keys.Space) 
            | System.Windows.Forms.Keys.Shift)));
            this.MNU_PASTE.Size = new System.Drawing.Size(161, 22);
            this.MNU_PASTE.Text = "&Paste";
            this.MNU_PASTE.Click += new System.EventHandler(this.CConsole_ContextMenu);
            this.MNU_COPYPASTE.Name = "MNU_COPYPASTE";
            this.MNU_COPYPASTE.ShortcutKeyDisplayString = "";
            this.MNU_COPYPASTE.Size = new System.Drawing.Size(161, 22);
            this.MNU_COPYPASTE.Text = "C&opy && Paste";
            this.MNU_COPYPASTE.Click += new System.EventHandler(this.CConsole_ContextMenu);
            // 
            // m_tsmSep01
            // 
            this.m_tsmSep01.Name = "m_tsmSep01";
            this.m_tsmSep01.Size = new System.Drawing.Size(158, 6);
            // 
            // MNU_SELECTSCREEN
            // 
            this.MNU_SELECTSCREEN.Name = "MNU_SELECTSCREEN";
            this.MNU_SELECTSCREEN.ShortcutKeyDisplayString = "";
            this.MNU_SELECTSCREEN.Size = new System.Drawing.Size(161, 22);
            this.MNU_SELECTSCREEN.Text = "Select &Screen";
            this.MNU_SELECTSCREEN.Click += new System.EventHandler(this.CConsole_ContextMenu);
            this.MNU_SELECTALL.Name = "MNU_SELECTALL";
            this.MNU_SELECTALL.ShortcutKeyDisplayString = "";
            this.MNU_SELECTALL.Size = new System.Drawing.Size(161, 22);
            this.MNU_SELECTALL.Text = "Select &All";
            this.MNU_SELECTALL.Click += new System.EventHandler(this.CConsole_ContextMenu);
            // 
            // m_lstIME
            // 
            this.m_lstIME.FormattingEnabled = true;
            this.m_lstIME.ItemHeight = 15;
            this.m_lstIME.Location = new System.Drawing.Point(-100, -100);
            this.m_lstIME.Name = "m_lstIME";
            this.m_lstIME.Size = new System.Drawing.Size(17, 19);
            this.m_lstIME.TabIndex = 0;
            this.m_lstIME.TabStop = false;
            this.m_lstIME.MouseWheel += new System.Windows.Forms.MouseEventHandler(this.m_lstIME_MouseWheel);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(202, 146);
            this.ContextMenuStrip = this.m_cmsConsole;
            this.Controls.Add(this.m_lstIME);
            this.Cursor = System.Windows.Forms.Cursors.IBeam;
            this.Font = new System.Drawing.Font("Arial", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "CConsole";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Garmeto Console";
            this.Deactivate += new System.EventHandler(this.CConsole_Deactivate);
            this.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.CConsole_MouseDoubleClick);
            this.ResizeBegin += new System.EventHandler(this.CConsole_ResizeBegin);
            this.Paint += new System.Windows.Forms.PaintEventHandler(this.CConsole_Paint);
            this.Resize += new System.EventHandler(this.CConsole_Resize);
            this.MouseEnter += new System.EventHandler(this.CConsole_MouseEnter);
            this.Activated += new System.EventHandler(this.CConsole_Activated);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.CConsole_MouseUp);
            this.MouseLeave += new System.EventHandler(this.CConsole_MouseLeave);
            this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.CConsole_KeyPress);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.CConsole_Closing);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.CConsole_KeyUp);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.CConsole_MouseMove);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.CConsole_KeyDown);
            this.ResizeEnd += new System.EventHandler(this.CConsole_ResizeEnd);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.CConsole_MouseDown);
            this.Load += new System.EventHandler(this.CConsole_Load);
            this.m_cmsConsole.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion
    }
}
