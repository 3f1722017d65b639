/*
 * Hosts one remote terminal session in a Windows Forms window. The constructors build the helper
 * objects, each given this form, and pick a protocol handler; Start then applies the
 * configuration, sizing the window from font metrics, starts the handler and shows the form. Data
 * from the SSH client's DataReceivedEvent goes byte by byte through the parser into the
 * control-command engine, and the screen is then rendered and drawn. Keys reach the connection
 * through KeyDown (parser-encoded keys) and KeyPress (the protocol handler or raw characters).
 * Mouse, resize and menu handlers map pixels to rows and columns, drive the cell-block selection
 * and send window sizes. Closing runs Exit once and raises ConsoleCloseEvent.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Text;
using Garmeto.Client;

namespace Garmeto.Console
{
    public partial class CConsole : System.Windows.Forms.Form
    {
        #region Private Member Variable
        /// <summary>
        /// Client whose State, Send overloads and events are used for every protocol; m_Terminal
        /// only adds the protocol-specific connect, start and key handling on top of it.
        /// </summary>
        private Garmeto.Client.SSH m_SSH;
        private CConfig m_Config;
        private CDataStore m_DataStore;
        private CPalette m_Palette;
        private CCaret m_Caret;
        private CCellBlock m_CellBlock;
        private CScreen m_Screen;
        private CControlCommand m_ControlCommand;
        private CScrollingRegion m_ScrollingRegion;
        private CLineSize m_LineSize;
        private CCharacterSet m_CharacterSet;
        private CCharacterAttribute m_CharacterAttribute;
        private CLED m_LED;
        private CMode m_Mode;
        private CParser m_Parser;
        private CScrollBar m_ScrollBar;
        private CTerminal m_Terminal;
        private Guid m_Guid;
        /// <summary>
        /// Set once closing begins, so Exit and ConsoleCloseEvent run only once even when a
        /// disconnect or connect error calls Close again.
        /// </summary>
        private bool m_bClosed;
        /// <summary>
        /// True while the mouse is over the form; the wheel handler scrolls only then.
        /// </summary>
        private bool m_bMouseHover;
        /// <summary>
        /// Modifier states recorded by KeyDown and KeyUp; the mouse handlers read them to extend,
        /// word-select or switch to block selection.
        /// </summary>
        private bool m_bShiftDown;
        private bool m_bControlDown;
        private bool m_bAltDown;
        /// <summary>
        /// True between ResizeBegin and ResizeEnd, so Resize only updates the pixel size during a
        /// drag and leaves the grid alone until the drag ends.
        /// </summary>
        private bool m_bResizeBegin;
        /// <summary>
        /// Last row and column count applied to the screen; the resize handlers compare the freshly
        /// computed grid against these to decide whether to send a new size.
        /// </summary>
        private int m_nPreRows;
        private int m_nPreCols;
        #endregion
        #region Public Class & Structures
        /// <summary>
        /// Raised once from the Closing handler with this console's GUID and window title.
        /// </summary>
        public event ConsoleCloseDelegate ConsoleCloseEvent;
        #endregion
        #region Properties
        public Guid GUID { get { return m_Guid; } }
        public string HostName { get { return m_Config.HostName; } }
        public int Port { get { return m_Config.Port; } }
        public CConfig Config { get { return m_Config; } }
        /// <summary>
        /// These internal getters give code in the same assembly, including the helper objects that
        /// receive this form, access to each component.
        /// </summary>
        internal Garmeto.Client.SSH Ssh { get { return m_SSH; } }
        internal CDataStore DataStore { get { return m_DataStore; } }
        internal CPalette Palette { get { return m_Palette; } }
        internal CCaret Caret { get { return m_Caret; } }
        internal CCellBlock CellBlock { get { return m_CellBlock; } }
        internal CScreen Screen { get { return m_Screen; } }
        internal CControlCommand ControlCommand { get { return m_ControlCommand; } }
        internal CScrollingRegion ScrollingRegion { get { return m_ScrollingRegion; } }
        internal CLineSize LineSize { get { return m_LineSize; } }
        internal CCharacterSet CharacterSet { get { return m_CharacterSet; } }
        internal CCharacterAttribute CharacterAttribute { get { return m_CharacterAttribute; } }
        internal CLED LED { get { return m_LED; } }
        internal CMode Mode { get { return m_Mode; } }
        internal CParser Parser { get { return m_Parser; } }
        internal CScrollBar ScrollBar { get { return m_ScrollBar; } }
        #endregion
        #region Public Constructors & Destructors
        /// <summary>
        /// Builds a console with a fresh GUID. Create allocates every helper and the protocol
        /// handler; Init then initialises them and subscribes to the SSH client events; either
        /// failing closes the form.
        /// </summary>
        public CConsole(string strTermName, string strHostName, int nPort, EProtocol eProtocol)
        {
            // Turns off the Windows Forms check that throws when a control is touched from a
            // thread other than its creator; the setting is static, so it applies to every control
            // in the process.
            Control.CheckForIllegalCrossThreadCalls = false;
            InitializeComponent();

            // Set member variables to default
            m_Guid = Guid.NewGuid();
            m_bClosed = false;
            m_bMouseHover = false;
            m_bShiftDown = false;
            m_bControlDown = false;
            m_bAltDown = false;
            m_bResizeBegin = false;

            // Create console
            if (Create(strTermName, strHostName, nPort, eProtocol) == false)
                Close();

            // Init console
            if (Init() == false)
                Close();
        }
        /// <summary>
        /// Same as the other constructor but keeps a GUID supplied by the caller, so the console
        /// can be matched to an id the caller already holds.
        /// </summary>
        public CConsole(Guid guid, string strTermName, string strHostName, int nPort, EProtocol eProtocol)
        {
            Control.CheckForIllegalCrossThreadCalls = false;
            InitializeComponent();

            // Set member variables to default
            m_Guid = guid;
            m_bClosed = false;
            m_bMouseHover = false;
            m_bShiftDown = false;
            m_bControlDown = false;
            m_bAltDown = false;
            m_bResizeBegin = false;

            // Create console
            if (Create(strTermName, strHostName, nPort, eProtocol) == false)
                Close();

            // Init console
            if (Init() == false)
                Close();
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// Creates the configuration and all helpers, passing this form to each, and returns false
        /// on any exception. The helpers are only constructed here; their Init calls come later in
        /// Init, and sizing waits for Apply.
        /// </summary>
        bool Create(string strTermName, string strHostName, int nPort, EProtocol eProtocol)
        {
            try
            {
                m_Config = new CConfig();
                m_Config.Init();
                m_Config.TermName = strTermName;
                m_Config.HostName = strHostName;
                m_Config.Port = nPort;
                m_Config.Protocol = eProtocol;
                // Seeds the change-detection values with the configured grid so the first resize
                // compares against it.
                m_nPreRows = m_Config.Rows;
                m_nPreCols = m_Config.Cols;

                m_DataStore = new CDataStore(this);
                m_Palette = new CPalette(this);
                m_Caret = new CCaret(this);
                m_CellBlock = new CCellBlock(this);
                m_Screen = new CScreen(this);
                m_ControlCommand = new CControlCommand(this);
                m_ScrollingRegion = new CScrollingRegion(this);
                m_LineSize = new CLineSize(this);
                m_CharacterSet = new CCharacterSet(this);
                m_CharacterAttribute = new CCharacterAttribute(this);
                m_LED = new CLED(this);
                m_Mode = new CMode(this);
                m_Parser = new CParser(this);
                m_ScrollBar = new CScrollBar(this);

                this.SuspendLayout();
                // The scroll bar is added as a child control so it sits in the form's client area
                // next to the text.
                this.Controls.Add((Control)m_ScrollBar);
                this.ResumeLayout(false);
                // The three SSH protocol values get CSsh and PROT_RAW gets CRaw; every other value
                // falls through to CTelnet.
                if (m_Config.Protocol == EProtocol.PROT_SSH1 || m_Config.Protocol == EProtocol.PROT_SSH2 || m_Config.Protocol == EProtocol.PROT_SSHAUTO)
                    m_Terminal = new CSsh(this);
                else if (m_Config.Protocol == EProtocol.PROT_RAW)
                    m_Terminal = new CRaw(this);
                else
                    m_Terminal = new CTelnet(this);

                m_SSH = new Garmeto.Client.SSH();

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Sets the title, for example "vt100(host:22)", initialises every helper in the same order
        /// they were created, and subscribes to the SSH client events. The handler's own Init runs
        /// outside the try, and its result becomes the return value.
        /// </summary>
        bool Init()
        {
            // Initialize console
            try
            {
                Text = m_Config.TermName + "(" + m_Config.HostName + ":" + m_Config.Port.ToString() + ")";

                m_DataStore.Init();
                m_Palette.Init();
                m_Caret.Init();
                m_CellBlock.Init();
                m_Screen.Init();
                m_ControlCommand.Init();
                m_ScrollingRegion.Init();
                m_LineSize.Init();
                m_CharacterSet.Init();
                m_CharacterAttribute.Init();
                m_LED.Init();
                m_Mode.Init();
                m_Parser.Init();
                m_ScrollBar.Init();

                // Setup event handler
                m_SSH.ConnectedEvent += new Garmeto.Client.SSH.ConnectedDelegate(ConnectedEvent);
                m_SSH.DisconnectedEvent += new Garmeto.Client.SSH.DisconnectedDelegate(DisconnectedEvent);
                m_SSH.DataReceivedEvent += new Garmeto.Client.SSH.DataReceivedDelegate(DataReceivedEvent);
                m_SSH.StateChangedEvent += new Garmeto.Client.SSH.StateChangedDelegate(StateChangedEvent);
            }
            catch (Exception)
            {
                return false;
            }

            return m_Terminal.Init();
        }
        /// <summary>
        /// Pushes the configuration into each helper and sizes the window, called from Start before
        /// the connection starts. The font must be measured before any size is computed, and Size
        /// must be set before ClientSize is read for the screen.
        /// </summary>
        bool Apply()
        {
            try
            {
                this.BackColor = m_Config.FontBackColor;

                m_DataStore.SaveLines = m_Config.SaveLines;
                m_DataStore.Apply();

                m_Palette.FontForeColor = m_Config.FontForeColor;
                m_Palette.FontBackColor = m_Config.FontBackColor;
                m_Palette.CaretForeColor = m_Config.CaretForeColor;
                m_Palette.CaretBackColor = m_Config.CaretBackColor;
                m_Palette.Apply();

                m_Caret.Type = m_Config.CaretType;
                m_Caret.Show = m_Config.ShowCaret;
                m_Caret.Apply();

                m_CellBlock.SelectionMode = m_Config.SectionMode;
                m_CellBlock.Apply();

                // get font width and height
                Graphics gs = this.CreateGraphics();

                // Measures one character cell of the configured font; the width and height are
                // truncated to whole pixels below.
                SizeF size = CUtil.GetFontSize(gs, m_Config.FontName, m_Config.FontSize, m_Config.Font_Style, "Courier New", 10.0f);
                m_Config.FontWidth = (int)size.Width;
                m_Config.FontHeight = (int)size.Height;
                gs.Dispose();

                // set console size
                this.MinimumSize = ClientToWindowSize((m_Config.FontWidth + m_Config.ExtFontWidth) * m_Config.MinCols + m_ScrollBar.Width + m_Config.HorMargin * 2,
                    (m_Config.FontHeight + m_Config.ExtFontHeight) * m_Config.MinRows + m_Config.VerMargin * 2);
                // Example: FontWidth 8, ExtFontWidth 0, Cols 80, a scroll bar 16 wide and
                // HorMargin 2 give a client width of 8*80+16+4 = 660, which ClientToWindowSize
                // then grows by the frame.
                this.Size = ClientToWindowSize((m_Config.FontWidth + m_Config.ExtFontWidth) * m_Config.Cols + m_ScrollBar.Width + m_Config.HorMargin * 2,
                    (m_Config.FontHeight + m_Config.ExtFontHeight) * m_Config.Rows + m_Config.VerMargin * 2);
                m_Screen.ScreenWidth = this.ClientSize.Width;
                m_Screen.ScreenHeight = this.ClientSize.Height;
                m_Screen.FontName = m_Config.FontName;
                m_Screen.FontSize = m_Config.FontSize;
                m_Screen.Font_Style = m_Config.Font_Style;
                m_Screen.FontWidth = m_Config.FontWidth;
                m_Screen.FontHeight = m_Config.FontHeight;
                m_Screen.ExtFontWidth = m_Config.ExtFontWidth;
                m_Screen.ExtFontHeight = m_Config.ExtFontHeight;
                m_Screen.HorMargin = m_Config.HorMargin;
                m_Screen.VerMargin = m_Config.VerMargin;
                m_Screen.Rows = m_Config.Rows;
                m_Screen.Cols = m_Config.Cols;
                m_Screen.Apply();
                m_ControlCommand.Apply();
                m_ScrollingRegion.Apply();
                m_LineSize.Apply();
                m_CharacterSet.Apply();
                m_CharacterAttribute.Apply();
                m_LED.Apply();
                m_Mode.Apply();
                m_Parser.Apply();

                // Draw the blank screen
                m_Screen.Render();
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Unsubscribes from the SSH client first so no data arrives while the helpers are being
        /// torn down, then calls each helper's Exit and drops every reference. Draw, Paint and the
        /// resize handlers check for these nulls afterwards. Exceptions are swallowed.
        /// </summary>
        void Exit()
        {
            try
            {
                // Remove event handler
                m_SSH.ConnectedEvent -= new Garmeto.Client.SSH.ConnectedDelegate(ConnectedEvent);
                m_SSH.DisconnectedEvent -= new Garmeto.Client.SSH.DisconnectedDelegate(DisconnectedEvent);
                m_SSH.DataReceivedEvent -= new Garmeto.Client.SSH.DataReceivedDelegate(DataReceivedEvent);
                m_SSH.StateChangedEvent -= new Garmeto.Client.SSH.StateChangedDelegate(StateChangedEvent);

                m_Parser.Exit();
                m_ScrollingRegion.Exit();
                m_LineSize.Exit();
                m_CharacterSet.Exit();
                m_CharacterAttribute.Exit();
                m_LED.Exit();
                m_Mode.Exit();
                m_ControlCommand.Exit();
                m_Screen.Exit();
                m_CellBlock.Exit();
                m_Caret.Exit();
                m_Palette.Exit();
                m_DataStore.Exit();
                m_ScrollBar.Exit();
                m_Terminal.Exit();

                m_Parser = null;
                m_ScrollingRegion = null;
                m_LineSize = null;
                m_CharacterSet = null;
                m_CharacterAttribute = null;
                m_LED = null;
                m_Mode = null;
                m_ControlCommand = null;
                m_Screen = null;
                m_CellBlock = null;
                m_Caret = null;
                m_Palette = null;
                m_DataStore = null;
                m_ScrollBar = null;
                m_Terminal = null;
                m_SSH = null;
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Renders the screen into its buffer and then flips it to the window. Returns false when
        /// the screen is gone after Exit, when the form is minimised, or when either step throws.
        /// </summary>
        internal bool Draw()
        {
            // make sure the display handle is valid
            if (m_Screen == null || this.WindowState == FormWindowState.Minimized)
                return false;

            try
            {
                m_Screen.Render();
                m_Screen.Flip();
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Converts a wanted client size to a window size using the frame the window has now: with
        /// a window of 218x185 and client area 202x146 the frame is 16x39, so a 660x400 client
        /// needs 676x439.
        /// </summary>
        Size ClientToWindowSize(int nWidth, int nHeight)
        {
            int nBorderWidth = Size.Width - ClientSize.Width;
            int nBorderHeight = Size.Height - ClientSize.Height;

            return new Size(nWidth + nBorderWidth, nHeight + nBorderHeight);
        }
        /// <summary>
        /// Inverse of ClientToWindowSize, subtracting the current frame thickness from a window
        /// size.
        /// </summary>
        Size WindowToClientSize(int nWidth, int nHeight)
        {
            int nBorderWidth = Size.Width - ClientSize.Width;
            int nBorderHeight = Size.Height - ClientSize.Height;

            return new Size(nWidth - nBorderWidth, nHeight - nBorderHeight);
        }
        /// <summary>
        /// Integer division drops leftover pixels: VerMargin 2, FontHeight 15 and ExtFontHeight 1
        /// make a 404-pixel height (404-4)/16 = 25 rows.
        /// </summary>
        int HeightToRow(int nHeight)
        {
            return (nHeight - m_Config.VerMargin * 2) / (m_Config.FontHeight + m_Config.ExtFontHeight);
        }
        /// <summary>
        /// Same as HeightToRow for columns: HorMargin 2 and a cell 8 wide turn 644 pixels into
        /// (644-4)/8 = 80 columns.
        /// </summary>
        int WidthToCol(int nWidth)
        {
            return (nWidth - m_Config.HorMargin * 2) / (m_Config.FontWidth + m_Config.ExtFontWidth);
        }
        /// <summary>
        /// Inverse of HeightToRow: 25 rows with the values above give 4 + 16*25 = 404 pixels.
        /// </summary>
        int RowToHeight(int nRows)
        {
            return m_Config.VerMargin * 2 + (m_Config.FontHeight + m_Config.ExtFontHeight) * nRows;
        }
        int ColToWidth(int nCols)
        {
            return m_Config.HorMargin * 2 + (m_Config.FontWidth + m_Config.ExtFontWidth) * nCols;
        }
        #endregion
        #region SSH Event Handling Methods
        /// <summary>
        /// Hands the outcome to the protocol handler, which gets true when Args.Error is null. If
        /// the handler returns true it has dealt with the event; otherwise a connect error closes
        /// the form unless closing is already under way.
        /// </summary>
        private void ConnectedEvent(object Sender, Garmeto.Client.SSH.ConnectedArgs Args)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Garmeto.Client.SSH.ConnectedDelegate(ConnectedEvent), Sender, Args);
                return;
            }
            if (m_Terminal.Connected(Args.Error == null ? true : false))
                return;

            //  if there is an error, disconnect
            if (Args.Error != null && !m_bClosed)
                this.Close();
        }
        /// <summary>
        /// A dropped connection closes the window, unless the Closing handler has already run.
        /// </summary>
        private void DisconnectedEvent(object Sender, EventArgs Args)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Garmeto.Client.SSH.DisconnectedDelegate(DisconnectedEvent), Sender, Args);
                return;
            }
            if (!m_bClosed)
                Close();
        }
        /// <summary>
        /// Takes the received bytes on the client's thread and hands them, in the order they came,
        /// to the window's own thread, which alone may draw.
        /// </summary>
        private void DataReceivedEvent(object Sender, Garmeto.Client.SSH.DataReceivedArgs Args)
        {
            // Get the data
            byte[] vbyData = m_SSH.ReceiveData();

            BeginInvoke(new Action<byte[]>(DataReceived), vbyData);
        }
        /// <summary>
        /// Processes one batch of received bytes between ReceiveStart and ReceiveEnd. Each byte is
        /// cast to a char on its own and given to the parser; when Decode returns true the byte
        /// belonged to a control sequence and any finished command runs, otherwise the byte is
        /// stored as text.
        /// </summary>
        private void DataReceived(byte[] vbyData)
        {
            try
            {
                m_ControlCommand.ReceiveStart();
                for (int i = 0; i < vbyData.Length; i++)
                {
                    try
                    {
                        // NULL chars are skipped
                        if (vbyData[i] == 0)
                            continue;
                        else if (m_Parser.Decode((char)vbyData[i]))
                        {
                            // Zero means Decode took the byte but no command is complete yet, so
                            // nothing runs until the sequence ends.
                            if (m_Parser.ContronCommand != 0)
                                m_ControlCommand.Execute(m_Parser.ContronCommand, m_Parser.CommandParameter);
                        }
                        else
                        {
                            m_ControlCommand.AddChar(vbyData[i]);

                            // try to add to the hangul only once
                            m_ControlCommand.Execute((uint)20, new int[] { 1 });
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                // Closes the batch, then drops any selection, since the cells it marked may now
                // hold different text, and redraws once for the whole batch instead of per byte.
                m_ControlCommand.ReceiveEnd();

                // Clear cell block for receving
                m_CellBlock.Clear();

                // Draw the console
                Draw();
            }
            catch (Exception)
            {
            }
        }
        private void StateChangedEvent(object Sender, Garmeto.Client.SSH.StateChangedArgs Args)
        {
        }
        #endregion
        #region Windows Event Handling Methods
        /// <summary>
        /// Double buffering, user painting and painting only in WM_PAINT together make the form
        /// draw itself in one pass; this works with the empty OnPaintBackground below.
        /// </summary>
        private void CConsole_Load(object sender, System.EventArgs e)
        {
            // Prevent the screen from flickering by double buffering
            SetStyle(ControlStyles.DoubleBuffer, true);
            SetStyle(ControlStyles.UserPaint, true);
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
        }
        /// <summary>
        /// Runs once: the flag is set before Exit so Close calls made while tearing down return at
        /// once. The close event carries the GUID and the current title.
        /// </summary>
        private void CConsole_Closing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            if (m_bClosed)
                return;

            m_bClosed = true;

            // Exit the console
            Exit();

            // Occur close event
            if (ConsoleCloseEvent != null)
            {
                ConsoleCloseEventArgs Args = new ConsoleCloseEventArgs();
                Args.guid = m_Guid;
                Args.strName = this.Text;
                ConsoleCloseEvent(this, Args);
            }
        }
        /// <summary>
        /// Entry points for feeding keys from outside; they go through the same handlers as real
        /// keystrokes. The int overload casts to char, so 13 becomes '\r'.
        /// </summary>
        public void SetKey(int key)
        {
            SetKey((char)key);
        }
        public void SetKey(char key)
        {
            this.CConsole_KeyPress(this, new KeyPressEventArgs(key));
        }
        public void SetKey(KeyEventArgs e)
        {
            this.CConsole_KeyDown(this, e);
        }
        public void SetKey(KeyPressEventArgs e)
        {
            this.CConsole_KeyPress(this, e);
        }
        private void CConsole_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Records the modifier state that the mouse handlers read. The selection below
            // survives Shift, Ctrl or Alt pressed alone (ControlKey equals LButton|ShiftKey and
            // Menu equals RButton|ShiftKey in the Keys enum) and the Hanja and Kana mode keys, so
            // Shift-click extension still works; any other key clears it.
            m_bShiftDown = e.Shift;
            m_bControlDown = e.Control;
            m_bAltDown = e.Alt;

            // remain selected text area while pressing shift key
            if (e.KeyData != (Keys.ShiftKey | Keys.Shift) && e.KeyData != (Keys.LButton | Keys.ShiftKey | Keys.Control)
                && e.KeyData != Keys.HanjaMode && e.KeyData != (Keys.RButton | Keys.ShiftKey | Keys.Alt) && e.KeyData != Keys.KanaMode)
                m_CellBlock.Clear();

            if (m_SSH.State != Garmeto.Client.SSH.States.Connected)
                return;

            // The parser turns the key code into the bytes that key sends, for keys such as
            // arrows; a null result sends nothing here and leaves printable characters to
            // KeyPress.
            byte[] vbyData = m_Parser.Encode(e.KeyValue);
            if (vbyData != null)
                m_SSH.Send(vbyData);
        }

        // for only ASCII character
        private void CConsole_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
        {
            // Clear cell block
            m_CellBlock.Clear();

            // The protocol handler sees the character first; true means it consumed it and nothing
            // more is sent.
            if (m_Terminal.KeyPress(e))
                return;

            // Send the data
            if (m_SSH.State != Garmeto.Client.SSH.States.Connected)
                return;

            try
            {
                // Sends the single character in the system default ANSI code page, the same
                // encoding used for copy and paste.
                string strTemp = e.KeyChar + "";

                // used only send() function
                m_SSH.Send(Encoding.Default.GetBytes(strTemp));
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Refreshes the modifier flags so releasing Shift, Ctrl or Alt stops the mouse handlers
        /// treating it as held.
        /// </summary>
        private void CConsole_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            m_bShiftDown = e.Shift;
            m_bControlDown = e.Control;
            m_bAltDown = e.Alt;

            if (m_SSH.State != Garmeto.Client.SSH.States.Connected)
                return;
        }
        /// <summary>
        /// Only copies the already rendered buffer onto the paint surface; rendering itself happens
        /// in Draw, so repaints after the window is uncovered are cheap.
        /// </summary>
        private void CConsole_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            if (m_Screen == null)
                return;

            try
            {
                m_Screen.Flip(e.Graphics);
            }
            catch (System.InvalidOperationException)
            {
                // if screen continues to be resized, this exception occurs
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Leaving this empty stops the background being erased before each paint, which together
        /// with the styles set on Load keeps the text from flickering.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            // don't erase background because of control flicker
        }
        /// <summary>
        /// Marks the start of a user drag and snapshots the grid so ResizeEnd can tell whether it
        /// changed.
        /// </summary>
        private void CConsole_ResizeBegin(object sender, System.EventArgs e)
        {
            m_bResizeBegin = true;

            m_nPreRows = m_Config.Rows;
            m_nPreCols = m_Config.Cols;
        }
        /// <summary>
        /// Finishes a user drag: recomputes the grid from the final window size and, only if rows
        /// or columns changed, updates the screen, sends the size when connected and SendResize is
        /// on, resets the control-command state and clears the selection.
        /// </summary>
        private void CConsole_ResizeEnd(object sender, System.EventArgs e)
        {
            m_bResizeBegin = false;

            if (m_Screen == null || m_SSH == null || m_ControlCommand == null)
                return;

            try
            {
                if(WindowState == FormWindowState.Minimized)
                    return;

                // Get the client size
                Control form = (Control)sender;
                // The scroll bar width is taken off before the frame, so the screen width covers
                // only the text area: a 676-wide window with a 16-wide scroll bar and 16-pixel
                // frame leaves 644.
                Size size = WindowToClientSize(form.Width - m_ScrollBar.Width, form.Height);
                m_Screen.ScreenWidth = size.Width;
                m_Screen.ScreenHeight = size.Height;
                m_Config.Rows = HeightToRow(size.Height);
                m_Config.Cols = WidthToCol(size.Width);

                // size has been changed
                if (m_nPreRows != m_Config.Rows || m_nPreCols != m_Config.Cols)
                {
                    // Chained assignment updates the screen and the change-detection value
                    // together so the next resize compares against the grid now in use.
                    m_nPreRows = m_Screen.Rows = m_Config.Rows;
                    m_nPreCols = m_Screen.Cols = m_Config.Cols;

                    // Send window size
                    if (m_SSH.State == Garmeto.Client.SSH.States.Connected && m_Config.SendResize == true)
                        m_SSH.Send(m_Config.Rows, m_Config.Cols);

                    // 터미널 스크롤 영역을 초기화한다.
                    m_ControlCommand.Apply();

                    // 선택된 블록을 초기화 한다.
                    m_CellBlock.Clear();
                }

                // Apply screen
                m_Screen.Apply();

                // Draw the console
                Draw();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Handles every size change, including maximise, restore and Size set from code such as
        /// ResizeConsole or ChangeFont, which raise no ResizeBegin. During a user drag it only
        /// tracks the pixel size and leaves the grid for ResizeEnd.
        /// </summary>
        private void CConsole_Resize(object sender, System.EventArgs e)
        {
            if (m_Screen == null || m_SSH == null || m_ControlCommand == null)
                return;

            if (WindowState == FormWindowState.Minimized)
                return;

            try
            {
                // Get the client size
                Control form = (Control)sender;
                Size size = WindowToClientSize(form.Width - m_ScrollBar.Width, form.Height);
                m_Screen.ScreenWidth = size.Width;
                m_Screen.ScreenHeight = size.Height;

                // not determined size that user moves the window for a while.
                if (!m_bResizeBegin)
                {
                    // Same grid update as ResizeEnd, run here only when no drag is in progress.
                    m_Config.Rows = HeightToRow(size.Height);
                    m_Config.Cols = WidthToCol(size.Width);

                    // size has been changed
                    if (m_nPreRows != m_Config.Rows || m_nPreCols != m_Config.Cols)
                    {
                        m_nPreRows = m_Screen.Rows = m_Config.Rows;
                        m_nPreCols = m_Screen.Cols = m_Config.Cols;

                        // Send window size
                        if (m_SSH.State == Garmeto.Client.SSH.States.Connected && m_Config.SendResize == true)
                            m_SSH.Send(m_Config.Rows, m_Config.Cols);

                        // 터미널 스크롤 영역을 초기화한다.
                        m_ControlCommand.Apply();

                        // 선택된 블록을 초기화 한다.
                        m_CellBlock.Clear();
                    }
                }

                // Apply screen
                m_Screen.Apply();

                // Draw the console
                Draw();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// The caret is drawn filled while the window is active and unfilled when it loses focus;
        /// each change redraws at once.
        /// </summary>
        private void CConsole_Activated(object sender, System.EventArgs e)
        {
            if (m_Caret != null)
            {
                m_Caret.Fill = true;
                Draw();
            }
        }
        private void CConsole_Deactivate(object sender, System.EventArgs e)
        {
            if (m_Caret != null)
            {
                m_Caret.Fill = false;
                Draw();
            }
        }
        /// <summary>
        /// The off-screen list box holds keyboard focus after Start, so wheel events land on it and
        /// scroll the console from here.
        /// </summary>
        private void m_lstIME_MouseWheel(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (!m_ScrollBar.Enabled || !m_bMouseHover)
                return;

            // Each wheel notch scrolls half a screen, at least one line.
            int linesPerNotch = (m_Screen.Rows / 2) < 1 ? 1 : (m_Screen.Rows / 2);
            // A notch is 120 delta units, and a positive delta (wheel up) moves towards older
            // lines. With 24 rows and Value 100, one notch up gives 100 - 12 = 88. A delta under
            // 120, as some touchpads send, divides to zero and does not scroll.
            int value = m_ScrollBar.Value + ((e.Delta / 120) * -linesPerNotch);
            // Clamps to the range 0 to Maximum - Rows + 1: with Maximum 223 and 24 rows the
            // highest value is 200.
            if (value < 0)
                m_ScrollBar.Value = 0;
            else if (value > m_ScrollBar.Maximum - m_Screen.Rows + 1)
                m_ScrollBar.Value = m_ScrollBar.Maximum - m_Screen.Rows + 1;
            else
                m_ScrollBar.Value = value;
        }
        private void CConsole_MouseEnter(object sender, System.EventArgs e)
        {
            // MouseEnter and MouseLeave keep the hover flag used to gate wheel scrolling.
            m_bMouseHover = true;
        }
        private void CConsole_MouseLeave(object sender, System.EventArgs e)
        {
            m_bMouseHover = false;
        }
        /// <summary>
        /// Left button starts or extends a selection; other buttons except the right clear it, and
        /// the right button keeps it so the context menu can act on it. Redraws afterwards.
        /// </summary>
        private void CConsole_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // Pixel to cell: VerMargin 2 and a 16-pixel row put y = 40 at row (40-2)/16 = 2.
                // The scroll value is added later to turn a screen row into a row of the data
                // store.
                int nRow = (e.Y - m_Config.VerMargin) / (m_Config.ExtFontHeight + m_Config.FontHeight);
                int nCol = (e.X - m_Config.HorMargin) / (m_Config.ExtFontWidth + m_Config.FontWidth);

                // Expand to seleted cell block
                if (m_bShiftDown == true &&
                    m_CellBlock.StartCell.X != -1 &&
                    m_CellBlock.StartCell.Y != -1)
                {
                    // Shift with an existing start point moves only the end, extending the current
                    // selection.
                    m_CellBlock.SetEndCell(nRow + m_ScrollBar.Value, nCol);
                }
                else if (m_bControlDown == true)
                {
                    // Ctrl-click selects a word the same way a double-click does and skips the
                    // redraw below, which the double-click handler does itself.
                    this.OnMouseDoubleClick(e);
                    return;
                }
                else
                {
                    m_CellBlock.Clear();

                    // if pushed alt key, change selection mode to blcok.
                    if (m_bAltDown == true)
                    {
                        // Alt picks the opposite of the configured mode for this one selection
                        // only; CurrentSelectionMode changes, SelectionMode stays.
                        if (m_CellBlock.SelectionMode == ESelectionMode.SMOD_NORMAL)
                            m_CellBlock.CurrentSelectionMode = ESelectionMode.SMOD_BLOCK;
                        else
                            m_CellBlock.CurrentSelectionMode = ESelectionMode.SMOD_NORMAL;
                    }

                    m_CellBlock.SetStartCell(nRow + m_ScrollBar.Value, nCol);
                }
            }
            else if (e.Button != MouseButtons.Right)
            {
                // Clear cell block
                m_CellBlock.Clear();
            }

            Draw();
        }
        private void CConsole_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
        }
        /// <summary>
        /// Dragging with the left button moves the selection end, one cell per event, and redraws.
        /// </summary>
        private void CConsole_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                int nRow = (e.Y - m_Config.VerMargin) / (m_Config.ExtFontHeight + m_Config.FontHeight);
                int nCol = (e.X - m_Config.HorMargin) / (m_Config.ExtFontWidth + m_Config.FontWidth);

                // Dragging above the text scrolls back one line per move event and pins the row to
                // the top. A point just above the margin still divides to row 0 because integer
                // division truncates towards zero, so scrolling starts only a whole row above.
                if (nRow < 0)
                {
                    if (m_ScrollBar.Value > 0)
                        m_ScrollBar.Value--;
                    nRow = 0;
                }
                else if (nRow > m_Screen.Rows - 1)
                {
                    // Below the last row it scrolls forward one line while lines remain past the
                    // bottom, then pins to the last visible row.
                    if ((m_ScrollBar.Value + m_Screen.Rows - 1) < m_ScrollBar.Maximum)
                        m_ScrollBar.Value++;
                    nRow = m_Screen.Rows - 1;
                }

                // Columns outside the grid are clamped so the end cell is always a valid column.
                if (nCol > m_Screen.Cols - 1)
                {
                    nCol = m_Screen.Cols - 1;
                }
                else if (nCol < 0)
                {
                    nCol = 0;
                }

                m_CellBlock.SetEndCell(nRow + m_ScrollBar.Value, nCol);

                Draw();
            }
        }

        /// <summary>
        /// Selects the word under the pointer: on an empty row the whole row; on an empty cell or
        /// separator the run of such cells around it; otherwise the run of non-separator cells.
        /// Runs follow soft-wrapped rows, whose NewLine is false, onto the row above or below.
        /// </summary>
        private void CConsole_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (m_CellBlock == null || m_Screen == null || m_ScrollBar == null)
                return;

            // Clear cell block
            m_CellBlock.Clear();
            // Word selection is always a normal, line-wise selection, whatever mode Alt last
            // chose.
            m_CellBlock.CurrentSelectionMode = ESelectionMode.SMOD_NORMAL;

            if (e.Button == MouseButtons.Left)
            {
                int nRow = (e.Y - m_Config.VerMargin) / (m_Config.ExtFontHeight + m_Config.FontHeight);
                int nCol = (e.X - m_Config.HorMargin) / (m_Config.ExtFontWidth + m_Config.FontWidth);

                // Empty line
                if (m_DataStore[nRow + m_ScrollBar.Value] == null)
                {
                    // A row with no data selects from column 0 to the last column.
                    m_CellBlock.SetStartCell(nRow + m_ScrollBar.Value, 0);
                    m_CellBlock.SetEndCell(nRow + m_ScrollBar.Value, m_Screen.Cols - 1);
                }
                // separator
                else if (m_DataStore[nRow + m_ScrollBar.Value, nCol] == null || this.IsSeparator(m_DataStore[nRow + m_ScrollBar.Value, nCol].Text))
                {
                    // Separator run: the left walk stops at the first cell holding a
                    // non-separator; the right walk does the same in the other direction.
                    int nRow1 = nRow;
                    int nCol1 = nCol;

                    // left
                    while (nCol1 >= 0)
                    {
                        if (m_DataStore[nRow1 + m_ScrollBar.Value, nCol1] != null && !this.IsSeparator(m_DataStore[nRow1 + m_ScrollBar.Value, nCol1].Text))
                            break;

                        // At column 0, when the row above is soft-wrapped and its last cell is
                        // also empty or a separator, the walk moves there: nRow1 goes up and nCol1
                        // becomes Cols so the decrement below lands on Cols-1.
                        if (nCol1 == 0 &&
                            (nRow1 + m_ScrollBar.Value) > 0 &&
                            m_DataStore[nRow1 - 1 + m_ScrollBar.Value] != null &&
                            m_DataStore[nRow1 - 1 + m_ScrollBar.Value].NewLine == false &&
                            (m_DataStore[nRow1 - 1 + m_ScrollBar.Value, m_Screen.Cols - 1] == null || this.IsSeparator(m_DataStore[nRow1 - 1 + m_ScrollBar.Value, m_Screen.Cols - 1].Text)))
                        {
                            nRow1--;
                            nCol1 = m_Screen.Cols;
                        }

                        nCol1--;
                    }
                    // The loop stops one cell past the run, or at -1 after column 0, so the start
                    // is nCol1 + 1.
                    m_CellBlock.SetStartCell(nRow1 + m_ScrollBar.Value, nCol1 + 1);

                    nRow1 = nRow;
                    nCol1 = nCol;

                    // right
                    while (nCol1 < m_Screen.Cols)
                    {
                        if (m_DataStore[nRow1 + m_ScrollBar.Value, nCol1] != null && !this.IsSeparator(m_DataStore[nRow1 + m_ScrollBar.Value, nCol1].Text))
                            break;

                        // At the last column, when this row wraps into the next and that row's
                        // first cell matches, the walk continues at column 0 of the next row,
                        // since nCol1 = -1 is incremented below.
                        if (nCol1 == m_Screen.Cols - 1 &&
                            m_DataStore[nRow1 + m_ScrollBar.Value].NewLine == false &&
                            m_DataStore[nRow1 + 1 + m_ScrollBar.Value] != null &&
                            (m_DataStore[nRow1 + 1 + m_ScrollBar.Value, 0] == null || this.IsSeparator(m_DataStore[nRow1 + 1 + m_ScrollBar.Value, 0].Text)))
                        {
                            nRow1++;
                            nCol1 = -1;
                        }

                        nCol1++;
                    }
                    // The loop stops one past the run, or at Cols, so the end is nCol1 - 1.
                    m_CellBlock.SetEndCell(nRow1 + m_ScrollBar.Value, nCol1 - 1);
                }
                else
                {
                    // Word run: same walks as above with the test reversed, so empty cells and
                    // separators end the word. On the row "ls foo.txt", a click on 'f' at column 3
                    // stops left at the space in column 2 and right at '.' in column 6, selecting
                    // columns 3 to 5, "foo".
                    int nRow1 = nRow;
                    int nCol1 = nCol;

                    // left
                    while (nCol1 >= 0)
                    {
                        if (m_DataStore[nRow1 + m_ScrollBar.Value, nCol1] == null || this.IsSeparator(m_DataStore[nRow1 + m_ScrollBar.Value, nCol1].Text))
                            break;

                        // Crosses to the row above only when it is soft-wrapped and ends in a word
                        // character, so a word split by wrapping is selected whole.
                        if (nCol1 == 0 &&
                            (nRow1 + m_ScrollBar.Value) > 0 &&
                            m_DataStore[nRow1 - 1 + m_ScrollBar.Value] != null &&
                            m_DataStore[nRow1 - 1 + m_ScrollBar.Value].NewLine == false &&
                            m_DataStore[nRow1 - 1 + m_ScrollBar.Value, m_Screen.Cols - 1] != null && !this.IsSeparator(m_DataStore[nRow1 - 1 + m_ScrollBar.Value, m_Screen.Cols - 1].Text))
                        {
                            nRow1--;
                            nCol1 = m_Screen.Cols;
                        }

                        nCol1--;
                    }
                    // Start is one past where the left walk stopped.
                    m_CellBlock.SetStartCell(nRow1 + m_ScrollBar.Value, nCol1 + 1);

                    nRow1 = nRow;
                    nCol1 = nCol;

                    // right
                    while (nCol1 < m_Screen.Cols)
                    {
                        if (m_DataStore[nRow1 + m_ScrollBar.Value, nCol1] == null || this.IsSeparator(m_DataStore[nRow1 + m_ScrollBar.Value, nCol1].Text))
                            break;

                        if (nCol1 == m_Screen.Cols - 1 &&
                            m_DataStore[nRow1 + m_ScrollBar.Value].NewLine == false &&
                            m_DataStore[nRow1 + 1 + m_ScrollBar.Value] != null &&
                            m_DataStore[nRow1 + 1 + m_ScrollBar.Value, 0] != null && !this.IsSeparator(m_DataStore[nRow1 + 1 + m_ScrollBar.Value, 0].Text))
                        {
                            nRow1++;
                            nCol1 = -1;
                        }

                        nCol1++;
                    }
                    // End is one before where the right walk stopped.
                    m_CellBlock.SetEndCell(nRow1 + m_ScrollBar.Value, nCol1 - 1);
                }
            }

            Draw();
        }

        /// <summary>
        /// Shared Click handler for all context-menu items, dispatched by item Name. Every
        /// exception is swallowed, including an empty clipboard, whose null text makes the encoding
        /// step throw so nothing is sent.
        /// </summary>
        private void CConsole_ContextMenu(object sender, System.EventArgs e)
        {
            try
            {
                if ((typeof(ToolStripMenuItem).IsInstanceOfType(sender)))
                {
                    ToolStripMenuItem mnu = (ToolStripMenuItem)sender;

                    string strMenuName = mnu.Name;

                    if (strMenuName == "MNU_COPY")
                    {
                        // -1 in either corner means no selection has been made, so there is
                        // nothing to copy.
                        if (m_CellBlock.StartCell.X == -1 || m_CellBlock.StartCell.Y == -1 ||
                            m_CellBlock.EndCell.X == -1 || m_CellBlock.EndCell.Y == -1)
                            return;

                        // The selected cells come back as bytes and are decoded with the system
                        // default code page before going to the clipboard as text.
                        byte[] vbyData = m_CellBlock.CopyBlock();
                        if (vbyData != null)
                        {
                            String strBlock = Encoding.Default.GetString(vbyData);
                            System.Windows.Forms.Clipboard.SetDataObject(strBlock);
                        }
                        vbyData = null;
                    }
                    else if (strMenuName == "MNU_PASTE")
                    {
                        // Pasting needs a live connection; the clipboard text is sent as if typed,
                        // in the default code page, without passing through KeyPress or the
                        // protocol handler.
                        if (m_SSH.State != Garmeto.Client.SSH.States.Connected)
                            return;

                        // !! very important. in .NET, use this code
                        IDataObject iData = System.Windows.Forms.Clipboard.GetDataObject();
                        String strData = (String)iData.GetData(typeof(System.String));

                        byte[] vbyTemp = Encoding.Default.GetBytes(strData);
                        m_SSH.Send(vbyTemp);
                        // garbage
                        vbyTemp = null;
                    }
                    else if (strMenuName == "MNU_COPYPASTE")
                    {
                        // Copies the selection to the clipboard as Copy does, then, when
                        // connected, sends the clipboard text as Paste does.
                        if (m_CellBlock.StartCell.X == -1 || m_CellBlock.StartCell.Y == -1 ||
                            m_CellBlock.EndCell.X == -1 || m_CellBlock.EndCell.Y == -1)
                            return;

                        byte[] vbyData = m_CellBlock.CopyBlock();

                        if (vbyData != null)
                        {
                            String strBlock = Encoding.Default.GetString(vbyData);
                            System.Windows.Forms.Clipboard.SetDataObject(strBlock);
                        }

                        if (m_SSH.State != Garmeto.Client.SSH.States.Connected)
                            return;

                        IDataObject iData = System.Windows.Forms.Clipboard.GetDataObject();
                        String strData = (String)iData.GetData(typeof(System.String));

                        vbyData = Encoding.Default.GetBytes(strData);
                        m_SSH.Send(vbyData);
                        // garbage
                        vbyData = null;
                    }
                    else if (strMenuName == "MNU_SELECTSCREEN")
                    {
                        // Selects the rows now visible: from the scroll position down Rows - 1
                        // lines, across every column.
                        m_CellBlock.Clear();
                        m_CellBlock.SetStartCell(m_ScrollBar.Value, 0);
                        m_CellBlock.SetEndCell(m_ScrollBar.Value + m_Screen.Rows - 1, m_Screen.Cols - 1);
                        this.Draw();
                    }
                    else if (strMenuName == "MNU_SELECTALL")
                    {
                        // Selects from the first stored line to the row at the scroll bar's
                        // Maximum.
                        m_CellBlock.Clear();
                        m_CellBlock.SetStartCell(0, 0);
                        m_CellBlock.SetEndCell(m_ScrollBar.Maximum, m_Screen.Cols - 1);
                        this.Draw();
                    }
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion
        #region Public Methods
        /// <summary>
        /// Returns false if already connected or if applying the configuration or starting the
        /// protocol handler fails. Apply must come first so the window and screen are sized before
        /// any data arrives.
        /// </summary>
        public bool Start()
        {
            if (m_SSH.State == Garmeto.Client.SSH.States.Connected)
                return false;

            if (Apply() == false)
                return false;

            if (m_Terminal.Start() == false)
                return false;

            base.Show();
            // Focus goes to the hidden list box; KeyPreview on the form still routes key events to
            // its handlers, and wheel events reach m_lstIME_MouseWheel.
            m_lstIME.Focus();

            return true;
        }
        /// <summary>
        /// Characters that end a word for double-click selection. Letters, digits, '-', '_' and
        /// tabs are not in the list, so they stay inside words.
        /// </summary>
        public bool IsSeparator(char c)
        {
            switch (c)
            {
                case ' ':
                case ':':
                case ';':
                case '<':
                case '>':
                case '[':
                case ']':
                case '{':
                case '}':
                case '(':
                case ')':
                case '.':
                case ',':
                case '/':
                case '\'':
                case '"':
                    return true;
            }

            return false;
        }
        /// <summary>
        /// Clamps the request to MinRows..MaxRows and MinCols..MaxCols, for example 300 rows with
        /// MaxRows 200 gives 200, then sets the window size. The Resize handler recomputes the grid
        /// and sends it. Ignored while maximised, where the window size is fixed.
        /// </summary>
        public void ResizeConsole(int nRows, int nCols)
        {
            if (this.WindowState == FormWindowState.Maximized)
                return;

            int nNewRows;
            if (m_Config.MaxRows < nRows)
                nNewRows = m_Config.MaxRows;
            else if (m_Config.MinRows > nRows)
                nNewRows = m_Config.MinRows;
            else
                nNewRows = nRows;

            int nNewCols;
            if (m_Config.MaxCols < nCols)
                nNewCols = m_Config.MaxCols;
            else if (m_Config.MinCols > nCols)
                nNewCols = m_Config.MinCols;
            else
                nNewCols = nCols;

            // Snapshots the current grid so Resize sees the new size as a change.
            m_nPreRows = m_Config.Rows;
            m_nPreCols = m_Config.Cols;

            Size = ClientToWindowSize((m_Config.FontWidth + m_Config.ExtFontWidth) * nNewCols + m_ScrollBar.Width + m_Config.HorMargin * 2,
                                (m_Config.FontHeight + m_Config.ExtFontHeight) * nNewRows + m_Config.VerMargin * 2);
        }
        /// <summary>
        /// Measures the new font, stores it in the configuration and on the screen, then resizes so
        /// the same rows and columns fit. When maximised the window cannot grow, so OnResize is
        /// called to recompute the grid from the fixed size instead.
        /// </summary>
        public bool ChangeFont(string strFontName, int nFontSize, FontStyle fsStyle)
        {
            if (m_Screen == null)
                return false;

            try
            {
                // get font width and height
                Graphics gs = this.CreateGraphics();

                SizeF size = CUtil.GetFontSize(gs, strFontName, nFontSize, fsStyle, "Courier New", 10.0f);
                m_Config.FontWidth = (int)size.Width;
                m_Config.FontHeight = (int)size.Height;
                gs.Dispose();


                m_Config.FontName = strFontName;
                m_Config.FontSize = nFontSize;
                m_Config.Font_Style = fsStyle;
                m_Screen.FontName = strFontName;
                m_Screen.FontSize = nFontSize;
                m_Screen.Font_Style = fsStyle;
                m_Screen.FontWidth = m_Config.FontWidth;
                m_Screen.FontHeight = m_Config.FontHeight;
            }
            catch (Exception)
            {
                return false;
            }

            // The minimum size follows the cell size so the window cannot shrink below MinRows by
            // MinCols of the new font.
            this.MinimumSize = ClientToWindowSize((m_Config.FontWidth + m_Config.ExtFontWidth) * m_Config.MinCols + m_ScrollBar.Width + m_Config.HorMargin * 2,
                    (m_Config.FontHeight + m_Config.ExtFontHeight) * m_Config.MinRows + m_Config.VerMargin * 2);
            if (this.WindowState == FormWindowState.Maximized)
                this.OnResize(new EventArgs());
            else
                Size = ClientToWindowSize((m_Config.FontWidth + m_Config.ExtFontWidth) * m_Config.Cols + m_ScrollBar.Width + m_Config.HorMargin * 2,
                                (m_Config.FontHeight + m_Config.ExtFontHeight) * m_Config.Rows + m_Config.VerMargin * 2);

            return true;
        }
        /// <summary>
        /// Stores the colours in the configuration and the palette and redraws; returns Draw's
        /// result, so false while minimised.
        /// </summary>
        public bool ChangeColor(Color clrFore, Color clrBack)
        {
            if (m_Palette == null)
                return false;

            m_Config.FontForeColor = clrFore;
            m_Config.FontBackColor = clrBack;

            // The lock excludes any other code that locks the same palette object while the
            // colours change and the palette is rebuilt.
            lock (m_Palette)
            {
                m_Palette.FontForeColor = clrFore;
                m_Palette.FontBackColor = clrBack;
                m_Palette.Apply();
            }

            return Draw();
        }
        /// <summary>
        /// Clamps the scrollback length to 200..9999 (50 becomes 200, 20000 becomes 9999), hands it
        /// to the data store and runs the same end-of-batch step as DataReceived. Returns the
        /// value actually used.
        /// </summary>
        public int ChangeSaveLines(int nLines)
        {
            if (nLines < 200)
                m_Config.SaveLines = 200;
            else if (nLines > 9999)
                m_Config.SaveLines = 9999;
            else
                m_Config.SaveLines = nLines;

            m_DataStore.SaveLines = m_Config.SaveLines;
            m_ControlCommand.ReceiveEnd();

            return m_Config.SaveLines;
        }
        /// <summary>
        /// Stores caret type and colours, applies them under locks on the palette and caret
        /// objects, and redraws.
        /// </summary>
        public bool ChangeCursor(ECaretType eType, Color clrFore, Color clrBack)
        {
            if (m_Palette == null || m_Caret == null)
                return false;

            m_Config.CaretType = eType;
            m_Config.CaretForeColor = clrFore;
            m_Config.CaretBackColor = clrBack;

            lock (m_Palette)
            {
                m_Palette.CaretForeColor = clrFore;
                m_Palette.CaretBackColor = clrBack;
                m_Palette.Apply();
            }

            lock (m_Caret)
            {
                m_Caret.Type = eType;
                m_Caret.Apply();
            }

            return Draw();
        }
        /// <summary>
        /// The cell block is re-initialised before the new mode is set, so it starts again with no
        /// selection.
        /// </summary>
        public void ChangeSelectionMode(ESelectionMode eSelectionMode)
        {
            m_Config.SectionMode = eSelectionMode;
            m_CellBlock.Init();
            m_CellBlock.SelectionMode = m_Config.SectionMode;
        }
        /// <summary>
        /// Computes the client size a console would need, without creating one: the same formula as
        /// Apply with a fixed 16-pixel scroll bar and no window frame. With an 8x16 cell, no extra
        /// spacing, 80x24 and margins 2 the result is 664x388.
        /// </summary>
        public static Size QueryConsoleClientSize(Graphics gs,
            Font fntQuery, int nRows, int nCols, int nExtFontWidth, int nExtFontHeight, int nHorMargin, int nVerMargin)
        {
            try
            {
                // get font width and height
                SizeF size = CUtil.GetFontSize(gs, fntQuery.Name, fntQuery.Size, fntQuery.Style, "Courier New", 10.0f);

                // set console size
                Size szClient = new Size(((int)size.Width + nExtFontWidth) * nCols + 16 + nHorMargin * 2,
                    ((int)size.Height + nExtFontHeight) * nRows + nVerMargin * 2);

                return szClient;
            }
            catch (Exception)
            {
                // (-1, -1) tells the caller the font could not be measured.
                return new Size(-1, -1);
            }
        }
        #endregion
    }
}
