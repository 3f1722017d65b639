/*
 * Draws the console's character grid into an off-screen bitmap and copies that bitmap onto the
 * parent control. Init copies font settings, margins and grid size from the parent's
 * configuration, and Apply builds the bitmap and font from them. Render does nothing until Apply
 * has run. For each visible row from the scrollbar position, Render works out double-byte pairs,
 * colours, selection, caret and line-drawing shapes per cell, and Flip then copies the finished
 * image out. Render and Flip lock the same bitmap, so a copy waits for a drawing pass on it.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;

namespace Garmeto.Console
{
    internal class CScreen : CBaseObject
    {
	    // Member
	    internal int ScreenWidth
	    {
		    get { return m_nScreenWidth; }
		    set { m_nScreenWidth = value; }
	    }

	    internal int ScreenHeight
	    {
		    get { return m_nScreenHeight; }
		    set { m_nScreenHeight = value; }
	    }

	    internal string FontName
	    {
		    get { return m_strFontName; }
		    set { m_strFontName = value; }
	    }

	    internal int FontSize
	    {
		    get { return m_nFontSize; }
		    set { m_nFontSize = value; }
	    }

	    internal FontStyle Font_Style
	    {
		    get { return m_eFontStyle; }
		    set { m_eFontStyle = value; }
	    }

	    internal int FontWidth
	    {
		    get { return m_nFontWidth; }
		    set { m_nFontWidth = value; }
	    }

	    internal  int FontHeight
	    {
		    get { return m_nFontHeight; }
		    set { m_nFontHeight = value; }
	    }

	    internal int ExtFontWidth
	    {
		    get { return m_nExtFontWidth; }
		    set { m_nExtFontWidth = value; }
	    }

	    internal int ExtFontHeight
	    {
		    get { return m_nExtFontHeight; }
		    set { m_nExtFontHeight = value; }
	    }

	    internal int HorMargin
	    {
		    get { return m_nHorMargin; }
		    set { m_nHorMargin = value; }
	    }

	    internal int VerMargin
	    {
		    get { return m_nVerMargin; }
		    set { m_nVerMargin = value; }
	    }

	    internal int Rows
	    {
		    get { return m_nRows; }
		    set { m_nRows = value; }
	    }

	    internal int Cols
	    {
		    get { return m_nCols; }
		    set { m_nCols = value; }
	    }

        // General
        internal CScreen(CConsole Parent) : base(Parent)
	    {
	    }

        /// <summary>
        /// Frees any old font and bitmap first, then sets a fixed 640 by 480 surface and takes
        /// every other setting from the parent's configuration. Nothing can be drawn until Apply
        /// runs.
        /// </summary>
        internal override bool Init()
	    {
		    Clear();

		    m_nScreenWidth = 640;
		    m_nScreenHeight = 480;
		    m_strFontName = m_Parent.Config.FontName;
		    m_nFontSize = m_Parent.Config.FontSize;
		    m_eFontStyle = m_Parent.Config.Font_Style;
		    m_nFontWidth = m_Parent.Config.FontWidth;
		    m_nFontHeight = m_Parent.Config.FontHeight;
		    m_nExtFontWidth = m_Parent.Config.ExtFontWidth;
		    m_nExtFontHeight = m_Parent.Config.ExtFontHeight;
		    m_nHorMargin = m_Parent.Config.HorMargin;
		    m_nVerMargin = m_Parent.Config.VerMargin;
		    m_nRows = m_Parent.Config.Rows;
		    m_nCols = m_Parent.Config.Cols;
            return true;
	    }

        internal override void Exit()
	    {
		    Clear();

		    m_bmpOffScreen = null;
	    }

        /// <summary>
        /// Clear runs first so the old font and bitmap are disposed before new ones are made.
        /// Changed size or font settings take effect only through this call.
        /// </summary>
        internal override bool Apply()
	    {
		    Clear();

		    m_bmpOffScreen = new Bitmap(m_nScreenWidth, m_nScreenHeight);
		    m_fntMain = new Font(m_strFontName, m_nFontSize, m_eFontStyle);

            return true;
	    }

	    /// <summary>
	    /// Render and Flip treat a null bitmap or font as nothing to draw, so output stops after
	    /// this until Apply runs again.
	    /// </summary>
	    internal void Clear()
	    {
		    if(m_fntMain != null)
		    {
			    m_fntMain.Dispose();
			    m_fntMain = null;
		    }

		    if(m_bmpOffScreen != null)
		    {
			    m_bmpOffScreen.Dispose();
			    m_bmpOffScreen = null;
		    }
	    }

	    /// <summary>
	    /// Any exception in the drawing pass is caught and dropped. A bad cell or a missing row
	    /// ends the frame quietly and leaves whatever was already drawn in the bitmap.
	    /// </summary>
	    internal void Render()
	    {
            try
            {
		    if(m_fntMain == null || m_bmpOffScreen == null)
				    return;

                lock (m_bmpOffScreen)
                {

		    Graphics gs = Graphics.FromImage(m_bmpOffScreen);
		    if(gs == null)
				    return;

		    try
		    {

		    // Palette entry [0,1] is the base background; later cells fill their rectangle only
		    // when their background differs from it.
		    gs.Clear(m_Parent.Palette[0, 1]);

		    // Rows run from the scrollbar value for m_nRows rows, so the first visible row lands
		    // at screen row zero.
		    for(int i=m_Parent.ScrollBar.Value;i<m_Parent.ScrollBar.Value+m_nRows;i++)
		    {
			    for(int j=0;j<m_nCols;j++)
			    {
				    Rectangle rc = new Rectangle();
				    bool bDBCS = false;
				    string str;

				    CChar ch = m_Parent.DataStore[i, j];

                    // An empty cell is drawn as a blank made here, so the attribute and colour
                    // checks below need no null tests.
                    if (ch == null)
                    {
                        ch = new CChar(' ', (byte)0, (byte)65, (byte)0, (byte)1);
                    }

				    // Two cells merge into one wide glyph only when both exist, the caret is on
				    // neither, IsHighByte accepts the first, and both cells are alike inside or
				    // outside the selection. Otherwise each half is drawn alone.
				    if(m_Parent.DataStore[i, j] != null && m_Parent.DataStore[i, j+1] != null)
				    {
						    if(!((m_Parent.Caret.Y == i) && (m_Parent.Caret.X == j)))
						    {
							    if(CUtil.IsDBCS((byte)ch.Text))
							    {
								    // IsHighByte gets the whole row as bytes plus the index, not
								    // just the two cells in question.
								    byte[] line = new byte[m_Parent.DataStore[i].Count];

								    for(int k=0;k<line.Length;k++)
								    {
									    line[k] = (byte)m_Parent.DataStore[i, k].Text;
								    }

								    bool bHigh = CUtil.IsHighByte(line, j);

								    if(bHigh)
								    {
									    if(!((m_Parent.Caret.Y == i) && (m_Parent.Caret.X == j+1)))
									    {
										    if(( m_Parent.CellBlock.PtInCell( i, j ) && m_Parent.CellBlock.PtInCell( i, j+1 )) ||
												    ((!m_Parent.CellBlock.PtInCell( i, j )) && (!m_Parent.CellBlock.PtInCell( i, j+1 ))))
										    {
											    bDBCS = true;
										    }
									    }									
								    }
							    }
						    }
				    }

				    if(bDBCS)
				    {
					    byte[] s2 = new byte[2];

					    s2[0] = (byte)ch.Text;
					    CChar ch2 = m_Parent.DataStore[i, j+1];
					    s2[1] = (byte)ch2.Text;

					    str = Encoding.Default.GetString(s2);

					    // With font width 8, extra width 1 and margin 2, column 3 starts at 2 +
					    // 9*3 = 29. Y subtracts the scroll position so the top visible row sits at
					    // the margin, and a wide glyph spans two cell widths.
					    rc.X = m_nVerMargin + (m_nFontWidth + m_nExtFontWidth)*j;
					    rc.Y = m_nHorMargin + (m_nFontHeight + m_nExtFontHeight)*(i-m_Parent.ScrollBar.Value);
					    rc.Width = (m_nFontWidth + m_nExtFontWidth)*2;
					    rc.Height = m_nFontHeight + m_nExtFontHeight;
				    }
				    else
				    {
					    bDBCS = false;
					    str = ch.Text.ToString();

					    rc.X = m_nVerMargin + (m_nFontWidth + m_nExtFontWidth)*j;
					    rc.Y = m_nHorMargin + (m_nFontHeight + m_nExtFontHeight)*(i-m_Parent.ScrollBar.Value);
					    rc.Width = m_nFontWidth + m_nExtFontWidth;
					    rc.Height = m_nFontHeight + m_nExtFontHeight;
				    }

				    // get color
				    byte colattr = 0;
				    byte bf;
				    byte bb;

				    // colattr is the first palette index: 0 by default, 1 for the high charset
				    // flag and 2 for the low one. The fore and back colour bytes give the second
				    // index.
				    if(ch.IsAttribute(CHAR_CHARSET.CHAR_HIGH))
				    {
					    colattr = (byte)1;
				    }
				    else if(ch.IsAttribute(CHAR_CHARSET.CHAR_LOW))
				    {
					    colattr = (byte)2;
				    }

				    if(ch.IsAttribute(CHAR_ATTRIBUTE.CHARATTR_REVERSE))
				    {
					    bf = ch.BackColor;
					    bb = ch.ForeColor;
				    }
				    else
				    {
					    bf = ch.ForeColor;
					    bb = ch.BackColor;
				    }

				    // Selection swaps colours again after reverse video, so reversed text inside a
				    // selection shows its normal colours.
				    if(m_Parent.CellBlock.PtInCell( i, j ))
				    {
					    byte bTmp = bf;
					    bf = bb;
					    bb = bTmp;
				    }

				    if(!m_Parent.Palette[0, 1].Equals(m_Parent.Palette[0, bb]))
				    {
					    gs.FillRectangle(m_Parent.Palette.GetBrush((byte)0, bb), rc);
				    }

				    // draw caret
				    if(m_Parent.Caret.Show)
				    {
					    // Caret shapes use palette colour 3. Unfilled underline and vertical
					    // carets draw dotted by changing the shared pen's dash style and then
					    // restoring it.
					    if((m_Parent.Caret.Y == i) && (m_Parent.Caret.X == j))
					    {
						    switch(m_Parent.Caret.Type)
						    {
							    case ECaretType.CTYP_UNDERLINE:
							    {
								    Pen p = m_Parent.Palette.GetPen((byte)0, (byte)3);
								    if(m_Parent.Caret.Fill)
								    {
									    gs.DrawLine(p, rc.X, rc.Bottom-1, rc.Right, rc.Bottom-1);
								    }
								    else
								    {
									    DashStyle ds = p.DashStyle;
									    p.DashStyle = DashStyle.Dot;
									    gs.DrawLine(p, rc.X, rc.Bottom-1, rc.Right, rc.Bottom-1);
									    p.DashStyle = ds;
								    }
							    }
								    break;

							    case ECaretType.CTYP_VERTICAL:
							    {
								    Pen p = m_Parent.Palette.GetPen((byte)0, (byte)3);
								    if(m_Parent.Caret.Fill)
								    {
									    gs.DrawLine(p, rc.X, rc.Y, rc.X, rc.Bottom-1);
								    }
								    else
								    {
									    DashStyle ds = p.DashStyle;
									    p.DashStyle = DashStyle.Dot;
									    gs.DrawLine(p, rc.X, rc.Y, rc.X, rc.Bottom-1);
									    p.DashStyle = ds;
								    }
							    }
								    break;

							    case ECaretType.CTYP_BLOCK:
							    {
								    if(m_Parent.Caret.Fill)
								    {
									    // A filled block caret paints the cell in colour 3 and
									    // switches the text to colour 2 so the character still
									    // shows on top.
									    bf = (byte)2;
									    gs.FillRectangle(m_Parent.Palette.GetBrush((byte)0, (byte)3), rc);
								    }
								    else
								    {
									    Pen p = m_Parent.Palette.GetPen((byte)0, (byte)3);
									    Rectangle rcBlock = rc;
									    rcBlock.Width -= 1; rcBlock.Height -= 1;
									    gs.DrawRectangle(m_Parent.Palette.GetPen((byte)0, (byte)3), rcBlock);
								    }
							    }
								    break;
						    }
					    }
				    }

				    // bSingle decides whether the character is drawn as text. Concealed cells draw
				    // none, and a G1 cell draws text only when DrawSpecialGraphic had no shape for
				    // it.
				    bool bSingle = true;

				    if(!ch.IsAttribute(CHAR_ATTRIBUTE.CHARATTR_CONCEAL))
				    {
					    if(ch.IsCharSet(CHAR_CHARSET.CHAR_G1))
					    {
						    Pen p = m_Parent.Palette.GetPen(colattr, bf);
						    bSingle = !DrawSpecialGraphic(gs, p, ch.Text, rc);
					    }
					    else
					    {
						    if(ch.IsAttribute(CHAR_ATTRIBUTE.CHARATTR_UNDERLINE))
						    {
							    Pen p = m_Parent.Palette.GetPen(colattr, bf);
							    gs.DrawLine(p, rc.X, rc.Bottom-1, rc.Right, rc.Bottom-1);
						    }
					    }
				    }
                    else
                    {
                        bSingle = false;
                    }

				    // Spaces are skipped because the background fill already covers them.
				    if(bSingle && str != " ")
				    {
					    gs.DrawString(str, m_fntMain, m_Parent.Palette.GetBrush(colattr, bf), rc.X, rc.Y, StringFormat.GenericTypographic);
				    }

				    // Skipping the next column keeps the second byte of a merged pair from being
				    // drawn again alone.
				    if(bDBCS)
				    {
					    j++;
				    }
			    }
		    }

		    }
		    finally
		    {
		    gs.Dispose();
		    gs = null;
		    }

                }
            }
            catch (Exception)
            {
            }
	    }

	    /// <summary>
	    /// Draws shapes from the cell's centre lines: 'a' fills a 50 percent hatch, 'j' to 'n' and
	    /// 't' to 'w' join half-lines at the centre, 'o' to 's' draw a horizontal rule at top,
	    /// quarter, half, three-quarter and bottom, and 'x' draws a vertical one. It returns false
	    /// for any other character so the caller draws it as text.
	    /// </summary>
	    private bool DrawSpecialGraphic(Graphics gs, Pen pen, char c, Rectangle rc)
	    {
            switch (c)
            {
                case 'a':
                    Brush brush =
                        new HatchBrush(HatchStyle.Percent50, pen.Color);
                    gs.FillRectangle(brush, rc);
                    // The hatch brush is made per call and disposed here, unlike the pen passed
                    // in.
                    brush.Dispose();
                    brush = null;
                    return true;

                case 'b':
                    return false;

                case 'c':
                    return false;

                case 'd':
                    return false;

                case 'e':
                    return false;

                case 'f':
                    return false;

                case 'g':
                    return false;

                case 'h':
                    return false;

                case 'i':
                    return false;

                case 'j':
                    gs.DrawLine(pen, new Point(rc.Left, rc.Top+rc.Height/2),
                        new Point(rc.Left+rc.Width/2, rc.Top+rc.Height/2));
                    gs.DrawLine(pen, new Point(rc.Left+rc.Width/2, rc.Top+rc.Height/2),
                        new Point(rc.Left+rc.Width/2, rc.Top));
                    return true;

                case 'k':
                    gs.DrawLine(pen, new Point(rc.Left, rc.Top+rc.Height/2),
                        new Point(rc.Left+rc.Width/2, rc.Top+rc.Height/2));
                    gs.DrawLine(pen, new Point(rc.Left+rc.Width/2, rc.Top+rc.Height/2), 
                        new Point(rc.Left+rc.Width/2, rc.Bottom));
                    return true;

                case 'l':
                    gs.DrawLine(pen, new Point(rc.Left+rc.Width/2, rc.Top+rc.Height/2),
                        new Point(rc.Left+rc.Width/2, rc.Bottom));
                    gs.DrawLine(pen, new Point(rc.Left+rc.Width/2, rc.Top+rc.Height/2), 
                        new Point(rc.Right, rc.Top+rc.Height/2));
                    return true;

                case 'm':
                    gs.DrawLine(pen, new Point(rc.Left+rc.Width/2, rc.Top),
                        new Point(rc.Left+rc.Width/2, rc.Top+rc.Height/2));
                    gs.DrawLine(pen, new Point(rc.Left+rc.Width/2, rc.Top+rc.Height/2), 
                        new Point(rc.Right, rc.Top+rc.Height/2));
                    return true;

                case 'n':
                    gs.DrawLine(pen, new Point(rc.Left, rc.Top+rc.Height/2),
                        new Point(rc.Right, rc.Top+rc.Height/2));
                    gs.DrawLine(pen, new Point(rc.Left+rc.Width/2, rc.Top),
                        new Point(rc.Left+rc.Width/2, rc.Bottom));
                    return true;

                case 'o':
                    gs.DrawLine(pen, new Point(rc.Left, rc.Top),
                        new Point(rc.Right, rc.Top));
                    return true;

                case 'p':
                    gs.DrawLine(pen, new Point(rc.Left, rc.Top+rc.Height/4),
                        new Point(rc.Right, rc.Top+rc.Height/4));
                    return true;

                case 'q':
                    gs.DrawLine(pen, new Point(rc.Left, rc.Top+rc.Height/2),
                        new Point(rc.Right, rc.Top+rc.Height/2));
                    return true;

                case 'r':
                    // Height/4*3 divides first, so with height 18 the rule sits 4*3 = 12 pixels
                    // down, not 13.5.
                    gs.DrawLine(pen, new Point(rc.Left, rc.Top+rc.Height/4*3),
                        new Point(rc.Right, rc.Top+rc.Height/4*3));
                    return true;

                case 's':
                    gs.DrawLine(pen, new Point(rc.Left, rc.Bottom),
                        new Point(rc.Right, rc.Bottom));
                    return true;

                case 't':
                    gs.DrawLine(pen, new Point(rc.Left+rc.Width/2, rc.Top),
                        new Point(rc.Left+rc.Width/2, rc.Bottom));
                    gs.DrawLine(pen, new Point(rc.Left+rc.Width/2, rc.Top+rc.Height/2),
                        new Point(rc.Right, rc.Top+rc.Height/2));
                    return true;

                case 'u':
                    gs.DrawLine(pen, new Point(rc.Left+rc.Width/2, rc.Top),
                        new Point(rc.Left+rc.Width/2, rc.Bottom));
                    gs.DrawLine(pen, new Point(rc.Left, rc.Top+rc.Height/2), 
                        new Point(rc.Left+rc.Width/2, rc.Top+rc.Height/2));
                    return true;

                case 'v':
                    gs.DrawLine(pen, new Point(rc.Left, rc.Top+rc.Height/2),
                        new Point(rc.Right, rc.Top+rc.Height/2));
                    gs.DrawLine(pen, new Point(rc.Left+rc.Width/2, rc.Top),
                        new Point(rc.Left+rc.Width/2, rc.Top+rc.Height/2));
                    return true;

                case 'w':
                    gs.DrawLine(pen, new Point(rc.Left, rc.Top+rc.Height/2),
                        new Point(rc.Right, rc.Top+rc.Height/2));
                    gs.DrawLine(pen, new Point(rc.Left+rc.Width/2, rc.Top+rc.Height/2),
                        new Point(rc.Left+rc.Width/2, rc.Bottom));
                    return true;

                case 'x':
                    gs.DrawLine(pen, new Point(rc.Left+rc.Width/2, rc.Top),
                        new Point(rc.Left+rc.Width/2, rc.Bottom));
                    return true;

                case 'y':
                    return false;

                case 'z':
                    return false;

                default:
                    return false;
            }
	    }

	    /// <summary>
	    /// Makes a Graphics for the parent control, copies the bitmap through the overload below,
	    /// and disposes that Graphics afterwards.
	    /// </summary>
	    internal void Flip()
	    {
		    if(m_bmpOffScreen == null)
				    return;

		    Graphics gs = m_Parent.CreateGraphics();
		    if(gs == null)
				    return;

		    Flip(gs);

		    gs.Dispose();
		    gs = null;
	    }

	    internal void Flip(Graphics gs)
	    {
		    if(m_bmpOffScreen == null)
				    return;

            // Takes the same lock as Render, so the copy waits for any drawing pass in progress on
            // this bitmap.
            lock (m_bmpOffScreen)
            {
		    gs.DrawImageUnscaled(m_bmpOffScreen, 0, 0);
            }
	    }

	    /// <summary>
	    /// Surface size in pixels; Init fixes it at 640 by 480 and Apply sizes the bitmap from it.
	    /// </summary>
	    private int m_nScreenWidth;
	    private int m_nScreenHeight;
	    private Bitmap m_bmpOffScreen;
	    private Font m_fntMain;

	    // font style related
	    private string m_strFontName;
	    private int m_nFontSize;
	    private FontStyle m_eFontStyle;
	    /// <summary>
	    /// Cell size is font width or height plus the matching extra spacing, and the margins shift
	    /// the whole grid.
	    /// </summary>
	    private int m_nFontWidth;
	    private int m_nFontHeight;
	    private int m_nExtFontWidth;
	    private int m_nExtFontHeight;
	    private int m_nHorMargin;
	    private int m_nVerMargin;
	    private int m_nRows;
	    private int m_nCols;
	}
}
