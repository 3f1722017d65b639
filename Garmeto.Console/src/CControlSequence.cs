/*
 * Holds the control sequence being parsed: a bit set of sequence flags and a list of parameter
 * strings built one character at a time. Init clears both and is meant to run before each new
 * sequence.
 */
namespace Garmeto.Console
{
	using System;
	using System.Collections;

	internal class CControlSequence
	{
		private uint	m_uSequence;
		private bool	m_bNewParam;
		private ArrayList	m_lstParameter;
		internal uint Sequence { 
			get {return m_uSequence; } set {m_uSequence = value;}
		}
		internal bool NewParam { 
			get {return m_bNewParam; } set {m_bNewParam = value;}
		}
		internal int ParamCount {
			get {return m_lstParameter.Count;}
		}

		internal CControlSequence() : base()
		{
			m_lstParameter = new ArrayList();
		}
		~CControlSequence()
		{
			m_lstParameter.Clear();
		}
		internal void Init()
		{
			m_uSequence = 0;
			m_bNewParam = false;
			m_lstParameter.Clear();
		}

		/// <summary>
		/// True when any bit of uSequence is also set here, so a mask of several flags matches if
		/// even one of them is present.
		/// </summary>
		internal bool IsSequence(uint uSequence)
		{
			if ((m_uSequence & uSequence) != 0) return true;
			return false;
		}

		/// <summary>
		/// Starts a new parameter when NewParam is set or the list is empty; otherwise appends to
		/// the last one, so '1' then '2' give "12". NewParam is not cleared here, so the caller
		/// must reset it.
		/// </summary>
		internal void SetParam(char c)
		{
			string str;
			if (m_bNewParam || m_lstParameter.Count <= 0) {
				str = c.ToString();
				m_lstParameter.Add(str);
				return;
			}
			str = (string)m_lstParameter[m_lstParameter.Count - 1] + c;
			m_lstParameter[m_lstParameter.Count - 1] = str;
		}
		internal string GetParam(int nIndex)
		{
			string str = null;
			if (m_lstParameter.Count > nIndex) str = (string)m_lstParameter[nIndex];
			return str;
		}
		/// <summary>
		/// Returns 0 for an index past the end or for text Convert.ToInt32 cannot parse, so a
		/// missing parameter reads as zero.
		/// </summary>
		internal int this[int nIndex] {
			get {
				int nValue = 0;
				try {
					if (m_lstParameter.Count > nIndex) {
						string str = (string)m_lstParameter[nIndex];
						nValue = Convert.ToInt32(str);
					}
				} catch (Exception) {
				}
				return nValue;
			}
		}
	}
}
