/*
 * Terminal area of the main form. Terminals are windows owned by the main form, placed inside the
 * rectangle the form passes (screen coordinates), captioned "<device> - <port>". The statics hold
 * the terminal colours and font of the preferences.
 * A port (e.PortInfo set) gets a VMTerminal window, or the external terminal program when
 * SYSTEM_USE_EXTERNAL_TERMINAL is set; the console server itself (e.PortInfo null) gets a
 * Garmeto.Console window with the protocol the user picks (Telnet, SSH, Raw).
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

using CMControl.Dialog;
using Garmeto.Console;

namespace CMControl
{
	public class CMTerminalView : UserControl
	{
		public static SolidBrush NormalFGC = new SolidBrush(Color.White);
		public static SolidBrush NormalBGC = new SolidBrush(Color.Black);
		public static SolidBrush CommandFGC = new SolidBrush(Color.LightGray);
		public static SolidBrush CommandBGC = new SolidBrush(Color.Black);
		public static string Font_Name = "Courier New";
		public static string Font_Size = "10";

		private const int OFFSET = 24;		// step of the cascade and of each new window

		public CMTerminalView()
		{
		}

		// The open terminal windows (owned by the main form).
		private ArrayList GetTerminals()
		{
			ArrayList list = new ArrayList();
			Form owner = this.FindForm();
			if (owner == null) return list;
			foreach (Form form in owner.OwnedForms)
			{
				if (form.IsDisposed) continue;
				if (form is VMTerminal.VMTerminal || form is CConsole) list.Add(form);
			}
			return list;
		}

		private static int GetFontSize()
		{
			int size;
			if (!Int32.TryParse(Font_Size, out size)) size = 10;
			return size;
		}

		// Opens a terminal for e inside rect.
		public void ConsoleConnect(ConsoleConnectEventArgs e, Rectangle rect)
		{
			if (e.PortInfo == null)
			{
				ConnectDevice(e, rect);
				return;
			}

			if (CMSystem.SYSTEM_USE_EXTERNAL_TERMINAL)
			{
				try
				{
					Process.Start(CMSystem.SYSTEM_EXTERNAL_TERMINAL_PATH,
						(CMSystem.SYSTEM_EXTERNAL_TERMINAL_OPTION + " " + e.Host + " " + e.Port).Trim());
				}
				catch (Exception ex)
				{
					MessageBox.Show(ex.Message, e.Title, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				}
				return;
			}

			string protocol = (e.Protocol == ConsoleConnectEventArgs.PROTOCOL_SSH ? "SSH" : "Telnet");

			VMTerminal.VMTerm.FONT_NAME = Font_Name;
			VMTerminal.VMTerm.FONT_SIZE = GetFontSize();

			// No icon name: the default icon and a fixed width of 80 columns, as a serial console has.
			VMTerminal.VMTerminal term = new VMTerminal.VMTerminal();
			term.Init(e.Host, e.Port, protocol, e.Title, null);
			// The window closes itself when the session ends only while someone listens to ConsoleColse.
			term.ConsoleColse += delegate(object sender, VMTerminal.DisconnectEventArgs args) { };
			term.TmpFg.Color = NormalFGC.Color;
			term.TmpBg.Color = NormalBGC.Color;
			ShowTerminal(term, rect);
		}

		// Telnet/SSH/Raw to the console server itself.
		private void ConnectDevice(ConsoleConnectEventArgs e, Rectangle rect)
		{
			CMConnectDlg dlg = new CMConnectDlg(e.Title, e.Port);
			if (dlg.ShowDialog(this.FindForm()) != DialogResult.OK) return;

			CConsole console = new CConsole(e.Title, e.Host, dlg.Port, dlg.Protocol);
			if (console.IsDisposed) return;
			console.Config.FontName = Font_Name;
			console.Config.FontSize = GetFontSize();
			console.Config.FontForeColor = NormalFGC.Color;
			console.Config.FontBackColor = NormalBGC.Color;
			int step = NextStep();
			console.Owner = this.FindForm();
			console.Location = new Point(rect.X + step, rect.Y + step);
			if (!console.Start())
			{
				console.Close();
				return;
			}
			Place(console, rect, step);
		}

		// Shows a new window inside rect (placed before it is shown, so that the window starts
		// with its final size).
		private void ShowTerminal(Form term, Rectangle rect)
		{
			int step = NextStep();
			term.StartPosition = FormStartPosition.Manual;
			Place(term, rect, step);
			term.Owner = this.FindForm();
			term.Show();
		}

		// Each new window a step further from the corner of the area.
		private int NextStep()
		{
			return (GetTerminals().Count % 8) * OFFSET;
		}

		// At most 3/4 of the area, moved back inside it where the step would leave it.
		private static void Place(Form term, Rectangle rect, int step)
		{
			Size size = new Size(Math.Min(term.Width, rect.Width * 3 / 4), Math.Min(term.Height, rect.Height * 3 / 4));
			int x = rect.X + Math.Max(0, Math.Min(step, rect.Width - size.Width));
			int y = rect.Y + Math.Max(0, Math.Min(step, rect.Height - size.Height));
			term.Bounds = new Rectangle(x, y, size.Width, size.Height);
		}

		// Closes every terminal (logout).
		public void ConsoleClear()
		{
			foreach (Form term in GetTerminals())
			{
				term.Close();
			}
		}

		// Applies the static colours and font to the open terminals.
		public void ConsoleSetConf()
		{
			VMTerminal.VMTerm.FONT_NAME = Font_Name;
			VMTerminal.VMTerm.FONT_SIZE = GetFontSize();

			foreach (Form form in GetTerminals())
			{
				if (form is VMTerminal.VMTerminal)
				{
					VMTerminal.VMTerminal term = (VMTerminal.VMTerminal)form;
					term.TmpFg.Color = NormalFGC.Color;
					term.TmpBg.Color = NormalBGC.Color;
					term.Repaints();
				}
				else
				{
					CConsole console = (CConsole)form;
					console.ChangeFont(Font_Name, GetFontSize(), FontStyle.Regular);
					console.ChangeColor(NormalFGC.Color, NormalBGC.Color);
				}
			}
		}

		public void ExecMenuItem(MenuItem item, Rectangle rect)
		{
			switch (item.Text)
			{
				case "Command Sender":
					CommandSender(rect);
					break;
				case "Cascade":
					TileCascade(rect);
					break;
				case "Tile Horizontal":
					TileHorizontal(rect);
					break;
				case "Tile Vertical":
					TileVertical(rect);
					break;
				case "Close All":
					ConsoleClear();
					break;
				case "Minimize All":
					MinimizeAll();
					break;
				case "Restored All":
					RestoreAll(rect);
					break;
			}
		}

		// One typed command to the terminals the user ticks.
		private void CommandSender(Rectangle rect)
		{
			ArrayList terms = GetTerminals();
			if (terms.Count == 0) return;

			CMCommandSenderDlg dlg = new CMCommandSenderDlg(terms);
			dlg.ShowDialog(this.FindForm());
		}

		// Sends the command and Enter to a terminal.
		internal static void SendCommand(Form form, string command)
		{
			foreach (char c in command + "\r")
			{
				if (form is VMTerminal.VMTerminal)
				{
					((VMTerminal.VMTerminal)form).SetKey(c);
				}
				else
				{
					((CConsole)form).SetKey(c);
				}
			}
		}

		private void TileCascade(Rectangle rect)
		{
			ArrayList terms = GetTerminals();
			int width = rect.Width * 2 / 3;
			int height = rect.Height * 2 / 3;
			int steps = Math.Max(1, Math.Min((rect.Width - width) / OFFSET, (rect.Height - height) / OFFSET) + 1);
			for (int i = 0; i < terms.Count; i++)
			{
				int step = (i % steps) * OFFSET;
				SetBounds((Form)terms[i], new Rectangle(rect.X + step, rect.Y + step, width, height));
			}
		}

		// Windows one below the other, each the full width.
		private void TileHorizontal(Rectangle rect)
		{
			ArrayList terms = GetTerminals();
			for (int i = 0; i < terms.Count; i++)
			{
				int top = rect.Height * i / terms.Count;
				int bottom = rect.Height * (i + 1) / terms.Count;
				SetBounds((Form)terms[i], new Rectangle(rect.X, rect.Y + top, rect.Width, bottom - top));
			}
		}

		// Windows side by side, each the full height.
		private void TileVertical(Rectangle rect)
		{
			ArrayList terms = GetTerminals();
			for (int i = 0; i < terms.Count; i++)
			{
				int left = rect.Width * i / terms.Count;
				int right = rect.Width * (i + 1) / terms.Count;
				SetBounds((Form)terms[i], new Rectangle(rect.X + left, rect.Y, right - left, rect.Height));
			}
		}

		private static void SetBounds(Form term, Rectangle bounds)
		{
			term.WindowState = FormWindowState.Normal;
			term.Bounds = bounds;
		}

		private void MinimizeAll()
		{
			foreach (Form term in GetTerminals())
			{
				term.WindowState = FormWindowState.Minimized;
			}
		}

		private void RestoreAll(Rectangle rect)
		{
			foreach (Form term in GetTerminals())
			{
				// Under Mono a window the window manager iconified is mapped again only by a new Show,
				// and where the window manager keeps no _NET_WM_STATE it still reads as Normal; a
				// maximized window is left as it is.
				if (term.WindowState == FormWindowState.Maximized) continue;
				term.Hide();
				term.WindowState = FormWindowState.Normal;
				term.Show();
			}
		}
	}
}
