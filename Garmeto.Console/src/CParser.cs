/*
 * Turns characters from the host into terminal commands, and turns key and report identifiers into
 * the bytes sent back. Decode clears the last result, then DecodeCommand dispatches on the state
 * kept in m_ControlSequence: ESC leads to escape handling, which can move on to CSI,
 * line-attribute or G0/G1 states until a final character picks a Decode* handler. Handlers store a
 * command number and parameter list, often update the parent's mode, attribute, LED, line-size,
 * character-set or scrolling-region objects, and reset m_ControlSequence when a sequence ends or
 * is rejected. Encoding reads parent state at call time, so a cursor-key mode decoded earlier
 * changes the arrow-key bytes.
 */
using System;
using System.Collections;
using static Garmeto.Console.SControlSequence;
using static Garmeto.Console.SControlCommand;
using static Garmeto.Console.SMode;
using static Garmeto.Console.SLED;
using static Garmeto.Console.SLineSize;
using static Garmeto.Console.SCharacterAttribute;
using static Garmeto.Console.SCharacterSet;
using static Garmeto.Console.SControlResponse;

namespace Garmeto.Console
{
	/// <summary>
	/// The only state carried between calls is m_ControlSequence; the command and parameter list
	/// describe just the character most recently passed to Decode.
	/// </summary>
	internal class CParser : CBaseObject
	{
		/// <summary>
		/// Single-bit mode values for private modes 5 to 9, passed to the parent's SetMode and
		/// ResetMode beside the CONSOLE_MODE_ values from SMode.
		/// </summary>
		private const uint	MODE_REVERSE_VIDEO		= 32;
		private const uint	MODE_ORIGIN				= 64;
		private const uint	MODE_WRAPAROUND			= 128;
		private const uint	MODE_AUTO_REPEAT		= 256;
		private const uint	MODE_SCREEN_DUMP		= 512;
		/// <summary>
		/// Command number reported for private mode 5 in both the set and the reset branch of
		/// DecodeModes.
		/// </summary>
		private const uint	COMMAND_REVERSE_VIDEO	= 46;

		/// <summary>
		/// Carries the current sequence state and the numbers collected so far from one character
		/// to the next; every handler that completes or rejects a sequence calls its Init.
		/// </summary>
		private CControlSequence	m_ControlSequence;
		/// <summary>
		/// Result of the latest Decode call; Decode sets it to 0 first, so 0 means no command was
		/// produced for that character.
		/// </summary>
		private uint				m_uControlCommand;
		/// <summary>
		/// Parameters of the latest command; the same list object is cleared and refilled on each
		/// Decode call.
		/// </summary>
		private ArrayList			m_lstParameter;
		
		/// <summary>
		/// Valid only until the next Decode call, which overwrites it.
		/// </summary>
		internal uint	ContronCommand	{ get{return m_uControlCommand;} }
		/// <summary>
		/// Returns the live list rather than a copy, so a caller that keeps it sees it cleared and
		/// refilled by the next Decode; read its values before decoding further.
		/// </summary>
		internal ArrayList	CommandParameter	{ get{return m_lstParameter;} }

		/// <summary>
		/// Creates the sequence state and parameter list; Init resets the sequence state
		/// separately.
		/// </summary>
		internal CParser( CConsole Parent ) : base( Parent )
		{
			m_ControlSequence = new CControlSequence();
			m_lstParameter = new ArrayList();
		}
		
		/// <summary>
		/// Resets only the sequence state; the parameter list and last command are left as they are
		/// until the next Decode.
		/// </summary>
		internal override bool Init()
		{
			m_ControlSequence.Init();
			return true;
		}

		/// <summary>
		/// After this both fields are null, so a later Decode call throws a NullReferenceException
		/// when it clears the list.
		/// </summary>
		internal override void Exit()
		{
			m_ControlSequence = null;
			m_lstParameter.Clear();
			m_lstParameter = null;
		}

		/// <summary>
		/// Entry point for one incoming character. Clearing the command and list first means
		/// handlers only append, and a character that is merely stored as part of an unfinished
		/// sequence returns true with command 0 and an empty list. False comes from an idle-state
		/// character that is not in the control-character table and from several rejection paths.
		/// </summary>
		internal bool Decode( char c )
		{
			m_uControlCommand = 0;
			m_lstParameter.Clear();
			return DecodeCommand( c );
		}

		#region Decoding
		/// <summary>
		/// Routes the character by the state left from earlier characters, so the same character
		/// means different things depending on what preceded it: 'D' right after ESC is index,
		/// while after ESC [ it moves the cursor back.
		/// </summary>
		private bool DecodeCommand( char c )
		{
			switch( m_ControlSequence.Sequence )
			{
				case CONTROL_SEQUENCE_SEQ_IDLE:
					// ESC only changes state here; nothing is reported until the characters that
					// follow complete a sequence.
					if( c == (char)0x1b ) //ESC
					{
						m_ControlSequence.Sequence = CONTROL_SEQUENCE_SEQ_ESC;
						return( true );
					}
					else
					{
						// Any other character in this state is tried as a C0 control; characters
						// not in that table return false.
						return( DecodeControlCharacter( c ) );
					}

				case CONTROL_SEQUENCE_SEQ_ESC:
					return( DecodeESC( c ) );
					
				case CONTROL_SEQUENCE_SEQ_CSI:
					return( DecodeCSI( c ) );
					
				case CONTROL_SEQUENCE_SEQ_LINE_ATT:
					return( DecodeATT( c ) );

				case CONTROL_SEQUENCE_SEQ_G0_CS:
					return( DecodeG0( c ) );
					
				case CONTROL_SEQUENCE_SEQ_G1_CS:
					return( DecodeG1( c ) );
				
				// An unknown state is reset and the character is refused.
				default:
					m_ControlSequence.Init();
					return false;
			}
		}

		/// <summary>
		/// Handles the character right after ESC. Single-character escapes are decoded at once;
		/// '#', '(', ')' and '[' only switch state and wait for more characters.
		/// </summary>
		private bool DecodeESC( char c )
		{
			switch( c )
			{
				// These handlers run with the ESC state still set, which is how
				// DecodeCursorMovement tells ESC D from ESC [ D.
				case '7':	// save cursor position,
				case '8':	// ESC 7 <- -> ESC 8
				case 'D':	// ESC D
				case 'E':	// equals to CR + IND
				case 'M':
					return( DecodeCursorMovement( c ) );

				case 'H':	// ESC H
					return( DecodeTABStops( c ) );

				// DecodeModes sees the ESC state rather than CSI, so it takes its keypad branch
				// for these four characters.
				case '1':
				case '2':
				case '=':	// ESC NaK, ESC SYN, ESC=, ESC>
				case '>':
					return( DecodeModes( c ) );

				case '#':	// ESC # <- -> ESC 3, ESC 4, ESC 5, ESC 6
					m_ControlSequence.Sequence = CONTROL_SEQUENCE_SEQ_LINE_ATT;
					return( true );
				
				case '(':	// ESC ( <- -> ESC 0, ESC 1, ESC 2, ESC A, ESC B
					m_ControlSequence.Sequence = CONTROL_SEQUENCE_SEQ_G0_CS;
					return( true );

				case ')':	// ESC ) <- -> ESC 0, ESC 1, ESC 2, ESC A, ESC B
					m_ControlSequence.Sequence = CONTROL_SEQUENCE_SEQ_G1_CS;
					return( true );

				// Marking a new parameter here makes the first digit that follows begin a fresh
				// parameter.
				case '[':	// ESC [
					m_ControlSequence.Sequence = CONTROL_SEQUENCE_SEQ_CSI;
					m_ControlSequence.NewParam = true;
					return( true );

				// An unknown escape is dropped and still reported as consumed, with command 0.
				default:
					m_ControlSequence.Init();
					return( true );
			}
		}

