// Stand-in for SQL Server Compact (System.Data.SqlServerCe), which can't be had here: only the
// members TelveVo.ModelDb calls. It hands on to SQLite through Mono.Data.Sqlite, accepts the SQL CE
// dialect of the given SQL (@@IDENTITY, TOP(n), GETDATE(), dateadd(mi, ..), len(),
// INFORMATION_SCHEMA.TABLES/COLUMNS, string + concatenation) and gives back what SQL CE gives:
// Int32 for INT columns and COUNT, decimal for @@IDENTITY, DateTime for dates, ints for enums.
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
	public sealed class SqlCeConnection : DbConnection
	{
		private string connectionString;
		internal SqliteConnection Inner;

		public SqlCeConnection(string connectionString)
		{
			ConnectionString = connectionString;
		}

		/// <summary>
		/// Data Source names the database file (backslashes work on any OS); Default Lock Timeout
		/// (ms) becomes SQLite's busy timeout. The other SQL CE keys have no SQLite counterpart. A
		/// missing file is refused, as SQL CE does, not created.
		/// </summary>
		public override string ConnectionString
		{
			get { return connectionString; }
			set
			{
				connectionString = value;
				Inner = new SqliteConnection(ToSqlite(value));
			}
		}

		internal static string ToSqlite(string ceConnectionString)
		{
			DbConnectionStringBuilder ce = new DbConnectionStringBuilder();
			ce.ConnectionString = ceConnectionString;
			object source, timeout;
			ce.TryGetValue("Data Source", out source);
			string file = Convert.ToString(source, CultureInfo.InvariantCulture).Replace('\\', Path.DirectorySeparatorChar);
			// SQL CE reads Default Lock Timeout in milliseconds. Here it is cut to whole seconds
			// with a floor of one, so 500 waits 1 second and 2500 waits 2.
			int seconds = ce.TryGetValue("Default Lock Timeout", out timeout) ? Math.Max(1, Convert.ToInt32(timeout, CultureInfo.InvariantCulture) / 1000) : 5;
			return "Data Source=" + file + ";Version=3;FailIfMissing=True;Default Timeout=" + seconds;
		}

		public override string Database { get { return ""; } }
		public override string DataSource { get { return Inner.DataSource; } }
		public override string ServerVersion { get { return Inner.ServerVersion; } }
		public override ConnectionState State { get { return Inner.State; } }
		public override void ChangeDatabase(string databaseName) { throw new NotSupportedException(); }
		public override void Open() { Inner.Open(); }
		public override void Close() { Inner.Close(); }

		/// <summary>
		/// The isolation level asked for is ignored and SQLite's default transaction is begun,
		/// whereas SQL CE begins a transaction at a level it supports.
		/// </summary>
		protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
		{
			return new SqlCeTransaction(this, Inner.BeginTransaction());
		}

		protected override DbCommand CreateDbCommand()
		{
			return new SqlCeCommand(null, this);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				Inner.Dispose();
			}
			base.Dispose(disposing);
		}
	}

	public sealed class SqlCeTransaction : DbTransaction
	{
		private readonly SqlCeConnection connection;
		internal readonly SqliteTransaction Inner;

		internal SqlCeTransaction(SqlCeConnection connection, SqliteTransaction inner)
		{
			this.connection = connection;
			Inner = inner;
		}

		protected override DbConnection DbConnection { get { return connection; } }
		public override IsolationLevel IsolationLevel { get { return Inner.IsolationLevel; } }
		public override void Commit() { Inner.Commit(); }
		public override void Rollback() { Inner.Rollback(); }

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				Inner.Dispose();
			}
			base.Dispose(disposing);
		}
	}

	public sealed class SqlCeCommand : DbCommand
	{
		private readonly SqliteCommand inner = new SqliteCommand();
		private readonly SqlCeParameterCollection parameters;
		private SqlCeConnection connection;
		private SqlCeTransaction transaction;

		public SqlCeCommand(string commandText, SqlCeConnection connection)
			: this(commandText, connection, null)
		{
		}

		public SqlCeCommand(string commandText, SqlCeConnection connection, SqlCeTransaction transaction)
		{
			CommandText = commandText;
			this.connection = connection;
			this.transaction = transaction;
			parameters = new SqlCeParameterCollection(inner.Parameters);
		}

		public override string CommandText { get; set; }
		public override int CommandTimeout { get; set; }
		/// <summary>
		/// Stored but never read here, so every command runs as SQL text; SQL CE also runs
		/// TableDirect, which opens a whole table by name.
		/// </summary>
		public override CommandType CommandType { get; set; }
		public override bool DesignTimeVisible { get; set; }
		public override UpdateRowSource UpdatedRowSource { get; set; }

		public new SqlCeParameterCollection Parameters { get { return parameters; } }
		protected override DbParameterCollection DbParameterCollection { get { return parameters; } }

		protected override DbConnection DbConnection
		{
			get { return connection; }
			set { connection = (SqlCeConnection)value; }
		}

		protected override DbTransaction DbTransaction
		{
			get { return transaction; }
			set { transaction = (SqlCeTransaction)value; }
		}

		public override void Cancel() { inner.Cancel(); }
		/// <summary>
		/// Does nothing in this stub, while SQL CE's Prepare creates a prepared version of the
		/// command on the data source.
		/// </summary>
		public override void Prepare() { }
		protected override DbParameter CreateDbParameter() { return new SqliteParameter(); }

		/// <summary>
		/// Hands the translated SQL, the connection, the transaction and the parameter values in
		/// SQLite's terms to the inner command.
		/// </summary>
		private SqliteCommand Ready()
		{
			inner.CommandText = SqlCeDialect.ToSqlite(CommandText);
			inner.Connection = connection.Inner;
			inner.Transaction = transaction == null ? null : transaction.Inner;
			foreach (SqliteParameter p in inner.Parameters)
			{
				if (!p.ParameterName.StartsWith("@"))
				{
					p.ParameterName = "@" + p.ParameterName;
				}
				if (p.Value is Enum || p.Value is bool)
				{
					p.Value = Convert.ToInt32(p.Value);
				}
				else if (p.Value is DateTime)
				{
					p.Value = SqlCeDialect.DateToString((DateTime)p.Value);
				}
			}
			return inner;
		}

		public override int ExecuteNonQuery()
		{
			return Ready().ExecuteNonQuery();
		}

		public override object ExecuteScalar()
		{
			using (SqlCeDataReader rd = ExecuteReader())
			{
				if (!rd.Read())
				{
					return null;
				}
				object value = rd.GetValue(0);
				// SQL CE gives @@IDENTITY as a decimal.
				if (value is int && CommandText.IndexOf("@@IDENTITY", StringComparison.OrdinalIgnoreCase) >= 0)
				{
					value = Convert.ToDecimal(value);
				}
				return value;
			}
		}

		public new SqlCeDataReader ExecuteReader()
		{
			return (SqlCeDataReader)ExecuteDbDataReader(CommandBehavior.Default);
		}

		protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
		{
			return new SqlCeDataReader(Ready().ExecuteReader(behavior));
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				inner.Dispose();
			}
			base.Dispose(disposing);
		}
	}

	public sealed class SqlCeParameterCollection : DbParameterCollection
	{
		private readonly SqliteParameterCollection inner;

		internal SqlCeParameterCollection(SqliteParameterCollection inner)
		{
			this.inner = inner;
		}

		public DbParameter AddWithValue(string parameterName, object value)
		{
			SqliteParameter p = new SqliteParameter(parameterName, value);
			inner.Add(p);
			return p;
		}

		/// <summary>
		/// The SqlDbType given is ignored and only the size is set, whereas SQL CE gives the
		/// parameter that type.
		/// </summary>
		public DbParameter Add(string parameterName, SqlDbType type, int size)
		{
			SqliteParameter p = new SqliteParameter(parameterName);
			p.Size = size;
			inner.Add(p);
			return p;
		}

		public override int Count { get { return inner.Count; } }
		public override object SyncRoot { get { return inner.SyncRoot; } }
		public override bool IsFixedSize { get { return inner.IsFixedSize; } }
		public override bool IsReadOnly { get { return inner.IsReadOnly; } }
		public override bool IsSynchronized { get { return inner.IsSynchronized; } }
		public override int Add(object value) { return inner.Add(value); }
		public override void AddRange(Array values) { inner.AddRange(values); }
		public override void Clear() { inner.Clear(); }
		public override bool Contains(object value) { return inner.Contains(value); }
		public override bool Contains(string value) { return inner.Contains(value); }
		public override void CopyTo(Array array, int index) { inner.CopyTo(array, index); }
		public override IEnumerator GetEnumerator() { return inner.GetEnumerator(); }
		public override int IndexOf(object value) { return inner.IndexOf(value); }
		public override int IndexOf(string parameterName) { return inner.IndexOf(parameterName); }
		public override void Insert(int index, object value) { inner.Insert(index, value); }
		public override void Remove(object value) { inner.Remove(value); }
		public override void RemoveAt(int index) { inner.RemoveAt(index); }
		public override void RemoveAt(string parameterName) { inner.RemoveAt(parameterName); }
		protected override DbParameter GetParameter(int index) { return inner[index]; }
		protected override DbParameter GetParameter(string parameterName) { return inner[parameterName]; }
		protected override void SetParameter(int index, DbParameter value) { inner[index] = (SqliteParameter)value; }
		protected override void SetParameter(string parameterName, DbParameter value) { inner[parameterName] = (SqliteParameter)value; }
	}

	/// <summary>
	/// Reads through SQLite's reader and gives values typed as SQL CE gives them: 64-bit integers
	/// as Int32, and date text in a column without a declared type (GETDATE(), dateadd, min of
	/// dates) as DateTime.
	/// </summary>
	public sealed class SqlCeDataReader : DbDataReader
	{
		private static readonly Regex dateText = new Regex(@"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d(\.\d+)?$");
		private readonly SqliteDataReader inner;

		internal SqlCeDataReader(SqliteDataReader inner)
		{
			this.inner = inner;
		}

		private object Fix(int i, object value)
		{
			if (value is long)
			{
				return (int)(long)value;
			}
			string s = value as string;
			if (s != null && dateText.IsMatch(s) && string.IsNullOrEmpty(inner.GetDataTypeName(i)))
			{
				return DateTime.ParseExact(s, new string[] { "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd HH:mm:ss.FFFFFFF" }, CultureInfo.InvariantCulture, DateTimeStyles.None);
			}
			return value;
		}

		public override object GetValue(int ordinal) { return Fix(ordinal, inner.GetValue(ordinal)); }
		public override object this[int ordinal] { get { return GetValue(ordinal); } }
		public override object this[string name] { get { return GetValue(inner.GetOrdinal(name)); } }

		public override int GetValues(object[] values)
		{
			int n = Math.Min(values.Length, FieldCount);
			for (int i = 0; i < n; i++)
			{
				values[i] = GetValue(i);
			}
			return n;
		}

		/// <summary>
		/// Object where SQLite knows no declared type: the value's type follows the row.
		/// </summary>
		public override Type GetFieldType(int ordinal)
		{
			if (string.IsNullOrEmpty(inner.GetDataTypeName(ordinal)))
			{
				return typeof(object);
			}
			Type t = inner.GetFieldType(ordinal);
			return t == typeof(long) ? typeof(int) : t;
		}

		public override int GetInt32(int ordinal) { return Convert.ToInt32(inner.GetValue(ordinal)); }
		public override long GetInt64(int ordinal) { return inner.GetInt64(ordinal); }
		public override DateTime GetDateTime(int ordinal) { return Convert.ToDateTime(GetValue(ordinal)); }
		public override int Depth { get { return inner.Depth; } }
		public override int FieldCount { get { return inner.FieldCount; } }
		public override bool HasRows { get { return inner.HasRows; } }
		public override bool IsClosed { get { return inner.IsClosed; } }
		public override int RecordsAffected { get { return inner.RecordsAffected; } }
		public override bool GetBoolean(int ordinal) { return inner.GetBoolean(ordinal); }
		public override byte GetByte(int ordinal) { return inner.GetByte(ordinal); }
		public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) { return inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length); }
		public override char GetChar(int ordinal) { return inner.GetChar(ordinal); }
		public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) { return inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length); }
		public override string GetDataTypeName(int ordinal) { return inner.GetDataTypeName(ordinal); }
		public override decimal GetDecimal(int ordinal) { return inner.GetDecimal(ordinal); }
		public override double GetDouble(int ordinal) { return inner.GetDouble(ordinal); }
		public override float GetFloat(int ordinal) { return inner.GetFloat(ordinal); }
		public override Guid GetGuid(int ordinal) { return inner.GetGuid(ordinal); }
		public override short GetInt16(int ordinal) { return inner.GetInt16(ordinal); }
		public override string GetName(int ordinal) { return inner.GetName(ordinal); }
		public override int GetOrdinal(string name) { return inner.GetOrdinal(name); }
		public override string GetString(int ordinal) { return inner.GetString(ordinal); }
		public override bool IsDBNull(int ordinal) { return inner.IsDBNull(ordinal); }
		public override bool NextResult() { return inner.NextResult(); }
		public override bool Read() { return inner.Read(); }
		public override void Close() { inner.Close(); }
		public override DataTable GetSchemaTable() { return inner.GetSchemaTable(); }
		public override IEnumerator GetEnumerator() { return new DbEnumerator(this); }
	}

	public sealed class SqlCeEngine : IDisposable
	{
		private readonly string connectionString;

		public SqlCeEngine(string connectionString)
		{
			this.connectionString = connectionString;
		}

		/// <summary>
		/// True when SQLite's integrity check passes on the database file.
		/// </summary>
		public bool Verify()
		{
			using (SqliteConnection cn = new SqliteConnection(SqlCeConnection.ToSqlite(connectionString)))
			using (SqliteCommand cmd = new SqliteCommand("PRAGMA integrity_check", cn))
			{
				cn.Open();
				return "ok".Equals(cmd.ExecuteScalar());
			}
		}

		public void Dispose()
		{
		}
	}

	/// <summary>
	/// Rewrites the SQL CE dialect that the given SQL uses into SQLite's.
	/// </summary>
	internal static class SqlCeDialect
	{
		private static readonly Regex literal = new Regex(@"'(?:[^']|'')*'");
		private static readonly Regex top = new Regex(@"\bSELECT\s+TOP\s*\(?\s*(\d+)\s*\)?", RegexOptions.IgnoreCase);
		/// <summary>
		/// Only the mi (minute) unit is rewritten. SQL CE's dateadd also takes units such as hour
		/// and day, which reach SQLite unchanged here.
		/// </summary>
		private static readonly Regex dateAdd = new Regex(@"\bdateadd\s*\(\s*mi\s*,", RegexOptions.IgnoreCase);

		private const string Tables = "(SELECT name AS TABLE_NAME FROM sqlite_master WHERE type = 'table')";
		private const string Columns = "(SELECT m.name AS TABLE_NAME, p.name AS COLUMN_NAME, p.cid + 1 AS ORDINAL_POSITION FROM sqlite_master m, pragma_table_info(m.name) p WHERE m.type = 'table')";

		internal static string DateToString(DateTime date)
		{
			return date.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Only the patterns below are rewritten; any other SQL CE syntax is passed to SQLite as it
		/// stands.
		/// </summary>
		internal static string ToSqlite(string sql)
		{
			// String literals are set aside as \u0001n\u0001 so that nothing inside them changes.
			List<string> literals = new List<string>();
			sql = literal.Replace(sql, m => { literals.Add(m.Value); return "\u0001" + (literals.Count - 1) + "\u0001"; });

			string limit = "";
			sql = top.Replace(sql, m => { limit = " LIMIT " + m.Groups[1].Value; return "SELECT"; }) + limit;
			sql = Regex.Replace(sql, @"@@IDENTITY", "last_insert_rowid()", RegexOptions.IgnoreCase);
			sql = Regex.Replace(sql, @"\bGETDATE\s*\(\s*\)", "strftime('%Y-%m-%d %H:%M:%f', 'now', 'localtime')", RegexOptions.IgnoreCase);
			sql = Regex.Replace(sql, @"\blen\s*\(", "length(", RegexOptions.IgnoreCase);
			sql = Regex.Replace(sql, @"\bINFORMATION_SCHEMA\.TABLES\b", Tables, RegexOptions.IgnoreCase);
			sql = Regex.Replace(sql, @"\bINFORMATION_SCHEMA\.COLUMNS\b", Columns, RegexOptions.IgnoreCase);
			// A + next to a string literal joins strings in SQL CE.
			sql = Regex.Replace(sql, "(\u0001\\d+\u0001)\\s*\\+", "$1 ||");
			sql = Regex.Replace(sql, "\\+\\s*(\u0001\\d+\u0001)", "|| $1");
			sql = RewriteDateAdd(sql);

			return Regex.Replace(sql, "\u0001(\\d+)\u0001", m => literals[int.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture)]);
		}

		/// <summary>
		/// dateadd(mi, n, d) becomes strftime(.., d, '+' || (n) || ' minutes').
		/// </summary>
		private static string RewriteDateAdd(string sql)
		{
			Match m;
			while ((m = dateAdd.Match(sql)).Success)
			{
				int depth = 0, comma = -1, end = m.Index + m.Length;
				for (; end < sql.Length; end++)
				{
					char c = sql[end];
					if (c == '(') depth++;
					else if (c == ')' && depth-- == 0) break;
					else if (c == ',' && depth == 0 && comma < 0) comma = end;
				}
				string n = sql.Substring(m.Index + m.Length, comma - m.Index - m.Length);
				string date = sql.Substring(comma + 1, end - comma - 1);
				sql = sql.Substring(0, m.Index) + "strftime('%Y-%m-%d %H:%M:%f', " + date + ", '+' || (" + n + ") || ' minutes')" + sql.Substring(end + 1);
			}
			return sql;
		}
	}
}
