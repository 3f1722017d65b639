/*
 * Computes a 32-bit table-driven checksum over a byte array, which SSH1Packet uses to fill and
 * verify the four check bytes at the end of each SSH1 packet. The static lookup table is indexed
 * by the low byte of the running value XORed with the next input byte, so each input byte costs
 * one lookup, one shift and two XORs. The class keeps no per-call state, and the table is only
 * read here, so separate calls do not affect one another.
 */
namespace Garmeto.Math
{
    using System;

    /// <summary>
    /// Used in SSH1 CRC32 checksum generation.
    /// </summary>
    sealed class CRC
    {
        // CRC 32 lookup table
        static long[] crc32_tab={ 
                                    0x00000000L, 0x77073096L, 0xee0e612cL, 0x990951baL, 0x076dc419L, 
                                    0x706af48fL, 0xe963a535L, 0x9e6495a3L, 0x0edb8832L, 0x79dcb8a4L, 
                                    0xe0d5e91eL, 0x97d2d988L, 0x09b64c2bL, 0x7eb17cbdL, 0xe7b82d07L,
                                    0x90bf1d91L, 0x1DB71064L, 0x6AB020F2L, 0xf3b97148L, 0x84be41deL,
                                    0x1adad47dL, 0x6ddde4ebL, 0xf4d4b551L, 0x83d385c7L, 0x136c9856L, 
                                    0x646ba8c0L, 0xfd62f97aL, 0x8a65c9ecL, 0x14015c4fL, 0x63066cd9L, 
                                    0xfa0f3d63L, 0x8d080df5L, 0x3B6E20C8L, 0x4C69105EL, 0xd56041e4L, 
                                    0xa2677172L, 0x3C03E4D1L, 0x4B04D447L, 0xd20d85fdL, 0xa50ab56bL, 
                                    0x35b5a8faL, 0x42b2986cL, 0xdbbbc9d6L, 0xacbcf940L, 0x32d86ce3L, 
                                    0x45df5c75L, 0xdcd60dcfL, 0xabd13d59L, 0x26D930ACL, 0x51DE003AL, 
                                    0xc8d75180L, 0xbfd06116L, 0x21b4f4b5L, 0x56b3c423L, 0xcfba9599L, 
                                    0xb8bda50fL, 0x2802b89eL, 0x5f058808L, 0xc60cd9b2L, 0xb10be924L, 
                                    0x2f6f7c87L, 0x58684c11L, 0xc1611dabL, 0xb6662d3dL, 0x76DC4190L, 
                                    0x01DB7106L, 0x98D220BCL, 0xEFD5102AL, 0x71B18589L, 0x06B6B51FL, 
                                    0x9FBFE4A5L, 0xE8B8D433L, 0x7807C9A2L, 0x0F00F934L, 0x9609A88EL, 
                                    0xE10E9818L, 0x7F6A0DBBL, 0x086D3D2DL, 0x91646C97L, 0xE6635C01L, 
                                    0x6B6B51F4L, 0x1C6C6162L, 0x856530D8L, 0xF262004EL, 0x6C0695EDL, 
                                    0x1B01A57BL, 0x8208F4C1L, 0xF50FC457L, 0x65B0D9C6L, 0x12B7E950L, 
                                    0x8BBEB8EAL, 0xFCB9887CL, 0x62DD1DDFL, 0x15DA2D49L, 0x8CD37CF3L, 
                                    0xFBD44C65L, 0x4DB26158L, 0x3AB551CEL, 0xA3BC0074L, 0xD4BB30E2L, 
                                    0x4ADFA541L, 0x3DD895D7L, 0xA4D1C46DL, 0xD3D6F4FBL, 0x4369E96AL, 
                                    0x346ED9FCL, 0xAD678846L, 0xDA60B8D0L, 0x44042D73L, 0x33031DE5L, 
                                    0xAA0A4C5FL, 0xDD0D7CC9L, 0x5005713CL, 0x270241AAL, 0xBE0B1010L, 
                                    0xC90C2086L, 0x5768B525L, 0x206F85B3L, 0xB966D409L, 0xCE61E49FL, 
                                    0x5EDEF90EL, 0x29D9C998L, 0xB0D09822L, 0xC7D7A8B4L, 0x59B33D17L, 
                                    0x2EB40D81L, 0xB7BD5C3BL, 0xC0BA6CADL, 0xEDB88320L, 0x9ABFB3B6L, 
                                    0x03B6E20CL, 0x74B1D29AL, 0xEAD54739L, 0x9DD277AFL, 0x04DB2615L, 
                                    0x73DC1683L, 0xE3630B12L, 0x94643B84L, 0x0D6D6A3EL, 0x7A6A5AA8L, 
                                    0xE40ECF0BL, 0x9309FF9DL, 0x0A00AE27L, 0x7D079EB1L, 0xF00F9344L, 
                                    0x8708A3D2L, 0x1E01F268L, 0x6906C2FEL, 0xF762575DL, 0x806567CBL, 
                                    0x196C3671L, 0x6E6B06E7L, 0xFED41B76L, 0x89D32BE0L, 0x10DA7A5AL, 
                                    0x67DD4ACCL, 0xF9B9DF6FL, 0x8EBEEFF9L, 0x17B7BE43L, 0x60B08ED5L, 
                                    0xD6D6A3E8L, 0xA1D1937EL, 0x38D8C2C4L, 0x4FDFF252L, 0xD1BB67F1L, 
                                    0xA6BC5767L, 0x3FB506DDL, 0x48B2364BL, 0xD80D2BDAL, 0xAF0A1B4CL, 
                                    0x36034AF6L, 0x41047A60L, 0xDF60EFC3L, 0xA867DF55L, 0x316E8EEFL, 
                                    0x4669BE79L, 0xCB61B38CL, 0xBC66831AL, 0x256FD2A0L, 0x5268E236L, 
                                    0xCC0C7795L, 0xBB0B4703L, 0x220216B9L, 0x5505262FL, 0xC5BA3BBEL, 
                                    0xB2BD0B28L, 0x2BB45A92L, 0x5CB36A04L, 0xC2D7FFA7L, 0xB5D0CF31L, 
                                    0x2CD99E8BL, 0x5BDEAE1DL, 0x9B64C2B0L, 0xEC63F226L, 0x756AA39CL, 
                                    0x026D930AL, 0x9C0906A9L, 0xEB0E363FL, 0x72076785L, 0x05005713L, 
                                    0x95BF4A82L, 0xE2B87A14L, 0x7BB12BAEL, 0x0CB61B38L, 0x92D28E9BL, 
                                    0xE5D5BE0DL, 0x7CDCEFB7L, 0x0BDBDF21L, 0x86D3D2D4L, 0xF1D4E242L, 
                                    0x68DDB3F8L, 0x1FDA836EL, 0x81BE16CDL, 0xF6B9265BL, 0x6FB077E1L, 
                                    0x18B74777L, 0x88085AE6L, 0xFF0F6A70L, 0x66063BCAL, 0x11010B5CL, 
                                    0x8F659EFFL, 0xF862AE69L, 0x616BFFD3L, 0x166CCF45L, 0xA00AE278L, 
                                    0xD70DD2EEL, 0x4E048354L, 0x3903B3C2L, 0xA7672661L, 0xD06016F7L, 
                                    0x4969474DL, 0x3E6E77DBL, 0xAED16A4AL, 0xD9D65ADCL, 0x40DF0B66L, 
                                    0x37D83BF0L, 0xA9BCAE53L, 0xDEBB9EC5L, 0x47B2CF7FL, 0x30B5FFE9L, 
                                    0xBDBDF21CL, 0xCABAC28AL, 0x53B39330L, 0x24B4A3A6L, 0xBAD03605L, 
                                    0xCDD70693L, 0x54DE5729L, 0x23D967BFL, 0xB3667A2EL, 0xC4614AB8L, 
                                    0x5D681B02L, 0x2A6F2B94L, 0xB40BBE37L, 0xC30C8EA1L, 0x5A05DF1BL, 
                                    0x2D02EF8DL
                                };

