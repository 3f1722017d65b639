/*
 * Read-only text view of a log file (the pattern detection dialog loads the syslog file into it).
 */
using System.Windows.Forms;

namespace CMControl.Controls
{
	public class CMRichViewEx : RichTextBox
	{
		public CMRichViewEx()
		{
			this.WordWrap = false;
		}
	}
}
