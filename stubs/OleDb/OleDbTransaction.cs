// Stand-in for System.Data.OleDb.OleDbTransaction (Jet engine, missing on Mono): a Mono.Data.Sqlite transaction.
using System;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	internal sealed class OleDbTransaction : IDisposable
	{
		internal SqliteTransaction Inner;
		OleDbConnection connection;

		internal OleDbTransaction(OleDbConnection connection, SqliteTransaction inner)
		{
			this.connection = connection;
			this.Inner = inner;
		}

		public OleDbConnection Connection
		{
			get { return this.connection; }
		}

		public void Commit()
		{
			this.Inner.Commit();
		}

		public void Rollback()
		{
			this.Inner.Rollback();
		}

		public void Dispose()
		{
			this.Inner.Dispose();
		}
	}
}
