/*
 * Base class for SSH2 host-key algorithms. Every virtual member fails by default, returning false
 * or null, and Name starts as "none". A subclass overrides only the formats, signing and
 * verification it supports.
 */
using System;
using Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Util;
using Buffer = Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Util.Buffer;

namespace Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Security.Cryptography {
	/* Abstract class for hostkey algorithms */
	internal abstract class SSH2Kex {
		internal string Name;

		internal SSH2Kex() {
			Name = "none";
		}

		/// <summary>
		/// Without an override, every signature is rejected.
		/// </summary>
		internal virtual bool Verify(
			ref byte[] hash,
			ref byte[] signature
		) {
			return false;
		}

		internal virtual bool FromBlob(ref Buffer b) {
			return false;
		}

		internal virtual bool FromSSHBlob(ref Buffer b) {
			return false;
		}

		internal virtual bool FromPrivateBlob(ref Buffer b) {
			return false;
		}

		internal virtual Buffer ToBlob() {
			return null;
		}

		internal virtual Buffer ToSSHBlob() {
			return null;
		}

		internal virtual Buffer ToPrivateBlob() {
			return null;
		}

		internal virtual byte[] Sign(ref byte[] data, int start, int len) {
			return null;
		}
	}
}
