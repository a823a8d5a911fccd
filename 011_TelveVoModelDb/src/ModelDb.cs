/*
 * Keeps the Model table of the model database in step with model files and answers queries about
 * those models. It also maintains the rows tied to the Model table: Model_Model dependencies,
 * ModelList_Model memberships and the PathConfiguration roots. Every command goes through the
 * shared Db object's command wrappers. A file under a root path is read into a ModelInfoContainer
 * chosen by file kind and inserted as a Model row, and UpdateModel then writes each attribute to
 * its own column plus the image; FileTouchedAtDb chooses add, update or remove from whether the
 * row and the file exist. Most lookups are held under a product-version ceiling from GetVersionSql
 * and, when Db.GetUserId is positive, to roots of that user or of no user. Search SQL is assembled
 * by GetModelsBaseSql and Search.GetModelsSearchSql, with a select list taken from two field maps
 * cached per instance until ResetAttributesCache clears them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlServerCe;
using System.Globalization;
using System.IO;
using System.Text;

namespace TelveVo.ModelDb
{
    using ModelInfoContainers;
    using TypeLib;

    /// <summary>
    /// Wraps one Db instance and runs all Model-table reads and writes through it; it holds no
    /// connection of its own, only the version flag and the per-instance field caches declared at
    /// the end.
    /// </summary>
    internal class ModelDb
    {
        /// <summary>
        /// Records whether the database's product version equals Db.AnyProductVersion and starts
        /// both shown-field cache slots empty; slot 0 is for search-only fields, slot 1 for all
        /// shown fields.
        /// </summary>
        internal ModelDb(Db db)
        {
            this.db = db;
            anyVersion = db.ProductVersion.Equals(Db.AnyProductVersion);
            modelShownFieldsCache = new Dictionary<string, List<string>>[2];
            modelShownFieldsCache[0] = null;
            modelShownFieldsCache[1] = null;
        }

        #region Public methods

        /// <summary>
        /// Longest attribute value UpdateModel stores; a longer value is cut to this length minus
        /// three and given "...", so the stored text is exactly this long.
        /// </summary>
        static int attributeFieldLength = 255;
        /// <summary>
        /// Same kind of limit, applied only to the attribute whose column name is "description"
        /// compared case-insensitively; every other attribute uses attributeFieldLength.
        /// </summary>
        static int descriptionAttributeFieldLength = 255;

        /// <summary>
        /// The checks short-circuit in order, so the duplicate and dependency queries only run when
        /// no newer revision was found; any one of them reporting a problem makes the result true.
        /// </summary>
        internal bool HasProblems(int modelId)
        {
            return ExistsNewerRevision(modelId) || ExistsDuplicateRevision(modelId) || HasMissingDependencies(modelId);
        }

        // Check if there is a newer revision of the model
        internal bool ExistsNewerRevision(int modelId)
        {
            // A positive user id adds a filter to both PathConfiguration joins so only roots of
            // that user or of no user count; zero or less leaves every root visible.
            int userid = db.GetUserId();

            // m2 is pinned to the given model and m1 walks every model with the same vcid and a
            // higher revision, both held under the current version ceiling; {2} and {3} land in
            // the join ON clauses, not in WHERE.
            string sql = @"
SELECT m1.revision
FROM model m1
INNER JOIN PathConfiguration pc1 ON m1.pathid = pc1.id {2}
INNER JOIN model m2 ON m1.vcid = m2.vcid
INNER JOIN PathConfiguration pc2 ON m2.pathid = pc2.id {3}
WHERE m2.id = @modelId AND m2.revision < m1.revision and {0} and {1}
ORDER BY m1.revision DESC";

            string sqlWithVersion = string.Format(sql,
                GetVersionSql("m1"),
                GetVersionSql("m2"),
                userid > 0 ? "AND (pc1.userid = @userid OR pc1.userid IS NULL)" : "",
                userid > 0 ? "AND (pc2.userid = @userid OR pc2.userid IS NULL)" : "");

            DbCommandWrapper cmd = db.GetCommand(sqlWithVersion);
            cmd.AddParameterWithValue("@modelId", modelId);
            if (userid > 0)
                cmd.AddParameterWithValue("@userid", userid);

            // True only when ExecuteInt gives a positive value; with the DESC ordering the first
            // row carries the highest newer revision.
            int result = cmd.ExecuteInt();
            return result > 0;
        }

        // Check if there are several local models with the same revision
        internal bool ExistsDuplicateRevision(int modelId)
        {
            int userid = db.GetUserId();

            // Counts local rows sharing the model's vcid and revision. The model matches itself
            // through m1, so one local copy gives 1 and the result is true only from 2 upward; a
            // model that is not local gives 0 because m2.local=1 is required.
            string sql = @"
SELECT count(m1.revision) AS count 
FROM model m1
INNER JOIN PathConfiguration pc1 ON m1.pathid = pc1.id {2}
INNER JOIN model m2 ON m1.vcid = m2.vcid
INNER JOIN PathConfiguration pc2 ON m2.pathid = pc2.id {3}
WHERE m2.id = @modelId AND m2.revision = m1.revision and m1.local=1 and m2.local=1 and {0} and {1}";

            string sqlWithVersion = string.Format(sql,
                GetVersionSql("m1"),
                GetVersionSql("m2"),
                userid > 0 ? "AND (pc1.userid = @userid OR pc1.userid IS NULL)" : "",
                userid > 0 ? "AND (pc2.userid = @userid OR pc2.userid IS NULL)" : "");

            DbCommandWrapper cmd = db.GetCommand(sqlWithVersion);
            cmd.AddParameterWithValue("@modelId", modelId);
            if (userid > 0)
                cmd.AddParameterWithValue("@userid", userid);

            int result = cmd.ExecuteInt();
            return result > 1;
        }

        // Check if a model has dependencies that point to 
        // non-existing vcIds
        internal bool HasMissingDependencies(int modelId)
        {
            // Looks only at dependency rows recorded for the exact current major and minor
            // version. A dependency counts as missing when no Model row with its vcid exists under
            // the version ceiling, which the LEFT JOIN shows as rm.id IS NULL.
            string sql = string.Format(@"
                SELECT count(mm.modelid) FROM Model_Model mm 
                LEFT JOIN Model rm ON rm.vcid = mm.requiredModelVcid and {0}
                WHERE mm.modelId = @modelId AND rm.id IS NULL AND mm.versionMajor=@versionMajor and mm.versionMinor=@versionMinor
            ", GetVersionSql("rm"));
            DbCommandWrapper cmd = db.GetCommand(sql);
            cmd.AddParameterWithValue("@modelId", modelId);
            cmd.AddParameterWithValue("@versionMajor", db.ProductVersion.MajorVersion);
            cmd.AddParameterWithValue("@versionMinor", db.ProductVersion.MinorVersion);
            int result = cmd.ExecuteInt();
            return result > 0;
        }

        /// <summary>
        /// Overload that uses the database's current product version.
        /// </summary>
        internal string GetVersionSql(string tablePrefix)
        {
            return GetVersionSql(tablePrefix, db.ProductVersion.MajorVersion, db.ProductVersion.MinorVersion);
        }

        /// <summary>
        /// Builds a version-ceiling predicate padded with spaces for splicing into SQL. For prefix
        /// "m" it yields " m.versionmajor*10000+m.versionminor &lt;= N ", where N comes from
        /// ProductVersion.GetCombinedVersion of the two arguments; a row of version 4.2 is weighed
        /// as 40002 on the left. A null prefix leaves the columns unqualified for single-table
        /// queries.
        /// </summary>
        internal string GetVersionSql(string tablePrefix, int versionmajor, int versionminor)
        {
            string res;
            if (tablePrefix == null)
                res = " versionmajor*10000+versionminor <= "
                      + (ProductVersion.GetCombinedVersion(versionmajor, versionminor)).ToString() + " ";
            else
                res = " " + tablePrefix + ".versionmajor*10000+" + tablePrefix + ".versionminor <= "
                      + (ProductVersion.GetCombinedVersion(versionmajor, versionminor)).ToString() + " ";
            return res;
        }

        /// <summary>
        /// Overload that uses the database's current product version.
        /// </summary>
        internal string GetVersionSqlExact(string tablePrefix)
        {
            return GetVersionSqlExact(tablePrefix, db.ProductVersion.MajorVersion, db.ProductVersion.MinorVersion);
        }

        /// <summary>
        /// Exact-match predicate: for prefix "mm" and version 4.2 it returns " (mm.versionmajor = 4
        /// and mm.versionminor=2) ", so rows of any other version, older ones included, are
        /// excluded.
        /// </summary>
        internal string GetVersionSqlExact(string tablePrefix, int versionmajor, int versionminor)
        {
            // This exact matching for component libraries must be done since the searches are based on the pagination and ratings too
            string res;
            if (tablePrefix == null)
                res = " (versionmajor = " + versionmajor + " and versionminor=" + versionminor + ") ";
            else
                res = " (" + tablePrefix + ".versionmajor = " + versionmajor + " and " + tablePrefix + ".versionminor=" + versionminor + ") ";
            return res;
        }

        /// <summary>
        /// Inserts one Model row from the container, then fills its attribute columns and image
        /// through UpdateModel. Returns false when the container has no attributes or the insert
        /// yields no id. Throws PathMarkedForDeletionException when a failed insert belongs to a
        /// root that is marked for deletion or has no PathConfiguration row any more.
        /// </summary>
        internal bool AddModelToDb(int rootPathId, ModelInfoContainer modelInfoContainer)
        {
            bool result;
            Dictionary<string, string> attributes = modelInfoContainer.Attributes;
            if (attributes != null)
            {
                // Looks the type up by name with the create flag set, so a type row exists before
                // the model refers to it.
                db.GetType(modelInfoContainer.Type, true, modelInfoContainer.CategoryId);

                // Stays null, so the insert and the following UpdateModel both run without a
                // transaction.
                DbTransaction transaction = null;

                // No need for transaction, since there is only one insert                
                string addSql = "INSERT INTO Model (name, revision, type, url, categoryId, local, package, pathId, image) "
                                + "VALUES(@name, @revision, @type, @url, @categoryId, @local, @package, @pathId, @image)";
                DbCommandWrapper newModelCommand = db.GetCommand(addSql, transaction);

                // Name and type are cut to 255 and 50 characters and the URL to 511 further down;
                // only the URL cut is logged.
                newModelCommand.AddParameterWithValue("@name", helpers.Truncate(modelInfoContainer.Name, 255));
                newModelCommand.AddParameterWithValue("@revision", modelInfoContainer.Revision);
                newModelCommand.AddParameterWithValue("@type", helpers.Truncate(modelInfoContainer.Type, 50));

				if (modelInfoContainer.Url != null && modelInfoContainer.Url.Length > 511)
				{
					helpers.LogError("Model URL was truncated. The database cannot support URLs that are longer than 511 characters.");					
				}				

                newModelCommand.AddParameterWithValue("@url", helpers.Truncate(modelInfoContainer.Url, 511));
                newModelCommand.AddParameterWithValue("@categoryId", (int)modelInfoContainer.CategoryId);
                newModelCommand.AddParameterWithValue("@local", modelInfoContainer.Local);
                newModelCommand.AddParameterWithValue("@package", modelInfoContainer.Package);
                newModelCommand.AddParameterWithValue("@pathId", rootPathId);

                // A missing image is bound as DBNull with size 0, so the @image parameter named in
                // the SQL is always declared.
                byte[] imageData = modelInfoContainer.ImageData;
                if (imageData != null)
                    newModelCommand.AddParameterWithValue("@image", SqlDbType.Image, imageData.Length, imageData);
                else
                    newModelCommand.AddParameterWithValue("@image", SqlDbType.Image, 0, DBNull.Value);

                // The command text is rendered only when verbose logging is on; otherwise the
                // failure logs below carry an empty string.
                string newModelSqlCmd = "";
                if (helpers.VerboseLogging)
                    newModelSqlCmd = AbstractDbCommandWrapper.CmdToString(newModelCommand);

                // The insert runs while holding db.markPathForDeletionMutex when one exists, so it
                // cannot interleave with other holders of that mutex; the failure branch then
                // reads the root's markedForDeletion flag.
                if (db.markPathForDeletionMutex != null) db.markPathForDeletionMutex.WaitOne();
                int modelId = newModelCommand.ExecuteIdentity();
                if (db.markPathForDeletionMutex != null) db.markPathForDeletionMutex.ReleaseMutex();

                // Only a positive identity counts as a new row. The result is true as soon as the
                // row exists, whatever UpdateModel returns.
                if (modelId > 0)
                {
                    // Insert all Attributes and Versions
                    UpdateModel(modelId, modelInfoContainer, transaction);
                    result = true;
                }
                else
                {
                    // Failed to insert the model, check whether the path is being deleted
                    addSql = "SELECT markedForDeletion FROM PathConfiguration WHERE id = @pathId";
                    newModelCommand = db.GetCommand(addSql);
                    newModelCommand.AddParameterWithValue("@pathId", rootPathId);
                    object scalar = newModelCommand.ExecuteScalar();
                    // A null scalar means the PathConfiguration row is gone, which is handled the
                    // same as markedForDeletion being true.
                    bool deleted = (scalar == null || (bool)scalar);

                    if (deleted) // might already been deleted or been in the process of deleted if scalar == null!!!
                    {
                        helpers.LogError(string.Format("ModelDb.AddModelToDb({0},{1} ({2})): modelId < 0 (PathMarkedForDeletion) for command: {3}",
                                 rootPathId.ToString(), modelInfoContainer.Name, modelInfoContainer.Url, newModelSqlCmd), true);
                        throw new PathMarkedForDeletionException();
                    }
                    helpers.LogError(string.Format("ModelDb.AddModelToDb({0},{1} ({2})): modelId < 0 for command: {3}",
                                                rootPathId.ToString(), modelInfoContainer.Name, modelInfoContainer.Url, newModelSqlCmd));
                    result = false;
                }
            }
            else
            {
                helpers.LogError(string.Format("ModelDb.AddModelToDb({0},{1} ({2})): attributes == null",
                        rootPathId.ToString(), modelInfoContainer.Name, modelInfoContainer.Url), true);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Maps each model id under the root path to its URL, with NullOrString handling a null URL
        /// column; returns null rather than an empty map when no reader is obtained.
        /// </summary>
        internal Dictionary<int, string> GetRootPathModels(int pathId)
        {
            Dictionary<int, string> result = null;

            string sql = "SELECT url, id FROM Model WHERE pathId = @pathId";
            DbCommandWrapper command = db.GetCommand(sql);
            command.AddParameterWithValue("@pathId", pathId);

            DbDataReader reader = command.ExecuteReader();
            if (reader != null)
            {
                result = new Dictionary<int, string>();
                while (reader.Read())
                {
                    result[(int)reader["id"]] = helpers.NullOrString(reader["url"]);
                }
                reader.Close();
            }
            return result;
        }

        /// <summary>
        /// Looks the model up by URL within the root path first and, failing that, by the
        /// container's "vcid" attribute within the same path. A found row is updated in place;
        /// otherwise a new row is inserted. modelId carries the lookup result back to the caller.
        /// </summary>
        internal bool AddOrUpdateModel(int rootPathId, ModelInfoContainer modelInfo, ref int modelId)
        {
            modelId = GetModelIdByUrl(modelInfo.Url, rootPathId);
            if (modelId <= 0 && modelInfo.Attributes.ContainsKey("vcid"))
                modelId = GetModelIdByVcid(modelInfo.Attributes["vcid"], rootPathId);
            bool result;
            if (modelId > 0)
                result = UpdateModel(modelId, modelInfo, null);
            else
                result = AddModelToDb(rootPathId, modelInfo);
            return result;
        }

        /// <summary>
        /// Update/delete/add Gets called when a vcm file changed.
        /// Update the database for a  certain path.
        /// </summary>
        /// <param name="rootPathId">Root path id.</param>
        /// <param name="path">Path.</param>
        /// <returns>was the model/state touched.</returns>
        internal FileProcessing FileTouchedAtDb(int rootPathId, string path)
        {
            // Starts as Failed and changes only when the chosen step succeeds. Row and file both
            // present means update, row present but file gone means remove, file without row means
            // add, and neither means NoProcessing.
            FileProcessing touched = FileProcessing.Failed;
            int modelId = GetModelIdByUrl(helpers.PathToUrl(path), rootPathId);
            bool fileExists = File.Exists(path);

            if (modelId > 0)
            {
                if (fileExists == false)
                {
                    // Model has been removed
                    if (RemoveFileFromDb(rootPathId, path))
                        touched = FileProcessing.Removed;
                    // The second LogError argument is true unless the step failed; the same
                    // pattern is used for update and add.
                    helpers.LogError("Remove " + path + " : " + touched, touched != FileProcessing.Failed);

                }
                else
                {
                    // Model has been updated
                    if (UpdateModel(modelId, path))
                        touched = FileProcessing.Updated;
                    helpers.LogError("Update " + path + " : " + touched, touched != FileProcessing.Failed);
                }
            }
            else if (fileExists)
            {
                // Model doesn't exist in the db, but the file exists, add it
                if (AddFileToDb(rootPathId, path))
                    touched = FileProcessing.Added;
                helpers.LogError("Add " + path + " : " + touched, touched != FileProcessing.Failed);
            }
            else
            {
                touched = FileProcessing.NoProcessing;
            }

            return touched;
        }

        /// <summary>
        /// Get the models that this model depends on.
        /// </summary>
        /// <param name="modelId">Model to lookup.</param>
        /// <returns>Dependencies.</returns>
        internal DataTable GetDependencies(int modelId)
        {
            // The LEFT JOIN keeps dependency rows whose vcid matches no visible model, leaving
            // rm.name and rm.url null for them; only dependencies recorded for the exact current
            // version are listed.
            string sql = string.Format(@"
                SELECT mm.modelId, mm.requiredModelVcId, mm.requiredModelName, rm.name, rm.url FROM Model_Model mm 
                LEFT JOIN Model rm ON rm.vcid = mm.requiredModelVcid and {0}
                WHERE mm.modelId = @modelId and mm.versionMajor=@versionMajor and mm.versionMinor=@versionMinor
            ", GetVersionSql("rm", db.ProductVersion.MajorVersion, db.ProductVersion.MinorVersion));
            DbCommandWrapper cmd = db.GetCommand(sql);
            cmd.AddParameterWithValue("@modelId", modelId);
            cmd.AddParameterWithValue("@versionMajor", db.ProductVersion.MajorVersion);
            cmd.AddParameterWithValue("@versionMinor", db.ProductVersion.MinorVersion);
            return cmd.ExecuteDataTable();
        }

        /// <summary>
        /// Get the image of the model.
        /// </summary>
        /// <param name="modelId"></param>
        /// <returns>Image.</returns>
        internal byte[] GetImage(int modelId)
        {
            string sql = "SELECT image FROM model WHERE id=@modelId";
            DbCommandWrapper cmd = db.GetCommand(sql);
            cmd.AddParameterWithValue("@modelId", modelId);
            // Returns the stored image bytes exactly as AddModelToDb or UpdateModel bound them.
            return (byte[])cmd.ExecuteScalar();
        }

        /// <summary>
        /// Get the missing dependencies for a model.
        /// </summary>
        /// <param name="modelId"></param>
        /// <returns>Missing dependencies.</returns>
        internal DataTable GetMissingDependencies(int modelId)
        {
            // Unlike HasMissingDependencies, the exact version test applies to the dependency rows
            // and none applies to the joined Model rows, so a model with the vcid in any version
            // satisfies the dependency.
            string sql = string.Format("SELECT * FROM Model_Model mm LEFT JOIN Model m ON m.vcid = mm.requiredModelVcid WHERE mm.modelId = @modelId and m.id IS NULL and {0}", GetVersionSqlExact("mm"));
            DbCommandWrapper cmd = db.GetCommand(sql);
            cmd.AddParameterWithValue("@modelId", modelId);
            return cmd.ExecuteDataTable();
        }

        /// <summary>
        /// Returns the model as a DataTable.
        /// </summary>
        /// <param name="modelId">ModelId.</param>
        /// <returns>Model.</returns>
        internal DataTable GetModel(int modelId)
        {
            // Uses a null prefix because the query has no alias; a model whose version is above
            // the current ceiling comes back as an empty table.
            string sql = string.Format("SELECT * FROM Model WHERE id = @modelId and {0}", GetVersionSql(null));
            DbCommandWrapper cmd = db.GetCommand(sql);
            cmd.AddParameterWithValue("@modelId", modelId);
            return cmd.ExecuteDataTable();
        }

        /// <summary>
        /// Returns the modified date of the model
        /// </summary>
        /// <param name="id">ModelId.</param>
        /// <returns>Modified date.</returns>
        internal DateTime? GetModelDateModified(int id)
        {
            DateTime? result = null;
            string sql = "SELECT modified FROM Model WHERE id = @id";
            DbCommandWrapper cmd = db.GetCommand(sql);
            cmd.AddParameterWithValue("@id", id);
            object value = cmd.ExecuteScalar();

            // The scalar is cast straight to DateTime?, so a null scalar gives null.
            result = (DateTime?)value;
            return result;
        }

        internal int GetModelIdByUrl(string url)
        {
            // A root path id of -1 drops the path filter and searches every root visible to the
            // user.
            return GetModelIdByUrl(url, -1);
        }

        internal int GetModelIdByUrl(string url, int rootPathId)
        {
            int userid = db.GetUserId();

            // {1} and {2} join the PathConfiguration ON clause. The ordering puts the highest
            // revision first and, among equal revisions, the local copy (local 1 before 0), so the
            // first row is the newest, local-preferred match.
            string sql = string.Format("SELECT m.id FROM Model m INNER JOIN PathConfiguration pc ON m.pathid = pc.id {1} {2} WHERE m.url = @url and {0} ORDER BY m.revision DESC, m.local DESC",
                GetVersionSql("m"),
                userid > 0 ? "AND (pc.userid = @userid OR pc.userid IS NULL)" : "",
                rootPathId > 0 ? "AND (pc.id = @rootPathId)" : "");
            DbCommandWrapper cmd = db.GetCommand(sql);
            cmd.AddParameterWithValue("@url", url);
            if (userid > 0)
                cmd.AddParameterWithValue("@userid", userid);
            if (rootPathId > 0)
                cmd.AddParameterWithValue("@rootPathId", rootPathId);

            return cmd.ExecuteInt();
        }

        /// <summary>
        /// Same lookup by vcid, restricted to one path and ordered the same way; AddOrUpdateModel
        /// uses it when the URL finds nothing.
        /// </summary>
        internal int GetModelIdByVcid(string vcid, int pathId)
        {
            int userid = db.GetUserId();

            string sql = string.Format("SELECT m.id FROM Model m INNER JOIN PathConfiguration pc ON m.pathid = pc.id {1} WHERE m.vcid = @vcid and m.pathId = @pathId and {0} ORDER BY m.revision DESC, m.local DESC",
                GetVersionSql("m"),
                userid > 0 ? "AND (pc.userid = @userid OR pc.userid IS NULL)" : "");
            DbCommandWrapper cmd = db.GetCommand(sql);
            cmd.AddParameterWithValue("@vcid", vcid);
            cmd.AddParameterWithValue("@pathId", pathId);
            if (userid > 0)
                cmd.AddParameterWithValue("@userid", userid);

            return cmd.ExecuteInt();
        }

        /// <summary>
        /// Same vcid lookup without a path restriction, across all roots visible to the user.
        /// </summary>
        internal int GetModelIdByVcid(string vcid)
        {
            int userid = db.GetUserId();

            string sql = string.Format("SELECT m.id FROM Model m INNER JOIN PathConfiguration pc ON m.pathid = pc.id {1} WHERE m.vcid = @vcid and {0} ORDER BY m.revision DESC, m.local DESC",
                GetVersionSql("m"),
                userid > 0 ? "AND (pc.userid = @userid OR pc.userid IS NULL)" : "");
            DbCommandWrapper cmd = db.GetCommand(sql);
            cmd.AddParameterWithValue("@vcid", vcid);
            if (userid > 0)
                cmd.AddParameterWithValue("@userid", userid);

            return cmd.ExecuteInt();
        }

        /// <summary>
        /// Get models.
        /// </summary>
        /// <param name="rootPathIds">RootPathIds to search in. If null or empty, all paths are searched.</param>
        /// <returns>DataTable.</returns>
        internal DataTable GetModels(List<int> rootPathIds)
        {
            // With no ids, every model of every path and version is returned. Ids are joined as
            // plain integers, for example [3, 7] gives " WHERE pathid IN (3,7)".
            string sql = "SELECT * FROM Model ";
            if (rootPathIds != null && rootPathIds.Count > 0)
            {
                StringBuilder idsList = new StringBuilder();
                bool first = true;
                foreach (int id in rootPathIds)
                {
                    if (first)
                        first = false;
                    else
                        idsList.Append(",");
                    idsList.Append(id.ToString());
                }

                sql += string.Format(" WHERE pathid IN ({0})", idsList.ToString());
            }

            DbCommandWrapper cmd = db.GetCommand(sql);
            return cmd.ExecuteDataTable();
        }

        /// <summary>
        /// Get the models that match certain search criteria.
        /// </summary>
        /// <param name="searchStr">Search in metadata.</param>
        /// <param name="includeComponents">Get components.</param>
        /// <param name="includeLayouts">Get layouts.</param>
        /// <param name="attributeIds">AttributeIds to search for (attribute definitions, could be null or embedded).</param>
        /// <param name="values">Attribute values (could be null or embedded).</param>
        /// <param name="urlStart">Search in urls (search can be null or embedded).</param>
        /// <returns>DataTable, or null if the search could not be built.</returns>
        internal DataTable GetModelsDataTable(string searchStr,
            bool includeComponents, bool includeLayouts, bool includeOtherFiles, bool includeComponentPackages,
                int[] attributeIds, string[] values,
                int modelListId, string urlStart, int pathId, int userid, bool includeLocal, bool includeRemote)
        {
            // Returns null when GetModelsCommand could not turn the search text into SQL.
            DbCommandWrapper cmd = GetModelsCommand(searchStr, includeComponents, includeLayouts, includeOtherFiles, includeComponentPackages, attributeIds, values, modelListId,
                                             urlStart, pathId, userid, includeLocal, includeRemote);
            if (cmd != null)
                return cmd.ExecuteDataTable();
            return null;
        }

        /// <summary>
        /// Clears both field maps and the select lists built from them, so the next query rebuilds
        /// them from the attribute definitions in the database.
        /// </summary>
        internal void ResetAttributesCache()
        {
            modelShownFieldsCache[0] = null;
            modelShownFieldsCache[1] = null;
            modelShownFieldsSqlCache[0] = null;
            modelShownFieldsSqlCache[1] = null;
        }

        /// <summary>
        /// Builds and caches a map from lower-cased UI name to a list whose first entry is the UI
        /// name as first seen and whose later entries are column expressions. An attribute with UI
        /// name "Author" and column "author" gives the entry "author" → ["Author", "m.[author]"].
        /// </summary>
        internal Dictionary<string, List<string>> GetModelShownFields(bool onlySearchFields)
        {
            int idx = onlySearchFields ? 0 : 1;
            if (modelShownFieldsCache[idx] == null)
            {
                modelShownFieldsCache[idx] = new Dictionary<string, List<string>>();

                // The reader arguments are the same for both slots; onlySearchFields only changes
                // which extra keys are added after the loop.
                DbDataReader reader = db.GetAttributesReader(false, null, CategoryId.Undefined, true, true, false, true);
                if (reader != null)
                {
                    // Copy all attribute names to a dictionary containing all search fields
                    while (reader.Read())
                    {
                        string uiname = (string)reader["uiname"];
                        string dbname = (string)reader["name"];

                        SetField(modelShownFieldsCache[idx], uiname, "m.[" + dbname + "]");
                    }
                    reader.Close();
                }

                // Category is added to both maps, _Id and _CategoryId only to the full one, so the
                // two slots differ only by those two keys.
                SetField(modelShownFieldsCache[idx], "Category", "mtc.name");
                if (!(onlySearchFields))
                {
                    SetField(modelShownFieldsCache[idx], "_Id", "m.id");
                    SetField(modelShownFieldsCache[idx], "_CategoryId", "m.categoryid");
                }
            }
            return modelShownFieldsCache[idx];
        }

        /// <summary>
        /// Get component/layout models.
        /// </summary>
        /// <param name="searchStr">Search in metadata.</param>
        /// <param name="includeComponents">Get components.</param>
        /// <param name="includeLayouts">Get layouts.</param>
        /// <param name="attributeIds">AttributeIds to search for (attribute definitions, could be null or embedded).</param>
        /// <param name="values">Attribute values (could be null or embedded).</param>
        /// <param name="urlStart">Search in urls (search can be null or embedded).</param>
        /// <returns>DataReader. Remember to call DataReader.Close() when you are done using the reader.</returns>
        internal DbDataReader GetModelsReader(string searchStr,
            bool includeComponents, bool includeLayouts, bool includeOtherFiles, bool includeComponentPackages,
            int[] attributeIds, string[] values,
            int modelListId, string urlStart, int pathId, int userid, bool includeLocal, bool includeRemote)
        {
            // Returns null when the search cannot be built; otherwise the caller owns the reader
            // and must close it.
            DbCommandWrapper cmd = GetModelsCommand(searchStr, includeComponents, includeLayouts, includeOtherFiles, includeComponentPackages, attributeIds, values, modelListId, urlStart, pathId, userid, includeLocal, includeRemote);
            if (cmd != null)
                return cmd.ExecuteReader();
            return null;
        }

        /// <summary>
        /// Get the url of a model.
        /// </summary>
        /// <param name="id"></param>
        /// <returns>URL.</returns>
        internal string GetModelUrl(int id)
        {
            string sql = string.Format("SELECT url FROM Model WHERE id = @id");
            DbCommandWrapper cmd = db.GetCommand(sql);

            cmd.AddParameterWithValue("@id", id);
            // Returns the URL through ExecuteString for the given id.
            return cmd.ExecuteString();
        }

        /// <summary>
        /// Get the vcid of a model.
        /// </summary>
        /// <param name="modelId"></param>
        /// <returns>VCId.</returns>
        internal string GetModelVcid(int modelId)
        {
            string sql = string.Format("SELECT vcid FROM Model WHERE id = @id");
            DbCommandWrapper cmd = db.GetCommand(sql);

            cmd.AddParameterWithValue("@id", modelId);
            return cmd.ExecuteString();
        }

        /// <summary>
        /// Get all revisions of a model.
        /// </summary>
        /// <param name="modelId"></param>
        /// <returns>DataTable.</returns>
        internal DataTable GetRevisions(int modelId)
        {
            int userid = db.GetUserId();

            // The reason for the seperate select for components is that the same library
            // should be used even though the application version switches
            string sql = string.Format(@"
SELECT m.id, m.url, m.revision, m.local, pc.name as rootpathname FROM Model m
INNER JOIN Model m2 ON m.vcid = m2.vcid
INNER JOIN PathConfiguration pc on pc.id = m.pathId {0}
WHERE m2.id = @modelId and m2.categoryid = @categoryIdComponents
union
SELECT m.id, m.url, m.revision, m.local, pc.name as rootpathname FROM Model m
INNER JOIN PathConfiguration pc on pc.id = m.pathId {0}
WHERE m.id = @modelId and m.categoryid != @categoryIdComponents 
ORDER BY m.revision DESC
",
                userid > 0 ? "AND (pc.userid = @userid OR pc.userid IS NULL)" : ""
                );

            // The category tests mean only one branch yields rows for a given model. A component
            // gets every model sharing its vcid in any version, itself included; any other
            // category gets only the model itself.
            DbCommandWrapper cmd = db.GetCommand(sql);
            cmd.AddParameterWithValue("@modelId", modelId);
            cmd.AddParameterWithValue("@categoryIdComponents", (int)CategoryId.Component);
            if (userid > 0)
                cmd.AddParameterWithValue("@userid", userid);
            return cmd.ExecuteDataTable();
        }

        /// <summary>
        /// Deletes in four steps, each run only if the previous one reported success. The steps are
        /// list memberships, the model's own dependency rows, references to it from other models'
        /// dependencies, and finally the Model row. References are set to NULL rather than deleted,
        /// so the other models keep their dependency rows. A failing step leaves the earlier
        /// deletions in place, since no transaction spans them.
        /// </summary>
        internal bool RemoveModel(int modelId)
        {
            bool retVal = true;
            string vcid = GetModelVcid(modelId);

            // Remove from all model lists
            retVal = RemoveModelFromModelLists(modelId);

            // Remove dependancys
            if (retVal)
            {
                string sql = "DELETE FROM Model_Model WHERE modelId = @modelId";
                DbCommandWrapper cmd = db.GetCommand(sql);
                cmd.AddParameterWithValue("@modelId", modelId);
                retVal = cmd.ExecuteNonQuery();
            }

            // Remove users of this dependency
            if (retVal)
            {
                string sql = "UPDATE Model_Model SET requiredModelId = NULL WHERE requiredModelId = @modelId";
                DbCommandWrapper cmd = db.GetCommand(sql);
                cmd.AddParameterWithValue("@modelId", modelId);
                retVal = cmd.ExecuteNonQuery();
            }

            // Remove model
            if (retVal)
            {
                string sql = "DELETE FROM Model WHERE id = @modelId";
                DbCommandWrapper cmd = db.GetCommand(sql);
                cmd.AddParameterWithValue("@modelId", modelId);
                retVal = cmd.ExecuteNonQuery();
            }

            return retVal;
        }

        #endregion Public methods

        #region Non public methods

        /// <summary>
        /// Shared helper object taken from the Db instance.
        /// </summary>
        Helpers helpers
        {
            get { return db.helpers; }
        }

        /// <summary>
        /// Picks the reader by file kind: VcmFile for vcm files, VcpFile for vcp files, and
        /// GenericFile for every other file.
        /// </summary>
        ModelInfoContainer GetModelInfoContainer(string path)
        {
            ModelInfoContainer modelInfo = null;

            if (helpers.IsVcmFile(path))
            {
                modelInfo = new VcmFile(path, helpers);
            }
            else if (helpers.IsVcpFile(path))
            {
                modelInfo = new VcpFile(path, helpers);
            }
            else
            {
                modelInfo = new GenericFile(path, helpers);
            }
            return modelInfo;
        }

        /// <summary>
        /// Reads the file into a container and inserts it; a PathMarkedForDeletionException from
        /// the insert passes through to the caller.
        /// </summary>
        bool AddFileToDb(int rootPathId, string path)
        {
            // Unzip and get info
            ModelInfoContainer modelInfo = GetModelInfoContainer(path);

            // Add to database
            return AddModelToDb(rootPathId, modelInfo);
        }

        DbCommandWrapper GetModelsCommand(string searchStr,
            bool includeComponents, bool includeLayouts, bool includeOtherFiles, bool includeComponentPackages,
                int[] attributeIds, string[] values,
                int modelListId, string urlStart, int pathId, int userid, bool includeLocal, bool includeRemote)
        {
            // A null search string becomes empty because GetModelsBaseSql reads its length.
            if (searchStr == null)
                searchStr = "";

            StringBuilder sql = GetModelsBaseSql(searchStr,
                includeComponents, includeLayouts, includeOtherFiles, includeComponentPackages,
                attributeIds, values, modelListId, urlStart, pathId, userid, includeLocal, includeRemote);

            DbCommandWrapper cmd;
            // Search.GetModelsSearchSql appends its conditions to the same builder; when it
            // returns false no command is built and null is returned.
            if (Search.GetModelsSearchSql(searchStr, sql, this))
            {
                sql.Append(" ORDER BY m.name ");
                cmd = db.GetCommand(sql.ToString());
            }
            else
            {
                cmd = null;
            }

            return cmd;
        }

        StringBuilder GetModelsBaseSql(string searchStr,
            bool includeComponents, bool includeLayouts, bool includeOtherFiles, bool includeComponentPackages,
                int[] attributeIds, string[] values,
                int modelListId, string urlStart, int pathId, int userid, bool includeLocal, bool includeRemote)
        {
            // Starts with the select list from the full shown-field map and two inner joins. Every
            // filter below is appended right after the modeltypecategory join, so it becomes part
            // of that ON clause and drops rows as a WHERE would. Values are written into the text
            // rather than bound as parameters.
            StringBuilder sql = new StringBuilder("SELECT " + GetModelShownFieldsSql(false) + " FROM Model m "
                + "INNER JOIN PathConfiguration pc ON pc.id = m.pathid "
                + "INNER JOIN modeltypecategory mtc ON m.categoryid = mtc.id"
                );

            // The user id is written as an integer; roots with no user stay visible.
            if (userid > 0)
                sql.Append(" and (pc.userid=" + userid + " or pc.userid is null)");

            if (pathId > 0)
                sql.Append(" and m.pathId=" + pathId.ToString() + " \r\n");

            if (!(includeComponents))
                sql.Append(" and m.categoryId!=" + (int)CategoryId.Component + " \r\n");

            if (!(includeLayouts))
                sql.Append(" and m.categoryId!=" + (int)CategoryId.Layout + " \r\n");

            if (!(includeOtherFiles))
                sql.Append(" and m.categoryId!=" + (int)CategoryId.Other + " \r\n");

            if (!(includeComponentPackages))
                sql.Append(" and m.categoryId!=" + (int)CategoryId.ComponentPackage + " \r\n");

            // Without local, roots with remote 0 are dropped; without remote or without internet,
            // roots with remote 1 are dropped. When both are excluded, only other remote values
            // remain.
            if (!includeLocal)
                sql.Append(" and pc.remote!=0 \r\n");
            if (!includeRemote || !db.InternetAvailable)
                sql.Append(" and pc.remote!=1 \r\n");

            // Search for match in file location
            if (urlStart != null)
            {
                // A trailing slash is forced and single quotes are stripped from urlStart. With
                // empty search text the URL must equal the folder plus m.filename, so only files
                // directly in that folder match. With search text the LIKE prefix also reaches
                // subfolders.
                if (!(urlStart.EndsWith("/")))
                    urlStart = urlStart + "/";

                // Use exact match on URL or we will not find files in the same directory
                // with longer path names. (example: /path/ also matches /path1/...).
                if (searchStr.Length == 0)
                    sql.Append(" and m.url = '" + urlStart.Replace("'", "")
                            + "' + m.filename \r\n");
                else
                    sql.Append(" and m.url like '" + urlStart.Replace("'", "")
                            + "%' \r\n");
            }

            // Search for AttributeId/value pairs
            int i = 1;
            // Pairs the two arrays by index up to the shorter length and skips ids of zero or
            // below. Each pair compares the bracketed attribute column with the value, single
            // quotes doubled: id 5 named "author" with value a'b gives " and [author]='a''b' ".
            if (values != null && attributeIds != null)
            {
                for (int j = 0; j < Math.Min(values.Length, attributeIds.Length); j++)
                {
                    string attrName = db.GetAttributeName(attributeIds[j]);
                    if (attributeIds[j] > 0)
                    {
                        sql.Append(" and [" + attrName + "]='" + (values[j] ?? "").Replace("'", "''") + "' ");
                        i++;
                    }
                }
            }

            // Filter based on model lists
            if (modelListId > 0)
            {
                sql.Append(" ");
                // Appends the SQL from db.GetModelListSql so only models belonging to that list
                // match.
                sql.Append(db.GetModelListSql(modelListId));
            }
            return sql;
        }

        /// <summary>
        /// Turns the cached field map into a comma-separated select list and caches it per slot.
        /// Each column expression becomes "expr as [UiName_k_]", with k counting from 0 within a
        /// key, so "author" → ["Author", "m.[author]"] gives "m.[author] as [Author_0_] ". Two
        /// attributes whose UI names differ only in case share one key and give Author_0_ and
        /// Author_1_.
        /// </summary>
        string GetModelShownFieldsSql(bool onlySearchFields)
        {
            int idx = onlySearchFields ? 0 : 1;
            if (modelShownFieldsSqlCache[idx] == null)
            {
                Dictionary<string, List<string>> fields = GetModelShownFields(onlySearchFields);
                StringBuilder fieldNames = new StringBuilder();
                bool first = true;

                foreach (string key in fields.Keys)
                {
                    int idx2 = 0;
                    List<string> names = fields[key];
                    // Entry 0 is the display name used for the aliases, so the column expressions
                    // start at index 1.
                    string firstName = names[0];
                    for (int i = 1; i < names.Count; ++i)
                    {
                        string names_i = names[i];
                        if (first)
                            first = false;
                        else
                            fieldNames.Append(",");
                        fieldNames.Append(names_i + " as [" + firstName + string.Format("_{0}_] ", idx2));
                        idx2++;
                    }
                }

                modelShownFieldsSqlCache[idx] = fieldNames.ToString();
            }
            return modelShownFieldsSqlCache[idx];
        }

        /// <summary>
        /// Keys are lower-cased with the invariant culture, so UI names differing only in case
        /// share one list. A new list starts with the UI name as first given, and each call appends
        /// its column expression, duplicates included.
        /// </summary>
        static void SetField(Dictionary<string, List<string>> dict, string uiname, string dbname)
        {
            List<string> names;

            string key = uiname.ToLower(CultureInfo.InvariantCulture);
            if (dict.ContainsKey(key) == false)
            {
                names = new List<string>();
                names.Add(uiname);
                dict.Add(key, names);
            }
            else
                names = dict[key];
            names.Add(dbname);
        }

        /// <summary>
        /// Remove a file from the model database.
        /// </summary>
        /// <param name="rootPathId">Root path id.</param>
        /// <param name="path">Path of removed file.</param>
        /// <returns>Success.</returns>
        bool RemoveFileFromDb(int rootPathId, string path)
        {
            // Converts the path to the URL form used when the row was stored, then finds the row
            // within the root path.
            string url = helpers.PathToUrl(path);

            // Get modelid
            int modelId = GetModelIdByUrl(url, rootPathId);

            // Remove the model
            return RemoveModel(modelId);
        }

        bool RemoveModelFromModelLists(int modelId)
        {
            // Drops every list membership of the model.
            string sql = "DELETE FROM ModelList_Model WHERE modelId = @modelId";
            DbCommandWrapper cmd = db.GetCommand(sql);
            cmd.AddParameterWithValue("@modelId", modelId);
            return cmd.ExecuteNonQuery();
        }

        bool UpdateModel(int modelId, string path)
        {
            // Re-reads the file and rewrites its attributes without a transaction; the model row
            // itself is not re-inserted.
            return UpdateModel(modelId, GetModelInfoContainer(path), null);
        }

        /// <summary>
        /// Writes every usable attribute of the container into its own column of the model row in
        /// one UPDATE, together with categoryId and the image when present. Returns false only when
        /// attributes are null or the UPDATE reports failure. When nothing is left to write, no
        /// command runs, categoryId stays unchanged and the result is true.
        /// </summary>
        bool UpdateModel(int modelId, ModelInfoContainer modelInfo, DbTransaction transaction)
        {
            Dictionary<string, string> attributes = modelInfo.Attributes;
            if (attributes == null)
                return false;

            bool result = true;

            // Start building SQL query
            StringBuilder sqlAttrList = new StringBuilder();

            bool firstAttribute = true;
            CategoryId categoryId = modelInfo.CategoryId;

            // The "type" attribute names the type, "General" when absent; the type is created
            // under the container's category if missing.
            string type = "General";
            if (attributes.ContainsKey("type"))
                type = attributes["type"];
            db.GetType(type, true, categoryId);

            // Add attributes to a dictionary indexed by the attribute name
            // Do not add duplicates
            Dictionary<string, string> addedAttributes = new Dictionary<string, string>();
            Dictionary<string, int> addedAttributeAttIds = new Dictionary<string, int>();
            foreach (string uiname in attributes.Keys)
            {
                string value = attributes[uiname];
                if (value != null)
                {
                    string attribute = "";

                    // Lookup/add attribute
                    int attrid = db.GetAttributeId(uiname, true, type, categoryId, ref attribute);
                    // GetAttributeId runs with its create flag set, returns the attribute id and
                    // writes the column name into attribute; ids of zero or below are skipped.
                    if (attrid > 0)
                    {
                        // If it is an integer attribute verify that value is integer
                        bool valid = true;
                        // Integer attributes are reparsed so they are stored in normal form, for
                        // example "007" becomes "7". Values that do not parse, such as "abc", are
                        // left out of the update rather than written.
                        if (db.integerAttributeIds.Contains(attrid))
                        {
                            try
                            {
                                int parsed = int.Parse(value);
                                value = parsed.ToString();
                            }
                            catch (Exception)
                            {
                                valid = false;
                            }
                        }

                        // Ignore the duplicated attribute
                        if (addedAttributes.ContainsKey(attribute))
                            valid = false;

                        // Add attribute value
                        if (valid)
                        {
                            addedAttributes[attribute] = value;
                            addedAttributeAttIds[attribute] = attrid;

                            // Add to select fields
                            if (firstAttribute)
                                firstAttribute = false;
                            else
                                sqlAttrList.Append(", ");
                            string attr = attribute;
                            // The column name doubles as the parameter name, giving for example
                            // "[author]=@author".
                            sqlAttrList.Append("[" + attr + "]=@" + attr);
                        }
                    }
                }
            }

            // Add image data
            if (modelInfo.ImageData != null)
            {
                // Add to select fields
                if (firstAttribute)
                    firstAttribute = false;
                else
                    sqlAttrList.Append(", ");
                sqlAttrList.Append("image=@image");
            }

            if (sqlAttrList.Length > 0)
            {
                // Update all Attribute String, Binary and numeric values
                string sqlUpdate = "UPDATE Model SET categoryId=@categoryId, " + sqlAttrList.ToString() + " WHERE id = @modelId";

                DbCommandWrapper updateCmd = db.GetCommand(sqlUpdate, transaction);
                updateCmd.AddParameterWithValue("@modelId", modelId);
                updateCmd.AddParameterWithValue("@categoryId", (int)categoryId);

                foreach (string attribute in addedAttributes.Keys)
                {
                    string value = addedAttributes[attribute];
                    if (value != null)
                    {
                        // Text over the limit keeps its first limit-minus-three characters plus
                        // "...": a 300-character value becomes 252 characters and "...", 255 in
                        // all.
                        if (attribute.ToLower(CultureInfo.InvariantCulture).Equals("description"))
                        {
                            if (value.Length > descriptionAttributeFieldLength)
                                value = value.Substring(0, descriptionAttributeFieldLength - 3) + "...";
                        }
                        else
                        {
                            if (value.Length > attributeFieldLength)
                                value = value.Substring(0, attributeFieldLength - 3) + "...";
                        }

                        updateCmd.AddParameterWithValue("@" + attribute, value);
                    }
                }

                if (modelInfo.ImageData != null)
                {
                    // The image is bound with its byte length, matching the image=@image
                    // assignment added above.
                    updateCmd.AddParameterWithValue("@image", SqlDbType.Image, modelInfo.ImageData.Length, modelInfo.ImageData);
                }

                result = updateCmd.ExecuteNonQuery();
            }

            return result;
        }

        #endregion Non public methods

        #region Fields

        /// <summary>
        /// True when the database's product version equals Db.AnyProductVersion; set once in the
        /// constructor.
        /// </summary>
        bool anyVersion;
        Db db;

        /// <summary>
        /// Two shown-field maps indexed like the SQL cache: 0 for search fields only, 1 for all
        /// shown fields; null means not built yet.
        /// </summary>
        Dictionary<string, List<string>>[] modelShownFieldsCache;

        /// <summary>
        /// Select-list strings built from the matching modelShownFieldsCache slot; cleared together
        /// with it by ResetAttributesCache.
        /// </summary>
        string[] modelShownFieldsSqlCache = new string[2];

        #endregion Fields
    }
}
