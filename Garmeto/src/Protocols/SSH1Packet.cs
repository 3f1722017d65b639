/*
 * Frames SSH1 binary packets in both directions. FromBuffer takes one complete packet from
 * received bytes, decrypts it when a cipher is active, checks its length and CRC32 check bytes,
 * and leaves the type byte and payload in IncomingPacket. Start writes a header ending in the
 * message type, anything appended to OutgoingPacket afterwards becomes the payload, and Send pads,
 * checksums and encrypts the result. The length prefix always travels in clear while everything
 * after it is encrypted, and if CipherActive is true while the cipher fields are still null, both
 * paths throw, so SetCrypto has to be called first.
 */
namespace Garmeto.Protocols
{
    using System;
    using Garmeto.Exceptions.SSH;
    using Garmeto.Security.Cryptography;
    using Garmeto.Math;
    using Garmeto.Util;
    using Buffer = Garmeto.Util.Buffer;

    /// <summary>
    /// SSH1.x packet structure for use with SSHPacket.
    /// </summary>
	internal class SSH1Packet : SSHPacket
	{
        /// <summary>
        /// Cipher for the incoming direction, used only by FromBuffer; clientcipher below is used
        /// only by Send. Both stay null until SetCrypto assigns them.
        /// </summary>
        internal SSH1Cipher servercipher = null;
        internal SSH1Cipher clientcipher = null;

        public SSH1Packet() : base()
        {
            Version = 1;
        }

        /// <summary>
        /// Create a packet which contains the packet buffer.
        /// </summary>
        /// <param name="buffer">Constructs a packet that can contain data, unencrypted.</param>
        public SSH1Packet(byte[] buffer) : base(buffer, buffer.Length) 
        { 
            // buffer.Length is evaluated in the base-call argument, so a null buffer throws
            // NullReferenceException before the base constructor runs.
            Version = 1;
        }

        /// <summary>
        /// Create a packet which contains the packet buffer.
        /// </summary>
        /// <param name="buffer">Constructs a packet that can contain data, unencrypted.</param>
        public SSH1Packet(byte[] buffer, int len) : base(buffer, len) 
        { 
            Version = 1;
        }

        public override bool FromBuffer(Buffer inbuffer)
        {
            // Smallest wire packet: four length bytes plus one 8-byte block holding padding, type
            // and check bytes.
            int minlen = 12;
            int blocksize = 8;
            if(inbuffer.Length<minlen)  
                return false; // too small, we return
            // The length counts type, payload and the four check bytes but not the padding. It is
            // read with Copy and only consumed at Consume(4) below, after both size checks pass,
            // so a false return leaves the length bytes in inbuffer for a retry once more data
            // arrives.
            long packetlen = BitTransform.Get32Bit(inbuffer.Copy(0, 4));
            // A length under 5 cannot hold a type byte plus check bytes; the upper bound caps a
            // single packet at 256 KiB.
            if(packetlen<5 || packetlen>256*1024)  
                throw new Exception("Bad packet length");
            // Adds 1 to 8 bytes of padding to reach a multiple of 8: packetlen 5 gives (5+8)&~7 =
            // 8 (3 pad bytes), while packetlen 8 gives 16 (a full 8-byte pad, never zero).
            int wholelen = (int)((packetlen + blocksize) & ~(blocksize-1)); // round up to the block size
            if (inbuffer.Length < 4 + wholelen) 
                return false;
            inbuffer.Consume(4);

            IncomingPacket.Clear();
            // The whole padded body is decrypted as one unit, because the cipher works on 8-byte
            // blocks and the padding sits inside them.
            if (CipherActive)
            {
                byte[] tmp1 = inbuffer.GetBytes(wholelen);
                byte[] tmp2=new byte[wholelen];

                servercipher.Decrypt(tmp1, tmp2);
                IncomingPacket.Append(ref tmp2);

            }
            else
            {
                byte[] tmp2 = inbuffer.GetBytes(wholelen);
                IncomingPacket.Append(ref tmp2);
                tmp2 = null;
            }

            // The check bytes cover padding, type and payload, that is everything except the last
            // four bytes, and are computed on the decrypted data.
            long checksum = CRC.CRC32(IncomingPacket.Copy(0, IncomingPacket.Length - 4));
            // Drops the leading padding, whose size is recomputed from packetlen: packetlen 5
            // means 8 - 5 = 3 pad bytes, leaving exactly 5 bytes.
            IncomingPacket.Consume((int) (blocksize - packetlen % blocksize));
            if (packetlen != IncomingPacket.Length) 
                throw new Exception("Invalid packet length");
            // The check bytes are the last four of the remaining packetlen bytes.
            long receivedChecksum = BitTransform.Get32Bit(IncomingPacket.Copy((int) packetlen - 4, 4));
            if (checksum != receivedChecksum) 
                throw new Exception("Corrupted check bytes on input");
            // After this, IncomingPacket holds the type byte followed by the payload.
            IncomingPacket.ConsumeEnd(4);
            return true;
        }

