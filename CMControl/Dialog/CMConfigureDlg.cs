/*
 * Preferences (Tools > Preference...): the CMSystem settings, terminal colours and font, syslog
 * patterns; also opened on a port's page (InitMenu(2, port)) to edit that port's settings.
 * Changes go back through the device view (SaveRegistry, TermColorChange).
 *
 * Pages: 0 General (programs, device check), 1 Terminal (colours, font), 2 Port (only with a port:
 * name, TCP port, protocol, destination, written to VTS_PORT), then Log (log path and keep days,
 * syslog auto start, pattern detection and patterns).
 */
using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;

using CMControl.Library;

namespace CMControl.Dialog
{
	/// <summary>
	/// Edits the program-wide settings held as static fields of CMSystem and CMTerminalView, and
	/// optionally one port's row. The constructor builds every control and copies the current
	/// values in; InitMenu, called afterwards, adds the port page and fills it only when given a
	/// port. OK stores the port first and stops there if that fails. It then copies the controls
	/// back into the static fields and asks the device view to restart its device check, save the
	/// settings and recolour the terminals; Cancel writes nothing.
	/// </summary>
	public class CMConfigureDlg : Form
	{
		private CMDeviceView deviceView;
		/// <summary>
		/// Set by InitMenu; when non-null, OK also writes the port page to VTS_PORT and updates
		/// this object.
		/// </summary>
		private PORT_INFO port = null;

		private TabControl TabMain;
		private TabPage PageGeneral;
		private TabPage PageTerminal;
		private TabPage PagePort;
		private TabPage PageLog;

		// General
		private TextBox TxtXManager;
		private CheckBox ChkXStart;
		private TextBox TxtRemoteAccess;
		private CheckBox ChkExternalTerminal;
		private TextBox TxtTerminalPath;
		private TextBox TxtTerminalOption;
		private CheckBox ChkDefaultTelnet;
		private CheckBox ChkClusterPrimary;
		private CheckBox ChkCheckDevice;
		private NumericUpDown NumCheckInterval;

		// Terminal
		private Button BtnNormalFG;
		private Button BtnNormalBG;
		private Button BtnCommandFG;
		private Button BtnCommandBG;
		private ComboBox CboFontName;
		private NumericUpDown NumFontSize;

		// Port
		private TextBox TxtPortName;
		private NumericUpDown NumLocalPort;
		private ComboBox CboProtocol;
		private TextBox TxtDestIP;

		// Log
		private TextBox TxtLogPath;
		private NumericUpDown NumLogKeep;
		private CheckBox ChkSyslogAutoStart;
		private CheckBox ChkPatternDect;
		private TextBox TxtPattern;
		private Button BtnPatternAdd;
		private Button BtnPatternRemove;
		private ListBox LstPattern;

		private Button BtnOK;
		private Button BtnCancel;

		public CMConfigureDlg(CMDeviceView deviceView)
		{
			this.deviceView = deviceView;
			this.Text = "Preference";
			this.ClientSize = new Size(480, 380);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;

			// Must precede LoadSettings, which writes into the controls built here.
			InitializeComponent();
			LoadSettings();
		}

		// Opens on the given page (2: the port's settings).
		public void InitMenu(int page, PORT_INFO port)
		{
			this.port = port;

			if (port != null)
			{
				// InitializeComponent builds the port page but does not add it; it goes in at
				// index 2, between Terminal and Log, and the Contains check keeps a second call
				// from adding it twice.
				if (!TabMain.TabPages.Contains(PagePort)) TabMain.TabPages.Insert(2, PagePort);
				LoadPort();
			}
			// An out-of-range page is ignored; without a port, index 2 is the Log page, so
			// InitMenu(2, null) opens on Log.
			if (page >= 0 && page < TabMain.TabPages.Count) TabMain.SelectedIndex = page;
		}

		#region Layout