		/// <summary>
		/// Handles each character after ESC [ until a final letter arrives; digits and separators
		/// keep the state at CSI so parameters accumulate across Decode calls.
		/// </summary>
		private bool DecodeCSI( char c )
		{
			switch( c )
			{
				// The next digit starts another parameter, as in ESC [ 5 ; 10 H.
				case ';':	// ESC [ Ps ; Ps
					m_ControlSequence.NewParam = true;
					return( true );

				// 'D' and 'H' are also valid final characters in the ESC state;
				// DecodeCursorMovement checks that the state is CSI to pick these meanings.
				case 'A':	// ESC [ Pn A	CUU
				case 'B':	// ESC [ Pn B	CUD
				case 'C':	// ESC [ Pn C	CUF
				case 'D':	// ESC [ Pn D	CUB
				case 'H':	// ESC [ Pn H	CUP
				case 'f':	// ESC [ Pn f	HVP
					return( DecodeCursorMovement( c ) );

				case 'm':	// ESC [ Ps m
					return( DecodeCharacterAttributes() );
				
				case 'J':	// ESC [ Pn J
				case 'K':	// ESC [ Pn K
					return( DecodeErasing( c ) );

				case 'q':	// ESC [ Ps q
					return( DecodeProgrammableLEDs() );

				case 'r':	// ESC [ Pt ; Pb r
					return( DecodeScrollingRegion() );

				case 'g':	// ESC [ Ps g		TBC
					return( DecodeTABStops( c ) );

				case 'h':	// ESC [ Ps h		SM
				case 'l':	// ESC [ Ps l		RM
					return( DecodeModes( c ) );

				// All three go to DecodeReports; only 'c' and 'n' produce a command.
				case 'R':	// ESC [ Pn ; Pn R
				case 'c':	// ESC [ ? 1 ; Ps c	DA
				case 'n':	// ESC [ Ps n	DSR
					return( DecodeReports( c ) );

				// ESC [ 3 P becomes DCH with list [3]; without a number DecodeEdit supplies 1.
				case '@':	// ESC [ P@ PI
				case 'L':	// ESC [ P@ L
				case 'M':	// ESC [ P@ M
				case 'P':	// ESC [ P@ P
					return( DecodeEdit( c ) );

				default:
					// Digits build up the current parameter inside m_ControlSequence; any other
					// character below '@' not matched above, such as '?', is dropped while the
					// sequence stays in CSI state. This is how ESC [ ? 1 c and ESC [ ? 25 h reach
					// their final letter with only the numbers kept. An unknown final byte ('@' and
					// above) ends the sequence.
					if( ( c >= '0' )&&( c <= '9' ) )
					{
						m_ControlSequence.SetParam( c );
						m_ControlSequence.NewParam = false;
					}
					else if( c >= '@' )
					{
						m_ControlSequence.Init();
					}
					return( true );
			}
		}

		/// <summary>
		/// Runs after ESC #; the next character picks the line size, and anything other than 3 to 6
		/// ends the sequence with false.
		/// </summary>
		private bool DecodeATT( char c )
		{
			switch( c )
			{
				case '3':
				case '4':
				case '5':
				case '6':
					return( DecodeLineSize( c ) );

				default:
					m_ControlSequence.Init();
					return( false );
			}
		}

		/// <summary>
		/// Runs after ESC (; accepted characters are decoded by DecodeCharacterSet while the state
		/// is still G0, which is what makes it write G0.
		/// </summary>
		private bool DecodeG0( char c )
		{
			switch( c )
			{
				case '0':
				case '1':
				case '2':
				case 'A':
				case 'B':
					return( DecodeCharacterSet( c ) );

				default:
					m_ControlSequence.Init();
					return( false );
			}
		}

		/// <summary>
		/// Same accepted characters as DecodeG0; the G1 state still set when DecodeCharacterSet
		/// runs sends the result to G1.
		/// </summary>
		private bool DecodeG1( char c )
		{
			switch( c )
			{
				case '0':
				case '1':
				case '2':
				case 'A':
				case 'B':
					return( DecodeCharacterSet( c ) );

				default:
					m_ControlSequence.Init();
					return( false );
			}
		}
				
		/// <summary>
		/// Maps a single C0 control to a command number. SO and SI also switch the parent's active
		/// character set right away, not just report it. Recognized controls reset the sequence
		/// state; an unlisted character returns false and leaves the state untouched.
		/// </summary>
		private bool DecodeControlCharacter( char c )
		{
			switch( c )
			{
				case '\0':		// Null
					m_uControlCommand = CONTROL_C0_NUL;
					break;

				case (char)0x05:		// ENQ
					m_uControlCommand = CONTROL_C0_ENQ;
					break;
					
				case (char)0x07:	// Bell
					m_uControlCommand = CONTROL_C0_BEL;
					break;

				case (char)0x08:	// BackSpace
					m_uControlCommand = CONTROL_C0_BS;
					break;
				
				case '\t':		// TAB
					m_uControlCommand = CONTROL_C0_HT;
					break;
					
				case '\n':		// LineFeed
					m_uControlCommand = CONTROL_C0_LF;
					break;
				
				case (char)0x0B:		// VT has the same function as LF
					m_uControlCommand = 7;
					break;
				
				case (char)0x0C:		// FF has the same function as LF
					m_uControlCommand = CONTROL_C0_FF;
					break;

				case (char)0x0D:	// C-m, Carriage return
					m_uControlCommand = CONTROL_C0_CR;
					break;
				
				// The parent's active set is changed here, so it already holds G1 when the caller
				// handles CONTROL_C0_SO.
				case (char)0x0E:	// SO, select character set G1
					m_uControlCommand = CONTROL_C0_SO;
					m_Parent.CharacterSet.Set = CHARACTER_SET_G1_ALPHABET;
					break;

				case (char)0x0F:	// SI, select character set G0
					m_uControlCommand = CONTROL_C0_SI;
					m_Parent.CharacterSet.Set = CHARACTER_SET_G0_ALPHABET;
					break;

				case (char)0x11:	// XON, DC1
					m_uControlCommand = CONTROL_C0_DC1;
					break;

				case (char)0x13:	// XOFF, DC3
					m_uControlCommand = CONTROL_C0_DC3;
					break;

				case (char)0x18:	// CAN
					m_uControlCommand = CONTROL_C0_CAN;
					break;

				case (char)0x1A:	// SUB
					m_uControlCommand = CONTROL_C0_SUB;
					break;
				
				case (char)0x1B:	// ESC
					m_uControlCommand = CONTROL_C0_ESC;
					break;

				case (char)0x7F:	// DEL, no command
					m_uControlCommand = CONTROL_C0_DEL;
					break;

				// Printable characters land here too, so false in the idle state marks a character
				// that is not one of these controls.
				default:
					return( false );
			}
			m_ControlSequence.Init();
			return( true );
		}

