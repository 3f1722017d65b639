using System;
using System.Collections;

namespace Garmeto.Console
{
	/// <summary>
	/// One screen cell: a character with its display attribute, character set and colours, each
	/// held as a byte.
	/// </summary>
	internal class CChar
	{
		private char m_cText;
		private byte m_byAttribute;
		private byte m_byCharSet;
		private byte m_byForeColor;
		private byte m_byBackColor;

		// 文字
		internal char Text
		{
			get
			{
				return m_cText;
			}
			set
			{
				m_cText = value;
			}
		}

		// 属性
		internal byte Attribute
		{
			get
			{
				return m_byAttribute;
			}
			set
			{
				m_byAttribute = value;
			}
		}

		// 文字集合
		internal byte CharSet
		{
			get
			{
				return m_byCharSet;
			}
			set
			{
				m_byCharSet = value;
			}
		}

		// 前景色
		internal byte ForeColor
		{
			get
			{
				return m_byForeColor;
			}
			set
			{
				m_byForeColor = value;
			}
		}

		// 背景色
		internal byte BackColor
		{
			get
			{
				return m_byBackColor;
			}
			set
			{
				m_byBackColor = value;
			}
		}

		/// <summary>
		/// A blank cell: space, attribute 0, character set 0, foreground 0 and background 1.
		/// </summary>
		internal CChar()
		{
			// 文字:空白
			m_cText = ' ';

			m_byAttribute = 0;

			m_byCharSet = 0;

			m_byForeColor = 0;

			m_byBackColor = 1;
		}

		internal CChar(char cText, byte byAttribute, 
			byte byCharSet, byte byForeColor, byte byBackColor)
		{
			m_cText = cText;
			m_byAttribute = byAttribute;
			m_byCharSet = byCharSet;
			m_byForeColor = byForeColor;
			m_byBackColor = byBackColor;
		}

		/// <summary>
		///		属性の判定 
		/// </summary>
		/// <param name="byAttribute">判定する属性</param>
		/// <returns>true:一致する属性が存在 false:属性なし</returns>
		internal bool IsAttribute(byte byAttribute)
		{
			// 両者とも0なら一致
			if(byAttribute == 0 && m_byAttribute == 0)
				return true;

			// 一致する属性が存在しているか
			if((m_byAttribute & byAttribute) > 0)
				return true;

			// A zero argument matches only a cell whose attribute is also 0; otherwise any shared
			// bit counts as a match, so several flags can be tested at once.
			return false;
		}

		/// <summary>
		///		文字集合の判定 
		/// </summary>
		/// <param name="byCharSet">判定する文字集合</param>
		/// <returns>true:一致する文字集合が存在 false:文字集合なし</returns>
		internal bool IsCharSet(byte byCharSet)
		{
			// 両者とも0なら一致
			if(byCharSet == 0 && m_byCharSet == 0)
				return true;

			// 一致する文字集合が存在しているか
			if((m_byCharSet & byCharSet) > 0)
				return true;

			// Same rule as IsAttribute: 0 matches only 0, otherwise any shared bit is a match.
			return false;
		}
	}

	/// <summary>
	/// One line of cells. NewLine starts true for every new line.
	/// </summary>
	internal class CLine
	{
		private ArrayList m_lstChar;
		private bool m_bNewLine;

		// 改行
		internal bool NewLine
		{
			get
			{
				return m_bNewLine;
			}
			set
			{
				m_bNewLine = value;
			}
		}

		internal CLine()
		{
			m_lstChar = new ArrayList();
			m_bNewLine = true;
		}

		~CLine()
		{
			m_lstChar.Clear();
		}

		/// <summary>
		///		文字数 
		/// </summary>
		internal int Count
		{
			get
			{
				return m_lstChar.Count;
			}
		}

		/// <summary>
		///		文字の追加 
		/// </summary>
		/// <param name="cText">文字コード</param>
		/// <param name="byAttribute">文字属性</param>
		/// <param name="byCharSet">文字集合</param>
		/// <param name="byForeColor">前景色</param>
		/// <param name="byBackColor">背景色</param>
		/// <returns></returns>
		internal bool AddChar(char cText, 
			byte byAttribute, byte byCharSet, byte byForeColor, byte byBackColor)
		{	
			return AddChar(new CChar(cText, byAttribute, byCharSet,
				byForeColor, byBackColor));
		}

