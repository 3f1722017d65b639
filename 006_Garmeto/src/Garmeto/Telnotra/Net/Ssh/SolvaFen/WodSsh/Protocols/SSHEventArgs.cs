/*
 * Argument types for the protocol engine's connection, data, host-key, state and cipher events.
 * Each stores its constructor values and exposes them through internal members, which the client
 * component's nested subclasses expose again publicly. FingerPrintArgs and CryptoInformationArgs
 * start with Accept set to true, so a check passes unless a handler clears it. FingerPrintArgs
 * also builds two text forms of the host key when it is constructed.
 */
using System;
using System.Runtime.CompilerServices;
using System.Security;
using System.Security.Cryptography;
using Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Net.Sockets;
using Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Ciphers;
using Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Hashes;
using Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Keys;
using Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Net.Security;
using Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Org.Mentalis;
using Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Global;

namespace Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Protocols
{
	#region "EventArgs"
	public class ConnectedArgs : System.EventArgs
	{
		private Exception m_Error;

		internal ConnectedArgs(Exception e)
		{
			m_Error = e;
		}

		internal Exception Error
		{ // used to tell the user of the control if he was succesfully connected or not
			get
			{
				return m_Error;
			}
		}
	}
	#endregion

	#region "EventArgs"
	public class DataReceivedArgs : System.EventArgs
	{
		private int m_BytesCount;

		internal DataReceivedArgs(int BytesCount)
		{
			m_BytesCount = BytesCount;
		}

		internal int BytesCount
		{
			get
			{
				return m_BytesCount;
			}
		}
	}
	#endregion

	#region "EventArgs"
	public class FingerPrintArgs : System.EventArgs
	{
		/// <summary>
		/// Holds the array passed by ref; the reference is stored and the bytes are not copied.
		/// </summary>
		public byte[] FingerPrint;
		public bool Accept;
		public string PublicKeyOpenSSH; // OpenSSH compliant public key
		public string PublicKeySSH; // ssh.com compliant public key with header and footer
		internal string m_Key;
		internal bool m_IsRsa;

		internal FingerPrintArgs(ref byte[] rFingerPrint, string Key, bool IsRsa)
		{
			FingerPrint = rFingerPrint;
			Accept = true;
			// Stored before the loop below consumes the Key parameter, so m_Key keeps the full key
			// text.
			m_Key = Key;
			m_IsRsa = IsRsa;
			// The prefix depends only on IsRsa: any non-RSA key is labelled ssh-dss.
			if (IsRsa == true)
			{
				PublicKeyOpenSSH = "ssh-rsa " + Key;
			}
			else
			{
				PublicKeyOpenSSH = "ssh-dss " + Key;
			}
			PublicKeySSH = "---- BEGIN SSH2 PUBLIC KEY ----" + "\u000D" + "\u000A";
			// Wraps the key into 70-character lines, each ending in CR LF. Example: a
			// 150-character key yields lines of 70, 70 and 10; an empty key yields no lines, so
			// the footer follows the header directly. Key must not be null, since its Length is
			// read here.
			while (Key.Length > 0)
			{
				string TempKey = Key;
				if (TempKey.Length > 70)
				{
					TempKey = Key.Substring(0, 70);
					Key = Key.Substring(70);
				}
				else
				{
					Key = "";
				}
				PublicKeySSH += TempKey;
				PublicKeySSH += "\u000D" + "\u000A";
			}
			// The footer has no trailing CR LF.
			PublicKeySSH += "---- END SSH2 PUBLIC KEY ----";
		}

	}
	#endregion

	#region "EventArgs"
	public class StateChangedArgs : System.EventArgs
	{
		/// <summary>
		/// Internal fields, read directly by the client's StateChangedArgs getters.
		/// </summary>
		internal SSH.States m_State;
		internal SSH.States m_OldState;

		internal StateChangedArgs(SSH.States NewState, SSH.States OldState)
		{
			m_State = NewState;
			m_OldState = OldState;
		}

		internal SSH.States NewState
		{
			get
			{
				return m_State;
			}
		}

		internal SSH.States OldState
		{
			get
			{
				return m_OldState;
			}
		}
	}
	#endregion

	#region "EventArgs"
	public class CryptoInformationArgs : System.EventArgs
	{
		internal string m_Protocol;
		internal string m_RemoteName;
		internal string m_SCcipher;
		internal string m_CScipher;
		internal string m_Keys;
		/// <summary>
		/// Internal field that defaults to true below; the client's CryptoInformationArgs exposes
		/// it for handlers to change.
		/// </summary>
		internal bool Accept;

		internal CryptoInformationArgs(string Protocol, string RemoteName, string SCcipher, string CScipher, string Keys)
		{
			m_Protocol = Protocol;
			m_RemoteName = RemoteName;
			m_SCcipher = SCcipher;
			m_CScipher = CScipher;
			m_Keys = Keys;
			Accept = true;
		}

		internal string Protocol
		{
			get
			{
				return m_Protocol;
			}
		}

		internal string RemoteName
		{
			get
			{
				return m_RemoteName;
			}
		}

		internal string SCcipher
		{
			get
			{
				return m_SCcipher;
			}
		}

		internal string CScipher
		{
			get
			{
				return m_CScipher;
			}
		}

		internal string Keys
		{
			get
			{
				return m_Keys;
			}
		}
	}
	#endregion
} // Protocols
