/*
 * Provides the "ssh-dss" (DSA) public key for the SSH layer: it reads and writes the key as SSH
 * wire blobs, signs data and verifies signatures. The public part (p, q, g, y) and the private
 * exponent x are loaded through separate blob methods. Verify needs the public part; Sign also
 * needs x. Both hash the data with SSH.CalcSHA and use the SSH signature layout: a length-prefixed
 * "ssh-dss" string followed by a 40-byte block holding r and s, each 20 bytes.
 */
using System;

using Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh;
using Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Math;
using Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Protocols;
using Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Security.Authentication;
using Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Security.Cryptography;

namespace Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Security.Cryptography
{
    class SSH2KexDSA : SSH2Kex
    {
        /// <summary>
        /// Key parts. p, q, g and y come from FromBlob; x comes from FromPrivateBlob.
        /// </summary>
        private struct DSAKey
        {
            public BigNum p;		/* modulus */
            public BigNum q;		/* subgroup order */
	        public BigNum g;		/* base */
	        public BigNum y;		/* public exponent */
            public BigNum x;		/* private exponent */
        }

        DSAKey Key;

        public SSH2KexDSA() {
            Name = "ssh-dss";
        }

        internal override bool FromSSHBlob(ref Util.Buffer b) {
            return FromBlob(ref b);
        }

