/*
 * Hides the database engine behind one interface: DbBase keeps a factory and asks it for
 * connections and for command wrappers bound to a connection and an optional transaction. Two
 * implementations exist, one producing SQL Server Compact objects and one producing SQL Server
 * objects. In each, the overload without a transaction passes null to the full overload.
 */
using System.Runtime.InteropServices;
using System.Web;
using System.Management;


using System.Data;

using System.Data.Common;
using System.Data.SqlClient;
using System.Data.SqlServerCe;

namespace TelveVo.ModelDb
{
	[ComVisible(false)]
	interface DbObjectFactory
	{
		DbCommandWrapper GetCommandWrapper(string sql, System.Data.Common.DbConnection cn, Helpers helpers);
		DbCommandWrapper GetCommandWrapper(string sql, System.Data.Common.DbConnection cn, System.Data.Common.DbTransaction transaction, Helpers helpers);

		DbConnection GetConnection(string connectionString);

		bool VerifyDatabase(string connectionString);
	}

	[ComVisible(false)]
	class SqlCeDbObjectFactory : DbObjectFactory
	{
		#region DbObjectFactory Members

		public DbCommandWrapper GetCommandWrapper(string sql, System.Data.Common.DbConnection cn, Helpers helpers)
		{
			return GetCommandWrapper(sql, cn, null, helpers);
		}

		public DbCommandWrapper GetCommandWrapper(string sql, System.Data.Common.DbConnection cn, System.Data.Common.DbTransaction transaction, Helpers helpers)
		{
			return new SqlCeDbCommandWrapper(sql, cn, transaction, helpers);
		}

		public DbConnection GetConnection(string connectionString)
		{
			return new SqlCeConnection(connectionString);
		}

		/// <summary>
		/// SqlCeEngine.Verify checks the integrity of the Compact database file named by the
		/// connection string; it does not just test whether a connection opens.
		/// </summary>
		public bool VerifyDatabase(string connectionString)
		{
			SqlCeEngine engine = new SqlCeEngine(connectionString);
			bool isOk = engine.Verify();
			engine.Dispose();

			return isOk;
		}

		#endregion
	}

	[ComVisible(false)]
	class SqlServerObjectFactory : DbObjectFactory
	{
		#region DbObjectFactory Members

		public DbCommandWrapper GetCommandWrapper(string sql, System.Data.Common.DbConnection cn, Helpers helpers)
		{
			return GetCommandWrapper(sql, cn, null, helpers);
		}

		public DbCommandWrapper GetCommandWrapper(string sql, System.Data.Common.DbConnection cn, System.Data.Common.DbTransaction transaction, Helpers helpers)
		{
			return new SqlDbCommandWrapper(sql, cn, transaction, helpers);
		}

		public DbConnection GetConnection(string connectionString)
		{
			return new SqlConnection(connectionString);
		}

		/// <summary>
		/// Checks if a connection to the database can be opened
		/// </summary>
		public bool VerifyDatabase(string connectionString)
		{
			// Stays false unless Open succeeds and the state is Open. InvalidOperationException
			// and SqlException thrown while opening are swallowed, so an unreachable server reads
			// as false instead of throwing.
			bool retVal = false;

			try
			{
				// The as-cast succeeds here because GetConnection in this class returns a
				// SqlConnection.
				SqlConnection cn = GetConnection(connectionString) as SqlConnection;
				cn.Open();
				if (cn.State == ConnectionState.Open)
				{
					retVal = true;

					cn.Close();
				}
				cn.Dispose();
			}
			catch (System.InvalidOperationException)
			{
			}
			catch (SqlException)
			{
			}

			return retVal;
		}

		#endregion
	}
}