		/// <summary>
		/// Serves both ESC and CSI forms; the current state decides whether the letter is a CSI
		/// cursor move with parameters or a bare escape such as index, next line, reverse index,
		/// save or restore cursor.
		/// </summary>
		private bool DecodeCursorMovement( char c )
		{
			if( m_ControlSequence.IsSequence( CONTROL_SEQUENCE_SEQ_CSI ) )
			{
				switch( c )
				{
					case 'A':
						m_uControlCommand = CONTROL_CSI_CUU;
						// A missing count becomes 1, so ESC [ A adds 1 and ESC [ 4 A adds 4; an
						// explicit 0 is passed on as 0.
						if( m_ControlSequence.ParamCount <= 0 )
						{
							m_lstParameter.Add( 1 );
						}
						else
						{
							m_lstParameter.Add( m_ControlSequence[0] );
						}
						break;

					case 'B':
						m_uControlCommand = CONTROL_CSI_CUD;
						if( m_ControlSequence.ParamCount <= 0 )
						{
							m_lstParameter.Add( 1 );
						}
						else
						{
							m_lstParameter.Add( m_ControlSequence[0] );
						}
						break;

					case 'C':
						m_uControlCommand = CONTROL_CSI_CUF;
						if( m_ControlSequence.ParamCount <= 0 )
						{
							m_lstParameter.Add( 1 );
						}
						else
						{
							m_lstParameter.Add( m_ControlSequence[0] );
						}
						break;

					case 'D':	// ESC [ Pn D	CUB
						m_uControlCommand = CONTROL_CSI_CUB;
						if( m_ControlSequence.ParamCount <= 0 )
						{
							m_lstParameter.Add( 1 );
						}
						else
						{
							m_lstParameter.Add( m_ControlSequence[0] );
						}
						break;

					case 'H':	// ESC [ Pn H	CUP
						m_uControlCommand = CONTROL_CSI_CUP;

						if( m_ControlSequence.ParamCount <= 0 )
						{
							break;
						}
						// CUP arrives 1-based and is stored 0-based, clamped so a 0 or missing
						// parameter still gives row or column 0; for example ESC [ 5 ; 10 H gives
						// parameters 4 and 9. Without parameters no position is added and callers
						// see an empty list.
						m_lstParameter.Add( ( m_ControlSequence[ 0 ] - 1 ) < 0 ? 0 : ( m_ControlSequence[ 0 ] - 1 ) );
						m_lstParameter.Add( ( m_ControlSequence[ 1 ] - 1 ) < 0 ? 0 : ( m_ControlSequence[ 1 ] - 1 ) );
						break;

					case 'f':	// ESC [ Pn f	HVP
						m_uControlCommand = CONTROL_CSI_HVP;

						if( m_ControlSequence.ParamCount <= 0 )
						{
							break;
						}
						// Same as CUP.
						m_lstParameter.Add( ( m_ControlSequence[ 0 ] - 1 ) < 0 ? 0 : ( m_ControlSequence[ 0 ] - 1 ) );
						m_lstParameter.Add( ( m_ControlSequence[ 1 ] - 1 ) < 0 ? 0 : ( m_ControlSequence[ 1 ] - 1 ) );
						break;

					default:
						m_ControlSequence.Init();
						return( false );

				}
			}
			else	// 7, 8, D, E, M
			{
				// These escapes carry no parameters, so the list stays empty.
				switch( c )
				{
					case 'D':
						m_uControlCommand = CONTROL_CSI_IND;
						break;
						
					case 'E':
						m_uControlCommand = CONTROL_CSI_NEL;
						break;

					case 'M':
						m_uControlCommand = CONTROL_CSI_RI;
						break;

					case '7':
						m_uControlCommand = CONTROL_CSI_SC;
						break;

					case '8':
						m_uControlCommand = CONTROL_CSI_RC;
						break;

					default:
						m_ControlSequence.Init();
						return( false );
				}
			}

			// Ends the sequence after any accepted movement so the next character is decoded from
			// the start.
			m_ControlSequence.Init();
			return( true );
		}

		/// <summary>
		/// Insert and delete line or character commands from CSI; each takes one count, 1 when none
		/// was given, so ESC [ L adds 1 and ESC [ 2 M adds 2.
		/// </summary>
		private bool DecodeEdit( char c )
		{
			switch( c )
			{
				case 'L':
					m_uControlCommand = CONTROL_CSI_IL;
					if( m_ControlSequence.ParamCount <= 0 )
					{
						m_lstParameter.Add( 1 );
					}
					else
					{
						m_lstParameter.Add( m_ControlSequence[ 0 ] );
					}
					break;

				case 'M':
					m_uControlCommand = CONTROL_CSI_DL;
					if( m_ControlSequence.ParamCount <= 0 )
					{
						m_lstParameter.Add( 1 );
					}
					else
					{
						m_lstParameter.Add( m_ControlSequence[ 0 ] );
					}
					break;

				case 'P':
					m_uControlCommand = CONTROL_CSI_DCH;
					if( m_ControlSequence.ParamCount <= 0 )
					{
						m_lstParameter.Add( 1 );
					}
					else
					{
						m_lstParameter.Add( m_ControlSequence[ 0 ] );
					}
					break;

				case '@':
					m_uControlCommand = CONTROL_CSI_ICH;
					if( m_ControlSequence.ParamCount <= 0 )
					{
						m_lstParameter.Add( 1 );
					}
					else
					{
						m_lstParameter.Add( m_ControlSequence[ 0 ] );
					}
					break;

				default:
					return( false );
			}
			m_ControlSequence.Init();
			return( true );

		}

		/// <summary>
		/// Runs on the digit after ESC #. The size itself is stored on the parent's line-size
		/// object before CONTROL_ESC_DECLSZ is returned, and no parameter is added to the list.
		/// </summary>
		private bool DecodeLineSize( char c )
		{
			switch( c )
			{
				case '3':
					m_Parent.LineSize.LineSize = LINE_ATTRIBUTE_DOUBLE_TOP;
					break;

				case '4':
					m_Parent.LineSize.LineSize = LINE_ATTRIBUTE_DOUBLE_BOTTOM;
					break;

				case '5':
					m_Parent.LineSize.LineSize = LINE_ATTRIBUTE_SINGLE;
					break;

				case '6':
					m_Parent.LineSize.LineSize = LINE_ATTRIBUTE_DOUBLE_WIDTH;
					break;

				default:
					m_Parent.LineSize.Init();
					m_ControlSequence.Init();
					return( false );
			}
			m_uControlCommand = CONTROL_ESC_DECLSZ;
			m_ControlSequence.Init();
			return( true );
		}

