/*
 * Holds the main form's controls: a status strip, three nested split containers for the device
 * tree, port list, terminal area and memo, a toolbar, and a classic main menu. InitializeComponent
 * in the other half of this partial class creates, nests and wires them, and the handlers there
 * switch menu items on or off by login state, by selected node type and by open terminal windows.
 * Some menu fields live in that other half, so the two halves together declare the full set.
 */
using System.Windows.Forms;

namespace ConsoleManager
{
	/// <summary>
	/// Summary description for ConsoleManager.
	/// </summary>
    public partial class ConsoleManager : CMManager
    {
        private System.Windows.Forms.StatusStrip StatusBar;
        private System.Windows.Forms.ToolStripStatusLabel TipStatus;
        /// <summary>
        /// Splits top from bottom: Panel1 holds MainVSplier and Panel2 holds MemoView, at a
        /// splitter distance of 361 out of 410 pixels.
        /// </summary>
        private System.Windows.Forms.SplitContainer MainHSpliter;
        /// <summary>
        /// Panel1 holds MainHVHSpliter with the device and port views, and Panel2 holds
        /// TerminalView. GetTerminalViewRect places terminals at DeviceView.Width + 8 to the right
        /// of the form's left edge.
        /// </summary>
        private System.Windows.Forms.SplitContainer MainVSplier;

        /// <summary>
        /// Its SelectDeviceChange event drives the Device menu: every item is disabled first, then
        /// re-enabled by the node's DeviceType. Its SaveRegistry event writes settings back through
        /// DestoryRegistry.
        /// </summary>
        private CMControl.CMDeviceView DeviceView;
        private System.Windows.Forms.SplitContainer MainHVHSpliter;
        private CMControl.CMMemoView MemoView;
        /// <summary>
        /// Its current Size becomes the width and height of the rectangle passed with each console
        /// connect and each Terminal menu command.
        /// </summary>
        private CMControl.CMTerminalView TerminalView;
    

        private System.Windows.Forms.ImageList ImgList_Toolbar;
        private System.Windows.Forms.ToolStrip ToolMenu;
        /// <summary>
        /// Shares its click handler with Mnu_FileLogin. The handler logs out when LoginStatus is
        /// true and otherwise runs the license check before the login dialog.
        /// </summary>
        private System.Windows.Forms.ToolStripButton TBtnLogin;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;

        private System.Windows.Forms.ToolStripButton TBtnImport;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton TBtnProbe;
        private System.Windows.Forms.ToolStripButton TBtnGetParameter;
        private System.Windows.Forms.ToolStripButton TBtnFirmware;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        /// <summary>
        /// The TerminalCheck timer, once a second, enables this only while the form owns at least
        /// one window.
        /// </summary>
        private System.Windows.Forms.ToolStripButton TBtnCommander;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripButton TBtnXManager;
        /// <summary>
        /// PortView_PortChange enables this only for NTXP ports, or for VTAL ports whose DeviceType
        /// is NTXP.
        /// </summary>
        private System.Windows.Forms.ToolStripButton TBtnRemote;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;

        private System.Windows.Forms.ToolStripButton TBtnLog;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
        private System.Windows.Forms.ToolStripButton TBtnAbout;

        private System.Windows.Forms.MainMenu MainMenu;
        private System.Windows.Forms.MenuItem Mnu_File;
        /// <summary>
        /// ConsoleManager_ChangeLoginStatus sets the Text to "&amp;Logout" after login and back to
        /// "&amp;Login" after logout.
        /// </summary>
        private System.Windows.Forms.MenuItem Mnu_FileLogin;
        private System.Windows.Forms.MenuItem Mnu_Separator_01;
        private System.Windows.Forms.MenuItem Mnu_FileChangePasswd;
        private System.Windows.Forms.MenuItem Mnu_Separator_02;
        /// <summary>
        /// InitMenuItem sets this to !LoginStatus, so exit is possible only while logged out.
        /// </summary>
        private System.Windows.Forms.MenuItem Mnu_FileExit;

        private System.Windows.Forms.MenuItem Mnu_Device;
        private System.Windows.Forms.MenuItem Mnu_DeviceConnect;
        private System.Windows.Forms.MenuItem Mnu_Separator10;
        private System.Windows.Forms.MenuItem Mnu_DeviceProbe;
        private System.Windows.Forms.MenuItem Mnu_DeviceGetParameter;