		private void InitializeComponent()
		{
			TabMain = new TabControl();
			TabMain.Name = "TabMain";
			TabMain.Location = new Point(8, 8);
			TabMain.Size = new Size(464, 326);

			// General
			PageGeneral = new TabPage("General");
			AddLabel(PageGeneral, "X-Window Manager", 12);
			TxtXManager = AddText(PageGeneral, "TxtXManager", 12);
			ChkXStart = AddCheck(PageGeneral, "ChkXStart", "Start the X-Window manager (X start)", 38);
			AddLabel(PageGeneral, "Remote access", 66);
			TxtRemoteAccess = AddText(PageGeneral, "TxtRemoteAccess", 66);
			ChkExternalTerminal = AddCheck(PageGeneral, "ChkExternalTerminal", "Use the external terminal", 96);
			AddLabel(PageGeneral, "Terminal program", 122);
			TxtTerminalPath = AddText(PageGeneral, "TxtTerminalPath", 122);
			AddLabel(PageGeneral, "Terminal option", 150);
			TxtTerminalOption = AddText(PageGeneral, "TxtTerminalOption", 150);
			ChkDefaultTelnet = AddCheck(PageGeneral, "ChkDefaultTelnet", "Telnet by default", 180);
			ChkClusterPrimary = AddCheck(PageGeneral, "ChkClusterPrimary", "Cluster primary", 206);
			ChkCheckDevice = AddCheck(PageGeneral, "ChkCheckDevice", "Check the devices every", 236);
			ChkCheckDevice.Width = 170;
			NumCheckInterval = AddNumber(PageGeneral, "NumCheckInterval", 190, 236, 1, 86400);
			AddLabel(PageGeneral, "seconds", 236).Left = 270;

			// Terminal
			PageTerminal = new TabPage("Terminal");
			AddLabel(PageTerminal, "Normal text", 12);
			BtnNormalFG = AddColor(PageTerminal, "BtnNormalFG", 12);
			AddLabel(PageTerminal, "Normal background", 42);
			BtnNormalBG = AddColor(PageTerminal, "BtnNormalBG", 42);
			AddLabel(PageTerminal, "Command text", 72);
			BtnCommandFG = AddColor(PageTerminal, "BtnCommandFG", 72);
			AddLabel(PageTerminal, "Command background", 102);
			BtnCommandBG = AddColor(PageTerminal, "BtnCommandBG", 102);
			AddLabel(PageTerminal, "Font", 138);
			CboFontName = new ComboBox();
			CboFontName.Name = "CboFontName";
			CboFontName.DropDownStyle = ComboBoxStyle.DropDown;
			CboFontName.Location = new Point(140, 138);
			CboFontName.Size = new Size(200, 21);
			foreach (FontFamily family in FontFamily.Families)
			{
				CboFontName.Items.Add(family.Name);
			}
			PageTerminal.Controls.Add(CboFontName);
			AddLabel(PageTerminal, "Size", 166);
			NumFontSize = AddNumber(PageTerminal, "NumFontSize", 140, 166, 6, 72);

			// Port
			PagePort = new TabPage("Port");
			AddLabel(PagePort, "Name", 12);
			TxtPortName = AddText(PagePort, "TxtPortName", 12);
			AddLabel(PagePort, "TCP port", 40);
			NumLocalPort = AddNumber(PagePort, "NumLocalPort", 140, 40, 1, 65535);
			AddLabel(PagePort, "Protocol", 68);
			CboProtocol = new ComboBox();
			CboProtocol.Name = "CboProtocol";
			CboProtocol.DropDownStyle = ComboBoxStyle.DropDownList;
			CboProtocol.Location = new Point(140, 68);
			CboProtocol.Size = new Size(100, 21);
			CboProtocol.Items.AddRange(new object[] { "Telnet", "SSH", "Raw" });
			PagePort.Controls.Add(CboProtocol);
			AddLabel(PagePort, "Destination", 96);
			TxtDestIP = AddText(PagePort, "TxtDestIP", 96);

			// Log
			PageLog = new TabPage("Log");
			AddLabel(PageLog, "Log folder", 12);
			TxtLogPath = AddText(PageLog, "TxtLogPath", 12);
			AddLabel(PageLog, "Keep (days)", 40);
			NumLogKeep = AddNumber(PageLog, "NumLogKeep", 140, 40, 1, 3650);
			ChkSyslogAutoStart = AddCheck(PageLog, "ChkSyslogAutoStart", "Start the syslog at login", 68);
			ChkPatternDect = AddCheck(PageLog, "ChkPatternDect", "Show syslog lines holding a pattern", 94);
			AddLabel(PageLog, "Pattern", 124);
			TxtPattern = AddText(PageLog, "TxtPattern", 124);
			TxtPattern.Width = 150;
			BtnPatternAdd = new Button();
			BtnPatternAdd.Name = "BtnPatternAdd";
			BtnPatternAdd.Text = "Add";
			BtnPatternAdd.Location = new Point(296, 123);
			BtnPatternAdd.Size = new Size(60, 23);
			BtnPatternAdd.Click += new EventHandler(BtnPatternAdd_Click);
			PageLog.Controls.Add(BtnPatternAdd);
			BtnPatternRemove = new Button();
			BtnPatternRemove.Name = "BtnPatternRemove";
			BtnPatternRemove.Text = "Remove";
			BtnPatternRemove.Location = new Point(362, 123);
			BtnPatternRemove.Size = new Size(70, 23);
			BtnPatternRemove.Click += new EventHandler(BtnPatternRemove_Click);
			PageLog.Controls.Add(BtnPatternRemove);
			LstPattern = new ListBox();
			LstPattern.Name = "LstPattern";
			LstPattern.Location = new Point(140, 152);
			LstPattern.Size = new Size(292, 134);
			PageLog.Controls.Add(LstPattern);

			TabMain.TabPages.Add(PageGeneral);
			TabMain.TabPages.Add(PageTerminal);
			TabMain.TabPages.Add(PageLog);

			BtnOK = new Button();
			BtnOK.Name = "BtnOK";
			BtnOK.Text = "OK";
			BtnOK.Location = new Point(304, 346);
			BtnOK.Size = new Size(80, 24);
			BtnOK.Click += new EventHandler(BtnOK_Click);

			BtnCancel = new Button();
			BtnCancel.Name = "BtnCancel";
			BtnCancel.Text = "Cancel";
			BtnCancel.DialogResult = DialogResult.Cancel;
			BtnCancel.Location = new Point(392, 346);
			BtnCancel.Size = new Size(80, 24);

			this.Controls.Add(TabMain);
			this.Controls.Add(BtnOK);
			this.Controls.Add(BtnCancel);
			this.CancelButton = BtnCancel;
		}