		/// <summary>
		/// Applies each SGR parameter to the parent's character attributes in order and lists the
		/// values. Order matters: ESC [ 1 ; 0 m ends with the attributes reset, while ESC [ 0 ; 1 m
		/// resets them first and then sets bold.
		/// </summary>
		private bool DecodeCharacterAttributes()
		{
			int nParam = m_ControlSequence.ParamCount;

			// A bare ESC [ m resets the attributes and still returns CONTROL_CSI_SGR, with an
			// empty list.
			if( nParam <= 0 )
			{
				m_Parent.CharacterAttribute.Init();
			}

			for( int i = 0; i < nParam; i++ )
			{
				// Each value is added to the list before the switch, so on an unsupported value
				// the list still holds the values before it while the attributes are reset and
				// the sequence is consumed.
				int n = m_ControlSequence[ i ];
				m_lstParameter.Add( n );
				switch( n )
				{
					case 0: //normal
						m_Parent.CharacterAttribute.Init();
						break;
						
					case 1: //bold
						m_Parent.CharacterAttribute.SetCharAttr( CHARACTER_ATTRIBUTE_BOLD );
						break;

					case 2: //dim
						m_Parent.CharacterAttribute.SetCharAttr( CHARACTER_ATTRIBUTE_DIM );
						break;

					case 4: //underscore
						m_Parent.CharacterAttribute.SetCharAttr( CHARACTER_ATTRIBUTE_UNDERSCORE );
						break;

					case 5: //blink
						m_Parent.CharacterAttribute.SetCharAttr( CHARACTER_ATTRIBUTE_BLINK );
						break;

					case 7: //reverse
						m_Parent.CharacterAttribute.SetCharAttr( CHARACTER_ATTRIBUTE_REVER );
						break;

					case 8: //conceal
						m_Parent.CharacterAttribute.SetCharAttr( CHARACTER_ATTRIBUTE_CONCEAL );
						break;

					// Foreground codes 30 to 37 map in order to colour numbers 4 to 11, the code
					// minus 26; ESC [ 31 m sets ForeColor 5.
					case 30: // these are 'standard' ANSI colours
						m_Parent.CharacterAttribute.ForeColor = 4;
						break;

					case 31:
						m_Parent.CharacterAttribute.ForeColor = 5;
						break;

					case 32:
						m_Parent.CharacterAttribute.ForeColor = 6;
						break;

					case 33:
						m_Parent.CharacterAttribute.ForeColor = 7;
						break;

					case 34:
						m_Parent.CharacterAttribute.ForeColor = 8;
						break;

					case 35:
						m_Parent.CharacterAttribute.ForeColor = 9;
						break;

					case 36:
						m_Parent.CharacterAttribute.ForeColor = 10;
						break;

					case 37:
						m_Parent.CharacterAttribute.ForeColor = 11;
						break;

					// Background codes 40 to 47 map to the same 4 to 11 range, the code minus 36;
					// ESC [ 44 m sets BackColor 8.
					case 40:
						m_Parent.CharacterAttribute.BackColor = 4;
						break;

					case 41:
						m_Parent.CharacterAttribute.BackColor = 5;
						break;

					case 42:
						m_Parent.CharacterAttribute.BackColor = 6;
						break;

					case 43:
						m_Parent.CharacterAttribute.BackColor = 7;
						break;

					case 44:
						m_Parent.CharacterAttribute.BackColor = 8;
						break;

					case 45:
						m_Parent.CharacterAttribute.BackColor = 9;
						break;

					case 46:
						m_Parent.CharacterAttribute.BackColor = 10;
						break;

					case 47:
						m_Parent.CharacterAttribute.BackColor = 11;
						break;


					// The command is never set on this path, so it stays 0; ESC [ 1 ; 3 m gives
					// command 0, list [1, 3], and reset attributes.
					default:
						m_Parent.CharacterAttribute.Init();
						m_ControlSequence.Init();
						return( true );
				}
			}
			// Reached only when every parameter was supported, or when there were none.
			m_uControlCommand = CONTROL_CSI_SGR;
			m_ControlSequence.Init();
			return( true );
		}

		/// <summary>
		/// Handles ED and EL with one selector taken from the first parameter only, so ESC [ 2 J
		/// adds 2 and any later parameters are ignored.
		/// </summary>
		private bool DecodeErasing( char c )
		{
			if( m_ControlSequence.ParamCount <= 0 )
			{
				// 没有参数的时候，们认为是0;
				m_lstParameter.Add( 0 );
			}
			else
			{
				m_lstParameter.Add( m_ControlSequence[ 0 ] );
			}

			switch( c )
			{
				case 'K':			// Erase in Line
					m_uControlCommand = CONTROL_CSI_EL;
					break;

				case 'J':			// Erase in Display
					m_uControlCommand = CONTROL_CSI_ED;
					break;

				default:
					m_ControlSequence.Init();
					return( false );
			}


			m_ControlSequence.Init();
			return( true );
		}

		/// <summary>
		/// Programmable LEDs. Values apply in order: 0 calls LED.Init and 1 to 4 call SetLED with
		/// L1 to L4, so ESC [ 0 ; 2 q resets the LEDs and then sets L2.
		/// </summary>
		private bool DecodeProgrammableLEDs()
		{
			// With no parameters the LEDs are reset and the list gets 0, giving callers the same
			// list as ESC [ 0 q.
			if( m_ControlSequence.ParamCount <= 0 )
			{
				m_Parent.LED.Init();
				m_lstParameter.Add( 0 );
			}

			for( int i = 0; i < m_ControlSequence.ParamCount; i++ )
			{
				int n = m_ControlSequence[ i ];
				m_lstParameter.Add( n );
				switch( n )
				{
					case 0:
						m_Parent.LED.Init();
						break;

					case 1:
						m_Parent.LED.SetLED( CONSOLE_LED_L1 );
						break;

					case 2:
						m_Parent.LED.SetLED( CONSOLE_LED_L2 );
						break;

					case 3:
						m_Parent.LED.SetLED( CONSOLE_LED_L3 );
						break;

					case 4:
						m_Parent.LED.SetLED( CONSOLE_LED_L4 );
						break;

					// An unsupported value resets the LEDs and returns false with command 0; the
					// list keeps the values up to and including this one.
					default:
						m_Parent.LED.Init();
						m_ControlSequence.Init();
						return( false );
				}
			}
			m_uControlCommand = CONTROL_CSI_DECLL;
			m_ControlSequence.Init();
			return( true );
		}