        /// <summary>
        /// This function calculates a CRC-32 value.
        /// </summary>
        /// <param name="s">An array of bytes to compute a CRC on.</param>
        /// <returns>Returns a long of the CRC value.</returns>
        public static long CRC32(byte[] s)
        {
            // Indexes the input once per byte, so an empty array skips the loop and returns the
            // starting value of zero.
            int n;
            // The register starts at zero and is returned as the loop leaves it, with no inversion
            // before or after, so both ends of a connection must use this same convention for the
            // check bytes to match. A leading run of zero bytes leaves the value at zero, because
            // index 0 selects the table's zero entry and shifting zero keeps zero.
            long crc32 = 0;
            // A null array throws NullReferenceException when s.Length is read.
            for(n=0;n<s.Length;n++)
            {
                // Each step XORs the low byte of the register with the input byte, masks the
                // result to 0..255 to pick a table entry, and XORs that entry with the register
                // shifted right by eight. Every table entry and the starting value lie between 0
                // and 0xFFFFFFFF, so the long never goes negative, the arithmetic shift behaves as
                // a logical one, and the result stays within 32 bits. For the single byte 0x01 the
                // index is 1 and the result is the table's second entry.
                crc32 = crc32_tab[(crc32 ^ s[n]) & 0xff] ^ (crc32 >> 8);
            }
            // The caller gets a long in 0..0xFFFFFFFF; SSH1Packet writes it as four bytes with
            // BitTransform.Put32Bit and compares it against the value read back with Get32Bit.
            return crc32;
        }
    }
}
