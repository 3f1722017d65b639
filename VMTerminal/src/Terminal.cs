namespace VMTerminal
{
    /// <summary>
    /// Cursor actions, stored as bytes. Values after REGION are set explicitly, so SI is 15,
    /// INSERT_LINE is 21 and the three after it run to 24, while NONE is 100.
    /// The names after DELETE_CHAR are the emulator's names for the same actions; EOR (end of a
    /// received block) is NONE, so the screen ignores it. INIT (a bare ESC [ H) is HOME.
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
        DELETE_CHAR ,
        EOR = NONE,
        XY = POS,
        INIT = HOME,
        REG = REGION,
        INS_LINE = INSERT_LINE,
        DEL_LINE = DELETE_LINE,
        INS_CHAR = INSERT_CHAR,
        DEL_CHAR = DELETE_CHAR
    };
    internal enum EraseMode : byte
    {
        /// <summary>
        /// Erase target: end, start or all of the line, then end, start or all of the screen.
        /// </summary>
        EOL, BOL, AOL, EOS, BOS, AOS
    };
    /// <summary>
    /// The screen's names for EraseMode.
    /// </summary>
    internal enum CEraseType : byte
    {
        EOL = EraseMode.EOL,
        BOL = EraseMode.BOL,
        ALL_LINE = EraseMode.AOL,
        EOS = EraseMode.EOS,
        BOS = EraseMode.BOS,
        ALL_SCREEN = EraseMode.AOS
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