		/// <summary>
		/// Final step of ESC ( or ESC ). Each case checks whether the state is G0 and otherwise
		/// writes G1, and the command number repeats that check afterwards, so the sequence state
		/// must not be reset before the end.
		/// </summary>
		private bool DecodeCharacterSet( char c )
		{
			switch( c )
			{
				case 'A':	// United Kingdom (UK)
					if( m_ControlSequence.IsSequence( CONTROL_SEQUENCE_SEQ_G0_CS ) )
					{
						m_Parent.CharacterSet.SetG0( CHARACTER_SET_UNITED_KINGDOM );
					}
					else
					{
						m_Parent.CharacterSet.SetG1( CHARACTER_SET_UNITED_KINGDOM );
					}
					break;

				case 'B':	// ASCII Set
					if( m_ControlSequence.IsSequence( CONTROL_SEQUENCE_SEQ_G0_CS ) )
					{
						m_Parent.CharacterSet.SetG0( CHARACTER_SET_ASCII );
					}
					else
					{
						m_Parent.CharacterSet.SetG1( CHARACTER_SET_ASCII );
					}
					break;

				case '0':	// Special characters
					if( m_ControlSequence.IsSequence( CONTROL_SEQUENCE_SEQ_G0_CS ) )
					{
						m_Parent.CharacterSet.SetG0( CHARACTER_SET_SPECIAL );
					}
					else
					{
						m_Parent.CharacterSet.SetG1( CHARACTER_SET_SPECIAL );
					}
					break;

				case '1':	// Alternate character ROM, standard characters
					if( m_ControlSequence.IsSequence( CONTROL_SEQUENCE_SEQ_G0_CS ) )
					{
						m_Parent.CharacterSet.SetG0( CHARACTER_SET_ALTERANATE_CHARACTER_ROM_STANDARD_CHARACTERS );
					}
					else
					{
						m_Parent.CharacterSet.SetG1( CHARACTER_SET_ALTERANATE_CHARACTER_ROM_STANDARD_CHARACTERS );
					}
					break;

				case '2':	// Alternate character ROM, special characters
					if( m_ControlSequence.IsSequence( CONTROL_SEQUENCE_SEQ_G0_CS ) )
					{
						m_Parent.CharacterSet.SetG0( CHARACTER_SET_ALTERANATE_CHARACTER_ROM_SPECIAL_CHARACTERS );
					}
					else
					{
						m_Parent.CharacterSet.SetG1( CHARACTER_SET_ALTERANATE_CHARACTER_ROM_SPECIAL_CHARACTERS );
					}
					break;

				default:
					m_Parent.CharacterSet.Init();
					m_ControlSequence.Init();
					return( false );
			}
			// No parameters are added; the chosen set is already stored on the parent.
			if( m_ControlSequence.IsSequence( CONTROL_SEQUENCE_SEQ_G0_CS ) )
			{
				m_uControlCommand = CONTROL_ESC_SCS_G0;
			}
			else
			{
				m_uControlCommand = CONTROL_ESC_SCS_G1;
			}
			m_ControlSequence.Init();
			return( true );
		}

		/// <summary>
		/// Sets the parent's scrolling region from ESC [ Pt ; Pb r, converting both rows from
		/// 1-based to 0-based. Any count other than two, including ESC [ r and a single number,
		/// resets the region instead.
		/// </summary>
		private bool DecodeScrollingRegion()
		{
			int nParam = m_ControlSequence.ParamCount;
			if( nParam != 2 )
			{
				m_Parent.ScrollingRegion.Init();
			}
			else
			{
				// ESC [ 5 ; 20 r stores Pt 4 and Pb 19; a 0 parameter is clamped to 0, the same as
				// 1.
				m_Parent.ScrollingRegion.Pt = ( m_ControlSequence[ 0 ] - 1 ) < 0 ? 0 : ( m_ControlSequence[ 0 ] - 1 );
				m_Parent.ScrollingRegion.Pb = ( m_ControlSequence[ 1 ] - 1 ) < 0 ? 0 : ( m_ControlSequence[ 1 ] - 1 );
			}

			// The list reads the values back from the parent, so after a reset it reports whatever
			// the region's Init left there.
			m_lstParameter.Add( m_Parent.ScrollingRegion.Pt );
			m_lstParameter.Add( m_Parent.ScrollingRegion.Pb );

			m_uControlCommand = CONTROL_CSI_DECSTBM;
			m_ControlSequence.Init();
			return( true );
		}

		/// <summary>
		/// Checks the letter against the state and ends the sequence; it sets no command or
		/// parameter, so both ESC H and ESC [ g return true with command 0.
		/// </summary>
		private bool DecodeTABStops( char c )
		{
			if( m_ControlSequence.IsSequence( CONTROL_SEQUENCE_SEQ_ESC ) )
			{
				switch( c )
				{
					case 'H':
						break;

					default:
						m_ControlSequence.Init();
						return( false );
				}
			}
			else
			{
				switch( c )
				{
					case 'g':
						break;

					default:
						m_ControlSequence.Init();
						return( false );
				}
			}
			m_ControlSequence.Init();
			return( true );
		}

