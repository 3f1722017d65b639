///////////////////////////////////////////////////////////////////////////////
//  名前空間の定義
///////////////////////////////////////////////////////////////////////////////
using System;
using System.Windows.Forms;

namespace Garmeto.Console
{
    /// <summary>
    /// Holds an attribute bit set and two color bytes. For each of the three bit methods, an
    /// attribute argument of 0 is a special case rather than an empty mask.
    /// </summary>
    internal class 
    CCharacterAttribute : CBaseObject
    {
        // プライベート変数定義
        private byte                m_byAttribute;
        private byte                m_byForeColor;
        private byte                m_byBackColor;

        internal byte
        Attribute
        {
            get { return m_byAttribute; }
            set { m_byAttribute = value; }
        }
        
        internal byte
        ForeColor
        {
            get { return m_byForeColor; }
            set { m_byForeColor = value; }
        }
        
        internal byte
        BackColor
        {
            get { return m_byBackColor; }
            set { m_byBackColor = value; }
        }

    #region コンストラクタ/デストラクタ　メソッド

        //  --------------------------------------------
        //  機能：コンストラクタ
        //  引数：Parent    親クラスポインタ
        //  戻値：なし
        //  備考：
        //  --------------------------------------------
        internal
        CCharacterAttribute(CConsole Parent) : base(Parent)
        {
        }

        //  --------------------------------------------
        //  機能：初期化
        //  引数：なし
        //  戻値：成功／失敗
        //  備考：
        //  --------------------------------------------
        internal override bool
        Init()
        {
            // 属性初期化
            m_byAttribute       =   0;
            // Init clears all attributes and sets the foreground byte to 0 and the background byte
            // to 1. The color properties store any byte without checks.
            m_byForeColor       =   0;
            m_byBackColor       =   1;

            return true;
        }
        
        
        //  --------------------------------------------
        //  機能：属性Flagチェック
        //  引数：byAttribute　属性
        //  戻値：true:セット　false:未セット
        //  備考：
        //  --------------------------------------------
        internal bool
        IsAttribute(byte byAttribute)
        {
            // 0 の場合は特別扱い
            if (byAttribute == 0 && m_byAttribute == 0)
                return true;
            else if ((m_byAttribute & byAttribute) != 0)
                return true;

            // Reached when none of the queried bits are set, or when 0 is queried while some bit
            // is set. With stored 0x02, a query of 0 gives false and a query of 0x06 gives true.
            return false;
        }

        //  --------------------------------------------
        //  機能：属性セット
        //  引数：byAttribute　属性
        //  戻値：なし
        //  備考：
        //  --------------------------------------------
        internal void
        SetCharAttr(byte byAttribute)
        {
            // 0 の場合は特別扱い
            if (byAttribute == 0)
            {
                // An argument of 0 clears every bit instead of OR-ing in nothing.
                m_byAttribute = 0;
                return;
            }
            // Other values accumulate: setting 0x01 and then 0x04 leaves 0x05.
            m_byAttribute |= byAttribute;
        }

        //  --------------------------------------------
        //  機能：属性リセット
        //  引数：byAttribute　属性
        //  戻値：なし
        //  備考：
        //  --------------------------------------------
        internal void
        ResetCharAttr(byte byAttribute)
        {
            // 0 の場合は特別扱い
            if (byAttribute == 0)
            {
                m_byAttribute |= 1;
                m_byAttribute |= 2;
                m_byAttribute |= 4;
                m_byAttribute |= 8;
                m_byAttribute |= 16;
                m_byAttribute |= 32;
                return;
            }

            // Only the given bits are cleared: stored 0x05 reset with 0x04 leaves 0x01.
            m_byAttribute &= (byte)~byAttribute;
        }

    #endregion

    }
}
