/*
 * Raised by CMManager.ChangeLoginStatus whenever LoginStatus is assigned.
 */
using System;

namespace ConsoleManager
{
    public delegate void LoginStatusChangeEventHandler(object sender, LoginStatusChangeEventArgs e);

    public class LoginStatusChangeEventArgs : EventArgs
    {
        /// <summary>
        /// False until assigned: the only constructor takes no value, so LoginStatus must be set
        /// after construction to carry true.
        /// </summary>
        private bool _loginStatus = false;

        public LoginStatusChangeEventArgs()
        {
        }

        public bool LoginStatus
        {
            get { return _loginStatus; }
            set { _loginStatus = value; }
        }
    }
}
