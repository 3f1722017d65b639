///////////////////////////////////////////////////////////////////////////////
//  名前空間の定義
///////////////////////////////////////////////////////////////////////////////
using System;
using System.Windows.Forms;

namespace Garmeto.Console
{
    /// <summary>
    /// Holds two integers, Pt and Pb, behind plain read/write properties. The class adds no logic
    /// beyond zeroing them in Init.
    /// </summary>
    internal class
    CScrollingRegion : CBaseObject
    {       
        // プライベート変数定義
        private int     m_nPt;
        private int     m_nPb;

        internal int
        Pt
        {
            get { return m_nPt; }
            set { m_nPt = value; }
        }

        internal int
        Pb
        {
            get { return m_nPb; }
            set { m_nPb = value; }
        }

        //  --------------------------------------------
        //  機能：コンストラクタ
        //  引数：Parent    親クラスポインタ
        //  戻値：なし
        //  備考：
        //  --------------------------------------------
        internal
        CScrollingRegion(CConsole Parent) : base(Parent)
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
            // Both start at 0. Nothing here bounds either value or relates one to the other, so
            // any range rule must be kept by the code that sets them.
            m_nPt = 0;
            m_nPb = 0;

            return true;
        }
    }
}
