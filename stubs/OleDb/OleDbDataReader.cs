// Stand-in for System.Data.OleDb.OleDbDataReader (Jet engine, missing on Mono) over a Mono.Data.Sqlite
// reader: NULL reads as DBNull, whole numbers as Int32 when they fit (Jet's Long for COUNT(*)).
using System;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	internal sealed class OleDbDataReader : IDisposable
	{
		SqliteCommand command;
		SqliteDataReader inner;

		internal OleDbDataReader(SqliteCommand command, SqliteDataReader inner)
		{
			this.command = command;
			this.inner = inner;
		}

		internal static object Jet(object value)
		{
			if (value is long && (long)value >= int.MinValue && (long)value <= int.MaxValue)
				return (int)(long)value;
			return value;
		}

		public int FieldCount
		{
			get { return this.inner.FieldCount; }
		}

		public bool HasRows
		{
			get { return this.inner.HasRows; }
		}

		public object this[int ordinal]
		{
			get { return GetValue(ordinal); }
		}

		public object this[string name]
		{
			get { return GetValue(GetOrdinal(name)); }
		}

		public bool Read()
		{
			return this.inner.Read();
		}

		public object GetValue(int ordinal)
		{
			return Jet(this.inner.GetValue(ordinal));
		}

		public bool IsDBNull(int ordinal)
		{
			return this.inner.IsDBNull(ordinal);
		}

		public string GetString(int ordinal)
		{
			return this.inner.GetString(ordinal);
		}

		public int GetInt32(int ordinal)
		{
			// Converts the value here, so a text or 64-bit value can come back as Int32;
			// OleDbDataReader.GetInt32 does no conversion and throws InvalidCastException.
			return Convert.ToInt32(this.inner.GetValue(ordinal));
		}

		public string GetName(int ordinal)
		{
			return this.inner.GetName(ordinal);
		}

		public int GetOrdinal(string name)
		{
			return this.inner.GetOrdinal(name);
		}

		public void Close()
		{
			this.inner.Close();
			this.command.Dispose();
		}

		public void Dispose()
		{
			Close();
		}
	}
}
