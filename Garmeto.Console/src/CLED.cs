using System;

namespace Garmeto.Console
{
	// ***** CLED *****
	internal class CLED : CBaseObject
	{

		private uint	m_uLED;

		internal uint LED
		{
			get {return m_uLED;}
			set {m_uLED = value;}
		}


		// public constructor
		internal CLED(CConsole Parent) : base(Parent)
		{

		}



		// init module
		internal override bool Init()
		{
			m_uLED = 0u;
			return true;
		}



		// return boolean if LED matches
		internal bool IsLED(uint uLED)
		{
			// saniti
			if (m_uLED == 0u && uLED == 0u)
				return true;

			// do check
			if ((m_uLED & uLED) != 0u)
				return true;

			return false;
		}



		// set LED
		internal void SetLED(uint uLED)
		{

			// check if omething
			if (uLED == 0u)
			{
				m_uLED = 0u;
				return;
			}

			// set it
			m_uLED |= uLED;
		}



		// reset LED
		internal void ResetLED(uint uLED)
		{

			// check if something
			if (uLED == 0u)
			{
				m_uLED &= ~1u;
				m_uLED &= ~2u;
				m_uLED &= ~4u;
				m_uLED &= ~8u;
				return;
			}

			// reset it
			m_uLED &= ~uLED;
		}



	} // class CLED
} // namespace Garmeto.Console
