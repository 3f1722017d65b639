/*
 * Gives a signed row step, down -1, same 0 and up 1, with UNKNOW kept apart at 2.
 */
using System;

namespace Garmeto.Console {
	internal enum ECellBlockDirection {
		DOWN = -1, SAME = 0, UP = 1, UNKNOW = 2
	};
}
