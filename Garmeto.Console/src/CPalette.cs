///////////////////////////////////////////////////////////////////////////////
//  名前空間の定義
///////////////////////////////////////////////////////////////////////////////
using System;
using System.Windows.Forms;
using System.Drawing;

namespace Garmeto.Console
{
    /// <summary>
    /// Keeps a 3-by-12 table of colors with a matching SolidBrush and Pen for each entry. Row 0
    /// holds the normal colors, row 1 a brightened copy and row 2 a darkened copy. Init loads the
    /// four main colors from the parent's Config, and Apply fills the table and rebuilds the
    /// brushes and pens. Clear and Exit dispose of the brushes and pens.
    /// </summary>
    internal class 
    CPalette : CBaseObject
    {
        // プライベート変数定義
        private Color[,]                m_clrPalette;
        /// <summary>
        /// Brushes and pens stay null until Apply builds them, so GetBrush and GetPen return null
        /// before the first Apply.
        /// </summary>
        private Brush[,]                m_bshPalette;
        private Pen[,]                  m_penPalette;        
        /// <summary>
        /// The four main colors feed indices 0 to 3 of row 0. Changing them through the properties
        /// shows nowhere until the next Apply.
        /// </summary>
        private Color                   m_clrFontForeColor;
        private Color                   m_clrFontBackColor;
        private Color                   m_clrCaretForeColor;
        private Color                   m_clrCaretBackColor;
        
        internal Color                  FontForeColor
        {
            get { return m_clrFontForeColor;}
            set { m_clrFontForeColor = value;}
        }

        internal Color                  FontBackColor
        {
            get { return m_clrFontBackColor;}
            set { m_clrFontBackColor = value;}
        }

        internal Color                  CaretForeColor
        {
            get { return m_clrCaretForeColor;}
            set { m_clrCaretForeColor = value;}
        }

        internal Color                  CaretBackColor
        {
            get { return m_clrCaretBackColor;}
            set { m_clrCaretBackColor = value;}
        }

        
        internal
        CPalette(CConsole Parent) : base(Parent)
        {
            // The first dimension is the intensity row (0 normal, 1 bold, 2 dim) and the second is
            // the color index 0 to 11. Every bounds check in the class uses these limits.
            m_clrPalette        =   new Color[ 3, 12 ];
            m_bshPalette        =   new Brush[ 3, 12 ];
            m_penPalette        =   new Pen[ 3, 12 ];
        }

        //  --------------------------------------------
        //  機能：初期化
        //  引数：なし
        //  戻値：成功／失敗
        //  備考：
        //  --------------------------------------------
        internal override bool Init()
        {
            // パレットを消去
            Clear();

            // 主カラー
            m_clrFontForeColor      =   m_Parent.Config.FontForeColor;
            // Init reads colors only. The table, brushes and pens stay unbuilt until Apply is
            // called.
            m_clrFontBackColor      =   m_Parent.Config.FontBackColor;
            m_clrCaretForeColor     =   m_Parent.Config.CaretForeColor;
            m_clrCaretBackColor     =   m_Parent.Config.CaretBackColor;           
               
            return true;
        }

        //  --------------------------------------------
        //  機能：終了
        //  引数：なし
        //  戻値：なし
        //  備考：
        //  --------------------------------------------
        internal override void Exit()
        {
            // Brushes and pens are disposed before the arrays are dropped, so their handles are
            // released here.
            Clear();

            m_clrPalette    =   null;
            m_bshPalette    =   null;
            m_penPalette    =   null;
        }

        //  --------------------------------------------
        //  機能：色のパレットを設定する
        //  引数：なし
        //  戻値：成功／失敗
        //  備考：
        //  --------------------------------------------
        internal override bool Apply()
        {

            // 通常パターン
            m_clrPalette[0, 0]  =   m_clrFontForeColor;
            // Indices 0 to 3 follow the current main colors. Indices 4 to 11 are fixed as black,
            // red, green, yellow, blue, magenta, cyan and white.
            m_clrPalette[0, 1]  =   m_clrFontBackColor;
            m_clrPalette[0, 2]  =   m_clrCaretForeColor;
            m_clrPalette[0, 3]  =   m_clrCaretBackColor;
            m_clrPalette[0, 4]  =   Color.FromArgb(0,0,0);
            m_clrPalette[0, 5]  =   Color.FromArgb(255,0,0);
            m_clrPalette[0, 6]  =   Color.FromArgb(0,255,0);
            m_clrPalette[0, 7]  =   Color.FromArgb(255,255,0);
            m_clrPalette[0, 8]  =   Color.FromArgb(0,0,255);
            m_clrPalette[0, 9]  =   Color.Magenta;
            m_clrPalette[0, 10] =   Color.Cyan;
            m_clrPalette[0, 11] =   Color.FromArgb(255,255,255);

            // 強度がボールドのパターン
            m_clrPalette[1, 0]  =   ConvertToBoldColor(m_clrPalette[0, 0]);
            // Rows 1 and 2 are derived from row 0, and row 0 is rebuilt from the main colors. Any
            // value written through the indexer is therefore overwritten on the next Apply.
            m_clrPalette[1, 1]  =   ConvertToBoldColor(m_clrPalette[0, 1]);
            m_clrPalette[1, 2]  =   ConvertToBoldColor(m_clrPalette[0, 2]);
            m_clrPalette[1, 3]  =   ConvertToBoldColor(m_clrPalette[0, 3]);
            m_clrPalette[1, 4]  =   ConvertToBoldColor(m_clrPalette[0, 4]);
            m_clrPalette[1, 5]  =   ConvertToBoldColor(m_clrPalette[0, 5]);
            m_clrPalette[1, 6]  =   ConvertToBoldColor(m_clrPalette[0, 6]);
            m_clrPalette[1, 7]  =   ConvertToBoldColor(m_clrPalette[0, 7]);
            m_clrPalette[1, 8]  =   ConvertToBoldColor(m_clrPalette[0, 8]);
            m_clrPalette[1, 9]  =   ConvertToBoldColor(m_clrPalette[0, 9]);
            m_clrPalette[1, 10] =   ConvertToBoldColor(m_clrPalette[0, 10]);
            m_clrPalette[1, 11] =   ConvertToBoldColor(m_clrPalette[0, 11]);
            
            // 強度がディムのパターン
            m_clrPalette[2, 0]  =   ConvertToDimColor(m_clrPalette[0, 0]);
            m_clrPalette[2, 1]  =   ConvertToDimColor(m_clrPalette[0, 1]);
            m_clrPalette[2, 2]  =   ConvertToDimColor(m_clrPalette[0, 2]);
            m_clrPalette[2, 3]  =   ConvertToDimColor(m_clrPalette[0, 3]);
            m_clrPalette[2, 4]  =   ConvertToDimColor(m_clrPalette[0, 4]);
            m_clrPalette[2, 5]  =   ConvertToDimColor(m_clrPalette[0, 5]);
            m_clrPalette[2, 6]  =   ConvertToDimColor(m_clrPalette[0, 6]);
            m_clrPalette[2, 7]  =   ConvertToDimColor(m_clrPalette[0, 7]);
            m_clrPalette[2, 8]  =   ConvertToDimColor(m_clrPalette[0, 8]);
            m_clrPalette[2, 9]  =   ConvertToDimColor(m_clrPalette[0, 9]);
            m_clrPalette[2, 10] =   ConvertToDimColor(m_clrPalette[0, 10]);
            m_clrPalette[2, 11] =   ConvertToDimColor(m_clrPalette[0, 11]);

            // Old brushes and pens are disposed before replacement, so calling Apply again does
            // not leave the previous objects undisposed.
            Clear();

            for (int i=0; i<3; ++i)
            {
                for (int j=0; j<12; ++j)
                {
                    // Each brush and pen captures the color at creation time, so later indexer
                    // writes do not reach them.
                    m_bshPalette[i, j]  =   new SolidBrush(m_clrPalette[i, j]);
                    m_penPalette[i, j]  =   new Pen(m_clrPalette[i, j]);
                }
            }

            return true;
        }

        //  --------------------------------------------
        //  機能：パレットクリア
        //  引数：なし
        //  戻値：なし
        //  備考：
        //  --------------------------------------------
        internal void
        Clear()
        {
            // Null entries are skipped, so Clear can run before any Apply and can safely run twice
            // in a row.
            for (int i=0; i<3; ++i)
            {
                for (int j=0; j<12; ++j)
                {
                    if (null != m_bshPalette[i, j])
                    {
                        m_bshPalette[i, j].Dispose();
                        m_bshPalette[i, j] = null;
                    }

                    if (null != m_penPalette[i, j])
                    {
                        m_penPalette[i, j].Dispose();
                        m_penPalette[i, j]  = null;
                    }
                }
            }
        }

        //  --------------------------------------------
        //  機能：ブラシ情報取得
        //  引数：byMode     モード
        //        byIndex    インデックス
        //  戻値：ブラシ（範囲外は null）
        //  備考：
        //  --------------------------------------------
        internal Brush
        GetBrush(byte byMode, byte byIndex)
        {
            // byMode and byIndex are bytes, so only the upper limits can fail. Out-of-range
            // arguments give null, as does an entry that Apply has not built yet.
            if ((0 <= byMode && byMode < 3) && (0 <= byIndex && byIndex < 12))
                return m_bshPalette[byMode, byIndex];
            return null;
        }

        //  --------------------------------------------
        //  機能：ペン情報取得
        //  引数：byMode     モード
        //        byIndex    インデックス
        //  戻値：ペン（範囲外は null）
        //  備考：
        //  --------------------------------------------
        internal Pen
        GetPen(byte byMode, byte byIndex)
        {
            if ((0 <= byMode && byMode < 3) && (0 <= byIndex && byIndex < 12))
                return m_penPalette[byMode, byIndex];
            return null;
        }

        //  --------------------------------------------
        //  機能：強度ボールドの色情報返還
        //  引数：SrcColor  元の色
        //  戻値：変換後の色
        //  備考：
        //  --------------------------------------------
        internal Color
        ConvertToBoldColor(Color SrcColor)
        {
            // Each channel gains 80 and saturates at 255, so (200, 100, 0) becomes (255, 180, 80).
            // The result is built from RGB only, so it is opaque whatever the source alpha is.
            Byte RByte = Convert.ToByte((SrcColor.R + 80) > 255  ? 255 : SrcColor.R + 80);
            Byte GByte = Convert.ToByte((SrcColor.G + 80) > 255  ? 255 : SrcColor.G + 80);
            Byte BByte = Convert.ToByte((SrcColor.B + 80) > 255  ? 255 : SrcColor.B + 80);
            return Color.FromArgb(RByte, GByte, BByte);
        }

        //  --------------------------------------------
        //  機能：強度ディムの色情報返還
        //  引数：SrcColor  元の色
        //  戻値：変換後の色
        //  備考：
        //  --------------------------------------------
        internal Color
        ConvertToDimColor(Color SrcColor)
        {
            // Each channel loses 80 and stops at 0, so (200, 100, 0) becomes (120, 20, 0) and
            // black stays black.
            Byte RByte = Convert.ToByte((SrcColor.R - 80) < 0  ? 0 : SrcColor.R - 80);
            Byte GByte = Convert.ToByte((SrcColor.G - 80) < 0  ? 0 : SrcColor.G - 80);
            Byte BByte = Convert.ToByte((SrcColor.B - 80) < 0  ? 0 : SrcColor.B - 80);
            return Color.FromArgb(RByte, GByte, BByte);
        }

    internal Color this[int nMode, int nIndex]
    {
        get 
        {
            // Out-of-range reads return Color.Empty instead of throwing.
            if ((0 <= nMode && nMode < 3) && (0 <= nIndex && nIndex < 12))
                return m_clrPalette[nMode, nIndex];
            else
                return Color.Empty;
        }

        set 
        {
            // Out-of-range writes are ignored silently. In-range writes change only the color
            // table, and the brushes and pens keep their old color.
            if ((0 <= nMode && nMode < 3) && (0 <= nIndex && nIndex < 12))
                m_clrPalette[nMode, nIndex]  =   value;
        }
    }
               
    }

}