		private Label AddLabel(TabPage tab, string text, int y)
		{
			Label label = new Label();
			label.Text = text;
			// Offset by 3 so the text lines up with the 21-pixel field placed at the same y at x
			// 140.
			label.Location = new Point(12, y + 3);
			label.Size = new Size(126, 16);
			tab.Controls.Add(label);
			return label;
		}

		private TextBox AddText(TabPage tab, string name, int y)
		{
			TextBox text = new TextBox();
			text.Name = name;
			text.Location = new Point(140, y);
			text.Size = new Size(292, 21);
			tab.Controls.Add(text);
			return text;
		}

		private CheckBox AddCheck(TabPage tab, string name, string text, int y)
		{
			CheckBox check = new CheckBox();
			check.Name = name;
			check.Text = text;
			check.Location = new Point(12, y);
			check.Size = new Size(400, 20);
			tab.Controls.Add(check);
			return check;
		}

		/// <summary>
		/// The range matters: assigning Value outside Minimum..Maximum throws, which is why the
		/// loads go through Clamp.
		/// </summary>
		private NumericUpDown AddNumber(TabPage tab, string name, int x, int y, int min, int max)
		{
			NumericUpDown number = new NumericUpDown();
			number.Name = name;
			number.Minimum = min;
			number.Maximum = max;
			number.Location = new Point(x, y);
			number.Size = new Size(76, 21);
			tab.Controls.Add(number);
			return number;
		}

		/// <summary>
		/// The button's BackColor is the colour itself; BtnColor_Click changes it and SaveSettings
		/// reads it back.
		/// </summary>
		private Button AddColor(TabPage tab, string name, int y)
		{
			Button button = new Button();
			button.Name = name;
			button.Location = new Point(140, y - 2);
			button.Size = new Size(76, 23);
			button.FlatStyle = FlatStyle.Flat;
			button.Click += new EventHandler(BtnColor_Click);
			tab.Controls.Add(button);
			return button;
		}

		private static decimal Clamp(NumericUpDown number, decimal value)
		{
			// Example: a stored keep of 0 days becomes 1 in NumLogKeep's 1..3650 range, and 5000
			// becomes 3650.
			return Math.Max(number.Minimum, Math.Min(number.Maximum, value));
		}

		#endregion

		#region Load / Save

