/*
 * Wraps a single ADO.NET DbCommand so callers get typed results without handling exceptions. Each
 * Execute method runs cmd and logs any SystemException through helpers, together with the SQL text
 * that CmdToString renders. It then returns a sentinel in place of the failure and disposes the
 * command. A wrapper therefore serves one execution; derived classes supply cmd and the parameter
 * and identity methods.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Runtime.InteropServices;

namespace TelveVo.ModelDb
{
	[ComVisible(false)]
	public abstract class AbstractDbCommandWrapper : DbCommandWrapper, IDisposable
	{
		/// <summary>
		/// Set by derived classes. Dispose sets it to null, so after any Execute call it is null.
		/// </summary>
		protected DbCommand cmd;
		protected Helpers helpers;


		protected AbstractDbCommandWrapper(Helpers helpers)
		{
			this.helpers = helpers;
		}

		public abstract void AddParameterWithValue(string name, object value);
		public abstract void AddParameterWithValue(string name, SqlDbType type, int length, object value);

		public abstract int ExecuteIdentity();

		/// <summary>
		/// Reads the first column of every row as a string and maps DBNull to null. A failed query
		/// yields an empty array, because ExecuteReader then returns null. A non-string column
		/// value makes the cast throw.
		/// </summary>
		public virtual string[] ExecuteStringArray()
		{
			List<string> retValues = new List<string>();
			DbDataReader rd = ExecuteReader();
			if (rd != null)
			{
				while (rd.Read())
				{
					if (rd[0] == DBNull.Value)
					{
						retValues.Add(null);
					}
					else
					{
						retValues.Add((string)rd[0]);
					}
				}
				rd.Close();
			}

			return retValues.ToArray();
		}

		public virtual string[] ExecuteStringArray(string columnName)
		{
			List<string> retValues = new List<string>();
			DbDataReader rd = ExecuteReader();
			if (rd != null)
			{
				while (rd.Read())
				{
					retValues.Add(rd[columnName] == DBNull.Value ? null : (string)rd[columnName]);
				}
				rd.Close();
			}

			return retValues.ToArray();
		}

		public virtual DbDataReader ExecuteReader()
		{
			DbDataReader retObj;
			try
			{
				retObj = cmd.ExecuteReader();
			}
			catch (SystemException e)
			{
				helpers.LogError("AbstractDbCommandWrapper.ExecuteReader threw an exception.:\n" + CmdToString(cmd), e);
				retObj = null;
			}

			// The command is disposed before the reader is handed back, so the caller owns the
			// reader and must close it, as ExecuteStringArray does.
			Dispose();
			return retObj;
		}

		public virtual object ExecuteScalar()
		{
			object retObj;
			try
			{
				retObj = cmd.ExecuteScalar();
			}
			catch (SystemException e)
			{
				helpers.LogError("AbstractDbCommandWrapper.ExecuteScalar threw an exception.:\n" + CmdToString(cmd), e);
				retObj = null;
			}

			Dispose();
			// A database NULL and a failed execution both come back as null, so callers cannot
			// tell them apart.
			if (retObj == DBNull.Value)
			{
				retObj = null;
			}
			return retObj;
		}

		/// <summary>
		/// Null (a NULL value or a failure) maps to int.MinValue, so a failed SELECT COUNT(*) gives
		/// int.MinValue rather than 0. The unboxing cast needs a boxed int exactly, so a long or
		/// decimal scalar throws InvalidCastException.
		/// </summary>
		public virtual int ExecuteInt()
		{
			object retObj = ExecuteScalar();
			if (retObj == null)
			{
				return int.MinValue;
			}
			return (int)retObj;
		}

		public virtual string ExecuteString()
		{
			object retObj = ExecuteScalar();
			return (string)retObj;
		}

		public virtual DataTable ExecuteDataTable()
		{
			return DataReaderAdapter.GetDataTableAndClose(ExecuteReader(), helpers);
		}

		/// <summary>
		/// Only wrappers derived from this class expose their inner command; any other
		/// DbCommandWrapper gives the fixed text.
		/// </summary>
		public static string CmdToString(DbCommandWrapper cmd)
		{
			if (cmd is AbstractDbCommandWrapper)
			{
				return CmdToString(((AbstractDbCommandWrapper)cmd).cmd);
			}
			return "Unknown command";
		}

		public static string CmdToString(DbCommand cmd)
		{
			string sql = cmd.CommandText;
			StringBuilder sb = new StringBuilder();
			sb.AppendLine("Command: " + cmd.CommandText);
			if (cmd.Parameters != null && cmd.Parameters.Count > 0)
			{
				sb.Append("Parameters: ");
				bool first = true;
				foreach (DbParameter parameter in cmd.Parameters)
				{
					if (first)
					{
						first = false;
					}
					else
					{
						sb.Append(", ");
					}
					sb.Append(parameter.ParameterName + " = " + parameter.Value);
					// The return value is the command text with each parameter name replaced by
					// its quoted value, used only in log messages. For example, "WHERE id = @id"
					// with @id = 5 becomes "WHERE id = '5'".
					sql = sql.Replace(parameter.ParameterName, "'" + parameter.Value.ToString() + "'");
				}
				sb.AppendLine();
			}
			return sql;
		}

		/// <summary>
		/// Perform queries, inserts, updates, deletes and batches on the database.
		/// </summary>
		/// <returns>Number of rows that are affected by the Transact-SQL statement</returns>
		public virtual int ExecuteNonQueryRetNumOfRowsAffacted()
		{
			int rowsAffected;
			try
			{
				rowsAffected = cmd.ExecuteNonQuery();
			}
			catch (SystemException e)
			{
				helpers.LogError("AbstractDbCommandWrapper.ExecuteNonQueryRetNumOfRowsAffacted threw an exception.:\n" + CmdToString(cmd), e);
				// -2 marks failure. ExecuteNonQuery itself returns -1 for statements other than
				// INSERT, UPDATE and DELETE, so -2 keeps the two cases apart.
				rowsAffected = -2;
			}
			Dispose();

			return rowsAffected;
		}

		/// <summary>
		/// Perform queries, inserts, updates, deletes and batches on the database.
		/// </summary>
		/// <returns>True if the query succeeded, False if it failed</returns>
		public virtual bool ExecuteNonQuery()
		{
			bool retVal;

			try
			{
				cmd.ExecuteNonQuery();
				retVal = true;
			}
			catch (SystemException e)
			{
				helpers.LogError("AbstractDbCommandWrapper.ExecuteNonQuery threw an exception.:\n" + CmdToString(cmd), e);
				retVal = false;
			}

			Dispose();

			return retVal;
		}

		/// <summary>
		/// Setting cmd to null makes repeated calls harmless, which matters because every Execute
		/// method calls Dispose.
		/// </summary>
		public virtual void Dispose()
		{
			if (cmd != null)
			{
				cmd.Dispose();
				cmd = null;
			}
		}
	}
}
