/*
 * One console-server port of the port live check: a VTS_PORT row of a REAL_DEV
 * (DatabaseManager.GetPortLiveDevice) with its check settings and the result of the last check.
 */
using System;

namespace ConsoleManager.Database
{
    public class PortLivePort
    {
        private string _id = string.Empty;              //포트ID
        private string _type = string.Empty;            //포트타입
        private string _title = string.Empty;           //포트명
        private string _host = string.Empty;            //장비IP
        private string _loginId = string.Empty;         //콘솔아이디
        private string _loginPassword = string.Empty;   //콘솔패스워드
        private string _command = string.Empty;         //라이브체크 명령어
        private string _errorString = string.Empty;     //오류내용
        private int _index = 0;                         //포트번호
        private int _portNo = 0;                        //TCP 포트
        private int _protocol = 0;                      //프로토콜(3:SSH, 4:Raw, 그외:Telnet)
        private bool _isCheck = false;                  //체크여부
        private PortLiveStatus _status = PortLiveStatus.NONE;   //체크결과

        public string Id { get { return _id; } set { _id = value; } }
        public string Type { get { return _type; } set { _type = value; } }
        public string Title { get { return _title; } set { _title = value; } }
        public string Host { get { return _host; } set { _host = value; } }
        public string LoginId { get { return _loginId; } set { _loginId = value; } }
        public string LoginPassword { get { return _loginPassword; } set { _loginPassword = value; } }
        public string Command { get { return _command; } set { _command = value; } }
        public string ErrorString { get { return _errorString; } set { _errorString = value; } }
        public int Index { get { return _index; } set { _index = value; } }
        public int PortNo { get { return _portNo; } set { _portNo = value; } }
        public int Protocol { get { return _protocol; } set { _protocol = value; } }
        public bool IsCheck { get { return _isCheck; } set { _isCheck = value; } }
        public PortLiveStatus Status { get { return _status; } set { _status = value; } }
    }
}