        private System.Windows.Forms.MenuItem Mnu_Separator12;
        private System.Windows.Forms.MenuItem Mnu_DeviceCommandReboot;
        private System.Windows.Forms.MenuItem Mnu_Separator17;
        private System.Windows.Forms.MenuItem Mnu_DeviceConnectHTTP;
        private System.Windows.Forms.MenuItem Mnu_DeviceConnectHTTPS;
        private System.Windows.Forms.MenuItem Mnu_DeviceConnectDevice;
        private System.Windows.Forms.MenuItem Mnu_DeviceNewGroup;
        private System.Windows.Forms.MenuItem Mnu_DeviceRename;
        private System.Windows.Forms.MenuItem Mnu_DeviceRemove;
        private System.Windows.Forms.MenuItem Mnu_Separator14;
        private System.Windows.Forms.MenuItem Mnu_DeviceGroups;
        private System.Windows.Forms.MenuItem Mnu_DeviceAddGroupDevice;
        private System.Windows.Forms.MenuItem Mnu_DeviceAddGroupPort;
        private System.Windows.Forms.MenuItem Mnu_Separator15;
        private System.Windows.Forms.MenuItem Mnu_DeviceNT;
        private System.Windows.Forms.MenuItem Mnu_DeviceAddNTDevice;
        private System.Windows.Forms.MenuItem Mnu_DeviceAddNTServer;
        private System.Windows.Forms.MenuItem Mnu_Separator16;
        private System.Windows.Forms.MenuItem Mnu_DeviceMemo;

        private System.Windows.Forms.MenuItem Mnu_Port;
        private System.Windows.Forms.MenuItem Mnu_PortConnect;
        /// <summary>
        /// Enabled by port type in PortView_PortChange. Hidden when an NTXP device node is
        /// selected.
        /// </summary>
        private System.Windows.Forms.MenuItem Mnu_PortConnectVts;
        private System.Windows.Forms.MenuItem Mnu_PortConnectRemote;
        private System.Windows.Forms.MenuItem Mnu_PortConnectXwindow;
        private System.Windows.Forms.MenuItem Mnu_PortConnectDirect;
        private System.Windows.Forms.MenuItem Mnu_Separator20;
        private System.Windows.Forms.MenuItem Mnu_PortRename;
        private System.Windows.Forms.MenuItem Mnu_PortRemove;
        private System.Windows.Forms.MenuItem Mnu_Separator21;
        private System.Windows.Forms.MenuItem Mnu_PortMemo;

        private System.Windows.Forms.MenuItem Mnu_Terminal;
        private System.Windows.Forms.MenuItem Mnu_TermCommandSender;
        private System.Windows.Forms.MenuItem Mnu_Separator30;
        private System.Windows.Forms.MenuItem Mnu_TermTileCascade;
        private System.Windows.Forms.MenuItem Mnu_TermTileHorizon;
        private System.Windows.Forms.MenuItem Mnu_TermTileVertical;
        private System.Windows.Forms.MenuItem Mnu_Separator31;
        private System.Windows.Forms.MenuItem Mnu_TermCloseAll;
        private System.Windows.Forms.MenuItem Mnu_TermMinimizeAll;
        private System.Windows.Forms.MenuItem Mnu_TermMaximizeAll;

        private System.Windows.Forms.MenuItem Mnu_Tools;
        private System.Windows.Forms.MenuItem Mnu_ToolsConf;
        private System.Windows.Forms.MenuItem Mnu_Log;
        private System.Windows.Forms.MenuItem Mnu_LogVTSLog;
        private System.Windows.Forms.MenuItem Mnu_LogSyslog;
        /// <summary>
        /// The Text doubles as the syslog state. The click handler starts the listener when the
        /// uppercased Text is "START", and login auto-start is skipped when it reads "STOP".
        /// </summary>
        private System.Windows.Forms.MenuItem Mnu_LogSyslogExec;
        private System.Windows.Forms.MenuItem menuItem4;
        private System.Windows.Forms.MenuItem Mnu_LogSyslogView;
        private System.Windows.Forms.MenuItem Mnu_Help;
        private System.Windows.Forms.MenuItem Mnu_HelpAbout;

        /// <summary>
        /// Raises PortChange, which resets and re-enables the Port menu by ItemType, and
        /// PortSetting, which opens the NT server dialog for NTXP ports and the configure dialog
        /// otherwise.
        /// </summary>
        private CMControl.CMPortView PortView;
        private MenuItem menuItem1;
    }
}
