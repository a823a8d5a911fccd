/*
 * Runs SQL Server commands on a given connection and transaction, with parameters added by name.
 * ExecuteIdentity executes the command, then reads @@IDENTITY through a second wrapper to return
 * the generated key.
 */
using System;
using System.Security.Permissions;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.SqlTypes;

namespace TelveVo.ModelDb {
	#region SqlDbCommandWrapper

	[System.Runtime.InteropServices.ComVisible( false )]
	internal class SqlDbCommandWrapper : AbstractDbCommandWrapper {
		public SqlDbCommandWrapper( string sql, DbConnection cn, DbTransaction transaction, Helpers helpers )
			: base( helpers ) {
			// The casts need a SqlConnection and a SqlTransaction; any other provider's objects
			// throw InvalidCastException here.
			this.cmd = new SqlCommand( sql, (SqlConnection)cn, (SqlTransaction)transaction );
		}

		public override void AddParameterWithValue( string name, object value ) {
			( (SqlCommand)cmd ).Parameters.AddWithValue( name, value );
		}

		public override void AddParameterWithValue( string name, SqlDbType type, int length, object value ) {
			( (SqlCommand)cmd ).Parameters.Add( name, type, length ).Value = value;
		}

		/// <summary>
		/// Returns the new identity when rows were affected, 0 when none were (n of 0 or -1), and
		/// -1 when a SystemException is caught or the scalar is null.
		/// </summary>
		public override int ExecuteIdentity() {
			int result = -1;
			SqlDbCommandWrapper wrapper = null;
			try {
				Int32 n = cmd.ExecuteNonQuery();
				if( n > 0 ) {
					// The follow-up query joins this command's transaction and runs on the same connection,
					// so it reads the last identity generated there.
					wrapper = new SqlDbCommandWrapper( "SELECT @@IDENTITY", cmd.Connection, cmd.Transaction, helpers );
					object identity = wrapper.ExecuteScalar();
					wrapper.Dispose();
					if( identity != null ) {
						// @@IDENTITY comes back boxed as decimal, so it is unboxed as decimal
						// before narrowing, e.g. 42m becomes 42.
						result = (int)(decimal)identity;
					}
				}
				else if( n == 0 || n == -1 ) {
					result = 0;
				}
			}
			catch( SystemException unhandled ) {
				// Only failures after the follow-up wrapper exists are logged; an exception from
				// the first ExecuteNonQuery leaves wrapper null and just yields -1.
				if( wrapper != null ) {
					helpers.LogError( "SqlDbCommandWrapper.ExecuteIdentity threw an exception.\n " + AbstractDbCommandWrapper.CmdToString( wrapper.cmd ), unhandled );
				}
			}

			// Disposal happens on every path, so this wrapper cannot be reused after
			// ExecuteIdentity.
			Dispose();

			return result;
		}
	}

	#endregion
}
