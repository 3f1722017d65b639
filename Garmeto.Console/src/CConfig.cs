/*
 * Holds the terminal settings: connection, scrollback, screen size and its limits, font, caret,
 * bell and selection mode. Setters clamp out-of-range values instead of rejecting them. The
 * constructor sets nothing, so Init must run first to fill in the defaults. Some clamps read other
 * fields, so assignment order matters. Rows and Cols clamp against the current minimum and
 * maximum, SaveLines against the current Rows, and the minimum and maximum against each other. No
 * setter re-clamps fields that depend on it later.
 */
using System;
using System.Drawing;

namespace Garmeto.Console
{
	public class CConfig
	{
		// Connect
		private string			m_strTermName;
		private string			m_strHostName;
		private int				m_nPort;
		private EProtocol		m_eProtocol;
		private int				m_nRetry;
		private int				m_nTimeOut;

		// Terminal
		private int				m_nSaveLines;

		// Size
		private int				m_nRows;
		private int				m_nCols;
		private int				m_nMaxRows;
		private int				m_nMaxCols;
		private int				m_nMinRows;
		private int				m_nMinCols;
		private bool			m_bSendResize;

		// Font
		private string			m_strFontName;
		private int				m_nFontSize;
		private FontStyle		m_eFontStyle;
		private Color			m_clrForeFont;
		private Color			m_clrBackFont;
		private int				m_nFontWidth;
		private int				m_nFontHeight;
		private int				m_nExtFontWidth;
		private int				m_nExtFontHeight;
		private int				m_nHorMargin;
		private int				m_nVerMargin;

		// Caret
		private ECaretType		m_eCaretType;
		private bool			m_bShowCaret;
		private Color			m_clrForeCaret;
		private Color			m_clrBackCaret;

		// Bell
		private bool			m_bBell;

		// Selection
		private ESelectionMode	m_eSelectionMode;

		#region Property

		public string TermName
		{
			set
			{
				m_strTermName = value;
			}
			get
			{
				return m_strTermName;
			}
		}

		internal string HostName
		{
			set
			{
				m_strHostName = value;
			}
			get
			{
				return m_strHostName;
			}
		}

		internal int Port
		{
			set
			{
				// A negative port is stored as 0; there is no upper bound.
				if (value < 0)
				{
					m_nPort = 0;
				}
				else
				{
					m_nPort = value;
				}
			}
			get
			{
				return m_nPort;
			}
		}

		internal EProtocol Protocol
		{
			set
			{
				m_eProtocol = value;
			}
			get
			{
				return m_eProtocol;
			}
		}

		public int Retry
		{
			set
			{
				// A negative count is stored as 0.
				if (value < 0)
				{
					m_nRetry = 0;
				}
				else
				{
					m_nRetry = value;
				}
			}
			get
			{
				return m_nRetry;
			}
		}

		public int TimeOut
		{
			set
			{
				if (value < 0)
				{
					m_nTimeOut = 0;
				}
				else
				{
					m_nTimeOut = value;
				}
			}
			get
			{
				return m_nTimeOut;
			}
		}

		public int SaveLines
		{
			set
			{
				// Scrollback is never smaller than the screen. With Rows at 24, setting 10 stores
				// 24, and setting 20000 stores 9999. Changing Rows later does not recheck this
				// value.
				if (value < m_nRows)
				{
					m_nSaveLines = m_nRows;
				}
				else if (value > 9999)
				{
					m_nSaveLines = 9999;
				}
				else
				{
					m_nSaveLines = value;
				}
			}
			get
			{
				return m_nSaveLines;
			}
		}

		public int Rows
		{
			set
			{
				// With the defaults of 1 and 255, setting 0 stores 1 and setting 300 stores 255.
				if (value < m_nMinRows)
				{
					m_nRows = m_nMinRows;
				}
				else if (value > m_nMaxRows)
				{
					m_nRows = m_nMaxRows;
				}
				else
				{
					m_nRows = value;
				}
			}
			get
			{
				return m_nRows;
			}
		}

		public int Cols
		{
			set
			{
				// The minimum and maximum are read at the moment of setting, so setting Cols
				// before MinCols or MaxCols can clamp against stale limits.
				if (value < m_nMinCols)
				{
					m_nCols = m_nMinCols;
				}
				else if (value > m_nMaxCols)
				{
					m_nCols = m_nMaxCols;
				}
				else
				{
					m_nCols = value;
				}
			}
			get
			{
				return m_nCols;
			}
		}

		public int MaxRows
		{
			get
			{
				return m_nMaxRows;
			}
			set
			{
				// The lower bound is the current MinRows and the upper bound is 255. If Rows is
				// already larger than the new maximum, it is left as it is.
				if (value < m_nMinRows)
				{
					m_nMaxRows = m_nMinRows;
				}
				else if (value > 255)
				{
					m_nMaxRows = 255;
				}
				else
				{
					m_nMaxRows = value;
				}
			}
		}

		public int MaxCols
		{
			get
			{
				return m_nMaxCols;
			}
			set
			{
				// Same rule as MaxRows, using MinCols and the same 255 ceiling.
				if (value < m_nMinCols)
				{
					m_nMaxCols = m_nMinCols;
				}
				else if (value > 255)
				{
					m_nMaxCols = 255;
				}
				else
				{
					m_nMaxCols = value;
				}
			}
		}

		public int MinRows
		{
			get
			{
				return  m_nMinRows;
			}
			set
			{
				// The floor is 1 and the ceiling is the current MaxRows, so a minimum above the
				// maximum is pulled down to it.
				if (value < 1)
				{
					m_nMinRows = 1;
				}
				else if (value > m_nMaxRows)
				{
					m_nMinRows = m_nMaxRows;
				}
				else
				{
					m_nMinRows = value;
				}
			}
        }