        /// <summary>
        /// Reads the type string and then p, q, g and y, in the same order that ToBlob writes them,
        /// so a blob round-trips. It returns false on a different type or a missing number.
        /// </summary>
        internal override bool FromBlob(ref Util.Buffer b) {
            string type = b.GetString();
            if (type != "ssh-dss") return false;

            Key.p = b.GetBignum();
            Key.q = b.GetBignum();
            Key.g = b.GetBignum();
            Key.y = b.GetBignum();

	        if (Key.p == null || Key.q == null || Key.g == null || Key.y == null) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads only x. The public part has to be loaded separately through FromBlob before Sign
        /// can be used.
        /// </summary>
        internal override bool FromPrivateBlob(ref Util.Buffer b) {
            Key.x = b.GetBignum();
            if (Key.x == null) return false;

            return true;
        }

        internal override Util.Buffer ToSSHBlob() {
            return(ToBlob());
        }

        internal override Util.Buffer ToBlob() {
            Util.Buffer ret = new Util.Buffer();

            ret.PutString("ssh-dss");
            ret.PutBignum(Key.p);
            ret.PutBignum(Key.q);
            ret.PutBignum(Key.g);
            ret.PutBignum(Key.y);

            return ret;
        }

        /// <summary>
        /// Holds x alone, which matches what FromPrivateBlob reads back.
        /// </summary>
        internal override Util.Buffer ToPrivateBlob() {
            Util.Buffer ret = new Util.Buffer();

            ret.PutBignum(Key.x);

            return ret;
        }

        /// <summary>
        /// Standard DSA check: w = s⁻¹ mod q, u1 = H·w mod q, u2 = r·w mod q, and r' = ((g^u1 ·
        /// y^u2) mod p) mod q. The signature is valid only when r' equals r. It returns false when
        /// no public key has been loaded.
        /// </summary>
        internal override bool Verify(ref byte[] data, ref byte[] signature) {
            if (Key.p == null) return false;

            BigNum r, s, w, gu1, yu2, u2, u1, gu1yu2, hash, r_;

            Util.Buffer b1 = new Util.Buffer();
            b1.Append(ref signature);

            /* Extract signature */
            if (b1.Length != 40) {
                // A signature of exactly 40 bytes is taken as a bare r and s. Any other length
                // must begin with the "ssh-dss" type string, and the buffer is moved forward
                // before r and s are read.
                int offset = 0;
                string type = b1.GetString(ref offset);
                if (type == null || type == "" || offset != 7 
                    || type != "ssh-dss") {
                    return false;
                }
                b1.Consume(4);
            }

            // r and s are each read as 20 bytes, r first, from the current buffer start.
            r = BigNum.FromBytes(b1.buff, b1.start, 20);
            if (r == null) return false;
            b1.Consume(20);

            s = BigNum.FromBytes(b1.buff, b1.start, 20);
            if (s == null) return false;
            b1.Consume(20);

            /* w = s^-1 mod q */
            w = s.Copy();
            w.ModInv(Key.q);

            byte[] sha1hash = SSH.CalcSHA(ref data);
            hash = BigNum.FromBytes(sha1hash);

            /* u1 = SHA1(M) * w mod q */
            u1 = hash.Copy();
            u1.ModMult(u1, w, Key.q);

            /* u2 = r * w mod q */
            u2 = r.Copy();
            u2.ModMult(u2, w, Key.q);

            gu1 = Key.g.Copy();
            gu1.ModPow(u1, Key.p);
            yu2 = Key.y.Copy();
            yu2.ModPow(u2, Key.p);

            gu1yu2 = gu1.Copy();
            gu1yu2.ModMult(gu1yu2, yu2, Key.p);

            /* r' = ((g^u1 * y^u2) mod p) mod q */
            r_ = gu1yu2.Copy();
            // Multiplying by one modulo q just reduces g^u1·y^u2 mod q, which gives r'.
            r_.ModMult(gu1yu2, BigNum.One(), Key.q);

            if (r_.CompareTo(r) == 0) return true;
            return false;            
        }

        /// <summary>
        /// Computes a SHA-512 hash over count bytes of buf, starting at offset.
        /// </summary>
        internal static byte[] CalcSHA512(ref byte[] buf, int offset, int count) {
            using (System.Security.Cryptography.SHA512 sha1 = 
                new System.Security.Cryptography.SHA512Managed()) {
                return sha1.ComputeHash(buf, offset, count);
            }
        }

        /// <summary>
        /// Creates a DSA signature over data[start, start+len) and returns it in the 55-byte SSH
        /// form that Verify accepts.
        /// </summary>
        internal override byte[] Sign(ref byte[] data, int start, int len) {
            byte[] sha1 = SSH.CalcSHA(ref data, start, len);

            System.Security.Cryptography.RNGCryptoServiceProvider rng =
                new System.Security.Cryptography.RNGCryptoServiceProvider();
            // The nonce k is 64 fresh random bytes passed through SHA-512 and then reduced modulo
            // q.
            byte[] rbytes = new byte[64];
            rng.GetBytes(rbytes);
            rng.Dispose();
            rbytes = CalcSHA512(ref rbytes, 0, rbytes.Length);

            /* Generate random k */
            BigNum k = BigNum.FromBytes(rbytes, 0, 64);
            /* use mod q */
            BigNum k_ = BigNum.bigmod(k, Key.q);

            /* r = (g^k mod p) mod q */
            BigNum r = Key.g.Copy();
            r.ModPow(k_, Key.p);
            BigNum rm = r.Copy();

            // r = (g^k mod p) mod q. The reduced value rm is what goes into s and into the output.
            rm = BigNum.bigmod(r, Key.q);

            /* m = the SHA1 hash of the data */
            BigNum m = BigNum.FromBytes(sha1, 20);
            /* w = k^-1 mod q */
            BigNum w = k_.Copy();
            w.ModInv(Key.q);

            /* s = (k^-1 * (m + x*r)) mod q */
            BigNum rx = BigNum.bigmuladd(Key.x.bnum, rm.bnum, m.bnum);
            // s = k⁻¹·(m + x·r) mod q, where m is the 20-byte SHA-1 hash of the data.
            BigNum sm = BigNum.modmul(w.bnum, rx.bnum, Key.q.bnum);

            /* signed octets, r,s */
            byte[] signedOctets = new byte[55];
            // Layout: bytes 0–3 hold length 7, bytes 4–10 hold "ssh-dss", bytes 11–14 hold length
            // 40, bytes 15–34 hold r and bytes 35–54 hold s (4+7+4+40 = 55). Each value is written
            // with ByteAt index 19−i at position i.
            for (int i=0; i<20; i++) {
                signedOctets[15+i] = (byte) rm.ByteAt((19-i));
                signedOctets[35+i] = (byte) sm.ByteAt((19-i));
            }                                   

            // The length prefixes and the type string are filled in after r and s. They occupy
            // only the first 15 bytes, so they do not overlap the values already written.
            BitTransform.Put32Bit(7, signedOctets, 0);
            System.Text.Encoding.ASCII.GetBytes("ssh-dss", 0, 7, signedOctets, 4);
            BitTransform.Put32Bit(40, signedOctets, 11);

            return signedOctets;
        }
    }
}
