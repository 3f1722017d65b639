namespace VMTerminal
{
    /// <summary>
    /// Cursor actions, stored as bytes. Values after REGION are set explicitly, so SI is 15,
    /// INSERT_LINE is 21 and the three after it run to 24, while NONE is 100.
    /// </summary>
    internal enum CMoveType : byte
    { 
        UP = 0,
        DOWN,
        LEFT,
        RIGHT,
        POS,
        HOME,
        BK_SPACE,
        NEW_LINE ,
        IDX,
        REVERSE_IDX ,
        REGION,
        SI = 15,
        NONE = 100,
        INSERT_LINE = 21, 
        DELETE_LINE , 
        INSERT_CHAR , 
        DELETE_CHAR 
    };
    internal enum EraseMode : byte
    {
        /// <summary>
        /// Erase target: end, start or all of the line, then end, start or all of the screen.
        /// </summary>
        EOL, BOL, AOL, EOS, BOS, AOS
    };
    internal struct CURSOR_POS
    {
        internal int Row;
        internal int Column;
    }
    internal struct CURSOR_POSITION
    {
        internal int HistoryTopRow;
        internal int CursorRow;
        internal int UpRow;
    }

    //===================================================================
    //畫面的大小
    //===================================================================
    public struct DrawRect
    {
        /// <summary>
        /// Start and end bounds for rows and columns.
        /// </summary>
        internal int SRow;
        internal int ERow;
        internal int SCol;
        internal int ECol;
    };
} //end namespace 
