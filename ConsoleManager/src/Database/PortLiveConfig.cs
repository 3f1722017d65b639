using System;
using System.Collections.Generic;

namespace ConsoleManager.Database
{
    /// <summary>
    /// PortLive Config DTO Class
    /// </summary>
    public class PortLiveConfig
    {
        private bool _isCheck = false;                                                  //자동실행여부
        private int _hour = 24;                                                         //자동실행주기(시간)
        private string _checkDate = string.Empty;                                       //마지막실행시간
        private bool _isEmail = false;                                                  //이메일사용여부
        private List<string> _mails = new List<string>();                               //이메일주소

        /// <summary>
        /// 자동실행여부
        /// </summary>
        public bool IsCheck
        {
            set { _isCheck = value; }
            get { return _isCheck; }
        }
        /// <summary>
        /// 자동실행주기(시간)
        /// </summary>
        public int Hour
        {
            set { _hour = value; }
            get { return _hour; }
        }
        /// <summary>
        /// 마지막 실행시간
        /// </summary>
        public string CheckDate
        {
            set { _checkDate = value; }
            get { return _checkDate; }
        }
        /// <summary>
        /// 이메일사용여부
        /// </summary>
        public bool IsEmail
        {
            set { _isEmail = value; }
            get { return _isEmail; }
        }
        public int MailCount { get { return _mails.Count; } }    //이메일주소 리스트 갯수
        /// <summary>
        /// 이메일주소 리스트에 해당이메일주소가 존재하는지 확인
        /// </summary>
        /// <param name="mail">이메일주소</param>
        /// <returns>존재하는지 여부(TRUE:존재, FALSE:비존재)</returns>
        public bool ExistMail(string mail)
        {
            foreach (string temp in _mails)
            {
                if (temp.Equals(mail))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// 이메일주소 리스트에 해당이메일주소를 추가
        /// </summary>
        /// <param name="email">이메일주소</param>
        public void AddMail(string email)
        {
            _mails.Add(email);
        }
        /// <summary>
        /// 이메일주소 리스트에 해당이메일주소를 제거
        /// </summary>
        /// <param name="email">이메일주소</param>
        public void RemoveMail(string email)
        {
            _mails.Remove(email);
        }
        /// <summary>
        /// 이메일주소리스트 제공
        /// </summary>
        /// <returns>이메일주소 문자열 열거자</returns>
        public IEnumerable<string> MailList()
        {
            foreach(string temp in _mails)
            {
                yield return temp;
            }
        }
    }
}