		private void LoadSettings()
		{
			TxtXManager.Text = CMSystem.SYSTEM_XMANGER_PATH;
			ChkXStart.Checked = CMSystem.SYSTEM_USE_XSTART.Equals("YES");
			TxtRemoteAccess.Text = CMSystem.SYSTEM_REMOTE_ACCESS_PATH;
			ChkExternalTerminal.Checked = CMSystem.SYSTEM_USE_EXTERNAL_TERMINAL;
			TxtTerminalPath.Text = CMSystem.SYSTEM_EXTERNAL_TERMINAL_PATH;
			TxtTerminalOption.Text = CMSystem.SYSTEM_EXTERNAL_TERMINAL_OPTION;
			ChkDefaultTelnet.Checked = CMSystem.SYSTEM_DEFAULT_TELNET.Equals("YES");
			ChkClusterPrimary.Checked = CMSystem.SYSTEM_CLUSTER_PRIMARY.Equals("YES");
			ChkCheckDevice.Checked = CMSystem.SYSTEM_CHECK_DEVICE;
			// Stored in milliseconds and shown in seconds: 30000 shows as 30, and SaveSettings
			// multiplies by 1000 again.
			NumCheckInterval.Value = Clamp(NumCheckInterval, CMSystem.SYSTEM_CHECK_INTERVAL / 1000);

			BtnNormalFG.BackColor = CMTerminalView.NormalFGC.Color;
			BtnNormalBG.BackColor = CMTerminalView.NormalBGC.Color;
			BtnCommandFG.BackColor = CMTerminalView.CommandFGC.Color;
			BtnCommandBG.BackColor = CMTerminalView.CommandBGC.Color;
			CboFontName.Text = CMTerminalView.Font_Name;
			int size;
			// Font_Size is text; anything that does not parse shows as 10.
			if (!Int32.TryParse(CMTerminalView.Font_Size, out size)) size = 10;
			NumFontSize.Value = Clamp(NumFontSize, size);

			TxtLogPath.Text = CMSystem.SYSTEM_LOG_PATH;
			NumLogKeep.Value = Clamp(NumLogKeep, CMSystem.SYSTEM_LOG_KEEP_CYCLE);
			ChkSyslogAutoStart.Checked = CMSystem.SYSTEM_SYSLOG_AUTO_START.Equals("YES");
			ChkPatternDect.Checked = CMSystem.SYSTEM_USE_PATTERN_DLG.Equals("YES");
			foreach (string pattern in CMSystem.PatternList)
			{
				LstPattern.Items.Add(pattern);
			}
		}

		private void LoadPort()
		{
			TxtPortName.Text = port.PortName;
			int localPort;
			// An unparsable LOCAL_PORT shows as 7000.
			if (!Int32.TryParse(port.LocalPort, out localPort)) localPort = 7000;
			NumLocalPort.Value = Clamp(NumLocalPort, localPort);
			// Maps LOCAL_PROTOCOL codes to CboProtocol's item order (Telnet, SSH, Raw): 3 to SSH,
			// 4 to Raw, any other to Telnet; SavePort maps them back and writes 0 for Telnet.
			switch (port.LocalProtocol.Trim())
			{
				case "3": CboProtocol.SelectedIndex = 1; break;
				case "4": CboProtocol.SelectedIndex = 2; break;
				default: CboProtocol.SelectedIndex = 0; break;
			}
			TxtDestIP.Text = port.DestIP;
		}

		/// <summary>
		/// Copies the controls into the static fields only, as trimmed text, YES/NO strings for the
		/// string flags and booleans for the rest.
		/// </summary>
		private void SaveSettings()
		{
			CMSystem.SYSTEM_XMANGER_PATH = TxtXManager.Text.Trim();
			CMSystem.SYSTEM_USE_XSTART = (ChkXStart.Checked ? "YES" : "NO");
			CMSystem.SYSTEM_REMOTE_ACCESS_PATH = TxtRemoteAccess.Text.Trim();
			CMSystem.SYSTEM_USE_EXTERNAL_TERMINAL = ChkExternalTerminal.Checked;
			CMSystem.SYSTEM_EXTERNAL_TERMINAL_PATH = TxtTerminalPath.Text.Trim();
			CMSystem.SYSTEM_EXTERNAL_TERMINAL_OPTION = TxtTerminalOption.Text.Trim();
			CMSystem.SYSTEM_DEFAULT_TELNET = (ChkDefaultTelnet.Checked ? "YES" : "NO");
			CMSystem.SYSTEM_CLUSTER_PRIMARY = (ChkClusterPrimary.Checked ? "YES" : "NO");
			CMSystem.SYSTEM_CHECK_DEVICE = ChkCheckDevice.Checked;
			CMSystem.SYSTEM_CHECK_INTERVAL = (int)NumCheckInterval.Value * 1000;

			CMTerminalView.NormalFGC.Color = BtnNormalFG.BackColor;
			CMTerminalView.NormalBGC.Color = BtnNormalBG.BackColor;
			CMTerminalView.CommandFGC.Color = BtnCommandFG.BackColor;
			CMTerminalView.CommandBGC.Color = BtnCommandBG.BackColor;
			CMTerminalView.Font_Name = CboFontName.Text.Trim();
			// Written with the invariant culture as plain digits, so LoadSettings can parse it
			// back.
			CMTerminalView.Font_Size = ((int)NumFontSize.Value).ToString(CultureInfo.InvariantCulture);

			CMSystem.SYSTEM_LOG_PATH = TxtLogPath.Text.Trim();
			CMSystem.SYSTEM_LOG_KEEP_CYCLE = (int)NumLogKeep.Value;
			CMSystem.SYSTEM_SYSLOG_AUTO_START = (ChkSyslogAutoStart.Checked ? "YES" : "NO");
			CMSystem.SYSTEM_USE_PATTERN_DLG = (ChkPatternDect.Checked ? "YES" : "NO");
			// A new list copied from the box, so later changes to the box do not touch
			// PatternList.
			CMSystem.PatternList = new ArrayList(LstPattern.Items);
		}

