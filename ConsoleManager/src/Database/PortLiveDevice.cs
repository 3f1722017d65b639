/*
 * Holds one device's identity, network address and console login, plus an ordered list of its
 * ports. Callers fill it through the setters and AddPort, and read the ports back through a lazily
 * yielded sequence. ToString returns only the name, so any string conversion of a device shows its
 * name.
 */
using System;
using System.Collections.Generic;

namespace ConsoleManager.Database
{
    public class PortLiveDevice
    {
        private string _id = string.Empty;              //디바이스ID
        private string _type = string.Empty;            //디바이스타입
        private string _name = string.Empty;            //디바이스명
        private string _ip = string.Empty;              //디바이스IP
        private string _loginId = string.Empty;         //콘솔아이디
        private string _loginPassword = string.Empty;   //콘솔패스워드

        /// <summary>
        /// Ports stay in the order they were added. Duplicates are allowed, and the class offers no
        /// way to remove one.
        /// </summary>
        private List<PortLivePort> _portList = new List<PortLivePort>();    //포트리스트

        public string Id { get { return _id; } set { _id = value; } }
        public string Type { get { return _type; } set { _type = value; } }
        public string Name { get { return _name; } set { _name = value; } }
        public string Ip { get { return _ip; } set { _ip = value; } }
        public string LoginId { get { return _loginId; } set { _loginId = value; } }
        public string LoginPassword { get { return _loginPassword; } set { _loginPassword = value; } }
        public int PortCount { get { return _portList.Count; } }
        /// <summary>
        /// Yields straight from the live list, so calling AddPort while a caller is still
        /// enumerating makes the enumerator throw InvalidOperationException.
        /// </summary>
        public IEnumerable<PortLivePort> PortList()
        {
            foreach (PortLivePort temp in _portList)
            {
                yield return temp;
            }
        }
        /// <summary>
        /// Does not check for null or for a port already present.
        /// </summary>
        public void AddPort(PortLivePort portLiveDevicePort)
        {
            _portList.Add(portLiveDevicePort);
        }
        /// <summary>
        /// 객체의 문자열 표현을 반환
        /// </summary>
        public override string ToString()
        {
            return _name;
        }
    }
}
