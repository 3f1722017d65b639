/*
 * Keeps the terminal text as a buffer of MAX_ROW rows, each SCREEN_COL characters wide with a
 * parallel row of style values, and applies to it the events raised by its VMEmulator: received
 * bytes, cursor moves, erases and cursor saves. TOP_ROW is the buffer index of the first visible
 * row, and the cursor is held relative to it, so writes land in row TOP_ROW + CursorRow. Most
 * changes record their buffer row in ChangeRow, and ExecRepaint hands the range of recorded rows
 * to the Repaint subscribers. Scrolling moves row references inside Page and Style, then gives
 * each vacated slot fresh arrays.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;

namespace VMTerminal { //Start VMTerminal class
	public class VMTerm : System.Windows.Forms.Form { // Start VMTerm class
		public static string FONT_NAME = "Courier New";
		public static int FONT_SIZE = 9;
		internal static float FONT_WIDTH  = 8.0f;
		internal static float LINE_HEIGHT = 15.0f;
		/// <summary>
		/// Buffer capacity in rows, covering the screen and its history. LineFeed keeps
		/// TOP_ROW+ScreenRow+10 within it by dropping LIMIT_ROW rows through LineUP.
		/// </summary>
		public static int MAX_ROW = 2000;
		public static int LIMIT_ROW = 1000;
		/// <summary>
		/// Width of every row array, independent of the visible ScreenCol. The erases and the char
		/// shifts act on all of these cells.
		/// </summary>
		internal int SCREEN_COL = 256;
		/// <summary>
		/// When false, ScreenCol stays 80 and height changes are not passed on to the emulator.
		/// </summary>
		internal bool bReisze = true;
		
		internal bool IsConnected;
		private System.ComponentModel.Container components = null;		
		internal VMEmulator Emul;
		private int _CursorRow;
	    private int _CursorCol;
		private int _ScreenRow;
		private int _ScreenCol;
		private int _ScrollTop;
		private int _ScrollBottom;
		private int _TmpCursorRow;
		private int _TmpCursorCol;
		private int _TopRow;
		/// <summary>
		/// Buffer indexes of rows changed since the last repaint, stored as boxed ints. Duplicates
		/// do no harm, because only the smallest and the largest are used.
		/// </summary>
		private ArrayList ChangeRow;
		private MoveCursorRowEventHandler MoveCursorRowHandler;
		private RepaintEventHandler RepaintHandler;
		/// <summary>
		/// These flags are copied from each ReceiveData event, so cursor moves and erases act on
		/// the modes that came with the last byte received.
		/// </summary>
		private bool IS_APP;
		private bool IS_WARP;	
		private bool IS_KEYPAD;
		private bool IS_NEWLINE;
		
		/// <summary>
		/// Scrolling swaps row arrays by reference. After a move, a vacated slot needs a new array,
		/// or two slots would share one row.
		/// </summary>
		internal char[][] Page = new char[MAX_ROW][];
		internal int[][]  Style = new int[MAX_ROW][];

		/// <summary>
		/// All MAX_ROW rows are allocated up front at SCREEN_COL cells each. Later code replaces
		/// rows with arrays of the same width.
		/// </summary>
		public VMTerm(){ // Start VMTerm Constructor
			Emul = new VMEmulator(this);			
			Emul.ReceiveData += new ReceiveDataEventHandler(Emul_ReceiveData);
			Emul.ReceiveEnd += new ReceiveEndEventHandler(Emul_ReceiveEnd);
			Emul.MoveCursor += new MoveCursorEventHandler(Emul_MoveCursor);
			Emul.SaveCursorPos += new SaveCursorPosEventHandler(Emul_SaveCursorPos);
			Emul.EraseScreen += new EraseScreenEventHandler(Emul_EraseScreen);
			Emul.Connected +=new ConnectedEventHandler(this.Emul_Connected);			
		    
			ChangeRow = new ArrayList();
			InitializeComponent();
			for(int i=0;i<Page.Length;i++){
				Page[i] = new char[SCREEN_COL];
				Style[i] = new int[SCREEN_COL];				
			}
		} // End VMTerm Constructor

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{ // Start Dispose()
			if( disposing ) {
				if (components != null) {
					components.Dispose();
				}
			}
			Page = null;
			Style = null;
			this.ChangeRow.Clear();
			this.ChangeRow = null;
			Emul = null;
			base.Dispose( disposing );
		} // End Dispose

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{ // Start InitializeComponent()
			this.SuspendLayout();
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.ClientSize = new System.Drawing.Size(292, 273);
			this.Name = "VMTerm";
			this.Text = "VMTerm";
			this.ResumeLayout(false);

		} // End InitializeComponent()

		#endregion

		//#### internal function

		internal int TOP_ROW
		{ // Start TOP_ROW
			get { return _TopRow; }
			set { _TopRow = value; }
		} // End TOP_ROW

		/// <summary>
		/// 現在ページにあるカーソルの位置を取得します．
		/// </summary>
		public int ROW
		{ // Start ROW
			// Buffer index of the cursor's row. Writes and most AddRow calls go through it, so
			// changing TOP_ROW or CursorRow changes where text lands.
			get { return this.CursorRow+this.TOP_ROW; }
		} // End ROW

		/// <summary>
		/// SCROLL_TOP and SCROLL_BOTTOM turn the screen-relative region edges into buffer indexes.
		/// </summary>
		private int SCROLL_TOP
		{ // Start SCROLL_TOP()
			get { return TOP_ROW+ScrollTop; }
		} // End SCROLL_TOP()

		private int SCROLL_BOTTOM
		{ // Start SCROLL_BOTTOM
			get { return TOP_ROW+ScrollBottom; }
		} // End SCROLL_BOTTOM

		/// <summary>
		/// Screen-relative, 0-based and inclusive. ScrollTop 0 with ScrollBottom ScreenRow-1 means
		/// no region, which is the case LineFeed tests for.
		/// </summary>
		private int ScrollTop
		{ // Start ScrollTop()
			get { return _ScrollTop; }
			set { _ScrollTop = value; }
		} // End ScrollTop()

		private int ScrollBottom
		{ // Start ScrollBottom()
			get	{ return _ScrollBottom; }
			set { _ScrollBottom = value; }
		} // End ScrollBottom()

		internal int CursorRow
		{ // Start CursorRow()
			get	{ return _CursorRow; }
			// Negative values clamp to 0; there is no upper clamp here.
			set
			{ // Start set 
				this._CursorRow = value;
				if(this._CursorRow < 0)
					this._CursorRow = 0;
			} // End set
		} // End CursorRow()

		internal int CursorCol
		{ // Start CursorCol()
			get { return _CursorCol; }
			set { _CursorCol = value; }
		} // End CursorCol()

		internal int TmpCursorRow
		{ // Start TmpCursorRow()
			get	{ return _TmpCursorRow; }
			set { _TmpCursorRow = value; }
		} // End TmpCursorRow()

		internal int TmpCursorCol
		{ // Start TmpCursorCol()
			get { return _TmpCursorCol; }
			set { _TmpCursorCol = value; }
		} // End TmpCursorCol()

		internal int ScreenRow
		{ // Start ScreenRow
			get { return this._ScreenRow; }
			set
			{ // Start set()
				// SetScreenRow runs before the field changes, so it still sees the old height and
				// can compare it with the new one.
				SetScreenRow(value);
				this._ScreenRow = value;
			} // End set()
		} // End ScreenRow

		internal int ScreenCol
		{ // Start ScreenCol()
			get { return this._ScreenCol; }
			set
			{ // Start set()
				if (bReisze) {
					SetScreenCol(value);
					this._ScreenCol = value;
				} else
					this._ScreenCol = 80;
			} // End set()
		} // End ScreenCol()

		internal event MoveCursorRowEventHandler MoveCursorRow
		{
			add
			{
				// Subscriptions change under lock(this), as they do for Repaint.
				lock(this) {
						this.MoveCursorRowHandler += value;
				}
			}
			remove
			{
				lock(this) {
						this.MoveCursorRowHandler -= value;
				}
			}
		}

		/// <summary>
		/// Raises MoveCursorRow with the given row, but only when there is a subscriber.
		/// </summary>
		private void ExecMoveCursorRow(int row)
		{
			if(this.MoveCursorRowHandler != null)
			{
				MoveCursorRowEventArgs Args = new MoveCursorRowEventArgs();
				Args.CursorRow = row;
				this.MoveCursorRowHandler(this , Args);
			}
		}

		/// <summary>
		/// Recreates the list when it is null, as Dispose leaves it.
		/// </summary>
		private void AddRow(int row){
			if ( this.ChangeRow == null)
			   this.ChangeRow = new ArrayList();
			this.ChangeRow.Add(row);
		}

		/// <summary>
		/// With history above the screen, this keeps the cursor's buffer row fixed while the height
		/// changes. Shrinking from 24 to 20 rows with TOP_ROW 100 and CursorRow 23 gives TOP_ROW
		/// 104 and CursorRow 19, still buffer row 123. Growing pulls TOP_ROW back only if it stays
		/// at 0 or above. The scroll region is then reset to the whole screen.
		/// </summary>
		private void SetScreenRow(int row){
			
		   if ((ScreenRow > row) && (TOP_ROW > 0)) {
			   int temp = ScreenRow - row;
			   CursorRow -= temp;
			   TOP_ROW += temp;
			}else if ((row > ScreenRow)&&(TOP_ROW > 0)) {
				int temp = row - ScreenRow;
				if((TOP_ROW - temp) >= 0) {
					CursorRow += temp;
					TOP_ROW -= temp;
				}
			}
			ScrollTop = 0;
			ScrollBottom = row-1;
			// The emulator learns the new size only while connected and while resizing is on.
			if ((Emul.bConnected)&&(bReisze == true))
				this.Emul.WindowResize(row,ScreenCol); 
			ExecRepaint();
		}
		
		private void SetScreenCol(int col) {
			// With wrap off, only the cursor's row is cleared. With wrap on and a connection, rows
			// from the cursor down to the last visible row are cleared.
			if (IS_WARP) {
				Page[ROW] = new char [SCREEN_COL];
				Style[ROW] = new int [SCREEN_COL];
			}else {
				if(Emul.bConnected) {
					for(int i = TOP_ROW+CursorRow;(i<TOP_ROW+ScreenRow)&&(i<Page.Length);i++) {
						Page[i] = new char[SCREEN_COL];
						Style[i] = new int[SCREEN_COL];
					}
				}
			}
			if (Emul.bConnected)
				Emul.WindowResize(ScreenRow,col);
			ExecRepaint();
		}

		//#### event handler

		private void Emul_ReceiveData(Object sender,ReceiveDataEventArgs e)
		{ // Start Emul_ReceiveData()
			IS_APP = e.IsApp;
			IS_WARP = !e.IsWrap;	// true while auto-wrap is off
			IS_KEYPAD = e.IsKeypad;
			IS_NEWLINE = e.IsNewLine;
			Add((char)e.Data,e.Style);		
		} // End Emul_ReceiveData()

		//#### private function
		private void Add( char c,int s){ // Start Add(char)
			try {
				switch(c){ // Start Switch
					case '\b':
						BackSpace(); break;
					case '\n':
						LineFeed();	break;
					case '\r':
						CarrageReturn(); break;
					case '\t':
						// nothing 何もしない
						break;
					default:
						AddChar(c,s); break;
				} // End Switch
			}catch(Exception e) {
				Console.WriteLine(e.StackTrace);
			}
		} // End Add(char)

		/// <summary>
		/// With wrap on, a backspace at column 0 goes to column 254 (row length minus two) of the
		/// row above. On the top row only the column changes, because CursorRow clamps at 0.
		/// </summary>
		private void BackSpace(){
			if (IS_WARP) {
				if (CursorCol > 0)
					CursorCol--;
			} else {
				if (CursorCol > 0)
					CursorCol--;
				else {
					CursorCol = Page[ROW].Length-2;
					CursorRow--;
				}
			}
			AddRow(ROW);
		}
		
		private void CarrageReturn() {
			CursorCol = 0;
		}

		/// <summary>
		/// With a scroll region set and the cursor on its bottom row, the region's rows move up one
		/// and the bottom row is blanked. Otherwise the cursor moves down; past the last screen row
		/// it stays there while TOP_ROW advances, which pushes the top line into history.
		/// </summary>
		private void LineFeed(){ // Start LineFeed
			try{
				if (IS_WARP) {
					// Region scroll: each row from the top to bottom-1 takes the row below it.
					// Because the loop goes downward through the screen, each row is read before
					// it is overwritten.
					if (ScrollTop > 0 || ScrollBottom < ScreenRow-1) {						
						if (ScrollBottom == CursorRow) {
							// Scroll Region ON
							int scrollTopRow = TOP_ROW+ScrollTop;
							int scrollBottomRow = TOP_ROW+ScrollBottom;
							char[][] tPage  = Page;
							int[][]  tStyle = Style;
							for(int i=scrollTopRow;i<scrollBottomRow;i++){										
								Page[i]  = tPage[i+1];
								Style[i] = tStyle[i+1];
								AddRow(i);
							} // End roof
							// After the loop, the bottom slot still holds the same array as the
							// row above it, so it gets an array of its own.
							Page[ROW]  = new char[SCREEN_COL];
							Style[ROW] = new int[SCREEN_COL];
						}// End if
						else
							CursorRow++;
					} else {
						CursorRow++;
						// Example: TOP_ROW 1975 with 24 rows gives 2009 > 2000, so the oldest 1000
						// rows are dropped and TOP_ROW becomes 975.
						if (TOP_ROW+ScreenRow+10 > MAX_ROW)
							LineUP(LIMIT_ROW);
						if (CursorRow >= ScreenRow) {
							CursorRow = ScreenRow-1;
							TOP_ROW++;
						}
					} // End if						
				} else {
					if (TOP_ROW+ScreenRow+10 > MAX_ROW)
						LineUP(LIMIT_ROW);
					if ((ScrollTop > 0) || (ScrollBottom < ScreenRow-1)) {						
						if (ScrollBottom == CursorRow) {
							// Scroll Region ON
							if (ScrollTop == 0)
								TOP_ROW++;
							else {
								int scrollTopRow = TOP_ROW+ScrollTop;
								int scrollBottomRow = TOP_ROW+ScrollBottom;
								char[][] tPage  = Page;
								int[][]  tStyle = Style;
								for(int i=scrollTopRow;i<scrollBottomRow;i++){										
									Page[i]  = tPage[i+1];
									Style[i] = tStyle[i+1];
									AddRow(i);
								} // End roof
							}
							Page[ROW]  = new char[SCREEN_COL];
							Style[ROW] = new int[SCREEN_COL];
						}else { // End if {ScrollBottom==CursorRow}
							CursorRow++;							
						} // End else
					} else { // End if {ScrollTop > 0 || ScrollBottom < ScreenRow-1 }
						CursorRow++;
						if (CursorRow >= ScreenRow) {
							CursorRow = ScreenRow-1;
							TOP_ROW++;
						}
					} // End if						
				}	
			    // Marks the cursor's row after the move. Rows shifted by a region scroll were
			    // already marked in the loop.
			    AddRow(ROW);
			} catch(Exception e) {
				Console.WriteLine(e.Message);
			}

		} // End LineFeed
		
		/// <summary>
		/// Drops the oldest step rows. Array.Copy moves the rest to the start and copes with the
		/// overlap even though tPage is the same array. Rows from step onward get fresh arrays, and
		/// TOP_ROW drops by LIMIT_ROW, which matches step because both calls pass LIMIT_ROW.
		/// </summary>
		private void LineUP(int step) {
			char[][] tPage = Page;
			int[][] tStyle = Style;
			System.Array.Copy(tPage,step,Page,0,Page.Length-step);
			System.Array.Copy(tStyle,step,Style,0,Page.Length-step);
			for (int i = step;i<Page.Length;i++) {
				Page[i] = new char[SCREEN_COL];
				Style[i] = new int[SCREEN_COL];
			}
			TOP_ROW -= LIMIT_ROW;

		}

		/// <summary>
		/// With wrap off, the last cell of the row array is never written, and characters reaching
		/// it are dropped. With wrap on, a character arriving once CursorCol has reached ScreenCol
		/// first moves to column 0 of the next line; with 80 columns, the 81st character starts the
		/// new row.
		/// </summary>
		private void AddChar(char c , int s){ // Start AddChar(char)
			try {
				if (Page[ROW]==null) {
					Page[ROW] = new char[SCREEN_COL];
					Style[ROW] = new int[SCREEN_COL];
				}
				if (IS_WARP) {
					if (this.CursorCol == this.Page[this.ROW].Length-1)
						return;
				} else {
					if(this.CursorCol >= this.ScreenCol)
					{ // Start if
						this.CursorCol = 0;
						LineFeed();
					} // End if
				}
				this.Page[this.ROW][this.CursorCol] = c;
				this.Style[this.ROW][this.CursorCol] = s;
				this.CursorCol++;
				this.AddRow(ROW);
			}catch(Exception) {
			}
		} // End AddChar(char)

		//#### event
		private void Emul_EraseScreen(Object sender,EraseScreenEventArgs e) {
			switch((int)e.EraseType) {
				case ((int)CEraseType.EOL) :
					EarseEndOfLine();
					break;
				case ((int)CEraseType.BOL):
					EarseBeginOfLine();
					break;
				case ((int) CEraseType.ALL_LINE):
					EarseAllOfLine();
					break;
				case ((int) CEraseType.EOS):
					EarseEndOfScreen();
					break;
				case ((int) CEraseType.BOS):
					EarseBeginOfScreen();
					break;
				case ((int) CEraseType.ALL_SCREEN):
			    	EarseAllOfScreen();
				break;
			}
		}

		/// <summary>
		/// Writes spaces, not '\0', from the cursor cell through the end of the whole row array,
		/// and resets their style to 0.
		/// </summary>
		private void EarseEndOfLine() {
			try{
				for(int i = this.CursorCol;i<this.Page[this.ROW].Length;i++){
					this.Page[this.ROW][i] = ' ';
					this.Style[this.ROW][i] = 0;
				}
				AddRow(ROW);
			}catch(Exception e) {
			   Console.WriteLine(e.ToString());
			}
		}
		
		/// <summary>
		/// Blanks the cells before the cursor and leaves the cursor cell as it is.
		/// </summary>
		private void EarseBeginOfLine() {
			for(int i=0;i<CursorCol;i++) {
				this.Page[this.ROW][i] = ' ';
				this.Style[this.ROW][i] = 0;
			}
			AddRow(ROW);
		}

		/// <summary>
		/// A fresh row is all '\0' with style 0, unlike the spaces written by the end- and
		/// begin-of-line erases.
		/// </summary>
		private void EarseAllOfLine() {
			this.Page[this.ROW] = new char[SCREEN_COL];
			this.Style[this.ROW] = new int[SCREEN_COL];
			AddRow(ROW);
		}

		private void EarseEndOfScreen() {
			EarseEndOfLine();
			// Clears the rows below the cursor through the last visible row, stopping at the
			// buffer end.
			for(int i=ROW+1;(i < TOP_ROW+ScreenRow) && (i < Page.Length);i++) {
				Page[i] = new char[SCREEN_COL];
				Style[i] = new int[SCREEN_COL];
				AddRow(i);
			}
		}

		private void EarseBeginOfScreen() {
			EarseBeginOfLine();
			// Clears the rows from the top of the screen up to, but not including, the cursor row.
			for(int i=TOP_ROW;i<ROW;i++) {
				Page[i] = new char[SCREEN_COL];
				Style[i] = new int[SCREEN_COL];
				AddRow(i);
			}
		}
		
		private void EarseAllOfScreen() {
			for(int i=TOP_ROW;(i < TOP_ROW+ScreenRow) && (i < Page.Length);i++) {
				Page[i] = new char[SCREEN_COL];
				Style[i] = new int[SCREEN_COL];
				AddRow(i);
			}
		}
		
		/// <summary>
		/// UP, DOWN, POS and HOME mark both the old and the new row, so both are redrawn. Only LEFT
		/// and POS keep the column at 0 or above.
		/// </summary>
		private void Emul_MoveCursor(Object sender,MoveCursorEventArgs e) {
		   	switch (e.Type) {
				case CMoveType.UP :
					AddRow(ROW);
					this.CursorRow -= e.Postition;
					AddRow(ROW);
					break;
			    case CMoveType.DOWN:
					AddRow(ROW);
					this.CursorRow += e.Postition;
					AddRow(ROW);
					break;
			    case CMoveType.LEFT:
					this.CursorCol = System.Math.Max(this.CursorCol - e.Postition, 0);
					AddRow(ROW);
					break;
			    case CMoveType.RIGHT:
					this.CursorCol += e.Postition;
					AddRow(ROW);
					break;
			    case CMoveType.POS:
					AddRow(ROW);
					// Example: X 5 and Y 10 put the cursor at screen row 4, column 9.
					this.CursorRow = e.X - 1;
					this.CursorCol = System.Math.Max(e.Y - 1, 0);
					AddRow(ROW);
					break;
				case CMoveType.HOME:
					AddRow(ROW);
					CursorMoveHome();
					AddRow(ROW);
					break;
			    case CMoveType.IDX:
					ScrollRegionIndex(true);
					break;
			    case CMoveType.REVERSE_IDX:
					ScrollRegionIndex(false);
					break;
			    case CMoveType.REGION:
					// Stored screen-relative and 0-based; the cursor does not move.
					ScrollTop = e.X - 1;
					ScrollBottom   = e.Y - 1;
					break;
			    case CMoveType.INSERT_LINE:
					this.InsertLine(e.Postition);
					break;
			    case CMoveType.DELETE_LINE:
					this.DeleteLine(e.Postition);
					break;
			    case CMoveType.INSERT_CHAR:
					this.InsertChar(e.Postition);
					break;
			    case CMoveType.DELETE_CHAR:
					this.DeleteChar(e.Postition);
					break;
			}
		}

		private void ScrollRegionIndex(bool non_reverse) {
			if (non_reverse) {
				if (CursorRow == ScrollBottom)
					LineFeed();	// at the region bottom IND scrolls as LF does
			} else {
				// A reverse index at the region top moves the rows ScrollTop..ScrollBottom-1 down
				// one, drops the old bottom row, and blanks the top row.
				if (CursorRow == ScrollTop) {
					char[][] tPage = Page;
					int[][] tStyle = Style;
					System.Array.Copy(tPage,ROW,Page,ROW+1,ScrollBottom-ScrollTop);
					System.Array.Copy(tStyle,ROW,Style,ROW+1,ScrollBottom-ScrollTop);
					// After the copy, the top slot shares an array with the row below it, so it
					// gets its own.
					Page[ROW] = new char[SCREEN_COL];
					Style[ROW] = new int[SCREEN_COL];
					// Marking the screen top and one row past its bottom makes the next repaint
					// cover the whole screen.
					AddRow(TOP_ROW);
					AddRow(TOP_ROW+ScreenRow);
				}
			}
		}

		private void CursorMoveHome() {
			if (IS_WARP || IS_APP) {
				CursorRow = 0;
				CursorCol = 0;
			}else {
				// Outside wrap-off and application mode, home scrolls instead. TOP_ROW 10 with
				// CursorRow 5 becomes TOP_ROW 15, so the cursor's row becomes the top and the rows
				// above it pass into history.
				TOP_ROW += CursorRow;
				CursorRow = 0;
				CursorCol = 0;
			}
		}
		
		/// <summary>
		/// Example with TOP_ROW 0, ScrollBottom 23, cursor row 5 and cnt 2: len is 17, rows 5..21
		/// move to 7..23, old rows 22 and 23 are lost, and rows 5 and 6 get fresh arrays.
		/// </summary>
		private void InsertLine(int cnt) {
			char[][] tPage = Page;
			int[][] tStyle = Style;
			int len = this.SCROLL_BOTTOM+1-(this.ROW+cnt);
			System.Array.Copy(tPage,this.ROW,Page,this.ROW+cnt,len);
			System.Array.Copy(tStyle,this.ROW,Style,this.ROW+cnt,len);
			AddRow(this.SCROLL_BOTTOM);
			for(int i=this.ROW;i<this.ROW+cnt;i++) {
				Page[i] = new char[SCREEN_COL];
				Style[i] = new int[SCREEN_COL];
				AddRow(i);
			}
		}
		
		/// <summary>
		/// With the same numbers, rows 7..23 move up to 5..21. Rows 23 and 22 then get fresh
		/// arrays, since they still referenced rows that had moved.
		/// </summary>
		private void DeleteLine(int cnt) {
			char[][] tPage = Page;
			int[][] tStyle = Style;
			int len = this.SCROLL_BOTTOM+1-(this.ROW+cnt);
			System.Array.Copy(tPage,this.ROW+cnt,Page,this.ROW,len);
			System.Array.Copy(tStyle,this.ROW+cnt,Style,this.ROW,len);
			AddRow(this.ROW);
			AddRow(this.SCROLL_BOTTOM);
			for(int i=0;i<(cnt);i++) {
				int j = this.SCROLL_BOTTOM-i;
				this.Page[j] = new char[SCREEN_COL];
				this.Style[j] = new int[SCREEN_COL];
			}
		}

		/// <summary>
		/// Works from a clone so each shifted cell reads its old value. With cursor 3 and cnt 2,
		/// old cell 3 goes to 5, cells pushed past the row end are lost, and cells 3 and 4 become
		/// '\0'.
		/// </summary>
		private void InsertChar(int cnt) {
			char[] tPage  = (char[])Page[ROW].Clone();
			int[]  tStyle = (int[])Style[ROW].Clone();
			int st  = this.CursorCol+cnt;
			int tmp = this.CursorCol;
			while(st<this.Page[this.ROW].Length) {
				this.Page[this.ROW][st] = tPage[tmp];
				this.Style[this.ROW][st] = tStyle[tmp];
				st++;
				tmp++;
			}
			st = this.CursorCol;
			for(;st<(this.CursorCol+cnt);st++) {
				this.Page[this.ROW][st] = '\0';
				this.Style[this.ROW][st] = 0;
			}
			
		}

		/// <summary>
		/// With cursor 3 and cnt 2, old cell 5 moves to 3 and so on to the row end, and the last
		/// two cells of the row array become '\0'.
		/// </summary>
		private void DeleteChar(int cnt) {
			char[] tPage  = (char[])Page[ROW].Clone();
			int[]  tStyle = (int[])Style[ROW].Clone();
			int st = this.CursorCol+cnt;
			int tmp = this.CursorCol;			
			while(st < this.Page[this.ROW].Length) {
				this.Page[this.ROW][tmp] = tPage[st];
				this.Style[this.ROW][tmp] = tStyle[st];
				st++;
				tmp++;
			}
			st = this.Page[this.ROW].Length-cnt;
			for(;st < this.Page[this.ROW].Length;st++) {
				this.Page[this.ROW][st] = '\0';
				this.Style[this.ROW][st] = 0;
			}
		}

		/// <summary>
		/// Repaints on connection and ignores any failure.
		/// </summary>
		private void Emul_Connected(Object sender,EventArgs Args)
		{ // Start Emul_Connected()
			try
			{ // Start try
				this.ExecRepaint();
			} // End try
			catch(Exception){}
		} // End Emul_Connected()

		//#### event
		internal event RepaintEventHandler Repaint
		{ // Start Repaint
			add
			{ // Start add
				lock(this)
				{ // Start lock
					this.RepaintHandler += value;
				} // End lock
			} // End add

			remove
			{ // Start remove
				lock(this) 
				{ // Start lock
					this.RepaintHandler -= value;
				} // End lock
			} // End remove
		} // End Repaint

		/// <summary>
		/// Returns the smallest changed row minus one, clamped at 0, and the largest changed row.
		/// Rows {12, 10, 15} give {9, 15}, and an empty list gives {0, 0}. The list is emptied
		/// whatever happens.
		/// </summary>
		private int[] GetValue()	
		{ // Start GetValue()
			int[] val = {0,0};
			try
			{ // Start try
				for(int i=0;i<this.ChangeRow.Count;i++)
				{ // Start for
					int j = (int)ChangeRow[i];
					if(i == 0)
					{ // Start if
						val[0] = j;
						val[1] = j;
					} // End if
					else
					{ // Start else
						if(val[0] > j)
						{ // Start if
							val[0] = j;
						} // End if
						if(val[1] < j)
						{ // Start if
							val[1] = j;
						} // End if
					} // End else
				} // End for

				val[0] = val[0] - 1;
				if(val[0] < 0)
					val[0] = 0;
			} // End try
			catch(Exception e)
			{ // Start cath
				Console.WriteLine(e.Message);
			} // End catch
			if(this.ChangeRow != null)
				this.ChangeRow.Clear();
			this.ChangeRow = new ArrayList();
			return val;
		} // End GetValue()

		private void ExecRepaint()
		{ // Start ExecRepaint
			// GetValue, and with it the clearing of ChangeRow, runs only while a Repaint handler
			// is attached, so changes accumulate until one is.
			if(this.RepaintHandler != null)
			{ // Start if
				NewLineEventArgs Args = new NewLineEventArgs();
				int[] n = this.GetValue();
				Args.StartRow = n[0];
				Args.EndRow = n[1];
				this.RepaintHandler(this , Args);
			} // End if
		} // End ExecRepaint()

		private void Emul_ReceiveEnd(Object sender , EventArgs args){
			// Redraws when the emulator raises ReceiveEnd, covering every row marked since the
			// last repaint.
			ExecRepaint();
		}

		/// <summary>
		/// Saves only the screen-relative position, so after scrolling a restore lands on the same
		/// screen position, not on the same text.
		/// </summary>
		private void Emul_SaveCursorPos(Object sender,SaveCursorPosEventArgs Args) {
			if (Args.IsSave) {
				this.TmpCursorRow = CursorRow;
				this.TmpCursorCol = this.CursorCol;
			} else {
				this.CursorRow = TmpCursorRow;
				this.CursorCol = TmpCursorCol;
			}
		}

	} // End VMTerm class

	/// <summary>
	/// Two port strings and an execute flag, held as plain properties with no checks.
	/// </summary>
	public class EndconnectEventArgs : System.EventArgs { // Start EndconnectEventArgs
		private string _on;
		private string _off;
		private bool _execute;
		
		public string OnPort{ // Start OnPort
			get	{ return this._on;	}
			set	{ this._on = value;}
		} // End OnPort

		public string OffPort{ // Start OffPort
			get { return this._off;	}
			set	{ this._off = value; }
		} // End OffPort

		public bool IsExecute{ // Start IsExecute
			get { return this._execute; }
			set { this._execute = value; }
		} // End IsExecute

		public EndconnectEventArgs(){} // EndconnectEventArgs()
			
	} // End EndconnectEventArgs
} // End VMTerminal
