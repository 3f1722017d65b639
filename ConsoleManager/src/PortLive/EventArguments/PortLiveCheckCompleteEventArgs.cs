using System;
using ConsoleManager.Database;

namespace ConsoleManager.PortLive.EventArguments
{
    /// <summary>
    /// PortLiveCheck 완료 EventArgs Class
    /// </summary>
    public class PortLiveCheckCompleteEventArgs : EventArgs
    {
        private string _id = string.Empty;                  //고유값
        private PortLiveStatus _portStatus = PortLiveStatus.FAIL;    //Port Live 체크결과
        private string _errorString = string.Empty;         //오류정보

        public string Id { get { return _id; } }
        /// <summary>
        /// PortLiveCheck 결과
        /// </summary>
        public PortLiveStatus PortStatus { get { return _portStatus; } }
        /// <summary>
        /// 오류정보
        /// </summary>
        public string ErrorString { get { return _errorString; } }
        /// <summary>
        /// 생성자
        /// </summary>
        /// <param name="id">고유값</param>
        /// <param name="portStatus">PortLiveCheck 결과</param>
        /// <param name="errorString">오류정보</param>
        public PortLiveCheckCompleteEventArgs(string id, PortLiveStatus portStatus, string errorString)
        {
            _id = id;
            _portStatus = portStatus;
            _errorString = errorString;
        }
    }
}
