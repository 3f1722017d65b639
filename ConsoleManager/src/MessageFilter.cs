/*
 * Installed by Program.Main for the whole session: while a user is logged in, Alt+F4 does not
 * close the main form (log out first, as File > Exit requires).
 */
using System;
using System.Windows.Forms;

namespace ConsoleManager
{
    public class MessageFilter : IMessageFilter
    {
        private const int WM_SYSKEYDOWN = 0x0104;
        private const int VK_F4 = 0x73;

        private ConsoleManager _cm;

        public MessageFilter(ConsoleManager cm)
        {
            _cm = cm;
        }

        public bool PreFilterMessage(ref Message m)
        {
            if (m.Msg != WM_SYSKEYDOWN || (int)m.WParam != VK_F4 || !_cm.IsLogin())
            {
                return false;
            }
            // Only keys aimed at the main form or one of its controls; dialogs and terminals
            // still close.
            Control target = Control.FromHandle(m.HWnd);
            return (target != null && (target == _cm || target.FindForm() == _cm));
        }
    }
}
