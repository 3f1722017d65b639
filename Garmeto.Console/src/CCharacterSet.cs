using System;

namespace Garmeto.Console
{
	/// <summary>
	/// The designated G0 and G1 sets (SCharacterSet codes) and which of them is invoked: Set holds
	/// CHARACTER_SET_G0_ALPHABET or CHARACTER_SET_G1_ALPHABET (SI / SO).
	/// </summary>
	internal class CCharacterSet : CBaseObject
	{
		private byte m_bySet;
		private byte m_byG0;
		private byte m_byG1;

		internal byte Set
		{
			get { return m_bySet; }
			set { m_bySet = value; }
		}

		internal byte G0
		{
			get { return m_byG0; }
		}

		internal byte G1
		{
			get { return m_byG1; }
		}

		internal CCharacterSet(CConsole Parent) : base(Parent)
		{
		}

		/// <summary>
		/// G0 invoked, both sets ASCII.
		/// </summary>
		internal override bool Init()
		{
			m_bySet = SCharacterSet.CHARACTER_SET_G0_ALPHABET;
			m_byG0 = SCharacterSet.CHARACTER_SET_ASCII;
			m_byG1 = SCharacterSet.CHARACTER_SET_ASCII;
			return true;
		}

		internal void SetG0(byte byCharSet)
		{
			m_byG0 = byCharSet;
		}

		internal void SetG1(byte byCharSet)
		{
			m_byG1 = byCharSet;
		}
	}
}