		// Writes the port page to VTS_PORT (a picked VTAL port: to the port it names); false when
		// it cannot be stored.
		private bool SavePort()
		{
			string name = TxtPortName.Text.Trim();
			if (name.Length == 0)
			{
				MessageBox.Show(this, "Enter the port name.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return false;
			}
			string localPort = ((int)NumLocalPort.Value).ToString();
			string protocol = (CboProtocol.SelectedIndex == 1 ? "3" : (CboProtocol.SelectedIndex == 2 ? "4" : "0"));
			string destIP = TxtDestIP.Text.Trim();

			// A VTAL port is updated through the owner device and port it names, not through its
			// own ids.
			bool picked = port.PortType.Equals("VTAL");
			int count = CMConnection.Execute(
				"UPDATE VTS_PORT SET PORT_NAME = ?, LOCAL_PORT = ?, LOCAL_PROTOCOL = ?, DEST_IP = ? WHERE DEVICE_ID = ? AND PORT_ID = ?",
				name, localPort, protocol, destIP,
				(picked ? port.OwnerDeviceID : port.DeviceID), (picked ? port.OwnerPortID : port.PortID));
			// No updated row means nothing changed: the dialog stays open and the PORT_INFO keeps
			// its old values.
			if (count <= 0)
			{
				MessageBox.Show(this, "The port settings could not be stored.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return false;
			}

			// Updated only after the row was written, so the object matches the database.
			port.PortName = name;
			port.LocalPort = localPort;
			port.LocalProtocol = protocol;
			port.DestIP = destIP;
			return true;
		}

		#endregion

		#region Events

		private void BtnColor_Click(object sender, EventArgs e)
		{
			Button button = (Button)sender;
			using (ColorDialog dialog = new ColorDialog())
			{
				dialog.Color = button.BackColor;
				// Cancelling the colour dialog leaves the button, and so the saved colour,
				// unchanged.
				if (dialog.ShowDialog(this) == DialogResult.OK) button.BackColor = dialog.Color;
			}
		}

		private void BtnPatternAdd_Click(object sender, EventArgs e)
		{
			string pattern = TxtPattern.Text.Trim();
			// Empty and already-listed patterns are ignored without a message; the comparison is
			// exact, so case variants are added separately.
			if (pattern.Length == 0 || LstPattern.Items.Contains(pattern)) return;
			// A pattern holding '|' is refused and left in the box for editing.
			if (pattern.IndexOf('|') >= 0)
			{
				MessageBox.Show(this, "A pattern cannot hold '|'.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}
			LstPattern.Items.Add(pattern);
			TxtPattern.Text = "";
		}

		private void BtnPatternRemove_Click(object sender, EventArgs e)
		{
			// Without a selection nothing is removed.
			if (LstPattern.SelectedIndex >= 0) LstPattern.Items.RemoveAt(LstPattern.SelectedIndex);
		}

		private void BtnOK_Click(object sender, EventArgs e)
		{
			if (port != null)
			{
				// The port is stored first; on failure the return leaves the dialog open and no
				// other setting is written.
				if (!SavePort()) return;
				deviceView.RaiseSelectDeviceChange(true);
			}

			// The static fields are written before the device view calls, so each call sees the
			// new values.
			SaveSettings();
			deviceView.StartDeviceCheck();
			deviceView.RaiseSaveRegistry();
			deviceView.RaiseTermColorChange();

			// Setting OK before Close lets the caller of ShowDialog tell a save from Cancel.
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		#endregion
	}
}