        public override void Start(int type)
        {
            int minlen = 9; // packet length + padding length + type
            // Bytes 0..7 are reserved for padding; Send keeps the last padlen of them and consumes
            // the rest.
            byte[] header = new Byte[minlen];
            header[minlen - 1] = (byte)type; // only field
            OutgoingPacket.Clear();
            OutgoingPacket.Append(ref header, 0, minlen);
        }

        /// <summary>
        /// Builds the outgoing packet.
        /// </summary>
        /// <returns>Packet as a byte array.</returns>
        public override byte[] Send()
        {
            byte[] tmp=new byte[8]; // header
            int index;
            // OutgoingPacket holds 8 reserve bytes, the type byte and the payload, so subtracting
            // 4 rather than 8 accounts for the 4 check bytes still to be appended, giving the SSH1
            // length of type plus payload plus check bytes. A 3-byte payload gives 12 - 4 = 8.
            int finallen = OutgoingPacket.Length - 4;
            int blocksize = 8;
            // padlen is always 1..8: finallen 8 gives 8 and finallen 5 (an empty payload) gives 3,
            // so padding plus finallen is always a multiple of 8.
            int padlen = blocksize - finallen % blocksize;

            // random padding
            if (CipherActive)
            {
                // Random padding is used only when encrypting; without a cipher, the reserve bytes
                // stay zero from Start.
                byte[] padding = new byte[padlen];
                using (System.Security.Cryptography.RandomNumberGenerator rng = System.Security.Cryptography.RandomNumberGenerator.Create())
                {
                    rng.GetBytes(padding);
                }
                for (index = 0; index < padlen; index++)
                {
                    // Writes backwards from the last reserve byte, so the padding covers
                    // start+8-padlen through start+7 and sits directly before the type byte.
                    OutgoingPacket.buff[OutgoingPacket.start + 7 - index] = padding[index];
                }
            }

            // Drops the unused leading reserve bytes: with padlen 3, five are consumed, leaving
            // padding, type and payload.
            OutgoingPacket.Consume(blocksize - padlen);
            // The checksum covers padding, type and payload, matching the range FromBuffer
            // verifies on receipt.
            long checksum = CRC.CRC32(OutgoingPacket.Copy()); // packet checksum
            byte[] chk = BitTransform.Put32Bit(checksum);
            OutgoingPacket.Append(ref chk);
            chk=null;
            // The length prefix is built separately and never passed through the cipher.
            tmp = BitTransform.Put32Bit(finallen);
            Buffer finalpacket = new Buffer();
            finalpacket.Append(ref tmp);
            finalpacket.start += tmp.Length;

            if (CipherActive)
            {
                byte[] p1 = OutgoingPacket.GetBytes(OutgoingPacket.Length);
                byte[] p2 = new byte[p1.Length];
                clientcipher.Encrypt(p1, p2);
                finalpacket.Append(ref p2);
            }
            else
            {
                byte[] p1 = OutgoingPacket.GetBytes(OutgoingPacket.Length);
                finalpacket.Append(ref p1);
                p1 = null;
            }
            
            // Clearing leaves OutgoingPacket empty, so Start must be called again before the next
            // Send.
            OutgoingPacket.Clear();
            return finalpacket.GetBuffer();
        }

        public override void SetCrypto(SSH.EncryptionMethods Protocol, byte[] cskey, byte[] iv)
        {
            // The same key builds a separate cipher object for each direction.
            switch (Protocol)
            {
                case SSH.EncryptionMethods.Blowfish:
                    this.servercipher = new CipherBlowfish(cskey);
                    this.clientcipher = new CipherBlowfish(cskey);
                    break;

                case SSH.EncryptionMethods.TripleDes:
                    this.servercipher = new CipherDes3(cskey);
                    this.clientcipher = new CipherDes3(cskey);
                    break;

                case SSH.EncryptionMethods.Des:
                    this.servercipher = new CipherDes(cskey);
                    this.clientcipher = new CipherDes(cskey);
                    break;

                default:
                    // Any other method throws, leaving both cipher fields as they were.
                    throw new Exception("Unsupported protocol selected");
            }
        }
	}
}
// End of file
