using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Collections.Generic;
using System.Web;
using System.Management;
using TelveVo.ModelDb.TypeLib;
using Ionic.Utils.Zip;
using System.Runtime.InteropServices;

namespace TelveVo.ModelDb
{
	/// <summary>
	/// Base of the model database.
	/// </summary>
	[ComVisible(false)]
	public abstract class DbBase : IDisposable
	{
		protected string connectionString;
		protected DbConnection cn;
		protected bool initialized = false;
		protected bool connectionStringValidated = false;
		private DbObjectFactory dbObjectFactory;
		private bool connectionStringValid;
		internal Helpers helpers = new Helpers();

		// Use only one connection per connection string and keep count of number of objects targeting each connection
		private static Dictionary<string, DbConnection> cachedConnections = new Dictionary<string, DbConnection>();
		private static Dictionary<string, int> cachedConnectionUseCount = new Dictionary<string, int>();
		/// <summary>
		/// Tells whether the instance is counted as a user of a cached connection. Needed when disconnecting
		/// </summary>
		private bool gotNewConnection = false;

		private bool disposed;

		/// <summary>
		/// Initializes an instance of a DbBase object
		/// </summary>
		public DbBase()
		{
			// The connection is fetched lazily by OpenConnection, so constructing an instance
			// never touches the database.
			cn = null;
			connectionStringValidated = false;
		}

		/// <summary>
		/// Initializses an instance of a DbBase object. Parameter ConnnectionString
		/// is sat to given parameter. Does not check if connecting with the given
		/// connectionstring is posible.
		/// </summary>
		/// <param name="connectionString">A connection string</param>
		protected DbBase(string connectionString)
		{
			cn = null;
			this.connectionString = connectionString;
			connectionStringValidated = false;
		}

		/// <summary>
		/// Reads the connection string from file. Does not check if connecting with the
		/// found connectionstring is posible.
		/// </summary>
		/// <returns>True if the file has either been read and a ConnectioString has been
		/// set or if a ConnectionString already has been set. False otherwhise</returns>
		public abstract bool ReadConnectionString();

		/// <summary>
		/// Returns an array of table names to check for existance in the database 
		/// when checking if a connection string is a valid database
		/// </summary>
		protected virtual string[] TablesForDbValidation
		{
			get
			{
				return null;
			}
		}

		/// <summary>
		/// Do not call Initialize from derived classes. Must be called in place of derived classes.
		/// Also, the derived classes should throw an exception if the call fails.
		/// </summary>
		protected virtual void Initialize()
		{
			initialized = false;
			connectionStringValidated = false;
			dbObjectFactory = new SqlCeDbObjectFactory();
			// The factory must exist before ReadConnectionString runs, since derived code may open
			// a connection through it.
			initialized = ReadConnectionString();
		}

		/// <summary>
		/// Gets the transaction for the current connection
		/// </summary>
		/// <returns>Transaction for the current connection</returns>
		protected internal DbTransaction GetTransaction()
		{
			OpenConnection();
			// The returned transaction belongs to the shared connection, so every instance on the
			// same connection string sees it.
			return cn.BeginTransaction();
		}

		/// <summary>
		/// Gets a command for selecting
		/// </summary>
		/// <param name="sql">SQL text of the command</param>
		/// <returns>db command</returns>
		protected internal DbCommandWrapper GetCommand(string sql)
		{
			OpenConnection();
			return dbObjectFactory.GetCommandWrapper(sql, cn, helpers);
		}

		/// <summary>
		/// Gets a command for modifying
		/// </summary>
		/// <param name="sql">SQL text of the command</param>
		/// <param name="transaction">Trasaction to use</param>
		/// <returns>db command</returns>
		protected internal DbCommandWrapper GetCommand(string sql, DbTransaction transaction)
		{
			OpenConnection();
			return dbObjectFactory.GetCommandWrapper(sql, cn, transaction, helpers);
		}

		/// <summary>
		/// Gets the connection this instance is associated with.
		/// </summary>
		protected DbConnection GetConnection()
		{
			return cn;
		}

		/// <summary>
		/// Gets a DbConnection with the same connection-string that other instances use.
		/// </summary>
		/// <param name="connectionString">The connectionstring to use</param>
		/// <returns>A DbConnection associated with the given connection string</returns>
		protected DbConnection GetNewConnection(string connectionString)
		{
			// A null entry means the last user disposed the connection; a fresh one is created and
			// the count restarts at 0.
			if (!cachedConnections.ContainsKey(connectionString) || cachedConnections[connectionString] == null)
			{
				cachedConnections[connectionString] = dbObjectFactory.GetConnection(connectionString);
				cachedConnectionUseCount[connectionString] = 0;
			}

			// Each instance adds itself to the count at most once, however many times it asks, so
			// Dispose decrements exactly once.
			if (!gotNewConnection)
			{
				gotNewConnection = true;
				cachedConnectionUseCount[connectionString]++;
			}

			return cachedConnections[connectionString];
		}

