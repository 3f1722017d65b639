/*
 * Vertical scroll bar docked to the right of the parent console that does not take focus. Init
 * leaves it empty and disabled. UpdateScrollBar makes one page equal to the screen's row count;
 * when Maximum exceeds one page, it enables the bar and moves it to the last page, otherwise it
 * resets and disables it. Each value change redraws the parent.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace Garmeto.Console
{
	internal class CScrollBar : VScrollBar
	{
		private CConsole m_Parent;

		internal CScrollBar(CConsole Parent)
		{
			// Turning off Selectable keeps a click on the bar from moving focus away from the
			// console.
			SetStyle(ControlStyles.Selectable, false);
			m_Parent = Parent;
		}

		internal bool Init()
		{
			Cursor = Cursors.Default;
			Dock = DockStyle.Right;
			Name = "Garmeto Terminal VScrollBar";
			Size = new Size(16, 100);
			TabStop = false;
			TabIndex = 1;
			Location = new Point(0, 0);

			Maximum = 0;
			Minimum = 0;
			LargeChange = 0;
			SmallChange = 0;
			Value = 0;
			Enabled = false;

			return true;
		}

		internal void Exit()
		{

		}

		internal bool Apply()
		{
			UpdateScrollBar();
			return true;
		}

		internal void UpdateScrollBar()
		{
			SmallChange = 1;
			LargeChange = m_Parent.Screen.Rows;
			Minimum = 0;
			// Maximum is not changed here; it is only compared with one page of rows.
			if (Maximum > m_Parent.Screen.Rows - 1)
			{
				Enabled = true;
				// Example: with Maximum 99 and 24 rows, Value becomes 76, the highest value the
				// bar can reach with a LargeChange of 24.
				Value = Maximum - m_Parent.Screen.Rows + 1;
			}
			else
			{
				Value = 0;
				Enabled = false;
			}
		}

		protected override void OnValueChanged(EventArgs e)
		{
			base.OnValueChanged(e);
			// Because of this, UpdateScrollBar also redraws the console whenever it changes Value.
			m_Parent.Draw();
		}
	}
}
