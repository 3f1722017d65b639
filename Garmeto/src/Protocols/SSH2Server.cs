/*
 * Defines the event-argument classes that carry a connection result, a received byte count, a host
 * key fingerprint, a state change and negotiated crypto details to event handlers. Each class is
 * filled in its internal constructor and exposes the values without changing them. FingerPrintArgs
 * and CryptoInformationArgs both start with Accept set to true.
 */
using System;
using System.Net.Sockets;
using Garmeto.Math;
using Garmeto.Security.Cryptography;
namespace Garmeto.Protocols
{
	public class ConnectedArgs : EventArgs
	{
		private System.Exception m_Error;
		internal ConnectedArgs(System.Exception e)
		{
			m_Error=e;
		}
		internal System.Exception Error
		{
			get{return m_Error;}
		}
	}
	public class DataReceivedArgs : EventArgs
	{
		private int m_BytesCount;
		internal DataReceivedArgs(int BytesCount)
		{
			m_BytesCount=BytesCount;
		}
		internal int BytesCount
		{
			get{return m_BytesCount;}
		}
	}
	/// <summary>
	/// Event Args for the fingerprint event
	/// </summary>
	public class FingerPrintArgs:EventArgs
	{
		/// <summary>
		/// The fingerprint of the key
		/// </summary>
		public byte[] FingerPrint;
		/// <summary>
		/// Should set this to true if the host key is acceptable
		/// </summary>
		public bool Accept;
		/// <summary>
		/// The key, in OpenSSH format
		/// </summary>
		public string PublicKeyOpenSSH;
		/// <summary>
		/// The key, in SSH.Com format
		/// </summary>
		public string PublicKeySSH;

		internal string m_Key;
		internal bool m_IsRsa;

		/// <summary>
		/// Formats Key two ways. The first is one OpenSSH line, prefixed with ssh-rsa or ssh-dss
		/// according to IsRsa. The second is a block between BEGIN and END marker lines, with Key
		/// split into 70-character lines that each end in CRLF. A 150-character key gives lines of
		/// 70, 70 and 10, and an empty key gives only the two markers.
		/// </summary>
		internal FingerPrintArgs(ref byte[] rFingerPrint,string Key,bool IsRsa)
		{
			FingerPrint=rFingerPrint;
			Accept=true;
			m_Key=Key;
			m_IsRsa=IsRsa;
			if (IsRsa)
			{
				PublicKeyOpenSSH="ssh-rsa "+Key;
			}
			else
			{
				PublicKeyOpenSSH="ssh-dss "+Key;
			}
			PublicKeySSH="---- BEGIN SSH2 PUBLIC KEY ----\r\n";
			while (Key.Length > 0)
			{
				string Test=Key;
				if (Test.Length>70)
				{
					Test=Key.Substring(0,70);
					Key=Key.Substring(70);
				}
				else
				{
					Key="";
				}
				PublicKeySSH+=Test;
				PublicKeySSH+="\r\n";
			}
			PublicKeySSH+="---- END SSH2 PUBLIC KEY ----";
		}
	}
	public class StateChangedArgs : EventArgs
	{
		internal SSH.States m_State;
		internal SSH.States m_OldState;
		/// <summary>
		/// Records both the state being entered and the one being left.
		/// </summary>
		internal StateChangedArgs(SSH.States NewState,SSH.States OldState)
		{
			m_State=NewState;
			m_OldState=OldState;
		}
		internal SSH.States NewState
		{
			get
			{return m_State;}
		}
		internal SSH.States OldState
		{
			get
			{return m_OldState;}
		}
	}
	public class CryptoInformationArgs : EventArgs
	{
		internal string m_Protocol;
		internal string m_RemoteName;
		internal string m_SCcipher;
		internal string m_CScipher;
		internal string m_Keys;
		internal bool Accept;

		internal CryptoInformationArgs(string Protocol,string RemoteName,string SCcipher,string CScipher,string Keys)
		{
			m_Protocol=Protocol;
			m_RemoteName=RemoteName;
			m_SCcipher=SCcipher;
			m_CScipher=CScipher;
			m_Keys=Keys;
			Accept=true;
		}
		internal string Protocol {get {return m_Protocol;}}
		internal string RemoteName {get {return m_RemoteName;}}
		internal string SCcipher {get {return m_SCcipher;}}
		internal string CScipher {get {return m_CScipher;}}
		internal string Keys {get {return m_Keys;}}
	}

}