		/// <summary>
		/// Opens a connection, corresponding to the set connecitonstring, if it is closed.
		/// </summary>
		/// <returns>A boolean telling if a connection is now open or not</returns>
		protected bool OpenConnection()
		{
			// Failures are logged rather than thrown; callers learn of them only from the false
			// return.
			try
			{
				if (cn == null)
				{
					cn = GetNewConnection(connectionString);
				}

				if (cn.State == ConnectionState.Closed)
				{
					cn.Open();
				}
			}
			catch (Exception e)
			{
				helpers.LogError("Db.OpenConnection failed. ConnectionString: " + ConnectionStringForLog(connectionString), e);
			}

			return cn != null && cn.State == ConnectionState.Open;
		}

		/// <summary>
		/// Gets the connection string with any passwords hidden, for logging
		/// </summary>
		private static string ConnectionStringForLog(string connectionString)
		{
			try
			{
				DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
				builder.ConnectionString = connectionString;
				// Keys are matched case-insensitively by DbConnectionStringBuilder, so "Password"
				// or "PWD" are masked as well.
				foreach (string key in new string[] { "password", "pwd", "ssce:database password" })
				{
					if (builder.ContainsKey(key))
					{
						builder[key] = "*****";
					}
				}
				return builder.ConnectionString;
			}
			catch (ArgumentException)
			{
				return "(unreadable connection string)";
			}
		}

		[ComVisible(false)]
		public bool ValidConnectionString
		{
			get
			{
				// The result is cached after the first check, including a failed one, so a later
				// fix to the database is not noticed by this instance.
				if (!connectionStringValidated)
				{
					connectionStringValid = false;

					OpenConnection();

					string reason = "No reason";
					if (cn != null && cn.State == ConnectionState.Open)
					{
						//Check if tables exist
						string[] tables = this.TablesForDbValidation;
						// With no table list, any connection that opens is counted as valid.
						if (tables != null)
						{
							Dictionary<string, bool> tableNames = new Dictionary<string, bool>();
							string sql = "SELECT TABLE_NAME FROM INFORMATION_SCHEMA.TABLES";
							DbCommandWrapper cmd = GetCommand(sql);
							DbDataReader rd = cmd.ExecuteReader();
							if (rd != null)
							{
								while (rd.Read())
								{
									// The dictionary is used as a set of existing table names;
									// only key lookups matter.
									tableNames[(string)rd["TABLE_NAME"]] = true;
								}
								rd.Close();
							}

							connectionStringValid = true;
							foreach (string tableName in tables)
							{
								if (!tableNames.ContainsKey(tableName))
								{
									connectionStringValid = false;
									reason = "Required tables not found.";
									break;
								}
							}
						}
						else
						{
							connectionStringValid = true;
						}
					}
					else
					{
						reason = "No connection";
					}

					connectionStringValidated = true;
					if (!connectionStringValid)
					{
						helpers.LogError("DbBase.ValidConnectionString: Invalid connection string: " + ConnectionStringForLog(connectionString) + " - reason: " + reason, true);
					}
					else
					{
						helpers.LogError("DbBase.ValidConnectionString: Valid connection string: " + ConnectionStringForLog(connectionString), true);
					}
				}
				else
				{
					helpers.LogError("DbBase.ValidConnectionString: Connection string already validated as " + connectionStringValid, true);
				}

				return connectionStringValid;
			}
		}

		public bool IsInitialized
		{
			get { return initialized && !disposed; }
		}

		/// <summary>
		/// Disposes the database object freeing all the managed and unmanaged ressources 
		/// used.
		/// </summary>
		public virtual void Dispose()
		{
			if (!disposed)
			{
				if (gotNewConnection)
				{
					// Close cached connection if no others are using it and dispose of it
					cachedConnectionUseCount[connectionString]--;
					// Only the last user closes and disposes the shared connection; earlier users
					// just drop their reference.
					if (cachedConnectionUseCount[connectionString] == 0)
					{
						cachedConnections[connectionString] = null;
						try
						{
							cn.Close();
						}
						catch (Exception)
						{
						}
						cn.Dispose();
					}
					cn = null;

					gotNewConnection = false;
				}

				disposed = true;
			}
		}
	}
}
