/*
 * Applies terminal control commands and printable characters to a console's line store, keeping
 * the caret, the scrolling region and the scroll bar in step. Most state lives in the parent
 * CConsole (DataStore, Caret, ScrollingRegion and Screen). This class adds three fields: a
 * pending-wrap flag, a home row and m_nMaximum, the store index of the bottom visible row. The
 * visible window therefore runs from m_nMaximum - Rows + 1 to m_nMaximum. Init places that window
 * over the first screen, and Execute and AddChar move it as output arrives. ReceiveEnd corrects
 * the indices after the store trims lines, and Apply recomputes the window from the caret. Init,
 * Apply, AddChar, ReceiveEnd and both Execute overloads catch every exception, print its stack
 * trace and return false or nothing.
 */
using System;
using System.Collections;

namespace Garmeto.Console
{
    internal class CControlCommand : CBaseObject
    {
        /// <summary>
        /// Set by CUF when the caret is already on the last column, and by CUB when it steps back
        /// onto the last column of the previous row. The deferred move to the next row is then
        /// carried out by the next AddChar or CUF step. BS, CR, the line feeds and most other
        /// commands simply clear it.
        /// </summary>
        private bool m_bWrapNext;
        /// <summary>
        /// Store index that CUP treats as screen row 0. Apply measures the caret against it to
        /// rebuild the window, and ReceiveEnd decrements it when lines are trimmed.
        /// </summary>
        private int m_nHome;
        /// <summary>
        /// Store index of the bottom visible row. The expression m_nMaximum - Rows + 1 + Pb, used
        /// throughout, gives the store index of the scrolling region's bottom row; with 24 rows, Pb
        /// 23 and m_nMaximum 40 that is row 40.
        /// </summary>
        private int m_nMaximum;

        /// <summary>
        /// Data store row shown on the first screen row.
        /// </summary>
        internal int Top { get { return m_nMaximum - m_Parent.Screen.Rows + 1; } }

        /// <summary>
        /// 制御コマンドを作成する
        /// </summary>
        /// <param name="Parent">データの親クラス</param>
        internal CControlCommand(CConsole Parent): base(Parent)
        {
        }