		/// <summary>
		/// Sets or resets parent modes. The CSI branch uses only the first parameter and the final
		/// letter; the ESC branch covers ESC 1, ESC 2, ESC = and ESC &gt;.
		/// </summary>
		private bool DecodeModes( char c )
		{
			if( m_ControlSequence.IsSequence( CONTROL_SEQUENCE_SEQ_CSI ) )		// ^[[v/^[[L
			{
				// ESC [ h with no number calls Mode.Init, ends the sequence and returns true with
				// command 0.
				if( m_ControlSequence.ParamCount <= 0 )
				{
					m_Parent.Mode.Init();
					m_ControlSequence.Init();
					return( true );
				}

				// Later parameters are ignored, so ESC [ ? 1 ; 25 h changes only mode 1, and ESC [
				// 1 h and ESC [ ? 1 h reach the same case.
				int code = m_ControlSequence[ 0 ];
				switch( c )
				{
					// Each recognized code sets its parent mode and adds 1; the matching 'l' case
					// resets it and adds 0, so one command number serves both directions and the
					// list value tells them apart.
					case 'h':
						switch( code )
						{
							case 20:	// linefeed newline
								m_Parent.Mode.SetMode( CONSOLE_MODE_LMN );
								m_uControlCommand = CONTROL_CSI_CSRM;
								m_lstParameter.Add( 1 );
								break;
							
							case 1:		// cursor key application
								m_Parent.Mode.SetMode( CONSOLE_MODE_CKM );
								m_uControlCommand = CONTROL_CSI_CRM;
								m_lstParameter.Add( 1 );
								break;
							
							case 2:		// strict vt52 mode
								m_Parent.Mode.SetMode( CONSOLE_MODE_ANM );
								m_uControlCommand = CONTROL_CSI_ARM;
								m_lstParameter.Add( 1 );
								break;
							
							case 3:		// 132-column
								m_Parent.Mode.SetMode( CONSOLE_MODE_COLM );
								m_uControlCommand = CONTROL_CSI_DECCOLM;
								m_lstParameter.Add( 1 );
								break;
							
							case 4:		// smooth scrolling
								m_Parent.Mode.SetMode( CONSOLE_MODE_SCLM );
								m_uControlCommand = CONTROL_CSI_DECSCLM;
								m_lstParameter.Add( 1 );
								break;
							
							case 5:		// reverse video
								m_Parent.Mode.SetMode( MODE_REVERSE_VIDEO );
								m_uControlCommand = COMMAND_REVERSE_VIDEO;
								m_lstParameter.Add( 1 );
								break;
							
							case 6:		// origin mode absolute
								m_Parent.Mode.SetMode( MODE_ORIGIN );
								m_uControlCommand = CONTROL_CSI_DECOM;
								m_lstParameter.Add( 1 );
								break;
							
							case 7:		// wraparound
								m_Parent.Mode.SetMode( MODE_WRAPAROUND );
								m_uControlCommand = CONTROL_CSI_DECAWM;
								m_lstParameter.Add( 1 );
								break;
							
							case 8:		// auto-repeat
								m_Parent.Mode.SetMode( MODE_AUTO_REPEAT );
								m_uControlCommand = CONTROL_CSI_DECARM;
								m_lstParameter.Add( 1 );
								break;
							
							case 9:		// screen dump
								m_Parent.Mode.SetMode( MODE_SCREEN_DUMP );
								m_uControlCommand = CONTROL_CSI_DECSDM;
								m_lstParameter.Add( 1 );
								break;
							
							case 25:	// cursor enable
								m_Parent.Mode.SetMode( CONSOLE_MODE_DECTCEM );
								m_uControlCommand = CONTROL_CSI_DECTCEM;
								m_lstParameter.Add( 1 );
								break;
							
							// Codes 10, 12, 16 and 42 are accepted with CONTROL_C0_NUL and no
							// parameter, and the parent modes are left untouched.
							case 10:	// ESC [ 1 0 h
								m_uControlCommand = CONTROL_C0_NUL;
								break;

							case 12:	// ESC [ 1 2 h
								m_uControlCommand = CONTROL_C0_NUL;
								break;

							case 16:	// ESC [ 1 6 h
								m_uControlCommand = CONTROL_C0_NUL;
								break;

							case 42:	// ESC [ 4 2 h
								m_uControlCommand = CONTROL_C0_NUL;
								break;

							// An unknown mode number calls Mode.Init, ends the sequence and still
							// returns true, with command 0.
							default:
								m_Parent.Mode.Init();
								m_ControlSequence.Init();
								return( true );
						}
						break;
					
					case 'l':
						switch( code )
						{
							case 20:	// linefeed newline
								m_Parent.Mode.ResetMode( CONSOLE_MODE_LMN );
								m_uControlCommand = CONTROL_CSI_CSRM;
								m_lstParameter.Add( 0 );
								break;
							
							case 1:		// cursor key application
								m_Parent.Mode.ResetMode( CONSOLE_MODE_CKM );
								m_uControlCommand = CONTROL_CSI_CRM;
								m_lstParameter.Add( 0 );
								break;
							
							case 2:		// strict vt52 mode
								m_Parent.Mode.ResetMode( CONSOLE_MODE_ANM );
								m_uControlCommand = CONTROL_CSI_ARM;
								m_lstParameter.Add( 0 );
								break;
							
							case 3:		// 132-column
								m_Parent.Mode.ResetMode( CONSOLE_MODE_COLM );
								m_uControlCommand = CONTROL_CSI_DECCOLM;
								m_lstParameter.Add( 0 );
								break;
							
							case 4:		// smooth scrolling
								m_Parent.Mode.ResetMode( CONSOLE_MODE_SCLM );
								m_uControlCommand = CONTROL_CSI_DECSCLM;
								m_lstParameter.Add( 0 );
								break;
							
							case 5:		// reverse video
								m_Parent.Mode.ResetMode( MODE_REVERSE_VIDEO );
								m_uControlCommand = COMMAND_REVERSE_VIDEO;
								m_lstParameter.Add( 0 );
								break;
							
							case 6:		// origin mode absolute
								m_Parent.Mode.ResetMode( MODE_ORIGIN );
								m_uControlCommand = CONTROL_CSI_DECOM;
								m_lstParameter.Add( 0 );
								break;
							
							case 7:		// wraparound
								m_Parent.Mode.ResetMode( MODE_WRAPAROUND );
								m_uControlCommand = CONTROL_CSI_DECAWM;
								m_lstParameter.Add( 0 );
								break;
							
							case 8:		// auto-repeat
								m_Parent.Mode.ResetMode( MODE_AUTO_REPEAT );
								m_uControlCommand = CONTROL_CSI_DECARM;
								m_lstParameter.Add( 0 );
								break;
							
							case 9:		// screen dump
								m_Parent.Mode.ResetMode( MODE_SCREEN_DUMP );
								m_uControlCommand = CONTROL_CSI_DECSDM;
								m_lstParameter.Add( 0 );
								break;
							
							case 25:	// cursor enable
								m_Parent.Mode.ResetMode( CONSOLE_MODE_DECTCEM );
								m_uControlCommand = CONTROL_CSI_DECTCEM;
								m_lstParameter.Add( 0 );
								break;
							
							case 10:	// ESC [ 1 0 l
								m_uControlCommand = CONTROL_C0_NUL;
								break;

							case 12:	// ESC [ 1 2 l
								m_uControlCommand = CONTROL_C0_NUL;
								break;

							case 16:	// ESC [ 1 6 l
								m_uControlCommand = CONTROL_C0_NUL;
								break;

							case 42:	// ESC [ 4 2 l
								m_uControlCommand = CONTROL_C0_NUL;
								break;

							default:
								m_Parent.Mode.Init();
								m_ControlSequence.Init();
								return( true );
						}
						break;

					default:
						m_Parent.Mode.Init();
						m_ControlSequence.Init();
						return( false );

				}
			}
			else	// ^[ = or ^[ >
			{
				// ESC 1 and ESC 2 both report CONTROL_ESC_DECKPAM, and ESC = and ESC > both report
				// CONTROL_ESC_DECPAM; the added 1 or 0 tells set from reset.
				switch( c )
				{
					case '1':	// deckpam
						m_Parent.Mode.SetMode( CONSOLE_MODE_KPM );
						m_uControlCommand = CONTROL_ESC_DECKPAM;
						m_lstParameter.Add( 1 );
						break;

					case '2':	// DECKPNM
						m_Parent.Mode.ResetMode( CONSOLE_MODE_KPM );
						m_uControlCommand = CONTROL_ESC_DECKPAM;
						m_lstParameter.Add( 0 );
						break;

					case '=':	// DECSET
						m_Parent.Mode.SetMode( CONSOLE_MODE_DECPAM );
						m_uControlCommand = CONTROL_ESC_DECPAM;
						m_lstParameter.Add( 1 );
						break;

					case '>':	// DECRST
						m_Parent.Mode.ResetMode( CONSOLE_MODE_DECPAM );
						m_uControlCommand = CONTROL_ESC_DECPAM;
						m_lstParameter.Add( 0 );
						break;

					default:
						m_Parent.Mode.Init();
						m_ControlSequence.Init();
						return( false );
				}
			}
			m_ControlSequence.Init();
			return( true );
		}

