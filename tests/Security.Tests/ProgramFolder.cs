// The program's own folder for one test: a new temporary folder with data/CM_DATA.sql (the data file
// is made from it), set as the current directory (CMSystem.SYSTEM_PATH) and Program.ApplicationPath,
// with a new DatabaseManager (whose connection string is made once). Dispose goes back to the
// previous current directory and deletes the folder.
using System;
using System.IO;
using System.Reflection;
using CMControl;
using ConsoleManager.Database;
using MainForm = global::ConsoleManager.ConsoleManager;

namespace Security.Tests
{
	sealed class ProgramFolder : IDisposable
	{
		public const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;

		public readonly string Dir;
		readonly string oldDir;

		public ProgramFolder(string prefix)
		{
			Dir = Path.Combine(Path.GetTempPath(), prefix + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(Dir, "data"));
			File.Copy(FindSchema(), Path.Combine(Dir, "data", "CM_DATA.sql"));
			oldDir = Directory.GetCurrentDirectory();
			Directory.SetCurrentDirectory(Dir);
			CMSystem.SYSTEM_PATH = Dir;
			CMSystem.DB_ALIVE = true;
			Type program = typeof(MainForm).Assembly.GetType("ConsoleManager.Program");
			program.GetField("_applicationPath", Any).SetValue(null, Dir.Replace('\\', '/'));
			typeof(DatabaseManager).GetField("_databaseManager", Any).SetValue(null, Activator.CreateInstance(typeof(DatabaseManager), true));
		}

		public void Dispose()
		{
			Directory.SetCurrentDirectory(oldDir);
			try { Directory.Delete(Dir, true); } catch (Exception) { }
		}

		static string FindSchema()
		{
			string copied = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "CM_DATA.sql");
			if (File.Exists(copied)) return copied;
			for (DirectoryInfo d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); d != null; d = d.Parent)
			{
				string path = Path.Combine(d.FullName, "ConsoleManager", "src", "data", "CM_DATA.sql");
				if (File.Exists(path)) return path;
			}
			throw new FileNotFoundException("CM_DATA.sql");
		}

		public static object Get(object o, string name)
		{
			return o.GetType().GetField(name, Any).GetValue(o);
		}
	}
}