		public int MinCols
		{
			get
			{
				return m_nMinCols;
			}
			set
			{
				// The column floor is 11 rather than 1, so setting 5 stores 11.
				if (value < 11)
				{
					m_nMinCols = 11;
				}
				else if (value > m_nMaxCols)
				{
					m_nMinCols = m_nMaxCols;
				}
				else
				{
					m_nMinCols = value;
				}
			}
		}

		public bool SendResize
		{
			set
			{
				m_bSendResize = value;
			}
			get
			{
				return m_bSendResize;
			}
		}

		public string FontName
		{
			set
			{
				m_strFontName = value;
			}
			get
			{
				return m_strFontName;
			}
		}

		public int FontSize
		{
			set
			{
				m_nFontSize = value;
			}
			get
			{
				return m_nFontSize;
			}
		}

		public FontStyle Font_Style
		{
			set
			{
				m_eFontStyle = value;
			}
			get
			{
				return m_eFontStyle;
			}
		}

		public Color FontForeColor
		{
			set
			{
				m_clrForeFont = value;
			}
			get
			{
				return m_clrForeFont;
			}
		}

		public Color FontBackColor
		{
			set
			{
				m_clrBackFont = value;
			}
			get
			{
				return m_clrBackFont;
			}
		}

		internal int FontWidth
		{
			get
			{
				return m_nFontWidth;
			}
			// Unlike the Ext sizes and the margins, this setter does no clamping.
			set
			{
				m_nFontWidth = value;
			}
		}

		internal int FontHeight
		{
			get
			{
				return m_nFontHeight;
			}
			set
			{
				m_nFontHeight = value;
			}
		}

		public int ExtFontWidth
		{
			set
			{
				// ExtFontWidth, ExtFontHeight, HorMargin and VerMargin all store a negative value
				// as 0.
				if (value < 0)
				{
					m_nExtFontWidth = 0;
				}
				else
				{
					m_nExtFontWidth = value;
				}
			}
			get
			{
				return m_nExtFontWidth;
			}
		}

		public int ExtFontHeight
		{
			set
			{
				if (value < 0)
				{
					m_nExtFontHeight = 0;
				}
				else
				{
					m_nExtFontHeight = value;
				}
			}
			get
			{
				return m_nExtFontHeight;
			}
		}

		public int HorMargin
		{
			set
			{
				if (value < 0)
				{
					m_nHorMargin = 0;
				}
				else
				{
					m_nHorMargin = value;
				}
			}
			get
			{
				return m_nHorMargin;
			}
		}

		public int VerMargin
		{
			set
			{
				if (value < 0)
				{
					m_nVerMargin = 0;
				}
				else
				{
					m_nVerMargin = value;
				}
			}
			get
			{
				return m_nVerMargin;
			}
		}

		public ECaretType CaretType
		{
			set
			{
				m_eCaretType = value;
			}
			get
			{
				return m_eCaretType;
			}
		}

		internal bool ShowCaret
		{
			set
			{
				m_bShowCaret = value;
			}
			get
			{
				return m_bShowCaret;
			}
		}

		public Color CaretForeColor
		{
			set
			{
				m_clrForeCaret = value;
			}
			get
			{
				return m_clrForeCaret;
			}
		}

		public Color CaretBackColor
		{
			set
			{
				m_clrBackCaret = value;
			}
			get
			{
				return m_clrBackCaret;
			}
		}

		public bool Bell
		{
			set
			{
				m_bBell = value;
			}
			get
			{
				return m_bBell;
			}
		}

		/// <summary>
		/// CCellBlock.Init reads this as its selection mode.
		/// </summary>
		public ESelectionMode SectionMode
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

		#endregion


		/// <summary>
		/// Fields keep their type defaults (null strings and zeros) until Init is called.
		/// </summary>
		internal CConfig()
		{
		}

		/// <summary>
		/// Init writes the fields directly and bypasses the setters' clamps, so these defaults can
		/// be assigned in any order.
		/// </summary>
		internal void Init()
		{
			// Connect
			m_strTermName	= "Untitled";
			m_strHostName	= "127.0.0.1";
			m_eProtocol		= EProtocol.PROT_TELNET;
			m_nPort			= 23;
			m_nRetry		= 2;
			m_nTimeOut		= 60;

			// Terminal
			m_nSaveLines	= 1000;

			// Size
			m_nRows			= 24;
			m_nCols			= 80;
			// The maximums start at the same 255 ceiling that the MaxRows and MaxCols setters
			// enforce.
			m_nMaxRows		= 255;
			m_nMaxCols		= 255;
			m_nMinRows		= 1;
			m_nMinCols		= 11;
			m_bSendResize	= true;

			// Font
			m_strFontName	= "Courier New";
			m_nFontSize		= 10;
			m_eFontStyle	= FontStyle.Regular;
			m_clrForeFont	= Color.FromArgb(0xbb, 0xbb, 0xbb);
			m_clrBackFont	= Color.FromArgb(0x00, 0x00, 0x00);
			m_nFontWidth	= 20;
			m_nFontHeight	= 25;
			m_nExtFontWidth	= 0;
			m_nExtFontHeight= 1;
			m_nHorMargin	= 1;
			m_nVerMargin	= 1;

			// Caret
			m_eCaretType	= ECaretType.CTYP_BLOCK;
			m_bShowCaret	= true;
			m_clrForeCaret	= Color.FromArgb(0x00, 0x00, 0x00);
			m_clrBackCaret	= Color.FromArgb(0x00, 0xff, 0x00);

			// Bell
			m_bBell = false;

			// Selection
			m_eSelectionMode	= ESelectionMode.SMOD_NORMAL;
		}


	}
}
