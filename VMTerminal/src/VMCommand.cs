using System;
using System.Text;

namespace VMTerminal
{
	/// <summary>
	/// Text and parameter helpers for the emulator and the window. Screen cells hold one received
	/// byte each, so text goes through Encoding.Default, like the keys sent to the host.
	/// </summary>
	internal static class VMCommand
	{
		internal static string GetString(byte[] data)
		{
			return Encoding.Default.GetString(data);
		}

		/// <summary>
		/// Turns the lead and trail byte of a double-byte character into its glyph.
		/// </summary>
		internal static string GetUniString(char[] pair)
		{
			return Encoding.Default.GetString(GetArrayBytes(pair));
		}

		/// <summary>
		/// One copied row: empty cells become spaces and the row ends with "\r\n" (Mnu_Copy cuts the
		/// last one).
		/// </summary>
		internal static string GetUniString2(char[] row)
		{
			byte[] data = GetArrayBytes(row);
			for(int i = 0; i < data.Length; i++)
			{
				if(data[i] == 0)
					data[i] = (byte)' ';
			}
			return Encoding.Default.GetString(data) + "\r\n";
		}

		internal static char[] GetArrayChars(string str)
		{
			return str.ToCharArray();
		}

		internal static byte[] GetArrayBytes(string str)
		{
			return Encoding.Default.GetBytes(str);
		}

		/// <summary>
		/// One byte per char, as the screen and the login prompt store them.
		/// </summary>
		internal static byte[] GetArrayBytes(char[] chars)
		{
			byte[] data = new byte[chars.Length];
			for(int i = 0; i < chars.Length; i++)
			{
				data[i] = (byte)chars[i];
			}
			return data;
		}

		/// <summary>
		/// The first parameter of a control sequence; missing reads as 0.
		/// </summary>
		internal static int GetIntParam(char[] args)
		{
			int cnt;
			return GetParam(args, out cnt)[0];
		}

		/// <summary>
		/// A count (cursor moves, insert, delete): 0 or missing means 1.
		/// </summary>
		internal static int GetParam(char[] args)
		{
			int n = GetIntParam(args);
			return (n < 1) ? 1 : n;
		}

		/// <summary>
		/// All parameters of "Pn;Pn;..." in the '\0'-padded argument buffer, as given (1-based
		/// positions stay 1-based). An empty field reads as 0, so a bare list gives {0}. A single
		/// parameter is followed by -1, because the callers of H, f and r read two entries: SGR
		/// ignores -1 and the screen clamps positions.
		/// </summary>
		internal static int[] GetParam(char[] args, out int cnt)
		{
			string[] fields = new string(args).TrimEnd('\0').Split(';');
			cnt = fields.Length;
			int[] data = new int[(cnt == 1 && fields[0].Length > 0) ? 2 : cnt];
			if(data.Length > cnt)
				data[cnt] = -1;
			for(int i = 0; i < cnt; i++)
			{
				if(fields[i].Length > 0)
					int.TryParse(fields[i], out data[i]);
			}
			return data;
		}
	}
}
