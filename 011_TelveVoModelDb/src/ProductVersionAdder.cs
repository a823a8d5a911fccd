/*
 * Ensures a ProductVersion row exists for a given major and minor version, inserting one inside a
 * transaction when needed. Db supplies the commands and the transaction. The wildcard
 * Db.AnyProductVersion is never stored and counts as success.
 */
using System;
using System.Data.Common;
using TelveVo.ModelDb.TypeLib;

namespace TelveVo.ModelDb
{
	/// <summary>
	/// Handles adding and removing ProductVersion entities
	/// </summary>
	class ProductVersionAdder
	{
		private Db db;
		private ModelDb modelDb;
		private ProductVersion productVersion;

		internal ProductVersionAdder(Db db, ModelDb modelDb, ProductVersion productVersion)
		{
			this.db = db;
			this.modelDb = modelDb;
			this.productVersion = productVersion;
		}

		internal bool AddProductVersion()
		{
			bool success = true;

			if (!productVersion.Equals(Db.AnyProductVersion))
			{
				//Check if the product version already exists
				string sqlString = "SELECT COUNT(*) FROM ProductVersion WHERE " +
					"versionmajor = @versionmajor and versionminor = @versionminor";

				DbCommandWrapper cmd = db.GetCommand(sqlString);

				cmd.AddParameterWithValue("@versionmajor", productVersion.MajorVersion);
				cmd.AddParameterWithValue("@versionminor", productVersion.MinorVersion);

				// Any count other than exactly one triggers the insert: zero, more than one, or
				// int.MinValue when the count query fails.
				if (cmd.ExecuteInt() != 1)
				{
					success = false;
					DbTransaction transaction = db.GetTransaction();

					sqlString = "INSERT INTO ProductVersion (versionmajor, versionminor) " +
						"VALUES (@versionmajor, @versionminor)";

					cmd = db.GetCommand(sqlString, transaction);

					cmd.AddParameterWithValue("@versionmajor", productVersion.MajorVersion);
					cmd.AddParameterWithValue("@versionminor", productVersion.MinorVersion);

					if (cmd.ExecuteNonQuery())
					{
						success = true;
					}

					// Commits only when the insert succeeded, and SafeCommit's result becomes the
					// return value. Otherwise the transaction is rolled back and false is
					// returned.
					if (success)
					{
						success = db.SafeCommit(transaction);
					}
					else
					{
						db.SafeRollback(transaction);
					}
				}
				else
				{
					success = true;
				}
			}

			return success;
		}
	}
}
