/*
 * Static helpers for drawing and byte handling. GetFontSize measures a character cell for a font.
 * IsHighByte uses IsDBCS to find whether a byte position starts a double-byte pair.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace Garmeto.Console
{
    class CUtil
    {
        internal static SizeF GetFontSize(Graphics g, string strFontName, float fFontSize,
                                    FontStyle eFontStyle, string strDefFontName, float fDefFontSize)
        {
            Font TestFont;
            try
            {
                // If the requested font cannot be created, the default name and size are used with
                // the same style.
                TestFont = new Font(strFontName, fFontSize, eFontStyle, GraphicsUnit.Point);
            }
            catch (Exception){ TestFont = new Font(strDefFontName, fDefFontSize, eFontStyle, GraphicsUnit.Point); }
            float fWidthMax = 0;
            float fHeightMax = 0;

            // Measures each character from 'A' to '[' and keeps the widest and tallest, so the
            // returned cell fits any of them.
            for (int i = (int)'A'; i <= (int)'['; i++)
            {
                string str = Convert.ToChar(i).ToString();
                SizeF s = g.MeasureString(str, TestFont, 500, StringFormat.GenericTypographic);
                if (s.Width > fWidthMax) fWidthMax = s.Width;
                if (s.Height > fHeightMax) fHeightMax = s.Height;
            }

            TestFont.Dispose();
            return new SizeF(fWidthMax, fHeightMax);
        }

        internal static bool IsDBCS(byte b)
        {
	        // Any byte with the top bit set counts as one half of a double-byte character.
	        return ((b & 0x80) == 0x80);
        }

        /// <summary>
        /// Counts the run of high-bit bytes just before index n, restarting at each plain byte. For
        /// bytes 0x41, 0xB0, 0xA1, n=2 gives a count of 1, so it returns false. n=3 gives 2, so it
        /// returns true.
        /// </summary>
        internal static bool IsHighByte(byte[] b, int n)
        {
            int i = 0;
            for (int j = 0; j < b.Length && j < n; j++)
            {
                if (!IsDBCS(b[j])) i = 0;
                else i++;
            }
            if (i % 2 <= 0) return true;
            else return false;
        }
    }
}