		/// <summary>
		/// ESC [ R is consumed with false and no command. DA and DSR pass their first parameter, or
		/// 0 when there is none: ESC [ 6 n gives DSR with list [6], and ESC [ c gives DA with list
		/// [0].
		/// </summary>
		private bool DecodeReports( char c )
		{
			switch( c )
			{
				case 'R':	// ESC [ Report the current cursor position
					m_ControlSequence.Init();
					return( false );

				case 'c':	// ESC [ ? 1 ; Ps c	Report the coressponding options
					m_uControlCommand = CONTROL_CSI_DA;
					
					// For ESC [ ? 1 ; 0 c the dropped '?' leaves parameters 1 and 0, and only the
					// 1 is kept.
					if( m_ControlSequence.ParamCount >= 1 )
					{
						m_lstParameter.Add( m_ControlSequence[ 0 ] );
					}
					else
					{
						m_lstParameter.Add( 0 );
					}
					break;

				case 'n':	// ESC [ Ps n	Device status
					m_uControlCommand = CONTROL_CSI_DSR;
					if( m_ControlSequence.ParamCount >= 1 )
					{
						m_lstParameter.Add( m_ControlSequence[ 0 ] );
					}
					else
					{
						m_lstParameter.Add( 0 );
					}
					break;

				default:
					m_ControlSequence.Init();
					return( false );
			}
			m_ControlSequence.Init();
			return( true );
		}

#endregion
		#region Encoding
		/// <summary>
		/// Maps a key or report identifier to the bytes to send to the host; anything not listed
		/// returns null, so callers must check for null before sending.
		/// </summary>
		internal byte[] Encode( int n )
		{
			switch( n )
			{
				// The plain values 33 to 36, 45 and 46 are handled with the arrow identifiers;
				// EncodeEditingKey gives each its own ESC [ digit ~ form.
				case 33:
				case 34:
				case 35:
				case 36:
				case 45:
				case 46:
				case IDENT_KEYPAD_UP:
				case IDENT_KEYPAD_DOWN:
				case IDENT_KEYPAD_LEFT:
				case IDENT_KEYPAD_RIGHT:
					return( EncodeEditingKey( n ) );

				case IDENT_KEYPAD_F1:
				case IDENT_KEYPAD_F2:
				case IDENT_KEYPAD_F3:
				case IDENT_KEYPAD_F4:
				case IDENT_KEYPAD_F5:
				case IDENT_KEYPAD_F6:
				case IDENT_KEYPAD_F7:
				case IDENT_KEYPAD_F8:
				case IDENT_KEYPAD_F9:
				case IDENT_KEYPAD_F10:
				case IDENT_KEYPAD_F11:
				case IDENT_KEYPAD_F12:
					return( EncodeFunctionKey( n ) );

				case IDENT_CSI_REPORT_LINE_COL_NUMBER:
				case IDENT_DSR_REPORT_OP:
				case IDENT_DSR_REPORT_NO_MALFUNCTION:
				case IDENT_DA_VT100_WITH_NO_OPTIONS:
				case IDENT_DA_NO_PRINTER:
				case IDENT_DA_UDK_LOCKED:
				case IDENT_DA_UDK_UNLOCKED:
				case IDENT_DA_US_NRCS:
				case IDENT_DA_UK_NRCS:
				case IDENT_DA_SGR_REPORT:
				case IDENT_DA_AM_REPORT:
					return( EncodeReports( n ) );

				default:
					return( null );
			}
		}

		/// <summary>
		/// Returns a new array on each call. The six numbered keys use fixed four-byte forms; the
		/// arrows depend on the parent's cursor-key mode at the moment of the call.
		/// </summary>
		private byte[] EncodeEditingKey( int n )
		{
			byte[] str = null;

			switch( n )
			{
				case 36:	// ESC [ 1 ~
					str = new byte[4];
					str[0] = (byte)0x1b;
					str[1] = (byte)'[';
					str[2] = (byte)'1';
					str[3] = (byte)'~';
					break;
				
				case 45:	// ESC [ 2 ~
					str = new byte[4];
					str[0] = (byte)0x1b;
					str[1] = (byte)'[';
					str[2] = (byte)'2';
					str[3] = (byte)'~';
					break;
				
				case 33:	// ESC [ 5 ~
					str = new byte[4];
					str[0] = (byte)0x1b;
					str[1] = (byte)'[';
					str[2] = (byte)'5';
					str[3] = (byte)'~';
					break;
				
				case 46:	// ESC [ 3 ~
					str = new byte[4];
					str[0] = (byte)0x1b;
					str[1] = (byte)'[';
					str[2] = (byte)'3';
					str[3] = (byte)'~';
					break;
				
				case 35:	// ESC [ 4 ~
					str = new byte[4];
					str[0] = (byte)0x1b;
					str[1] = (byte)'[';
					str[2] = (byte)'4';
					str[3] = (byte)'~';
					break;
				
				case 34:	// ESC [ 6 ~
					str = new byte[4];
					str[0] = (byte)0x1b;
					str[1] = (byte)'[';
					str[2] = (byte)'6';
					str[3] = (byte)'~';
					break;
				
				case IDENT_KEYPAD_UP:
					str = new byte[3];
					str[0] = (byte)0x1b;
					// With CONSOLE_MODE_CKM set, as after ESC [ ? 1 h is decoded, Up is ESC O A;
					// after ESC [ ? 1 l it is ESC [ A. Only the second byte changes.
					str[1] = (byte)( m_Parent.Mode.IsMode( CONSOLE_MODE_CKM ) ? 'O' : '[' );
					str[2] = (byte)'A';
					break;
				
				case IDENT_KEYPAD_DOWN:
					str = new byte[3];
					str[0] = (byte)0x1b;
					str[1] = (byte)( m_Parent.Mode.IsMode( CONSOLE_MODE_CKM ) ? 'O' : '[' );
					str[2] = (byte)'B';
					break;
				
				case IDENT_KEYPAD_LEFT:
					str = new byte[3];
					str[0] = (byte)0x1b;
					str[1] = (byte)( m_Parent.Mode.IsMode( CONSOLE_MODE_CKM ) ? 'O' : '[' );
					str[2] = (byte)'D';
					break;
				
				case IDENT_KEYPAD_RIGHT:
					str = new byte[3];
					str[0] = (byte)0x1b;
					str[1] = (byte)( m_Parent.Mode.IsMode( CONSOLE_MODE_CKM ) ? 'O' : '[' );
					str[2] = (byte)'C';
					break;
				
				default:
					return( null );			
			}

			return( str );
		}