		/// <summary>
		///		文字の追加 
		/// </summary>
		/// <param name="CharData">文字オブジェクト</param>
		/// <returns></returns>
		internal bool AddChar(CChar CharData)
		{
			// Add and Insert report failure as false instead of throwing, and callers rely on that
			// result.
			try
			{
				// 文字の登録
				m_lstChar.Add(CharData);
			}
			catch(System.NotSupportedException)
			{
				return false;
			}
			catch(Exception)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		///		文字の挿入 
		/// </summary>
		/// <param name="nCol">文字位置</param>
		/// <param name="cText">文字コード</param>
		/// <param name="byAttribute">文字属性</param>
		/// <param name="byCharSet">文字集合</param>
		/// <param name="byForeColor">前景色</param>
		/// <param name="byBackColor">背景色</param>
		/// <returns></returns>
		internal bool InsertChar(int nCol, char cText, 
			byte byAttribute, byte byCharSet, byte byForeColor, byte byBackColor)
		{
			return InsertChar(nCol, new CChar(cText, byAttribute, byCharSet,
				byForeColor, byBackColor));
		}

		/// <summary>
		///		文字の挿入 
		/// </summary>
		/// <param name="nCol">文字位置</param>
		/// <param name="CharData">文字オブジェクト</param>
		/// <returns></returns>
		internal bool InsertChar(int nCol, CChar CharData)
		{
			// Only an index inside the line is accepted, so this never appends; an insert at Count
			// returns false and AddChar must be used instead.
			try
			{
				// 文字の挿入
				if(m_lstChar.Count > nCol && nCol >= 0)
					m_lstChar.Insert(nCol, CharData);
				else
					return false;
			}
			catch(System.ArgumentOutOfRangeException)
			{
				return false;
			}
			catch(System.NotSupportedException)
			{
				return false;
			}
			catch(Exception)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		///		文字の置換 
		/// </summary>
		/// <param name="nCol">文字位置</param>
		/// <param name="cText">文字コード</param>
		/// <param name="byAttribute">文字属性</param>
		/// <param name="byCharSet">文字集合</param>
		/// <param name="byForeColor">前景色</param>
		/// <param name="byBackColor">背景色</param>
		/// <returns></returns>
		internal bool ReplaceChar(int nCol, char cText, 
			byte byAttribute, byte byCharSet, byte byForeColor, byte byBackColor)
		{
			return ReplaceChar(nCol, new CChar(cText, byAttribute, byCharSet,
				byForeColor, byBackColor));
		}

		/// <summary>
		///		文字の置換 
		/// </summary>
		/// <param name="nCol">文字位置</param>
		/// <param name="CharData">文字オブジェクト</param>
		/// <returns></returns>
		internal bool ReplaceChar(int nCol, CChar CharData)
		{
			// Replace is a remove followed by an insert at the same index; when the last cell was
			// removed the index equals Count, so the new cell is appended.
			try
			{
				// 文字の制御
				if(m_lstChar.Count > nCol && nCol >= 0)
					m_lstChar.RemoveAt(nCol);
				else
					return false;

				// After the removal Count may equal nCol, so Insert would be refused; for example,
				// replacing column 4 of a 5-cell line appends.
				if(m_lstChar.Count > nCol)
					m_lstChar.Insert(nCol, CharData);
				else
					m_lstChar.Add(CharData);
			}
			catch(System.ArgumentOutOfRangeException)
			{
				return false;
			}
			catch(System.NotSupportedException)
			{
				return false;
			}
			catch(Exception)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		///		文字の削除
		/// </summary>
		/// <param name="nCol">文字位置</param>
		/// <returns></returns>
		internal bool DeleteChar(int nCol)
		{
			try
			{
				// 文字の削除
				if(m_lstChar.Count > nCol && nCol >= 0)
					m_lstChar.RemoveAt(nCol);
				else
					return false;
			}
			catch(System.ArgumentOutOfRangeException)
			{
				return false;
			}
			catch(System.NotSupportedException)
			{
				return false;
			}
			catch(Exception)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		///		文字の範囲指定削除 
		/// </summary>
		/// <returns>true:成功 false:失敗</returns>
		internal bool DeleteCharRange(int nStart, int nEnd)
		{
			// 開始位置
			if(nStart == -1)
				nStart = 0;

			// 終了位置
			if(nEnd == -1)
				nEnd = m_lstChar.Count - 1;

			// 位置関係
			if(nStart > nEnd)
			{
				// Swapping lets the bounds be given in either order.
				int nTemp;
				nTemp = nStart;
				nStart = nEnd;
				nEnd = nTemp;
			}
			
			// 文字の削除
			for(int i = nEnd; i >= nStart; i--)
			{
				// Deleting from the high end down keeps the lower indices valid; with an empty
				// line, -1 for the end becomes -1 and the loop does nothing. A failure part way
				// leaves the cells above it already deleted.
				if(DeleteChar(i) == false)
				{
					// 削除失敗時
					return false;
				}
			}

			return true;
		}

		/// <summary>
		///		クリア
		/// </summary>
		internal void Clear()
		{
			m_lstChar.Clear();
		}

		/// <summary>
		///		CChar取得インデクサ 
		/// </summary>
		internal CChar this[int nIndex]
		{
			// Out-of-range or negative indices give null instead of throwing.
			get
			{
				// エラー判定
				CChar Data = null;
				if(m_lstChar.Count > nIndex && nIndex >= 0)
					Data = (CChar)m_lstChar[nIndex];

				return Data;
			}
			// Writes outside the line are ignored silently; they never extend it.
			set
			{
				// エラー判定
				if(m_lstChar.Count > nIndex && nIndex >= 0)
					ReplaceChar(nIndex, value);
			}
		}
	}

	/// <summary>
	/// An ordered list of lines; row 0 is the oldest.
	/// </summary>
	internal class CPage
	{
		private ArrayList m_lstLine;

		internal CPage()
		{
			m_lstLine = new ArrayList();
		}

		~CPage()
		{
			m_lstLine.Clear();
		}

		/// <summary>
		///		行数 
		/// </summary>
		internal int Count
		{
			get
			{
				return m_lstLine.Count;
			}
		}

		/// <summary>
		///		行の追加
		/// </summary>
		/// <returns></returns>
		internal bool AddLine()
		{
			return AddLine(new CLine());
		}

		/// <summary>
		///		行の追加
		/// </summary>
		/// <param name="LineData">行オブジェクト</param>
		/// <returns></returns>
		internal bool AddLine(CLine LineData)
		{
			try
			{
				// 行の登録
				m_lstLine.Add(LineData);
			}
			catch(System.NotSupportedException)
			{
				return false;
			}
			catch(Exception)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		///		行の挿入 
		/// </summary>
		/// <param name="nRow">行番号</param>
		/// <returns></returns>
		internal bool InsertLine(int nRow)
		{
			return InsertLine(nRow, new CLine());
		}

		/// <summary>
		///		行の挿入 
		/// </summary>
		/// <param name="nRow">行番号</param>
		/// <param name="LineData">行オブジェクト</param>
		/// <returns></returns>
		internal bool InsertLine(int nRow, CLine LineData)
		{
			// As with CLine.InsertChar, the row must already exist, so inserting at Count fails.
			try
			{
				// 行の挿入
				if(m_lstLine.Count > nRow && nRow >= 0)
					m_lstLine.Insert(nRow, LineData);
				else
					return false;
			}
			catch(System.ArgumentOutOfRangeException)
			{
				return false;
			}
			catch(System.NotSupportedException)
			{
				return false;
			}
			catch(Exception)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		///		行の置換
		/// </summary>
		/// <param name="nRow">行番号</param>
		/// <param name="LineData">行オブジェクト</param>
		/// <returns></returns>
		internal bool ReplaceLine(int nRow, CLine LineData)
		{
			try
			{
				// 行の制御
				if(m_lstLine.Count > nRow && nRow >= 0)
					m_lstLine.RemoveAt(nRow);
				else
					return false;

				// After the removal Count may equal nRow, in which case the line is appended at
				// the end.
				if(m_lstLine.Count > nRow)
					m_lstLine.Insert(nRow, LineData);
				else
					m_lstLine.Add(LineData);
			}
			catch(System.ArgumentOutOfRangeException)
			{
				return false;
			}
			catch(System.NotSupportedException)
			{
				return false;
			}
			catch(Exception)
			{
				return false;
			}

			return true;
		}


		/// <summary>
		///		行の削除
		/// </summary>
		/// <param name="nRow">行番号</param>
		/// <returns></returns>
		internal bool DeleteLine(int nRow)
		{
			try
			{
				// 行の削除
				if(m_lstLine.Count > nRow && nRow >= 0)
					m_lstLine.RemoveAt(nRow);
				else
					return false;
			}
			catch(System.ArgumentOutOfRangeException)
			{
				return false;
			}
			catch(System.NotSupportedException)
			{
				return false;
			}
			catch(Exception)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		///		行の範囲指定削除 
		/// </summary>
		/// <returns>true:成功 false:失敗</returns>
		internal bool DeleteLineRange(int nStart, int nEnd)
		{
			// 開始位置
			if(nStart == -1)
				nStart = 0;

			// 終了位置
			if(nEnd == -1)
				nEnd = m_lstLine.Count - 1;

			// 行なし
			if(nEnd == -1 && nStart == 0)
				return true;

			// 位置関係
			if(nStart > nEnd)
			{
				int nTemp;
				nTemp = nStart;
				nStart = nEnd;
				nEnd = nTemp;
			}
			
			// 行の削除
			for(int i = nEnd; i >= nStart; i--)
			{
				// Rows are deleted from the bottom up so remaining indices stay valid; a failure
				// leaves the rows above it already deleted.
				if(DeleteLine(i) == false)
				{
					// 削除失敗時
					return false;
				}
			}

			return true;
		}

		/// <summary>
		///		クリア
		/// </summary>
		internal void Clear()
		{
			// 各行の削除
			for(int i = 0; i < m_lstLine.Count; i++)
			{
				// 各行の取得
				CLine LineWork = (CLine)m_lstLine[i];

				// 各行のクリア
				LineWork.Clear();				
			}

			// 行の削除
			m_lstLine.Clear();
		}

		/// <summary>
		///		CLine取得インデクサ 
		/// </summary>
		internal CLine this[int nIndex]
		{
			// Only the upper bound is checked here; a negative index reaches ArrayList and throws.
			get
			{
				// エラー判定
				CLine LineData = null;
				if(m_lstLine.Count > nIndex)
					LineData = (CLine)m_lstLine[nIndex];

				return LineData;
			}
			// Writes to a row that does not exist are ignored.
			set
			{
				// エラー判定
				if(m_lstLine.Count > nIndex)
					ReplaceLine(nIndex, value);
			}
		}

		/// <summary>
		///		CChar取得インデクサ 
		/// </summary>
		internal CChar this[int nRow, int nCol]
		{
			// Returns null when either the row or the column is missing; negative rows are not
			// checked and throw.
			get
			{
				// エラー判定
				CChar CharData = null;
				if(m_lstLine.Count > nRow)
				{
					CLine LineData = (CLine)m_lstLine[nRow];
					if(LineData.Count > nCol)
						CharData = LineData[nCol];
				}

				return CharData;
			}
			set
			{
				// エラー判定
				if(m_lstLine.Count > nRow)
				{
					CLine LineData = (CLine)m_lstLine[nRow];
					if(LineData.Count > nCol)
						LineData.ReplaceChar(nCol, value);
				}
			}
		}
	}

	/// <summary>
	/// Base for console parts owned by a CConsole; Init, Apply and Exit do nothing unless
	/// overridden.
	/// </summary>
	internal class CBaseObject
	{
		protected CConsole m_Parent;

		internal CBaseObject(CConsole Parent)
		{
			m_Parent = Parent;
		}

		internal virtual bool Init()
		{
			return true;
		}

		internal virtual bool Apply()
		{
			return true;
		}

		internal virtual void Exit()
		{
			// なし
		}
	}

	/// <summary>
	/// Holds the console's page together with the limit on kept lines.
	/// </summary>
	internal class CDataStore : CBaseObject
	{
		private CPage m_Page;
		private int m_nSaveLines;
		internal int SaveLines
		{
			get { return m_nSaveLines; }
			set { m_nSaveLines = value; }
		}

		internal CPage Page
		{
			get
			{
				return m_Page;
			}
		}

		/// <summary>
		///		行数 
		/// </summary>
		internal int Count
		{
			get
			{
				return m_Page.Count;
			}
		}

		internal CDataStore(CConsole Parent) : base(Parent)
		{
			m_Page = new CPage();
			m_Parent = Parent;
		}

		internal override bool Init()
		{
			// ページの初期化
			m_Page.Clear();
			// SaveLines is read from the configuration only here, so later changes to it take
			// effect on the next Init.
			m_nSaveLines = m_Parent.Config.SaveLines;

			return true;
		}

		internal override void Exit()
		{
			// クリア
			Clear();

			// インスタンス解放
			m_Page = null;
		}

		/// <summary>
		///		クリア
		/// </summary>
		internal void Clear()
		{
			m_Page.Clear();
		}

		/// <summary>
		///		文字の追加 
		/// </summary>
		/// <param name="nRow">行番号</param>
		/// <param name="cText">文字コード</param>
		/// <param name="byAttribute">文字属性</param>
		/// <param name="byCharSet">文字集合</param>
		/// <param name="byForeColor">前景色</param>
		/// <param name="byBackColor">背景色</param>
		/// <returns></returns>
		internal bool AddChar(int nRow, char cText, 
			byte byAttribute, byte byCharSet, byte byForeColor, byte byBackColor)
		{	
			return AddChar(nRow, new CChar(cText, byAttribute, byCharSet,
				byForeColor, byBackColor));
		}

		/// <summary>
		///		文字の追加 
		/// </summary>
		/// <param name="nRow">行番号</param>
		/// <returns></returns>
		internal bool AddChar(int nRow)
		{	
			// This default blank differs from CChar(): it sets character set 65 instead of 0.
			return AddChar(nRow, new CChar(' ', (byte)0, (byte)65, 
				(byte)0, (byte)1));
		}

		/// <summary>
		///		文字の追加 
		/// </summary>
		/// <param name="nRow">行番号</param>
		/// <param name="CharData">文字オブジェクト</param>
		/// <returns></returns>
		internal bool AddChar(int nRow, CChar CharData)
		{
			// エラー判定
			if(m_Page[nRow] == null)
				return false;

			// 文字の追加
			return m_Page[nRow].AddChar(CharData); 
		}

		/// <summary>
		///		文字の置換 
		/// </summary>
		/// <param name="nRow">行番号</param>
		/// <param name="nCol">文字位置</param>
		/// <param name="cText">文字コード</param>
		/// <param name="byAttribute">文字属性</param>
		/// <param name="byCharSet">文字集合</param>
		/// <param name="byForeColor">前景色</param>
		/// <param name="byBackColor">背景色</param>
		/// <returns></returns>
		internal bool ReplaceChar(int nRow, int nCol, char cText, 
			byte byAttribute, byte byCharSet, byte byForeColor, byte byBackColor)
		{
			return ReplaceChar(nRow, nCol, new CChar(cText, byAttribute, byCharSet,
				byForeColor, byBackColor));
		}

		/// <summary>
		///		文字の置換 
		/// </summary>
		/// <param name="nRow">行番号</param>
		/// <param name="nCol">文字位置</param>
		/// <param name="CharData">文字オブジェクト</param>
		/// <returns></returns>
		internal bool ReplaceChar(int nRow, int nCol, CChar CharData)
		{
			// エラー判定
			if(m_Page[nRow, nCol] == null)
				return false;

			// 文字の置換
			return m_Page[nRow].ReplaceChar(nCol, CharData); 
		}

		/// <summary>
		///		文字の削除 
		/// </summary>
		/// <param name="nRow">行番号</param>
		/// <param name="nCol">文字位置</param>
		/// <returns></returns>
		internal bool DeleteChar(int nRow, int nCol)
		{
			// 行の取得
			if(m_Page.Count <= nRow)
				return false;
			// A negative row is not rejected by the check above and throws inside the page
			// indexer.
			CLine LineData = m_Page[nRow];

			// 文字番号のチェック
			if(LineData.Count <= nCol)
				return false;
			
			// 文字の削除
			return LineData.DeleteChar(nCol);
		}

		/// <summary>
		///		文字の範囲指定削除 
		/// </summary>
		/// <param name="nRow">行番号</param>
		/// <param name="nStart">開始位置指定 -1なら行頭</param>
		/// <param name="nEnd">終了位置指定 -1なら行末</param>
		/// <returns></returns>
		internal bool DeleteCharRange(int nRow, int nStart, int nEnd)
		{
			// 行の確認
			if(m_Page[nRow] == null)
				return false;

			// 開始位置
			if(nStart == -1)
				nStart = 0;
			
			// 終了位置
			if(nEnd == -1)
				nEnd = m_Page[nRow].Count - 1;

			// 文字なし
			if(nEnd == -1 && nStart == 0)
				return true;

			// 位置関係
			if(nStart > nEnd)
			{
				int nTemp;
				nTemp = nStart;
				nStart = nEnd;
				nEnd = nTemp;
			}
			
			// 文字の削除
			for(int i = nEnd; i >= nStart; i--)
			{
				// Each delete goes through the row check again; descending order keeps indices
				// valid.
				if(DeleteChar(nRow, i) == false)
				{
					// 削除失敗時
					return false;
				}
			}

			return true;
		}

		/// <summary>
		///		行の追加 
		/// </summary>
		/// <returns></returns>
		internal bool AddLine()
		{	
			return m_Page.AddLine();
		}

		/// <summary>
		///		行の追加 
		/// </summary>
		/// <param name="LineData">行オブジェクト</param>
		/// <returns></returns>
		internal bool AddLine(CLine LineData)
		{	
			return m_Page.AddLine(LineData);
		}

		/// <summary>
		///		行の挿入 
		/// </summary>
		/// <param name="nRow">行番号</param>
		/// <returns></returns>
		internal bool InsertLine(int nRow)
		{	
			return m_Page.InsertLine(nRow);
		}

		/// <summary>
		///		行の挿入 
		/// </summary>
		/// <param name="nRow">行番号</param>
		/// <param name="LineData">行オブジェクト</param>
		/// <returns></returns>
		internal bool InsertLine(int nRow, CLine LineData)
		{	
			return m_Page.InsertLine(nRow, LineData);
		}

		/// <summary>
		///		行の置換 
		/// </summary>
		/// <param name="nRow">行番号</param>
		/// <param name="LineData">行オブジェクト</param>
		/// <returns></returns>
		internal bool ReplaceLine(int nRow, CLine LineData)
		{	
			return m_Page.ReplaceLine(nRow, LineData);
		}

		/// <summary>
		///		行の削除
		/// </summary>
		/// <param name="nRow">行番号</param>
		/// <returns></returns>
		internal bool DeleteLine(int nRow)
		{	
			return m_Page.DeleteLine(nRow);
		}

		/// <summary>
		///		バッファオーバの行を削除して、不要な文字列を削除する
		/// </summary>
		/// <returns>削除した行数</returns>
		internal int DeleteOverBuffer()
		{
			int nDeletedLines = 0;

			// Removes the oldest rows until at most SaveLines remain; with 10 rows and SaveLines
			// 8, rows 0 and 1 go and 2 is returned.
			while(m_Page.Count > m_nSaveLines)
			{
				if(this.DeleteLine(0) == false)
					break;
				nDeletedLines++;
			}
			// Forces a full collection after every trim, even when no rows were removed.
			System.GC.Collect();
			return nDeletedLines;
		}

		/// <summary>
		///		CLine取得インデクサ 
		/// </summary>
		internal CLine this[int nIndex]
		{
			get
			{
				return m_Page[nIndex];
			}
			set
			{
				m_Page[nIndex] = value;
			}
		}

		/// <summary>
		///		CChar取得インデクサ 
		/// </summary>
		internal CChar this[int nRow, int nCol]
		{
			get
			{
				return m_Page[nRow, nCol];
			}
			set
			{
				m_Page[nRow, nCol] = value;
			}
		}
	}
}
