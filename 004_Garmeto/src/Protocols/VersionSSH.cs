/*
 * Event argument classes that carry connection results, received byte counts, server key
 * fingerprints, state transitions and negotiated crypto details to event handlers. Most of them
 * only store their constructor values and expose them through internal getters. FingerPrintArgs
 * and CryptoInformationArgs also hold an Accept flag that a handler can change before the raising
 * code reads it back. FingerPrintArgs additionally turns the raw key text into two display
 * formats.
 */
using System;

namespace Garmeto.Protocols
{
	#region Events for SSH class
	// Returned in ConnectedEvent() when the connection attempt has completed.
	public class ConnectedArgs : EventArgs
	{
		private	Exception	m_Error;

		internal ConnectedArgs (Exception e)
		{
			m_Error = e;
		}

		internal Exception Error
		{
			get {return m_Error;}
		}
	}
	// Returned in DataReceivedEvent() to signal Data availability.
	public class DataReceivedArgs : EventArgs
	{
		int		m_BytesCount;
		
		internal DataReceivedArgs(int BytesCount)
		{
			m_BytesCount = BytesCount;
		}
		
		internal int BytesCount
		{
			get {return m_BytesCount;}
		}
	}
	// Returned in FingerPrintEvent() to signal for a server sent fingerprint
	public class FingerPrintArgs : EventArgs
	{
		public byte[] FingerPrint;
		public bool Accept;
		public string PublicKeyOpenSSH;
		public string PublicKeySSH;

		internal string m_Key;
		internal bool m_IsRsa;

		internal FingerPrintArgs(ref byte[] rFingerPrint, string Key, bool IsRsa)
		{
			FingerPrint = rFingerPrint;
			// Starts as true, so the fingerprint counts as accepted unless a handler sets it to
			// false.
			Accept = true;

			m_Key = Key;
			m_IsRsa = IsRsa;

			// The one-line form uses the "ssh-rsa" prefix only when IsRsa is set; every other key
			// gets "ssh-dss".
			if (IsRsa)
				PublicKeyOpenSSH = "ssh-rsa " + Key;
			else
				PublicKeyOpenSSH = "ssh-dss " + Key;

			PublicKeySSH = "---- BEGIN SSH2 PUBLIC KEY ----\r\n";
			// Wraps Key into lines of at most 70 characters, each ending in CRLF. For example, a
			// 150-character key yields lines of 70, 70 and 10 characters. An empty key leaves the
			// header directly followed by the footer.
			while (Key.Length > 0)
			{
				string tmp = Key;
				if (tmp.Length > 70)
				{
					tmp = Key.Substring(0, 70);
					Key = Key.Substring(70);
				}
				else
					Key = "";

				PublicKeySSH += tmp;
				PublicKeySSH += "\r\n";
			}
			PublicKeySSH += "---- END SSH2 PUBLIC KEY ----";
		}
	}
	// Returned in StateChanged() to notify user of changes.
	public class StateChangedArgs : EventArgs
	{
		internal SSH.States m_State;
		internal SSH.States m_OldState;

		internal StateChangedArgs(SSH.States NewState, SSH.States OldState)
		{
			m_State = NewState;
			m_OldState = OldState;
		}

		internal SSH.States NewState
		{
			get {return m_State;}
		}

		internal SSH.States OldState
		{
			get {return m_OldState;}
		}
	}
	// provides crypto/engine information to user
	public class CryptoInformationArgs : EventArgs
	{
		internal string m_Protocol;
		internal string m_RemoteName;
		internal string m_SCcipher;
		internal string m_CScipher;
		internal string m_Keys;
		internal bool Accept;

		internal CryptoInformationArgs(string Protocol, string RemoteName, string SCcipher, string CScipher, string Keys)
		{
			m_Protocol = Protocol;
			m_RemoteName = RemoteName;
			m_SCcipher = SCcipher;
			m_CScipher = CScipher;
			m_Keys = Keys;
			// Defaults to true, so the negotiated crypto settings count as accepted unless a
			// handler clears this flag.
			Accept = true;
		}

		internal string Protocol
		{
			get {return m_Protocol;}
		}

		internal string RemoteName
		{
			get {return m_RemoteName;}
		}

		internal string SCcipher
		{
			get {return m_SCcipher;}
		}

		internal string CScipher
		{
			get {return m_CScipher;}
		}

		internal string Keys
		{
			get {return m_Keys;}
		}
	}
	#endregion
}
