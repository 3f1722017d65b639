/*
 * A Windows Forms terminal window built on VMTerm: it paints the Page character grid with colours
 * and font weight taken from Style, overlays a mouse-drawn selection panel, and moves text to and
 * from the clipboard. Keys and pasted text go to Emul, and when Emul reports a disconnect the
 * window closes and raises ConsoleColse. Init must set host, port, protocol, title and icon before
 * the form loads, because Load measures the font, sizes the grid from the window and then passes
 * those values to Emul.InitConsole. Resizes reach Emul at once, but a timer commits them to
 * ScreenRow and ScreenCol.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows;
using System.Windows.Forms;
using System.Threading;
using System.Drawing.Printing;

namespace VMTerminal
{
	public class VMTerminal : VMTerm
	{

		#region 변 수
		//리사이즈
		string _term_type = null;
		public string TERM_TYPE
		{
			get { return _term_type; } set { _term_type = value; }
		}

		/// <summary>
		/// Batches resizes: the Resize handler only records the new grid size and sets IsChanged,
		/// and each tick commits it.
		/// </summary>
		private System.Windows.Forms.Timer ResizeTimer;        
		private System.Boolean IsChanged = false;


		/// <summary>
		/// RegionBrush paints selected text; bg and fg are scratch brushes that GetColor overwrites
		/// for every cell, while TmpBg and TmpFg hold the default colours it falls back to.
		/// </summary>
		public System.Drawing.SolidBrush RegionBrush = new System.Drawing.SolidBrush(System.Drawing.Color.White);
		public System.Drawing.SolidBrush bg = new System.Drawing.SolidBrush(System.Drawing.Color.Black);
		public System.Drawing.SolidBrush fg = new System.Drawing.SolidBrush(System.Drawing.Color.White);
		public System.Drawing.SolidBrush TmpBg = new System.Drawing.SolidBrush(System.Drawing.Color.Black);
		public System.Drawing.SolidBrush TmpFg = new System.Drawing.SolidBrush(System.Drawing.Color.White);
		private System.Drawing.Font MainFont;
		private System.Drawing.Font RegionFont;
		/// <summary>
		/// 필수 디자이너 변수입니다.
		/// </summary>
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Panel CView;
		private System.Windows.Forms.Panel mRegion;
		private System.Windows.Forms.ContextMenu ConsoleMenu;
		private System.Windows.Forms.MenuItem Mnu_Copy;
		private System.Windows.Forms.MenuItem Mnu_Paste;
		private System.Windows.Forms.MenuItem Mnu_CopyPaste;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem Mnu_SelectScreen;
		private System.Windows.Forms.MenuItem Mnu_SelectAll;
		/// <summary>
		/// Grid size last computed from the window size, waiting for ResizeTimer to copy it into
		/// ScreenRow and ScreenCol.
		/// </summary>
		private int iScreenRow       = 0;
		private int iScreenCol       = 0;

		#endregion

		#region VTS 수정 - 2003.04.01
		// 호스트에 대한 IP 혹은 Hostname을 의미한다.
		string _host = null;
		internal System.String HostName 
		{
			get {return _host; } set { _host = value; }
		}

		// 호스트의 포트 번호를 의미한다.
		int _port = 0;
		internal System.Int32 Port
		{
			get { return _port; } set { _port = value; }
		}
		int _index = 0;
		public int ConsoleIndex
		{
			get { return _index; } set { _index = value; }
		}

		// 접속 프로토콜을 의미한다.
		string _protocol = null;
		internal System.String Protocol 
		{
			get { return _protocol; } set { _protocol = value; }
		}

		// 타이틀을 의미한다. 
		string _title = null;
		internal System.String WindowTitle 
		{
			get { return _title; } 
			set
			{
				_title = value;
				this.Text = _title;
			}
		}

		// 아이콘을 나타낸다.
		string _icon = null;
		internal System.String WindowIcon
		{
			get { return _icon; } 
			set
			{
				_icon = value;
				// A null icon clears the inherited bReisze flag; SetIcon reads Protocol, which is
				// why Init assigns Protocol before WindowIcon.
				if( _icon == null )
				{
					bReisze = false;
				}

				SetIcon();
			}
		}

		
		private DisconnectEventHandler consoleCloseHandlers;


		/// <summary>
		/// DeConnect 이벤트를 처리한다.
		/// </summary>
		public event DisconnectEventHandler ConsoleColse
		{
			add
			{
				lock(this) 
					consoleCloseHandlers = 
						(DisconnectEventHandler)Delegate.Combine(consoleCloseHandlers, value);
			}
			remove
			{
				lock(this) 
					consoleCloseHandlers = 
						(DisconnectEventHandler)Delegate.Remove(consoleCloseHandlers, value);
			}
		}
		
		#endregion

		#region VTS 수정
		bool bClosed = false;                             // Close 체크
	
		/// <summary>
		/// ConsoleCloseEx 이벤트를 발생시킨다.
		/// </summary>
		private void ExecConsoleCloseEx()
		{
			// Nothing happens without a subscriber, so an unobserved disconnect leaves the window
			// open; with one, the form closes first and the listeners then receive this window's
			// ConsoleIndex.
			if( consoleCloseHandlers != null )
			{
				DisconnectEventArgs Args = new DisconnectEventArgs();
			
				Args.ConsoleIndex = this.ConsoleIndex;
			
				// The bClosed check guards against reentrancy: Close raises Closing, and
				// VMTerminal_Closing does nothing once the flag is set. The flag means that Close is
				// called only once.
				if( bClosed == false )
				{
					bClosed = true;

					this.Close();
				}

				consoleCloseHandlers(this, Args);
			}
		}
		#endregion

		#region VTS수정 - 2003.04.04

		#region 영역관리
		/// <summary>
		/// Selection state: BasePt is where the left button went down, StartPt and EndPt bound the
		/// drag, bClick is true while the button is held, and bDraw mirrors whether mRegion is
		/// shown.
		/// </summary>
		private System.Drawing.Point StartPt = new System.Drawing.Point(0, 0);
		private System.Drawing.Point EndPt   = new System.Drawing.Point(0, 0);
		private System.Drawing.Point BasePt  = new System.Drawing.Point(0, 0);
		private System.Drawing.Size RSize    = new System.Drawing.Size(0, 0);
		private System.Boolean bClick        = false;
		private System.Boolean bDrag         = false;
		private System.Boolean _bDraw        = false;

		private System.Boolean bDraw 
		{
			get { return _bDraw; }
			set 
			{ 
				// Setting bDraw shows or hides the selection panel and enables Copy and Copy &
				// Paste to match.
				ExecChangeDrag(value);
				_bDraw = value; 
			}
		}

		/// <summary>
		/// 영역 그리기를 변중시킨다.
		/// </summary>
		private void ExecChangeDrag(System.Boolean flag)
		{
			mRegion.Visible      = flag;
			Mnu_Copy.Enabled     = flag;
			Mnu_CopyPaste.Enabled= flag;
		}
		private void mRegion_MouseDown(object sender, MouseEventArgs e)
		{
			if( e.Button == MouseButtons.Left )
			{
				// A left click on the shown selection dismisses it.
				bDraw = false;
			}	
		}
		private void CView_MouseDown(object sender, MouseEventArgs e)
		{
			// Any press resets the drag, and a left press starts a new one at the pointer.
			bClick = false;
			if( e.Button == MouseButtons.Left ) 
			{
				bDraw = false;
				bDrag = false;
							
				BasePt = new System.Drawing.Point(0,0);
				StartPt = new System.Drawing.Point(0,0);
				EndPt   = new System.Drawing.Point(0,0);

				EndPt = StartPt = new System.Drawing.Point(e.X, e.Y);
				BasePt = new System.Drawing.Point(e.X, e.Y);
				bClick =true;
			}
		}

		private void CView_MouseMove(object sender, MouseEventArgs e)
		{
			if( bClick && e.Button == MouseButtons.Left) 
			{
				// Only a drag down and to the right of the press point updates the selection; any
				// other direction returns and keeps the previous box.
				if( (BasePt.X < e.X) && (BasePt.Y < e.Y) )
				{
					StartPt = BasePt;
					EndPt = new System.Drawing.Point(e.X, e.Y);
				}
				else
				{
					return;
				}
				bDrag = true;
				// The box is snapped to whole cells: sx and sy are its size, and ex and ey its
				// top-left. Example with FONT_WIDTH 8: StartPt.X 20 and EndPt.X 45 give width
				// floor(25/8 + 1) * 8 = 32 and left floor(20/8) * 8 = 16.
				int sx = (int)(System.Math.Floor((double)((EndPt.X - StartPt.X)/FONT_WIDTH + 1))*FONT_WIDTH);
				int sy = (int)(System.Math.Floor((double)((EndPt.Y - StartPt.Y)/LINE_HEIGHT + 1))*LINE_HEIGHT);
				int ex = (int)(System.Math.Floor((double)(StartPt.X / FONT_WIDTH))*FONT_WIDTH);
				int ey = (int)(System.Math.Floor((double)(StartPt.Y / LINE_HEIGHT))*LINE_HEIGHT);

				if( sx > 0 && sy >0 )
				{
					mRegion.Size = new System.Drawing.Size(sx - 1, sy - 1);
					mRegion.Location = new System.Drawing.Point(ex, ey);
					bDraw = true;
				}
				else
				{
					bDraw = false;
				}	
			}
		}

		private void CView_MouseUp(object sender, MouseEventArgs e)
		{
			
			if( e.Button == MouseButtons.Left )
			{	
				bClick = false;
				bDraw = true;
				// Release recomputes the box from the last accepted points. A click with no drag,
				// where EndPt equals StartPt, still selects one cell: the width is floor(0/8 + 1)
				// * 8 = 8.
				int sx = (int)(System.Math.Floor((double)((EndPt.X - StartPt.X)/FONT_WIDTH + 1))*FONT_WIDTH);
				int sy = (int)(System.Math.Floor((double)((EndPt.Y - StartPt.Y)/LINE_HEIGHT + 1))*LINE_HEIGHT);
				int ex = (int)(System.Math.Floor((double)(StartPt.X / FONT_WIDTH))*FONT_WIDTH);
				int ey = (int)(System.Math.Floor((double)(StartPt.Y / LINE_HEIGHT))*LINE_HEIGHT);
				
				if( sx > 0 && sy >0 )
				{
					mRegion.Size = new System.Drawing.Size(sx - 1, sy - 1);
					mRegion.Location = new System.Drawing.Point(ex, ey);
					bDraw = true;
				}
				else
				{
					bDraw = false;
				}
			}
		}                
		
		#endregion

		#region 메뉴처리
		private void Mnu_Copy_Click(object sender, System.EventArgs e)
		{
			if( bDraw )
			{			
				try
				{
					System.String Str = "";

					// Converts the pixel box back to cell indices, both ends inclusive. Example
					// with FONT_WIDTH 8 and LINE_HEIGHT 16: location (16, 0) and size (31, 15)
					// give row 0 only and columns 2 to 5, so four characters per row.
					int sy = (int)(this.mRegion.Location.Y / LINE_HEIGHT);
					int ey = sy + (int)(this.mRegion.Size.Height / LINE_HEIGHT);
					int sx = (int)(this.mRegion.Location.X / FONT_WIDTH);
					int ex = sx + (int)(this.mRegion.Size.Width / FONT_WIDTH);
				
					
					for (int r = sy; r <= ey && r < Page.Length; r++)
					{
						int cnt = (ex - sx + 1);
						
						// The count is cut at the screen width, and rows left with one character
						// or fewer add nothing.
						if( (cnt + sx) > SCREEN_COL )
						{
							cnt = SCREEN_COL - sx;
						}

						if(cnt > 1)
						{
							char[] tChar = new char[cnt];

							Array.Copy(Page[r], sx, tChar,0, cnt);

							Str += VMCommand.GetUniString2(tChar);
						}
						
					}
					// Drops the final two characters of the joined text; if fewer exist, Substring
					// throws and the catch leaves the clipboard unchanged.
					Str = Str.Substring(0, Str.Length - 1 - 1);

					Clipboard.SetDataObject(Str);

				}
				catch(Exception)
				{
				}
			}
		}

		private void Mnu_Paste_Click(object sender, System.EventArgs e)
		{
			try
			{
				// Clipboard text is converted by GetArrayChars and sent one character at a time;
				// any exception on the way shows the message box instead.
				System.Windows.Forms.IDataObject ClipData = Clipboard.GetDataObject();
				System.String tStr = (System.String) ClipData.GetData(typeof(System.String));
				char[] tChar = VMCommand.GetArrayChars(tStr);

				for(int loop = 0; loop < tChar.Length; loop++)
				{									
					Emul.Send(tChar[loop]);
				}
			}
			catch(Exception)
			{
				MessageBox.Show("저장된 문자가 없습니다.", "VTS Manager", MessageBoxButtons.OK, MessageBoxIcon.Stop);
			}
		}

		private void Mnu_CopyPaste_Click(object sender, System.EventArgs e)
		{
			// Copies the current selection, then sends that same text to the host as if pasted.
			this.Mnu_Copy_Click(this, new System.EventArgs());
			this.Mnu_Paste_Click(this, new System.EventArgs());
		}

		private void Mnu_SelectScreen_Click(object sender, System.EventArgs e)
		{
			// AutoScrollPosition is negative when scrolled, so its Y is negated to get the top of
			// the visible area, which the box then covers.
			System.Drawing.Point tmpPoint     =  new System.Drawing.Point(this.AutoScrollPosition.X , this.AutoScrollPosition.Y*-1);
			System.Drawing.Size  tmpSize      =  new System.Drawing.Size(this.ClientRectangle.Width , this.ClientRectangle.Height );

			mRegion.Location = tmpPoint;
			mRegion.Size = tmpSize;                    

			bDraw = true;
		}

		private void Mnu_SelectAll_Click(object sender, System.EventArgs e)
		{
			System.Drawing.Point tmpPoint     = new System.Drawing.Point(0 , 0);
			// Selects the whole drawing panel from its origin.
			System.Drawing.Size  tmpSize      = new System.Drawing.Size(this.CView.Size.Width , this.CView.Size.Height );

			mRegion.Location = tmpPoint;
			mRegion.Size = tmpSize;        

			bDraw = true;
		}

		#endregion

		#endregion			

		#region VTS수정 - Style 반영 
		
		/// <summary>
		/// Visible cell range: rows from the scroll offset through one past the bottom edge, and
		/// columns from 0 through one past the right edge.
		/// </summary>
		private DrawRect DrawRegion()
		{
			DrawRect dr  = new DrawRect();			

			System.Drawing.Point pt = this.AutoScrollPosition;

			dr.SRow = (int)(System.Math.Abs(pt.Y) / LINE_HEIGHT);
			dr.ERow = (int)((System.Math.Abs(this.AutoScrollPosition.Y) + this.ClientSize.Height) / LINE_HEIGHT) + 1;

			dr.SCol = 0 ;
			dr.ECol = (int)(this.ClientRectangle.Width / FONT_WIDTH) + 1;

			return dr;
		}

		private int Max(int val1, int val2)
		{
			if(val1 > val2)
				return val1;
			else
				return val2;
		}

		private int Min(int val1, int val2)
		{
			if(val1 < val2)
				return val1;
			else
				return val2;
		}

		private void CView_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			System.Drawing.Graphics mDC = e.Graphics;			
			DrawRect dr      = new	DrawRect();
			System.Drawing.Rectangle ClipRect = e.ClipRectangle;
			int Height;

			Height = 0 ;

			// The clip rectangle becomes a cell range, with rows inclusive and columns exclusive.
			// Example with LINE_HEIGHT 16: top 40 and bottom 100 give rows 2 to 6.
			dr.SRow = (int)((Height + ClipRect.Top) / VMTerm.LINE_HEIGHT);
			dr.ERow = (int)((Height + ClipRect.Bottom) / VMTerm.LINE_HEIGHT );

			dr.SCol = (int)(ClipRect.Left / VMTerm.FONT_WIDTH);
			dr.ECol = (int)(ClipRect.Right / VMTerm.FONT_WIDTH) + 1;					 

			//영역 설정
			DrawRegion();
			
			try
			{
				// 스타일링 및 더블바이트 찍기			
				for (int row = dr.SRow; (row <= dr.ERow) && (row < Page.Length); row++)
				{ 
					for (int col = dr.SCol ; (col < dr.ECol) && (col < Page[row].Length); )
					{
						GetColor(Style[row][col], ref bg, ref fg );

						System.Drawing.Color tColor = 	bg.Color;
			
						// A cell whose low byte is below 0x7f is drawn alone. Any other char is
						// taken as the first half of a double-width pair with the next cell:
						// GetUniString turns the pair into one string, it is drawn two cells wide,
						// and the column advances by two. If the pair would run past the row end,
						// the exception stops the rest of this paint and is only written to the
						// console.
						if((byte)Page[row][col] < 0x7f )
						{
							string ss                       = "";

							if(Page[row][col]!=0)
								ss = Page[row][col] + "";

							mDC.FillRectangle(bg, col * VMTerm.FONT_WIDTH, row * VMTerm.LINE_HEIGHT, VMTerm.FONT_WIDTH, VMTerm.LINE_HEIGHT);

							// Page rows include those above TOP_ROW, while CursorRow counts from
							// TOP_ROW; the cursor cell is drawn inverted, filled with fg and
							// lettered with bg.
							if (CursorRow == (row - TOP_ROW) && col == CursorCol)
							{
								mDC.FillRectangle(fg, col * VMTerm.FONT_WIDTH, row * VMTerm.LINE_HEIGHT, VMTerm.FONT_WIDTH, VMTerm.LINE_HEIGHT);
								mDC.DrawString(ss, MainFont, bg, col * VMTerm.FONT_WIDTH, row * VMTerm.LINE_HEIGHT, System.Drawing.StringFormat.GenericTypographic);
							}
							else
							{
								mDC.DrawString(ss, MainFont, fg, col * VMTerm.FONT_WIDTH, row * VMTerm.LINE_HEIGHT, System.Drawing.StringFormat.GenericTypographic);
							}
						}
						else
						{
							mDC.FillRectangle(bg, col * VMTerm.FONT_WIDTH, row * VMTerm.LINE_HEIGHT, VMTerm.FONT_WIDTH * 2, VMTerm.LINE_HEIGHT);					

							char[] tChar	={Page[row][col], Page[row][col+1]};		  
				
							string tStr      = VMCommand.GetUniString(tChar);

							if( CursorRow == (row - TOP_ROW) && col == CursorCol)
							{
								if(CursorCol == 0)
									mDC.FillRectangle(fg, 0, row * VMTerm.LINE_HEIGHT, VMTerm.FONT_WIDTH *2, VMTerm.LINE_HEIGHT);
								else
									mDC.FillRectangle(fg, col * VMTerm.FONT_WIDTH, row * VMTerm.LINE_HEIGHT, VMTerm.FONT_WIDTH *2, VMTerm.LINE_HEIGHT);
								mDC.DrawString(tStr, MainFont, bg, col * VMTerm.FONT_WIDTH, row * VMTerm.LINE_HEIGHT, System.Drawing.StringFormat.GenericTypographic);  
							}
							else
							{
								mDC.DrawString(tStr, MainFont, fg, col * VMTerm.FONT_WIDTH, row * VMTerm.LINE_HEIGHT, System.Drawing.StringFormat.GenericTypographic);                
							}
							col = col + 1;
						}
					
						col ++;
					
						bg.Color = tColor;
					}				
				}
			}
			catch(System.Exception err)
			{
				System.Console.WriteLine(err.Message);
			}
		}

		private void mRegion_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
		{
			System.Drawing.Graphics mDC = e.Graphics;			
			int SRow, ERow;
			int SCol, ECol;

			System.Drawing.Point pt1 = this.mRegion.Location;

			SRow = (int)(pt1.Y / VMTerm.LINE_HEIGHT);
			ERow = SRow + (int)(this.mRegion.Size.Height / VMTerm.LINE_HEIGHT);
		
			System.Drawing.Point pt2 = this.mRegion.Location;

			// Columns start one past the box's left cell, or at 0 when the box begins in the first
			// cell, and ECol is inclusive; col2 and row2 count from 0 because drawing uses the
			// panel's own coordinates.
			SCol = (int)(pt2.X / VMTerm.FONT_WIDTH) + 1 ;
			ECol = SCol + (int)(this.mRegion.Size.Width / VMTerm.FONT_WIDTH);

			int row = SRow;
			int row2 = 0;

			if(this.mRegion.Location.X < (int)FONT_WIDTH)
			{
				SCol = 0;				
			}

			try
			{
				for (row = SRow; (row <= ERow) && (row < Page.Length); row++)
				{ 				
					int col = SCol;
					int col2 = 0;

					for (; col <= ECol;)
					{					
				
						if((byte)Page[row][col] < 0x7f )
						{
							string ss                       = "";

							if(Page[row][col]!=0)
								ss = Page[row][col] + "";
					
							mDC.DrawString(ss, RegionFont, RegionBrush, col2 * VMTerm.FONT_WIDTH, row2 * VMTerm.LINE_HEIGHT, System.Drawing.StringFormat.GenericTypographic);
						}
						else
						{
							char[] tChar	= {Page[row][col], Page[row][col + 1]};		                        
							string tStr      = VMCommand.GetUniString(tChar);
													
							mDC.DrawString(tStr, RegionFont, RegionBrush, col2 * VMTerm.FONT_WIDTH, row2 * VMTerm.LINE_HEIGHT, System.Drawing.StringFormat.GenericTypographic);
							col++;
							col2++;
						}

						col ++;
						col2 ++;
					}
				
					row2 ++;
				}
			}
			catch(System.Exception)
			{
			}
		}

		private void GetColor(int style, ref System.Drawing.SolidBrush bg, ref System.Drawing.SolidBrush fg)
		{
			// The style is read as decimal digits. The first picks the font (1 regular, 2 bold, 3
			// reverse), the second the foreground and the third the background, each 1 to 8 for
			// black, red, green, yellow, blue, magenta, cyan, white. Fewer than three digits, or
			// an unlisted digit, keeps the TmpBg and TmpFg colours. Example: 243 gives bold yellow
			// on green; 312 gives black on red, which is then swapped to red on black.
			string str  = style + "";			
            
			char[] tStr = str.ToCharArray();
			if(tStr.Length < 3)
			{
				bg.Color = this.TmpBg.Color;
				fg.Color = this.TmpFg.Color;
                
				return;
			}
            
			bg.Color = this.TmpBg.Color;
			fg.Color = this.TmpFg.Color;
			// MainFont is replaced only for digits 1 and 2, so a reverse or short style keeps the
			// weight of the last cell that set it.
			switch(tStr[0])
			{
				case '1':
			    {
					this.MainFont = new Font(VMTerm.FONT_NAME, VMTerm.FONT_SIZE,FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
				    break;
			    }
				case '2' : 
				{
					this.MainFont = new Font(VMTerm.FONT_NAME, VMTerm.FONT_SIZE, FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
					break;
				}
				// Reverse swaps the colours after the colour digits below have set them.
				case '3' : 
				{
					break;
				}
			}				

			switch(tStr[2])
			{
				case '1' :
				{
					bg.Color = Color.Black;
					break;
				}
				case '2' :
				{
					bg.Color = Color.Red;
					break;
				}
				case '3' :
				{
					bg.Color = Color.Green;
					break;
				}
				case '4' :
				{
					bg.Color = Color.Yellow;
					break;
				}
				case '5' :
				{
					bg.Color = Color.Blue;
					break;
				}
				case '6' :
				{
					bg.Color = Color.Magenta;
					break;
				}
				case '7' :
				{
					bg.Color = Color.Cyan;
					break;
				}
				case '8' :
				{
					bg.Color = Color.White;
					break;
				}
			}

			switch(tStr[1])
			{
				case '1' :
				{
					fg.Color = Color.Black;
					break;
				}
				case '2' :
				{
					fg.Color = Color.Red;
					break;
				}
				case '3' :
				{
					fg.Color = Color.Green;
					break;
				}
				case '4' :
				{
					fg.Color = Color.Yellow;
					break;
				}
				case '5' :
				{
					fg.Color = Color.Blue;
					break;
				}
				case '6' :
				{
					fg.Color = Color.Magenta;
					break;
				}
				case '7' :
				{
					fg.Color = Color.Cyan;
					break;
				}
				case '8' :
				{
					fg.Color = Color.White;
					break;
				}
			}			
			if(tStr[0] == '3')
			{
                Color tmp  = bg.Color;
				bg.Color = fg.Color;
				fg.Color = tmp;
			}
		}

		private void VMTerminal_Repaint(object sender, NewLineEventArgs Args)
		{
			// 스크린 영역이벤트 핸들러
			this.AutoScrollMinSize = new System.Drawing.Size(this.ClientSize.Width, (int)((TOP_ROW + ScreenRow) * LINE_HEIGHT));
			this.AutoScrollPosition = new System.Drawing.Point(0, (int)(TOP_ROW * LINE_HEIGHT));			

			// Only the changed rows are redrawn, EndRow inclusive. Example with LINE_HEIGHT 16:
			// rows 3 to 5 give y 48 and height 80 - 48 + 16 = 48, which is three rows.
			Rectangle tRect = new Rectangle(0, 
											(int)(Args.StartRow * VMTerm.LINE_HEIGHT), 
											this.ClientRectangle.Width, 
											(int)((Args.EndRow * VMTerm.LINE_HEIGHT) - (Args.StartRow * VMTerm.LINE_HEIGHT) + VMTerm.LINE_HEIGHT));

			this.CView.Invalidate(tRect);
		}
		#endregion VTS수정 - 2003.04.08		

		#region VTS 수정 - 2003.03.27

		#region 초기화 및 종료
		public VMTerminal()
		{
			// Repaint is subscribed before the designer code runs; the 500 ms interval replaces
			// the 600 set in InitializeComponent.
			this.Repaint += new RepaintEventHandler(VMTerminal_Repaint); 			
			
			//
			// Windows Form 디자이너 지원에 필요합니다.
			//
			InitializeComponent();

			ResizeTimer.Interval = 500;
			ResizeTimer.Start();

			this.Emul.Disconnect += new DisconnectEventHandler(Emul_Disconnect);			 
		}

		public void Init(string host, int port, string protocol, string title, string icon)
		{
			// Only stores the values; nothing connects until the form's Load handler runs.
			this.HostName			=	host;
			this.Port				=	port;
			this.Protocol			=	protocol;
			this.WindowTitle		=	title;
			this.WindowIcon			=	icon;			
		}

		private void VMTerminal_Load(object sender, System.EventArgs e)
		{                        		
			// Fonts and cell size are measured first because the grid size below divides by them.
			// Three rows are taken off the window height; for example, LINE_HEIGHT 16 and height
			// 480 give 30 - 3 = 27 rows.
			Repaints();

			this.SetStyle(ControlStyles.DoubleBuffer, true);
			this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			this.SetStyle(ControlStyles.UserPaint, true);

			// 스크린 크기 측정
			iScreenCol = (int)(this.Size.Width / VMTerm.FONT_WIDTH);
			iScreenRow = (int)(this.Size.Height / VMTerm.LINE_HEIGHT ) - 3;
       
			ScreenRow = iScreenRow;
			ScreenCol = iScreenCol;
			Emul.Row  = iScreenRow;
			Emul.Column = iScreenCol;

			Emul.InitConsole(this.HostName, this.Port, this.Protocol, this.WindowTitle);			            
		}


		/// <summary>
		/// 사용된 모든 리소스를 정리합니다.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			components = null;
			this.ResizeTimer.Stop();
		
			this.bg      = null;
			this.fg      = null;
			this.ConsoleMenu = null;
			this.CView  = null;
			this.fg     = null;
			this.MainFont = null;
			this.Mnu_Copy = null;
			this.Mnu_CopyPaste = null;
			this.Mnu_SelectAll = null;
			this.Mnu_SelectScreen = null;
			this.RegionBrush = null;
			this.RegionFont = null;
			this.ResizeTimer = null;
			this.TmpBg = null;
			this.TmpFg = null;

			base.Dispose( disposing );
		}

		#region Windows Form 디자이너에서 생성한 코드
		#region Private Methods
		private void SetIcon()
		{
			try
			{
				System.Resources.ResourceManager rc = new System.Resources.ResourceManager(typeof(VMTerminal));

				// A null icon uses the default resource, "EXTERNAL" picks an icon by Protocol, and
				// any other value leaves the current icon; exceptions are only written to the
				// console.
				if( WindowIcon == null )
				{
					this.Icon = (Icon)rc.GetObject("$this.VTS");
				}
				else if( WindowIcon.Equals("EXTERNAL") )
				{
					this.Icon = (Icon)rc.GetObject("$this.VTS");
					if( Protocol.Equals("Telnet") )
					{
						this.Icon = (Icon)rc.GetObject("$this.Telnet");
					}
					else if( Protocol.Equals("SSH") )
					{
						this.Icon = (Icon)rc.GetObject("$this.SSH");
					}
				}
			}
			catch(System.Exception err)
			{
				System.Console.WriteLine(err.Message);
			}
		}		
		#endregion
		#endregion

		#endregion

		#region 프로그램의 기본 진입점입니다.
		/// <summary>
		/// 해당 응용 프로그램의 주 진입점입니다.
		/// </summary>
        [STAThread]
		static void Main() 
		{
			System.Windows.Forms.Application.Run(new VMTerminal());			
		}
		#endregion
		#endregion VTS 수정

		/// <summary>
		/// Windows Form 디자이너 지원에 필요한 메서드입니다.
		/// 이 메서드의 내용을 코드 편집기로 수정하지 마십시오.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VMTerminal));
			this.ResizeTimer = new System.Windows.Forms.Timer(this.components);
			this.CView = new System.Windows.Forms.Panel();
			this.ConsoleMenu = new System.Windows.Forms.ContextMenu();
			this.Mnu_Copy = new System.Windows.Forms.MenuItem();
			this.Mnu_Paste = new System.Windows.Forms.MenuItem();
			this.Mnu_CopyPaste = new System.Windows.Forms.MenuItem();
			this.menuItem2 = new System.Windows.Forms.MenuItem();
			this.Mnu_SelectScreen = new System.Windows.Forms.MenuItem();
			this.Mnu_SelectAll = new System.Windows.Forms.MenuItem();
			this.mRegion = new System.Windows.Forms.Panel();
			this.CView.SuspendLayout();
			this.SuspendLayout();
			// 
			// ResizeTimer
			// 
			this.ResizeTimer.Interval = 600;
			this.ResizeTimer.Tick += new System.EventHandler(this.ResizeTimer_Tick);
			// 
			// CView
			// 
			this.CView.BackColor = System.Drawing.Color.Black;
			this.CView.ContextMenu = this.ConsoleMenu;
			this.CView.Controls.AddRange(new System.Windows.Forms.Control[] {
																				this.mRegion});
			this.CView.Cursor = System.Windows.Forms.Cursors.IBeam;
			this.CView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.CView.Location = new System.Drawing.Point(0, 0);
			this.CView.Name = "CView";
			this.CView.Size = new System.Drawing.Size(688, 446);
			this.CView.TabIndex = 0;
			this.CView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.CView_MouseDown);
			this.CView.MouseMove += new System.Windows.Forms.MouseEventHandler(this.CView_MouseMove);
			this.CView.Paint += new System.Windows.Forms.PaintEventHandler(this.CView_Paint);
			this.CView.MouseUp += new System.Windows.Forms.MouseEventHandler(this.CView_MouseUp);
			// 
			// ConsoleMenu
			// 
			this.ConsoleMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
																						this.Mnu_Copy,
																						this.Mnu_Paste,
																						this.Mnu_CopyPaste,
																						this.menuItem2,
																						this.Mnu_SelectScreen,
																						this.Mnu_SelectAll});
			// 
			// Mnu_Copy
			// 
			this.Mnu_Copy.Index = 0;
			this.Mnu_Copy.Shortcut = System.Windows.Forms.Shortcut.CtrlIns;
			this.Mnu_Copy.Text = "Copy ";
			this.Mnu_Copy.Click += new System.EventHandler(this.Mnu_Copy_Click);
			// 
			// Mnu_Paste
			// 
			this.Mnu_Paste.Index = 1;
			this.Mnu_Paste.Shortcut = System.Windows.Forms.Shortcut.ShiftIns;
			this.Mnu_Paste.Text = "Paste";
			this.Mnu_Paste.Click += new System.EventHandler(this.Mnu_Paste_Click);
			// 
			// Mnu_CopyPaste
			// 
			this.Mnu_CopyPaste.Index = 2;
			this.Mnu_CopyPaste.Text = "Copy && Paste";
			this.Mnu_CopyPaste.Click += new System.EventHandler(this.Mnu_CopyPaste_Click);
			// 
			// menuItem2
			// 
			this.menuItem2.Index = 3;
			this.menuItem2.Text = "-";
			// 
			// Mnu_SelectScreen
			// 
			this.Mnu_SelectScreen.Index = 4;
			this.Mnu_SelectScreen.Text = "Select Screen";
			this.Mnu_SelectScreen.Click += new System.EventHandler(this.Mnu_SelectScreen_Click);
			// 
			// Mnu_SelectAll
			// 
			this.Mnu_SelectAll.Index = 5;
			this.Mnu_SelectAll.Text = "Select All";
			this.Mnu_SelectAll.Click += new System.EventHandler(this.Mnu_SelectAll_Click);
			// 
			// mRegion
			// 
			this.mRegion.BackColor = System.Drawing.Color.RoyalBlue;
			this.mRegion.Location = new System.Drawing.Point(8, 16);
			this.mRegion.Name = "mRegion";
			this.mRegion.Size = new System.Drawing.Size(72, 32);
			this.mRegion.TabIndex = 0;
			this.mRegion.Visible = false;
			this.mRegion.MouseDown += new System.Windows.Forms.MouseEventHandler(this.mRegion_MouseDown);
			this.mRegion.Paint += new System.Windows.Forms.PaintEventHandler(this.mRegion_Paint);
			// 
			// VMTerminal
			// 
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			this.ClientSize = new System.Drawing.Size(688, 446);
			this.Controls.AddRange(new System.Windows.Forms.Control[] {
																		  this.CView});
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "VMTerminal";
			this.ShowInTaskbar = false;
			this.Text = "VMTerminal";
			this.Resize += new System.EventHandler(this.VMTerminal_Resize);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.VMTerminal_Closing);
			this.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.VMTerminal_KeyPress);
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.VMTerminal_KeyDown);
			this.Load += new System.EventHandler(this.VMTerminal_Load);
			this.CView.ResumeLayout(false);
			this.ResumeLayout(false);

		}
        #region VTS수정 - 2003.03.20

		/// <summary>
		/// 폰트 크기와 높이를 구한다.
		/// </summary>
		public void Repaints()
		{		           
			this.MainFont   = new System.Drawing.Font(VMTerm.FONT_NAME, VMTerm.FONT_SIZE,FontStyle.Regular, System.Drawing.GraphicsUnit.Point);
			this.RegionFont = new System.Drawing.Font(VMTerm.FONT_NAME, VMTerm.FONT_SIZE,FontStyle.Regular, System.Drawing.GraphicsUnit.Point);

			System.Drawing.Graphics dc = this.CreateGraphics();
  
			// A single "G" measured without padding sets the cell: LINE_HEIGHT is the height plus
			// one, truncated, and FONT_WIDTH keeps its fraction. Both are set through the VMTerm
			// type, so every terminal window shares the latest measurement.
			System.Drawing.SizeF FontSize = dc.MeasureString("G", MainFont, 100, StringFormat.GenericTypographic);            
            
			VMTerm.LINE_HEIGHT =  (int)(FontSize.Height + 1) ;
			VMTerm.FONT_WIDTH  = FontSize.Width;               
            
			// 다시 그리기 함수 호출
			this.CView.Invalidate(new System.Drawing.Rectangle(this.AutoScrollPosition, this.ClientRectangle.Size));
			this.CView.Update();
		}
		#endregion
       
		#region VTS 수정 - 2003.03.26
		private void Emul_Disconnect(object sender, DisconnectEventArgs e)
		{ 			
			// The emulator's disconnect closes the form and notifies ConsoleColse listeners.
			ExecConsoleCloseEx();            
		} 	
		#endregion	

		#region 보낸 문자열 처리
		/// <summary>
		/// VMCommand로 부터온 1바이트 문자를 보낸다.
		/// </summary>
		public void SetKey(char c)
		{ 		
			Emul.Send(c);
		}

		/// <summary>
		/// 확장 문자를 보낸다.
		/// </summary>
		public void SetKey(int c)
		{ 		
			Emul.SetKey(c);
		}

		#endregion
				
		#region VTS 수정 - 2003.04.10

		#region 이벤트 핸들러
		#region 메인 폼에 관련된 이벤트 핸들러
		private void VMTerminal_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{			
			// The flag is set before Emul is told, so the nested call to ExecConsoleCloseEx (from
			// Emul's Disconnect event) tells the listeners without calling Close again.
			if(bClosed == false )
			{			
				bClosed = true;
				Emul.ClosedWindow();
			}
		}

		private void VMTerminal_Resize(object sender, System.EventArgs e)
		{		
			// A minimised window is ignored, so its tiny size never reaches Emul. Emul gets the
			// new rows and columns at once, while ScreenRow and ScreenCol wait for ResizeTimer
			// when they differ.
			if(WindowState == FormWindowState.Minimized) return;

			iScreenCol = (int)(this.Size.Width / VMTerm.FONT_WIDTH);
			iScreenRow = (int)((this.Size.Height) / VMTerm.LINE_HEIGHT) - 3;

			Emul.Row  = iScreenRow;
			Emul.Column = iScreenCol;

			if(ScreenCol != iScreenCol || ScreenRow != iScreenRow)
			{
				IsChanged = true;
			}
		}

		private void ResizeTimer_Tick(object sender, System.EventArgs e)
		{
			// Commits at most one pending size per tick.
			if(IsChanged == true)
			{
				ScreenRow = iScreenRow;
				ScreenCol = iScreenCol;
				IsChanged = false;
			}
		}

		#endregion

		#region 키보드 이벤트 핸들러
		// 키보드 입력 처리
		private void VMTerminal_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
            // Only keys that raise no KeyPress are handled here; KeyData includes modifiers, so a
            // Shift or Ctrl combination matches none of them. Delete is sent as 127, and the
            // others go through Emul.SetKey as their virtual-key code.
            if (e.KeyData == Keys.Up || e.KeyData == Keys.Down || e.KeyData == Keys.Left || e.KeyData == Keys.Right
                       || e.KeyData == Keys.Delete || e.KeyData == Keys.F1 || e.KeyData == Keys.F2
                       || e.KeyData == Keys.F3 || e.KeyData == Keys.F4 || e.KeyData == Keys.F5
                       || e.KeyData == Keys.F6 || e.KeyData == Keys.F7 || e.KeyData == Keys.F8 || e.KeyData == Keys.F9
                       || e.KeyData == Keys.F10 || e.KeyData == Keys.F11 || e.KeyData == Keys.F12 || e.KeyData == Keys.Home
                       || e.KeyData == Keys.End || e.KeyData == Keys.Insert || e.KeyData == Keys.Delete || e.KeyData == Keys.Next
                       || e.KeyData == Keys.Prior || e.KeyData == Keys.Delete)
            {
                int key = e.KeyValue;
                if (e.KeyData == Keys.Delete)
                {
                    this.Emul.SetKey(127);
                    return;
                }
                this.Emul.SetKey(key);
            }			
		}

		// 문자열 입력 처리
		private void VMTerminal_KeyPress(object sender, System.Windows.Forms.KeyPressEventArgs e)
		{
			// Each typed character is sent to the emulator as is.
			Emul.Send(e.KeyChar);
		}
		#endregion		
				
		#endregion
		#endregion

	}
}
