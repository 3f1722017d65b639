/*
 * Lists the connection protocols; PROT_SSHAUTO sits beside the fixed SSH versions.
 */
using System;

namespace Garmeto.Console {
	public enum EProtocol {
		PROT_RAW, PROT_TELNET, PROT_SSH1, PROT_SSH2, PROT_SSHAUTO
	};
}
