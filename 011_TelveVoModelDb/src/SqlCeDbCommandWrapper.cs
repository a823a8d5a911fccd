/*
 * Defines a command-wrapper interface and its SQL Server Compact implementation, which builds a
 * SqlCeCommand on the given connection and transaction and adds parameters to it. ExecuteIdentity
 * runs the wrapped insert, then reads the new row's id with SELECT @@IDENTITY through a second
 * wrapper on the same connection and transaction, and finally disposes this wrapper.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlServerCe;

#pragma warning disable 1591

namespace TelveVo.ModelDb
{
	#region public interfaces

	[System.Runtime.InteropServices.ComVisible(false)]
	public interface DbCommandWrapper : IDisposable
	{
		DbDataReader ExecuteReader();
		DataTable ExecuteDataTable();
		string[] ExecuteStringArray();
		string[] ExecuteStringArray(string columnName);
		object ExecuteScalar();
		int ExecuteInt();
		string ExecuteString();
		bool ExecuteNonQuery();
		int ExecuteNonQueryRetNumOfRowsAffacted();
		int ExecuteIdentity();
		void AddParameterWithValue(string name, object value);
		void AddParameterWithValue(string name, SqlDbType type, int length, object value);
	}



	#endregion

	#region internal classes

	[System.Runtime.InteropServices.ComVisible(false)]
	class SqlCeDbCommandWrapper : AbstractDbCommandWrapper
	{
		public SqlCeDbCommandWrapper(string sql, DbConnection cn, DbTransaction transaction, Helpers helpers) : base(helpers)
		{
			// The casts require a SqlCe connection and transaction; any other kind throws
			// InvalidCastException here.
			this.cmd = new SqlCeCommand(sql, (SqlCeConnection) cn, (SqlCeTransaction) transaction);
		}

		public override void AddParameterWithValue(string name, object value)
		{
			((SqlCeCommand)cmd).Parameters.AddWithValue(name, value);
		}

		public override void AddParameterWithValue(string name, SqlDbType type, int length, object value)
		{
			((SqlCeCommand)cmd).Parameters.Add(name, type, length).Value = value;
		}

		public override int ExecuteIdentity()
		{
			// The result is -1 on an exception or when no id could be read, 0 when the insert
			// added no row, and otherwise the new identity.
			int retval = -1;
			SqlCeDbCommandWrapper wrap = null;
			try
			{
				// Execute insert query and test that the row was really inserted.
				int NumOfNewRowsInserted = cmd.ExecuteNonQuery();
				if (NumOfNewRowsInserted > 0) // really inserted
				{
					// Select @@identity
					wrap = new SqlCeDbCommandWrapper("SELECT @@IDENTITY", cmd.Connection, cmd.Transaction, helpers);
					// wrap stays assigned, so if this call throws, the catch can also log the
					// SELECT command's text.
					object id = wrap.ExecuteScalar();
					wrap.Dispose();
					if (id != null)
					{
						// The scalar must be a boxed decimal, and it must fit in an int; a wrong
						// type or an overflow throws an exception derived from SystemException,
						// which is caught below and leaves -1.
						retval = (int)((decimal)id);

						if (retval <= 0)
						{
							helpers.LogError("SqlCeDbCommandWrapper.ExecuteIdentity: SELECT @@IDENTITY returned non positive.", true);
						}
					}
				}
				else if (NumOfNewRowsInserted == 0)   // not inserted, already exists, insert command was ignored
				{
					retval = 0;
				}
				else if (NumOfNewRowsInserted == -1)   // not inserted, already exists, insert command was ignored
				{
					retval = 0;
				}
			}
			catch (SystemException e)
			{
				helpers.LogError("SqlCeDbCommandWrapper.ExecuteIdentity threw an exception.:\n" + CmdToString(cmd), e);
				if (wrap!=null) helpers.LogError("SqlCeDbCommandWrapper.ExecuteIdentity threw an exception.\n " + CmdToString(wrap.cmd), e);
			}
			// This wrapper's own Dispose runs after both the success path and a caught exception.
			Dispose();
			return retval;
		}
	}

	#endregion
}

#pragma warning restore 1591
