using System;
using System.Data;
using System.Data.Common;

namespace TelveVo.ModelDb
{
	/// <summary>
	/// Copies a reader's rows into a DataTable that the caller may change freely.
	/// </summary>
	static class DataReaderAdapter
	{
		/// <summary>
		/// Null for a null reader. The reader is closed. Columns are writable and carry no
		/// constraints; a repeated column name (SELECT * over a join) gets a number appended.
		/// </summary>
		internal static DataTable GetDataTableAndClose(DbDataReader reader, Helpers helpers)
		{
			if (reader == null)
			{
				return null;
			}
			DataTable table = new DataTable();
			try
			{
				for (int i = 0; i < reader.FieldCount; i++)
				{
					string name = reader.GetName(i);
					for (int n = 1; table.Columns.Contains(name); n++)
					{
						name = reader.GetName(i) + n;
					}
					table.Columns.Add(name, reader.GetFieldType(i) ?? typeof(object));
				}
				object[] values = new object[reader.FieldCount];
				table.BeginLoadData();
				while (reader.Read())
				{
					reader.GetValues(values);
					table.Rows.Add(values);
				}
				table.EndLoadData();
			}
			catch (Exception e)
			{
				helpers.LogError("DataReaderAdapter.GetDataTableAndClose", e);
			}
			finally
			{
				reader.Close();
			}
			return table;
		}
	}
}
