/*
 * Locates a model database file and per-user folders from the product version, creates and seeds
 * them, and exposes path configuration, model lists, web sites, attributes, types, URL and vcid
 * resolution and remote catalogue synchronization through the interfaces it implements. Assigning
 * ProductVersion or NullableProductVersion runs Initialize. Initialize creates a named mutex and
 * makes sure the shared data folder and database file exist. It then opens the connection through
 * the base class and reconciles shared folders, this process's currently-open list, and the
 * registry-defined model lists, web sites and paths with the database tables. Most members build
 * SQL through GetCommand and the DbCommandWrapper helpers, while model-level work goes to the
 * ModelDb object that every constructor creates. Path removal runs in two phases: rows are first
 * marked in PathConfiguration, and the FileUpdateInterface methods later delete them or swap in
 * their new URL, under the named mutex.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Serialization.Formatters;
using System.Reflection;
using System.Text;
using System.Resources;
using System.Net;
using System.Security;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Text.RegularExpressions;

using TelveVo.ModelDb.TypeLib;


namespace TelveVo.ModelDb
{
    /// <summary>
    /// Summary description for VCIndexer.
    /// </summary>
    [System.Runtime.InteropServices.ProgId("TelveVo.ModelDb.Db3")]
    [System.Runtime.InteropServices.ComVisible(true)]
    [System.Runtime.InteropServices.Guid("A754C749-BA47-4e5c-BBA8-BF0E08854803")]
    public class Db : DbBase, AttributeInterface, ResolutionInterface, PathConfigurationInterface, InitializationInterface, EcatDbInterface, FileUpdateInterface, IDisposable, IUpdateHint
    {

        #region PublicVars

        /// <summary>
        /// A SQL condition that holds for any row. It is kept out of the COM surface and shared by
        /// every instance because it is static.
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(false)]
        internal static string SqlTrue = "0=0";

        /// <summary>
        /// Sentinel version with int.MaxValue as major and minor. NullableProductVersion stores it
        /// when given null, and GetRealOrDefaultProductVersion swaps it for DefaultProductVersion
        /// whenever a registry, app-data or documents path must be derived, so folder names never
        /// contain the sentinel.
        /// </summary>
        public static ProductVersion AnyProductVersion = new ProductVersion(int.MaxValue,int.MaxValue,0,"All Versions","TelveVo", "English", "unassigned");
        /// <summary>
        /// Version used in place of AnyProductVersion when building the registry subfolder, the
        /// all-users and per-user data folders and the documents folder.
        /// </summary>
        public static ProductVersion DefaultProductVersion = new ProductVersion(3, 4, 0, "2010", "TelveVo", "English", "unassigned");
        /// <summary>
        /// Semicolon-separated wildcard list stored as fileExtensions for every path that
        /// initialization adds: shared folders, the legacy folder, registry paths and the per-user
        /// default folders.
        /// </summary>
        private const string defaultPathSearchFilter = "*.vcm;*.vcp;*.txt;*.chm;*.pdf;*.doc;*.docx;*.xls;*.xslx;*.ppt;*.pptx;*.odf";

        #endregion // PublicVars

        #region PrivateVars
        /// <summary>
        /// First segment of both the registry subfolder and the application-data subfolder, which
        /// share one layout.
        /// </summary>
        private static string companyName = "TelveVo";
        /// <summary>
        /// Name pattern for the path-deletion mutex: {0} is the major and {1} the minor version, so
        /// version 3.4 gives a name ending in "_3_4". The "Global\" prefix makes the named mutex
        /// visible across all sessions on the machine, so every process using the same version
        /// serializes path deletion on it.
        /// </summary>
        private string markPathForDeletionMutexNameTemplate = "Global\\TelveVo_Db_PathDeletion_{0}_{1}";
        /// <summary>
        /// Created by Initialize and waited on by RemovePath around marking and deleting a path. It
        /// is null when creation failed, and RemovePath then runs without it.
        /// </summary>
        internal  Mutex markPathForDeletionMutex;
        /// <summary>
        /// Sent as the "pkey" query parameter on every components.xml request. Within this class it
        /// keeps its initial value.
        /// </summary>
        private string productKey = "unassigned";
        /// <summary>
        /// Set only through the NullableProductVersion setter. Read for the folder paths, the mutex
        /// name and the version columns written by InformModelDependencies.
        /// </summary>
        private ProductVersion productVersion;

        /// <summary>
        /// UpdateMemoryCleanup forces a collection once memoryCleanupCounter reaches this value.
        /// With 1, every touched file triggers a collection.
        /// </summary>
        private int memoryCleanupEvery = 1;

        /// <summary>
        /// Filled by the InternetAvailable setter. GetUrl adds "m.local=1" when it is false, so
        /// only local models can be resolved offline.
        /// </summary>
        private bool internetAvailable;

        private int memoryCleanupCounter = 0;

        /// <summary>
        /// Set before Initialize runs from the version setter. Initialize throws after base
        /// initialization when it is still false, and only sets up the log file when it is true.
        /// </summary>
        private bool productVersionSet = false;

        // This is the software component that handles the actual resources
        private ModelDb modelDb;

        /// <summary>
        /// Translates stored default path names for display and matches translated names back in
        /// GetAbsoluteUrl and GetRelativeUrl.
        /// </summary>
        private ResourceManager resourceManager = new DefaultingResourceManager("TelveVo.ModelDb.Translations", Assembly.GetExecutingAssembly());

        /// <summary>
        /// Static, so one lock is shared by all instances in the process. It guards the
        /// check-then-insert on Attribute_Type in GetAttributeId and the deletions in
        /// RemoveAttribute.
        /// </summary>
        private static object attributeTypeLock = new object();

        /// <summary>
        /// If GetAttributeId resolves a name to one of these ids, it looks up (and may create) the
        /// same name with "2" appended instead. A user attribute that collides with one of these
        /// entries therefore gets its own column, so "Foo" becomes "Foo2".
        /// </summary>
        internal List<int> userUnmodifiableAttributeIds = new List<int>(new int[] { 1, 8, 12, 13, 14, 7 });
        internal List<int> integerAttributeIds = new List<int>(new int[] { 4, 19, 20, 21, 22 });

        /// <summary>
        /// Set when initialization adds a shared folder path, maps the legacy folder, or adds,
        /// replaces or removes a registry path. It is exposed read-only and is not reset anywhere
        /// in this class.
        /// </summary>
        private bool pathConfigurationChangedWhileInitializing;

        private bool disposed = false;

        /// <summary>
        /// Lookup cache for GetInternalAttributeId. Keys are the raw requested name, or
        /// "name$$type$$categoryId" when a type is given. It is locked on itself, filled only on
        /// successful lookups, and cleared by RemoveAttribute.
        /// </summary>
        private Dictionary<string, AttributeInfo> cachedAttributes = new Dictionary<string, AttributeInfo>();
        /// <summary>
        /// Maps a Windows user name to its CdbUser id. Only positive ids are stored, so an unknown
        /// user is queried again on every call until AddUser creates the row.
        /// </summary>
        private Dictionary<string, int> cachedUserIds = new Dictionary<string, int>();

        /// <summary>
        /// Cached result of an attribute lookup: the Attribute id and the column name
        /// (Attribute.name) it maps to in Model.
        /// </summary>
        private struct AttributeInfo
        {
            public int Id;
            public string DbName;
        }

        /// <summary>
        /// The process id suffix gives each process its own currently-open list, for example
        /// "Currently Open_4312". CleanCurrentlyOpenListsOfDeadProcesses parses that suffix to find
        /// lists left behind by ended processes.
        /// </summary>
        private string currentlyOpenListName = "Currently Open_" + Process.GetCurrentProcess().Id.ToString();
        /// <summary>
        /// -1 means not yet resolved. GetCurrentlyOpenListId looks the list up or creates it lazily
        /// and caches the id here, and ResetCurrentlyOpenListId forces a fresh lookup.
        /// </summary>
        private int currentlyOpenListId = -1;

        /// <summary>
        /// Serializes the PathConfigurationInterface members and ApplyConfigurationChanges within
        /// this instance. Cross-process exclusion for deletion comes from the named mutex instead.
        /// </summary>
        private object pathConfigurationInterfaceLock = new object();
        #endregion // PrivateVars

        #region ConstructAndDestruct

        /// <summary>
        /// Only creates the ModelDb helper. No connection or initialization happens until a product
        /// version is assigned.
        /// </summary>
        public Db()
        {
            CommonConstruct();
        }

        /// <summary>
        /// Assigning the version through the property runs the full Initialize, so this constructor
        /// returns an initialized, connected instance or throws.
        /// </summary>
        public Db(ProductVersion productVersion)
        {
            CommonConstruct();
            ProductVersion = productVersion;
        }
        /// <summary>
        /// Used only by TestConnectionString to open a different database. The connection string
        /// goes to the base class, and the version assignment then runs the full Initialize on that
        /// database.
        /// </summary>
        private Db(string connectionString, ProductVersion productVersion)
            : base (connectionString)
        {
            CommonConstruct();
            ProductVersion = productVersion;
        }

        #endregion // ConstructAndDestruct

        #region InterfaceImplementation

        public bool InternetAvailable
        {
            get { return internetAvailable; }
            // The assigned value is ignored. Any assignment stores the result of the helpers'
            // connectivity probe, which is how Initialize refreshes the flag with "= true".
            set { internetAvailable = helpers.InternetAvailable(); }
        }

        internal string ProductKey
        {
            get { return productKey; }
        }

        protected override string[] TablesForDbValidation
        {
            // Table names handed to the base class's validation of the database.
            get
            {
                return new string[]
                {
                    "Model",
                    "Attribute",
                    "ModelType",
                    "ModelTypeCategory"
                };
            }
        }

        /// <summary>
        /// See <see cref="ModelDb.TypeLib.ResolutionInterface.ProductVersion">ProductVersion</see> in the interface.
        /// </summary>
        public ProductVersion ProductVersion
        {
            get { return productVersion; }
            // Forwards to NullableProductVersion, so both properties set productVersionSet and
            // re-run Initialize.
            set { NullableProductVersion = value; }
        }

        public ProductVersion? NullableProductVersion
        {
            get { return productVersion; }
            set
            {
                // A null version becomes AnyProductVersion, which the path helpers later map to
                // DefaultProductVersion.
                if (!value.HasValue)
                {
                    this.productVersion = AnyProductVersion;
                }
                else
                {
                    this.productVersion = value.GetValueOrDefault();
                }
                // Must be set before Initialize, which throws when it is false. Every assignment
                // re-runs the whole initialization, including creating a new mutex object.
                productVersionSet = true;
                Initialize();
            }
        }
        #endregion // InterfaceImplementation

        #region PrivateInterfaces

        /// <summary>
        /// Matches the name exactly and case-sensitively against each CategoryId member, either as
        /// written or with an "s" appended, so for a member X both "X" and "Xs" resolve to it.
        /// Anything else gives NoCategory. A null name throws NullReferenceException at
        /// name.Equals.
        /// </summary>
        public CategoryId GetCategoryId(string name)
        {
            CategoryId id = CategoryId.NoCategory;
            foreach (CategoryId iId in Enum.GetValues(typeof(CategoryId)))
            {
                if (name.Equals(iId.ToString()) || name.Equals(iId.ToString() + "s"))
                {
                    id = iId;
                    break;
                }
            }
            return id;
        }

        private static ProductVersion GetRealOrDefaultProductVersion(ProductVersion productVersion)
        {
            // Returns the given version unless it is the AnyProductVersion sentinel, in which case
            // DefaultProductVersion is used.
            if (!productVersion.Equals(AnyProductVersion))
            {
                return productVersion;
            }
            return DefaultProductVersion;
        }

        private ProductVersion GetRealOrDefaultProductVersion()
        {
            // Same substitution as the static overload, applied to this instance's current
            // version.
            if (!this.productVersion.Equals(AnyProductVersion))
            {
                return this.productVersion;
            }
            return DefaultProductVersion;
        }

        private static string GetRegistrySubFolderPath(ProductVersion productVersion)
        {
            // Builds "<companyName>\<InternalVersion>" from the real or default version. The
            // registry path and the application-data folders share this relative path.
            ProductVersion productVersionToUse = GetRealOrDefaultProductVersion(productVersion);
            return companyName + "\\" + productVersionToUse.InternalVersion;
        }

        private string RegistrySubFolderPath
        {
            get { return GetRegistrySubFolderPath(this.productVersion); }
        }

        private string RegistryPath
        {
            // Machine-wide registry key under which the eCat lists, web sites, paths and the
            // directory values read by this class live.
            get { return @"HKEY_LOCAL_MACHINE\Software\" + this.RegistrySubFolderPath; }
        }
        
        private string AppDataSubFolderPath
        {
            get
            {
                // Deliberately identical to the registry subfolder, so both data folders mirror
                // the registry layout.
                return RegistrySubFolderPath;
            }
        }
        private string MyDocumentsSubFolderPath
        {
            get
            {
                // Builds "<ProductFamily>\<MarketingVersion>" but strips a trailing service pack
                // suffix, so all service packs share one documents folder.
                ProductVersion productVersion = GetRealOrDefaultProductVersion();
                string marketingVersion = productVersion.MarketingVersion;
                try
                {
                    // The pattern needs a space before "sp" followed by digits at the end. "2010
                    // SP2" lowercased to "2010 sp2" matches, with group 1 ("sp") at index 5, while
                    // "2010" alone does not match.
                    Regex servicePackEx = new Regex(".* (sp)[0-9]+$");
                    bool servicePackFound = servicePackEx.IsMatch(marketingVersion.ToLowerInvariant());
                    if (servicePackFound)
                    {
                        Match sp = servicePackEx.Match(marketingVersion.ToLowerInvariant());
                        if (sp != null && sp.Groups.Count > 1)
                        {
                            // Cuts just before the space that precedes "sp": for "2010 SP2", index
                            // 5 minus 1 gives Substring(0, 4) = "2010".
                            marketingVersion = marketingVersion.Substring(0, sp.Groups[1].Index - 1);
                        }
                    }
                }
                catch
                {
                    // Any exception, for example a null MarketingVersion at ToLowerInvariant,
                    // falls back to the unmodified marketing version.
                    marketingVersion = productVersion.MarketingVersion;
                }
                return productVersion.ProductFamily + "\\" + marketingVersion;
            }
        }
        [System.Runtime.InteropServices.ComVisible(false)]
        public string PublicAllUsersDataFolder
        {
            get
            {
                // CommonApplicationData is the machine-wide data folder. Together with the
                // subfolder it holds the shared database file and the shared models folder.
                string dir = System.Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                return dir + @"\" + this.AppDataSubFolderPath;
            }
        }
        [System.Runtime.InteropServices.ComVisible(false)]
        public string UserAppDataFolder
        {
            get
            {
                // Per-user, non-roaming application data folder with the same relative layout as
                // the all-users folder.
                string dir = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

                return dir + @"\" + this.AppDataSubFolderPath;
            }
        }
        public string AppMyDocumentsFolder
        {
            get
            {
                // The user's documents folder. The per-user default path folders, the legacy
                // folders and the user material, bitmap and command paths are created under it.
                string dir = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\";

                return dir + this.MyDocumentsSubFolderPath;
            }
        }
        private string PublicDatabaseFile
        {
            get
            {
                // The single shared database file. ConnectionString points at it unless a string
                // was set explicitly.
                return PublicAllUsersDataFolder + @"\modeldb.sdf";
            }
        }

        private string PublicModelsFolder
        {
            get
            {
                // Ends with a backslash. SynchronizeRegistryModelLists relies on this when it
                // appends relative folder names.
                return PublicAllUsersDataFolder + @"\Models\";
            }
        }


        private string EmptyDatabaseFile
        {
            get
            {
                string registryPath = RegistryPath;
                // The template directory comes from a registry value. If the value is missing, the
                // empty default makes Path.Combine return just "modeldb.sdf", relative to the
                // current directory.
                string Dir = (string)helpers.ReadRegistyValue(registryPath, "VcIndexerDir", "");
                return Path.Combine(Dir, "modeldb.sdf");
            }
        }

		/// <summary>
		/// ModelDB 3 interface.
		/// </summary>
		internal ModelDb ModelDb
		{
			get { return modelDb; }
		}

        private void CommonConstruct()
        {
            // Every constructor calls this so modelDb is never null. ModelDb receives this
            // instance and calls back into it.
            modelDb = new ModelDb(this);
        }



        /// <summary>
        /// Clears attribute cache.
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(false)]
        public void ResetAttributesCache()
        {
            // Clears the ModelDb attribute cache only. This class's own cachedAttributes is
            // cleared separately by RemoveAttribute.
            modelDb.ResetAttributesCache();
        }

        /// <summary>
        /// Subroutine for InitializeCommonApplicationData
        /// </summary>
        /// <param name="path">path is the path the permissions are applied to.</param>
        /// <returns>true on success</returns>
        private bool GivePermissionsToDir(string path)
        {
            // Grants the account resolved from the SID read, write, append, attribute and
            // read-permission rights, with no delete right. Container and object inheritance carry
            // the rule to every new subfolder and file. Failures are logged and reported as false,
            // and both callers carry on regardless.
            bool success;
            try
            {
                DirectorySecurity dSecurity = Directory.GetAccessControl(path);
                // Make everyone has editing privileges.
                // Add the FileSystemAccessRule to the security settings. 
                SecurityIdentifier sid = new SecurityIdentifier(@"S-1-1-0"); // the builtin Everyone acount
                // Translating the SID yields the account name as the local system spells it, so
                // the rule is found on any Windows language.
                NTAccount account = (NTAccount)sid.Translate(typeof(NTAccount));

                dSecurity.AddAccessRule(new FileSystemAccessRule(account.Value,
                    FileSystemRights.ReadData | FileSystemRights.WriteData | FileSystemRights.AppendData |
                    FileSystemRights.ReadExtendedAttributes | FileSystemRights.WriteExtendedAttributes |
                    FileSystemRights.ReadAttributes | FileSystemRights.WriteAttributes |
                    FileSystemRights.ReadPermissions, 
                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, 
                    PropagationFlags.None, AccessControlType.Allow));
                // Set the access control
                Directory.SetAccessControl(path, dSecurity);

                success = true;
            }
            catch (Exception e)
            {
                helpers.LogError("Db.InitializeCommonApplicationData GivePermissionsToDir: " + path, e);
                success = false;
            }
            return success;
        }

        private void InitializeCommonApplicationData()
        {
            // Runs before the base class opens the connection, so the folder and database file
            // exist by then. Failures are only logged, and base initialization may then fail to
            // open the file.
            string dir = this.PublicAllUsersDataFolder;

            // Permissions are applied only when this call created the folder. An existing folder
            // keeps whatever access rules it already has.
            if (!Directory.Exists(dir))
            {
                try
                {
                    Directory.CreateDirectory(dir);
                }
                catch (Exception e)
                {
                    helpers.LogError("Db.InitializeCommonApplicationData CreateDir: " + dir, e);
                }

                if (Directory.Exists(dir))
                {
                    GivePermissionsToDir(dir);
                }
            }

            // The template is copied only when no database exists. File.Copy without overwrite
            // never replaces a live database.
            if (Directory.Exists(dir) && !File.Exists(this.PublicDatabaseFile))
            {
                helpers.LogError("Info: Db.InitializeCommonApplicationData: PublicDatabaseFile does not exist: " + this.PublicDatabaseFile, true);
                try
                {
                    File.Copy(this.EmptyDatabaseFile, this.PublicDatabaseFile);
                    helpers.LogError("Info: Db.InitializeCommonApplicationData Copy succeeded " + this.EmptyDatabaseFile + "->" + this.PublicDatabaseFile, true);

                }
                catch (Exception e)
                {
                    helpers.LogError("Db.InitializeCommonApplicationData Copy" + this.EmptyDatabaseFile + "->" + this.PublicDatabaseFile, e);
                }
            }
        }

        /// <summary>
        /// Makes sure a shared folder exists and is registered as a SharedModels path, maps the
        /// legacy folder once, and records the component path in the registry. It returns false
        /// only when creating the folder failed or the registry write failed. An already existing
        /// folder counts as success.
        /// </summary>
        private bool InitializeSharedFolders(string nameshared, string foldershared)
        {
            bool bSuccess = true;
            if (!Directory.Exists(foldershared))
            {
                bSuccess = false;
                try
                {
                    Directory.CreateDirectory(foldershared);
                    bSuccess = true;
                }
                catch (Exception e)
                {
                    helpers.LogError("InitializeSharedFolders, create folder", e);
                } 
                // The all-users data folder already carries an inheritable rule from
                // InitializeCommonApplicationData, so folders below it skip the extra grant. The
                // test is a case-sensitive prefix match.
                if (bSuccess && ! foldershared.StartsWith(this.PublicAllUsersDataFolder))
                {
                    GivePermissionsToDir(foldershared);
                }
            }
            if (Directory.Exists(foldershared))
            {
                // AddPath returns -1 when a shared path of this name already exists, so repeated
                // starts do not duplicate the row. Only a newly inserted row marks the
                // configuration as changed.
                int id = AddPath(nameshared, helpers.PathToUrl(foldershared), false, -1, defaultPathSearchFilter, 0, DefaultPath.SharedModels, false);
                if (id > 0)
                {
                    pathConfigurationChangedWhileInitializing = true;
                }

                // This is some funny magic to automatically add the old 2007 (2008) shared models to the Shared Models folder.
                string mapanyway = "C:\\TelveVo\\2007";

                if (Directory.Exists(mapanyway))
                {
                    // Looks for any configured path equal to the legacy folder or below it,
                    // comparing case-insensitively. The folder itself and any subfolder match, but
                    // a sibling whose name merely starts with the same characters does not,
                    // because the prefix test includes the trailing backslash.
                    bool anyway_pathexists = false;
                    DataTable pathtable = ListPaths(true, false, false);
                    DataRow anyway_row = null;
                    
                    foreach (DataRow row in pathtable.Rows)
                    {
                        string s_path = helpers.UrlToPath(helpers.NullOrString(row["url"]));
                        if (s_path != null)
                        {
                            if (s_path.ToLowerInvariant() == mapanyway.ToLowerInvariant() || s_path.ToLowerInvariant().StartsWith(mapanyway.ToLowerInvariant() + "\\"))
                            {
                                anyway_pathexists = true;
                                anyway_row = row;
                                break;
                            }
                        }
                    }

                    // While this marker file exists, the legacy folder is never mapped or
                    // converted again on later starts.
                    string mapped2009file = mapanyway + @"\2009mapped.dat";
                    if (!File.Exists(mapped2009file))
                    {
                        // Not yet configured: the folder is added as an ordinary (non-default)
                        // path. The marker is written only when the insert returned a new id.
                        if (!anyway_pathexists)
                        {
                            id = AddPath("2007", helpers.PathToUrl(mapanyway), false, -1, defaultPathSearchFilter, 0, DefaultPath.NonDefault, false);
                            if (id > 0)
                            {
                                // Write a message to a file in the anyway dir for convenience. This way it will not be mapped again.
                                try
                                {
                                    File.AppendAllText(mapped2009file, "This file tells 3D 2009 that this path is mapped once and should not be remapped.");
                                }
                                catch
                                {
                                }
                                pathConfigurationChangedWhileInitializing = true;
                           }
                        }
                        // Technical defaultpath == 9998 eq mapped once but user changed
                        else if (anyway_row["defaultPathId"] != DBNull.Value && (int)anyway_row["defaultPathId"] == (int)DefaultPath.Default2007)
                        {
                            // The existing row still carries the Default2007 marker, so it is
                            // rewritten as NonDefault with its name and URL kept, and the marker
                            // file is written. If writing the marker fails, this step simply
                            // repeats on the next start.
                            UpdatePath((int)anyway_row["id"], (string)anyway_row["name"], (string)anyway_row["url"], false, -1, defaultPathSearchFilter, 0, DefaultPath.NonDefault, false);
                            try
                            {
                                File.AppendAllText(mapped2009file, "This file tells 3D 2009 that this path is mapped once and should not be remapped.");
                            }
                            catch
                            {
                            }
                        }
                    }
                }

                // Create the ComponentPath registry value. To be discovered in future by other applications
                // that wants to contribute components to the dir.
                try
                {
                    string registryPath = RegistryPath;
                    // Written only when the value is missing or empty. AllInitializeSharedFolders
                    // handles the default shared folder first, so that folder normally becomes the
                    // recorded component path.
                    string compPathRegKey = (string)helpers.ReadRegistyValue(registryPath, "ComponentPath", "");
                    if (compPathRegKey == null || compPathRegKey.Length == 0)
                    {
                        // Short-circuit: the registry write is skipped entirely when bSuccess is
                        // already false.
                        bSuccess = bSuccess && helpers.WriteRegistyValue(registryPath, "ComponentPath", foldershared);
                    }
                } 
                catch (Exception e)
                {
                    helpers.LogError("InitializeSharedFolders, Create the ComponentPath registry value", e);
                }
            }
            return bSuccess;
        }

        /// <summary>
        /// Ensures a DefaultPath row with this id exists and returns its id. It returns NonDefault
        /// when the insert changed no rows or any step threw, and the exception is logged.
        /// </summary>
        private DefaultPath AddDefaultPath(DefaultPath id, string name, bool shared)
        {
            int addedNumRows;
            DefaultPath output = DefaultPath.NonDefault;
            try
            {
                string sql = "SELECT id FROM DefaultPath WHERE id = @id";
                DbCommandWrapper cmd = GetCommand(sql);
                cmd.AddParameterWithValue("@id", (int)id);
                // The SELECT returns the id itself, so a positive result means the row exists and
                // a non-positive one is treated as missing.
                addedNumRows = cmd.ExecuteInt();
                if (addedNumRows <= 0)
                {
                    sql = "INSERT INTO DefaultPath (id, name, shared) VALUES(@id, @name, @shared)";
                    cmd = GetCommand(sql);
                    cmd.AddParameterWithValue("@id", (int)id);
                    cmd.AddParameterWithValue("@name", name);
                    cmd.AddParameterWithValue("@shared", shared);
                    addedNumRows = cmd.ExecuteNonQueryRetNumOfRowsAffacted();
                    if (addedNumRows == 0)
                        output = DefaultPath.NonDefault;
                    else
                        output = id;
                }
                else
                    output = (DefaultPath)addedNumRows;
            }
            catch (Exception e)
            {
                helpers.LogError("Db.AddDefaultPath", e);
            }
            return output;
        }

        [System.Runtime.InteropServices.ComVisible(false)]
        public void BaseInitialize()
        { 
            // Runs only the base class initialization and skips the folder creation, version check
            // and registry synchronization done by this class's Initialize.
            base.Initialize();
        }

        private void CheckForOldDatabaseVersion()
        {
            // We have to check if we are still running the old database version. If we are we have to create a new database.
            string sql = "SELECT requiredModelName FROM Model_Model WHERE modelId = 1";

            // The is done in another way here because the exception should be supressed.
            DbCommandWrapper cmd = GetCommand(sql);
            // ExecuteNonQuery reports failure as false instead of throwing, so a query that fails
            // because the current Model_Model column is missing marks the database as the old
            // layout.
            bool result = !cmd.ExecuteNonQuery();

            if (result)
            {
                // Destroy the old database and create a new one
                Dispose();

                // This is important, sqlexception is throwed if the file is not accessible blablabla
                Thread.Sleep(4000);

                // May fail if we don't have permission to the file, in that case nothing to do.
                try
                {
                    // Picks the first free backup suffix: if .bak1 and .bak2 exist, the database
                    // is renamed to .bak3, so earlier backups are never overwritten.
                    int bakNum = 1;
                    while (File.Exists(this.PublicDatabaseFile + ".bak" + bakNum.ToString()))
                        ++bakNum;
                    File.Move(this.PublicDatabaseFile, this.PublicDatabaseFile + ".bak" + bakNum.ToString());
                }
                catch (Exception)
                {
                }

                // With the old file moved aside, the template is copied in again and the base
                // class reopens the new file.
                InitializeCommonApplicationData();
                base.Initialize();
            }
        }

        protected override void Initialize()
        {
            // The setter ignores the value and probes connectivity, so this refreshes
            // internetAvailable on every initialization.
            this.InternetAvailable = true;

            helpers.LogError("Info: Db.Initialize Starts", true);

            if (productVersionSet)
            {
                // The log folder depends on the version, so it is redirected only once a version
                // has been assigned.
                helpers.SetLogFile("ModelDb", this.PublicAllUsersDataFolder);
            }

            try
            {
                // Each call creates a new Mutex object not initially owned. Processes using the
                // same major and minor version open the same named mutex.
                string markPathForDeletionMutexName = string.Format(this.markPathForDeletionMutexNameTemplate, this.productVersion.MajorVersion, this.productVersion.MinorVersion);
                this.markPathForDeletionMutex = new Mutex(false, markPathForDeletionMutexName);
            }
            catch (Exception e)
            {
                this.markPathForDeletionMutex = null;
                helpers.LogError("Db.Initialize Mutex creation", e);
            }

            // SingletonDB.Initialize opens the connection.
            InitializeCommonApplicationData();
            base.Initialize();

            // Checked after base initialization, so the connection has already been opened when
            // this exception is thrown.
            if (!this.productVersionSet)
            {
                throw new Exception("Product version is not set.");
            }
            // If the initialization succeeds the database can be used.
            if (IsInitialized)
            {
                helpers.LogError("Info: Db.Initialize base initialize succeeded, checking for old database version", true);
                // May replace the whole database file and reinitialize before the remaining steps
                // run against it.
                CheckForOldDatabaseVersion();

                ProductVersionAdder productVersionAdder = new ProductVersionAdder(this, this.modelDb, this.productVersion);
                // The result of registering the product version replaces the initialized flag, so
                // a failure there leaves the instance uninitialized even though the connection
                // opened.
                this.initialized = productVersionAdder.AddProductVersion();

                // Shared folders are registered before registry paths are synchronized, so both
                // kinds of path rows exist when the later steps read PathConfiguration.
                AllInitializeSharedFolders();

                helpers.LogError("Info: Db.Initialize, CleanCurrentlyOpenListsOfDeadProcesses", true);
                // Lists of ended processes are removed before this process resolves its own list,
                // so a stale list is never picked up as current.
                CleanCurrentlyOpenListsOfDeadProcesses();
                helpers.LogError("Info: Db.Initialize, GetCurrentlyOpenListId", true);
                // Forces a fresh lookup or creation of this process's currently-open list, which
                // SynchronizeRegistryModelLists requires to have happened first.
                ResetCurrentlyOpenListId();
                helpers.LogError("Info: Db.Initialize, SynchronizeRegistryModelLists", true);
                SynchronizeRegistryModelLists();
                helpers.LogError("Info: Db.Initialize, SynchronizeRegistryWebPages", true);
                SynchronizeRegistryWebPages();
                helpers.LogError("Info: Db.Initialize, SynchronizeRegistryPaths", true);
                SynchronizeRegistryPaths();
                // Runs last so list entries stored by URL can bind to models that are already
                // present.
                ReconnectModelListModels();
            }

            helpers.LogError("Info: Db.Initialize Ends", true);
        }

        private void AllInitializeSharedFolders()
        {
            helpers.LogError("Info: Db.Initialize, initializing shared folders", true);

            // Initialize the default Shared folder
            InitializeSharedFolders("Shared Models", this.PublicModelsFolder);

            // See if we have additional shared folders in the table, my be hidden
            string sql = "SELECT name, folder, type FROM sharedfolders";
            DbCommandWrapper cmd = GetCommand(sql);
            DbDataReader dr = cmd.ExecuteReader();
            while (dr.Read())
            {
                // Column 2 selects how column 1 is read. Type 1 is relative to the machine-wide
                // data folder: folder "Foo\Bar" becomes "<CommonApplicationData>\Foo\Bar\". Type 2
                // is used as written. Any other type is skipped.
                int type = Convert.ToInt32(dr[2].ToString());
                string folder;
                switch (type)
                {
                    case 1: // The folder is located in All Users Application Data dir
                        folder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\" + dr[1].ToString().Trim() + @"\";
                        InitializeSharedFolders(dr[0].ToString().Trim(), folder);
                        break;
                    case 2: // The folder is just what it is
                        InitializeSharedFolders(dr[0].ToString().Trim(), dr[1].ToString().Trim());
                        break;
                }
            }
        }

        /// <summary>
        /// Must be called in initialization after GetCurrentlyOpenListId
        /// </summary>
        private void SynchronizeRegistryModelLists()
        {
            // Registry values map list names to folders. Relative values are resolved against the
            // shared models folder, and only folders that exist take part. The fromRegistry lists
            // in the database are then made to match: extra ones are removed, missing ones added,
            // and changed ones recreated.
            Dictionary<string, string> regLists = helpers.GetRegistryValues(RegistryPath + @"\eCat\ModelLists");
            Dictionary<string, string> activeRegLists = new Dictionary<string, string>();
            Dictionary<string, string> currentLists = new Dictionary<string, string>();
            Dictionary<string, int> lidList = new Dictionary<string, int>();

            string sharedPath = this.PublicModelsFolder;
            foreach (string key in regLists.Keys)
            {
                string value = regLists[key].Trim();
                // A value counts as absolute when its second character is ':' or it starts with
                // "\\". "Robots" becomes "<shared models folder>Robots", while "D:\Lists" and
                // "\\server\share" are kept. Values of one character or less are always treated as
                // relative.
                if (value.Length <= 1 || (value[1] != ':' && !value.StartsWith("\\\\"))) // notice : not absolute
                {
                    if (!sharedPath.EndsWith(@"\"))
                    {
                        value = sharedPath + "\\" + value;
                    }
                    else
                    {
                        value = sharedPath + value;
                    }
                }

                if (Directory.Exists(value))
                {
                    activeRegLists[key] = value;
                }
            }

            // User id 0 with the registry-only flag returns every fromRegistry list regardless of
            // owner.
            DbDataReader lists = GetModelLists(0, true);
            {
                if (lists != null)
                {
                    while (lists.Read())
                    {
                        string regKeyStr = (string)lists["name"];
                        string folderPath = helpers.NullOrString(lists["sourcePath"]);
                        currentLists[regKeyStr] = folderPath;
                        lidList[regKeyStr] = (int)lists["id"];
                    }
                    lists.Close();
                }

                // remove obsolete lists
                foreach (string keyStr in currentLists.Keys)
                {
                    // A list is dropped when its key left the registry, or when its folder no
                    // longer exists and so was filtered out above.
                    if (!activeRegLists.ContainsKey(keyStr))
                    {
                        RemoveModelList(lidList[keyStr]);
                    }
                }

                // add missing lists
                foreach (string keyStr in activeRegLists.Keys)
                {
                    if (!currentLists.ContainsKey(keyStr))
                    {
                        AddNewModelList(keyStr, 0, true, activeRegLists[keyStr]);
                    }
                    else if (!currentLists[keyStr].Equals(activeRegLists[keyStr])) // registry has been updated after these lists were created
                    {
                        // reload
                        RemoveModelList(lidList[keyStr]);
                        // A changed folder is handled by deleting and re-adding, so the list gets
                        // a new id and its membership is rebuilt from the new folder.
                        AddNewModelList(keyStr, 0, true, activeRegLists[keyStr]);
                    }
                }
            }
        }

        /// <summary>
        /// Must be called in initialization
        /// </summary>
        private void SynchronizeRegistryWebPages()
        {
            // Reconciles the fromRegistry rows of WebSite with the values under the eCat WebSites
            // key. Names are the keys and URLs are compared with exact, case-sensitive string
            // equality. A changed URL is handled by remove and re-add.
            Dictionary<string, string> regSites = helpers.GetRegistryValues(RegistryPath + @"\eCat\WebSites");
            Dictionary<string, string> currentSites = new Dictionary<string, string>();
            Dictionary<string, int> sidList = new Dictionary<string, int>();

            DbDataReader sites = GetWebSites();
            if (sites != null)
            {
                try
                {
                    while (sites.Read())
                    {
                        // Web sites added by users (fromRegistry false or NULL) are ignored, so
                        // they are never removed by this synchronization.
                        if (sites["fromRegistry"] != DBNull.Value && (bool)sites["fromRegistry"])
                        {
                            string siteName = (string)sites["name"];
                            string url = helpers.NullOrString(sites["url"]);
                            currentSites[siteName] = url;
                            sidList[siteName] = (int)sites["id"];
                        }
                    }
                    // An exception while reading is swallowed, leaving currentSites with whatever
                    // was read before it, and the reconciliation below works from that partial
                    // view.
                    sites.Close();
                }
                catch (Exception)
                {
                }
            }

            // remove obsolete sites
            foreach (string name in currentSites.Keys)
            {
                if (!regSites.ContainsKey(name))
                {
                    RemoveWebSite(sidList[name]);
                }
            }

            // add missing lists
            foreach (string name in regSites.Keys)
            {
                if (!currentSites.ContainsKey(name))
                {
                    AddWebSite(name, regSites[name], true);
                }
                else if (!currentSites[name].Equals(regSites[name])) // registry has been updated after these paths were created
                {
                    // reload
                    RemoveWebSite(sidList[name]);
                    AddWebSite(name, regSites[name], true);
                }
            }
        }

        /// <summary>
        /// Must be called in initialization
        /// </summary>
        private void SynchronizeRegistryPaths()
        {
            // Reconciles fromRegistry path rows with the values under the eCat Paths key.
            // Additions, removals and replacements set pathConfigurationChangedWhileInitializing
            // so callers know the watched paths changed during startup.
            Dictionary<string, string> regPaths = helpers.GetRegistryValues(RegistryPath + @"\eCat\Paths");
            Dictionary<string, string> currentPaths = new Dictionary<string, string>();
            Dictionary<string, int> pidList = new Dictionary<string, int>();
            bool pathConfigurationChanged = false;

            DataTable paths = ListPaths(true, false, false);
            if (paths != null)
            {
                try
                {
                    foreach (DataRow row in paths.Rows)
                    {
                        if (row["fromRegistry"] != DBNull.Value && (bool)row["fromRegistry"])
                        {
                            string pathName = (string)row["name"];
                            string url = helpers.NullOrString(row["url"]);
                            currentPaths[pathName] = url;
                            pidList[pathName] = (int)row["id"];
                        }
                    }
                }
                catch (Exception)
                {
                }
            }

            // remove obsolete paths
            foreach (string name in currentPaths.Keys)
            {
                if (!regPaths.ContainsKey(name))
                {
                    // Removes the path and its models immediately instead of only marking it.
                    RemovePath(pidList[name], false);
                    pathConfigurationChanged = true;
                }
            }

            // add missing paths
            foreach (string name in regPaths.Keys)
            {
                string url = regPaths[name];
                // A value with a drive letter such as "C:\Models" is turned into a file URL before
                // canonicalization. Other values are expected to be URLs already.
                if (url.Length > 1 && url[1] == ':')
                {
                    url = @"file:///" + url;
                }
                url = helpers.CanonicalizeUrl(url);
                bool remote = !url.StartsWith("file:///");
                // Non-file URLs are remote and get an interval of 1440 minutes (one day, since
                // intervals are added as minutes). Local paths get 0, which AddPath stores as
                // NULL.
                int synchronizationInterval = (remote ? 1440 : 0);
                if (!currentPaths.ContainsKey(name))
                {
                    // AddPath returns -1 when a shared path with this name already exists, but the
                    // configuration is flagged as changed either way.
                    AddPath(name, url, remote, synchronizationInterval, defaultPathSearchFilter, 0, DefaultPath.NonDefault, true);
                    pathConfigurationChanged = true;
                }
                else if (!currentPaths[name].Equals(url)) // registry has been updated after these paths were created
                {
                    // Unconditionally remove the path and add it to avoid removing path models from another distribution.
                    RemovePath(pidList[name], false);
                    AddPath(name, url, remote, synchronizationInterval, defaultPathSearchFilter, 0, DefaultPath.NonDefault, true);
                    pathConfigurationChanged = true;
                }
            }

            if (pathConfigurationChanged)
            {
                this.pathConfigurationChangedWhileInitializing = true;
            }
        }

        public bool PathConfigurationChangedWhileInitializing
        {
            get { return pathConfigurationChangedWhileInitializing; }
        }

        public string ConnectionString
        {
			get
			{
				// Built on first read from the database file for the version current at that
				// moment, and cached afterwards unless the setter replaces it.
				if (connectionString == null)
				{
					connectionString = "Data Source=" + PublicDatabaseFile + "; Default Lock Timeout=20000; Max Database Size = 1024; Max Buffer Size = 1024;";
				}
				return connectionString;
			}
            set
            {
                connectionString = value;
            }
        }

        [System.Runtime.InteropServices.ComVisible(false)]
        public string GetModelDbDir()
        {
            // Directory holding the shared database file, that is the all-users data folder.
            return Path.GetDirectoryName(this.PublicDatabaseFile);
        }

        [System.Runtime.InteropServices.ComVisible(false)]
        public override bool ReadConnectionString()
        {
            bool success = false;

            // Drops the current connection object and clears the validated flag so the
            // ValidConnectionString result below reflects the freshly read string.
            this.cn = null;

            this.connectionString = ConnectionString;
            this.connectionStringValidated = false;

            success = this.ValidConnectionString;

            return success;
        }

        #endregion // PrivateInterfaces

        #region SQLFunctions

        internal string GetAttributeName(int attributeId)
        {
            // Maps an attribute id to its column name in Model. Callers treat a null result as an
            // unknown id.
            string sql = "SELECT name FROM Attribute WHERE id = @attributeId";
            DbCommandWrapper cmd = GetCommand(sql);
            cmd.AddParameterWithValue("@attributeId", attributeId);
            return cmd.ExecuteString();
        }

        private string GetAttributeName(string attributeUiName, bool onlyUserAttributes)
        {
            // Looks up by display name. With onlyUserAttributes, built-in attributes are excluded,
            // which is how RemoveAttribute refuses to drop them.
            string sql = "SELECT name FROM Attribute WHERE uiname = @attributeUiName";
            if (onlyUserAttributes)
            {
                sql += " AND userattribute = 1";
            }
            DbCommandWrapper cmd = GetCommand(sql);
            cmd.AddParameterWithValue("@attributeUiName", attributeUiName);
            return cmd.ExecuteString();
        }

        /// <summary>
        /// Returns a SQL fragment, either a JOIN or an "AND m.url like" condition, to splice into a
        /// model query that aliases Model as m. Lists with a default id get a fixed filter. All
        /// other lists use their source folder or their membership table through
        /// GetBasicModelListSql.
        /// </summary>
        internal string GetModelListSql(int listId)
        {
            string query;

            string sql = @"
                SELECT defaultListId FROM ModelList WHERE id = @listId
            ";
            DbCommandWrapper cmd = GetCommand(sql);
            cmd.AddParameterWithValue("@listId", listId);
            // ExecuteScalar returns null when no list has this id, and the basic fragment is then
            // built.
            object obj = cmd.ExecuteScalar();
            if (obj != null)
            {
                int defListId = (int)obj;
                // The recent lists cover the last seven days counted from midnight today, inlined
                // as a SQL date string.
                string wayBackSqlDateStr = helpers.GetSqlDateString(DateTime.Today.AddDays(-7));
                switch (defListId)
                {
                    case (int)DefaultModelList.RecentlyAdded:
                        query = "INNER JOIN ModelList ml_ ON ml_.defaultListid = " + defListId +
                            " and m.created > '" + wayBackSqlDateStr + "' \r\n";
                        break;
                    case (int)DefaultModelList.RecentlyChanged:
                        query = "INNER JOIN ModelList ml_ ON ml_.defaultListid = " + defListId +
                            " and m.modified > '" + wayBackSqlDateStr + "' \r\n";
                        break;
                    case (int)DefaultModelList.RecentlyAccessed:
                        query = "INNER JOIN ModelList ml_ ON ml_.defaultListid = " + defListId +
                            " and m.accessed > '" + wayBackSqlDateStr + "' \r\n";
                        break;
                    case (int)DefaultModelList.ConflictingModels:
                        // Conflicting models are local models that have a dependency with no
                        // matching model, that are not the newest revision of their vcid, or that
                        // share a vcid and revision with another local model.
                        query = @"
INNER JOIN DefaultPath dp ON dp.id = 1 and m.local=1 and m.id in (
    -- missing dependencies
    SELECT m.id FROM Model m 
    INNER JOIN Model_Model mm ON m.id = mm.modelId AND {0} 
    LEFT JOIN Model m2 ON m2.vcid = mm.requiredModelVcid AND {2} 
    WHERE {1} AND m2.id IS NULL
    GROUP BY m.id, m.url
    UNION
    -- exists newer revision
    select m4.id from model m4 where {3} AND m4.revision not in (SELECT max(revision) from model m2 where m2.vcid = m4.vcid)
    UNION
    -- exists duplicate revision
    select m5.id from model m5 where {4} AND m5.vcid in
    (
        SELECT m.vcid  FROM Model m
        WHERE m.vcid IS NOT NULL and m.local=1
        GROUP BY m.vcid, m.revision
        HAVING count(*) > 1
    ) 
    and m5.revision in 
    (
        SELECT m.revision FROM Model m
        WHERE m.vcid = m5.vcid and m.local=1
        GROUP BY m.vcid, m.revision
        HAVING count(*) > 1
    )
) 
";
                        // {0} is the exact-version filter on dependency rows and {1} to {4} are
                        // the version filters for each Model alias. Every part of the union
                        // therefore only considers models and dependencies of the current product
                        // version.
                        query = String.Format(query,modelDb.GetVersionSqlExact("mm"), modelDb.GetVersionSql("m"), modelDb.GetVersionSql("m2"), modelDb.GetVersionSql("m4"), modelDb.GetVersionSql("m5")); // Here we have the same versrion control
                        break;
                    default:
                        query = GetBasicModelListSql(listId);
                        break;

                }
            }
            else
            {

                query = GetBasicModelListSql(listId);
            }
            return query;
        }

        private string GetBasicModelListSql(int listId)
        {
            string query;
            // A list with a source folder selects models by URL prefix. A list without one selects
            // them through its membership rows.
            string sourcePath = GetModelListSourcePath(listId);
            if (sourcePath != null)
            {
                // Single quotes are doubled because the URL is inlined into SQL: a folder
                // containing "O'Brien" becomes "O''Brien". The trailing "%" makes it a prefix
                // match on the canonical URL.
                query = string.Format("AND m.url like '{0}%' \r\n", helpers.CanonicalizeUrl(helpers.PathToUrl(sourcePath)).Replace("'", "''"));
            }
            else
            {
                // The list id is an int, so inlining it only ever inserts digits.
                query = "INNER JOIN ModelList_Model mlm_ ON mlm_.modelId = m.id and mlm_.listid = " + listId + " \r\n";
            }
            return query;
        }

        private string GetModelListSourcePath(int listId)
        {
            // ExecuteString's result is returned as is. GetBasicModelListSql takes null to mean
            // the list has no source folder.
            string sql = "SELECT sourcePath FROM ModelList WHERE id = @listid";
            DbCommandWrapper cmd = GetCommand(sql);
            cmd.AddParameterWithValue("@listid", listId);
            return cmd.ExecuteString();
        }

        private DataTable ListRemotePathsToBeSynchronized()
        {
            // Selects remote paths and keeps those that are due: a manual request is pending, or
            // lastSynchronized plus the interval in minutes is already past.
            string sql = "SELECT id, name, url, lastSynchronized, synchronizationInterval, fileExtensions, manualSynchronizationRequest FROM pathconfiguration WHERE remote = 1";

            DbCommandWrapper cmd = GetCommand(sql);
            DataTable dt = cmd.ExecuteDataTable();
            DataTable table = dt.Clone();

            foreach (DataRow row in dt.Rows)
            {
                int interval = 0;
                string lastSyncTime = "";
                string syncInterval = "";
                // A NULL column arrives as DBNull, whose ToString is "", so missing values fall
                // through to the defaults below.
                if (row["lastSynchronized"] != null)
                {
                    lastSyncTime = row["lastSynchronized"].ToString();
                }
                if (row["synchronizationInterval"] != null)
                {
                    syncInterval = row["synchronizationInterval"].ToString();
                }

                DateTime lastTime;
                if (!string.IsNullOrEmpty(lastSyncTime))
                {
                    lastTime = DateTime.Parse(lastSyncTime);
                }
                else
                {
                    // A path never synchronized counts as last synchronized in 1900 and is
                    // therefore always due.
                    lastTime = DateTime.Parse("1900-01-01");
                }

                if (!string.IsNullOrEmpty(syncInterval))
                {
                    interval = int.Parse(syncInterval);
                }

                // Last sync 30 minutes ago with an interval of 60 gives a next time 30 minutes
                // from now, so the path is not due yet. A NULL interval adds 0 minutes, so any
                // past sync is due.
                DateTime nextTime = addDate(lastTime, interval);

                if (Convert.ToBoolean(row["manualSynchronizationRequest"]) || nextTime < DateTime.Now)
                {
                    table.ImportRow(row);
                }
            }
            return table;
        }

        private DateTime addDate(DateTime date, int interval)
        {
            // Intervals are stored in minutes. GetNextSynchronizationTime uses the same unit with
            // dateadd(mi, ...).
            return date.AddMinutes(interval);
        }

        string[,] PathConfigurationInterface.ListPathsAsStringArray(bool all, bool remote, bool translateNames)
        {
            // Flattens ListPaths into nine string columns: id, name, url, remote,
            // lastSynchronized, interval, extensions, userid and a default path marker. It returns
            // null only when the query gave no table.
            string[,] paths = null;

            DataTable pathsTable = ListPaths(all, remote, translateNames);
            if (pathsTable != null)
            {
                paths = new string[pathsTable.Rows.Count, 9];
                int i = 0;
                foreach (DataRow row in pathsTable.Rows)
                {
                    paths[i, 0] = helpers.NullOrString(row["id"]);
                    paths[i, 1] = helpers.NullOrString(row["name"]);
                    paths[i, 2] = helpers.NullOrString(row["url"]);
                    paths[i, 3] = helpers.NullOrString(row["remote"]);
                    paths[i, 4] = helpers.NullOrString(row["lastSynchronized"]);
                    paths[i, 5] = helpers.NullOrString(row["synchronizationInterval"]);
                    paths[i, 6] = helpers.NullOrString(row["fileExtensions"]);
                    paths[i, 7] = helpers.NullOrString(row["userid"]);
                    int defaultPathId = -1;
                    if (row["defaultPathId"] != DBNull.Value)
                    {
                        defaultPathId = (int)row["defaultPathId"];
                    }
                    // Registry paths report the FromRegistry marker instead of their stored
                    // default path id. Ordinary paths report null in column 8.
                    if (row["fromRegistry"] != DBNull.Value && (bool)row["fromRegistry"])
                    {
                        defaultPathId = (int)DefaultPath.FromRegistry; // Reads from registry
                    }
                    string defaultPathIdStr = defaultPathId == -1 ? null : defaultPathId.ToString();
                    paths[i, 8] = helpers.NullOrString(defaultPathIdStr);
                    i++;
                }
            }
            return paths;
        }

        /// <summary>
        /// Returns a DataTable of all available paths.
        /// </summary>
        /// <returns>DataTable containing: 
        /// <br/>0 id 
        /// <br/>1 name 
        /// <br/>2 url 
        /// <br/>3 remote
        /// <br/>4 last synchronized 
        /// <br/>5 synchronization interval
        /// <br/>6 file extensions</returns>
        public DataTable ListPaths(bool all, bool remote, bool translateNames)
        {
            // Uses the current Windows user's id, so the list holds that user's paths plus the
            // shared ones.
            return ListPaths(all, remote, translateNames, GetUserId());
        }

        /// <summary>
        /// Returns a DataTable of all available paths.
        /// </summary>
        /// <returns>DataTable containing: 
        /// <br/>0 id 
        /// <br/>1 name 
        /// <br/>2 url 
        /// <br/>3 remote
        /// <br/>4 last synchronized 
        /// <br/>5 synchronization interval
        /// <br/>6 file extensions</returns>
        public DataTable ListPaths(bool all, bool remote, bool translateNames, int userId)
        {
            // Rows marked for deletion are always hidden. A positive user id limits the list to
            // that user's paths and those with no owner. A user id of zero or less lists every
            // user's paths.
            string sql = "SELECT pc.*, dp.name as DefaultPathName FROM PathConfiguration pc LEFT JOIN DefaultPath dp ON pc.defaultPathId = dp.id WHERE pc.markedForDeletion = 0";

            if (userId > 0)
            {
                sql += " AND (pc.userId = " + userId.ToString() + " or pc.userId IS NULL)";
            }

            if (!all)
            {
                sql += " AND pc.remote = @remote";
            }
            sql += " ORDER BY pc.name";
           
            DbCommandWrapper cmd = GetCommand(sql);
            cmd.AddParameterWithValue("@userId",GetUserId());

            if (!all)
            {
                cmd.AddParameterWithValue("@remote", remote);
            }
            DataTable pathTable = cmd.ExecuteDataTable();

            if (pathTable != null)
            {
                foreach (DataRow row in pathTable.Rows)
                {
                    // Only rows linked to a DefaultPath are renamed, and only in the returned
                    // table, never in the database.
                    if (row["defaultPathId"] != DBNull.Value)
                    {
                        string name = "";
                        int DefaultPathId = Convert.ToInt32(row["DefaultPathId"].ToString());
                        // Extra shared folders, stored as SharedModels rows with their own names,
                        // keep those names. The main shared folder and all other default paths
                        // show the DefaultPath name instead.
                        if (DefaultPathId == (int)DefaultPath.SharedModels && row["name"].ToString().CompareTo("Shared Models") != 0)
                        {
                            name = row["name"].ToString().Trim();
                        }
                        else
                        {
                            name = row["DefaultPathName"].ToString().Trim();
                        }

                        if (translateNames)
                        {
                            // With translation on, the name shown is the resource string keyed by
                            // the stored default name.
                            row["name"] = this.resourceManager.GetString(name);
                        }
                        else
                        {
                            row["name"] = name;
                        }
                    }
                }
            }

            return pathTable;
        }

        void PathConfigurationInterface.ApplyConfigurationChangesAsynchronous()
        {
            // Runs on a background thread so notifying the watcher never blocks the caller and
            // never keeps the process alive.
            Thread th = new Thread(new ThreadStart(((PathConfigurationInterface)this).ApplyConfigurationChanges));
            th.IsBackground = true;
            th.Start();

            // Will be removed, singletondb instances are not destroyed. The vcindexer remoting interface should be extracted here instead.
            CleanupMemory();
        }


        void PathConfigurationInterface.ApplyConfigurationChanges()
        {
            {
                // Taking the interface lock means the watcher is only told after any path edit
                // already in progress on this instance has finished.
                lock (this.pathConfigurationInterfaceLock)
                {
                    try
                    {
                        // Connects to the watcher's remoting endpoint for index 1 and reports that
                        // paths changed. Any failure is logged, not thrown, since this usually
                        // runs on a background thread.
                        WatcherRemotingInterface watcherInterface = (WatcherRemotingInterface)Activator.GetObject(typeof(WatcherRemotingInterface), Consts.GetWatcherServerUrl(this, 1));
                        watcherInterface.PathConfigurationChanged();
                    }
                    catch (Exception e)
                    {
                        helpers.LogError(e);
                    }
                }
            }
        }

        private bool MarkPathForDeletion(int pathId)
        {
            // Only non-default paths can be marked, and clearing updateUrl routes the row to
            // RemovePathsMarkedForDeletion rather than UpdatePathsMarkedForUpdate. A default path
            // or an unknown id changes no row and gives false.
            string sql = "UPDATE PathConfiguration SET markedForDeletion = 1, updateUrl = NULL WHERE id = @id and defaultPathId IS NULL";
            DbCommandWrapper cmd = GetCommand(sql);
            cmd.AddParameterWithValue("@id", pathId);
            int rowsAffected = cmd.ExecuteNonQueryRetNumOfRowsAffacted();
            return rowsAffected == 1;
        }

        private bool MarkPathForUrlUpdate(int pathId, string newUrl, DefaultPath defaultPathId)
        {
            // Marks the row with its new URL so UpdatePathsMarkedForUpdate later removes its
            // models and switches the URL. It matches only non-default rows unless a default path
            // id is given, in which case the row must carry that exact id.
            string sql = "UPDATE PathConfiguration SET markedForDeletion = 1, updateUrl = @newUrl WHERE id = @id and defaultPathId IS NULL";
            if (defaultPathId != DefaultPath.NonDefault)
            {
                sql = "UPDATE PathConfiguration SET markedForDeletion = 1, updateUrl = @newUrl WHERE id = @id and defaultPathId = @defaultPathId";
            }

            DbCommandWrapper cmd = GetCommand(sql);
            cmd.AddParameterWithValue("@id", pathId);
            cmd.AddParameterWithValue("@newUrl", newUrl);
            if (defaultPathId != DefaultPath.NonDefault)
            {
                cmd.AddParameterWithValue("@defaultPathId", defaultPathId);
            }

            int rowsAffected = cmd.ExecuteNonQueryRetNumOfRowsAffacted();
            return rowsAffected == 1;
        }

        private bool UpdatePath(int id, string name, string url, bool remote, int synchronizationInterval, string extensions, int userid, DefaultPath defaultPathId, bool fromRegistry)
        {
            // The URL is canonicalized and one trailing slash removed, so the comparison below and
            // the stored value use the same form as AddPath.
            url = helpers.CanonicalizeUrl(url);
            if (url.EndsWith("/"))
            {
                url = url.Substring(0, url.Length - 1); // Makes no difference with both "C:\" and "C:" w o that hack?...
            }
            bool success;
            if (helpers.IsUrl(url))
            {
                success = false;
                // A null result means the id does not exist, and the update returns false.
                string canonicalOldUrl = helpers.CanonicalizeUrl(GetPathUrl(id));
                if (canonicalOldUrl != null)
                {
                    // We can only update the url if it does not exist. Move the files manually (this can be fixed later).
                    bool updateNeeded = !canonicalOldUrl.ToLower(CultureInfo.InvariantCulture).Equals(url.ToLower(CultureInfo.InvariantCulture));
                    if (updateNeeded)
                    {
                        // A changed URL (compared case-insensitively) is not written here. The row
                        // is marked and the switch happens later, once the old models are removed.
                        success = MarkPathForUrlUpdate(id, url, defaultPathId);
                    }
                    else
                    {
                        success = true;
                    }

                    if (success)
                    {
                        // Update db
                        string sql = "";
                        // The main shared folder keeps its stored name, so only the settings
                        // columns are updated for it.
                        if (defaultPathId == DefaultPath.SharedModels) // Only synchronizationinterval and extensions 
                        {
                            sql = "UPDATE PathConfiguration SET remote=@remote, synchronizationInterval=@synchronizationInterval, fileExtensions=@fileExtensions, userid=@userid, defaultPathId=@defaultPathId, fromRegistry=@fromRegistry WHERE id=@id";

                        }
                        else
                        {
                            sql = "UPDATE PathConfiguration SET name=@name, remote=@remote, synchronizationInterval=@synchronizationInterval, fileExtensions=@fileExtensions, userid=@userid, defaultPathId=@defaultPathId, fromRegistry=@fromRegistry WHERE id=@id";
                        }
                        DbCommandWrapper cmd = GetCommand(sql);
                        if (defaultPathId != DefaultPath.SharedModels)
                        {
                            cmd.AddParameterWithValue("@name", name);
                        }
                        cmd.AddParameterWithValue("@remote", remote);
                        // A non-positive interval is stored as NULL, which
                        // ListRemotePathsToBeSynchronized reads as 0 minutes.
                        if (synchronizationInterval > 0)
                        {
                            cmd.AddParameterWithValue("@synchronizationInterval", synchronizationInterval);
                        }
                        else
                        {
                            cmd.AddParameterWithValue("@synchronizationInterval", DBNull.Value);
                        }
                        cmd.AddParameterWithValue("@fileExtensions", extensions);
                        // Shared model folders never get an owner. For other paths a non-positive
                        // user id means shared, so userid is NULL.
                        if (userid > 0 && defaultPathId != DefaultPath.SharedModels)
                        {
                            cmd.AddParameterWithValue("@userid", userid);
                        }
                        else
                        {
                            cmd.AddParameterWithValue("@userid", DBNull.Value);
                        }
                        if (defaultPathId != DefaultPath.NonDefault)
                        {
                            cmd.AddParameterWithValue("@defaultPathId", (int)defaultPathId);
                        }
                        else
                        {
                            cmd.AddParameterWithValue("@defaultPathId", DBNull.Value);
                        }

                        cmd.AddParameterWithValue("@id", id);
                        cmd.AddParameterWithValue("@fromRegistry", fromRegistry);
                        success = cmd.ExecuteNonQuery();
                    }
                }
            }
            else
            {
                success = false;
            }
            return success;
        }

        private int AddPath(string name, string url, bool remote, int synchronizationInterval, string extensions, int userid, DefaultPath defaultPathId, bool fromRegistry)
        {
            int id = -1;
            // The URL goes through the helpers' canonicalization and mapped-drive expansion, and
            // one trailing slash is removed, before it is validated and stored.
            url = helpers.ExpandMappedNetworkDrives(helpers.CanonicalizeUrl(url));
            if (url.EndsWith("/"))
            {
                url = url.Substring(0, url.Length - 1);
            }
            if (helpers.IsUrl(url))
            {
                // Names must be unique per owner: one shared row per name plus one row per user,
                // so "Shared Models" added twice as shared returns -1 the second time.
                string sql = "SELECT COUNT(*) FROM PathConfiguration WHERE name = @name";
                if (userid > 0)
                {
                    sql += " AND userid = @userid";
                }
                else
                {
                    sql += " AND userid IS NULL";
                }
                DbCommandWrapper cmd = GetCommand(sql);
                cmd.AddParameterWithValue("@name", name);
                if (userid > 0)
                {
                    cmd.AddParameterWithValue("@userid", userid);
                }
                // ExecuteInt returns the COUNT(*), so any existing row blocks the insert.
                bool pathExists = cmd.ExecuteInt() > 0;
                if (pathExists)
                {
                    id = -1;
                }
                else
                {
                    sql = "INSERT INTO PathConfiguration (name, url, remote, synchronizationInterval, fileExtensions, userid, defaultPathId, fromRegistry) VALUES(@name, @url, @remote, @synchronizationInterval, @fileExtensions, @userid, @defaultPathId, @fromRegistry)";
                    cmd = GetCommand(sql);
                    cmd.AddParameterWithValue("@name", name);
                    cmd.AddParameterWithValue("@url", url);
                    cmd.AddParameterWithValue("@remote",  remote);
                    if (synchronizationInterval > 0)
                    {
                        cmd.AddParameterWithValue("@synchronizationInterval", synchronizationInterval);
                    }
                    else
                    {
                        cmd.AddParameterWithValue("@synchronizationInterval", DBNull.Value);
                    }

                    if (userid > 0)
                    {
                        cmd.AddParameterWithValue("@userid", userid);
                    }
                    else
                    {
                        cmd.AddParameterWithValue("@userid", DBNull.Value);
                    }
                    if (defaultPathId != DefaultPath.NonDefault)
                    {
                        cmd.AddParameterWithValue("@defaultPathId", (int)defaultPathId);
                    }
                    else
                    {
                        cmd.AddParameterWithValue("@defaultPathId", DBNull.Value);
                    }
                    cmd.AddParameterWithValue("@fileExtensions", extensions);
                    cmd.AddParameterWithValue("@fromRegistry", fromRegistry);

                    // Returns the new row's identity. Callers treat a positive id as "inserted"
                    // and -1 as "duplicate name or invalid URL".
                    id = cmd.ExecuteIdentity();
                }
            }
            else
            {
                id = -1;
            }
            return id;
        }



        private string[] GetPathVcids(int pathId, DbTransaction transaction)
        {
            // Lists the distinct vcids of models under a path, read inside the given transaction.
            string sql = "SELECT DISTINCT(vcid) as vcid FROM Model WHERE pathId = @pathId";
            DbCommandWrapper cmd = GetCommand(sql, transaction);
            cmd.AddParameterWithValue("@pathId", pathId);
            return cmd.ExecuteStringArray();
        }

        private bool RemovePathModels(int id)
        {
            // Removes every model of a non-default path through ModelDb, stopping at the first
            // failure. Models of default paths are excluded by the join, so for those it removes
            // nothing and still returns true. A path without models also returns true.
            bool success = false;
            DbCommandWrapper cmd;
            string sql;

            sql = "SELECT m.id FROM Model m INNER JOIN Pathconfiguration pc ON pc.id = m.pathId WHERE m.pathid = @pathid and pc.defaultPathId IS NULL";
            cmd = GetCommand(sql);
            cmd.AddParameterWithValue("@pathid", id);
            DataTable dt = cmd.ExecuteDataTable();

            if (dt != null)
            {
                success = true;
                foreach (DataRow row in dt.Rows)
                {
                    // Remove model
                    int modelId = (int)row["id"];
                    success = modelDb.RemoveModel(modelId);
                    if (!success)
                    {
                        break;
                    }
                }
            }
            return success;
        }

        // These methods are for path configuration only. If fileupdateinterface must delete models use RemovePathModels instead.
        private bool RemovePath(int id, bool markOnly)
        {
            // Marks the path, then, unless markOnly, deletes its models and the row, all while
            // holding the cross-process mutex so watcher deletion in other processes cannot
            // interleave. With markOnly the actual deletion happens later in
            // RemovePathsMarkedForDeletion, which calls back here with markOnly false.
            bool bSuccess = false;
            if (this.markPathForDeletionMutex != null)
            {
                this.markPathForDeletionMutex.WaitOne();
            }

            // Default paths cannot be marked, so they are never removed. An already marked row
            // still counts as one changed row, which lets the deferred call proceed.
            bSuccess = MarkPathForDeletion(id);

            // Signal VcIndexer to start deletion thread
            if (!markOnly)
            {
                if (bSuccess)
                {
                    bSuccess = RemovePathModels(id);
                    if (bSuccess)
                    {
                        // Remove path. Deletion thread will not touch it if there are models left for that path.
                        string sql = "DELETE FROM PathConfiguration WHERE id = @id and defaultPathId IS NULL";
                        DbCommandWrapper cmd = GetCommand(sql);
                        cmd.AddParameterWithValue("@id", id);
                        bSuccess = cmd.ExecuteNonQuery();
                    }
                }
            }

            if (this.markPathForDeletionMutex != null)
            {
                this.markPathForDeletionMutex.ReleaseMutex();
            }
            return bSuccess;
        }

        internal string GetType(string typeName, bool addIfNotFound, CategoryId categoryId)
        {
            // Ensures a type row exists in the category when asked to. The given typeName is
            // returned unchanged whether it was found, inserted or neither.
            string sql = @"
                SELECT name FROM ModelType WHERE categoryId = @categoryId and name=@typeName
            ";
            DbCommandWrapper cmd = GetCommand(sql);
            cmd.AddParameterWithValue("@categoryId", (int)categoryId);
            cmd.AddParameterWithValue("@typeName", typeName);
            object r = cmd.ExecuteScalar();
            if (r == null)
            {
                // Item not found - add it
                if (addIfNotFound)
                {
                    sql = @"
                        INSERT INTO ModelType (name, categoryId) VALUES(@name, @categoryId)
                    ";
                    cmd = GetCommand(sql);
                    cmd.AddParameterWithValue("@name", typeName);
                    cmd.AddParameterWithValue("@categoryId", (int)categoryId);

                    cmd.ExecuteNonQuery();
                }
            }

            return typeName;
        }

        private int GetInternalAttributeId(string attributeName, ref string dbName, ref bool dbTypeFound, string type, CategoryId categoryId)
        {
            // Resolves an attribute name to its id and column name, using and filling
            // cachedAttributes. Returns -1 when no attribute matches, and misses are not cached,
            // so an attribute created later is found on the next call.
            int attributeId = -1;

            string sql;
            DbCommandWrapper cmd;
            DbDataReader r = null;

            // An empty or null type means the lookup ignores Attribute_Type and the cache key is
            // the bare name.
            bool typeIsGiven = type != null && type.Length > 0;

            string attributeKey;

            // The lock is held across the query so two threads missing the same key do not both
            // run it and race on the dictionary.
            lock(cachedAttributes)
            {
                if (typeIsGiven)
                {
                    // Type and category are part of the key because dbTypeFound depends on them.
                    // "Weight" for type "Robot" in category 2 is cached as "Weight$$Robot$$2". The
                    // key keeps the caller's spelling, so "Part Number" and "part number" are
                    // cached separately.
                    attributeKey = attributeName + "$$" + type + "$$" + (int)categoryId;

                    if (!cachedAttributes.ContainsKey(attributeKey))
                    {
                        sql = "SELECT a.id, a.name, at.type, at.categoryId FROM Attribute a LEFT JOIN Attribute_Type at ON at.attributeId = a.id AND at.type = @type AND at.categoryId = @categoryId WHERE lower(a.uiname) = @name OR lower(a.name) = @name";
                        cmd = GetCommand(sql);
                        // Names are compared lowercased with spaces turned into underscores,
                        // against both uiname and name: "Part Number" is searched as
                        // "part_number".
                        cmd.AddParameterWithValue("@name", attributeName.ToLower(CultureInfo.InvariantCulture).Replace(' ', '_'));
                        cmd.AddParameterWithValue("@type", type);
                        cmd.AddParameterWithValue("@categoryId", (int)categoryId);

                        r = cmd.ExecuteReader();
                    }
                }
                else
                {
                    attributeKey = attributeName;
                    if (!cachedAttributes.ContainsKey(attributeKey))
                    {
                        sql = "SELECT a.id, a.name FROM Attribute a WHERE lower(a.uiname) = @name OR lower(a.name) = @name";
                        cmd = GetCommand(sql);
                        cmd.AddParameterWithValue("@name", attributeName.ToLower(CultureInfo.InvariantCulture).Replace(' ', '_'));

                        r = cmd.ExecuteReader();
                    }
                }

                if (cachedAttributes.ContainsKey(attributeKey))
                {
                    AttributeInfo attributeInfo = cachedAttributes[attributeKey];
                    attributeId = attributeInfo.Id;
                    dbName = attributeInfo.DbName;
                    // On a cache hit the type is reported as found whenever a type was given,
                    // without reading Attribute_Type again.
                    dbTypeFound = typeIsGiven;
                }
                else if (r != null && r.Read())
                {
                    attributeId = (int)r["id"];
                    dbName = (string)r["name"];
                    string dbtype = typeIsGiven ? helpers.NullOrString(r["type"]) : null;
                    // The LEFT JOIN yields a NULL type when no Attribute_Type row exists for this
                    // type and category, which tells GetAttributeId to register it.
                    dbTypeFound = dbtype != null;
                    r.Close();

                    AttributeInfo attributeInfo = new AttributeInfo();

                    attributeInfo.Id = attributeId;
                    attributeInfo.DbName = dbName;

                    cachedAttributes[attributeKey] = attributeInfo;
                }
            }
            return attributeId;
        }

        /// <summary>
        /// Add a new attribute to model database.
        /// </summary>
        internal int GetAttributeId(string attributeName, bool addIfNotFound, string type, CategoryId categoryId, ref string dbName)
        {
            // Resolves or creates an attribute and returns its id, or -1. The steps are: exact
            // lookup, redirect of protected built-in ids to the name with "2" appended, a loose
            // match that ignores spaces and underscores, and finally creation of a new Model
            // column plus Attribute row. The type is registered for the category when allowed. A
            // null or empty name returns -1 without touching the database.
            string sql;
            int attributeId = -1;
            bool dbTypeFound = false;

            DbCommandWrapper cmd;
            if (attributeName != null && attributeName.Length > 0)
            {
                attributeId = GetInternalAttributeId(attributeName, ref dbName, ref dbTypeFound, type, categoryId);

                if (userUnmodifiableAttributeIds.Contains(attributeId))
                {
                    // The protected attribute is left alone and a separate user attribute
                    // "<name>2" is looked up or created instead.
                    attributeName += "2";
                    dbName = null;
                    dbTypeFound = false;
                    attributeId = GetInternalAttributeId(attributeName, ref dbName, ref dbTypeFound, type, categoryId);
                }

                if (attributeId == -1)
                {
                    // Check if it does exist but with a different name
                    DbDataReader dr = GetAttributesReader(false, null, CategoryId.FirstInvalidCategoryId, false, false, false, false);

                    string attributeNameCompare = attributeName.ToLower(CultureInfo.InvariantCulture);
                    if (dr != null)
                    {
                        while (dr.Read())
                        {
                            string name = helpers.NullOrString(dr["name"]);
                            string uiName = helpers.NullOrString(dr["uiname"]);
                            if (name != null && uiName != null)
                            {
                                // Both sides lose underscores and spaces: a request for "Part
                                // Number" becomes "partnumber" and matches a stored name
                                // "part_number" or a display name "Part Number".
                                if (name.ToLower(CultureInfo.InvariantCulture).Replace("_","").Equals(attributeNameCompare.Replace("_", "").Replace(" ","")) ||
                                    uiName.ToLower(CultureInfo.InvariantCulture).Replace(" ","").Equals(attributeNameCompare.Replace("_", "").Replace(" ", "")))
                                {
                                    attributeId = (int)dr["id"];
                                    dbName = (string)dr["name"];
                                    break;
                                }
                            }
                        }
                        dr.Close();
                    }
                    // If this attribute does not exist already, add it
                    if (attributeId == -1)
                    {


                        if (addIfNotFound)
                        {
                            // The first letter should always be uppercase
                            string fancyName = "";
                            // An all-lowercase name is passed through CapitalizeWords for its
                            // display name, while a mixed-case name such as "PartNo" is kept as
                            // given. Underscores then become spaces.
                            if (attributeName.ToLower(CultureInfo.InvariantCulture).Equals(attributeName))
                            {
                                fancyName = helpers.CapitalizeWords(attributeName);
                            }
                            else
                            {
                                fancyName = attributeName;
                            }

                            fancyName = fancyName.Replace("_", " ");


                            DbTransaction transaction = GetTransaction();

                            // Replace real spaces with underscores.
                            attributeName = attributeName.ToLower(CultureInfo.InvariantCulture).Replace(" ", "_");

                            // Add attribute to the Model table
                            sql = "ALTER TABLE Model ADD [" + attributeName.Replace("]", "]]") + "] NVARCHAR(255) NULL";
                            cmd = GetCommand(sql, transaction);
                            cmd.ExecuteNonQuery();
                            dbName = attributeName;

                            // Must refer to the properties ordinalposition and not ordinalid, because
                            // ordinalid is -1 if a column is added through alter table.
                            // When alter table is fixed this sql query will be redundant since ordinalid 
                            // will always work.
                            sql = @"
                select ordinal_position
                from INFORMATION_SCHEMA.COLUMNS
                where table_name = 'Model' and column_name = @attributeName
                ";
                            cmd = GetCommand(sql,transaction);
                            cmd.AddParameterWithValue("@attributeName", attributeName);
                            // The attribute id is the new column's 1-based position in Model, so a
                            // Model table with 30 columns gives the new attribute id 31.
                            attributeId = cmd.ExecuteInt();
                            if (attributeId > 0)
                            {
                                // Add to Attribute table
                                sql = @"
                    INSERT INTO Attribute (id, name, uiname, required, browsable, userattribute) VALUES(@attributeId, @name, @fancyName, @required, 1, 1)
                ";
                                cmd = GetCommand(sql, transaction);
                                cmd.AddParameterWithValue("@attributeId", attributeId);
                                cmd.AddParameterWithValue("@name", attributeName);
                                cmd.AddParameterWithValue("@fancyName", fancyName);
                                cmd.AddParameterWithValue("@required", false);

                                cmd.ExecuteNonQuery();

                                // A failed commit reports -1. A successful one clears the ModelDb
                                // attribute cache and notifies listeners.
                                if (!SafeCommit(transaction))
                                {
                                    attributeId = -1;
                                }
                                else
                                {
                                    OnAttributesChanged();
                                }

                            }
                            else
                            {
                                attributeId = -1;
                            }
                        }
                    }
                }

                // Ensure we have the type entered in Attribute_Type.
                if (attributeId > 0)
                {
                    // Registration only runs when adding is allowed, a type was given and the
                    // lookup did not already find it. The static lock makes the existence check
                    // and insert one step across all instances in the process.
                    if (addIfNotFound && type != null && type.Length > 0 && !dbTypeFound)
                    {
                        lock (attributeTypeLock)
                        {
                            sql = "SELECT attributeId FROM Attribute_Type WHERE attributeId = @attributeId and type = @type and categoryId = @categoryId";
                            cmd = GetCommand(sql);
                            cmd.AddParameterWithValue("@attributeId", attributeId);
                            cmd.AddParameterWithValue("@type", type);
                            cmd.AddParameterWithValue("@categoryId", (int)categoryId);

                            object obj = cmd.ExecuteScalar();
                            if (obj == null)
                            {
                                sql = "INSERT INTO Attribute_Type (attributeId, type, categoryId) VALUES(@attributeId, @type, @categoryId)";
                                cmd = GetCommand(sql);
                                cmd.AddParameterWithValue("@attributeId", attributeId);
                                cmd.AddParameterWithValue("@type", type);
                                cmd.AddParameterWithValue("@categoryId", (int)categoryId);

                                cmd.ExecuteNonQuery();
                            }
                        }
                    }
                }
            }

            return attributeId;
        }

        #endregion // SQLFunctions

        #region helper functions

        /// <summary>
        /// A listener is informed when files in the database have been changed. Typically this
        /// listener requests a refresh of the database view.
        /// </summary>
        /// <param name="listener">listener that should be informed</param>
        private List<DbListener> dbListeners = new List<DbListener>();
        /// <summary>
        /// The listener list is shared with OnAttributesChanged, and both lock on it, so listeners
        /// can be added or removed from other threads while notifications run.
        /// </summary>
        public void AddListener(DbListener listener)
        {
            lock (dbListeners)
            {
                dbListeners.Add(listener);
            }
        }

        /// <summary>
        /// Removes a previously added listener.
        /// </summary>
        /// <param name="listener">listener to be removed</param>
        public void RemoveListener(DbListener listener)
        {
            lock (dbListeners)
            {
                dbListeners.Remove(listener);
            }
        }

        public bool IsWatcherServiceRunning()
        {
            // Asks the service manager whether the watcher service is running, by its service
            // name.
            return ServiceManager.IsServiceRunning("VcIndexer");
        }
        
        /// <summary>
        /// Number of files touched between each GC.Collect()
        /// </summary>
        private void UpdateMemoryCleanup()
        {
            // Called once per touched file. When the counter reaches memoryCleanupEvery, a full
            // collection runs and counting restarts at zero.
            memoryCleanupCounter++;
            if (memoryCleanupCounter >= memoryCleanupEvery)
            {
                CleanupMemory();
                memoryCleanupCounter = 0;
            }
        }

        private void CleanupMemory()
        {
            // Waiting for pending finalizers after the collection lets objects with finalizers
            // release their resources before returning.
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        private void OnAttributesChanged()
        {
            // The ModelDb cache is cleared before listeners are told, so any query a listener runs
            // sees the new attribute set.
            ResetAttributesCache();
            lock (dbListeners)
            {
                foreach (DbListener listener in dbListeners)
                {
                    try
                    {
                        listener.AttributesChanged();
                    }
                    catch (Exception e)
                    {
                        // A throwing listener is logged and skipped, so the remaining listeners
                        // are still notified.
                        helpers.LogError("Db.OnAttributesChanged.listener.AttributesChanged", e);
                    }
                }
            }
        }

        #endregion // helper functions

        DataTable GetDefaultPaths(bool shared)
        {
            // shared false selects the default folders that InitializeUser creates per user under
            // the documents folder.
            string sql = @"SELECT * FROM DefaultPath WHERE shared=@shared";
            DbCommandWrapper cmd = GetCommand(sql);
            cmd.AddParameterWithValue("@shared", shared);
            return cmd.ExecuteDataTable();
        }

        public DataTable GetUsers()
        {
            // Returns every CdbUser row. CloneDatabaseSettings copies users from this.
            string sql = "SELECT * FROM CdbUser";
            DbCommandWrapper cmd = GetCommand(sql);
            return cmd.ExecuteDataTable();
        }

        bool FileUpdateInterface.UpdatePathsMarkedForUpdate()
        {
            bool success = true;
            // Handles rows marked by MarkPathForUrlUpdate: removes the old models, installs the
            // new URL, clears both marks, and sets manualSynchronizationRequest from remote so
            // remote paths resync at once.
            string sql = "SELECT id, url, updateUrl FROM PathConfiguration WHERE markedForDeletion = 1 AND updateUrl IS NOT NULL";
            DbCommandWrapper cmd = GetCommand(sql);
            DataTable dt = cmd.ExecuteDataTable();
            
            if (dt != null)
            {
                int id;
                string newUrl;
                foreach (DataRow row in dt.Rows)
                {
                    id = (int)row["id"];
                    newUrl = (string)row["updateUrl"];

                    // Remove existing models.
                    success = success && RemovePathModels(id);

                    sql = "UPDATE PathConfiguration SET updateUrl = NULL, markedForDeletion = 0, url = @newUrl, manualSynchronizationRequest=remote WHERE id = @pathId";
                    cmd = GetCommand(sql);
                    cmd.AddParameterWithValue("@pathId", id);
                    cmd.AddParameterWithValue("@newUrl", newUrl);
                    success = success && cmd.ExecuteNonQuery();
                }
            }
            else
            {
                success = false;
            }
            return success;
        }

        bool FileUpdateInterface.RemovePathsMarkedForDeletion()
        {
            bool success = true;
            // Rows marked without a new URL are deletions. RemovePath(id, false) removes their
            // models and the row under the mutex.
            string sql = "SELECT id FROM PathConfiguration WHERE markedForDeletion = 1 AND updateUrl IS NULL";
            DbCommandWrapper cmd = GetCommand(sql);
            DataTable dt = cmd.ExecuteDataTable();
            if (dt != null)
            {
                int id;
                foreach (DataRow row in dt.Rows)
                {
                    id = (int)row["id"];
                    success = success && RemovePath(id, false);
                }
            }
            else
            {
                success = false;
            }
            return success;
        }

        private bool AreUsersPathsInitialized(int userId)
        {
            // Reads the pathsCreated flag of a user. A missing row yields null and is treated as
            // true.
            bool areInitialized;
            string sql = "SELECT pathsCreated FROM CdbUser WHERE id = @userId";
            DbCommandWrapper cmd = GetCommand(sql);
            cmd.AddParameterWithValue("userId", userId);
            object isCreatedResult = cmd.ExecuteScalar();
            if (isCreatedResult == null)
            {
                areInitialized = true;
            }
            else
            {
                areInitialized = (bool)isCreatedResult;
            }
            return areInitialized;
        }
        [System.Runtime.InteropServices.ComVisible(false)]
        public bool InitializeUser()
        {
            // Creates the current Windows user's row if needed, then the user's default folders,
            // their path rows and the legacy folders. Setup runs when the user has no row or its
            // pathsCreated flag reads true. A user whose flag is false is left as is and the
            // method returns false.
            bool success = false;
            bool translateFolderNames = false;

            string name = Environment.UserName;
            int userId = GetUserId(name);
            bool areInitialized = false;
            if (userId > 0)
            {
                areInitialized = AreUsersPathsInitialized(userId);
            }

            if (userId <= 0 || areInitialized) // Not initialized or no paths defined
            {
                success = true; // If not initialization is made and there are paths it's been a success.


                if (userId <= 0)
                {
                    // AddUser returns the new identity, so the folder setup below runs for the new
                    // user in the same call.
                    userId = AddUser(name);
                }

                if (userId > 0)
                {
                    // All per-user folders live under "<documents>\<ProductFamily>\<version>\".
                    string Dir = this.AppMyDocumentsFolder + @"\";

                    try
                    {
                        Directory.CreateDirectory(Dir);
                    }
                    catch (Exception e)
                    {
                        helpers.LogError("Db.InitializeUser CreateDirectory" + Dir, e);
                    }

                    DataTable defaultPathsTable = this.GetDefaultPaths(false);
                    if (defaultPathsTable != null)
                    {
                        foreach (DataRow row in defaultPathsTable.Rows)
                        {
                            string defaultName = (string)row["name"];
                            string translatedName = translateFolderNames ? this.resourceManager.GetString(defaultName) : defaultName;
                            // translateFolderNames is false here, so the folders and path names
                            // use the stored default names.
                            string newDir = Dir + translatedName;
                            try
                            {
                                Directory.CreateDirectory(newDir);
                                // The path name carries the user, as "<default name> (user1)", and
                                // the path is owned by the user. If the user already has a path of
                                // that name, AddPath returns -1 and the result becomes false,
                                // which happens when setup runs again.
                                int id = AddPath(translatedName + " (" + name + ")", helpers.CanonicalizeUrl("file:///" + newDir), false, 0, defaultPathSearchFilter, userId, (DefaultPath)(int)row["id"], false);
                                if (id < 1)
                                {
                                    success = false;
                                }
                            }
                            catch (Exception e)
                            {
                                success = false;
                                helpers.LogError("Db.InitializeUser CreateDirectory" + newDir, e);
                            }
                        }
                    }
                    else
                    {
                        success = false;
                    }

                    // Legacy paths copied from before
                    string materials = "Materials";
                    AddLegacyFolder(materials, new string[] { "3ds" }, translateFolderNames, Dir);

                    string bitmaps = "Bitmaps";
                    AddLegacyFolder(bitmaps, new string[] { "*" }, translateFolderNames, Dir);

                    string python = "My Commands";
                    AddLegacyFolder(python, new string[] { "*" }, translateFolderNames, Dir);
                } 
                else 
                {
                    success = false;
                }

                // The user id may have just been created, and GetCurrentlyOpenListId does nothing
                // without a positive user id, so the cached list id is re-resolved now.
                ResetCurrentlyOpenListId();
            }

            return success;
        }

        /// <summary>
        /// Path for Materials for the current user.
        /// </summary>
        public string UserMaterialsPath
        {
            // GetAbsoluteUrl resolves "$materials" to this folder.
            get { return (AppMyDocumentsFolder + @"\Materials"); }
        }

        /// <summary>
        /// Path for Bitmaps for the current user.
        /// </summary>
        public string UserBitmapsPath
        {
            // GetAbsoluteUrl resolves "$bitmaps" to this folder.
            get { return (AppMyDocumentsFolder + @"\Bitmaps"); }
        }

        /// <summary>
        /// Path for My Commands for the current user.
        /// </summary>
        public string UserPythonPath
        {
            // GetAbsoluteUrl resolves "$mypython" to this folder.
            get { return (AppMyDocumentsFolder + @"\My Commands"); }
        }

        private void AddLegacyFolder(string folderName, string[] fileExtensions, bool translateFolderNames, string vcDocumentsDir)
        {
            // Creates the per-user folder and copies files matching the given extensions from the
            // "<folderName>" folder next to the LOCALEDIR registry directory, never overwriting
            // existing files. All failures are ignored.
            string translatedFolderName = translateFolderNames ? this.resourceManager.GetString(folderName) : folderName;
            string folder = vcDocumentsDir + translatedFolderName;
            try
            {
                Directory.CreateDirectory(folder);
            }
            catch (Exception)
            {
            }

            string registryPath = RegistryPath;
            // The source folder is the parent of the LOCALEDIR value: "C:\App\locale\" gives
            // "C:\App\locale\..\" and then "...\..\Materials". A missing value leaves "..\",
            // relative to the current directory.
            string regDir = (string)helpers.ReadRegistyValue(registryPath, "LOCALEDIR", "") + @"..\";
            if (regDir != null)
            {
                List<string> fileList = new List<string>();
                try
                {
                    foreach (string filter in fileExtensions)
                    {
                        // Each entry becomes "*.<entry>": "3ds" gives "*.3ds" and "*" gives "*.*".
                        // The source always uses the untranslated folder name.
                        string[] fileListTemp = Directory.GetFiles(regDir + folderName, "*." + filter);
                        fileList.AddRange(fileListTemp);
                    }
                }
                catch (Exception)
                {
                }
                if (fileList.Count > 0)
                {
                    foreach (string file in fileList)
                    {
                        string dest = folder + @"\" + Path.GetFileName(file);
                        try
                        {
                            if (!File.Exists(dest))
                            {
                                File.Copy(file, dest);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }


        private int AddUser(string userName)
        {
            // Returns the new identity, which GetUserId will later find and cache.
            string sql = "INSERT INTO CdbUser (username) VALUES(@name)";
            DbCommandWrapper cmd = GetCommand(sql);
            cmd.AddParameterWithValue("@name", userName);
            return cmd.ExecuteIdentity();
        }
        [System.Runtime.InteropServices.ComVisible(false)]
        public int GetUserId()
        {
            // Resolves the current Windows user's id. Any exception is logged and 0 is returned,
            // which callers treat as no user.
            int id = 0;
            try
            {
                id = GetUserId(Environment.UserName);
            }
            catch (Exception e)
            {
                helpers.LogError("Db.GetUserId()", e);
            }
            return id;
        }

        [System.Runtime.InteropServices.ComVisible(false)]
        public string GetUserName()
        {
            // Returns the current Windows user name, or null if reading it threw.
            string name = null;
            try
            {
                name = Environment.UserName;
            }
            catch (Exception e)
            {
                helpers.LogError("Db.GetUserName()", e);
            }
            return name;
        }

        private int GetUserId(string userName)
        {
            // Cached ids are returned without a query. A non-positive result is not cached, so a
            // user added later is found on the next call.
            int id;
            if (cachedUserIds.ContainsKey(userName))
            {
                id = cachedUserIds[userName];
            }
            else
            {
                string sql = "SELECT id FROM CdbUser WHERE username=@name";
                DbCommandWrapper cmd = GetCommand(sql);
                cmd.AddParameterWithValue("@name", userName);
                id = cmd.ExecuteInt();
                if (id > 0)
                {
                    cachedUserIds[userName] = id;
                }
            }
            return id;
        }
        #region VCOC only
        [System.Runtime.InteropServices.ComVisible(false)]
        public string GetPathUrlById(int pathid)
        {
            // Returns the stored URL of a path by id, including paths marked for deletion.
            string sql = "SELECT url FROM PathConfiguration WHERE id = @id";
            DbCommandWrapper cmd = GetCommand(sql);
            cmd.AddParameterWithValue("@id", pathid);
            return cmd.ExecuteString();
        }
        #endregion // for VCOC only

        #region WebSitesModelLists

        [System.Runtime.InteropServices.ComVisible(false)]
        public DbDataReader GetWebSites()
        {
            // Returns an open reader sorted by name, and the caller must close it.
            // SynchronizeRegistryWebPages and CloneDatabaseSettings both read from it.
            string sql = "SELECT * FROM WebSite ORDER BY name";
            DbCommandWrapper cmd = GetCommand(sql);
            return cmd.ExecuteReader();
        }

        [System.Runtime.InteropServices.ComVisible(false)]
        public bool AddWebSite(string name, string url)
        {
            // Sites added through this overload are user sites, which registry synchronization
            // never removes.
            return AddWebSite(name, url, false);
        }

        internal bool AddWebSite(string name, string url, bool fromRegistry)
        {
            // No duplicate check is made here. Registry synchronization avoids duplicates by
            // comparing names before adding.
            string sql = "INSERT INTO WebSite (name, url, fromRegistry) VALUES(@name, @url, @fromRegistry)";
            DbCommandWrapper cmd = GetCommand(sql);
            cmd.AddParameterWithValue("@name", name);
            cmd.AddParameterWithValue("@url", url);
            cmd.AddParameterWithValue("@fromRegistry", fromRegistry);
            return cmd.ExecuteNonQuery();
        }

        [System.Runtime.InteropServices.ComVisible(false)]
        public bool RemoveWebSite(int id)
        {
            // Deletes by id whether or not the site came from the registry.
            string sql = "DELETE FROM WebSite WHERE id = @id";
            DbCommandWrapper cmd = GetCommand(sql);
            cmd.AddParameterWithValue("@id", id);
            return cmd.ExecuteNonQuery();
        }

        [System.Runtime.InteropServices.ComVisible(false)]
        public DbDataReader GetModelListModels(int listId, DefaultModelList defaultListId, string sourcePath)
        {
            // Returns id and url of the models in a list, limited to paths owned by the current
            // user or shared. Values are inlined with string.Format, so GetUserId's integer and
            // the escaped URL are the only inserted texts.
            string sql;

            // The recent lists cover the last seven days counted from midnight today.
            string waybackSqldate = helpers.GetSqlDateString(DateTime.Today.AddDays(-7));
            switch (defaultListId)
            {
                case DefaultModelList.RecentlyAdded:
                    // {0} is the date string and {1} the current user id. With user id 0 the owner
                    // test matches no row, so only shared paths count.
                    sql = "SELECT m.id, m.url FROM Model m INNER JOIN PathConfiguration pc ON m.pathid = pc.id AND (pc.userid = {1} OR pc.userid IS NULL) WHERE m.created > '{0}' \r\n";
                    sql = string.Format(sql, waybackSqldate, GetUserId().ToString());
                    break;
                case DefaultModelList.RecentlyChanged:
                    sql = "SELECT m.id, m.url FROM Model m INNER JOIN PathConfiguration pc ON m.pathid = pc.id AND (pc.userid = {1} OR pc.userid IS NULL) WHERE m.modified > '{0}' \r\n";
                    sql = string.Format(sql, waybackSqldate, GetUserId().ToString());
                    break;
                case DefaultModelList.RecentlyAccessed:
                    sql = "SELECT m.id, m.url FROM Model m INNER JOIN PathConfiguration pc ON m.pathid = pc.id AND (pc.userid = {1} OR pc.userid IS NULL) WHERE m.accessed > '{0}' \r\n";
                    sql = string.Format(sql, waybackSqldate, GetUserId().ToString());
                    break;
                case DefaultModelList.ConflictingModels:
                    // Combines models with a dependency that has no matching model and, for vcids
                    // with duplicated vcid and revision pairs, models that are not the newest
                    // revision. {0} to {3} are ModelDb version filters and {4} the user id.
                    sql = @"
                SELECT m.id, m.url FROM Model m 
                INNER JOIN PathConfiguration pc ON m.pathid = pc.id AND (pc.userid = {4} OR pc.userid IS NULL)
                INNER JOIN Model_Model mm ON m.id = mm.modelId AND {0} 
                LEFT JOIN Model m2 ON m2.vcid = mm.requiredModelVcid AND {2} 
                WHERE {1} AND m2.id IS NULL
                GROUP BY m.id, m.url
                UNION
                SELECT m4.id, m4.url from model m4 
                INNER JOIN PathConfiguration pc ON m4.pathid = pc.id AND (pc.userid = {4} OR pc.userid IS NULL)
                WHERE {3} AND vcid in(
                  SELECT m.vcid  FROM Model m
                  WHERE m.vcid IS NOT NULL
                  GROUP BY m.vcid, m.revision
                  HAVING count(*) > 1) 
                and m4.revision not in (SELECT max(revision) from model m77 where m77.vcid = m4.vcid)
                ";
                    sql = String.Format(sql, modelDb.GetVersionSqlExact("mm"), modelDb.GetVersionSql("m"), modelDb.GetVersionSql("m2"), modelDb.GetVersionSql("m4"), GetUserId().ToString());
                    break;
                default:
                    if (sourcePath != null)
                    {
                        // A list with a source folder selects by URL prefix, with quotes doubled.
                        // Otherwise the membership table joins in the list id, which is an
                        // integer.
                        sql = string.Format("SELECT m.id, m.url FROM Model m INNER JOIN PathConfiguration pc ON m.pathid = pc.id AND (pc.userid = {1} OR pc.userid IS NULL) WHERE m.url like '{0}%' \r\n", helpers.CanonicalizeUrl(helpers.PathToUrl(sourcePath)).Replace("'", "''"), GetUserId().ToString());
                    }
                    else
                    {
                        sql = string.Format("SELECT m.id, m.url FROM Model m  INNER JOIN PathConfiguration pc ON m.pathid = pc.id AND (pc.userid = {1} OR pc.userid IS NULL) INNER JOIN ModelList_Model mlm ON m.id = mlm.modelId and mlm.listid = {0} ", listId.ToString(), GetUserId().ToString());
                    }
                    break;
            }
            DbCommandWrapper cmd = GetCommand(sql);
            return cmd.ExecuteReader();
        }

        [System.Runtime.InteropServices.ComVisible(false)]
        public int AddNewModelList(string name, int userId)
        {
            // A user-created list, with no source folder and not from the registry.
            return AddNewModelList(name, userId, false, null);
        }
        [System.Runtime.InteropServices.ComVisible(false)]
        public int AddNewModelList(string name, int userId, bool fromRegistry, string sourcePath)
        {
            // Returns the new list id. A non-positive userId stores a NULL owner, which
            // GetModelLists shows to every user.
            string sql = "INSERT INTO ModelList (name, ownerId, fromRegistry, sourcePath) VALUES(@name, @ownerId, @fromRegistry, @sourcePath)";

            DbCommandWrapper cmd = GetCommand(sql);
            cmd.AddParameterWithValue("@name", name);
            if (userId > 0)
            {
                cmd.AddParameterWithValue("@ownerId", userId);
            }
            else
            {
                cmd.AddParameterWithValue("@ownerId", DBNull.Value);
            }
            cmd.AddParameterWithValue("@fromRegistry", fromRegistry);
            if (sourcePath != null)
            {
                cmd.AddParameterWithValue("@sourcePath", sourcePath);
            }
            else
            {
                cmd.AddParameterWithValue("@sourcePath", DBNull.Value);
            }

            return cmd.ExecuteIdentity();
        }
        [System.Runtime.InteropServices.ComVisible(false)]
        public bool ModelHasProblems(int modelId)
        {
            // Delegates to ModelDb, which decides what counts as a problem.
            return modelDb.HasProblems(modelId);
        }

        [System.Runtime.InteropServices.ComVisible(false)]
        public string GetModelUrl(int id)
        {
            return modelDb.GetModelUrl(id);
        }

        [System.Runtime.InteropServices.ComVisible(false)]
        public DataTable GetModelRevisions(int modelId)
        {
            return modelDb.GetRevisions(modelId);
        }

        [System.Runtime.InteropServices.ComVisible(false)]
        public DataTable GetModelDependencies(int modelId)
        {
            return modelDb.GetDependencies(modelId);
        }


        [System.Runtime.InteropServices.ComVisible(false)]
        public DbDataReader GetModelLists(int userId)
        {
            // Lists of this user plus shared ones, or every list when userId is 0.
            return GetModelLists(userId, false);
        }

        [System.Runtime.InteropServices.ComVisible(false)]
        public DbDataReader GetModelLists(int userId, bool onlyFromRegistry)
        {
            // The first flag decides whether each condition starts with WHERE or AND: (5, true)
            // gives " WHERE (ownerId = 5 or ownerid IS NULL) AND (fromRegistry = 1) ORDER BY
            // name". The caller must close the returned reader.
            string sql = "SELECT id, name, defaultListId, autogenerated, ownerId, fromRegistry, sourcePath FROM modellist";
            bool first = true;
            if (userId > 0)
            {
                if (first) 
                { 
                    sql += " WHERE"; 
                    first = false; 
                }
                else 
                { 
                    sql += " AND"; 
                }
                sql += " (ownerId = " + userId.ToString() +" or ownerid IS NULL)";
            }
            if (onlyFromRegistry)
            {
                if (first) { sql += " WHERE"; first = false; }
                else { sql += " AND"; }
                sql += " (fromRegistry = 1)";
            }
            sql += " ORDER BY name";

            DbCommandWrapper cmd = GetCommand(sql);
            return cmd.ExecuteReader();
        }

        [System.Runtime.InteropServices.ComVisible(false)]
        public bool RemoveModelFromModelList(int listId, int modelId)
        {
            // Removes one membership row. The list and the model stay.
            string sql = "DELETE FROM ModelList_Model WHERE listId = @listId and modelId = @modelId";
            DbCommandWrapper cmd = GetCommand(sql);
            cmd.AddParameterWithValue("@listId", listId);
            cmd.AddParameterWithValue("@modelId", modelId);
            return cmd.ExecuteNonQuery();
        }

        [System.Runtime.InteropServices.ComVisible(false)]
        public bool AddModelToModelList(int listId, int modelId)
        {
            bool success;
            // A model already in the list counts as success, so adding twice keeps exactly one
            // membership row.
            string sql = "SELECT listId FROM ModelList_Model WHERE listId = @listId and modelId = @modelId";
            DbCommandWrapper cmd = GetCommand(sql);
            cmd.AddParameterWithValue("@listId", listId);
            cmd.AddParameterWithValue("@modelId", modelId);

            int isAdded = cmd.ExecuteInt();
            if (isAdded > 0)
            {
                success = true;  // no point in failing if a model is already in a list
            }
            else
            {

                sql = "INSERT INTO ModelList_Model (listId, modelId) VALUES(@listId, @modelId)";
                cmd = GetCommand(sql);
                cmd.AddParameterWithValue("@listId", listId);
                cmd.AddParameterWithValue("@modelId", modelId);
                success = cmd.ExecuteNonQuery();
            }
            return success;
        }

        [System.Runtime.InteropServices.ComVisible(false)]
        public bool RemoveModelList(int listId)
        {
            bool success;
            // Membership rows go first. If deleting them fails, the list row is kept.
            string sql = "DELETE FROM ModelList_Model where listId = @listId";
            DbCommandWrapper cmd = GetCommand(sql);
            cmd.AddParameterWithValue("@listId", listId);
            success = cmd.ExecuteNonQuery();

            if (success)
            {
                sql = "DELETE FROM ModelList where id = @listId";
                cmd = GetCommand(sql);
                cmd.AddParameterWithValue("@listId", listId);
                success = cmd.ExecuteNonQuery();
            }
            return success;
        }

        [System.Runtime.InteropServices.ComVisible(false)]
        public bool RenameModelList(int listId, string name)
        {
            // True only when exactly one list was renamed, so an unknown id gives false.
            string sql = "UPDATE ModelList SET name = @name WHERE id = @id";
            DbCommandWrapper cmd = GetCommand(sql);
            cmd.AddParameterWithValue("@name", name);
            cmd.AddParameterWithValue("@id", listId);
            return cmd.ExecuteNonQueryRetNumOfRowsAffacted() == 1;
        }

        #endregion // WebSitesModelLists

        [System.Runtime.InteropServices.ComVisible(false)]
        public bool AddComponentToCurrentlyOpenLayout(string vcid)
        {
            // Replaces any entries for models with this vcid in the process's currently-open list
            // with the single model that GetModelIdByVcid picks, so one vcid appears once even
            // when several revisions exist.
            string sql;
            bool success = false;
            int listId = GetCurrentlyOpenListId();
            if (listId > 0)
            {
                // Find all previous instances of the model and remove them from the settings
                // (will only be model at most)
                sql = "SELECT m.id FROM Model m INNER JOIN ModelList_Model mlm on mlm.listid = @listid and mlm.modelid = m.id WHERE m.vcid = @vcid";
                DbCommandWrapper cmd = GetCommand(sql);
                cmd.AddParameterWithValue("@vcid", vcid);
                cmd.AddParameterWithValue("@listId", listId);
                StringBuilder modelIds = new StringBuilder();
                IDataReader dr = cmd.ExecuteReader();
                {
                    bool first = true;
                    while (dr.Read())
                    {
                        if (first)
                        {
                            first = false;
                        }
                        else
                        {
                            modelIds.Append(",");
                        }
                        // Ids come from the database as integers, so joining them into the IN list
                        // inserts digits and commas only.
                        modelIds.Append(dr["id"].ToString());
                    }
                    dr.Close();
                }

                if (modelIds.Length > 0)
                {
                    sql = "DELETE FROM ModelList_Model WHERE listId = @listId and modelId in (" + modelIds.ToString() + ")";
                    cmd = GetCommand(sql);
                    cmd.AddParameterWithValue("@listId", listId);
                    cmd.ExecuteNonQuery();
                }
                
                int modelId = GetModelIdByVcid(vcid);
                if (modelId > 0)
                {
                    // At most two insert attempts. After a failure the error is logged and
                    // ResetCurrentlyOpenListId refreshes the cached id before the same insert is
                    // tried once more.
                    for (int i = 0; i < 2; i++)
                    {
                        sql = "INSERT INTO ModelList_Model (listId, modelId) VALUES(@listId, @modelId)";
                        cmd = GetCommand(sql);
                        cmd.AddParameterWithValue("@listId", listId);
                        cmd.AddParameterWithValue("@modelId", modelId);
                        success = cmd.ExecuteNonQuery();
                        if (success)
                        {
                            break;
                        }
                        helpers.LogError("AddComponentToCurrentlyOpenLayout INSERT INTO ModelList_Model (listId, modelId) VALUES(" + listId.ToString() + "," + modelId.ToString() + ") failed.");
                        ResetCurrentlyOpenListId();
                    }
                }
                else
                {
                    success = false;
                }
            }
            else
            {
                // No list id could be resolved, typically because the current user has no CdbUser
                // row yet.
                helpers.LogError("currentlyOpenListId <= 0");
                success = false;
            }
            return success;
        }

        [System.Runtime.InteropServices.ComVisible(false)]
        public bool RemoveComponentFromCurrentlyOpenLayout(string vcid)
        {
            bool success = false;

            // Deletes the membership row of the model GetModelIdByVcid returns. An unknown vcid
            // deletes nothing.
            int listId = GetCurrentlyOpenListId();
            if (listId > 0)
            {
                string sql = "DELETE FROM ModelList_Model WHERE listId=@listId and modelId=@modelId";
                DbCommandWrapper cmd = GetCommand(sql);
                cmd.AddParameterWithValue("@listId", listId);
                cmd.AddParameterWithValue("@modelId", modelDb.GetModelIdByVcid(vcid));
                success = cmd.ExecuteNonQuery();
            }

            return success;
        }

        [System.Runtime.InteropServices.ComVisible(false)]
        public bool ReplaceCurrentlyOpenComponents(string[] vcids)
        {
            // Clears the currently-open list and refills it with every model whose vcid is in the
            // array. Several revisions of one vcid are all added.
            bool success = true;

            string sql;
            DbCommandWrapper cmd;

            int listId = GetCurrentlyOpenListId();
            if (listId > 0)
            {
                sql = "DELETE FROM ModelList_Model WHERE listId=" + listId;
                cmd = GetCommand(sql);
                success = cmd.ExecuteNonQuery();
            }
            else
            {
                success = false;
            }
            if (success)
            {
                if (vcids.Length > 0)
                {
                    StringBuilder sb = new StringBuilder();
                    bool first = true;
                    for (int i = 0; i < vcids.Length; i++)
                    {
                        if (first)
                        {
                            first = false;
                        }
                        else
                        {
                            sb.Append(",");
                        }
                        // One parameter per vcid: three vcids give "@vcid0,@vcid1,@vcid2", keeping
                        // the values out of the SQL text.
                        sb.Append("@vcid" + i.ToString(CultureInfo.InvariantCulture));
                    }
                    sql = "INSERT INTO ModelList_Model (listId, modelId) SELECT " + listId + ", id FROM Model WHERE vcid in (" + sb.ToString() + ")";
                    cmd = GetCommand(sql);
                    for (int i = 0; i < vcids.Length; i++)
                    {
                        cmd.AddParameterWithValue("@vcid" + i.ToString(CultureInfo.InvariantCulture), vcids[i]);
                    }
                    success = cmd.ExecuteNonQuery();
                }
                else
                    success = false;
            }
            return success;
        }

        private bool CleanCurrentlyOpenListsOfDeadProcesses()
        {
            bool success;
            // Examines every currently-open list and removes those whose owning process no longer
            // exists. A list without a parsable process id is kept.
            string sql = "SELECT id, name FROM ModelList WHERE defaultListId = @defaultListId";
            DbCommandWrapper cmd = GetCommand(sql);
            cmd.AddParameterWithValue("@defaultListId", (int)DefaultModelList.CurrentlyOpen);
            DataTable dt = cmd.ExecuteDataTable();
            if (dt != null)
            {
                success = true;
                int id;
                string name;
                int processId;
                foreach (DataRow row in dt.Rows)
                {
                    id = (int)row["id"];
                    name = (string)row["name"];
                    processId = -1;
                    if (name.Contains("_"))
                    {
                        try
                        {
                            // "Currently Open_4312" splits at "_" into two parts, and the second
                            // parses to 4312. A non-numeric suffix leaves -1 and the list is kept.
                            processId = int.Parse(name.Split("_".ToCharArray())[1]);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    if (processId > 0)
                    {
                        Process p = null;
                        try
                        {
                            // GetProcessById throws ArgumentException when no process has that id,
                            // which leaves p null and removes the list. If another process has
                            // taken the id, the list is kept.
                            p = Process.GetProcessById(processId);
                        }
                        catch (ArgumentException)
                        {
                        }
                        if (p == null)
                        {
                            RemoveModelList(id);
                        }
                    }
                }
            }
            else
            {
                success = false;
            }
            return success;
        }

        private bool DeleteCurrentlyOpenModelList()
        {
            // Resolving the id first may create the list, which is then removed again, so after
            // this no currently-open list exists for this process.
            int listId = GetCurrentlyOpenListId();
            return RemoveModelList(listId);
        }

        private int ResetCurrentlyOpenListId()
        {
            // Clearing the cache forces GetCurrentlyOpenListId to look the list up, or create it,
            // again.
            currentlyOpenListId = -1;
            return GetCurrentlyOpenListId();
        }

        private int GetCurrentlyOpenListId()
        {
            // Without a positive user id the cached value, initially -1, is returned unchanged.
            // Otherwise the lookup runs only when no id is cached yet.
            int userId = GetUserId();
            if (userId > 0 && currentlyOpenListId <= 0)
            {
                string sql = "SELECT id FROM ModelList WHERE defaultListId=@defaultListId and name=@name and ownerId=@ownerId";
                DbCommandWrapper cmd = GetCommand(sql);
                cmd.AddParameterWithValue("@defaultListId", (int)DefaultModelList.CurrentlyOpen);
                cmd.AddParameterWithValue("@name", currentlyOpenListName);
                cmd.AddParameterWithValue("@ownerId", userId);

                currentlyOpenListId = cmd.ExecuteInt();

                if (currentlyOpenListId < 0)
                {
                    sql = "INSERT INTO ModelList (name, autogenerated, ownerId, defaultListId) VALUES(@name, @autogenerated, @ownerid, @defaultListId)";
                    cmd = GetCommand(sql);
                    cmd.AddParameterWithValue("@name", currentlyOpenListName);
                    cmd.AddParameterWithValue("@autogenerated", 1);
                    cmd.AddParameterWithValue("@ownerid", userId);
                    cmd.AddParameterWithValue("@defaultListId", (int)DefaultModelList.CurrentlyOpen);

                    currentlyOpenListId = cmd.ExecuteIdentity();
                }
            }
            return currentlyOpenListId;
        }

        [System.Runtime.InteropServices.ComVisible(false)]
        public int GetAttributeId(string attributeName)
        {
            // Resolves without creating and without any type, so dbName is filled but discarded.
            string dbName = "";
            return GetAttributeId(attributeName, false, null, CategoryId.FirstInvalidCategoryId, ref dbName);
        }

        [System.Runtime.InteropServices.ComVisible(false)]
        public DbDataReader GetAttributesReader(bool onlyBrowsable, string typeName, CategoryId categoryId,
            bool onlyUnhidden, bool detailsOrder, bool onlyUserAttributes, bool onlyDetailsShown)
        {
            // Builds "SELECT a.* WHERE a.id IN (subquery)", where the subquery adds the type join
            // and filters. A null typeName skips the join. An empty typeName keeps only generic
            // ('') type rows. A non-empty one keeps that type or generic ones. The category filter
            // applies only together with the type join.
            string sql =
                "SELECT a.* FROM Attribute a " +
                "WHERE a.id IN (SELECT a.id FROM Attribute a ";
            if (typeName != null)
            {
                if (typeName.Length > 0)
                {
                    sql += "INNER JOIN Attribute_Type at ON a.id = at.attributeId and (at.type = @typeName or at.type='') ";
                }
                else
                {
                    sql += "INNER JOIN Attribute_Type at ON a.id = at.attributeId and at.type = @typeName ";
                }
                if (categoryId != CategoryId.FirstInvalidCategoryId)
                {
                    sql += "and categoryId = " + (int)categoryId + " ";
                }
            }

            if (onlyBrowsable || onlyUnhidden || onlyUserAttributes || onlyDetailsShown)
            {
                sql += "WHERE ";
            }

            // The first selected filter follows the WHERE directly and later ones get "and ":
            // onlyBrowsable plus onlyUnhidden gives "WHERE a.browsable = 1 and a.hidden = 0".
            bool first = true;

            if (onlyBrowsable)
            {
                if (first)
                    first = false;
                else
                    sql += "and ";
                sql += "a.browsable = 1 ";
            }

            if (onlyUnhidden)
            {
                if (first)
                    first = false;
                else
                    sql += "and ";
                sql += "a.hidden = 0 ";
            }

            if (onlyUserAttributes)
            {
                if (first)
                    first = false;
                else
                    sql += "and ";
                sql += "a.userattribute = 1 ";
            }
            if (onlyDetailsShown)
            {
                if (first)
                    first = false;
                else
                    sql += "and ";
                sql += "a.showInDetails = 1 ";
            }
            // Maybe not exclude preference attributes. They are sometimes considered part of the model config...

            if (detailsOrder)
            {
                // Sorting by the negated value in descending order gives ascending detailsOrder:
                // 1, 2, 3 become -1, -2, -3, which descending keeps as 1, 2, 3. Ties are sorted by
                // name.
                sql += ") ORDER BY -a.detailsOrder desc, a.name";
            }
            else
            {
                sql += ") ORDER BY a.name";
            }
            DbCommandWrapper cmd = GetCommand(sql);
            // The parameter is added only when a type join put the placeholder into the SQL.
            if (sql.Contains("@typeName"))
            {
                cmd.AddParameterWithValue("@typeName", typeName);
            }

            return cmd.ExecuteReader();
        }

        [System.Runtime.InteropServices.ComVisible(false)]
        public DbDataReader GetAttributeValues(int attributeId, string type, CategoryId categoryId)
        {
            // First get the name of the attribute from id
            string sql = "SELECT name FROM Attribute WHERE id = @attributeId";
            // Lists the distinct non-empty values stored in an attribute's Model column,
            // optionally for one type and one category. It returns null when the attribute id is
            // unknown.
            DbCommandWrapper cmd = GetCommand(sql);
            cmd.AddParameterWithValue("@attributeId", attributeId);
            string attributeName = cmd.ExecuteString();
            if (attributeName == null)
            {
                return null;
            }

            // Length(@attributeName) > 0 - tempering with the database may result in a table that has null values in fields that should not have it. This restriction
            // effectively hides that rogue code from end users.
            sql = String.Format("SELECT DISTINCT m.[{0}] as name FROM Model m WHERE len(m.[{0}])>0", attributeName.Replace("]", "]]"));

            if (type != null && type.Length > 0)
            {
                sql += " AND m.type = @type ";
            }
            // Category filtering needs a positive id that is not the "any category" marker
            // FirstInvalidCategoryId.
            if ((int)categoryId > 0 && categoryId != CategoryId.FirstInvalidCategoryId)
            {
                sql += " AND m.categoryId = @categoryId ";
            }
            sql += " ORDER BY [" + attributeName.Replace("]", "]]") + "]";
            cmd = GetCommand(sql);
            if (type != null)
            {
                cmd.AddParameterWithValue("@type", type);
            }
            if ((int)categoryId > 0)
            {
                cmd.AddParameterWithValue("@categoryId", (int)categoryId);
            }

            return cmd.ExecuteReader();
        }

        public DbDataReader GetAttributeValuesWithContent(int attributeId, CategoryId categoryId, int userid)
        {
            string sql;
            // First get the name of the attribute from id
            string attributeName = GetAttributeName(attributeId);
            if (attributeName == null)
            {
                return null;
            }
            sql = string.Format("SELECT DISTINCT m.[{0}] AS name FROM Model m INNER JOIN PathConfiguration pc ON pc.id = m.pathid WHERE m.[{0}] IS NOT NULL AND categoryId = @categoryId", attributeName.Replace("]", "]]"));
            if (userid > 0)
            {
                sql += " AND (pc.userid=" + userid + " OR pc.userid IS NULL)";
            }
            sql += " ORDER BY m.[" + attributeName.Replace("]", "]]") + "]";
            DbCommandWrapper cmd = GetCommand(sql);
            cmd.AddParameterWithValue("@categoryId", (int)categoryId);
            return cmd.ExecuteReader();
        }

        /// <summary>
        /// Returns all non-empty values for attributeId for models where attribute1 equals value1.
        /// </summary>
        [System.Runtime.InteropServices.ComVisible(false)]
        public DbDataReader GetAttributeValuesWithContent(int attributeId1, int attributeId2, string value1, CategoryId categoryId, int userid)
        {
            // Lists the distinct values of the second attribute among models whose first attribute
            // equals value1, in one category. A positive userid limits the result to that user's
            // and shared paths.
            string sql;
            DbCommandWrapper cmd;

            string attributeName1 = GetAttributeName(attributeId1);
            string attributeName2 = GetAttributeName(attributeId2);
            sql = string.Format("SELECT DISTINCT m.[{1}] as name FROM Model m INNER JOIN PathConfiguration pc ON pc.id = m.pathid WHERE m.[{1}] IS NOT NULL AND m.[{0}]=@value AND m.categoryId = @categoryId", attributeName1 == null ? null : attributeName1.Replace("]", "]]"), attributeName2 == null ? null : attributeName2.Replace("]", "]]"));
            if (userid > 0)
            {
                sql += " AND (pc.userid=" + userid + " OR pc.userid IS NULL)";
            }
            sql += " ORDER BY m.[" + (attributeName2 == null ? null : attributeName2.Replace("]", "]]")) + "]";
            cmd = GetCommand(sql);
            cmd.AddParameterWithValue("@value", value1);
            cmd.AddParameterWithValue("@categoryId", (int)categoryId);
            return cmd.ExecuteReader();
        }

        [System.Runtime.InteropServices.ComVisible(false)]
        public DbDataReader GetModelsReader(string searchStr, bool includeComponents, bool includeLayouts,
            bool includeOtherFiles, bool includeComponentPackages, int[] attributeIds, string[] values, int modelListId,
            string urlStart, int pathId, int userid, bool includeLocal, bool includeRemote)
        {
            // Passed straight to ModelDb, which builds the search query.
            return this.modelDb.GetModelsReader(searchStr, includeComponents, includeLayouts, includeOtherFiles, includeComponentPackages, attributeIds, values, modelListId, urlStart, pathId, userid, includeLocal, includeRemote);
        }

        [System.Runtime.InteropServices.ComVisible(false)]
        public DataTable GetModelsDataTable(string searchStr, bool includeComponents, bool includeLayouts,
            bool includeOtherFiles, bool includeComponentPackages, int[] attributeIds, string[] values, int modelListId,
            string urlStart, int pathId, int userid, bool includeLocal, bool includeRemote)
        {
            // Same search as GetModelsReader, returned as a filled table.
            return this.modelDb.GetModelsDataTable(searchStr, includeComponents, includeLayouts, includeOtherFiles, includeComponentPackages, attributeIds, values, modelListId, urlStart, pathId, userid, includeLocal, includeRemote);
        }

        [System.Runtime.InteropServices.ComVisible(false)]
        public byte[] GetImage(int modelId)
        {
            // Returns the model's image bytes as ModelDb stores them.
            return modelDb.GetImage(modelId);
        }

        /// <summary>
        /// Maintaince function exports everything from a table in the database database
        /// Never use this for "normal" user queries as this is not safe and could be exploited by miscrosoft word document :-/
        /// </summary>
        /// <param name="table"></param>
        /// <returns></returns>
        [System.Runtime.InteropServices.ComVisible(false)]
        public DataTable ExportTable(string table)
        {
            // Names containing a space, semicolon or apostrophe are rejected. Any other text is
            // appended verbatim after "SELECT * FROM".
            if (table.Contains(" ") || table.Contains(";") || table.Contains("'"))
            {
                throw new ArgumentException("Illegal characters in table name.");
            }
            string sql = "SELECT * FROM " + table;
            DbCommandWrapper cmd = GetCommand(sql);
            return cmd.ExecuteDataTable();
        }

        [System.Runtime.InteropServices.ComVisible(false)]
        public int GetModelIdByVcid(string vcid)
        {
            // ModelDb decides which row wins when several revisions share the vcid.
            return modelDb.GetModelIdByVcid(vcid);
        }

        [System.Runtime.InteropServices.ComVisible(false)]
        public int GetModelIdByUrl(string url)
        {
            return modelDb.GetModelIdByUrl(url);
        }

        [System.Runtime.InteropServices.ComVisible(false)]
        public DataTable GetMissingDependencies(int modelId)
        {
            return modelDb.GetMissingDependencies(modelId);
        }

        [System.Runtime.InteropServices.ComVisible(false)]
        public DataTable GetModel(int modelId)
        {
            return modelDb.GetModel(modelId);
        }

        #region WatcherFunctions


        [System.Runtime.InteropServices.ComVisible(false)]
        public bool AddWatcherClient(string channelUrl)
        {
            // The client delivers the channel URL since it fetches the rand itself during initialization
            string sql = "INSERT INTO WatcherRemotingObject (url, server) VALUES(@channel, 0)";
            DbCommandWrapper cmd = GetCommand(sql);
            cmd.AddParameterWithValue("@channel", channelUrl);

            return cmd.ExecuteNonQuery();
        }

        string[] ResolutionInterface.ListLocalPathNames()
        {
            List<string> names = new List<string>();
            // Local paths only, for the current user, with default names translated, in name
            // order.
            DataTable dt = ListPaths(false, false, true);
            foreach (DataRow row in dt.Rows)
            {
                names.Add((string)row["name"]);
            }
            return names.ToArray();
        }

        string[] ResolutionInterface.ListRemotePathNames()
        {
            List<string> names = new List<string>();
            // Remote paths only, with default names translated.
            DataTable dt = ListPaths(false, true, true);
            foreach (DataRow row in dt.Rows)
            {
                names.Add((string)row["name"]);
            }
            return names.ToArray();
        }

        string ResolutionInterface.GetAbsoluteUrl(string pathName, string relativePath)
        {
            // Resolves a path name plus relative path into an absolute URL, returning "" when the
            // name is unknown. Backslashes in the relative part become "/" before it is joined.
            string output = null;
            string sql;
            DbCommandWrapper cmd;

            string url = null;
            int userId = GetUserId();

            relativePath = relativePath.Replace("\\", "/");

            if (pathName.StartsWith("$"))
            {
                // Three reserved names, compared case-insensitively, map to the user's documents
                // subfolders: "$Bitmaps" with "a\b.png" gives the URL of "<Bitmaps>\a/b.png".
                if (pathName.ToLower().Equals("$bitmaps"))
                {
                    return helpers.PathToUrl(UserBitmapsPath + @"\" + relativePath);
                }
                else if (pathName.ToLower().Equals("$materials"))
                {
                    return helpers.PathToUrl(UserMaterialsPath + @"\" + relativePath);
                }
                else if (pathName.ToLower().Equals("$mypython"))
                {
                    return helpers.PathToUrl(UserPythonPath + @"\" + relativePath);
                }

                sql =
                    "SELECT pc.url FROM PathConfiguration pc " +
                    "INNER JOIN DefaultPath dp ON pc.defaultPathId = dp.id " +
                    "WHERE (pc.userid = @userid or pc.userid IS NULL) and dp.name = @dpname";
                cmd = GetCommand(sql);
                cmd.AddParameterWithValue("@userid", userId);
                // Any other "$" name is matched against the untranslated DefaultPath names: "$X"
                // looks for a default path named "X" visible to the user.
                cmd.AddParameterWithValue("@dpname", pathName.Substring(1));
                url = cmd.ExecuteString();
            }
            else
            {
                // Find matching path name
                sql =
                    "SELECT pc.url FROM PathConfiguration pc " +
                    "WHERE pc.name = @name and pc.defaultPathId IS NULL and (pc.userid = @userid or pc.userid IS NULL)";
                cmd = GetCommand(sql);
                cmd.AddParameterWithValue("@name", pathName);
                cmd.AddParameterWithValue("@userid", userId);

                url = cmd.ExecuteString();

                // Try to find the path among default paths
                if (url == null)
                {
                    sql =
                        "SELECT dp.name as name, pc.url as url FROM PathConfiguration pc " +
                        "INNER JOIN DefaultPath dp ON pc.defaultPathId = dp.id " +
                        "WHERE defaultPathId IS NOT NULL and (pc.userid = @userid or pc.userid IS NULL)";
                    cmd = GetCommand(sql);
                    cmd.AddParameterWithValue("@userid", userId);
                    DbDataReader dr = cmd.ExecuteReader();

                    if (dr != null)
                    {
                        while (dr.Read())
                        {
                            string name = (string)dr["name"];
                            // Otherwise the name is compared with each default path's translated
                            // name, as shown to the user, and the first match wins.
                            if (pathName.Equals(this.resourceManager.GetString(name)))
                            {
                                url = (string)dr["url"];
                                break;
                            }
                        }
                        dr.Close();
                    }
                }
            }

            if (url != null)
            {
                // Exactly one "/" joins the parts: ".../Shared" with "robots/arm.vcm" and
                // ".../Shared/" with the same part both give ".../Shared/robots/arm.vcm".
                if (url.EndsWith("/"))
                {
                    output = url + relativePath;
                }
                else
                {
                    output = url + "/" + relativePath;
                }
                output = helpers.CanonicalizeUrl(output);

            }

            return helpers.DefaultString(output, "");
        }

        string[] ResolutionInterface.GetRelativeUrl(string absoluteUrl)
        {
            // Splits a URL or a "vcid:" reference into a path display name and a path relative to
            // it, returned as two strings that are "" when unknown.
            string output = helpers.CanonicalizeUrl(absoluteUrl);
            int modelId;
            string sql;
            DbCommandWrapper cmd;

            if (output.StartsWith("vcid:"))
            {
                // "vcid:" is five characters long. When no model has that vcid, the reference is
                // replaced by the URL GetUrl resolves.
                string vcid = output.Substring(5);
                modelId = GetModelIdByVcid(vcid);
                if (modelId < 1)
                    output = ((ResolutionInterface)this).GetUrl(vcid);
            }
            else
            {
                modelId = GetModelIdByUrl(output);
            }

            String name = null;
            String path = output;

            if (modelId > 0)
            {
                sql =
                    "SELECT pc.name, pc.url as purl, pc.defaultPathId, pc.remote, dp.name as defaultPathName, m.url as murl " +
                    "FROM Model m INNER JOIN Pathconfiguration pc ON pc.id = m.pathid " +
                    "LEFT JOIN DefaultPath dp ON dp.id = pc.defaultPathId " +
                    "WHERE m.id = @modelid AND (pc.userId IS NULL OR pc.userId = @userId)";
                cmd = GetCommand(sql);
                cmd.AddParameterWithValue("@userId",GetUserId());
                cmd.AddParameterWithValue("@modelId", modelId);
                DbDataReader dr = cmd.ExecuteReader();
                if (dr != null)
                {
                    if (dr.Read())
                    {
                        output = (string)dr["murl"];
                        string pathUrl = (string)dr["purl"];
                        // One trailing slash is dropped so the relative part starts right after
                        // "<path url>/".
                        if (pathUrl.EndsWith("/"))
                        {
                            pathUrl = pathUrl.Substring(0, pathUrl.Length - 1);
                        }
                        if (dr["defaultPathName"] == DBNull.Value)
                        {
                            name = (string)dr["name"];
                        }
                        else
                        {
                            name = this.resourceManager.GetString((string)dr["defaultPathName"]);
                        }

                        if (!(bool)dr["remote"])
                        {
                            if (output.Length > pathUrl.Length + 1)
                            {
                                path = output.Substring(pathUrl.Length + 1);
                                // For the shared models path the relative part is cut down to the
                                // file name: ".../Shared Models/robots/arm.vcm" gives
                                // "robots/arm.vcm" and then "arm.vcm". The test compares the
                                // translated name.
                                if (name == "Shared Models") // Remove the directory from path
                                {
                                    bool checkIt = true;
                                    while (checkIt)
                                    {
                                        int pos = path.IndexOf('/');
                                        if (pos > -1)
                                        {
                                            path = path.Remove(0, pos + 1);
                                        }
                                        else
                                        {
                                            checkIt = false;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // A URL no longer than the path's own URL, or any model on a
                                // remote path, yields no name and the full URL as the path.
                                path = output;
                                name = null;
                            }
                        }
                        else
                        {
                            path = output;
                            name = null;
                        }
                    }
                    dr.Close();
                }
            }
            else
            {
                // Without a known model, the first local path whose URL is a prefix of the URL
                // gives the name, and the rest after the separator is the relative path.
                sql =
                    "SELECT pc.name, pc.url, pc.defaultPathId, pc.remote, dp.name as defaultPathName " +
                    "FROM PathConfiguration pc " +
                    "LEFT JOIN DefaultPath dp ON dp.id = pc.defaultPathId " +
                    "WHERE (pc.userId IS NULL OR pc.userId = @userId) " +
                    "AND remote = 0";
                cmd = GetCommand(sql);
                cmd.AddParameterWithValue("@userId",GetUserId());
                DbDataReader dr = cmd.ExecuteReader();
                if (dr != null)
                {
                    while (dr.Read())
                    {
                        string url = (string)dr["url"];
                        if (output.StartsWith(url))
                        {
                            if (dr["defaultPathName"] == DBNull.Value)
                            {
                                name = (string)dr["name"];
                            }
                            else
                            {
                                name = this.resourceManager.GetString((string)dr["defaultPathName"]);
                            }
                            path = output.Substring(url.Length + 1);
                            break;
                        }
                    }
                }
            }

            string[] pathArray = {  helpers.DefaultString(name, ""),
                                    helpers.DefaultString(path, "")};
            return pathArray;
        }

        /// <summary>
        /// Returns the absolute url for an vc id
        /// </summary>
        /// <param name="vcid">vcid to be found</param>
        /// <returns>absolute url to the file</returns>
        string ResolutionInterface.GetUrl(string vcid)
        {
            // Picks one URL for the vcid among models of the current version on the user's or
            // shared paths, preferring local models and then the highest revision. Offline, only
            // local models qualify. Returns "" when none is found.
            string absoluteUrl;
            string sql = String.Format("SELECT TOP(1) m.url FROM Model m INNER JOIN PathConfiguration pc ON m.pathid = pc.id WHERE m.vcid = @vcid AND {0} {1} AND (pc.userid = @userid OR pc.userid IS NULL) ORDER BY m.local DESC, m.revision DESC",modelDb.GetVersionSql("m"), (InternetAvailable ? "" : " AND m.local=1"));
            DbCommandWrapper cmd = GetCommand(sql);
            cmd.AddParameterWithValue("@vcid", vcid);
            cmd.AddParameterWithValue("@userid", GetUserId());
            absoluteUrl = cmd.ExecuteString();
            return helpers.DefaultString(absoluteUrl, "");
        }

        /// <summary>
        /// Returns the vcid of a file with the url url.
        /// </summary>
        /// <param name="url">url with the vcid to be returned</param>
        /// <returns>vcid of a component, an empty string tho</returns>
        string ResolutionInterface.GetVcid(string url)
        {
            // Returns the vcid stored for a URL, or "". An "ecat:<path name>/<relative>" reference
            // is first resolved through GetAbsoluteUrl.
            string output = helpers.CanonicalizeUrl(url);
            if (output.StartsWith("ecat:"))
            {
                string ecatPath = output.Substring(5);
                // Splits at the first "/" only: "ecat:Shared/robots/arm.vcm" gives "Shared" and
                // "robots/arm.vcm".
                string[] pathParts = ecatPath.Split("/".ToCharArray(), 2);
                if (pathParts.Length == 2)
                {
                    output = ((ResolutionInterface)this).GetAbsoluteUrl(pathParts[0], pathParts[1]);
                }
            }
            // Among several rows for the URL, the highest revision wins, then local before remote.
            string sql = String.Format("SELECT m.vcid FROM Model m INNER JOIN PathConfiguration pc ON m.pathid = pc.id WHERE m.url = @url AND {0} AND (pc.userid = @userid OR pc.userid IS NULL) ORDER BY m.revision DESC, m.local DESC",modelDb.GetVersionSql("m"));
            DbCommandWrapper cmd = GetCommand(sql);
            cmd.AddParameterWithValue("@url", output);
            cmd.AddParameterWithValue("@userid", GetUserId());
            return helpers.DefaultString(cmd.ExecuteString(), "");
        }

        /// <summary>
        /// Stores the dependencies of a model.
        /// </summary>
        /// <param name="modelUrl">Url of layout</param>
        /// <param name="requiredModelVcids">Array of vcids for components in layout</param>
        /// <param name="clearPreviousDependencies">true if the previously stored dependencies are removed first</param>
        void ResolutionInterface.InformModelDependencies(string modelUrl, string[] requiredModelVcids, bool clearPreviousDependencies)
        {
            // Records one Model_Model row per required vcid for the model at modelUrl, tagged with
            // this instance's major and minor version. An unknown model URL records nothing.
            string sql;
            DbCommandWrapper cmd;
            string[] requiredModelNames = null;
            // First get url.
            // It does not matter if model is local or not. If not it has already been added as a dependency with the
            // the other url. If we add it again we will get double entries of dependencies.
            string url = helpers.CanonicalizeUrl(modelUrl);

            int modelId = modelDb.GetModelIdByUrl(url);
            if (modelId > 0)
            {
                if (clearPreviousDependencies)
                {
                    // Remove previous dependencies
                    sql = "DELETE FROM Model_Model WHERE modelId = @modelId";
                    cmd = GetCommand(sql);
                    cmd.AddParameterWithValue("@modelId", modelId);
                    cmd.ExecuteNonQuery();
                }

                int index = 0;
                foreach (string vcid in requiredModelVcids)
                {
                    if (requiredModelNames != null && index < requiredModelNames.Length)
                    {
                        modelUrl = requiredModelNames[index];
                    } 
                    else
                    {
                        modelUrl = null;
                    }
                    index++;
                    // Try to find model with that vcid. If it does not exist NULL will be supplied instead (which is okay)
                    int requiredModelId = modelDb.GetModelIdByVcid(vcid);

                    sql = "INSERT INTO Model_Model (modelId, requiredModelId, requiredModelVcid, versionMajor, versionMinor, requiredModelName) VALUES(@modelId, @requiredModelId, @requiredModelVcid, @versionMajor, @versionMinor, @requiredModelName)";

                    cmd = GetCommand(sql);
                    cmd.AddParameterWithValue("@modelId", modelId);
                    cmd.AddParameterWithValue("@versionMajor", productVersion.MajorVersion);
                    cmd.AddParameterWithValue("@versionMinor", productVersion.MinorVersion);
                    if (modelUrl != null)
                    {
                        cmd.AddParameterWithValue("@requiredModelName", modelUrl);
                    } 
                    else
                    {
                        cmd.AddParameterWithValue("@requiredModelName", DBNull.Value);
                    }
                    if (requiredModelId > 0)
                    {
                        cmd.AddParameterWithValue("@requiredModelId", requiredModelId);
                    }
                    else
                    {
                        cmd.AddParameterWithValue("@requiredModelId", DBNull.Value);
                    }
                    // Duplicate vcids in the array produce duplicate dependency rows.
                    cmd.AddParameterWithValue("@requiredModelVcid", vcid);

                    cmd.ExecuteNonQuery();
                }
            }
        }

        #endregion // WatcherFunctions

        #region AttributeInterface

        bool AttributeInterface.RemoveAttribute(string attributeName)
        {
            // Drops a user attribute, found by display name, only while no model has a value in
            // its column. The type rows, the attribute row and the column are removed in one
            // transaction.
            bool success = false;
            string sql;
            DbCommandWrapper cmd;

            // Check if it is a user attribute
            string columnName = GetAttributeName(attributeName, true);

            if (columnName != null)
            {
                // Get the attribute id
                int attributeId = GetAttributeId(columnName);

                if (attributeId > 0)
                {
                    // Check if it is empty
                    sql = "SELECT COUNT(*) FROM Model";
                    cmd = GetCommand(sql);
                    int count1 = cmd.ExecuteInt();

                    sql = "SELECT COUNT(*) FROM Model WHERE [" + columnName.Replace("]", "]]") + "] IS NULL";
                    cmd = GetCommand(sql);
                    int count2 = cmd.ExecuteInt();

                    // Every row must be NULL in the column: with 120 models, 120 NULLs allow
                    // removal, while 119 mean one model has a value and the attribute is kept.
                    if (count1 == count2)
                    {
                        DbTransaction transaction = GetTransaction();

                        // Both locks are taken, cache first then type, so no lookup or type
                        // registration can run against the attribute while it is being removed.
                        lock (cachedAttributes)
                        {
                            lock (attributeTypeLock)
                            {
                                // Remove from Attribute_Type
                                sql = "DELETE FROM Attribute_Type WHERE attributeid = @attributeId";
                                cmd = GetCommand(sql, transaction);
                                cmd.AddParameterWithValue("@attributeId", attributeId);

                                if (cmd.ExecuteNonQuery())
                                {
                                    // Remove from Attribute
                                    sql = "DELETE FROM Attribute WHERE id = @attributeId";
                                    cmd = GetCommand(sql, transaction);
                                    cmd.AddParameterWithValue("@attributeId", attributeId);
                                    if (cmd.ExecuteNonQuery())
                                    {
                                        // Remove from Model
                                        sql = "ALTER TABLE Model DROP COLUMN [" + columnName.Replace("]", "]]") + "]";
                                        cmd = GetCommand(sql, transaction);
                                        if (cmd.ExecuteNonQuery())
                                        {
                                            success = true;
                                        }
                                    }
                                }

                                if (success)
                                {
                                    success = SafeCommit(transaction);
                                    OnAttributesChanged();
                                }

                                if (!success) // 'if' must be here and not combined with upper 'if' because of the SafeCommit function.
                                {
                                    SafeRollback(transaction);
                                }

                                // The attribute cache is emptied whether the removal succeeded or
                                // not, so no stale id survives.
                                cachedAttributes.Clear();
                            }
                        }
                    }
                }
            }
            return success;
        }

        bool AttributeInterface.AddAttribute(string attributeName, string typeName, string categoryName)
        {
            string dbName = "";
            // Creates the attribute if needed and registers the type for the category. A missing
            // category name becomes NoCategory.
            int attributeId = GetAttributeId(attributeName, true, typeName, GetCategoryId(categoryName), ref dbName);
            // GetAttributeId returns -1 on failure, so any other id counts as success.
            return attributeId >= 0;
        }

        bool AttributeInterface.SetAttributeHidden(string attributeName, bool hidden)
        {
            string sql;
            int intHidden = hidden ? 1 : 0;

            // Matches the display name exactly. A name that matches nothing reports whatever
            // ExecuteNonQuery returns for zero rows.
            sql = "UPDATE Attribute SET hidden = @hidden WHERE uiname = @attributeName";

            DbCommandWrapper cmd = GetCommand(sql);
            cmd.AddParameterWithValue("@hidden", intHidden);
            cmd.AddParameterWithValue("@attributeName", attributeName);
            return cmd.ExecuteNonQuery();
        }



        /// <summary>
        /// Returns all attributes for specified type.
        /// </summary>
        string[] AttributeInterface.GetAttributes(string typeName, string categoryName, bool onlyUnhidden)
        {
            // Returns display names of user attributes only, filtered by type and category and
            // optionally by hidden state, in name order.
            List<string> output = new List<string>();

            CategoryId categoryId = GetCategoryId(categoryName);

            DbDataReader r = GetAttributesReader(false, typeName, categoryId, onlyUnhidden, false, true, false);
            if (r != null)
            {
                while (r.Read())
                {
                    output.Add((string)r["uiname"]);
                }
                r.Close();
            }

            return output.ToArray();
        }

        string[] AttributeInterface.GetAttributeValues(string typeName, string categoryName, string attributeName)
        {
            List<string> output = new List<string>();
            CategoryId categoryId = GetCategoryId(categoryName);
            string dbName = "";
            // Looks up without creating anything, then lists the distinct non-empty values of that
            // attribute.
            int attributeId = GetAttributeId(attributeName, false, typeName, categoryId, ref dbName);
            if (attributeId >= 0)
            {
                DbDataReader dr = GetAttributeValues(attributeId, typeName, categoryId);
                if (dr != null)
                {
                    while (dr.Read())
                    {
                        Object obj = dr["name"];
                        // A null value becomes "", so the array never contains null.
                        output.Add((obj == null) ? "" : obj.ToString());
                    }
                    dr.Close();
                }
            }
            return output.ToArray();
        }

        string[,] AttributeInterface.GetModelAttributes(string vcid)
        {
            // Returns the name and value of every Model column for the first row with this vcid,
            // or null when there is none. DBNull values become "" through ToString.
            string[,] output = null;
            string sql = "SELECT * FROM Model WHERE vcid = @vcid";
            DbCommandWrapper cmd = GetCommand(sql);
            cmd.AddParameterWithValue("@vcid", vcid);
            
            IDataReader dr = cmd.ExecuteReader();
            if (dr != null)
            {
                if (dr.Read())
                {
                    output = new string[dr.FieldCount, 2];
                    for (int i = 0; i < dr.FieldCount; i++)
                    {
                        output[i, 0] = dr.GetName(i);
                        output[i, 1] = (dr[i]).ToString();
                    }
                }
                dr.Close();
            }
            return output;
        }

        string[] AttributeInterface.GetTypes(string category, bool onlyNonHidden)
        {
            // Type names of one category in name order, optionally only visible ones. Returns null
            // if the query gives no table.
            string[] output = null;

            DbCommandWrapper cmd;
            string sql = "SELECT name FROM ModelType WHERE categoryId = @categoryId";
            if (onlyNonHidden)
            {
                sql += " AND hidden = 0";
            }
            sql += " ORDER BY name";
            cmd = GetCommand(sql);
            cmd.AddParameterWithValue("@categoryId", (int)GetCategoryId(category));
            DataTable dt = cmd.ExecuteDataTable();
            if (dt != null)
            {
                output = new string[dt.Rows.Count];
                int i = 0;
                foreach (DataRow row in dt.Rows)
                {
                    output[i++] = (string)row["name"];
                }
            }
            return output;
        }

        bool AttributeInterface.AddType(string typeName, string category)
        {
            bool success = true;
            DbCommandWrapper cmd;

            // New types are always visible.
            string sql = "INSERT INTO ModelType (name, categoryId, hidden) VALUES(@name, @categoryId, @hidden)";
            cmd = GetCommand(sql);
            cmd.AddParameterWithValue("@name", typeName);
            cmd.AddParameterWithValue("@categoryId", (int)GetCategoryId(category));
            cmd.AddParameterWithValue("@hidden", false);
            success = cmd.ExecuteNonQuery();
            return success;
        }

        internal bool SafeCommit(DbTransaction transaction)
        {
            // Commits and reports the outcome as a bool instead of throwing. The transaction is
            // disposed either way, with disposal errors ignored.
            bool success;
            try
            {
                transaction.Commit();
                success = true;
            }
            catch (Exception e)
            {
                success = false;
                helpers.LogError(e);
            }
            try
            {
                transaction.Dispose();
            }
            catch (Exception)
            {
            }
            return success;
        }

        internal bool SafeRollback(DbTransaction transaction)
        {
            // Rolls back and reports the outcome as a bool instead of throwing, then disposes the
            // transaction.
            bool success;
            try
            {
                transaction.Rollback();
                success = true;
            }
            catch (Exception e)
            {
                success = false;
                helpers.LogError(e);
            }
            // Peculiar, but Rollback() always throws exception. No need trying to dispose 
            // if rollback fails.
            try
            {
                transaction.Dispose();
            }
            catch (Exception)
            {
            }
            return success;
        }

        bool AttributeInterface.RemoveType(string typeName, string category)
        {
            // A type can be removed only while no model of that category uses it. Its
            // Attribute_Type rows and the ModelType row are then deleted together in one
            // transaction.
            bool success = true;
            DbCommandWrapper cmd;

            CategoryId categoryId = GetCategoryId(category);

            // Make sure no models is of this type
            string query = "SELECT count(*) FROM Model WHERE type = @typeName and categoryid = @categoryid";
            cmd = GetCommand(query);
            cmd.AddParameterWithValue("@typeName", typeName);
            cmd.AddParameterWithValue("@categoryid", (int) categoryId);
            int count = cmd.ExecuteInt();
            success = (count == 0 || count == int.MinValue); // minvalue indicates the model table does not exist. Should not be any problems anyways

            if (success)
            {
                DbTransaction transaction = GetTransaction();

                query = "DELETE FROM Attribute_Type WHERE type=@typeName and categoryId = @categoryId";
                cmd = GetCommand(query, transaction);
                cmd.AddParameterWithValue("@typeName", typeName);
                cmd.AddParameterWithValue("@categoryid", (int) categoryId);
                success = cmd.ExecuteNonQuery();
                if (success)
                {
                    query = "DELETE FROM ModelType WHERE name=@name and categoryId = @categoryId";
                    cmd = GetCommand(query, transaction);
                    cmd.AddParameterWithValue("@name", typeName);
                    cmd.AddParameterWithValue("@categoryid", (int)categoryId);
                    success = cmd.ExecuteNonQuery();
                }
                if (success)
                {
                    success = SafeCommit(transaction);
                }
                else
                {
                    SafeRollback(transaction);
                }
            }
            return success;
        }

        bool AttributeInterface.SetTypeHidden(string typeName, string category, bool hidden)
        {
            string sql = "UPDATE ModelType SET hidden=@hidden WHERE name=@name and categoryId = @categoryId";
            DbCommandWrapper cmd = GetCommand(sql);
            cmd.AddParameterWithValue("@hidden", hidden);
            cmd.AddParameterWithValue("@name", typeName);
            cmd.AddParameterWithValue("@categoryId", (int) GetCategoryId(category));
            return cmd.ExecuteNonQuery();
        }

        #endregion // AttributeInterface

        #region PathConfigurationInterface

        [System.Runtime.InteropServices.ComVisible(false)]
        int PathConfigurationInterface.AddLocalPath(string name, string path, string searchFilter, int userid)
        {
            int id;
            lock (this.pathConfigurationInterfaceLock)
            {
                // The folder path is turned into a URL. Local paths have no interval, which is
                // stored as NULL.
                id = AddPath(name, helpers.PathToUrl(path), false, 0, searchFilter, userid, DefaultPath.NonDefault, false);
            }
            return id;
        }

        [System.Runtime.InteropServices.ComVisible(false)]
        bool PathConfigurationInterface.RemoveLocalPath(int id)
        {
            bool success;
            lock (this.pathConfigurationInterfaceLock)
            {
                // Only marks the path, so the models and the row are removed later by
                // RemovePathsMarkedForDeletion.
                success = RemovePath(id, true);
            }
            return success;
        }

        [System.Runtime.InteropServices.ComVisible(false)]
        int PathConfigurationInterface.AddRemotePath(string name, string url, int synchronizationInterval)
        {
            int id;
            lock (this.pathConfigurationInterfaceLock)
            {
                // Remote paths index every file ("*.*") and have no owner.
                id = AddPath(name, url, true, synchronizationInterval, "*.*", 0, DefaultPath.NonDefault, false);
            }
            return id;
        }

        [System.Runtime.InteropServices.ComVisible(false)]
        bool PathConfigurationInterface.UpdateRemotePath(int id, string name, string url, int synchronizationInterval)
        {
            bool success;
            lock (this.pathConfigurationInterfaceLock)
            {
                // A changed URL is applied later, after the old models are removed.
                success = UpdatePath(id, name, url, true, synchronizationInterval, "*.*", 0, DefaultPath.NonDefault, false);
            }
            return success;
        }

        [System.Runtime.InteropServices.ComVisible(false)]
        bool PathConfigurationInterface.UpdateLocalPath(int id, string name, string path, string searchFilter, int userid, int defaultPathId)
        {
            bool success;
            lock (this.pathConfigurationInterfaceLock)
            {
                // The int is cast to DefaultPath, so default path rows can be updated through this
                // call.
                success = UpdatePath(id, name, helpers.PathToUrl(path), false, 0, searchFilter, userid, (DefaultPath)defaultPathId, false);
            }
            return success;
        }

        [System.Runtime.InteropServices.ComVisible(false)]
        bool PathConfigurationInterface.RemoveRemotePath(int id)
        {
            bool success;
            lock (this.pathConfigurationInterfaceLock)
            {
                // Only marks the path, like RemoveLocalPath.
                success = RemovePath(id, true);
            }
            return success;
       }

        [System.Runtime.InteropServices.ComVisible(false)]
        bool PathConfigurationInterface.TestConnectionString(string connectionString)
        {
            bool success;
            lock (this.pathConfigurationInterfaceLock)
            {
                if (connectionString == ConnectionString)
                {
                    // The database in use is checked on this instance: a second Db on it would
                    // initialize it again and, on Dispose, delete this process's currently open list.
                    success = ValidConnectionString;
                }
                else
                {
                    // The temporary instance runs the full Initialize on the tested database
                    // because the version is assigned in its constructor, and is disposed right
                    // after.
                    Db vcdb = new Db(connectionString, productVersion);
                    success = vcdb.ValidConnectionString;
                    vcdb.Dispose();
                }
            }

            return success;
        }
        #endregion // PathConfigurationInterface

        #region PrivateMethods

        [System.Runtime.InteropServices.ComVisible(false)]
        private string GetPathUrl(int id)
        {
            // ExecuteString's result is returned as is. UpdatePath takes null to mean an unknown
            // id.
            string sql = "SELECT url FROM PathConfiguration WHERE id = @id";
            DbCommandWrapper cmd = GetCommand(sql);
            cmd.AddParameterWithValue("@id", id);
            return cmd.ExecuteString();
        }
        #endregion // Privatemethods

        #region FileUpdateInterface

        [System.Runtime.InteropServices.ComVisible(false)]
        public bool SynchronizeRemoteDb(int id, bool loadImages)
        {
            // Synchronizes one remote path on demand with its own web client. Nothing else can set
            // abort here, so the call runs to completion.
            bool success = false;
            bool abort = false;
            string url = GetPathUrl(id);
            WebClient wc = new WebClient();
            ComponentXml componentXml = new ComponentXml(this);


            success = SynchronizeRemoteDb(id, url, wc, componentXml, loadImages, ref abort);

            wc.Dispose();
            return success;
        }

        private class DownloadDataState
        {
            /// <summary>
            /// Shared between the polling thread and the thread pool download. finished is set
            /// last, after data and success.
            /// </summary>
            public string uri;
            public bool success;
            public bool finished;
            public byte[] data;
            public WebClient wc;
        }

        private void DownloadData(Object state)
        {
            // Runs on a pool thread. Any download exception is logged and turned into success
            // false.
            DownloadDataState ddState = state as DownloadDataState;
            try
            {
                ddState.data = ddState.wc.DownloadData(ddState.uri);
                ddState.success = true;
            }
            catch (Exception e)
            {
                helpers.LogError("Db.SynchronizeRemoteDb.DownloadData: " + ddState.uri, e);
                ddState.success = false;
            }
            ddState.finished = true;
        }

        /// <summary>
        /// Synchronizes the remote database with this database
        /// </summary>
        /// <returns></returns>
        [System.Runtime.InteropServices.ComVisible(false)]
        private bool SynchronizeRemoteDb(int rootPathId, string url, WebClient wc, ComponentXml componentXml, bool loadImages, ref bool abort)
        {
            // Downloads the path's components.xml up to three times, loads it into the database
            // and removes models that the new catalogue no longer lists. The sync time is then
            // stamped unless aborted.
            bool success;
            if (url != null && url.Length > 0)
            {
                success = true;
                // The catalogue file is added when missing: ".../cat" and ".../cat/" both become
                // ".../cat/components.xml". A URL already ending in components.xml, in any case,
                // is left as is.
                if (!url.ToLower().EndsWith("components.xml"))
                {
                    if (!url.ToLower().EndsWith("/"))
                    {
                        url += "/";
                    }
                    url += "components.xml";
                }

                byte[] rawXml = null;
                success = false;
                bool downloadSuccess = false;
                // Stops after a successful download, an abort, or the third attempt.
                for (int attempts = 0; !abort && !downloadSuccess && attempts < 3; attempts++)
                {

                    string requestUrl = helpers.AppendQueryParameterToUrl(url, "pkey", this.productKey);

                    // Fetch xml file
                    
                    // We need to divide the download into parts that is checked for abort
                    DownloadDataState ddState = new DownloadDataState();
                    ddState.uri = requestUrl;
                    ddState.wc = wc;
                    ddState.finished = false;
                    ddState.data = null;
                    if (ThreadPool.QueueUserWorkItem(new WaitCallback(DownloadData), ddState))
                    {
                        // Polls every half second so an abort is noticed during a long download.
                        // After an abort the download keeps running on the pool thread, but its
                        // result is ignored.
                        while (!ddState.finished && !abort)
                        {
                            Thread.Sleep(500);
                        }
                        downloadSuccess = ddState.success;

                        rawXml = ddState.data;
                    }

                    if (rawXml != null)
                    {


                        // Models currently under this path. ComponentXml.Load receives them, and
                        // afterwards any entry still non-null is deleted.
                        Dictionary<int, string> oldComponents = modelDb.GetRootPathModels(rootPathId);

                        if (oldComponents != null)
                        {
                            MemoryStream s = new MemoryStream(rawXml);

                            success = componentXml.Load(rootPathId, s, loadImages, wc, oldComponents, ref abort);

                            s.Close();
                            s.Dispose();
                            // Models that are to be deleted (not resurrected ones that will be null)
                            if (success)
                            {
                                foreach (int modelId in oldComponents.Keys)
                                {
                                    if (oldComponents[modelId] != null)
                                    {
                                        modelDb.RemoveModel(modelId);
                                    }
                                }
                            }
                        }

                    }
                    if (!downloadSuccess && !abort)
                    {
                        // Waits five seconds between failed attempts unless aborting.
                        Thread.Sleep(5000);
                    }
                }
                // The time is stamped whenever the loop was not aborted, even when all attempts
                // failed, so a failing path waits a full interval before its next automatic try.
                if (!abort)
                {
                    // Update lastsynchronized
                    string sql = "UPDATE PathConfiguration SET lastSynchronized = GETDATE(), manualSynchronizationRequest = 0 WHERE id = @id";
                    DbCommandWrapper cmd = GetCommand(sql);
                    cmd.AddParameterWithValue("@id", rootPathId);
                    cmd.ExecuteNonQuery();
                }

            }
            else
            {
                success = false;
            }
            return success;
        }
        #endregion // FileUpdateInterface

        #region VersionsAndDependencies

        public DataTable GetProductVersions()
        {
            // Returns every ProductVersion row through the table export.
            return ExportTable("ProductVersion");
        }

        private void ReconnectModelListModels()
        {
            try
            {
                // Binds membership rows stored by URL, as CloneDatabaseSettings creates them, to
                // the Model row with that URL and clears the URL. Exceptions are swallowed so
                // initialization continues.
                string sql = "SELECT mlm.*, m.id as modeltableid from ModelList_Model mlm INNER JOIN Model m ON m.url = mlm.modelUrl WHERE modelId IS NULL";
                DbCommandWrapper cmd = GetCommand(sql);
                DataTable dt = cmd.ExecuteDataTable();
                if (dt != null)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        sql = "UPDATE ModelList_Model SET modelId = @modelId, modelUrl = NULL WHERE id = @id";
                        cmd = GetCommand(sql);
                        cmd.AddParameterWithValue("@modelId", (int)row["modeltableid"]);
                        cmd.AddParameterWithValue("@id", (int)row["id"]);
                        cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        public bool CloneDatabaseSettings(EcatDbInterface source)
        {
            // Copies users, paths, user-made model lists with their members, and web sites from
            // another database into this one. Each statement runs on its own, so an exception
            // leaves the earlier steps applied. Any failure throws "Cloning failed.".
            bool success = true;
            string sql;
            DbCommandWrapper cmd;
            Dictionary<int, int> userIds = new Dictionary<int, int>();
            DataTable dt;

            dt = source.GetUsers();
            int userIdNew;
            if (dt != null)
            {
                foreach (DataRow row in dt.Rows)
                {
                    sql = "INSERT INTO CdbUser (firstName, lastName, userName, pathsCreated) VALUES(@firstName, @lastName, @userName, 0)";
                    cmd = GetCommand(sql);
                    cmd.AddParameterWithValue("@firstName", row["firstName"]);
                    cmd.AddParameterWithValue("@lastName", row["lastName"]);
                    cmd.AddParameterWithValue("@userName", row["userName"]);
                    userIdNew = cmd.ExecuteIdentity();
                    // Remembers old user id to new user id so list owners can be remapped below.
                    // All users are inserted with pathsCreated 0.
                    userIds[(int)row["id"]] = userIdNew;
                    success = success && userIdNew > 0;
                    if (!success)
                    {
                        throw new Exception("Cloning failed.");
                    }
                }
            }
            else
            {
                success = false;
            }

            dt = source.ListPaths(true, false, false);
            if (dt != null)
            {
                // All existing path rows are replaced by the source's rows.
                sql = "DELETE FROM PathConfiguration";
                cmd = GetCommand(sql);
                success = success && cmd.ExecuteNonQuery();
                if (!success)
                {
                    throw new Exception("Cloning failed.");
                }
                foreach (DataRow row in dt.Rows)
                {
                    sql = "INSERT INTO PathConfiguration (name, url, remote, lastSynchronized, synchronizationInterval, fileExtensions, manualSynchronizationRequest, userid, defaultPathId) VALUES(@name, @url, @remote, @lastSynchronized, @synchronizationInterval, @fileExtensions, @manualSynchronizationRequest, @userid, @defaultPathId)";
                    cmd = GetCommand(sql);
                    cmd.AddParameterWithValue("@name", row["name"]);
                    cmd.AddParameterWithValue("@url", row["url"]);
                    cmd.AddParameterWithValue("@remote", row["remote"]);
                    cmd.AddParameterWithValue("@lastSynchronized", row["lastSynchronized"]);
                    cmd.AddParameterWithValue("@synchronizationInterval", row["synchronizationInterval"]);
                    cmd.AddParameterWithValue("@fileExtensions", row["fileExtensions"]);
                    cmd.AddParameterWithValue("@manualSynchronizationRequest", row["manualSynchronizationRequest"]);
                    cmd.AddParameterWithValue("@userid", row["userid"]);
                    cmd.AddParameterWithValue("@defaultPathId", row["defaultPathId"]);
                    success = success && cmd.ExecuteNonQuery();
                    if (!success)
                    {
                        throw new Exception("Cloning failed.");
                    }
                }
            }
            else
            {
                success = false;
            }

            dt = DataReaderAdapter.GetDataTableAndClose(source.GetModelLists(0), helpers);

            if (dt != null)
            {
                foreach (DataRow row in dt.Rows)
                {
                    // Default lists and registry lists are skipped. Default lists are recreated by
                    // this database itself and registry lists by registry synchronization.
                    if (row["defaultListId"] == DBNull.Value)
                    {
                        if (row["fromRegistry"] == DBNull.Value || !(bool)row["fromRegistry"])
                        {
                            sql = "INSERT INTO ModelList (name, autogenerated, ownerId, defaultListId) VALUES(@name, @autogenerated, @ownerId, @defaultListId)";
                            cmd = GetCommand(sql);
                            cmd.AddParameterWithValue("@name", row["name"]);
                            cmd.AddParameterWithValue("@autogenerated", row["autogenerated"]);
                            if (row["ownerId"] != DBNull.Value)
                            {
                                cmd.AddParameterWithValue("@ownerId", userIds[(int)row["ownerId"]]);
                            }
                            else
                            {
                                cmd.AddParameterWithValue("@ownerId", DBNull.Value);
                            }
                            cmd.AddParameterWithValue("@defaultListId", row["defaultListId"]);
                            int modelListId = cmd.ExecuteIdentity();
                            if (modelListId > 0)
                            {
                                DataTable models = DataReaderAdapter.GetDataTableAndClose(source.GetModelListModels((int)row["id"], DefaultModelList.NonDefault, null), helpers);
                                if (models != null)
                                {
                                    foreach (DataRow modelRow in models.Rows)
                                    {
                                        // Members are stored by URL only. ReconnectModelListModels
                                        // binds them to model ids once the models exist here.
                                        sql = "INSERT INTO ModelList_Model (listId, modelUrl) VALUES(@listId, @modelUrl)";
                                        cmd = GetCommand(sql);
                                        cmd.AddParameterWithValue("@listId", modelListId);
                                        cmd.AddParameterWithValue("@modelUrl", modelRow["url"]);
                                        if (!cmd.ExecuteNonQuery())
                                            throw new Exception("Cloning failed.");
                                    }
                                }
                            }
                            success = success && modelListId > 0;
                            if (!success)
                            {
                                throw new Exception("Cloning failed.");
                            }
                        }
                    }
                }
            }
            else
            {
                success = false;
                if (!success)
                {
                    throw new Exception("Cloning failed.");
                }
            }
            dt = DataReaderAdapter.GetDataTableAndClose(source.GetWebSites(), helpers);
            if (dt != null)
            {
                sql = "DELETE FROM WebSite";
                cmd = GetCommand(sql);
                success = success && cmd.ExecuteNonQuery();
                if (!success)
                {
                    throw new Exception("Cloning failed.");
                }

                foreach (DataRow row in dt.Rows)
                {
                    string name = helpers.NullOrString(row["name"]);
                    string url = helpers.NullOrString(row["url"]);
                    if (name != null && url != null)
                    {
                        // This overload stores every copied site as a user site, not a registry
                        // site.
                        success = success && AddWebSite(name, url);
                        if (!success)
                        {
                            throw new Exception("Cloning failed.");
                        }
                    }
                }
            }
            else
            {
                success = false;
                if (!success)
                {
                    throw new Exception("Cloning failed.");
                }
            }
            return success;
        }

        [System.Runtime.InteropServices.ComVisible(false)]
        bool FileUpdateInterface.RemoveWatcherClient(string clientUrl)
        {
            // Removes the client row with exactly this URL.
            string sql = "DELETE FROM WatcherRemotingObject WHERE url = @clientUrl";
            DbCommandWrapper cmd = GetCommand(sql);
            cmd.AddParameterWithValue("@clientUrl", clientUrl);
            return cmd.ExecuteNonQuery();
        }

        [System.Runtime.InteropServices.ComVisible(false)]
        string[] FileUpdateInterface.GetWatcherClients()
        {
            // Clients only. Rows written by AddWatcherClient have server = 0.
            string sql = "SELECT url FROM WatcherRemotingObject WHERE server=0";
            DbCommandWrapper cmd = GetCommand(sql);
            return cmd.ExecuteStringArray();
        }


        [System.Runtime.InteropServices.ComVisible(false)]
        bool FileUpdateInterface.SetWatcherWorkInProgress(bool value)
        {
            // Updates the single 'watcherWorking' row in Flags.
            string sql = "UPDATE Flags SET value = @value WHERE name='watcherWorking'";
            DbCommandWrapper cmd = GetCommand(sql);
            cmd.AddParameterWithValue("@value", value);
            return cmd.ExecuteNonQuery();
        }

        [System.Runtime.InteropServices.ComVisible(false)]
        DataTable FileUpdateInterface.GetWatchedPaths()
        {
            // Identical to sharedPaths in component browser
            return ListPaths(false, false, false);
        }

        [System.Runtime.InteropServices.ComVisible(false)]
        Dictionary<string, DateTime> FileUpdateInterface.GetDbFileSystemImage(int rootId)
        {
            // Maps each model's local file path under a root path to its modified time, so the
            // watcher can compare it with the disk. Models whose URL is not a local path are
            // skipped.
            Dictionary<string, DateTime> dict = new Dictionary<string, DateTime>();
            string sql = "SELECT Url, Modified FROM Model WHERE pathId = @rootId";
            DbCommandWrapper cmd = GetCommand(sql);
            cmd.AddParameterWithValue("@rootId", rootId);
            
            DbDataReader r = cmd.ExecuteReader();
            while (r.Read())
            {
                string url = (string) r["Url"];
                string path = helpers.UrlToPath(url);
                if (path != null)
                {
                    DateTime modified;
                    // Version 2:s database does not contain modified information, smart.
                    if (r["Modified"] != DBNull.Value)
                    {
                        modified = (DateTime)r["Modified"];
                    }
                    else
                    {
                        // A missing modified time becomes the year 1900, so the file on disk
                        // always looks newer.
                        modified = new DateTime(1900, 1, 1);
                    }
                    dict[path] = modified;
                }
            }
            r.Close();
            return dict;
        }

        [System.Runtime.InteropServices.ComVisible(false)]
        string[] FileUpdateInterface.GetFilePathsUnderPath(string path)
        {
            string url = helpers.PathToUrl(path);
            // The path becomes a URL prefix for LIKE. "C:\Models" also matches URLs under
            // "C:\Models2" because no separator is appended, and "_" or "%" in the URL act as
            // wildcards.
            string sql = "SELECT url FROM Model WHERE url like @sqllike";
            DbCommandWrapper cmd = GetCommand(sql);
            cmd.AddParameterWithValue("@sqllike", url + "%");
            
            string[] urls = cmd.ExecuteStringArray();
            if (urls != null)
            {
                for (int i = 0; i < urls.Length; i++)
                {
                    urls[i] = helpers.UrlToPath(urls[i]);
                }
            }
            return urls;
        }
 
        [System.Runtime.InteropServices.ComVisible(false)]
        FileProcessing FileUpdateInterface.FileTouched(int rootId, string path)
        {
            // ModelDb processes the file. Afterwards the cleanup counter may force a garbage
            // collection.
            FileProcessing result = modelDb.FileTouchedAtDb(rootId, path);
            UpdateMemoryCleanup();
            return result;
        }

        [System.Runtime.InteropServices.ComVisible(false)]
        void FileUpdateInterface.SynchronizeRemoteDbs(ref bool abort)
        {
            // Synchronizes every due remote path in turn, sharing one web client and one loader.
            // The caller's abort flag is passed to each path.
            ComponentXml componentXml = new ComponentXml(this);
            WebClient wc = new WebClient();

            DataTable paths = ListRemotePathsToBeSynchronized();
            if (paths != null)
            {
                foreach (DataRow row in paths.Rows)
                {
                    SynchronizeRemoteDb((int)row["id"], (string)row["url"], wc, componentXml, true, ref abort);
                }
            }
            wc.Dispose();
        }

        [System.Runtime.InteropServices.ComVisible(false)]
        public bool ScheduleRemoteDbSynchronization(int pathId)
        {
            // A pending request makes ListRemotePathsToBeSynchronized treat the path as due and
            // makes GetNextSynchronizationTime return now.
            string sql = "UPDATE PathConfiguration SET manualSynchronizationRequest = 1 WHERE id = @pathId";
            DbCommandWrapper cmd = GetCommand(sql);
            cmd.AddParameterWithValue("@pathId", pathId);
            return cmd.ExecuteNonQuery();
        }
        
        [System.Runtime.InteropServices.ComVisible(false)]
        string[] PathConfigurationInterface.GetPathAsStringArray(int pathId, bool translateName)
        {
            // Same nine-column layout as ListPathsAsStringArray, for one path. Null when the id is
            // unknown.
            DataRow row = this.GetPath(pathId, translateName);
            string[] path = null;
            if (row != null)
            {
                path = new string[9];
                path[0] = helpers.NullOrString(row["id"]);
                path[1] = helpers.NullOrString(row["name"]);
                path[2] = helpers.NullOrString(row["url"]);
                path[3] = helpers.NullOrString(row["remote"]);
                path[4] = helpers.NullOrString(row["lastSynchronized"]);
                path[5] = helpers.NullOrString(row["synchronizationInterval"]);
                path[6] = helpers.NullOrString(row["fileExtensions"]);
                path[7] = helpers.NullOrString(row["userid"]);
                int defaultPathId = -1;
                if (row["defaultPathId"] != DBNull.Value)
                {
                    defaultPathId = (int)row["defaultPathId"];
                }
                if (row["fromRegistry"] != DBNull.Value && (bool)row["fromRegistry"])
                {
                    defaultPathId = (int)DefaultPath.FromRegistry;
                }
                string defaultPathIdStr = defaultPathId == -1 ? null : defaultPathId.ToString();
                path[8] = helpers.NullOrString(defaultPathIdStr);
            }
            return path;
        }

        [System.Runtime.InteropServices.ComVisible(false)]
        public DataRow GetPath(int id, bool translateName)
        {
            // Returns the row only when exactly one matches, including rows marked for deletion.
            // With translateName, default path rows get their stored PathConfiguration name
            // translated.
            DataRow row = null;
            string sql = "SELECT * FROM PathConfiguration WHERE id = @pathId";
            DbCommandWrapper cmd = GetCommand(sql);
            cmd.AddParameterWithValue("@pathId", id);
            DataTable dt = cmd.ExecuteDataTable();
            if (dt != null && dt.Rows.Count == 1)
            {
                row = dt.Rows[0];
                if (translateName && row["defaultPathId"] != DBNull.Value)
                {
                    row["name"] = this.resourceManager.GetString((string)row["name"]);
                }
            }
            return row;
        }

        [System.Runtime.InteropServices.ComVisible(false)]
        public DateTime GetNextSynchronizationTime()
        {
            DateTime date = DateTime.MaxValue;
            // Any pending manual request makes the next time now.
            string sql = "SELECT count(*) FROM PathConfiguration WHERE manualSynchronizationRequest = 1 and remote = 1";

            DbCommandWrapper cmd = this.GetCommand(sql);
            int resyncs = cmd.ExecuteInt();
            if (resyncs > 0)
            {
                date = DateTime.Now;
            }
            else
            {
                // Otherwise the earliest lastSynchronized plus interval in minutes: a sync at
                // 10:00 with an interval of 60 gives 11:00. A never-synchronized path counts from
                // 1900, so it is due at once. With no remote paths the result is not a DateTime
                // and DateTime.MaxValue is returned.
                sql = "SELECT min(dateadd(mi, synchronizationInterval, COALESCE(lastSynchronized, '1900-01-01'))) FROM PathConfiguration WHERE remote = 1";

                cmd = this.GetCommand(sql);

                object o = cmd.ExecuteScalar();
                if (o != null)
                {
                    try
                    {
                        date = (DateTime)o;
                    }
                    catch (InvalidCastException e)
                    {
                        helpers.LogError(e);
                    }
                }
            }
            return date;
        }

        #endregion // FileUpdateInterface

        #region DISPOSABLE

        public override void Dispose()
        {
            // Removes this process's currently-open list, then releases the base connection. The
            // flag makes later calls do nothing.
            if (!this.disposed)
            {
                DeleteCurrentlyOpenModelList();
                base.Dispose();
                this.disposed = true;
            }
        }
        #endregion // DISPOSABLE

        #region INTERNALHelpers
        public HelperInterface HelperInterface
        {
            get
            {
                // Exposes the helper object this class uses for logging, registry access and URL
                // handling.
                return this.helpers;
            }
        }
        #endregion // INTERNALHelpers

        #region IUpdateHint

        void IUpdateHint.NotifyFilesChanged(string[] localPaths)
        {
            // Tries watcher endpoints 1 to 3 and notifies each one reachable. Remoting failures
            // are ignored per endpoint, and other exceptions propagate to the caller.
            for (int i = 1; i <= 3; i++)
            {
                try
                {
                    WatcherRemotingInterface watcherInterface = (WatcherRemotingInterface)Activator.GetObject(typeof(WatcherRemotingInterface), Consts.GetWatcherServerUrl(this, i));
                    watcherInterface.NotifyFilesChanged(localPaths);
                }
                catch (RemotingException)
                {
                }
            }
        }
        #endregion // IUpdateHint
    }
}
