// Stand-in for System.Data.OleDb.OleDbCommand (Jet engine, missing on Mono), run by Mono.Data.Sqlite.
// Jet habits kept: text columns compare and sort case-insensitively (VARCHAR/CHAR/TEXT/MEMO column
// types in CREATE TABLE / ALTER TABLE become TEXT COLLATE NOCASE), `?` parameters bind by position,
// whole numbers come back as Int32 when they fit (COUNT(*) read as (int)).
using System;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	internal sealed class OleDbCommand : IDisposable
	{
		static readonly Regex tableDdl = new Regex("^\\s*(?:CREATE|ALTER)\\s+TABLE\\b", RegexOptions.IgnoreCase);
		static readonly Regex textColumn = new Regex(
			"(?<name>(?:\\[[^\\]]+\\]|\"[^\"]+\"|\\b(?!(?:ADD|COLUMN|TABLE)\\b)\\w+))\\s+" +
			"(?>(?:NVARCHAR|VARCHAR|NCHAR|CHAR|LONGTEXT|TEXT|MEMO)\\b(?:\\s*\\(\\s*\\d+\\s*\\))?)(?!\\s*COLLATE\\b)",
			RegexOptions.IgnoreCase);

		string commandText = "";
		OleDbParameterCollection parameters = new OleDbParameterCollection();

		public OleDbCommand()
		{
		}

		public OleDbCommand(string commandText)
		{
			this.CommandText = commandText;
		}

		public OleDbCommand(string commandText, OleDbConnection connection)
		{
			this.CommandText = commandText;
			this.Connection = connection;
		}

		public OleDbCommand(string commandText, OleDbConnection connection, OleDbTransaction transaction)
		{
			this.CommandText = commandText;
			this.Connection = connection;
			this.Transaction = transaction;
		}

		public string CommandText
		{
			get { return this.commandText; }
			set { this.commandText = (value == null ? "" : value); }
		}

		public OleDbConnection Connection { get; set; }
		public OleDbTransaction Transaction { get; set; }

		public OleDbParameterCollection Parameters
		{
			get { return this.parameters; }
		}

		// Rewrites text column types of each CREATE TABLE / ALTER TABLE statement; quoted literals stay.
		internal static string Translate(string sql)
		{
			StringBuilder result = new StringBuilder();
			foreach (string statement in SplitStatements(sql))
			{
				if (!tableDdl.IsMatch(StripComments(statement)))
				{
					result.Append(statement);
					continue;
				}
				string[] parts = statement.Split('\'');
				for (int i = 0; i < parts.Length; i += 2)
					parts[i] = textColumn.Replace(parts[i], "${name} TEXT COLLATE NOCASE");
				result.Append(string.Join("'", parts));
			}
			return result.ToString();
		}

		static string StripComments(string statement)
		{
			return Regex.Replace(statement, "--[^\\n]*", "");
		}

		// Splits after each ';' outside quotes and comments, keeping the ';'.
		static string[] SplitStatements(string sql)
		{
			System.Collections.Generic.List<string> list = new System.Collections.Generic.List<string>();
			int start = 0;
			bool quoted = false;
			for (int i = 0; i < sql.Length; i++)
			{
				char c = sql[i];
				if (c == '\'')
					quoted = !quoted;
				else if (!quoted && c == '-' && i + 1 < sql.Length && sql[i + 1] == '-')
				{
					int end = sql.IndexOf('\n', i);
					i = (end < 0 ? sql.Length - 1 : end);
				}
				else if (!quoted && c == ';')
				{
					list.Add(sql.Substring(start, i + 1 - start));
					start = i + 1;
				}
			}
			if (start < sql.Length)
				list.Add(sql.Substring(start));
			return list.ToArray();
		}

		SqliteCommand Build()
		{
			if (this.Connection == null || this.Connection.Inner == null)
				throw new InvalidOperationException("The connection is not open");
			SqliteCommand command = this.Connection.Inner.CreateCommand();
			// Unlike OleDbCommand, which hands CommandText to the provider unchanged, this stub
			// rewrites VARCHAR, CHAR, TEXT and MEMO column types in CREATE and ALTER TABLE
			// statements to TEXT COLLATE NOCASE.
			command.CommandText = Translate(this.commandText);
			// A null Transaction is accepted here even while the connection has a transaction
			// open, and SQLite then runs the command inside it; OleDbCommand throws
			// InvalidOperationException in that case.
			if (this.Transaction != null)
				command.Transaction = this.Transaction.Inner;
			for (int i = 0; i < this.parameters.Count; i++)
			{
				SqliteParameter p = new SqliteParameter();
				p.Value = (this.parameters[i].Value == null ? DBNull.Value : this.parameters[i].Value);
				command.Parameters.Add(p);
			}
			return command;
		}

		public int ExecuteNonQuery()
		{
			using (SqliteCommand command = Build())
			{
				return command.ExecuteNonQuery();
			}
		}

		public OleDbDataReader ExecuteReader()
		{
			SqliteCommand command = Build();
			try
			{
				return new OleDbDataReader(command, command.ExecuteReader());
			}
			catch
			{
				command.Dispose();
				throw;
			}
		}

		public object ExecuteScalar()
		{
			using (SqliteCommand command = Build())
			{
				return OleDbDataReader.Jet(command.ExecuteScalar());
			}
		}

		public void Dispose()
		{
		}
	}
}
