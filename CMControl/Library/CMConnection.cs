/*
 * Access to the program's data file (data\CM_DATA.vme under CMSystem.SYSTEM_PATH) for the
 * library: each call opens its own connection, as DatabaseManager does. Values are passed as
 * positional '?' parameters. When the data file cannot be opened, DB_ALIVE turns false and DeadDB
 * is raised (once, on the UI thread) until the file opens again.
 */
using System;
using System.Collections;
using System.Data.OleDb;
using System.Windows.Forms;

namespace CMControl.Library
{
	public delegate void CantDBEventHandler();

	public class CMConnection
	{
		public static event CantDBEventHandler DeadDB;

		private CMConnection()
		{
		}

		public static string ConnectionString
		{
			get
			{
				return "Provider=Microsoft.Jet.OLEDB.4.0;" +
					"Data Source=\"" + CMSystem.SYSTEM_PATH + "data\\CM_DATA.vme\";" +
					"Persist Security Info=True;" +
					"Jet OLEDB:Database Password=<DB_PASSWORD>";
			}
		}

		// Opens the data file, sets DB_ALIVE and raises no event: for the checks made on login.
		public static bool IsAlive()
		{
			OleDbConnection connection = null;
			try
			{
				connection = new OleDbConnection(ConnectionString);
				connection.Open();
				CMSystem.DB_ALIVE = true;
			}
			catch (Exception)
			{
				CMSystem.DB_ALIVE = false;
			}
			finally
			{
				if (connection != null) connection.Dispose();
			}
			return CMSystem.DB_ALIVE;
		}

		private static OleDbConnection Open()
		{
			OleDbConnection connection = new OleDbConnection(ConnectionString);
			try
			{
				connection.Open();
				CMSystem.DB_ALIVE = true;
				return connection;
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
				connection.Dispose();
				bool wasAlive = CMSystem.DB_ALIVE;
				CMSystem.DB_ALIVE = false;
				if (wasAlive) RaiseDeadDB();
				return null;
			}
		}

		private static void RaiseDeadDB()
		{
			if (DeadDB == null) return;
			Form main = (Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null);
			if (main != null && main.InvokeRequired)
			{
				main.BeginInvoke(DeadDB);
			}
			else
			{
				DeadDB();
			}
		}

		private static void AddParameters(OleDbCommand command, object[] values)
		{
			command.Parameters.Clear();
			foreach (object value in values)
			{
				command.Parameters.Add(new OleDbParameter("?", (value == null ? (object)DBNull.Value : value)));
			}
		}

		// Rows as string[] (NULL gives ""); null when the data file or the statement fails.
		public static ArrayList Select(string sql, params object[] values)
		{
			OleDbConnection connection = Open();
			if (connection == null) return null;

			ArrayList rows = new ArrayList();
			try
			{
				using (OleDbCommand command = new OleDbCommand(sql, connection))
				{
					AddParameters(command, values);
					using (OleDbDataReader reader = command.ExecuteReader())
					{
						while (reader.Read())
						{
							string[] row = new string[reader.FieldCount];
							for (int i = 0; i < row.Length; i++)
							{
								row[i] = (reader.IsDBNull(i) ? "" : reader.GetValue(i).ToString());
							}
							rows.Add(row);
						}
					}
				}
				return rows;
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
				return null;
			}
			finally
			{
				connection.Dispose();
			}
		}

		// Number of rows changed; -1 when the data file or the statement fails.
		public static int Execute(string sql, params object[] values)
		{
			OleDbConnection connection = Open();
			if (connection == null) return -1;

			try
			{
				using (OleDbCommand command = new OleDbCommand(sql, connection))
				{
					AddParameters(command, values);
					return command.ExecuteNonQuery();
				}
			}
			catch (Exception e)
			{
				Console.WriteLine(e.Message);
				return -1;
			}
			finally
			{
				connection.Dispose();
			}
		}

		// Next free number of a numeric TEXT key column (the largest + 1, among the rows matching
		// where when it is given), as text.
		public static string GetNewNo(string table, string column, string where = null, params object[] values)
		{
			ArrayList rows = Select("SELECT " + column + " FROM " + table + (where == null ? "" : " WHERE " + where), values);
			long max = 0;
			if (rows != null)
			{
				foreach (string[] row in rows)
				{
					long no;
					if (Int64.TryParse(row[0], out no) && no > max) max = no;
				}
			}
			return (max + 1).ToString();
		}
	}
}
