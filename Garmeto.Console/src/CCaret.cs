namespace Garmeto.Console
{
	using System;

	internal class CCaret : CBaseObject
	{
		private int			m_nX;					// caret position X
		private int			m_nY;					// caret position Y
		private int			m_nSaveX;				// saving area for caret position X
		private int			m_nSaveY;				// saving area for caret Positon Y
		private bool		m_bFill;				// fill flag

		private ECaretType	m_eType;				// caret type
		private bool		m_bShow;				// show flag

		internal int X {
			get {return m_nX;} set {m_nX = value;}
		}
		internal int Y {
			get {return m_nY;} set {m_nY = value;}
		}
		internal ECaretType Type {
			get {return m_eType;} set {m_eType = value;}
		}
		internal bool Show {
			get {return m_bShow;} set {m_bShow = value;}
		}
		internal bool Fill {
			get {return m_bFill;} set {m_bFill = value;}
		}

		internal CCaret(CConsole Parent) : base(Parent)
		{
		}
		internal override bool Init()
		{
			m_nX = 0;
			m_nY = 0;
			m_nSaveX = 0;
			m_nSaveY = 0;
			m_bFill = false;

			m_eType = m_Parent.Config.CaretType;	// default type
			m_bShow = m_Parent.Config.ShowCaret;	// default show flag

			return true;	// always completion
		}
		internal void SaveCaret()
		{
			m_nSaveX = m_nX;
			m_nSaveY = m_nY;
		}
		internal void RestoreCaret()
		{
			// X is clamped to the visible columns, since the screen width may have shrunk since
			// SaveCaret.
			if (m_nSaveX < 0) {
				m_nSaveX = 0;
			} else if (m_nSaveX > m_Parent.Screen.Cols - 1) {
				m_nSaveX = m_Parent.Screen.Cols - 1;
			}
			m_nX = m_nSaveX;
			// Y is an absolute line number kept within the last Rows lines of the scroll range.
			// With Maximum 99 and 25 rows, the range is 75 to 99.
			if (m_nSaveY < m_Parent.ScrollBar.Maximum - m_Parent.Screen.Rows + 1) {
				m_nSaveY = m_Parent.ScrollBar.Maximum - m_Parent.Screen.Rows + 1;
			} else if (m_nSaveY > m_Parent.ScrollBar.Maximum) {
				m_nSaveY = m_Parent.ScrollBar.Maximum;
			}
			m_nY = m_nSaveY;
		}
	} // CCaret
}
