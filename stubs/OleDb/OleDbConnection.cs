// Stand-in for System.Data.OleDb.OleDbConnection (the Jet 4.0 / Access engine, which Mono lacks):
// only the members the program calls, handed on to Mono.Data.Sqlite. The data file named by
// Data Source="..." is an SQLite file; when it is missing it is made from the CM_DATA.sql lying
// in the same folder. Provider and password parts of the connection string are ignored.
using System;
using System.IO;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	internal sealed class OleDbConnection : IDisposable
	{
		const string SCHEMA_FILE = "CM_DATA.sql";
		static readonly object createLock = new object();

		string connectionString = "";
		internal SqliteConnection Inner;

		public OleDbConnection()
		{
		}

		public OleDbConnection(string connectionString)
		{
			this.ConnectionString = connectionString;
		}

		public string ConnectionString
		{
			get { return this.connectionString; }
			set { this.connectionString = (value == null ? "" : value); }
		}

		public ConnectionState State
		{
			get { return (this.Inner == null ? ConnectionState.Closed : this.Inner.State); }
		}

		// Data Source="<path>" or Data Source=<path>; backslashes become the system separator.
		internal static string DataSource(string connectionString)
		{
			Match m = Regex.Match(connectionString, "Data\\s+Source\\s*=\\s*(?:\"([^\"]*)\"|([^;]*))", RegexOptions.IgnoreCase);
			if (!m.Success)
				throw new ArgumentException("Data Source missing in the connection string");
			string path = (m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value).Trim();
			return path.Replace('\\', '/').Replace('/', Path.DirectorySeparatorChar);
		}

		static string SqliteString(string path)
		{
			SqliteConnectionStringBuilder b = new SqliteConnectionStringBuilder();
			b.DataSource = path;
			b.Pooling = false;
			return b.ConnectionString;
		}

		// A missing data file is built from the schema beside it, in a temporary file renamed at the end.
		static void CreateFromSchema(string path)
		{
			lock (createLock)
			{
				if (File.Exists(path))
					return;
				string schema = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(path)), SCHEMA_FILE);
				if (!File.Exists(schema))
					throw new FileNotFoundException("Could not find file '" + path + "' (and no " + SCHEMA_FILE + " beside it)", path);
				string temp = path + ".new";
				if (File.Exists(temp))
					File.Delete(temp);
				using (SqliteConnection c = new SqliteConnection(SqliteString(temp)))
				{
					c.Open();
					using (SqliteTransaction t = c.BeginTransaction())
					using (SqliteCommand cmd = c.CreateCommand())
					{
						cmd.Transaction = t;
						cmd.CommandText = OleDbCommand.Translate(File.ReadAllText(schema));
						cmd.ExecuteNonQuery();
						t.Commit();
					}
				}
				File.Move(temp, path);
			}
		}

		public void Open()
		{
			if (this.Inner != null && this.Inner.State == ConnectionState.Open)
				throw new InvalidOperationException("The connection is already open");
			string path = DataSource(this.connectionString);
			if (!File.Exists(path))
				CreateFromSchema(path);
			this.Inner = new SqliteConnection(SqliteString(path));
			this.Inner.Open();
		}

		public void Close()
		{
			if (this.Inner != null)
			{
				this.Inner.Dispose();
				this.Inner = null;
			}
		}

		public void Dispose()
		{
			Close();
		}

		public OleDbTransaction BeginTransaction()
		{
			if (this.Inner == null)
				throw new InvalidOperationException("The connection is not open");
			return new OleDbTransaction(this, this.Inner.BeginTransaction());
		}

		public OleDbCommand CreateCommand()
		{
			OleDbCommand command = new OleDbCommand();
			command.Connection = this;
			return command;
		}
	}
}
