/*
 * Tracks a mouse selection as a start cell and an end cell (X is the column, Y is the row, -1
 * means unset). It orders the two ends by a row-major linear index, Y*m_nBorder+X. Direction
 * compares those indices. PtInCell and CopyBlock use Direction to put the ends in order, then
 * either test one cell or gather the selected bytes from the parent's DataStore. SMOD_NORMAL
 * selects text flowing across lines; any other mode selects a rectangle. Init resets the cells and
 * reads the mode from the config, and Apply and Clear copy that mode into the current mode the
 * tests actually use.
 */
using System;
using System.Drawing;
using System.Collections;

namespace Garmeto.Console
{
	internal class CCellBlock : CBaseObject
	{
		// Mouse click's cell.
		private Point			m_ptStart;
		// Mouse up's cell.
		private Point			m_ptEnd;
		// Big number, make sure: nBorder > console width
		private int				m_nBorder;	

		// Selection Range Mode
		private ESelectionMode	m_eSelectionMode;
		/// <summary>
		/// PtInCell and CopyBlock read this mode. Only Apply and Clear set it from
		/// m_eSelectionMode, so a new SelectionMode takes effect only after one of those calls.
		/// </summary>
		private ESelectionMode	m_eCurrentSelectionMode;

		#region Property

		internal Point StartCell
		{
			set
			{
				m_ptStart = value;
			}
			get
			{
				return m_ptStart;
			}
		}

		internal Point EndCell
		{
			set
			{
				m_ptEnd = value;
			}
			get
			{
				return m_ptEnd;
			}
		}

		internal ESelectionMode SelectionMode
		{
			set
			{
				m_eSelectionMode = value;
			}
			get
			{
				return m_eSelectionMode;
			}
		}
	
		internal ESelectionMode CurrentSelectionMode
		{
			set
			{
				m_eCurrentSelectionMode = value;
			}
			get
			{
				return m_eCurrentSelectionMode;
			}
		}

		#endregion

		internal CCellBlock(CConsole Parent)	: base(Parent)
		{
			// The linear index only orders cells correctly while this exceeds the column count.
			// With 1000, row 1 column 5 maps to 1005 and row 2 column 0 maps to 2000.
			m_nBorder = 1000;
		}

		internal override bool Init()
		{
			m_ptStart.X = -1;
			m_ptStart.Y = -1;
			m_ptEnd.X = -1;
			m_ptEnd.Y = -1;
			m_eSelectionMode = m_Parent.Config.SectionMode;

			return true;
		}

		internal override bool Apply()
		{
			m_eCurrentSelectionMode = m_eSelectionMode;
			return true;
		}

		internal void Clear()
		{
			m_ptStart.X = -1;
			m_ptStart.Y = -1;
			m_ptEnd.X = -1;
			m_ptEnd.Y = -1;

			m_eCurrentSelectionMode = m_eSelectionMode;
		}

		internal void SetStartCell(int nRow, int nCol)
		{
			// The arguments come as row then column, but they are stored as X = column and Y =
			// row.
			m_ptStart.X = nCol;
			m_ptStart.Y = nRow;
		}

		internal void SetEndCell(int nRow, int nCol)
		{
			m_ptEnd.X = nCol;
			m_ptEnd.Y = nRow;
		}

		internal ECellBlockDirection Direction(Point ptStart, Point ptEnd)
		{
			if (ptStart.X == -1 || ptStart.Y == -1 || ptEnd.X == -1 || ptEnd.Y == -1)
			{
				return ECellBlockDirection.UNKNOW;
			}
			// A column past the screen width or past the multiplier would break the linear
			// ordering, so it counts as no selection.
			if (ptStart.X >= m_Parent.Screen.Cols || ptEnd.X >= m_Parent.Screen.Cols || ptStart.X >= m_nBorder || ptEnd.X >= m_nBorder)
			{
				return ECellBlockDirection.UNKNOW;
			}
			// We use the function to change from 2-dimensional to 1-dimensional
			if (ptStart.Y * m_nBorder + ptStart.X> ptEnd.Y * m_nBorder + ptEnd.X)
			{
				// Example: a start at row 2, column 5 gives 2005 and an end at row 1, column 10
				// gives 1010. The start is larger, so the result is DOWN.
				return ECellBlockDirection.DOWN;
			}
			if (ptStart.Y * m_nBorder + ptStart.X < ptEnd.Y * m_nBorder + ptEnd.X)
			{
				return ECellBlockDirection.UP;
			}
			return ECellBlockDirection.SAME;
		}

