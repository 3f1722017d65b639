/*
 * The program's own log (Log > VTS Manager Log...): SetLog appends one timestamped line to the
 * day's file <SYSTEM_PATH>vtslog/VTSManager_yyyyMMdd.log. Callable from any thread.
 */
using System;
using System.IO;
using System.Text;

namespace CMControl
{
	public class CMLogManager
	{
		public const string LOG_FILE_PREFIX = "VTSManager_";
		public const string LOG_FILE_EXT = ".log";

		private static CMLogManager instance = null;
		private static readonly object syncRoot = new object();

		private CMLogManager()
		{
		}

		public static CMLogManager GetInstance()
		{
			lock (syncRoot)
			{
				if (instance == null)
				{
					instance = new CMLogManager();
				}
				return instance;
			}
		}

		// Folder of the daily log files.
		public string GetLogPath()
		{
			return Path.Combine(CMSystem.SYSTEM_PATH, "vtslog");
		}

		public string GetLogFile(DateTime day)
		{
			return Path.Combine(GetLogPath(), LOG_FILE_PREFIX + day.ToString("yyyyMMdd") + LOG_FILE_EXT);
		}

		public void SetLog(string message)
		{
			DateTime now = DateTime.Now;
			string line = now.ToString("yyyy-MM-dd HH:mm:ss") + "  " + (message == null ? "" : message.Replace("\r", "").Replace("\n", " "));

			lock (syncRoot)
			{
				try
				{
					Directory.CreateDirectory(GetLogPath());
					File.AppendAllText(GetLogFile(now), line + Environment.NewLine, new UTF8Encoding(false));
				}
				catch (Exception e)
				{
					Console.WriteLine(e.Message);
				}
			}
		}
	}
}
