/*
 * Syslog viewer (Log > Syslog > View Log): browse and read the syslog files under
 * CMSystem.SYSTEM_LOG_PATH. The tree holds the folders (one per device) and the files whose name
 * holds LOG_SYS_; choosing a file shows it.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace CMControl.Dialog
{
	public class CMSyslogViewDlg : Form
	{
		private TreeView TreeFile;
		private TextBox TxtLog;
		private Button BtnClose;

		public CMSyslogViewDlg()
		{
			this.Text = "Syslog";
			this.ClientSize = new Size(720, 480);
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;

			this.TreeFile = new TreeView();
			this.TreeFile.Name = "TreeFile";
			// Keeps the chosen file highlighted while focus is in the text box.
			this.TreeFile.HideSelection = false;
			this.TreeFile.Location = new Point(8, 8);
			this.TreeFile.Size = new Size(200, 432);
			this.TreeFile.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
			this.TreeFile.AfterSelect += new TreeViewEventHandler(TreeFile_AfterSelect);

			this.TxtLog = new TextBox();
			this.TxtLog.Name = "TxtLog";
			this.TxtLog.Multiline = true;
			this.TxtLog.ReadOnly = true;
			this.TxtLog.WordWrap = false;
			this.TxtLog.ScrollBars = ScrollBars.Both;
			this.TxtLog.BackColor = SystemColors.Window;
			this.TxtLog.Location = new Point(216, 8);
			this.TxtLog.Size = new Size(496, 432);
			this.TxtLog.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;

			this.BtnClose = new Button();
			this.BtnClose.Name = "BtnClose";
			this.BtnClose.Text = "Close";
			this.BtnClose.DialogResult = DialogResult.Cancel;
			this.BtnClose.Location = new Point(632, 448);
			this.BtnClose.Size = new Size(80, 24);
			this.BtnClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;

			this.Controls.Add(this.TreeFile);
			this.Controls.Add(this.TxtLog);
			this.Controls.Add(this.BtnClose);
			this.CancelButton = this.BtnClose;

			// The tree is built only here, so files that appear later show up only when the dialog
			// is opened again.
			LoadFiles();
		}

		private void LoadFiles()
		{
			// BeginUpdate stops repainting while nodes are added and expanded; the catch below
			// does not rethrow, so EndUpdate is always reached.
			this.TreeFile.BeginUpdate();
			this.TreeFile.Nodes.Clear();
			try
			{
				// A missing log folder leaves the tree empty without any message.
				if (Directory.Exists(CMSystem.SYSTEM_LOG_PATH))
				{
					AddFolder(this.TreeFile.Nodes, CMSystem.SYSTEM_LOG_PATH);
				}
			}
			catch (Exception e)
			{
				// Nodes added before the failure stay in the tree.
				this.TxtLog.Text = e.Message;
			}
			this.TreeFile.ExpandAll();
			this.TreeFile.EndUpdate();
		}

		// Adds the folders holding syslog files and the files; false when the folder holds none.
		private bool AddFolder(TreeNodeCollection nodes, string path)
		{
			bool found = false;

			// A subfolder's node is filled first and kept only when its own call returns true, so
			// folders with no matching file at any depth are dropped: root\devA\LOG_SYS_1.txt and
			// an empty root\devB give only devA.
			string[] dirs = Directory.GetDirectories(path);
			// Sorted full paths put siblings in name order.
			Array.Sort(dirs);
			foreach (string dir in dirs)
			{
				TreeNode node = new TreeNode(Path.GetFileName(dir));
				if (AddFolder(node.Nodes, dir))
				{
					nodes.Add(node);
					found = true;
				}
			}

			string[] files = Directory.GetFiles(path);
			Array.Sort(files);
			foreach (string file in files)
			{
				// The prefix may occur anywhere in the name, not only at its start; other files
				// are skipped.
				if (Path.GetFileName(file).IndexOf(CMSyslogManager.FILE_PREFIX) < 0) continue;
				TreeNode node = new TreeNode(Path.GetFileName(file));
				// Only file nodes carry a Tag; folder nodes keep a null Tag, which
				// TreeFile_AfterSelect uses to ignore them.
				node.Tag = file;
				nodes.Add(node);
				found = true;
			}
			return found;
		}

		private void TreeFile_AfterSelect(object sender, TreeViewEventArgs e)
		{
			string file = (e.Node == null ? null : (string)e.Node.Tag);
			// Selecting a folder leaves the text box as it was.
			if (file == null) return;

			string text;
			try
			{
				// Opened with FileShare.ReadWrite, as in CMManagerLogDlg, so a file another handle
				// is writing can still be read; failures show their message instead.
				using (FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				using (StreamReader reader = new StreamReader(stream, Encoding.UTF8))
				{
					text = reader.ReadToEnd();
				}
			}
			catch (Exception ex)
			{
				text = ex.Message;
			}
			// CRLF to LF then LF to CRLF, so LF-only and CRLF files both break lines in the box.
			this.TxtLog.Text = text.Replace("\r\n", "\n").Replace("\n", "\r\n");
		}
	}
}
