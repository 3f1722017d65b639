using System;

namespace ConsoleManager.PortLive.EventArguments
{
    /// <summary>
    /// PortLive CheckManager Notify Log EventArgs Class
    /// </summary>
    public class PortLiveCheckManagerNotifyLogEventArgs : EventArgs
    {
        private string _log = string.Empty;     //PortLive 실행결과 로그

        /// <summary>
        /// PortLive 실행결과 로그
        /// </summary>
        public string Log { get { return _log; } }
        /// <summary>
        /// 생성자
        /// </summary>
        /// <param name="log">PortLive 실행결과 로그</param>
        public PortLiveCheckManagerNotifyLogEventArgs(string log)
        {
            _log = log;
        }
    }
}