        /// <summary>
        /// 制御コマンドを初期化する
        /// </summary>
        /// <returns>TRUE:成功 FALSE:失敗</returns>
        internal override bool Init()
        {
            try
            {
                // Sets the scrolling region to the whole screen and the window to store rows 0
                // through Rows - 1, for example 0 to 23 on a 24-row screen.
                this.m_Parent.ScrollingRegion.Pt = 0;
                this.m_Parent.ScrollingRegion.Pb = this.m_Parent.Screen.Rows - 1;
                this.m_bWrapNext = false;
                this.m_nHome = 0;
                this.m_nMaximum = this.m_Parent.Screen.Rows - 1;
                return true;
            }
            catch(Exception e)
            {
                // If a step throws, the fields already assigned keep their new values and false is
                // returned.
                System.Console.WriteLine(e.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// 制御コマンドの結果を反映する
        /// </summary>
        /// <returns>TRUE:成功 FALSE:失敗</returns>
        internal override bool Apply()
        {
            try
            {
                // Resets the scrolling region to the full screen before the window is recomputed,
                // so Pb in the test below equals Rows - 1.
                this.m_Parent.ScrollingRegion.Pt = 0;
                this.m_Parent.ScrollingRegion.Pb = this.m_Parent.Screen.Rows - 1;
                // Keeps the caret column inside the current width; for example, column 100 on an
                // 80-column screen becomes 79.
                if(this.m_Parent.Caret.X >= this.m_Parent.Screen.Cols)
                {
                    this.m_Parent.Caret.X = this.m_Parent.Screen.Cols - 1;
                }
                
                // If the caret still fits on a screen counted from m_nHome, the window ends Rows -
                // 1 rows below home. Otherwise it ends on the caret's own row, so the caret sits
                // on the bottom line. With 24 rows, home 10 and caret row 40: 40 - 10 = 30 > 23,
                // so m_nMaximum becomes 40.
                if(this.m_Parent.Caret.Y - this.m_nHome <= 
                    this.m_Parent.ScrollingRegion.Pb)
                {                    
                    this.m_nMaximum = this.m_nHome + this.m_Parent.Screen.Rows - 1;
                }
                else
                {
                    this.m_nMaximum = this.m_Parent.Caret.Y;
                }

                // Removes rows past the new window bottom, walking from the end of the store
                // backwards so that each deletion leaves the indices still to be visited
                // unchanged.
                for(int i = this.m_Parent.DataStore.Count - 1; i > this.m_nMaximum; i--)
                {
                    if(this.m_Parent.DataStore[i] != null)
                    {
                        this.m_Parent.DataStore.DeleteLine(i);
                    }
                }

                // The scroll bar range tracks the bottom row index and is refreshed right away.
                this.m_Parent.ScrollBar.Maximum = m_nMaximum;
                this.m_Parent.ScrollBar.UpdateScrollBar();

                return true;
            }
            catch(Exception e)
            {
                System.Console.WriteLine(e.StackTrace);
                return false;
            }
        }

        internal void Execute(uint uCommand, ArrayList lstParam)
        {
            try
            {
                int[] nParam = null;
                // Each element is unboxed to int; an element of any other type throws, and the
                // command is dropped after the stack trace is printed. An empty list becomes an
                // empty array, so the commands that read lstParam[0] need at least one parameter.
                if(lstParam.Count > 0)
                {
                    nParam = new int[lstParam.Count];
                    for(int i = 0; i < lstParam.Count; i++)
                    {
                        nParam[i] = (int)lstParam[i];
                    }
                }
                else
                {
                    nParam = new int[0];
                }

                this.Execute(uCommand, nParam);

                nParam = null;
            }
            catch(Exception e)
            {
                System.Console.WriteLine(e.StackTrace);
            }
        }

        internal void ReceiveStart()
        {

        }
        
        internal void ReceiveEnd()
        {
            try
            {
                // DeleteOverBuffer returns a count of lines. For each counted line, the home row,
                // the window bottom and the caret row each move one index earlier, as if that many
                // leading lines had been removed. Each decrement is guarded: home and the caret
                // row stop at 0, and m_nMaximum stops at Rows - 1.
                int nCount = this.m_Parent.DataStore.DeleteOverBuffer();

                for(int i = 0; i < nCount; i++)
                {
                    if(this.m_nHome > 0)
                    {
                        this.m_nHome--;
                    }

                    if(this.m_nMaximum > this.m_Parent.Screen.Rows - 1)
                    {
                        this.m_nMaximum--;
                    }

                    if(this.m_Parent.Caret.Y > 0)
                    {
                        this.m_Parent.Caret.Y -= 1;
                    }
                }
                
                // The window never ends before row Rows - 1, so even a short store spans a full
                // screen; the scroll bar is then updated to match.
                if(this.m_nMaximum < this.m_Parent.Screen.Rows - 1)
                {
                    this.m_nMaximum = this.m_Parent.Screen.Rows - 1;
                }
                this.m_Parent.ScrollBar.Maximum = this.m_nMaximum;
                this.m_Parent.ScrollBar.UpdateScrollBar();
            }
            catch(Exception e)
            {
                System.Console.WriteLine(e.StackTrace);
            }
        }

        /// <summary>
        /// 文字を追加する
        /// </summary>
        /// <param name="b">追加する文字</param>
        /// <returns>TRUE:成功 FALSE:失敗</returns>
        internal bool AddChar(byte b)
        {
            try
            {
                // Carries out a pending wrap before the character is placed. The current line is
                // marked as continuing (NewLine false), and the caret moves to column 0 of the
                // next row.
                if(m_bWrapNext)
                {
                    if(m_Parent.DataStore[m_Parent.Caret.Y] != null)
                    {
                        m_Parent.DataStore[m_Parent.Caret.Y].NewLine = false;
                    }
                    m_Parent.Caret.Y += 1;
                    m_Parent.Caret.X = 0;
                    m_bWrapNext = false;
                }

                // If the caret is now below the region's bottom row, the window moves down just
                // far enough to put the caret on that row. With 24 rows, Pb 23, m_nMaximum 23 and
                // caret row 24: 23 - 24 + 1 + 23 = 23 < 24, so m_nMaximum becomes 24 - 23 + 23 =
                // 24, and the first visible row becomes 1.
                if(m_nMaximum - m_Parent.Screen.Rows + 1 + m_Parent.ScrollingRegion.Pb < m_Parent.Caret.Y)
                {
                    m_nMaximum = m_Parent.Caret.Y - m_Parent.ScrollingRegion.Pb + m_Parent.Screen.Rows - 1;
                }

                // Appends lines until the caret row exists.
                while(m_Parent.DataStore[m_Parent.Caret.Y] == null)
                {
                    m_Parent.DataStore.AddLine();
                }

                // Pads the row through DataStore.AddChar(row) until the cell left of the caret
                // exists, so the new character never leaves a gap in the line.
                while(m_Parent.Caret.X > 0 && m_Parent.DataStore[m_Parent.Caret.Y, m_Parent.Caret.X - 1] == null)
                {
                    m_Parent.DataStore.AddChar(m_Parent.Caret.Y);
                }

                CCharacterAttribute cAttribute = m_Parent.CharacterAttribute;
                // The character-set byte ORs the current Set value with G0 when Set is 0x40, and
                // with G1 otherwise. The attribute and colours come from the console's current
                // character attribute.
                byte nG = Convert.ToByte(
                    Convert.ToInt32(m_Parent.CharacterSet.Set) | 
                    Convert.ToInt32((m_Parent.CharacterSet.Set == 0x40 ? m_Parent.CharacterSet.G0 : m_Parent.CharacterSet.G1)));
                CChar cdChar = new CChar((char)b, cAttribute.Attribute, nG, cAttribute.ForeColor, cAttribute.BackColor);

                // A column that already holds a character is overwritten in place; a caret at or
                // past the end of the line appends instead. The caret itself is not advanced here.
                if(m_Parent.Caret.X < m_Parent.DataStore[m_Parent.Caret.Y].Count)
                {
                    return m_Parent.DataStore.ReplaceChar(m_Parent.Caret.Y, m_Parent.Caret.X, cdChar);
                }
                else
                {
                    return m_Parent.DataStore.AddChar(m_Parent.Caret.Y, cdChar);
                }
            }
            catch(Exception e)
            {
                System.Console.WriteLine(e.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// 制御コマンドを実行する
        /// </summary>
        /// <param name="uCommand">制御コマンド</param>
        /// <param name="lstParam">制御コマンドパラメータリスト</param>
        internal void Execute(uint uCommand, params int[] lstParam)
        {
            try
            {
                int i, nOffset, nLength;
                switch(uCommand)
                {
                    case 0x03:   // 警告音(BEL)
                        // Beeps only when the console configuration enables the bell.
                        if(this.m_Parent.Config.Bell)
                        {
                            System.Console.Beep();
                        }                        
                        break;
                    case 0x04:   // 1文字戻る(BS)
                        // With a wrap pending, backspace only cancels the wrap, and the caret
                        // stays on the last column. Otherwise the caret steps left. From column 0
                        // it moves to the last column of the previous row and marks that row as
                        // ending in a line break. At row 0, column 0 it stays where it is.
                        if(!m_bWrapNext)
                        {
                            if(this.m_Parent.Caret.X > 0)
                            {
                                this.m_Parent.Caret.X -= 1;
                            }
                            else
                            {
                                if(this.m_Parent.Caret.Y > 0)
                                {
                                    this.m_Parent.Caret.Y -= 1;
                                    this.m_Parent.Caret.X = this.m_Parent.Screen.Cols - 1;
                                }
                                else
                                {
                                    this.m_Parent.Caret.Y = 0;
                                    this.m_Parent.Caret.X = 0;
                                }

                                if(this.m_Parent.DataStore[this.m_Parent.Caret.Y] != null)
                                {
                                    this.m_Parent.DataStore[this.m_Parent.Caret.Y].NewLine = true;
                                }
                            }
                        }

                        
                        // If the caret is now above the first visible row, lines from caret row +
                        // Pb + 1 onward are deleted, and the window is pulled back so the caret's
                        // row becomes the top row. With 24 rows, Pb 23, m_nMaximum 40 and caret
                        // row 16: rows are deleted at index 40 until none remains there, and
                        // m_nMaximum becomes 39.
                        if(this.m_Parent.Caret.Y < 
                            this.m_nMaximum - this.m_Parent.Screen.Rows + 1)
                        {
                            while(this.m_Parent.DataStore[this.m_Parent.Caret.Y + 
                                m_Parent.ScrollingRegion.Pb + 1] != null)
                            {
                                this.m_Parent.DataStore.DeleteLine(
                                    this.m_Parent.Caret.Y + 
                                    m_Parent.ScrollingRegion.Pb + 1);
                            }
                            this.m_nMaximum = this.m_Parent.Caret.Y + 
                                this.m_Parent.Screen.Rows - 1;
                        }

                        m_bWrapNext = false;

                        break;
                    case 0x05:   // 次のTABポジションへ移動(HT)
                        // Moves right through CUF by the distance to the next multiple of 8, so
                        // wrapping and window growth follow CUF's rules. At column 13, 13 / 8 = 1,
                        // giving 16 - 13 = 3 steps; at column 16 the distance is a full 8.
                        int nCurrentTabPosition = this.m_Parent.Caret.X / 8;
                        int nForwardSize = ((nCurrentTabPosition + 1) * 8) - 
                            this.m_Parent.Caret.X;
                        this.Execute(0x14, nForwardSize);
                        break;
                    case 0x06:   // 改行(LF)
                    case 0x07:   // 改行/復帰(VT)
                    case 0x18:   // 改行(IND)
                    case 0x1A:   // 改行/復帰(EL)
                        // Only 0x1A also returns the caret to column 0; the other three codes keep
                        // the column.
                        if(uCommand == 0x1A)
                        {
                            this.m_Parent.Caret.X = 0;
                        }

                        // Scrolls only when the region spans more than one row and the caret is on
                        // its bottom row; anywhere else the caret just moves down one row.
                        if(this.m_Parent.ScrollingRegion.Pb - 
                            this.m_Parent.ScrollingRegion.Pt > 0 && 
                            this.m_nMaximum - this.m_Parent.Screen.Rows + 1 + 
                            this.m_Parent.ScrollingRegion.Pb == 
                            this.m_Parent.Caret.Y)
                        {
                            // When the region starts at the top of the screen, the store grows. A
                            // line is inserted after the caret only if the region stops above the
                            // last screen row and the caret's line exists. The caret then moves
                            // down, and the check below moves the window, leaving the scrolled-off
                            // line in the store above it. With a 24-row full-screen region,
                            // m_nMaximum 23 and caret row 23, the caret goes to row 24 and
                            // m_nMaximum to 24.
                            if(this.m_Parent.ScrollingRegion.Pt == 0)
                            {
                                if(this.m_Parent.ScrollingRegion.Pb + 1 < 
                                    this.m_Parent.Screen.Rows && 
                                    this.m_Parent.DataStore[this.m_Parent.Caret.Y] != null)
                                {
                                    this.m_Parent.DataStore.InsertLine(
                                        this.m_Parent.Caret.Y + 1);
                                }
                                this.m_Parent.Caret.Y += 1;
                            }
                            else
                            {
                                // With a region that starts below the screen top, the rows inside
                                // it shift up one within the store, the region's top line is
                                // overwritten, and a new empty CLine fills its bottom row. The
                                // caret and the window stay where they are.
                                for(i = this.m_nMaximum - 
                                    this.m_Parent.Screen.Rows + 1 + 
                                    this.m_Parent.ScrollingRegion.Pt; 
                                    this.m_nMaximum - 
                                    this.m_Parent.Screen.Rows + 1 + 
                                    this.m_Parent.ScrollingRegion.Pb > i; i++)
                                {
                                    this.m_Parent.DataStore[i] = 
                                        this.m_Parent.DataStore[i + 1];
                                }
                                this.m_Parent.DataStore[
                                    (m_nMaximum - this.m_Parent.Screen.Rows + 1 + 
                                    this.m_Parent.ScrollingRegion.Pb)] = new CLine();
                            }
                        }
                        else
                        {
                            this.m_Parent.Caret.Y += 1;
                        }

                        // Grows the window when the caret ends up below the region's bottom row,
                        // using the same arithmetic as AddChar, and then makes sure the caret's
                        // line exists.
                        if(this.m_nMaximum - this.m_Parent.Screen.Rows + 1 + 
                            this.m_Parent.ScrollingRegion.Pb < 
                            this.m_Parent.Caret.Y)
                        {
                            m_nMaximum = this.m_Parent.Caret.Y - 
                                this.m_Parent.ScrollingRegion.Pb + 
                                this.m_Parent.Screen.Rows - 1;
                        }

                        while(this.m_Parent.DataStore[this.m_Parent.Caret.Y] == null)
                        {
                            this.m_Parent.DataStore.AddLine();
                        }

                        m_bWrapNext = false;

                        break;
                    case 0x08:   // 設定をリセット(FF)
                        // Form feed is carried out as a cursor move to row 0, column 0 (the row is
                        // clamped into the scrolling region). Command 0x24 with parameter 0
                        // follows, clearing from the caret to the window bottom.
                        this.Execute(0x16, 0, 0);
                        this.Execute(0x24, 0);
                        break;
                    case 0x09:   // 行の先頭へ移動(CR)
                        // Carriage return only resets the column and any pending wrap; the row
                        // stays the same.
                        this.m_Parent.Caret.X = 0;
                        m_bWrapNext = false;
                        break;
                    case 0x12:   // カーソルを上へ移動(CUU)
                        // Each step moves up one row. A caret that would pass above the first
                        // visible row is placed on it, and a caret below the region's bottom row
                        // is placed on that bottom row. Pt is not a limit, and nothing scrolls.
                        for(i = 0; i < lstParam[0]; i++)
                        {
                            if(this.m_Parent.Caret.Y - 1 < 
                                this.m_nMaximum - 
                                this.m_Parent.Screen.Rows + 1)
                            {
                                this.m_Parent.Caret.Y = this.m_nMaximum - 
                                    this.m_Parent.Screen.Rows + 1;
                            }
                            else if(this.m_Parent.Caret.Y - 1 > 
                                this.m_nMaximum - this.m_Parent.Screen.Rows +
                                1 + this.m_Parent.ScrollingRegion.Pb)
                            {
                                this.m_Parent.Caret.Y = this.m_nMaximum - 
                                    this.m_Parent.Screen.Rows + 1 + 
                                    this.m_Parent.ScrollingRegion.Pb;
                            }
                            else
                            {
                                this.m_Parent.Caret.Y -= 1;
                            }
                        }
                        break;
                    case 0x13:   // カーソルを下へ移動(CUD)
                        // Each step moves down one row and stops at the region's bottom row
                        // without scrolling; a caret above the first visible row is brought onto
                        // it first. With 24 rows, Pb 23, m_nMaximum 23, caret row 21 and a count
                        // of 5, the caret ends on row 23.
                        for(i = 0; i < lstParam[0]; i++)
                        {
                            if(this.m_Parent.Caret.Y + 1 < 
                                this.m_nMaximum - 
                                this.m_Parent.Screen.Rows + 1)
                            {
                                this.m_Parent.Caret.Y = this.m_nMaximum - 
                                    this.m_Parent.Screen.Rows + 1;
                            }
                            else if(this.m_Parent.Caret.Y + 1 > 
                                this.m_nMaximum - this.m_Parent.Screen.Rows +
                                1 + this.m_Parent.ScrollingRegion.Pb)
                            {
                                this.m_Parent.Caret.Y = this.m_nMaximum - 
                                    this.m_Parent.Screen.Rows + 1 + 
                                    this.m_Parent.ScrollingRegion.Pb;
                            }
                            else
                            {
                                this.m_Parent.Caret.Y += 1;
                            }
                        }
                        break;
                    case 0x14:   // カーソルを右へ移動(CUF)
                        for(i = 0; i < lstParam[0]; i++)
                        {
                            // Each step does one of three things: it carries out a pending wrap,
                            // sets a wrap when already on the last column, or moves right one
                            // column. With 80 columns, column 78 and a count of 3, the caret goes
                            // to column 79, then a wrap is set, then the caret moves to column 0
                            // of the next row.
                            if(this.m_bWrapNext)
                            {
                                this.m_Parent.Caret.Y += 1;
                                this.m_Parent.Caret.X = 0;
                                this.m_bWrapNext = false;
                            }
                            else if(this.m_Parent.Caret.X >= this.m_Parent.Screen.Cols - 1)
                            {
                                this.m_bWrapNext = true;
                            }
                            else
                            {
                                this.m_Parent.Caret.X += 1;
                                this.m_bWrapNext = false;
                            }

                            // After every step, the window is moved down if the caret has passed
                            // the region's bottom row, using the same arithmetic as AddChar.
                            if(this.m_Parent.Caret.Y > 
                                this.m_nMaximum - this.m_Parent.Screen.Rows +
                                1 + this.m_Parent.ScrollingRegion.Pb)
                            {
                                this.m_nMaximum = 
                                    this.m_Parent.Caret.Y - 
                                    this.m_Parent.ScrollingRegion.Pb + 
                                    this.m_Parent.Screen.Rows - 1;
                            }
                        }

                        // Creates the caret's line only after all steps, since a carried-out wrap
                        // can land on a row that does not exist yet.
                        while(this.m_Parent.DataStore[this.m_Parent.Caret.Y] == null)
                        {
                            this.m_Parent.DataStore.AddLine();
                        }
                        break;
                    case 0x15:   // カーソルを左へ移動(CUB)
                        for(i = 0; i < lstParam[0]; i++)
                        {
                            // Each step moves left one column. From column 0 it goes to the last
                            // column of the previous row and sets a wrap, so the next printed
                            // character lands at column 0 of the row the caret came from. At row
                            // 0, column 0 it stays.
                            if(this.m_Parent.Caret.X > 0)
                            {
                                this.m_Parent.Caret.X -= 1;
                                this.m_bWrapNext = false;
                            }
                            else if(this.m_Parent.Caret.Y > 0)
                            {
                                this.m_Parent.Caret.Y -= 1;
                                this.m_Parent.Caret.X = this.m_Parent.Screen.Cols - 1;
                                this.m_bWrapNext = true;
                            }
                            else
                            {
                                this.m_Parent.Caret.Y = 0;
                                this.m_Parent.Caret.X = 0;
                                this.m_bWrapNext = false;
                            }
                        }

                        // Pulls the window back exactly as backspace does when the caret has left
                        // the top of the window.
                        if(this.m_Parent.Caret.Y < 
                            this.m_nMaximum - this.m_Parent.Screen.Rows + 1)
                        {
                            while(this.m_Parent.DataStore[this.m_Parent.Caret.Y + 
                                m_Parent.ScrollingRegion.Pb + 1] != null)
                            {
                                this.m_Parent.DataStore.DeleteLine(
                                    this.m_Parent.Caret.Y + 
                                    m_Parent.ScrollingRegion.Pb + 1);
                            }
                            this.m_nMaximum = this.m_Parent.Caret.Y + 
                                this.m_Parent.Screen.Rows - 1;
                        }

                        break;
                    case 0x16:   // カーソルを移動(CUP)
                    case 0x17:   // カーソルを移動(HVP)
                        // Parameters are row, then column, used as given, so 0 is the first row.
                        // With fewer than two parameters both default to 0.
                        if(lstParam.Length < 2)
                        {
                            nOffset = 0;
                            nLength = 0;
                        }
                        else
                        {
                            nOffset = lstParam[1];
                            nLength = lstParam[0];
                        }
                        
                        // Clamps the column to the screen width and the row to the scrolling
                        // region.
                        if(nOffset < 0)
                        {
                            nOffset = 0;
                        }
                        else if(nOffset >= this.m_Parent.Screen.Cols)
                        {
                            nOffset = this.m_Parent.Screen.Cols - 1;
                        }

                        if(nLength < this.m_Parent.ScrollingRegion.Pt)
                        {
                            nLength = this.m_Parent.ScrollingRegion.Pt;
                        }
                        else if(nLength > this.m_Parent.ScrollingRegion.Pb)
                        {
                            nLength = this.m_Parent.ScrollingRegion.Pb;
                        }

                        // Counts the row from the first visible row, which also becomes m_nHome.
                        // With 24 rows, m_nMaximum 30 and parameters 5 and 10, home becomes 7 and
                        // the caret goes to row 12, column 10.
                        this.m_nHome = this.m_nMaximum - 
                            this.m_Parent.Screen.Rows + 1;
                        this.m_Parent.Caret.X = nOffset;
                        this.m_Parent.Caret.Y = this.m_nHome + nLength;
                        m_bWrapNext = false;
                        break;
                    case 0x19:   // カーソルを上へ１行移動(RI)
                        // Reverse index scrolls only when the region spans more than one row and
                        // the caret is on its top row. In that case the region's bottom row is
                        // created if missing, the rows inside the region shift down one (dropping
                        // the bottom line), and a new empty CLine becomes the top row. Otherwise
                        // the caret moves up one row, stopping at row 0.
                        if(this.m_Parent.ScrollingRegion.Pb - this.m_Parent.ScrollingRegion.Pt > 0 && 
                            this.m_nMaximum - this.m_Parent.Screen.Rows + 1 + 
                            this.m_Parent.ScrollingRegion.Pt == 
                            this.m_Parent.Caret.Y)
                        {
                            while(this.m_Parent.DataStore[this.m_nMaximum - 
                                this.m_Parent.Screen.Rows + 1 + 
                                this.m_Parent.ScrollingRegion.Pb] == null)
                            {
                                this.m_Parent.DataStore.AddLine();
                            }
                            for(i = this.m_nMaximum - this.m_Parent.Screen.Rows + 
                                1 + this.m_Parent.ScrollingRegion.Pb; 
                                this.m_nMaximum - this.m_Parent.Screen.Rows + 
                                1 + this.m_Parent.ScrollingRegion.Pt < i; i--)
                            {
                                m_Parent.DataStore[i] = m_Parent.DataStore[i - 1];
                            }
                            m_Parent.DataStore[this.m_nMaximum - 
                                this.m_Parent.Screen.Rows + 1 + 
                                this.m_Parent.ScrollingRegion.Pt] = new CLine();
                        }
                        else if(this.m_Parent.Caret.Y > 0)
                        {
                            this.m_Parent.Caret.Y -= 1;
                        }

                        // Pulls the window back, as backspace does, if the caret is now above the
                        // first visible row.
                        if(this.m_Parent.Caret.Y < 
                            this.m_nMaximum - this.m_Parent.Screen.Rows + 1)
                        {
                            while(this.m_Parent.DataStore[this.m_Parent.Caret.Y + 
                                m_Parent.ScrollingRegion.Pb + 1] != null)
                            {
                                this.m_Parent.DataStore.DeleteLine(
                                    this.m_Parent.Caret.Y + 
                                    m_Parent.ScrollingRegion.Pb + 1);
                            }
                            this.m_nMaximum = this.m_Parent.Caret.Y + 
                                this.m_Parent.Screen.Rows - 1;
                        }

                        m_bWrapNext = false;

                        break;
                    case 0x1B:   // カーソルを保存(SC)
                        // Saving and restoring the position are left entirely to the caret object.
                        this.m_Parent.Caret.SaveCaret();
                        break;
                    case 0x1C:   // カーソルを復元(RC)
                        this.m_Parent.Caret.RestoreCaret();
                        break;
                    case 0x23:   // 画面消去(ED)
                        // Works on the caret's row only. Parameter 2 covers the whole row, 1 the
                        // part up to the caret column, and any other value the part from the caret
                        // column on. The three calls differ only in which DeleteCharRange bounds
                        // get the caret column and which get -1.
                        if(lstParam[0] == 2)
                        {
                            this.m_Parent.DataStore.DeleteCharRange(
                                this.m_Parent.Caret.Y, -1, -1);
                        }
                        else if(lstParam[0] == 1)
                        {
                            this.m_Parent.DataStore.DeleteCharRange(
                                this.m_Parent.Caret.Y, -1, this.m_Parent.Caret.X);
                        }
                        else
                        {
                            this.m_Parent.DataStore.DeleteCharRange(
                                this.m_Parent.Caret.Y, this.m_Parent.Caret.X, -1);
                        }
                        m_bWrapNext = false;
                        break;
                    case 0x24:   // 行消去(EL)
                        if(lstParam[0] == 2)
                        {
                            // Parameter 2 clears every visible row, from the window bottom up to
                            // the first visible row, skipping missing lines.
                            for(i = this.m_nMaximum; i >= 
                                this.m_nMaximum - 
                                this.m_Parent.Screen.Rows + 1; i--)
                            {
                                if(this.m_Parent.DataStore[i] != null)
                                {
                                    this.m_Parent.DataStore[i].Clear();
                                }
                            }
                        }
                        else if(lstParam[0] == 1)
                        {
                            // Parameter 1 clears from the first visible row down to the caret row,
                            // stopping early at the end of the store. On the caret row, only the
                            // part up to the caret column is removed.
                            for(i = this.m_nMaximum - 
                                this.m_Parent.Screen.Rows + 1; i <= 
                                this.m_Parent.Caret.Y; i++)
                            {
                                if(i >= this.m_Parent.DataStore.Count)
                                {
                                    break;
                                }
                                if(i == this.m_Parent.Caret.Y)
                                {
                                    this.m_Parent.DataStore.DeleteCharRange(
                                        i, -1, this.m_Parent.Caret.X);
                                }
                                else
                                {
                                    this.m_Parent.DataStore[i].Clear();
                                }
                            }
                        }
                        else
                        {
                            // Any other parameter clears from the window bottom up to the caret
                            // row. On the caret row only the part from the caret column on is
                            // removed, and missing lines are skipped.
                            for(i = this.m_nMaximum; i >= 
                                this.m_Parent.Caret.Y; i--)
                            {
                                if(i == this.m_Parent.Caret.Y)
                                {
                                    this.m_Parent.DataStore.DeleteCharRange(
                                        i, this.m_Parent.Caret.X, -1);
                                }
                                else if(this.m_Parent.DataStore[i] != null)
                                {
                                    this.m_Parent.DataStore[i].Clear();
                                }
                            }
                        }
                        m_bWrapNext = false;
                        break;
                    case 0x28:   // スクロール開始・終了行設定(DECCSTBM)
                        // The region values are set elsewhere; this only validates them. Pt is
                        // raised to 0 and Pb lowered to Rows - 1, and a region of one row or an
                        // inverted one falls back to the full screen. With 24 rows, Pt 5 and Pb 5
                        // become 0 and 23.
                        if(this.m_Parent.ScrollingRegion.Pt < 0)
                        {
                            this.m_Parent.ScrollingRegion.Pt = 0;
                        }
                        if(this.m_Parent.ScrollingRegion.Pb > 
                            this.m_Parent.Screen.Rows - 1)
                        {
                            this.m_Parent.ScrollingRegion.Pb = 
                                this.m_Parent.Screen.Rows - 1;
                        }
                        if(this.m_Parent.ScrollingRegion.Pb - 
                            this.m_Parent.ScrollingRegion.Pt <= 0)
                        {
                            this.m_Parent.ScrollingRegion.Pt = 0;
                            this.m_Parent.ScrollingRegion.Pb = 
                                this.m_Parent.Screen.Rows - 1;
                        }
                        break;
                    case 0x35:   // カーソルの表示・非表示(DECTCEM)
                        // Caret visibility follows mode flag 0x1000 as read from the console's
                        // mode set.
                        this.m_Parent.Caret.Show = this.m_Parent.Mode.IsMode(0x1000);
                        break;
                    case 0x36:   // マウスカーソルのデータ出力(DECELR)
                        // Parameters 5 and 6 each select a reply that Parser.Encode builds and the
                        // Ssh connection sends. Any other value, or a null result from the
                        // encoder, sends nothing.
                        if(lstParam.Length > 0)
                        {
                            byte[] buffer2 = null;
                            if(lstParam[0] == 5)
                            {
                                buffer2 = this.m_Parent.Parser.Encode(0x3EA);
                            }
                            else if(lstParam[0] == 6)
                            {
                                buffer2 = this.m_Parent.Parser.Encode(0x3E9);
                            }
                            if(buffer2 != null)
                            {
                                this.m_Parent.Ssh.Send(buffer2);
                            }
                        }
                        break;
                    case 0x37:   // マウスカーソルのアクティベート(DECELR)
                        // Any parameter sends the same encoded reply; with no parameters, nothing
                        // is sent.
                        if(lstParam.Length > 0)
                        {
                            byte[] buffer3 = this.m_Parent.Parser.Encode(0x3EC);
                            if(buffer3 != null)
                            {
                                this.m_Parent.Ssh.Send(buffer3);
                            }
                        }
                        break;
                    case 0x1D:   // カーソルの挿入(IL)
                        // For each line inserted at the caret row, the line just past the window
                        // bottom is deleted if one exists, so the store does not grow below the
                        // window.
                        for(i = 0; i < lstParam[0]; i++)
                        {
                            if(this.m_Parent.DataStore.InsertLine(
                                this.m_Parent.Caret.Y) && 
                                this.m_Parent.DataStore[m_nMaximum + 1] != null)
                            {
                                this.m_Parent.DataStore.DeleteLine(m_nMaximum + 1);
                            }
                        }
                        m_bWrapNext = false;
                        break;
                    case 0x1E:   // カーソルの削除(DL)
                        for(i = 0; i < lstParam[0]; i++)
                        {
                            // Each successful deletion at the caret row is made up for at the
                            // window bottom: a line is inserted at m_nMaximum when one exists
                            // there, or appended when it does not.
                            if(this.m_Parent.DataStore.DeleteLine(
                                this.m_Parent.Caret.Y))
                            {
                                if(this.m_Parent.DataStore[this.m_nMaximum] != null)
                                {
                                    this.m_Parent.DataStore.InsertLine(this.m_nMaximum);
                                }
                                else
                                {
                                    this.m_Parent.DataStore.AddLine();
                                }
                            }
                        }
                        m_bWrapNext = false;
                        break;
                    case 0x1F:   // カーソルの削除(DCH)
                        for(i = 0; i < lstParam[0]; i++)
                        {
                            // Each step deletes the character at the caret column only if one is
                            // there; the caret does not move.
                            if(this.m_Parent.DataStore[this.m_Parent.Caret.Y, this.m_Parent.Caret.X] != null)
                            {
                                this.m_Parent.DataStore.DeleteChar(
                                    this.m_Parent.Caret.Y, 
                                    this.m_Parent.Caret.X);
                            }
                        }
                        m_bWrapNext = false;
                        break;
                    case 0x20:  // マージン設定解除(DECCRMST)
                        // This command only cancels a pending wrap.
                        m_bWrapNext = false;
                        break;
                    case 0x01:   // 文字属性(SGR)
                    case 0x02:  // 動作モード(SM/RM)
                    // Attribute and mode codes, and any unknown code, change nothing here.
                    default:
                        {
                            break;
                        }
                }
            }
            catch(Exception e)
            {
                // A failure partway through a command leaves in place the changes already made.
                System.Console.WriteLine(e.StackTrace);
            }
        }
    }
}
