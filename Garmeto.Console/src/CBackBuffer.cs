/*
 * Keeps two bitmaps of the same size and an index saying which one is primary, so one can be drawn
 * while the other is shown. SwapBuffer flips that index between 0 and 1. Create sets the size and
 * replaces both bitmaps, disposing any old ones first, so it can be called again on resize. Delete
 * disposes both, and the finalizer calls it. Primary and Secondary return null until Create has
 * run.
 */
using System;
using System.Drawing;

namespace Garmeto.Console
{
	internal class CBackBuffer
	{
		// This is the back buffer.
		// 0 is the primary, 1 is the secondary.
		private Bitmap[]	m_bmpBackBuffer;
		/// <summary>
		/// Index of the bitmap that Primary returns; it stays 0 or 1.
		/// </summary>
		private int			m_nPrimary;
		private int			m_nWidth;
		private int			m_nHeight;

		internal CBackBuffer()
		{
			m_bmpBackBuffer		= new Bitmap[2];
			m_nPrimary			= 0;
			m_nWidth			= 0;
			m_nHeight			= 0;
		}

		~CBackBuffer()
		{
			Delete();
			m_bmpBackBuffer		= null;
		}

		internal bool Create(int nWidth, int nHeight)
		{
			m_nWidth = nWidth;
			m_nHeight = nHeight;

			if (m_bmpBackBuffer[0] != null)
			{
				m_bmpBackBuffer[0].Dispose();
				m_bmpBackBuffer[0] = null;
			}
			m_bmpBackBuffer[0] = new Bitmap(nWidth, nHeight);

			if (m_bmpBackBuffer[1] != null)
			{
				m_bmpBackBuffer[1].Dispose();
				m_bmpBackBuffer[1] = null;
			}
			m_bmpBackBuffer[1] = new Bitmap(nWidth, nHeight);

			return true;
		}

		internal void Delete()
		{
			// Dispose
			if (m_bmpBackBuffer[0] != null)
			{
				m_bmpBackBuffer[0].Dispose();
				m_bmpBackBuffer[0] = null;
			}

			if (m_bmpBackBuffer[1] != null)
			{
				m_bmpBackBuffer[1].Dispose();
				m_bmpBackBuffer[1] = null;
			}
		}

		internal void SwapBuffer()
		{
			// Increment then modulo 2 toggles the index: 0 becomes 1 and 1 becomes 0.
			m_nPrimary ++;
			m_nPrimary %= 2;
		}

		internal Bitmap Primary
		{
			get
			{
				return m_bmpBackBuffer[m_nPrimary];
			}
		}

		internal Bitmap Secondary
		{
			get
			{
				// (m_nPrimary+1)%2 picks the other slot, so Secondary is never the same bitmap as
				// Primary.
				return m_bmpBackBuffer[(m_nPrimary+1)%2];
			}
		}

		internal int Width
		{
			get
			{
				return m_nWidth;
			}
		}

		internal int Height
		{
			get
			{
				return m_nHeight;
			}
		}
	}
}
