/*
 * Holds the parser state for a terminal emulator that reads escape sequences: the current State,
 * which is one of the STATE_ values, named control-character codes, mode flags and a ten-character
 * argument buffer.
 */
namespace VMTerminal
{
	internal class VMEmul 
	{
		internal const int STATE_ASCII=0;
		internal const int STATE_ESCAPE=1;
		internal const int STATE_CSI=2;
		internal const int STATE_G0=3;
		internal const int STATE_G1=4;
		internal const int STATE_MODE=5;
		internal const int STATE_LINE_ATT=6;
		internal const int STATE_ON_OFF=7;

		internal const char NUL='\x0';
		internal const char ENQ='\x5';
		internal const char BEL='\x7';
		internal const char BS='\x8';
		internal const char HT='\x9';
		internal const char LF='\xA';
		internal const char VT='\xB';
		internal const char FF='\xC';
		internal const char CR='\xD';
		internal const char SO='\xE';
		internal const char SI='\xF';
		internal const char DC1='\x11';
		internal const char DC3='\x13';
		internal const char CAN='\x18';
		internal const char SUB='\x1A';
		internal const char ESC='\x1B';
		internal const char DEL='\x7F';
		internal const char CSI='\x9B';

		internal int State;
		internal bool IS_KEYPAD;
		internal bool IS_APP;
		internal bool IS_WRAP = true;	// auto-wrap (DECAWM) is on until ESC [ ? 7 l
		internal bool NEW_LINE_MODE;
		internal bool HasArgs;
		internal int ArgIndex;		
		internal char[] Args=new char[10];
		public VMEmul()
		{
		}
		/// <summary>
		/// Returns the parser to STATE_ASCII and replaces Args with a fresh zero-filled array,
		/// dropping any partial sequence. Mode flags such as IS_WRAP and NEW_LINE_MODE keep their
		/// values.
		/// </summary>
		internal void Reset()
		{
			HasArgs=false;
			Args=new char[10];
			ArgIndex=0;
			State=STATE_ASCII;
		}

	}

}
