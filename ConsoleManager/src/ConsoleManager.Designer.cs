using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using CMControl;
using CMControl.Library;
using CMControl.Dialog;
using System.Collections;
using ConsoleManager.Database;
using ConsoleManager.PortLive;
using ConsoleManager.PortLive.EventArguments;

namespace ConsoleManager
{
    public partial class ConsoleManager : CMManager
    {
        private System.Windows.Forms.MenuItem Mnu_DeviceConnectAll;
        private System.Windows.Forms.Timer NonClosedTimer;
        private System.Windows.Forms.Timer PatternTimer;
        private System.Windows.Forms.Timer SyslogRecoveryTimer;
        private System.Windows.Forms.MenuItem Mnu_PortPortReset;
        private System.Windows.Forms.MenuItem menuItem3;
        private System.Windows.Forms.MenuItem Mnu_DeviceFirmware;
        private System.Windows.Forms.MenuItem Mnu_FileBackup;
        private System.Windows.Forms.MenuItem Mnu_HelpRegistration;
        private System.Windows.Forms.MenuItem menuItem2;

        internal const uint MF_BYCOMMAND = 0x00000000;
        internal const uint SC_CLOSE = 0xF060;
        internal const uint MF_ENABLED = 0x00000000;
        internal const uint MF_GRAYED = 0x00000001;
        internal const uint MF_DISABLED = 0x00000002;
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        static extern bool EnableMenuItem(IntPtr hMenu, uint uIDEnableItem, uint uEnable);
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        internal static extern	int FindWindowEx(int hWnd1,int hWnd2,string lpsz1,string lpsz2);
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        internal static extern	int FindWindow(string lpClassName,string lpWindowName);
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        internal static extern int SetForegroundWindow(int hFindHwnd);

        internal static string APP_NAME = "VTS Manager - Selnonor Technologies, Inc.";
        private ArrayList TmpPatternList = null;
        private bool IsSyslogStarted = false;
        private ArrayList LogFileList = null;
        private System.Windows.Forms.Timer TerminalCheck;
        private MenuItem mnuToolsPortLiveCheck;
        private MenuItem menuItem5;
        private MenuItem mnuLogPortLiveCheckReport;
        private PortLiveCheckManager _portLiveCheckManager = null;
        private System.ComponentModel.IContainer components;
        public ConsoleManager()
        {
            CMControl.CMSystem.SYSTEM_PATH = System.IO.Directory.GetCurrentDirectory();

            // Events
            this.ChangeLoginStatus += new LoginStatusChangeEventHandler(ConsoleManager_ChangeLoginStatus);

            //
            // Required for Windows Form Designer support
            //
            this.InitializeComponent();
            this.Text = "SELNONOR VTS Manager - Selnonor Technologies, Inc.";

            //Syslog
            CMControl.CMSyslogManager.GetInstance().SyslogPatternDect += new SyslogPatternDectEventHandler(ConsoleManager_SyslogPatternDect);
            CMControl.CMSyslogManager.GetInstance().SyslogSocketClose += new SyslogSocketCloseEventHandler(ConsoleManager_SyslogSocketClose);
            DeviceView.SaveRegistry+=new SaveRegistryEventHandler(DeviceView_SaveRegistry);

            // ConsoleLib
            CMConnection.DeadDB+=new CantDBEventHandler(CMConnection_DeadDB);

            DatabaseManager.Instance.InitTable();
            InitRegistry();

            _portLiveCheckManager = new PortLiveCheckManager();
            _portLiveCheckManager.ExecuteLiveCheck = true;
            _portLiveCheckManager.NotifyLogEvent += new EventHandler<PortLiveCheckManagerNotifyLogEventArgs>(portLiveCheckManager_NotifyLogEvent);
            _portLiveCheckManager.Start();
        }

