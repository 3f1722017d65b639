// Stand-in for System.Data.OleDb.OleDbParameter and OleDbParameterCollection (Jet engine, missing
// on Mono). As in OleDb, parameters fill the `?` marks by position; their names are never used.
using System;
using System.Collections.Generic;

namespace System.Data.OleDb
{
	internal sealed class OleDbParameter
	{
		public OleDbParameter()
		{
		}

		public OleDbParameter(string name, object value)
		{
			this.ParameterName = name;
			this.Value = value;
		}

		public string ParameterName { get; set; }
		public object Value { get; set; }
	}

	internal sealed class OleDbParameterCollection
	{
		List<OleDbParameter> list = new List<OleDbParameter>();

		public int Count
		{
			get { return this.list.Count; }
		}

		public OleDbParameter this[int index]
		{
			get { return this.list[index]; }
		}

		public OleDbParameter Add(OleDbParameter parameter)
		{
			this.list.Add(parameter);
			return parameter;
		}

		public OleDbParameter AddWithValue(string name, object value)
		{
			return Add(new OleDbParameter(name, value));
		}

		public void Clear()
		{
			this.list.Clear();
		}
	}
}