		internal bool PtInCell(int nRow, int nCol)
		{
			ECellBlockDirection eDirection = Direction(m_ptStart, m_ptEnd);
			if (eDirection == ECellBlockDirection.UNKNOW)
			{
				return false;
			}

			if (m_eCurrentSelectionMode == ESelectionMode.SMOD_NORMAL)
			{
				int nStart, nEnd;

				if (eDirection == ECellBlockDirection.DOWN)
				{
					// The indices are swapped so that nStart is the smaller one.
					nStart	= m_ptEnd.Y*m_nBorder + m_ptEnd.X;
					nEnd	= m_ptStart.Y*m_nBorder + m_ptStart.X;
				}
				else
				{
					nStart	= m_ptStart.Y*m_nBorder + m_ptStart.X;
					nEnd	= m_ptEnd.Y*m_nBorder + m_ptEnd.X;
				}

				// The range check is inclusive, so the cells under both the start and the end are
				// selected.
				int nTemp = nRow*m_nBorder + nCol;
				if (nStart <= nTemp && nEnd >= nTemp)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			else
			{
				Point ptStart, ptEnd;

				if (eDirection == ECellBlockDirection.DOWN)
				{
					ptStart	= m_ptEnd;
					ptEnd	= m_ptStart;
				}
				else
				{
					ptStart	= m_ptStart;
					ptEnd	= m_ptEnd;
				}

				// Rows are already ordered, but the columns may still be reversed. For a drag from
				// row 1, column 9 to row 4, column 2, this swap gives columns 2 to 9.
				if (ptStart.X > ptEnd.X)
				{
					int nTemp = ptStart.X;
					ptStart.X = ptEnd.X;
					ptEnd.X = nTemp;
				}

				if (ptStart.Y <= nRow && ptEnd.Y >= nRow
					&& ptStart.X <= nCol && ptEnd.X >= nCol)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Returns the selected cells as bytes. It returns null when Direction is UNKNOW or when
		/// nothing was collected.
		/// </summary>
		internal byte[] CopyBlock()
		{
			byte[] result = null;
			ArrayList arr = new ArrayList();

			ECellBlockDirection eDirection = Direction(m_ptStart, m_ptEnd);
			if (eDirection == ECellBlockDirection.UNKNOW)
			{
				return result;
			}
			if (m_eCurrentSelectionMode == ESelectionMode.SMOD_NORMAL)
			{
				Point ptStart, ptEnd;

				if (eDirection == ECellBlockDirection.DOWN)
				{
					ptStart	= m_ptEnd;
					ptEnd	= m_ptStart;
				}
				else
				{
					ptStart	= m_ptStart;
					ptEnd	= m_ptEnd;
				}

				for (int i=ptStart.Y; i<=ptEnd.Y; i++)
				{
					// empty row
					if (null == m_Parent.DataStore[i])
					{
						// A missing row ends the copy, and later rows are not visited.
						break;
					}

					int nStartColumn, nEndColumn;
					// Column span per row: a single-row selection uses the start to end columns.
					// The first row runs from the start column to its last cell, the last row runs
					// from column 0 to the end column, and middle rows are copied whole.
					if (ptStart.Y == ptEnd.Y)
					{
						// Just at a line
						nStartColumn	= ptStart.X;
						nEndColumn		= ptEnd.X;
					}
					else if (i == ptStart.Y)
					{
						nStartColumn	= ptStart.X;
						nEndColumn		= m_Parent.DataStore[i].Count-1;
					}
					else if (i == ptEnd.Y)
					{
						nStartColumn	= 0;
						nEndColumn		= ptEnd.X;
					}
					else
					{
						nStartColumn	= 0;
						nEndColumn		= m_Parent.DataStore[i].Count-1;
					}

					for (int j=nStartColumn; j<=nEndColumn; j++)
					{
						if (null == m_Parent.DataStore[i, j])
						{
							// Copying of this row stops at the first missing cell.
							break;
						}
						// Each cell's Text is cast to one byte.
						arr.Add((byte)m_Parent.DataStore[i, j].Text);
					}

					// CR LF is added only between rows and only when the row is marked NewLine, so
					// a row without that mark joins the next one with no break.
					if (i < ptEnd.Y && m_Parent.DataStore[i].NewLine)
					{
						arr.Add((byte)CControl.CR);
						arr.Add((byte)CControl.LF);
					}
				}
				if (arr.Count > 0)
				{
					// The ArrayList holds boxed bytes, so they are unboxed one at a time into the
					// result array.
					result = new byte[arr.Count];
					for (int i=0; i<arr.Count; i++)
					{
						result[i] = (byte)arr[i];
					}
				}
			}
			else
			{
				Point ptStart, ptEnd;

				if (eDirection == ECellBlockDirection.DOWN)
				{
					ptStart	= m_ptEnd;
					ptEnd	= m_ptStart;
				}
				else
				{
					ptStart	= m_ptStart;
					ptEnd	= m_ptEnd;
				}

				if (ptStart.X > ptEnd.X)
				{
					int nTemp = ptStart.X;
					ptStart.X = ptEnd.X;
					ptEnd.X = nTemp;
				}

				for (int i=ptStart.Y; i<=ptEnd.Y; i++)
				{
					// empty row
					if (null == m_Parent.DataStore[i])
					{
						break;
					}

					for (int j=ptStart.X; j<=ptEnd.X; j++)
					{
						if (null == m_Parent.DataStore[i, j])
						{
							break;
						}
						arr.Add((byte)m_Parent.DataStore[i, j].Text);
					}

					// Rectangle mode puts CR LF after every row except the last, whatever the
					// row's NewLine flag is.
					if (i != ptEnd.Y)
					{
						arr.Add((byte)CControl.CR);
						arr.Add((byte)CControl.LF);
					}
				}
				if (arr.Count > 0)
				{
					result = new byte[arr.Count];
					for (int i=0; i<arr.Count; i++)
					{
						result[i] = (byte)arr[i];
					}
				}
			}
			arr = null;
			
			return result;
		}
	}
}
