/*
 * Keeps a bit set of mode flags for its parent console. SetMode adds bits, ResetMode removes them,
 * IsMode tests them, and Init clears every bit.
 */
using System;

namespace Garmeto.Console
{
    class CMode : CBaseObject
    {
        private uint m_uMode;

        internal uint Mode
        {
            get { return m_uMode; }
            set { m_uMode = value; }
        }

        internal CMode (CConsole Parent)
            : base(Parent)
        {
        }

        internal override bool Init ()
        {
            m_uMode = 0;
            return true;
        }

        /// <summary>
        /// A zero query is true only when no flag is set. A nonzero query is true if any of its
        /// bits is set, so mode 0b0110 with query 0b0011 gives true.
        /// </summary>
        internal bool IsMode (UInt32 uMode)
        {
            if (m_uMode == 0 && uMode == 0) return true;
            if ((m_uMode & uMode) != 0) return true;
            return false;
        }

        internal void SetMode (UInt32 uMode)
        {
            // A zero argument clears every flag, not just a group, unlike the zero case in
            // ResetMode.
            if (uMode == 0)
            {
                m_uMode = 0;
                return;
            }
            // Flags accumulate by OR, so earlier bits stay set until ResetMode or a zero SetMode.
            m_uMode |= uMode;
        }

        internal void ResetMode (UInt32 uMode)
        {
            // A zero argument clears this fixed group of flags. A nonzero argument clears only its
            // own bits.
            if (uMode == 0)
            {
                m_uMode &= ~(uint) ModeCtrl.eBuffer;
                m_uMode &= ~(uint) ModeCtrl.eCursor;
                m_uMode &= ~(uint) ModeCtrl.eDisplayWindow;
                m_uMode &= ~(uint) ModeCtrl.eMargins;
                m_uMode &= ~(uint) ModeCtrl.eOrigin;
                m_uMode &= ~(uint) ModeCtrl.eParameter;
                m_uMode &= ~(uint) ModeCtrl.eReverse;
                m_uMode &= ~(uint) ModeCtrl.eSetCharPitch;
                m_uMode &= ~(uint) ModeCtrl.eSetLineAlign;
                m_uMode &= ~(uint) ModeCtrl.eSetLineHeight;
                m_uMode &= ~(uint) ModeCtrl.eSetTextAlign;
                m_uMode &= ~(uint) ModeCtrl.eWraparound;
                return;
            }
            // Mode 0b0111 with argument 0b0010 leaves 0b0101.
            m_uMode &= ~uMode;
        }
    }
}
