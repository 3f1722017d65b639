/*
 * Program-wide settings. The main form fills the statics from the registry
 * (InitRegistry) and writes them back (DestoryRegistry); the helpers split and join the
 * registry strings. The system (login) password lives in the data file, table VTS_SYSTEM.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;

using CMControl.Library;

namespace CMControl
{
	public class CMSystem
	{
		private static CMSystem instance = null;
		private static string systemPath = AddSeparator(Directory.GetCurrentDirectory());

		// Program folder; always ends with a separator so that "log\\" or @"data\CM_DATA.vme"
		// can be appended directly.
		public static string SYSTEM_PATH
		{
			get { return systemPath; }
			set { systemPath = AddSeparator(value); }
		}

		public static bool DB_ALIVE = true;

		public static string SYSTEM_CLUSTER_PRIMARY = "NO";
		public static string SYSTEM_USE_PATTERN_DLG = "YES";
		public static string SYSTEM_XMANGER_PATH = "";
		public static string SYSTEM_REMOTE_ACCESS_PATH = "";
		public static string SYSTEM_EXTERNAL_TERMINAL_PATH = "";
		public static string SYSTEM_EXTERNAL_TERMINAL_OPTION = "";
		public static string SYSTEM_LOG_PATH = "";
		public static string SYSTEM_DEFAULT_TELNET = "NO";
		public static string SYSTEM_SYSLOG_AUTO_START = "NO";
		public static string SYSTEM_USE_XSTART = "NO";
		public static string SYSTEM_ADDP_ADDRESS = "224.0.5.128";	// ADDP requests: address[:port]

		public static bool SYSTEM_USE_EXTERNAL_TERMINAL = false;
		public static bool SYSTEM_CHECK_DEVICE = true;

		public static int SYSTEM_WINDOW_MAXIMIZE = 1;
		public static int SYSTEM_WINDOW_POS_X = 0;
		public static int SYSTEM_WINDOW_POS_Y = 0;
		public static int SYSTEM_WINDOW_SIZE_WIDTH = 0;
		public static int SYSTEM_WNIDOW_SIZE_HEIGHT = 0;
		public static int SYSTEM_LOG_KEEP_CYCLE = 30;
		public static int SYSTEM_CHECK_INTERVAL = 180000;

		public static Point SYSTEM_HSPLITER_POS;
		public static Point SYSTEM_VHSPLITER_POS;
		public static Point SYSTEM_VHHSPLITER_POS;

		public static ArrayList PatternList = new ArrayList();

		private CMSystem()
		{
		}

		public static CMSystem GetInstance()
		{
			if (instance == null)
			{
				instance = new CMSystem();
			}
			return instance;
		}

		private static string AddSeparator(string path)
		{
			if (path == null || path.Length == 0) return path;
			if (path.EndsWith("/") || path.EndsWith("\\")) return path;
			return path + Path.DirectorySeparatorChar;
		}

		#region Password

		// Login password, kept in the data file (VTS_SYSTEM, NAME = 'PASSWORD'); null when the
		// data file cannot be read.
		public string GetSystemPassword()
		{
			ArrayList rows = CMConnection.Select("SELECT VALUE FROM VTS_SYSTEM WHERE NAME = ?", "PASSWORD");
			if (rows == null || rows.Count == 0) return null;
			return ((string[])rows[0])[0];
		}

		public bool SetSystemPassword(string passwd)
		{
			int count = CMConnection.Execute("UPDATE VTS_SYSTEM SET VALUE = ? WHERE NAME = ?", passwd, "PASSWORD");
			if (count == 0)
			{
				count = CMConnection.Execute("INSERT INTO VTS_SYSTEM (NAME, VALUE) VALUES (?, ?)", "PASSWORD", passwd);
			}
			return (count > 0);
		}

		#endregion

		#region String Helper

		// Splits on a whole-string delimiter; an empty string gives an empty array.
		public static string[] Split(string source, string delimiter)
		{
			if (source == null || source.Length == 0) return new string[0];
			return source.Split(new string[] { delimiter }, StringSplitOptions.None);
		}

		public static ArrayList GetArrayList(string[] items)
		{
			ArrayList list = new ArrayList();
			if (items == null) return list;
			foreach (string item in items)
			{
				if (item.Length > 0) list.Add(item);
			}
			return list;
		}

		public static string ArrayListToString(ArrayList list)
		{
			if (list == null) return "";
			string[] items = new string[list.Count];
			for (int i = 0; i < list.Count; i++)
			{
				items[i] = list[i].ToString();
			}
			return String.Join("|", items);
		}

		#endregion
	}
}
