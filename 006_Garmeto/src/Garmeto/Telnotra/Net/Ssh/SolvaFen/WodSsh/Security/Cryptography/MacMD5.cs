/*
 * Sets up the inherited MAC base with a 16-byte key and an MD5 hash.
 */
using System.Security.Cryptography;

namespace Garmeto.Telnotra.Net.Ssh.SolvaFen.WodSsh.Security.Cryptography
{
    class MacMD5 : SSH2Mac
    {
        public MacMD5()
        {
            KeyLen = 16;
            Hash = new MD5CryptoServiceProvider();
        }
    }
}