		/// <summary>
		/// F1 to F4 use the three-byte ESC O form ending in P, Q, R and S; F5 to F12 use five-byte
		/// ESC [ n n ~ with the consecutive numbers 15 to 22. None of them depends on parent modes.
		/// </summary>
		private byte[] EncodeFunctionKey( int n )
		{
			byte[] str = null;

			switch( n )
			{
				case IDENT_KEYPAD_F1:
					str = new byte[3];
					str[0] = (byte)0x1b;
					str[1] = (byte)'O';
					str[2] = (byte)'P';
					break;
				
				case IDENT_KEYPAD_F2:
					str = new byte[3];
					str[0] = (byte)0x1b;
					str[1] = (byte)'O';
					str[2] = (byte)'Q';
					break;
				
				case IDENT_KEYPAD_F3:
					str = new byte[3];
					str[0] = (byte)0x1b;
					str[1] = (byte)'O';
					str[2] = (byte)'R';
					break;
				
				case IDENT_KEYPAD_F4:
					str = new byte[3];
					str[0] = (byte)0x1b;
					str[1] = (byte)'O';
					str[2] = (byte)'S';
					break;
				
				case IDENT_KEYPAD_F5:
					str = new byte[5];
					str[0] = (byte)0x1b;
					str[1] = (byte)'[';
					str[2] = (byte)'1';
					str[3] = (byte)'5';
					str[4] = (byte)'~';
					break;
				
				case IDENT_KEYPAD_F6:
					str = new byte[5];
					str[0] = (byte)0x1b;
					str[1] = (byte)'[';
					str[2] = (byte)'1';
					str[3] = (byte)'6';
					str[4] = (byte)'~';
					break;
				
				case IDENT_KEYPAD_F7:
					str = new byte[5];
					str[0] = (byte)0x1b;
					str[1] = (byte)'[';
					str[2] = (byte)'1';
					str[3] = (byte)'7';
					str[4] = (byte)'~';
					break;
				
				case IDENT_KEYPAD_F8:
					str = new byte[5];
					str[0] = (byte)0x1b;
					str[1] = (byte)'[';
					str[2] = (byte)'1';
					str[3] = (byte)'8';
					str[4] = (byte)'~';
					break;
				
				case IDENT_KEYPAD_F9:
					str = new byte[5];
					str[0] = (byte)0x1b;
					str[1] = (byte)'[';
					str[2] = (byte)'1';
					str[3] = (byte)'9';
					str[4] = (byte)'~';
					break;
				
				case IDENT_KEYPAD_F10:
					str = new byte[5];
					str[0] = (byte)0x1b;
					str[1] = (byte)'[';
					str[2] = (byte)'2';
					str[3] = (byte)'0';
					str[4] = (byte)'~';
					break;
				
				case IDENT_KEYPAD_F11:
					str = new byte[5];
					str[0] = (byte)0x1b;
					str[1] = (byte)'[';
					str[2] = (byte)'2';
					str[3] = (byte)'1';
					str[4] = (byte)'~';
					break;
				
				case IDENT_KEYPAD_F12:
					str = new byte[5];
					str[0] = (byte)0x1b;
					str[1] = (byte)'[';
					str[2] = (byte)'2';
					str[3] = (byte)'2';
					str[4] = (byte)'~';
					break;

				default:
					return( null );			

			}


			return( str );
		}

		/// <summary>
		/// Builds replies to host queries. The cursor report is computed from live parent state;
		/// the other replies are fixed byte strings. It is internal, so it can be called directly
		/// as well as through Encode, and returns null for any other identifier.
		/// </summary>
		internal byte[] EncodeReports( int n )
		{
			byte[] str = null;

			switch( n )
			{
				case IDENT_CSI_REPORT_LINE_COL_NUMBER:
					int i = 0;
					// Column is the caret's X plus one, so X 0 reports column 1.
					int nCol = m_Parent.Caret.X + 1;
					string colString = Convert.ToString( nCol );

					// The reply carries the cursor position on the screen, 1-based, row first, read
					// from the parent at the time of the call.
					int nRows = m_Parent.Caret.Y - m_Parent.ControlCommand.Top + 1;
					// The row is measured from the parent's ControlCommand.Top: Caret.Y 10 with
					// Top 2 gives row 9.
					string rowsString = Convert.ToString( nRows );

					// Length is ESC, '[', ';' and 'R' plus the digits; row 24, column 80 gives
					// ESC [ 2 4 ; 8 0 R, eight bytes.
					str = new byte[ 4 + rowsString.Length + colString.Length ];

					// i walks the array and equals its length after the final 'R', so every byte
					// is filled.
					str[ i++ ] = (byte)0x1b;
					str[ i++ ] = (byte)'[';

					for( int j = 0; j < rowsString.Length; j++ )
					{
						str[ i++ ] = (byte)rowsString[ j ];
					}

					// Row digits come before the separator and column digits after it.
					str[ i++ ] = (byte)';';

					for( int j = 0; j < colString.Length; j++ )
					{
						str[ i++ ] = (byte)colString[ j ];
					}

					str[ i++ ] = (byte)'R';
					break;
				
				case IDENT_DSR_REPORT_OP:
					str = new byte[4];
					str[0] = (byte)0x1b;
					str[1] = (byte)'[';
					str[2] = (byte)'0';
					str[3] = (byte)'n';
					break;
				
				case IDENT_DSR_REPORT_NO_MALFUNCTION:
					str = new byte[4];
					str[0] = (byte)0x1b;
					str[1] = (byte)'[';
					str[2] = (byte)'3';
					str[3] = (byte)'n';
					break;
				
				// The eight device-attribute replies all have the form ESC [ ? 1 ; d c and differ
				// only in d, from 0 to 7 in the order of the cases.
				case IDENT_DA_VT100_WITH_NO_OPTIONS:
					str = new byte[7];
					str[0] = (byte)0x1b;
					str[1] = (byte)'[';
					str[2] = (byte)'?';
					str[3] = (byte)'1';
					str[4] = (byte)';';
					str[5] = (byte)'0';
					str[6] = (byte)'c';
					break;
				
				case IDENT_DA_NO_PRINTER:
					str = new byte[7];
					str[0] = (byte)0x1b;
					str[1] = (byte)'[';
					str[2] = (byte)'?';
					str[3] = (byte)'1';
					str[4] = (byte)';';
					str[5] = (byte)'1';
					str[6] = (byte)'c';
					break;
				
				case IDENT_DA_UDK_LOCKED:
					str = new byte[7];
					str[0] = (byte)0x1b;
					str[1] = (byte)'[';
					str[2] = (byte)'?';
					str[3] = (byte)'1';
					str[4] = (byte)';';
					str[5] = (byte)'2';
					str[6] = (byte)'c';
					break;
				
				case IDENT_DA_UDK_UNLOCKED:
					str = new byte[7];
					str[0] = (byte)0x1b;
					str[1] = (byte)'[';
					str[2] = (byte)'?';
					str[3] = (byte)'1';
					str[4] = (byte)';';
					str[5] = (byte)'3';
					str[6] = (byte)'c';
					break;
				
				case IDENT_DA_US_NRCS:
					str = new byte[7];
					str[0] = (byte)0x1b;
					str[1] = (byte)'[';
					str[2] = (byte)'?';
					str[3] = (byte)'1';
					str[4] = (byte)';';
					str[5] = (byte)'4';
					str[6] = (byte)'c';
					break;
				
				case IDENT_DA_UK_NRCS:
					str = new byte[7];
					str[0] = (byte)0x1b;
					str[1] = (byte)'[';
					str[2] = (byte)'?';
					str[3] = (byte)'1';
					str[4] = (byte)';';
					str[5] = (byte)'5';
					str[6] = (byte)'c';
					break;
				
				case IDENT_DA_SGR_REPORT:
					str = new byte[7];
					str[0] = (byte)0x1b;
					str[1] = (byte)'[';
					str[2] = (byte)'?';
					str[3] = (byte)'1';
					str[4] = (byte)';';
					str[5] = (byte)'6';
					str[6] = (byte)'c';
					break;
				
				case IDENT_DA_AM_REPORT:
					str = new byte[7];
					str[0] = (byte)0x1b;
					str[1] = (byte)'[';
					str[2] = (byte)'?';
					str[3] = (byte)'1';
					str[4] = (byte)';';
					str[5] = (byte)'7';
					str[6] = (byte)'c';
					break;
				

				default:
					return( null );			

			}


			return( str );
		}

		/// <summary>
		/// Returns null for every n, the same result Encode gives for an identifier it does not
		/// handle.
		/// </summary>
		private byte[] EncodeAuxilliaryKey( int n )
		{
			byte[] str = null;
			return( str );
		}
		#endregion
		}
}