        private void CMConnection_DeadDB()
        {
            MessageBox.Show("데이터베이스에 연결되어있지 않습니다.", "VTS Manager", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            LoginStatus = false;
        }
        private void DeviceView_SaveRegistry( object sender)
        {
            this.DestoryRegistry();
        }

        public bool IsLogin()
        {
            return LoginStatus;
        }

        private void InitRegistry()
        {
            string tTmp = "";

            Screen MainScrn = Screen.PrimaryScreen;
            Rectangle scrnRect = MainScrn.WorkingArea;
            VMLicense.VMRegistry reg = new VMLicense.VMRegistry("SELNONOR");


            if (reg["VTSManager\\UsePatternDect"] == null)
            {
                reg["VTSManager\\UsePatternDect"] = "YES";
            }

            if (reg["VTSManager\\XManager"] == null)
            {
                reg["VTSManager\\XManager"] = "";
            }

            if (reg["VTSManager\\RemoteAccess"] == null)
            {
                reg["VTSManager\\RemoteAccess"] = "";
            }

            if (reg["VTSManager\\UseExternalTerminal"] == null)
            {
                reg["VTSManager\\UseExternalTerminal"] = "0";
            }

            if (reg["VTSManager\\ExternalTerminalPath"] == null)
            {
                reg["VTSManager\\ExternalTerminalPath"] = "";
            }

            if (reg["VTSManager\\ExternalTerminalOption"] == null)
            {
                reg["VTSManager\\ExternalTerminalOption"] = "";
            }

            if (reg["VTSManager\\WindowStatus"] == null)
            {
                reg["VTSManager\\WindowStatus"] =
                    scrnRect.X.ToString() + "," +
                    scrnRect.Y.ToString() + "," +
                    scrnRect.Width.ToString() + "," +
                    scrnRect.Height.ToString();
            }

            if (reg["VTSManager\\WindowMaximized"] == null)
            {
                reg["VTSManager\\WindowMaximized"] = "1";
            }

            if (reg["VTSManager\\SpliterPosition"] == null)
            {
                reg["VTSManager\\SpliterPosition"] =
                    "0," + (scrnRect.Height - 80).ToString() + ";" +
                    "400,0;" +
                    "0," + ((scrnRect.Height - 80) / 2).ToString();
            }

            if (reg["VTSManager\\PatternString"] == null)
            {
                reg["VTSManager\\PatternString"] = "";
            }

            if (reg["VTSManager\\LogPath"] == null)
            {
                reg["VTSManager\\LogPath"] = CMSystem.SYSTEM_PATH + "log\\";
            }

            if (reg["VTSManager\\LogKeepCycle"] == null)
            {
                reg["VTSManager\\LogKeepCycle"] = 30;
            }

            if (reg["VTSManager\\CheckDevice"] == null)
            {
                reg["VTSManager\\CheckDevice"] = 1;
            }

            if (reg["VTSManager\\CheckInterval"] == null)
            {
                reg["VTSManager\\CheckInterval"] = 180000;
            }

            if (reg["VTSManager\\DefaultTelnet"] == null)
            {
                reg["VTSManager\\DefaultTelnet"] = "NO";
            }

            if (reg["VTSManager\\SyslogAutoStart"] == null)
            {
                reg["VTSManager\\SyslogAutoStart"] = "NO";
            }

            if (reg["VTSManager\\ClusterPrimary"] == null)
            {
                reg["VTSManager\\ClusterPrimary"] = "NO";
            }

            if (reg["VTSManager\\Version"] == null)
            {
                reg["VTSManager\\Version"] = CMManager.VTS_VERSION;
            }

            if (reg["VTSManager\\UseXStart"] == null)
            {
                reg["VTSManager\\UseXStart"] = "NO";
            }

            if (reg["VTSManager\\AddpAddress"] == null)
            {
                reg["VTSManager\\AddpAddress"] = "224.0.5.128";
            }

            reg["VTSManager\\Mode"] = CMManager.VTS_TYPE;

            if (reg["VTSManager\\TermColor"] == null)
            {
                tTmp =
                    System.Drawing.Color.White.ToArgb().ToString() + "," +
                    System.Drawing.Color.Black.ToArgb().ToString() + "," +
                    System.Drawing.Color.LightGray.ToArgb().ToString() + "," +
                    System.Drawing.Color.Black.ToArgb().ToString();
                reg["VTSManager\\TermColor"] = tTmp;
            }
            if (reg["VTSManager\\TermFont"] == null)
            {
                reg["VTSManager\\TermFont"] = "Courier New,10";
            }

            CMControl.CMSystem.SYSTEM_CLUSTER_PRIMARY = reg["VTSManager\\ClusterPrimary"].ToString();
            CMControl.CMSystem.SYSTEM_USE_PATTERN_DLG = reg["VTSManager\\UsePatternDect"].ToString();
            CMControl.CMSystem.SYSTEM_XMANGER_PATH = reg["VTSManager\\XManager"].ToString();
            CMControl.CMSystem.SYSTEM_REMOTE_ACCESS_PATH = reg["VTSManager\\RemoteAccess"].ToString();
            CMControl.CMSystem.SYSTEM_USE_EXTERNAL_TERMINAL = false;

            if (reg["VTSManager\\UseExternalTerminal"].ToString().Equals("1"))
            {
                CMControl.CMSystem.SYSTEM_USE_EXTERNAL_TERMINAL = true;
            }

            CMControl.CMSystem.SYSTEM_EXTERNAL_TERMINAL_PATH = reg["VTSManager\\ExternalTerminalPath"].ToString();
            CMControl.CMSystem.SYSTEM_EXTERNAL_TERMINAL_OPTION = reg["VTSManager\\ExternalTerminalOption"].ToString();
            CMControl.CMSystem.SYSTEM_WINDOW_MAXIMIZE = Int32.Parse(reg["VTSManager\\WindowMaximized"].ToString());

            string[] sWindow = CMControl.CMSystem.Split(reg["VTSManager\\WindowStatus"].ToString(), ",");
            CMControl.CMSystem.SYSTEM_WINDOW_POS_X = Int32.Parse(sWindow[0]);
            CMControl.CMSystem.SYSTEM_WINDOW_POS_Y = Int32.Parse(sWindow[1]);
            CMControl.CMSystem.SYSTEM_WINDOW_SIZE_WIDTH = Int32.Parse(sWindow[2]);
            CMControl.CMSystem.SYSTEM_WNIDOW_SIZE_HEIGHT = Int32.Parse(sWindow[3]);

            string[] sSpliter = CMControl.CMSystem.Split(reg["VTSManager\\SpliterPosition"].ToString(), ";");
            string[] sHSpliter = CMControl.CMSystem.Split(sSpliter[0], ",");
            string[] sVHSpliter = CMControl.CMSystem.Split(sSpliter[1], ",");
            string[] sVHHSpliter = CMControl.CMSystem.Split(sSpliter[2], ",");
            CMControl.CMSystem.SYSTEM_HSPLITER_POS = new System.Drawing.Point(Int32.Parse(sHSpliter[0]), Int32.Parse(sHSpliter[1]));
            CMControl.CMSystem.SYSTEM_VHSPLITER_POS = new System.Drawing.Point(Int32.Parse(sVHSpliter[0]), Int32.Parse(sVHSpliter[1]));
            CMControl.CMSystem.SYSTEM_VHHSPLITER_POS = new System.Drawing.Point(Int32.Parse(sVHHSpliter[0]), Int32.Parse(sVHHSpliter[1]));

            CMControl.CMSystem.PatternList = CMControl.CMSystem.GetArrayList(CMControl.CMSystem.Split(reg["VTSManager\\PatternString"].ToString(), "|"));

            CMControl.CMSystem.SYSTEM_LOG_PATH = reg["VTSManager\\LogPath"].ToString();
            CMControl.CMSystem.SYSTEM_LOG_KEEP_CYCLE = Convert.ToInt32(reg["VTSManager\\LogKeepCycle"].ToString());
            CMControl.CMSystem.SYSTEM_DEFAULT_TELNET = reg["VTSManager\\DefaultTelnet"].ToString();
            CMControl.CMSystem.SYSTEM_SYSLOG_AUTO_START = reg["VTSManager\\SyslogAutoStart"].ToString();

            string[] sTmpColor = reg["VTSManager\\TermColor"].ToString().Split(new char[] { ',' });
            string[] sTmpFont = reg["VTSManager\\TermFont"].ToString().Split(new char[] { ',' });
            CMTerminalView.NormalFGC.Color = Color.FromArgb(Int32.Parse(sTmpColor[0]));
            CMTerminalView.NormalBGC.Color = Color.FromArgb(Int32.Parse(sTmpColor[1]));
            CMTerminalView.CommandFGC.Color = Color.FromArgb(Int32.Parse(sTmpColor[2]));
            CMTerminalView.CommandBGC.Color = Color.FromArgb(Int32.Parse(sTmpColor[3]));
            CMTerminalView.Font_Name = sTmpFont[0];
            CMTerminalView.Font_Size = sTmpFont[1];

            if (reg["VTSManager\\CheckDevice"].ToString().Equals("1"))
            {
                CMControl.CMSystem.SYSTEM_CHECK_DEVICE = true;
            }
            else
            {
                CMControl.CMSystem.SYSTEM_CHECK_DEVICE = false;
            }
            CMControl.CMSystem.SYSTEM_CHECK_INTERVAL = Convert.ToInt32(reg["VTSManager\\CheckInterval"].ToString());
            CMControl.CMSystem.SYSTEM_USE_XSTART = reg["VTSManager\\UseXStart"].ToString();
            CMControl.CMSystem.SYSTEM_ADDP_ADDRESS = reg["VTSManager\\AddpAddress"].ToString();
        }

        private void DestoryRegistry()
        {
            // Registry
            VMLicense.VMRegistry reg = new VMLicense.VMRegistry("SELNONOR");
            reg["VTSManager\\XManager"] = CMControl.CMSystem.SYSTEM_XMANGER_PATH;
            reg["VTSManager\\RemoteAccess"] = CMControl.CMSystem.SYSTEM_REMOTE_ACCESS_PATH;

            reg["VTSManager\\UseExternalTerminal"] = 0;

            if (CMSystem.SYSTEM_USE_EXTERNAL_TERMINAL) reg["VTSManager\\UseExternalTerminal"] = 1;

            reg["VTSManager\\ExternalTerminalPath"] = CMSystem.SYSTEM_EXTERNAL_TERMINAL_PATH;
            reg["VTSManager\\ExternalTerminalOption"] = CMSystem.SYSTEM_EXTERNAL_TERMINAL_OPTION;
            reg["VTSManager\\UsePatternDect"] = CMControl.CMSystem.SYSTEM_USE_PATTERN_DLG;

            CMControl.CMSystem.SYSTEM_WINDOW_MAXIMIZE = 0;
            if (this.WindowState == FormWindowState.Maximized)
            {
                CMControl.CMSystem.SYSTEM_WINDOW_MAXIMIZE = 1;
            }
            reg["VTSManager\\WindowStatus"] = this.Location.X + "," + this.Location.Y + "," + this.ClientSize.Width + "," + this.ClientSize.Height;
            reg["VTSManager\\WindowMaximized"] = CMControl.CMSystem.SYSTEM_WINDOW_MAXIMIZE.ToString();
            reg["VTSManager\\PatternString"] = CMControl.CMSystem.ArrayListToString(CMControl.CMSystem.PatternList);
            reg["VTSManager\\PatternString"] = CMControl.CMSystem.ArrayListToString(CMControl.CMSystem.PatternList);
            reg["VTSManager\\LogPath"] = CMControl.CMSystem.SYSTEM_LOG_PATH;
            reg["VTSManager\\LogKeepCycle"] = CMControl.CMSystem.SYSTEM_LOG_KEEP_CYCLE;
            reg["VTSManager\\TermColor"] =
                CMControl.CMTerminalView.NormalFGC.Color.ToArgb().ToString() + "," +
                CMControl.CMTerminalView.NormalBGC.Color.ToArgb().ToString() + "," +
                CMControl.CMTerminalView.CommandFGC.Color.ToArgb().ToString() + "," +
                CMControl.CMTerminalView.CommandBGC.Color.ToArgb().ToString();
            reg["VTSManager\\TermFont"] = CMControl.CMTerminalView.Font_Name + "," + CMControl.CMTerminalView.Font_Size;

            reg["VTSManager\\SyslogAutoStart"] = CMSystem.SYSTEM_SYSLOG_AUTO_START;
            reg["VTSManager\\DefaultTelnet"] = CMSystem.SYSTEM_DEFAULT_TELNET;

            reg["VTSManager\\ClusterPrimary"] = CMControl.CMSystem.SYSTEM_CLUSTER_PRIMARY;


            reg["VTSManager\\CheckDevice"] = 0;
            if (CMSystem.SYSTEM_CHECK_DEVICE)
            {
                reg["VTSManager\\CheckDevice"] = 1;
            }
            reg["VTSManager\\CheckInterval"] = CMSystem.SYSTEM_CHECK_INTERVAL;
            reg["VTSManager\\UseXStart"] = CMSystem.SYSTEM_USE_XSTART;
            reg["VTSManager\\AddpAddress"] = CMSystem.SYSTEM_ADDP_ADDRESS;
        }

        public void SaveInfo()
        {
            DestoryRegistry();
        }

        private void DeviceView_TermColorChange(object sender, EventArgs e)
        {
            TerminalView.ConsoleSetConf();
        }

        private void DeviceView_ConsoleConnect(object sender, ConsoleConnectEventArgs e)
        {
            TerminalView.ConsoleConnect(e, GetTerminalViewRect());
        }

        private void DeviceView_SelectDeviceChange(object sender, SelectDeviceChangeEventArgs e)
        {
            MemoView.SetMemo("", false);

            Mnu_DeviceConnectHTTP.Enabled = false;
            Mnu_DeviceConnectHTTPS.Enabled = false;
            Mnu_DeviceConnectAll.Enabled = false;
            Mnu_DeviceConnectDevice.Enabled = false;
            Mnu_DeviceProbe.Enabled = false;
            Mnu_DeviceGetParameter.Enabled = false;
            Mnu_DeviceFirmware.Enabled = false;
            Mnu_DeviceCommandReboot.Enabled = false;
            Mnu_DeviceNewGroup.Enabled = false;
            Mnu_DeviceRemove.Enabled = false;
            Mnu_DeviceRename.Enabled = false;
            Mnu_DeviceAddGroupDevice.Enabled = false;
            Mnu_DeviceAddGroupPort.Enabled = false;
            Mnu_DeviceAddNTDevice.Enabled = false;
            Mnu_DeviceAddNTServer.Enabled = false;
            Mnu_DeviceMemo.Enabled = false;

            Mnu_PortConnectVts.Visible = true;
            Mnu_PortConnectRemote.Visible = true;
            Mnu_PortConnectXwindow.Visible = true;
            Mnu_PortConnectDirect.Visible = true;

            try
            {
                if (e.Node == null) return;
                DEVICE_INFO devInfo = (CMControl.DEVICE_INFO)e.Node.Tag;

                this.MemoView.SetMemo(e.Memo, false);
                this.PortView_PortChange(this, new PortChangeEventArgs());

                if (e.Reload)
                {
                    this.PortView.SetDevice(devInfo);
                }
                else
                {
                    if (this.PortView.GetSelectedDevice() != null)
                    {
                        // other device type reload 
                        if (!this.PortView.GetSelectedDevice().Equals(devInfo.DeviceNo))
                        {
                            this.PortView.SetDevice(devInfo);
                        }
                        else
                        {
                            this.PortView.SetDevice(devInfo);
                        }
                    }
                }

                switch (devInfo.DeviceType)
                {
                    case "ROOT":
                        Mnu_DeviceProbe.Enabled = true;
                        Mnu_DeviceGetParameter.Enabled = true;
                        Mnu_DeviceFirmware.Enabled = true;
                        Mnu_PortConnectRemote.Visible = false;
                        break;

                    case "REAL":
                        Mnu_DeviceProbe.Enabled = true;
                        Mnu_DeviceGetParameter.Enabled = true;
                        Mnu_DeviceNewGroup.Enabled = true;
                        Mnu_DeviceFirmware.Enabled = true;
                        Mnu_PortConnectRemote.Visible = false;
                        break;

                    case "REAL_GRP":
                        Mnu_DeviceProbe.Enabled = true;
                        Mnu_DeviceGetParameter.Enabled = true;
                        Mnu_DeviceFirmware.Enabled = true;
                        Mnu_DeviceNewGroup.Enabled = true;
                        Mnu_DeviceRemove.Enabled = true;
                        Mnu_DeviceRename.Enabled = true;
                        Mnu_DeviceMemo.Enabled = true;
                        Mnu_PortConnectRemote.Visible = false;
                        break;

                    case "REAL_DEV":
                        Mnu_DeviceConnectHTTP.Enabled = true;
                        Mnu_DeviceConnectHTTPS.Enabled = true;
                        Mnu_DeviceConnectAll.Enabled = true;
                        Mnu_DeviceConnectDevice.Enabled = true;
                        Mnu_DeviceProbe.Enabled = true;
                        Mnu_DeviceGetParameter.Enabled = true;
                        Mnu_DeviceFirmware.Enabled = true;
                        Mnu_DeviceCommandReboot.Enabled = true;
                        Mnu_DeviceRemove.Enabled = true;
                        Mnu_DeviceRename.Enabled = true;
                        Mnu_DeviceMemo.Enabled = true;
                        Mnu_PortConnectRemote.Visible = false;
                        break;

                    case "VTAL":
                        Mnu_DeviceNewGroup.Enabled = true;
                        Mnu_DeviceAddGroupDevice.Enabled = true;
                        Mnu_PortConnectRemote.Visible = false;
                        break;

                    case "VTAL_GRP":
                        Mnu_DeviceNewGroup.Enabled = true;
                        Mnu_DeviceRemove.Enabled = true;
                        Mnu_DeviceRename.Enabled = true;
                        Mnu_DeviceAddGroupDevice.Enabled = true;
                        Mnu_DeviceMemo.Enabled = true;
                        break;

                    case "VTAL_DEV":
                        Mnu_DeviceConnectAll.Enabled = true;
                        Mnu_DeviceRemove.Enabled = true;
                        Mnu_DeviceRename.Enabled = true;
                        Mnu_DeviceAddGroupPort.Enabled = true;
                        Mnu_DeviceMemo.Enabled = true;
                        Mnu_PortConnectRemote.Visible = false;
                        break;

                    case "NTXP":
                        Mnu_DeviceNewGroup.Enabled = true;
                        Mnu_DeviceAddNTDevice.Enabled = true;
                        Mnu_PortConnectVts.Visible = false;
                        Mnu_PortConnectXwindow.Visible = false;
                        Mnu_PortConnectDirect.Visible = false;
                        break;

                    case "NTXP_GRP":
                        Mnu_DeviceNewGroup.Enabled = true;
                        Mnu_DeviceRemove.Enabled = true;
                        Mnu_DeviceRename.Enabled = true;
                        Mnu_DeviceAddNTDevice.Enabled = true;
                        Mnu_DeviceMemo.Enabled = true;
                        Mnu_PortConnectVts.Visible = false;
                        Mnu_PortConnectXwindow.Visible = false;
                        Mnu_PortConnectDirect.Visible = false;
                        break;

                    case "NTXP_DEV":
                        Mnu_DeviceConnectAll.Enabled = true;
                        Mnu_DeviceRemove.Enabled = true;
                        Mnu_DeviceRename.Enabled = true;
                        Mnu_DeviceAddNTServer.Enabled = true;
                        Mnu_DeviceMemo.Enabled = true;
                        Mnu_PortConnectVts.Visible = false;
                        Mnu_PortConnectXwindow.Visible = false;
                        Mnu_PortConnectDirect.Visible = false;
                        break;
                }

            }
            catch (System.Exception ex)
            {
                MessageBox.Show(ex.Message, "VTS Manager", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }
        }

        private void RefreshDevice(string type)
        {
            DeviceView.RefreshTreeInformation(type);
        }

        private void PortView_PortSetting(object sender, PortSettingEventArgs e)
        {
            if (e.PORT.PortType != null)
            {
                if (e.PORT.PortType.Equals("NTXP"))
                {
                    Mnu_DeviceAddNTServer_Click(this, new System.EventArgs());
                }
                else
                {
                    CMConfigureDlg configure = new CMConfigureDlg(DeviceView);
                    configure.InitMenu(2, e.PORT);
                    configure.ShowDialog(this);
                }
            }
            else
            {
                CMConfigureDlg configure = new CMConfigureDlg(DeviceView);
                configure.InitMenu(2, e.PORT);
                configure.ShowDialog(this);
            }
        }

        private void PortView_ConsoleConnect(object sender, ConsoleConnectEventArgs e)
        {
            this.TerminalView.ConsoleConnect(e, this.GetTerminalViewRect());
        }

        private void PortView_PortChange(object sender, PortChangeEventArgs e)
        {
            try
            {
                Mnu_PortConnectVts.Enabled = false;
                Mnu_PortConnectDirect.Enabled = false;
                Mnu_PortConnectRemote.Enabled = false;
                Mnu_PortConnectXwindow.Enabled = false;
                Mnu_PortConnectVts.Enabled = false;
                Mnu_PortPortReset.Enabled = false;
                Mnu_PortRename.Enabled = false;
                Mnu_PortRemove.Enabled = false;
                Mnu_PortMemo.Enabled = false;

                TBtnRemote.Enabled = false;
                TBtnXManager.Enabled = false;

                if (e.ItemType == null) return;
                if (e.ItemType.Equals("")) return;

                if (e.Item != null)
                {
                    this.MemoView.SetMemo(e.Memo, false);
                }

                switch (e.ItemType)
                {
                    case "MULTI":
                        if (e.PORT.PortNo != null)
                        {
                            Mnu_PortConnectVts.Enabled = true;
                        }
                        break;

                    case "REAL":
                        Mnu_PortConnectVts.Enabled = true;
                        Mnu_PortRename.Enabled = true;
                        Mnu_PortPortReset.Enabled = true;

                        if (!e.PORT.DestIP.Equals(""))
                        {
                            TBtnXManager.Enabled = true;
                            Mnu_PortConnectXwindow.Enabled = true;
                            if (!e.PORT.LocalPort.Equals(""))
                            {
                                Mnu_PortConnectDirect.Enabled = true;
                                Mnu_PortConnectDirect.Enabled = true;
                            }
                        }
                        Mnu_PortMemo.Enabled = true;
                        break;

                    case "NTXP":
                        Mnu_PortConnectRemote.Enabled = true;
                        TBtnRemote.Enabled = true;
                        Mnu_PortRename.Enabled = true;
                        Mnu_PortRemove.Enabled = true;
                        Mnu_PortMemo.Enabled = true;
                        break;

                    case "VTAL":
                        Mnu_PortConnectDirect.Enabled = true;
                        if (e.PORT.DeviceType.Equals("NTXP"))
                        {
                            Mnu_PortConnectRemote.Enabled = true;
                            TBtnRemote.Enabled = true;
                        }
                        else
                        {
                            if (e.PORT.DeviceType.Equals("REAL"))
                            {
                                Mnu_PortConnectVts.Enabled = true;
                                if (!e.PORT.DestIP.Equals(""))
                                {
                                    Mnu_PortConnectXwindow.Enabled = true;
                                    if (!e.PORT.LocalPort.Equals(""))
                                    {
                                        Mnu_PortConnectDirect.Enabled = true;
                                    }
                                }
                            }
                        }
                        Mnu_PortRemove.Enabled = true;
                        break;
                }
            }
            catch (System.Exception ex)
            {

            }
        }

        #region System Menu

        private void ConsoleManager_ChangeLoginStatus(object sender, LoginStatusChangeEventArgs e)
        {
            this.InitMenuItem();

            if (e.LoginStatus)
            {

                Mnu_FileLogin.Text = "&Logout";

                NonClosedTimer.Interval = 500;
                NonClosedTimer.Start();

                InitRegistry();
                DeviceView.InitDeviceTreeView();

                if (!CMSystem.DB_ALIVE)
                {
                    MessageBox.Show("데이터베이스에 연결되어있지 않습니다.", "VTS Manager", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    LoginStatus = false;
                }
                else
                {
                    if ((CMSystem.SYSTEM_SYSLOG_AUTO_START.Equals("YES")) && (!Mnu_LogSyslogExec.Text.ToUpper().Trim().Equals("STOP")))
                    {
                        Mnu_LogSyslogExec_Click(this, new System.EventArgs());
                    }
                }
                
            }
            else
            {
                NonClosedTimer.Stop();
                EnableMenuItem(GetSystemMenu(this.Handle, false), SC_CLOSE, MF_ENABLED);

                DeviceView.DestoryTreeView();
                PortView.SetClear();
                TerminalView.ConsoleClear();

                Mnu_FileLogin.Text = "&Login";
            }
        }

        private void InitMenuItem()
        {
            bool status = false;

            status = LoginStatus;

            Mnu_FileExit.Enabled = !status;
            Mnu_FileBackup.Enabled = status;
            Mnu_FileChangePasswd.Enabled = status;
            TBtnImport.Enabled = status;

            TBtnCommander.Enabled = status;
            TBtnFirmware.Enabled = status;
            TBtnGetParameter.Enabled = status;
            TBtnLog.Enabled = status;
            TBtnProbe.Enabled = status;
            TBtnRemote.Enabled = status;
            TBtnXManager.Enabled = status;

            Mnu_DeviceConnectAll.Enabled = status;
            Mnu_DeviceConnectDevice.Enabled = status;
            Mnu_DeviceConnectHTTP.Enabled = status;
            Mnu_DeviceConnectHTTPS.Enabled = status;

            Mnu_DeviceProbe.Enabled = status;
            Mnu_DeviceGetParameter.Enabled = status;
            Mnu_DeviceFirmware.Enabled = status;
            Mnu_DeviceCommandReboot.Enabled = status;
            Mnu_DeviceNewGroup.Enabled = status;
            Mnu_DeviceRemove.Enabled = status;
            Mnu_DeviceRename.Enabled = status;
            Mnu_DeviceAddGroupDevice.Enabled = status;
            Mnu_DeviceAddGroupPort.Enabled = status;
            Mnu_DeviceAddNTDevice.Enabled = status;
            Mnu_DeviceAddNTServer.Enabled = status;
            Mnu_DeviceMemo.Enabled = status;

            Mnu_PortConnectDirect.Enabled = status;
            Mnu_PortConnectRemote.Enabled = status;
            Mnu_PortPortReset.Enabled = status;
            Mnu_PortConnectVts.Enabled = status;
            Mnu_PortConnectXwindow.Enabled = status;
            Mnu_PortRemove.Enabled = status;
            Mnu_PortRename.Enabled = status;
            Mnu_PortMemo.Enabled = status;

            Mnu_TermCommandSender.Enabled = status;
            Mnu_TermTileCascade.Enabled = status;
            Mnu_TermTileHorizon.Enabled = status;
            Mnu_TermTileVertical.Enabled = status;
            Mnu_TermCloseAll.Enabled = status;
            Mnu_TermMinimizeAll.Enabled = status;
            Mnu_TermMaximizeAll.Enabled = status;

            Mnu_ToolsConf.Enabled = status;
            mnuToolsPortLiveCheck.Enabled = status;

            Mnu_LogSyslogExec.Enabled = status;
            Mnu_LogSyslogView.Enabled = status;
            Mnu_LogVTSLog.Enabled = status;
            mnuLogPortLiveCheckReport.Enabled = status;
        }

        private void TBtnLogin_Click(object sender, System.EventArgs e)
        {
            if (LoginStatus)
            {
                DeviceView.SaveDeviceInfo();
                DestoryRegistry();
                LoginStatus = false;
            }
            else
            {
                // 임시용-키체크
                if (VMLicense.VMLicenseManager.VaildLicense() != 1)
                {
                    VMLicense.VMEvaluationDlg VTSInfoDlg = new VMLicense.VMEvaluationDlg();
                    DialogResult retDialog = VTSInfoDlg.ShowDialog(this);
                    Application.DoEvents();

                    if (retDialog == DialogResult.OK)
                    {
                        this.InsertLicense();
                    }
                    else
                    {
                        if (retDialog == DialogResult.Ignore)
                        {
                            CMLoginDlg dlg = new CMLoginDlg();
                            dlg.ShowDialog(this);
                        }
                    }
                }
                else
                {
                    CMLoginDlg dlg = new CMLoginDlg();
                    dlg.ShowDialog(this);
                }
            }
        }

        private void InsertLicense()
        {
            // license setting
            VMLicense.VMLicenseDlg licenseDlg = new VMLicense.VMLicenseDlg();
            licenseDlg.ShowDialog(this);
        }

        private void InsertLicenseInfo()
        {
            VMLicense.VMLicenseKeyDlg LicenseKeyDlg = new VMLicense.VMLicenseKeyDlg();
            LicenseKeyDlg.ShowDialog(this);
        }

        private void Mnu_FileBackup_Click(object sender, System.EventArgs e)
        {
            DeviceView.SaveDeviceInfo();

            CMBackupDlg dlg = new CMBackupDlg();
            // An import ends with OK: the program then closes, as the dialog's message says.
            if (dlg.ShowDialog(this) == DialogResult.OK)
                ReConnection();
        }

        private void Mnu_FileChangePasswd_Click(object sender, System.EventArgs e)
        {
            CMChangePwdDlg dlg = new CMChangePwdDlg();
            dlg.ShowDialog(this);
        }

        private void Mnu_FileExit_Click(object sender, System.EventArgs e)
        {
            this.Close();
        }

        private void Mnu_ToolsConf_Click(object sender, System.EventArgs e)
        {
            CMControl.Dialog.CMConfigureDlg configure = new CMControl.Dialog.CMConfigureDlg(DeviceView);
            configure.ShowDialog(this);
        }

        private void Mnu_DeviceConnectAll_Click(object sender, System.EventArgs e)
        {
            DeviceView.ExecMenuItem(Mnu_DeviceConnectAll);
        }

        private void Mnu_DeviceConnectHTTP_Click(object sender, System.EventArgs e)
        {
            DeviceView.ExecMenuItem(Mnu_DeviceConnectHTTP);
        }

        private void Mnu_DeviceConnectHTTPS_Click(object sender, System.EventArgs e)
        {
            DeviceView.ExecMenuItem(Mnu_DeviceConnectHTTPS);
        }

        private void Mnu_DeviceConnectDevice_Click(object sender, System.EventArgs e)
        {
            DeviceView.ExecMenuItem(Mnu_DeviceConnectDevice);
        }

        private void Mnu_DeviceProbe_Click(object sender, System.EventArgs e)
        {
            DeviceView.ExecMenuItem(Mnu_DeviceProbe);
        }

        private void Mnu_DeviceGetParameter_Click(object sender, System.EventArgs e)
        {
            DeviceView.ExecMenuItem(Mnu_DeviceGetParameter);
        }

        private void Mnu_DeviceFirmware_Click(object sender, System.EventArgs e)
        {
            DeviceView.ExecMenuItem(Mnu_DeviceFirmware);
        }

        private void Mnu_DeviceCommandReboot_Click(object sender, System.EventArgs e)
        {
            DeviceView.ExecMenuItem(Mnu_DeviceCommandReboot);
        }

        private void Mnu_DeviceNewGroup_Click(object sender, System.EventArgs e)
        {
            DeviceView.ExecMenuItem(Mnu_DeviceNewGroup);
        }

        private void Mnu_DeviceRename_Click(object sender, System.EventArgs e)
        {
            DeviceView.ExecMenuItem(Mnu_DeviceRename);
        }

        private void Mnu_DeviceRemove_Click(object sender, System.EventArgs e)
        {
            DeviceView.ExecMenuItem(Mnu_DeviceRemove);
        }

        private void Mnu_DeviceAddGroupDevice_Click(object sender, System.EventArgs e)
        {
            DeviceView.ExecMenuItem(Mnu_DeviceAddGroupDevice);
        }

        private void Mnu_DeviceAddGroupPort_Click(object sender, System.EventArgs e)
        {
            DeviceView.ExecMenuItem(Mnu_DeviceAddGroupPort);
        }

        private void Mnu_DeviceAddNTDevice_Click(object sender, System.EventArgs e)
        {
            DeviceView.ExecMenuItem(Mnu_DeviceAddNTDevice);
        }

        private void Mnu_DeviceAddNTServer_Click(object sender, System.EventArgs e)
        {
            DeviceView.ExecMenuItem(Mnu_DeviceAddNTServer);
        }

        private void Mnu_DeviceMemo_Click(object sender, System.EventArgs e)
        {
            DeviceView.ExecMenuItem(Mnu_DeviceMemo);
        }

        private void Mnu_PortConnectVts_Click(object sender, System.EventArgs e)
        {
            PortView.ExecMenuItem(Mnu_PortConnectVts);
        }

        private void Mnu_PortConnectRemote_Click(object sender, System.EventArgs e)
        {
            PortView.ExecMenuItem(Mnu_PortConnectRemote);
        }

        private void Mnu_PortConnectXwindow_Click(object sender, System.EventArgs e)
        {
            PortView.ExecMenuItem(Mnu_PortConnectXwindow);
        }

        private void Mnu_PortConnectDirect_Click(object sender, System.EventArgs e)
        {
            PortView.ExecMenuItem(Mnu_PortConnectDirect);
        }

        private void Mnu_PortPortReset_Click(object sender, System.EventArgs e)
        {
            PortView.ExecMenuItem(Mnu_PortPortReset);
        }

        private void Mnu_PortRename_Click(object sender, System.EventArgs e)
        {
            PortView.ExecMenuItem(Mnu_PortRename);
        }

        private void Mnu_PortRemove_Click(object sender, System.EventArgs e)
        {
            PortView.ExecMenuItem(Mnu_PortRemove);
        }

        private void Mnu_PortSetting_Click(object sender, System.EventArgs e)
        {
            PortView.ExecPortSetting();
        }

        private void Mnu_PortMemo_Click(object sender, System.EventArgs e)
        {
            PortView.ExecMenuItem(Mnu_PortMemo);
        }

        private Rectangle GetTerminalViewRect()
        {
            int menuHeight = 30;
            int nx, ny, nw, nh;

            nx = this.Location.X + DeviceView.Width + 8;
            ny = this.Location.Y + menuHeight + (this.Size.Height - this.ClientRectangle.Height) - 8;
            nw = TerminalView.Size.Width;
            nh = TerminalView.Size.Height;
            return new Rectangle(nx, ny, nw, nh);
        }

        private void Mnu_TermCommandSender_Click(object sender, System.EventArgs e)
        {
            TerminalView.ExecMenuItem(Mnu_TermCommandSender, GetTerminalViewRect());
        }

        private void Mnu_TermTileCascade_Click(object sender, System.EventArgs e)
        {
            TerminalView.ExecMenuItem(Mnu_TermTileCascade, GetTerminalViewRect());
        }

        private void Mnu_TermTileHorizon_Click(object sender, System.EventArgs e)
        {
            TerminalView.ExecMenuItem(Mnu_TermTileHorizon, GetTerminalViewRect());
        }

        private void Mnu_TermTileVertical_Click(object sender, System.EventArgs e)
        {
            TerminalView.ExecMenuItem(Mnu_TermTileVertical, GetTerminalViewRect());
        }

        private void Mnu_TermCloseAll_Click(object sender, System.EventArgs e)
        {
            TerminalView.ExecMenuItem(Mnu_TermCloseAll, GetTerminalViewRect());
        }

        private void Mnu_TermMinimizeAll_Click(object sender, System.EventArgs e)
        {
            TerminalView.ExecMenuItem(Mnu_TermMinimizeAll, GetTerminalViewRect());
        }

        private void Mnu_TermMaximizeAll_Click(object sender, System.EventArgs e)
        {
            TerminalView.ExecMenuItem(Mnu_TermMaximizeAll, GetTerminalViewRect());
        }

        private void Mnu_LogVTSLog_Click(object sender, System.EventArgs e)
        {
            CMManagerLogDlg CMLDlg = new CMManagerLogDlg();
            CMLDlg.ShowDialog(this);
        }

        private void Mnu_LogSyslogExec_Click(object sender, System.EventArgs e)
        {
            if (Mnu_LogSyslogExec.Text.ToUpper().Trim().Equals("START"))
            {
                CMControl.CMSyslogManager.GetInstance().StartThread();

                PatternTimer.Interval = 1000;
                PatternTimer.Start();

                SyslogRecoveryTimer.Interval = 60000;
                SyslogRecoveryTimer.Start();

                IsSyslogStarted = true;
                Mnu_LogSyslogExec.Text = "Stop";
            }
            else
            {
                CMControl.CMSyslogManager.GetInstance().StopThread();
                PatternTimer.Stop();
                SyslogRecoveryTimer.Stop();
                IsSyslogStarted = false;
            }
        }

        private void Mnu_LogSyslogView_Click(object sender, System.EventArgs e)
        {
            CMSyslogViewDlg dlg = new CMSyslogViewDlg();
            dlg.ShowDialog(this);
        }

        private void ConsoleManager_SyslogSocketClose(object sender, SyslogSocketCloseEventArgs e)
        {
            if (IsSyslogStarted)
            {
                CMSyslogManager.GetInstance().StartThread();
            }
            else
            {
                PatternTimer.Stop();
                SyslogRecoveryTimer.Stop();
                Mnu_LogSyslogExec.Text = "Start";
            }
        }

        private void ConsoleManager_SyslogPatternDect(object sender, SyslogPatternDectEventArgs e)
        {
            string[] item;

            item = new string[6];
            item[0] = e.DeviceName;
            item[1] = e.PortName;
            item[2] = e.PatternString;
            item[3] = e.DectDate;
            item[4] = e.SysDirectory;
            item[5] = e.SysFile;

            if (TmpPatternList == null) { TmpPatternList = new ArrayList(); }
            if (CMControl.CMSystem.SYSTEM_USE_PATTERN_DLG.Equals("YES"))
            {
                TmpPatternList.Add(item);
            }
        }

        private void PatternTimer_Tick(object sender, System.EventArgs e)
        {
            if (TmpPatternList == null) return;
            if (TmpPatternList.Count > 0)
            {
                for (int i = TmpPatternList.Count - 1; i >= 0; i--)
                {
                    bool isExist = false;
                    string[] item = (string[])TmpPatternList[i];
                    string compare = item[0].ToUpper().Trim() + " - " + item[1].ToUpper().Trim();
                    for (int j = 0; j < OwnedForms.Length; j++)
                    {
                        if (OwnedForms[j].Text.ToUpper().Trim().Equals(compare))
                        {
                            isExist = true;
                        }
                    }

                    if (!isExist)
                    {
                        CMPatternDectDlg dlg = new CMPatternDectDlg();
                        dlg.SetData(item);
                        dlg.Owner = this;
                        dlg.Show(this);
                    }
                }
                TmpPatternList.Clear();
            }
        }

        private void SyslogRecoveryTimer_Tick(object sender, System.EventArgs e)
        {
            ArrayList deadFiles;
            VMLicense.VMRegistry reg = new VMLicense.VMRegistry("SELNONOR");

            int logLimit = CMSystem.SYSTEM_LOG_KEEP_CYCLE;
            string limitDate;

            DateTime now = DateTime.Now;
            limitDate = now.AddDays((logLimit * -1)).ToString("yyyyMMdd");

            deadFiles = GetFileList(CMSystem.SYSTEM_LOG_PATH, Int32.Parse(limitDate));

            for (int i = 0; i < deadFiles.Count; i++)
            {
                System.IO.File.Delete((string)deadFiles[i]);
            }
            if (!CMControl.CMSyslogManager.GetInstance().isAlive() && IsSyslogStarted)
            {
                CMControl.CMSyslogManager.GetInstance().StartThread();
            }
        }

        private ArrayList GetFileList(string path, int limit)
        {
            if (LogFileList == null) { LogFileList = new ArrayList(); }
            LogFileList.Clear();
            if (System.IO.Directory.Exists(path)) SearchDir(path);

            ArrayList result = new ArrayList();

            for (int i = 0; i < LogFileList.Count; i++)
            {
                string path1 = (string)LogFileList[i];

                int pos = path1.LastIndexOf("LOG_SYS_");
                if (pos > 0)
                {
                    pos += 8;
                    string tDate = path1.Substring(pos, 8);
                    if (Int32.Parse(tDate) <= limit)
                    {
                        result.Add(path1);
                    }

                }
            }

            return result;
        }

        private void SearchDir(string spath)
        {
            string[] files = System.IO.Directory.GetFiles(spath);
            for (int i = 0; i < files.Length; i++)
            {
                LogFileList.Add(files[i]);
            }

            string[] dirs = System.IO.Directory.GetDirectories(spath);
            for (int i = 0; i < dirs.Length; i++)
            {
                SearchDir(dirs[i]);
            }
        }

        private void Mnu_AboutRegistration_Click(object sender, System.EventArgs e)
        {
            CMControl.CMSyslogManager.GetInstance().StopThread();
        }

        private void Mnu_HelpAbout_Click(object sender, System.EventArgs e)
        {
            CMAboutDlg about = new CMAboutDlg();
            about.ShowDialog(this);
        }
        #endregion

        private void ConsoleManager_Load(object sender, System.EventArgs e)
        {
            LoginStatus = false;
            TerminalCheck.Start();
        }

        private void ConsoleManager_FormClosed(object sender, FormClosedEventArgs e)
        {
            TerminalCheck.Stop();
            _portLiveCheckManager.Stop();
        }

        private void NonClosedTimer_Tick( object sender, System.EventArgs e)
        {
            EnableMenuItem(GetSystemMenu(this.Handle, false), SC_CLOSE, MF_DISABLED);
        }

        private void Mnu_HelpRegistration_Click(object sender, System.EventArgs e)
        {
            VMLicense.VMLicenseDlg licenseDlg = new VMLicense.VMLicenseDlg();
            licenseDlg.ShowDialog(this);
        }

        internal void ReConnection()
        {
            this.DestoryRegistry();
            this.LoginStatus = false;
            this.Close();
        }

        private void TerminalCheck_Tick(object sender, EventArgs e)
        {
            bool isTerminal;

            isTerminal = (OwnedForms.Length > 0);

            Mnu_TermCommandSender.Enabled = isTerminal;
            Mnu_TermTileCascade.Enabled = isTerminal;
            Mnu_TermTileHorizon.Enabled = isTerminal;
            Mnu_TermTileVertical.Enabled = isTerminal;
            Mnu_TermCloseAll.Enabled = isTerminal;
            Mnu_TermMinimizeAll.Enabled = isTerminal;
            Mnu_TermMaximizeAll.Enabled = isTerminal;

            TBtnCommander.Enabled = isTerminal;
        }

        private void mnuToolsPortLiveCheck_Click(object sender, EventArgs e)
        {
            PortLiveCheck portLiveCheck = new PortLiveCheck();
            portLiveCheck.PortLiveConfigChangeEvent += new EventHandler<EventArgs>(portLiveCheck_PortLiveConfigChangeEvent);
            portLiveCheck.ShowDialog(this);
        }

        private void portLiveCheck_PortLiveConfigChangeEvent(object sender, EventArgs e)
        {
            _portLiveCheckManager.ReloadConfig = true;
        }

        private void portLiveCheckManager_NotifyLogEvent(object sender, PortLiveCheckManagerNotifyLogEventArgs e)
        {
            CMLogManager.GetInstance().SetLog(e.Log);
        }

        private void mnuLogPortLiveCheckReport_Click(object sender, EventArgs e)
        {
            PortLiveCheckReport portLiveCheckReport = new PortLiveCheckReport();
            portLiveCheckReport.ShowDialog(this);
        }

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConsoleManager));
            this.StatusBar = new System.Windows.Forms.StatusStrip();
            this.TipStatus = new System.Windows.Forms.ToolStripStatusLabel();
            this.MainHSpliter = new System.Windows.Forms.SplitContainer();
            this.MainVSplier = new System.Windows.Forms.SplitContainer();
            this.MainHVHSpliter = new System.Windows.Forms.SplitContainer();
            this.DeviceView = new CMControl.CMDeviceView();
            this.PortView = new CMControl.CMPortView();
            this.TerminalView = new CMControl.CMTerminalView();
            this.MemoView = new CMControl.CMMemoView();
            this.ImgList_Toolbar = new System.Windows.Forms.ImageList(this.components);
            this.ToolMenu = new System.Windows.Forms.ToolStrip();
            this.TBtnLogin = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.TBtnImport = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.TBtnProbe = new System.Windows.Forms.ToolStripButton();
            this.TBtnGetParameter = new System.Windows.Forms.ToolStripButton();
            this.TBtnFirmware = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.TBtnCommander = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.TBtnXManager = new System.Windows.Forms.ToolStripButton();
            this.TBtnRemote = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.TBtnLog = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.TBtnAbout = new System.Windows.Forms.ToolStripButton();
            this.MainMenu = new System.Windows.Forms.MainMenu(this.components);
            this.Mnu_File = new System.Windows.Forms.MenuItem();
            this.Mnu_FileLogin = new System.Windows.Forms.MenuItem();
            this.Mnu_Separator_01 = new System.Windows.Forms.MenuItem();
            this.Mnu_FileBackup = new System.Windows.Forms.MenuItem();
            this.Mnu_FileChangePasswd = new System.Windows.Forms.MenuItem();
            this.Mnu_Separator_02 = new System.Windows.Forms.MenuItem();
            this.Mnu_FileExit = new System.Windows.Forms.MenuItem();
            this.Mnu_Device = new System.Windows.Forms.MenuItem();
            this.Mnu_DeviceConnect = new System.Windows.Forms.MenuItem();
            this.Mnu_DeviceConnectAll = new System.Windows.Forms.MenuItem();
            this.Mnu_DeviceConnectHTTP = new System.Windows.Forms.MenuItem();
            this.Mnu_DeviceConnectHTTPS = new System.Windows.Forms.MenuItem();
            this.Mnu_DeviceConnectDevice = new System.Windows.Forms.MenuItem();
            this.Mnu_Separator10 = new System.Windows.Forms.MenuItem();
            this.Mnu_DeviceProbe = new System.Windows.Forms.MenuItem();
            this.Mnu_DeviceGetParameter = new System.Windows.Forms.MenuItem();
            this.Mnu_DeviceFirmware = new System.Windows.Forms.MenuItem();
            this.Mnu_Separator12 = new System.Windows.Forms.MenuItem();
            this.Mnu_DeviceCommandReboot = new System.Windows.Forms.MenuItem();
            this.Mnu_Separator17 = new System.Windows.Forms.MenuItem();
            this.Mnu_DeviceNewGroup = new System.Windows.Forms.MenuItem();
            this.Mnu_DeviceRename = new System.Windows.Forms.MenuItem();
            this.Mnu_DeviceRemove = new System.Windows.Forms.MenuItem();
            this.Mnu_Separator14 = new System.Windows.Forms.MenuItem();
            this.Mnu_DeviceGroups = new System.Windows.Forms.MenuItem();
            this.Mnu_DeviceAddGroupDevice = new System.Windows.Forms.MenuItem();
            this.Mnu_DeviceAddGroupPort = new System.Windows.Forms.MenuItem();
            this.Mnu_Separator15 = new System.Windows.Forms.MenuItem();
            this.Mnu_DeviceNT = new System.Windows.Forms.MenuItem();
            this.Mnu_DeviceAddNTDevice = new System.Windows.Forms.MenuItem();
            this.Mnu_DeviceAddNTServer = new System.Windows.Forms.MenuItem();
            this.Mnu_Separator16 = new System.Windows.Forms.MenuItem();
            this.Mnu_DeviceMemo = new System.Windows.Forms.MenuItem();
            this.Mnu_Port = new System.Windows.Forms.MenuItem();
            this.Mnu_PortConnect = new System.Windows.Forms.MenuItem();
            this.Mnu_PortConnectVts = new System.Windows.Forms.MenuItem();
            this.Mnu_PortConnectRemote = new System.Windows.Forms.MenuItem();
            this.Mnu_PortConnectXwindow = new System.Windows.Forms.MenuItem();
            this.Mnu_PortConnectDirect = new System.Windows.Forms.MenuItem();
            this.Mnu_Separator20 = new System.Windows.Forms.MenuItem();
            this.Mnu_PortPortReset = new System.Windows.Forms.MenuItem();
            this.menuItem3 = new System.Windows.Forms.MenuItem();
            this.Mnu_PortRename = new System.Windows.Forms.MenuItem();
            this.Mnu_PortRemove = new System.Windows.Forms.MenuItem();
            this.Mnu_Separator21 = new System.Windows.Forms.MenuItem();
            this.Mnu_PortMemo = new System.Windows.Forms.MenuItem();
            this.Mnu_Terminal = new System.Windows.Forms.MenuItem();
            this.Mnu_TermCommandSender = new System.Windows.Forms.MenuItem();
            this.Mnu_Separator30 = new System.Windows.Forms.MenuItem();
            this.Mnu_TermTileCascade = new System.Windows.Forms.MenuItem();
            this.Mnu_TermTileHorizon = new System.Windows.Forms.MenuItem();
            this.Mnu_TermTileVertical = new System.Windows.Forms.MenuItem();
            this.Mnu_Separator31 = new System.Windows.Forms.MenuItem();
            this.Mnu_TermCloseAll = new System.Windows.Forms.MenuItem();
            this.Mnu_TermMinimizeAll = new System.Windows.Forms.MenuItem();
            this.Mnu_TermMaximizeAll = new System.Windows.Forms.MenuItem();
            this.Mnu_Tools = new System.Windows.Forms.MenuItem();
            this.mnuToolsPortLiveCheck = new System.Windows.Forms.MenuItem();
            this.menuItem5 = new System.Windows.Forms.MenuItem();
            this.Mnu_ToolsConf = new System.Windows.Forms.MenuItem();
            this.Mnu_Log = new System.Windows.Forms.MenuItem();
            this.Mnu_LogVTSLog = new System.Windows.Forms.MenuItem();
            this.Mnu_LogSyslog = new System.Windows.Forms.MenuItem();
            this.Mnu_LogSyslogExec = new System.Windows.Forms.MenuItem();
            this.menuItem4 = new System.Windows.Forms.MenuItem();
            this.Mnu_LogSyslogView = new System.Windows.Forms.MenuItem();
            this.menuItem1 = new System.Windows.Forms.MenuItem();
            this.mnuLogPortLiveCheckReport = new System.Windows.Forms.MenuItem();
            this.Mnu_Help = new System.Windows.Forms.MenuItem();
            this.Mnu_HelpAbout = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.Mnu_HelpRegistration = new System.Windows.Forms.MenuItem();
            this.NonClosedTimer = new System.Windows.Forms.Timer(this.components);
            this.PatternTimer = new System.Windows.Forms.Timer(this.components);
            this.SyslogRecoveryTimer = new System.Windows.Forms.Timer(this.components);
            this.TerminalCheck = new System.Windows.Forms.Timer(this.components);
            this.StatusBar.SuspendLayout();
            this.MainHSpliter.Panel1.SuspendLayout();
            this.MainHSpliter.Panel2.SuspendLayout();
            this.MainHSpliter.SuspendLayout();
            this.MainVSplier.Panel1.SuspendLayout();
            this.MainVSplier.Panel2.SuspendLayout();
            this.MainVSplier.SuspendLayout();
            this.MainHVHSpliter.Panel1.SuspendLayout();
            this.MainHVHSpliter.Panel2.SuspendLayout();
            this.MainHVHSpliter.SuspendLayout();
            this.ToolMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // StatusBar
            // 
            this.StatusBar.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.TipStatus});
            this.StatusBar.Location = new System.Drawing.Point(0, 437);
            this.StatusBar.Name = "StatusBar";
            this.StatusBar.Size = new System.Drawing.Size(939, 22);
            this.StatusBar.TabIndex = 0;
            this.StatusBar.Text = "statusStrip1";
            // 
            // TipStatus
            // 
            this.TipStatus.Name = "TipStatus";
            this.TipStatus.Size = new System.Drawing.Size(83, 17);
            this.TipStatus.Text = "VTS Manager";
            // 
            // MainHSpliter
            // 
            this.MainHSpliter.Dock = System.Windows.Forms.DockStyle.Fill;
            this.MainHSpliter.Location = new System.Drawing.Point(0, 27);
            this.MainHSpliter.Name = "MainHSpliter";
            this.MainHSpliter.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // MainHSpliter.Panel1
            // 
            this.MainHSpliter.Panel1.Controls.Add(this.MainVSplier);
            // 
            // MainHSpliter.Panel2
            // 
            this.MainHSpliter.Panel2.Controls.Add(this.MemoView);
            this.MainHSpliter.Size = new System.Drawing.Size(939, 410);
            this.MainHSpliter.SplitterDistance = 361;
            this.MainHSpliter.TabIndex = 2;
            // 
            // MainVSplier
            // 
            this.MainVSplier.Dock = System.Windows.Forms.DockStyle.Fill;
            this.MainVSplier.Location = new System.Drawing.Point(0, 0);
            this.MainVSplier.Name = "MainVSplier";
            // 
            // MainVSplier.Panel1
            // 
            this.MainVSplier.Panel1.Controls.Add(this.MainHVHSpliter);
            // 
            // MainVSplier.Panel2
            // 
            this.MainVSplier.Panel2.Controls.Add(this.TerminalView);
            this.MainVSplier.Size = new System.Drawing.Size(939, 361);
            this.MainVSplier.SplitterDistance = 330;
            this.MainVSplier.TabIndex = 0;
            // 
            // MainHVHSpliter
            // 
            this.MainHVHSpliter.Dock = System.Windows.Forms.DockStyle.Fill;
            this.MainHVHSpliter.Location = new System.Drawing.Point(0, 0);
            this.MainHVHSpliter.Name = "MainHVHSpliter";
            this.MainHVHSpliter.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // MainHVHSpliter.Panel1
            // 
            this.MainHVHSpliter.Panel1.Controls.Add(this.DeviceView);
            // 
            // MainHVHSpliter.Panel2
            // 
            this.MainHVHSpliter.Panel2.Controls.Add(this.PortView);
            this.MainHVHSpliter.Size = new System.Drawing.Size(330, 361);
            this.MainHVHSpliter.SplitterDistance = 195;
            this.MainHVHSpliter.TabIndex = 0;
            // 
            // DeviceView
            // 
            this.DeviceView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.DeviceView.Font = new System.Drawing.Font("굴림", 9F);
            this.DeviceView.Location = new System.Drawing.Point(0, 0);
            this.DeviceView.Name = "DeviceView";
            this.DeviceView.Size = new System.Drawing.Size(330, 195);
            this.DeviceView.TabIndex = 0;
            this.DeviceView.TermColorChange += new CMControl.TermColorChangeEventHandler(this.DeviceView_TermColorChange);
            this.DeviceView.SelectDeviceChange += new CMControl.SelectDeviceChangeEventHandler(this.DeviceView_SelectDeviceChange);
            this.DeviceView.ConsoleConnect += new CMControl.ConsoleConnectEventHandler(this.DeviceView_ConsoleConnect);
            // 
            // PortView
            // 
            this.PortView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.PortView.Font = new System.Drawing.Font("굴림", 9F);
            this.PortView.Location = new System.Drawing.Point(0, 0);
            this.PortView.Name = "PortView";
            this.PortView.Size = new System.Drawing.Size(330, 162);
            this.PortView.TabIndex = 0;
            this.PortView.PortChange += new CMControl.PortChangeEventHandler(this.PortView_PortChange);
            this.PortView.PortSetting += new CMControl.PortSettingEventHandler(this.PortView_PortSetting);
            this.PortView.ConsoleConnect += new CMControl.ConsoleConnectEventHandler(this.PortView_ConsoleConnect);
            // 
            // TerminalView
            // 
            this.TerminalView.BackColor = System.Drawing.Color.FromArgb(149, 177, 226);
            this.TerminalView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TerminalView.Font = new System.Drawing.Font("굴림", 9F);
            this.TerminalView.Location = new System.Drawing.Point(0, 0);
            this.TerminalView.Name = "TerminalView";
            this.TerminalView.Size = new System.Drawing.Size(605, 361);
            this.TerminalView.TabIndex = 0;
            // 
            // MemoView
            // 
            this.MemoView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.MemoView.Font = new System.Drawing.Font("굴림", 9F);
            this.MemoView.Location = new System.Drawing.Point(0, 0);
            this.MemoView.Name = "MemoView";
            this.MemoView.Size = new System.Drawing.Size(939, 45);
            this.MemoView.TabIndex = 0;
            // 
            // ImgList_Toolbar
            // 
            this.ImgList_Toolbar.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("ImgList_Toolbar.ImageStream")));
            this.ImgList_Toolbar.TransparentColor = System.Drawing.Color.Silver;
            this.ImgList_Toolbar.Images.SetKeyName(0, "");
            this.ImgList_Toolbar.Images.SetKeyName(1, "");
            this.ImgList_Toolbar.Images.SetKeyName(2, "");
            this.ImgList_Toolbar.Images.SetKeyName(3, "");
            this.ImgList_Toolbar.Images.SetKeyName(4, "");
            this.ImgList_Toolbar.Images.SetKeyName(5, "");
            this.ImgList_Toolbar.Images.SetKeyName(6, "");
            this.ImgList_Toolbar.Images.SetKeyName(7, "");
            this.ImgList_Toolbar.Images.SetKeyName(8, "");
            this.ImgList_Toolbar.Images.SetKeyName(9, "");
            // 
            // ToolMenu
            // 
            this.ToolMenu.BackColor = System.Drawing.Color.Gainsboro;
            this.ToolMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.TBtnLogin,
            this.toolStripSeparator1,
            this.TBtnImport,
            this.toolStripSeparator2,
            this.TBtnProbe,
            this.TBtnGetParameter,
            this.TBtnFirmware,
            this.toolStripSeparator3,
            this.TBtnCommander,
            this.toolStripSeparator4,
            this.TBtnXManager,
            this.TBtnRemote,
            this.toolStripSeparator5,
            this.TBtnLog,
            this.toolStripSeparator6,
            this.TBtnAbout});
            this.ToolMenu.Location = new System.Drawing.Point(0, 0);
            this.ToolMenu.Name = "ToolMenu";
            this.ToolMenu.RenderMode = System.Windows.Forms.ToolStripRenderMode.Professional;
            this.ToolMenu.Size = new System.Drawing.Size(939, 27);
            this.ToolMenu.TabIndex = 4;
            this.ToolMenu.Text = "toolStrip1";
            // 
            // TBtnLogin
            // 
            this.TBtnLogin.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.TBtnLogin.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.TBtnLogin.Image = global::ConsoleManager.Properties.Resources.toolbar_01;
            this.TBtnLogin.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.TBtnLogin.ImageTransparentColor = System.Drawing.Color.Silver;
            this.TBtnLogin.Name = "TBtnLogin";
            this.TBtnLogin.Size = new System.Drawing.Size(23, 24);
            this.TBtnLogin.Text = "Login / Logout";
            this.TBtnLogin.Click += new System.EventHandler(this.TBtnLogin_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 27);
            // 
            // TBtnImport
            // 
            this.TBtnImport.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.TBtnImport.Image = global::ConsoleManager.Properties.Resources.toolbar_02;
            this.TBtnImport.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.TBtnImport.ImageTransparentColor = System.Drawing.Color.Silver;
            this.TBtnImport.Name = "TBtnImport";
            this.TBtnImport.Size = new System.Drawing.Size(25, 24);
            this.TBtnImport.Text = "Import / Export";
            this.TBtnImport.Click += new System.EventHandler(this.Mnu_FileBackup_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 27);
            // 
            // TBtnProbe
            // 
            this.TBtnProbe.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.TBtnProbe.Image = global::ConsoleManager.Properties.Resources.toolbar_03;
            this.TBtnProbe.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.TBtnProbe.ImageTransparentColor = System.Drawing.Color.Silver;
            this.TBtnProbe.Name = "TBtnProbe";
            this.TBtnProbe.Size = new System.Drawing.Size(24, 24);
            this.TBtnProbe.Text = "Probe";
            this.TBtnProbe.Click += new System.EventHandler(this.Mnu_DeviceProbe_Click);
            // 
            // TBtnGetParameter
            // 
            this.TBtnGetParameter.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.TBtnGetParameter.Image = global::ConsoleManager.Properties.Resources.ico_getparameter;
            this.TBtnGetParameter.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.TBtnGetParameter.ImageTransparentColor = System.Drawing.Color.Silver;
            this.TBtnGetParameter.Name = "TBtnGetParameter";
            this.TBtnGetParameter.Size = new System.Drawing.Size(24, 24);
            this.TBtnGetParameter.Text = "Get Parameters";
            this.TBtnGetParameter.Click += new System.EventHandler(this.Mnu_DeviceGetParameter_Click);
            // 
            // TBtnFirmware
            // 
            this.TBtnFirmware.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.TBtnFirmware.Image = global::ConsoleManager.Properties.Resources.toolbar_05;
            this.TBtnFirmware.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.TBtnFirmware.ImageTransparentColor = System.Drawing.Color.Silver;
            this.TBtnFirmware.Name = "TBtnFirmware";
            this.TBtnFirmware.Size = new System.Drawing.Size(24, 24);
            this.TBtnFirmware.Text = "Upgrade Firmware";
            this.TBtnFirmware.Click += new System.EventHandler(this.Mnu_DeviceFirmware_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 27);
            // 
            // TBtnCommander
            // 
            this.TBtnCommander.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.TBtnCommander.Image = global::ConsoleManager.Properties.Resources.toolbar_06;
            this.TBtnCommander.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.TBtnCommander.ImageTransparentColor = System.Drawing.Color.Silver;
            this.TBtnCommander.Name = "TBtnCommander";
            this.TBtnCommander.Size = new System.Drawing.Size(23, 24);
            this.TBtnCommander.Text = "Command Sender";
            this.TBtnCommander.Click += new System.EventHandler(this.Mnu_TermCommandSender_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 27);
            // 
            // TBtnXManager
            // 
            this.TBtnXManager.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.TBtnXManager.Image = global::ConsoleManager.Properties.Resources.toolbar_07;
            this.TBtnXManager.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.TBtnXManager.ImageTransparentColor = System.Drawing.Color.Silver;
            this.TBtnXManager.Name = "TBtnXManager";
            this.TBtnXManager.Size = new System.Drawing.Size(25, 24);
            this.TBtnXManager.Text = "Connect X-Window";
            this.TBtnXManager.Click += new System.EventHandler(this.Mnu_PortConnectXwindow_Click);
            // 
            // TBtnRemote
            // 
            this.TBtnRemote.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.TBtnRemote.Image = global::ConsoleManager.Properties.Resources.ico_remote;
            this.TBtnRemote.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.TBtnRemote.ImageTransparentColor = System.Drawing.Color.Silver;
            this.TBtnRemote.Name = "TBtnRemote";
            this.TBtnRemote.Size = new System.Drawing.Size(24, 24);
            this.TBtnRemote.Text = "Connect Remote Access";
            this.TBtnRemote.Click += new System.EventHandler(this.Mnu_PortConnectRemote_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(6, 27);
            // 
            // TBtnLog
            // 
            this.TBtnLog.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.TBtnLog.Image = global::ConsoleManager.Properties.Resources.ico_viewlog;
            this.TBtnLog.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.TBtnLog.ImageTransparentColor = System.Drawing.Color.Silver;
            this.TBtnLog.Name = "TBtnLog";
            this.TBtnLog.Size = new System.Drawing.Size(24, 24);
            this.TBtnLog.Text = "VTS Manager log";
            this.TBtnLog.Click += new System.EventHandler(this.Mnu_LogVTSLog_Click);
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new System.Drawing.Size(6, 27);
            // 
            // TBtnAbout
            // 
            this.TBtnAbout.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.TBtnAbout.Image = global::ConsoleManager.Properties.Resources.toolbar_10;
            this.TBtnAbout.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.TBtnAbout.ImageTransparentColor = System.Drawing.Color.Silver;
            this.TBtnAbout.Name = "TBtnAbout";
            this.TBtnAbout.Size = new System.Drawing.Size(24, 24);
            this.TBtnAbout.Text = "About VTS Manager";
            this.TBtnAbout.Click += new System.EventHandler(this.Mnu_HelpAbout_Click);
            // 
            // MainMenu
            // 
            this.MainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.Mnu_File,
            this.Mnu_Device,
            this.Mnu_Port,
            this.Mnu_Terminal,
            this.Mnu_Tools,
            this.Mnu_Log,
            this.Mnu_Help});
            // 
            // Mnu_File
            // 
            this.Mnu_File.Index = 0;
            this.Mnu_File.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.Mnu_FileLogin,
            this.Mnu_Separator_01,
            this.Mnu_FileBackup,
            this.Mnu_FileChangePasswd,
            this.Mnu_Separator_02,
            this.Mnu_FileExit});
            this.Mnu_File.Text = "&File";
            // 
            // Mnu_FileLogin
            // 
            this.Mnu_FileLogin.Index = 0;
            this.Mnu_FileLogin.Shortcut = System.Windows.Forms.Shortcut.F5;
            this.Mnu_FileLogin.Text = "&Login";
            this.Mnu_FileLogin.Click += new System.EventHandler(this.TBtnLogin_Click);
            // 
            // Mnu_Separator_01
            // 
            this.Mnu_Separator_01.Index = 1;
            this.Mnu_Separator_01.Text = "-";
            // 
            // Mnu_FileBackup
            // 
            this.Mnu_FileBackup.Index = 2;
            this.Mnu_FileBackup.Text = "Import / Export";
            this.Mnu_FileBackup.Click += new System.EventHandler(this.Mnu_FileBackup_Click);
            // 
            // Mnu_FileChangePasswd
            // 
            this.Mnu_FileChangePasswd.Enabled = false;
            this.Mnu_FileChangePasswd.Index = 3;
            this.Mnu_FileChangePasswd.Text = "Change &Password";
            this.Mnu_FileChangePasswd.Click += new System.EventHandler(this.Mnu_FileChangePasswd_Click);
            // 
            // Mnu_Separator_02
            // 
            this.Mnu_Separator_02.Index = 4;
            this.Mnu_Separator_02.Text = "-";
            // 
            // Mnu_FileExit
            // 
            this.Mnu_FileExit.Index = 5;
            this.Mnu_FileExit.Text = "E&xit";
            this.Mnu_FileExit.Click += new System.EventHandler(this.Mnu_FileExit_Click);
            // 
            // Mnu_Device
            // 
            this.Mnu_Device.Index = 1;
            this.Mnu_Device.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.Mnu_DeviceConnect,
            this.Mnu_Separator10,
            this.Mnu_DeviceProbe,
            this.Mnu_DeviceGetParameter,
            this.Mnu_DeviceFirmware,
            this.Mnu_Separator12,
            this.Mnu_DeviceCommandReboot,
            this.Mnu_Separator17,
            this.Mnu_DeviceNewGroup,
            this.Mnu_DeviceRename,
            this.Mnu_DeviceRemove,
            this.Mnu_Separator14,
            this.Mnu_DeviceGroups,
            this.Mnu_Separator15,
            this.Mnu_DeviceNT,
            this.Mnu_Separator16,
            this.Mnu_DeviceMemo});
            this.Mnu_Device.Text = "&Device";
            // 
            // Mnu_DeviceConnect
            // 
            this.Mnu_DeviceConnect.Index = 0;
            this.Mnu_DeviceConnect.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.Mnu_DeviceConnectAll,
            this.Mnu_DeviceConnectHTTP,
            this.Mnu_DeviceConnectHTTPS,
            this.Mnu_DeviceConnectDevice});
            this.Mnu_DeviceConnect.Text = "&Connect";
            // 
            // Mnu_DeviceConnectAll
            // 
            this.Mnu_DeviceConnectAll.Index = 0;
            this.Mnu_DeviceConnectAll.Text = "Connect &All";
            this.Mnu_DeviceConnectAll.Click += new System.EventHandler(this.Mnu_DeviceConnectAll_Click);
            // 
            // Mnu_DeviceConnectHTTP
            // 
            this.Mnu_DeviceConnectHTTP.Index = 1;
            this.Mnu_DeviceConnectHTTP.Text = "Web Interface HTTP";
            this.Mnu_DeviceConnectHTTP.Click += new System.EventHandler(this.Mnu_DeviceConnectHTTP_Click);
            // 
            // Mnu_DeviceConnectHTTPS
            // 
            this.Mnu_DeviceConnectHTTPS.Index = 2;
            this.Mnu_DeviceConnectHTTPS.Text = "Web Interface HTTPS";
            this.Mnu_DeviceConnectHTTPS.Click += new System.EventHandler(this.Mnu_DeviceConnectHTTPS_Click);
            // 
            // Mnu_DeviceConnectDevice
            // 
            this.Mnu_DeviceConnectDevice.Index = 3;
            this.Mnu_DeviceConnectDevice.Text = "Telnet/SSH/Raw";
            this.Mnu_DeviceConnectDevice.Click += new System.EventHandler(this.Mnu_DeviceConnectDevice_Click);
            // 
            // Mnu_Separator10
            // 
            this.Mnu_Separator10.Index = 1;
            this.Mnu_Separator10.Text = "-";
            // 
            // Mnu_DeviceProbe
            // 
            this.Mnu_DeviceProbe.Index = 2;
            this.Mnu_DeviceProbe.Text = "&Probe...";
            this.Mnu_DeviceProbe.Click += new System.EventHandler(this.Mnu_DeviceProbe_Click);
            // 
            // Mnu_DeviceGetParameter
            // 
            this.Mnu_DeviceGetParameter.Index = 3;
            this.Mnu_DeviceGetParameter.Text = "&Get Parameters...";
            this.Mnu_DeviceGetParameter.Click += new System.EventHandler(this.Mnu_DeviceGetParameter_Click);
            // 
            // Mnu_DeviceFirmware
            // 
            this.Mnu_DeviceFirmware.Index = 4;
            this.Mnu_DeviceFirmware.Text = "Upgrade Firmware...";
            this.Mnu_DeviceFirmware.Click += new System.EventHandler(this.Mnu_DeviceFirmware_Click);
            // 
            // Mnu_Separator12
            // 
            this.Mnu_Separator12.Index = 5;
            this.Mnu_Separator12.Text = "-";
            // 
            // Mnu_DeviceCommandReboot
            // 
            this.Mnu_DeviceCommandReboot.Index = 6;
            this.Mnu_DeviceCommandReboot.Text = "Reboot";
            this.Mnu_DeviceCommandReboot.Click += new System.EventHandler(this.Mnu_DeviceCommandReboot_Click);
            // 
            // Mnu_Separator17
            // 
            this.Mnu_Separator17.Index = 7;
            this.Mnu_Separator17.Text = "-";
            // 
            // Mnu_DeviceNewGroup
            // 
            this.Mnu_DeviceNewGroup.Index = 8;
            this.Mnu_DeviceNewGroup.Text = "&New Group";
            this.Mnu_DeviceNewGroup.Click += new System.EventHandler(this.Mnu_DeviceNewGroup_Click);
            // 
            // Mnu_DeviceRename
            // 
            this.Mnu_DeviceRename.Index = 9;
            this.Mnu_DeviceRename.Shortcut = System.Windows.Forms.Shortcut.F2;
            this.Mnu_DeviceRename.Text = "R&ename";
            this.Mnu_DeviceRename.Click += new System.EventHandler(this.Mnu_DeviceRename_Click);
            // 
            // Mnu_DeviceRemove
            // 
            this.Mnu_DeviceRemove.Index = 10;
            this.Mnu_DeviceRemove.Shortcut = System.Windows.Forms.Shortcut.Del;
            this.Mnu_DeviceRemove.Text = "Re&move";
            this.Mnu_DeviceRemove.Click += new System.EventHandler(this.Mnu_DeviceRemove_Click);
            // 
            // Mnu_Separator14
            // 
            this.Mnu_Separator14.Index = 11;
            this.Mnu_Separator14.Text = "-";
            // 
            // Mnu_DeviceGroups
            // 
            this.Mnu_DeviceGroups.Index = 12;
            this.Mnu_DeviceGroups.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.Mnu_DeviceAddGroupDevice,
            this.Mnu_DeviceAddGroupPort});
            this.Mnu_DeviceGroups.Text = "Groups...";
            // 
            // Mnu_DeviceAddGroupDevice
            // 
            this.Mnu_DeviceAddGroupDevice.Index = 0;
            this.Mnu_DeviceAddGroupDevice.Text = "Add Group Device";
            this.Mnu_DeviceAddGroupDevice.Click += new System.EventHandler(this.Mnu_DeviceAddGroupDevice_Click);
            // 
            // Mnu_DeviceAddGroupPort
            // 
            this.Mnu_DeviceAddGroupPort.Index = 1;
            this.Mnu_DeviceAddGroupPort.Text = "Add Port";
            this.Mnu_DeviceAddGroupPort.Click += new System.EventHandler(this.Mnu_DeviceAddGroupPort_Click);
            // 
            // Mnu_Separator15
            // 
            this.Mnu_Separator15.Index = 13;
            this.Mnu_Separator15.Text = "-";
            // 
            // Mnu_DeviceNT
            // 
            this.Mnu_DeviceNT.Index = 14;
            this.Mnu_DeviceNT.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.Mnu_DeviceAddNTDevice,
            this.Mnu_DeviceAddNTServer});
            this.Mnu_DeviceNT.Text = "Windows...";
            // 
            // Mnu_DeviceAddNTDevice
            // 
            this.Mnu_DeviceAddNTDevice.Index = 0;
            this.Mnu_DeviceAddNTDevice.Text = "Add Device";
            this.Mnu_DeviceAddNTDevice.Click += new System.EventHandler(this.Mnu_DeviceAddNTDevice_Click);
            // 
            // Mnu_DeviceAddNTServer
            // 
            this.Mnu_DeviceAddNTServer.Index = 1;
            this.Mnu_DeviceAddNTServer.Text = "Add Server";
            this.Mnu_DeviceAddNTServer.Click += new System.EventHandler(this.Mnu_DeviceAddNTServer_Click);
            // 
            // Mnu_Separator16
            // 
            this.Mnu_Separator16.Index = 15;
            this.Mnu_Separator16.Text = "-";
            // 
            // Mnu_DeviceMemo
            // 
            this.Mnu_DeviceMemo.Index = 16;
            this.Mnu_DeviceMemo.Text = "&Memo...";
            this.Mnu_DeviceMemo.Click += new System.EventHandler(this.Mnu_DeviceMemo_Click);
            // 
            // Mnu_Port
            // 
            this.Mnu_Port.Index = 2;
            this.Mnu_Port.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.Mnu_PortConnect,
            this.Mnu_Separator20,
            this.Mnu_PortPortReset,
            this.menuItem3,
            this.Mnu_PortRename,
            this.Mnu_PortRemove,
            this.Mnu_Separator21,
            this.Mnu_PortMemo});
            this.Mnu_Port.Text = "&Port";
            // 
            // Mnu_PortConnect
            // 
            this.Mnu_PortConnect.Index = 0;
            this.Mnu_PortConnect.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.Mnu_PortConnectVts,
            this.Mnu_PortConnectRemote,
            this.Mnu_PortConnectXwindow,
            this.Mnu_PortConnectDirect});
            this.Mnu_PortConnect.Text = "Connect";
            // 
            // Mnu_PortConnectVts
            // 
            this.Mnu_PortConnectVts.Index = 0;
            this.Mnu_PortConnectVts.Text = "&VTS Port";
            this.Mnu_PortConnectVts.Click += new System.EventHandler(this.Mnu_PortConnectVts_Click);
            // 
            // Mnu_PortConnectRemote
            // 
            this.Mnu_PortConnectRemote.Index = 1;
            this.Mnu_PortConnectRemote.Text = "Remote Desktop";
            this.Mnu_PortConnectRemote.Click += new System.EventHandler(this.Mnu_PortConnectRemote_Click);
            // 
            // Mnu_PortConnectXwindow
            // 
            this.Mnu_PortConnectXwindow.Index = 2;
            this.Mnu_PortConnectXwindow.Text = "X-Window Manager";
            this.Mnu_PortConnectXwindow.Click += new System.EventHandler(this.Mnu_PortConnectXwindow_Click);
            // 
            // Mnu_PortConnectDirect
            // 
            this.Mnu_PortConnectDirect.Index = 3;
            this.Mnu_PortConnectDirect.Text = "Direct Connect To Server";
            this.Mnu_PortConnectDirect.Click += new System.EventHandler(this.Mnu_PortConnectDirect_Click);
            // 
            // Mnu_Separator20
            // 
            this.Mnu_Separator20.Index = 1;
            this.Mnu_Separator20.Text = "-";
            // 
            // Mnu_PortPortReset
            // 
            this.Mnu_PortPortReset.Index = 2;
            this.Mnu_PortPortReset.Text = "Port Reset";
            this.Mnu_PortPortReset.Click += new System.EventHandler(this.Mnu_PortPortReset_Click);
            // 
            // menuItem3
            // 
            this.menuItem3.Index = 3;
            this.menuItem3.Text = "-";
            // 
            // Mnu_PortRename
            // 
            this.Mnu_PortRename.Index = 4;
            this.Mnu_PortRename.Shortcut = System.Windows.Forms.Shortcut.F2;
            this.Mnu_PortRename.Text = "Rename";
            this.Mnu_PortRename.Click += new System.EventHandler(this.Mnu_PortRename_Click);
            // 
            // Mnu_PortRemove
            // 
            this.Mnu_PortRemove.Index = 5;
            this.Mnu_PortRemove.Text = "Remove";
            this.Mnu_PortRemove.Click += new System.EventHandler(this.Mnu_PortRemove_Click);
            // 
            // Mnu_Separator21
            // 
            this.Mnu_Separator21.Index = 6;
            this.Mnu_Separator21.Text = "-";
            // 
            // Mnu_PortMemo
            // 
            this.Mnu_PortMemo.Index = 7;
            this.Mnu_PortMemo.Text = "Memo...";
            this.Mnu_PortMemo.Click += new System.EventHandler(this.Mnu_PortMemo_Click);
            // 
            // Mnu_Terminal
            // 
            this.Mnu_Terminal.Index = 3;
            this.Mnu_Terminal.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.Mnu_TermCommandSender,
            this.Mnu_Separator30,
            this.Mnu_TermTileCascade,
            this.Mnu_TermTileHorizon,
            this.Mnu_TermTileVertical,
            this.Mnu_Separator31,
            this.Mnu_TermCloseAll,
            this.Mnu_TermMinimizeAll,
            this.Mnu_TermMaximizeAll});
            this.Mnu_Terminal.Text = "&Terminal";
            // 
            // Mnu_TermCommandSender
            // 
            this.Mnu_TermCommandSender.Enabled = false;
            this.Mnu_TermCommandSender.Index = 0;
            this.Mnu_TermCommandSender.Shortcut = System.Windows.Forms.Shortcut.F12;
            this.Mnu_TermCommandSender.Text = "Command Sender";
            this.Mnu_TermCommandSender.Click += new System.EventHandler(this.Mnu_TermCommandSender_Click);
            // 
            // Mnu_Separator30
            // 
            this.Mnu_Separator30.Index = 1;
            this.Mnu_Separator30.Text = "-";
            // 
            // Mnu_TermTileCascade
            // 
            this.Mnu_TermTileCascade.Enabled = false;
            this.Mnu_TermTileCascade.Index = 2;
            this.Mnu_TermTileCascade.Text = "Cascade";
            this.Mnu_TermTileCascade.Click += new System.EventHandler(this.Mnu_TermTileCascade_Click);
            // 
            // Mnu_TermTileHorizon
            // 
            this.Mnu_TermTileHorizon.Enabled = false;
            this.Mnu_TermTileHorizon.Index = 3;
            this.Mnu_TermTileHorizon.Text = "Tile Horizontal";
            this.Mnu_TermTileHorizon.Click += new System.EventHandler(this.Mnu_TermTileHorizon_Click);
            // 
            // Mnu_TermTileVertical
            // 
            this.Mnu_TermTileVertical.Enabled = false;
            this.Mnu_TermTileVertical.Index = 4;
            this.Mnu_TermTileVertical.Text = "Tile Vertical";
            this.Mnu_TermTileVertical.Click += new System.EventHandler(this.Mnu_TermTileVertical_Click);
            // 
            // Mnu_Separator31
            // 
            this.Mnu_Separator31.Index = 5;
            this.Mnu_Separator31.Text = "-";
            // 
            // Mnu_TermCloseAll
            // 
            this.Mnu_TermCloseAll.Enabled = false;
            this.Mnu_TermCloseAll.Index = 6;
            this.Mnu_TermCloseAll.Text = "Close All";
            this.Mnu_TermCloseAll.Click += new System.EventHandler(this.Mnu_TermCloseAll_Click);
            // 
            // Mnu_TermMinimizeAll
            // 
            this.Mnu_TermMinimizeAll.Enabled = false;
            this.Mnu_TermMinimizeAll.Index = 7;
            this.Mnu_TermMinimizeAll.Text = "Minimize All";
            this.Mnu_TermMinimizeAll.Click += new System.EventHandler(this.Mnu_TermMinimizeAll_Click);
            // 
            // Mnu_TermMaximizeAll
            // 
            this.Mnu_TermMaximizeAll.Enabled = false;
            this.Mnu_TermMaximizeAll.Index = 8;
            this.Mnu_TermMaximizeAll.Text = "Restored All";
            this.Mnu_TermMaximizeAll.Click += new System.EventHandler(this.Mnu_TermMaximizeAll_Click);
            // 
            // Mnu_Tools
            // 
            this.Mnu_Tools.Index = 4;
            this.Mnu_Tools.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.mnuToolsPortLiveCheck,
            this.menuItem5,
            this.Mnu_ToolsConf});
            this.Mnu_Tools.Text = "T&ools";
            // 
            // mnuToolsPortLiveCheck
            // 
            this.mnuToolsPortLiveCheck.Index = 0;
            this.mnuToolsPortLiveCheck.Text = "Port Live Check...";
            this.mnuToolsPortLiveCheck.Click += new System.EventHandler(this.mnuToolsPortLiveCheck_Click);
            // 
            // menuItem5
            // 
            this.menuItem5.Index = 1;
            this.menuItem5.Text = "-";
            // 
            // Mnu_ToolsConf
            // 
            this.Mnu_ToolsConf.Index = 2;
            this.Mnu_ToolsConf.Text = "Preference...";
            this.Mnu_ToolsConf.Click += new System.EventHandler(this.Mnu_ToolsConf_Click);
            // 
            // Mnu_Log
            // 
            this.Mnu_Log.Index = 5;
            this.Mnu_Log.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.Mnu_LogVTSLog,
            this.Mnu_LogSyslog,
            this.menuItem1,
            this.mnuLogPortLiveCheckReport});
            this.Mnu_Log.Text = "&Log";
            // 
            // Mnu_LogVTSLog
            // 
            this.Mnu_LogVTSLog.Index = 0;
            this.Mnu_LogVTSLog.Text = "VTS Manager Log...";
            this.Mnu_LogVTSLog.Click += new System.EventHandler(this.Mnu_LogVTSLog_Click);
            // 
            // Mnu_LogSyslog
            // 
            this.Mnu_LogSyslog.Index = 1;
            this.Mnu_LogSyslog.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.Mnu_LogSyslogExec,
            this.menuItem4,
            this.Mnu_LogSyslogView});
            this.Mnu_LogSyslog.Text = "Syslog";
            // 
            // Mnu_LogSyslogExec
            // 
            this.Mnu_LogSyslogExec.Index = 0;
            this.Mnu_LogSyslogExec.Text = "Start";
            this.Mnu_LogSyslogExec.Click += new System.EventHandler(this.Mnu_LogSyslogExec_Click);
            // 
            // menuItem4
            // 
            this.menuItem4.Index = 1;
            this.menuItem4.Text = "-";
            // 
            // Mnu_LogSyslogView
            // 
            this.Mnu_LogSyslogView.Index = 2;
            this.Mnu_LogSyslogView.Text = "View Log";
            this.Mnu_LogSyslogView.Click += new System.EventHandler(this.Mnu_LogSyslogView_Click);
            // 
            // menuItem1
            // 
            this.menuItem1.Index = 2;
            this.menuItem1.Text = "-";
            // 
            // mnuLogPortLiveCheckReport
            // 
            this.mnuLogPortLiveCheckReport.Index = 3;
            this.mnuLogPortLiveCheckReport.Text = "Port Live Check Report...";
            this.mnuLogPortLiveCheckReport.Click += new System.EventHandler(this.mnuLogPortLiveCheckReport_Click);
            // 
            // Mnu_Help
            // 
            this.Mnu_Help.Index = 6;
            this.Mnu_Help.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.Mnu_HelpAbout,
            this.menuItem2,
            this.Mnu_HelpRegistration});
            this.Mnu_Help.Text = "&Help";
            // 
            // Mnu_HelpAbout
            // 
            this.Mnu_HelpAbout.Index = 0;
            this.Mnu_HelpAbout.Text = "&VTS Manager... ";
            this.Mnu_HelpAbout.Click += new System.EventHandler(this.Mnu_HelpAbout_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.Index = 1;
            this.menuItem2.Text = "-";
            // 
            // Mnu_HelpRegistration
            // 
            this.Mnu_HelpRegistration.Index = 2;
            this.Mnu_HelpRegistration.Text = "Registration...";
            this.Mnu_HelpRegistration.Click += new System.EventHandler(this.Mnu_HelpRegistration_Click);
            // 
            // NonClosedTimer
            // 
            this.NonClosedTimer.Tick += new System.EventHandler(this.NonClosedTimer_Tick);
            // 
            // PatternTimer
            // 
            this.PatternTimer.Tick += new System.EventHandler(this.PatternTimer_Tick);
            // 
            // SyslogRecoveryTimer
            // 
            this.SyslogRecoveryTimer.Tick += new System.EventHandler(this.SyslogRecoveryTimer_Tick);
            // 
            // TerminalCheck
            // 
            this.TerminalCheck.Enabled = true;
            this.TerminalCheck.Interval = 1000;
            this.TerminalCheck.Tick += new System.EventHandler(this.TerminalCheck_Tick);
            // 
            // ConsoleManager
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(939, 459);
            this.Controls.Add(this.MainHSpliter);
            this.Controls.Add(this.ToolMenu);
            this.Controls.Add(this.StatusBar);
            this.Font = new System.Drawing.Font("굴림", 9F);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Menu = this.MainMenu;
            this.Name = "ConsoleManager";
            this.Text = "VTS Manager - SELNONOR";
            this.WindowState = System.Windows.Forms.FormWindowState.Maximized;
            this.Load += new System.EventHandler(this.ConsoleManager_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.ConsoleManager_FormClosed);
            this.StatusBar.ResumeLayout(false);
            this.StatusBar.PerformLayout();
            this.MainHSpliter.Panel1.ResumeLayout(false);
            this.MainHSpliter.Panel2.ResumeLayout(false);
            this.MainHSpliter.ResumeLayout(false);
            this.MainVSplier.Panel1.ResumeLayout(false);
            this.MainVSplier.Panel2.ResumeLayout(false);
            this.MainVSplier.ResumeLayout(false);
            this.MainHVHSpliter.Panel1.ResumeLayout(false);
            this.MainHVHSpliter.Panel2.ResumeLayout(false);
            this.MainHVHSpliter.ResumeLayout(false);
            this.ToolMenu.ResumeLayout(false);
            this.ToolMenu.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
