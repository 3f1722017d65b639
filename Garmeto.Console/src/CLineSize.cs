/*
 * Holds an unsigned line size for its parent console, exposed as a read-write property and set
 * back to zero by Init.
 */
using System;

namespace Garmeto.Console
{
    class CLineSize : CBaseObject
    {
        private uint m_uLineSize;

        internal uint LineSize
        {
            get { return m_uLineSize; }
            set { m_uLineSize = value; }
        }

        internal CLineSize(CConsole Parent)
            : base(Parent)
        {
        }

        internal override bool Init ()
        {
            m_uLineSize = 0;
            return true;
        }
    }
}
