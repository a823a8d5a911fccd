/*
 * Exercises the model database through one Db object that ModelDbFixture shares across every test
 * of the class. The Db is used directly and through its path, resolution, file-update and
 * attribute interfaces. Models are written as .vcm zip packages into folders under the fixture's
 * root, registered as a local path, and passed to FileTouched one file at a time; searches and
 * lookups then read them back. The database outlives each test, so folder names and vcids differ
 * from test to test. The fixture's product version is 9.411, which shows up in the watcher names
 * and in the product-version row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using TelveVo.ModelDb;
using TelveVo.ModelDb.TypeLib;
using Xunit;

namespace TelveVo.ModelDb.Tests
{
	/// <summary>
	/// The jobs of the model database, through Db as the eCat control and the indexer use it.
	/// </summary>
	public class DbTests : IClassFixture<ModelDbFixture>
	{
		/// <summary>
		/// component.dat of a model; with an icon entry when icon is true.
		/// </summary>
		private static string Dat(string name, string vcid, int revision, string type, bool icon = false, string extra = "")
		{
			// Builds the key "value" lines of component.dat. For example, Dat("Belt", "vcid-belt",
			// 1, "Conveyor") gives name, vcid, revision and type lines. extra is appended as it
			// is, so it must end with its own newline; the tests use it for keys such as category,
			// surface and finish.
			return "name \"" + name + "\"\nvcid \"" + vcid + "\"\nrevision \"" + revision + "\"\ntype \"" + type + "\"\n" +
				(icon ? "icon \"icon.tga\"\n" : "") + extra;
		}

		/// <summary>
		/// The fixture provides folders and the shared Db. db is that same instance, so anything
		/// written through it stays for later tests in the class.
		/// </summary>
		private readonly ModelDbFixture f;
		private readonly Db db;

		public DbTests(ModelDbFixture fixture)
		{
			f = fixture;
			db = fixture.Db;
		}

		/// <summary>
		/// Each property is the same Db seen through one of its interfaces, so every call acts on
		/// one database.
		/// </summary>
		private PathConfigurationInterface Paths { get { return db; } }
		private ResolutionInterface Resolution { get { return db; } }
		private FileUpdateInterface Files { get { return db; } }
		private AttributeInterface Attributes { get { return db; } }

		/// <summary>
		/// A local path holding the given files, each indexed through FileTouched.
		/// </summary>
		private int IndexedPath(string name, params string[] files)
		{
			// f.NewFolder(name) is expected to give Root/name and to keep any files a Vcm call
			// already wrote there; IndexedFilesAreFoundBySearchAndResolution relies on both.
			string dir = f.NewFolder(name);
			int pathId = Paths.AddLocalPath(name, dir, "*.*", 0);
			// An id of zero or less means the path was not added.
			Assert.True(pathId > 0);
			foreach (string file in files)
			{
				string path = Path.Combine(dir, file);
				// Listed names that don't exist yet get a plain text file, so non-model files get
				// indexed too.
				if (!File.Exists(path))
				{
					File.WriteAllText(path, "plain file");
				}
				// Each file must be new to the database. A second FileTouched on a file already
				// indexed returns Updated, not Added.
				Assert.Equal(FileProcessing.Added, Files.FileTouched(pathId, path));
			}
			return pathId;
		}

		private string Vcm(string folder, string file, string componentDat, byte[] icon)
		{
			// Returns only the file name, so the result can go straight to IndexedPath under the
			// same folder name.
			string path = Path.Combine(f.NewFolder(folder), file);
			ModelDbFixture.WriteVcm(path, componentDat, icon);
			return file;
		}

		private DataTable Search(string text, int pathId = -1)
		{
			// Only the text and pathId vary. The default of -1 is what the unrestricted searches
			// pass, and a real path id narrows the results to that path.
			return db.GetModelsDataTable(text, true, true, true, true, null, null, -1, null, pathId, db.GetUserId(), true, true);
		}

		private static List<string> Column(DbDataReader reader, string column)
		{
			List<string> values = new List<string>();
			while (reader.Read())
			{
				values.Add(Convert.ToString(reader[column]));
			}
			// The reader is closed once every row has been read as a string.
			reader.Close();
			return values;
		}

		[Fact]
		public void StartCopiesTheTemplateAndAddsTheProductVersionOnce()
		{
			Assert.True(db.IsInitialized);
			Assert.True(db.ValidConnectionString);
			Assert.True(File.Exists(Path.Combine(f.DataFolder, "modeldb.sdf")));
			Assert.True(Directory.Exists(Path.Combine(f.Root, "registry", "LocalMachine")));
			// Opening a second Db for the same version must not add the version row again, so
			// exactly one 9.411 row is expected.
			using (Db second = new Db(ModelDbFixture.Version))
			{
				Assert.True(second.IsInitialized);
				Assert.Single(second.GetProductVersions().Select("versionmajor = 9 and versionminor = 411"));
			}
			// Backslashes are turned into slashes before comparing, since the returned folder may
			// use Windows separators.
			Assert.Equal(f.DataFolder, db.GetModelDbDir().Replace('\\', '/'));
		}

		[Fact]
		public void StartWithoutTheTemplateLeavesNoDatabaseBehind()
		{
			// A separate version, 9.412, with its own registry key and data folder, so this start
			// doesn't touch the shared database.
			ProductVersion version = new ProductVersion(9, 412, 0, "2099", "TelveVoModelDbTests", "English", "unassigned");
			string key = @"HKEY_LOCAL_MACHINE\Software\TelveVo\9.412";
			string data = Path.Combine(Path.GetDirectoryName(f.DataFolder), "9.412");
			// Leftovers from an earlier run are removed so the file check below starts clean.
			if (Directory.Exists(data))
			{
				Directory.Delete(data, true);
			}
			// With VcIndexerDir pointing at an empty folder, the start can't find its template.
			Registry.SetValue(key, "VcIndexerDir", f.NewFolder("notemplate"));
			using (Db missing = new Db(version))
			{
				Assert.False(missing.IsInitialized);
			}
			// A failed start leaves no modeldb.sdf behind.
			Assert.False(File.Exists(Path.Combine(data, "modeldb.sdf")));
			// Pointing VcIndexerDir at the folder of the Db assembly lets the start succeed.
			Registry.SetValue(key, "VcIndexerDir", Path.GetDirectoryName(new Uri(typeof(Db).Assembly.CodeBase).LocalPath));
			using (Db right = new Db(version))
			{
				Assert.True(right.IsInitialized);
			}
			Directory.Delete(data, true);
		}

		[Fact]
		public void WatcherUrlChannelAndObjectNamesFollowTheProductVersion()
		{
			// The names carry the version as major_minor. Index 0 gives the bare names, and index
			// 2 appends ".2" to the channel and object names.
			Assert.Equal("ipc://VcWatcherServerChannel_9_411/vcWatcherServer_9_411", Consts.GetWatcherServerUrl(db, 0));
			Assert.Equal("VcWatcherServerChannel_9_411.2", Consts.GetWatcherServerChannelName(db, 2));
			Assert.Equal("vcWatcherServer_9_411.2", Consts.GetWatcherServerObjectName(db, 2));
		}

		[Fact]
		public void UserSetupMakesTheUserAndTheDefaultFolders()
		{
			Assert.True(db.GetUserId() > 0);
			Assert.Equal(Environment.UserName, db.GetUserName());
			Assert.Single(db.GetUsers().Select("username = '" + Environment.UserName + "'"));
			DataRow[] myLayouts = db.ListPaths(true, false, false).Select("defaultPathId = 2");
			Assert.Single(myLayouts);
			Assert.True(Directory.Exists(Path.Combine(f.DocumentsFolder, "2099", "My Layouts")));
			// A leading $ names one of the default folders, which GetAbsoluteUrl turns into a URL
			// ending in that folder and the file.
			Assert.EndsWith("/My Layouts/a.vcm", Resolution.GetAbsoluteUrl("$My Layouts", "a.vcm"));
		}

		[Fact]
		public void LocalPathIsAddedListedAndRemoved()
		{
			string dir = f.NewFolder("paths");
			int id = Paths.AddLocalPath("Local Models", dir, "*.vcm", 0);
			Assert.Equal("file://" + dir, db.GetPath(id, false)["url"]);
			Assert.Single(db.ListPaths(false, false, false).Select("name = 'Local Models'"));
			Assert.Contains("Local Models", Resolution.ListLocalPathNames());

			// RemoveLocalPath hides the path from the normal listing. Only
			// RemovePathsMarkedForDeletion drops it from the listing called with the first flag
			// true.
			Assert.True(Paths.RemoveLocalPath(id));
			Assert.Empty(db.ListPaths(false, false, false).Select("name = 'Local Models'"));
			Assert.True(Files.RemovePathsMarkedForDeletion());
			Assert.Empty(db.ListPaths(true, false, false).Select("id = " + id));
		}

		[Fact]
		public void IndexedFilesAreFoundBySearchAndResolution()
		{
			string robot = Vcm("index", "robot.vcm", Dat("Welder Arm", "vcid-robot-1", 2, "Robot", true, "keywords \"vendor_Acme_Ltd industry_Automotive\"\n"), ModelDbFixture.Tga());
			// A .vcm that isn't a zip is still indexed as a file and is found by name below.
			File.WriteAllText(Path.Combine(f.Root, "index", "old.vcm"), "not a zip");
			int pathId = IndexedPath("index", robot, "old.vcm", "notes.txt");
			string dir = Path.Combine(f.Root, "index");

			DataTable found = Search("welder");
			Assert.Equal("robot.vcm", found.Rows.Cast<DataRow>().Single()["File Name_0_"]);
			// The keyword vendor_Acme_Ltd fills the Vendor field as "Acme Ltd", and vendor=acme*
			// matches it by prefix regardless of case.
			Assert.Equal("Acme Ltd", Search("vendor=acme*").Rows.Cast<DataRow>().Single()["Vendor_0_"]);
			Assert.Single(Search("old").Rows);
			Assert.Single(Search("notes").Rows);
			// Limited to this path, the empty search lists all three of its files.
			Assert.Equal(3, Search("", pathId).Rows.Count);

			string url = "file://" + dir + "/robot.vcm";
			Assert.Equal(url, Resolution.GetUrl("vcid-robot-1"));
			Assert.Equal("vcid-robot-1", Resolution.GetVcid(url));
			Assert.Equal("vcid-robot-1", Resolution.GetVcid("ecat:index/robot.vcm"));
			Assert.Equal(url, Resolution.GetAbsoluteUrl("index", "robot.vcm"));
			Assert.Equal(new[] { "index", "robot.vcm" }, Resolution.GetRelativeUrl(url));
			Assert.Equal(new[] { "index", "robot.vcm" }, Resolution.GetRelativeUrl("vcid:vcid-robot-1"));

			int id = db.GetModelIdByVcid("vcid-robot-1");
			Assert.Equal(2, (int)db.GetModel(id).Rows[0]["revision"]);
			Assert.Contains(dir + "/notes.txt", Files.GetDbFileSystemImage(pathId).Keys);

			File.Delete(Path.Combine(dir, "notes.txt"));
			// After the file is deleted, FileTouched first gives Removed and then NoProcessing. An
			// existing, already indexed file gives Updated.
			Assert.Equal(FileProcessing.Removed, Files.FileTouched(pathId, Path.Combine(dir, "notes.txt")));
			Assert.Equal(FileProcessing.NoProcessing, Files.FileTouched(pathId, Path.Combine(dir, "notes.txt")));
			Assert.Equal(FileProcessing.Updated, Files.FileTouched(pathId, Path.Combine(dir, robot)));
		}

		[Fact]
		public void SearchByAFieldOfSeveralColumns()
		{
			IndexedPath("category", Vcm("category", "belt.vcm", Dat("Belt", "vcid-belt", 1, "Conveyor", false, "category \"Belts\"\n"), null));
			// A field=value search on category matches "Belts" without regard to case.
			Assert.Equal("belt.vcm", Search("category=belts").Rows.Cast<DataRow>().Single()["File Name_0_"]);
		}

		[Fact]
		public void TheAttributeEditorGetsTheValuesOfAllCategories()
		{
			IndexedPath("editor", Vcm("editor", "e.vcm", Dat("Edited", "vcid-edit", 1, "Fixture", false, "surface \"Rough\"\n"), null));
			// With a null argument and 0, the values come back from every category; here that is
			// the one "Rough" from the surface line.
			Assert.Equal(new[] { "Rough" }, Column(db.GetAttributeValues(db.GetAttributeId("surface"), null, 0), "name"));
		}

		[Fact]
		public void TheModelImageIsTheIconOfThePackage()
		{
			IndexedPath("image", Vcm("image", "red.vcm", Dat("Red", "vcid-red", 1, "Robot", true), ModelDbFixture.Tga()));
			// The icon comes back in a form Bitmap decodes, alpha included: pixel (1, 1) is opaque
			// red and pixel (0, 0) is fully transparent.
			byte[] image = db.GetImage(db.GetModelIdByVcid("vcid-red"));
			using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(new MemoryStream(image)))
			{
				Assert.Equal(2, bitmap.Width);
				Assert.Equal(System.Drawing.Color.FromArgb(255, 255, 0, 0), bitmap.GetPixel(1, 1));
				Assert.Equal(0, bitmap.GetPixel(0, 0).A);
			}
		}

		[Fact]
		public void ModelListsAreMadeFilledRenamedAndRemoved()
		{
			IndexedPath("lists", Vcm("lists", "listed.vcm", Dat("Listed", "vcid-listed", 1, "Robot"), null));
			int modelId = db.GetModelIdByVcid("vcid-listed");
			int userId = db.GetUserId();

			// The list goes through add, rename and removal, and each step returns true on
			// success. The list is read back after each step.
			int listId = db.AddNewModelList("Favourites", userId);
			Assert.True(db.AddModelToModelList(listId, modelId));
			Assert.Equal(new[] { modelId.ToString() }, Column(db.GetModelListModels(listId, DefaultModelList.NonDefault, null), "id"));
			Assert.True(db.RenameModelList(listId, "Best"));
			Assert.Contains("Best", Column(db.GetModelLists(userId), "name"));
			Assert.True(db.RemoveModelFromModelList(listId, modelId));
			Assert.Empty(Column(db.GetModelListModels(listId, DefaultModelList.NonDefault, null), "id"));
			Assert.True(db.RemoveModelList(listId));
			Assert.DoesNotContain("Best", Column(db.GetModelLists(userId), "name"));

			Assert.True(db.AddComponentToCurrentlyOpenLayout("vcid-listed"));
			// The currently-open list is one of the user's default lists, so its id is looked up
			// in the exported ModelList table.
			DataRow open = db.ExportTable("ModelList").Select("defaultListId = 4").Single();
			Assert.Equal(new[] { modelId.ToString() }, Column(db.GetModelListModels((int)open["id"], DefaultModelList.CurrentlyOpen, null), "id"));
			// Testing the connection string in use leaves the open list as it is.
			Assert.True(Paths.TestConnectionString(db.ConnectionString));
			Assert.Equal(new[] { modelId.ToString() }, Column(db.GetModelListModels((int)open["id"], DefaultModelList.CurrentlyOpen, null), "id"));
			// Replacing the open components with the same vcid keeps it listed, so the remove that
			// follows has something to take out.
			Assert.True(db.ReplaceCurrentlyOpenComponents(new[] { "vcid-listed" }));
			Assert.True(db.RemoveComponentFromCurrentlyOpenLayout("vcid-listed"));
			Assert.Empty(Column(db.GetModelListModels((int)open["id"], DefaultModelList.CurrentlyOpen, null), "id"));
		}

		[Fact]
		public void WebSitesComeFromTheRegistryAndTheUser()
		{
			// "Vendor Site" is already listed before this test adds anything.
			Assert.Contains("Vendor Site", Column(db.GetWebSites(), "name"));
			Assert.True(db.AddWebSite("Docs", "http://docs.example/"));
			// AddWebSite returns only success, so the new row's id is looked up in the exported
			// WebSite table.
			DataRow docs = db.ExportTable("WebSite").Select("name = 'Docs'").Single();
			Assert.True(db.RemoveWebSite((int)docs["id"]));
			Assert.DoesNotContain("Docs", Column(db.GetWebSites(), "name"));
		}

		[Fact]
		public void AttributesAreAddedHiddenAndGiveTheirValues()
		{
			IndexedPath("attributes", Vcm("attributes", "a.vcm", Dat("Attributed", "vcid-attr", 1, "Gripper", false, "finish \"Matte\"\n"), null));
			// The dat key finish supplies the values, and the attribute is listed under the
			// capitalised name Finish.
			Assert.Equal(new[] { "Matte" }, Attributes.GetAttributeValues("Gripper", "Components", "finish"));
			Assert.Contains("Finish", Attributes.GetAttributes("Gripper", "Components", true));
			Assert.True(Attributes.SetAttributeHidden("Finish", true));
			// A hidden attribute drops out of the listing called with true.
			Assert.DoesNotContain("Finish", Attributes.GetAttributes("Gripper", "Components", true));
			Assert.True(Attributes.AddAttribute("Coating", "Gripper", "Components"));
			Assert.Contains("Coating", Attributes.GetAttributes("Gripper", "Components", false));
			Assert.Contains("Gripper", Attributes.GetTypes("Components", true));
		}

		[Fact]
		public void RevisionsAndDependenciesAreTracked()
		{
			IndexedPath("rev1", Vcm("rev1", "tool.vcm", Dat("Tool", "vcid-tool", 1, "Tool"), null));
			// The same vcid at revisions 1 and 3, in two paths, gives two models of one lineage.
			IndexedPath("rev2", Vcm("rev2", "tool.vcm", Dat("Tool", "vcid-tool", 3, "Tool"), null));
			// The layout file is indexed as a plain file and is then found by its URL.
			IndexedPath("layout", "cell.vcmx");
			string cell = "file://" + Path.Combine(f.Root, "layout", "cell.vcmx");
			int cellId = db.GetModelIdByUrl(cell);

			DataTable revisions = db.GetModelRevisions(db.GetModelIdByVcid("vcid-tool"));
			// Revisions come newest first, and the older one counts as having problems.
			Assert.Equal(new[] { 3, 1 }, revisions.Rows.Cast<DataRow>().Select(r => (int)r["revision"]).ToArray());
			int oldId = (int)revisions.Rows[1]["id"];
			Assert.True(db.ModelHasProblems(oldId));

			// The layout is declared to need one indexed vcid and one that no file has. The
			// missing one is reported and marks the layout as having problems.
			Resolution.InformModelDependencies(cell, new[] { "vcid-tool", "vcid-missing" }, true);
			// Distinct and OrderBy keep the check from depending on repeated rows or on row order.
			Assert.Equal(new[] { "vcid-missing", "vcid-tool" }, db.GetModelDependencies(cellId).Rows.Cast<DataRow>().Select(r => (string)r["requiredModelVcid"]).Distinct().OrderBy(v => v));
			Assert.Equal("vcid-missing", db.GetMissingDependencies(cellId).Rows.Cast<DataRow>().Single()["requiredModelVcid"]);
			Assert.True(db.ModelHasProblems(cellId));
		}

		[Fact]
		public void RemoteCatalogueIsSynchronizedTwice()
		{
			string dir = f.NewFolder("remote");
			// The catalogue is a components.xml with one component, and its file path is relative
			// to the remote base URL.
			File.WriteAllText(Path.Combine(dir, "components.xml"),
				"<components><vcm_component><name>Conveyor</name><vcid>vcid-conveyor</vcid><revision>4</revision>" +
				"<type>Conveyor</type><model_type>component</model_type><file>lines/conveyor.vcm</file>" +
				"<date_modified>2020-01-02 03:04:05</date_modified><manufacturer>Belt Co</manufacturer></vcm_component></components>");
			int pathId = Paths.AddRemotePath("Remote", "file://" + dir, 60);
			// A second synchronization of the unchanged catalogue must still find the model with
			// the same URL and manufacturer.
			for (int i = 0; i < 2; i++)
			{
				Assert.True(Paths.SynchronizeRemoteDb(pathId, false));
				int id = db.GetModelIdByVcid("vcid-conveyor");
				Assert.True(id > 0, "sync " + i);
				Assert.Equal("file://" + dir + "/lines/conveyor.vcm", db.GetModelUrl(id));
				Assert.Equal("Belt Co", db.GetModel(id).Rows[0]["Manufacturer"]);
			}
			// The next synchronization is due more than 50 minutes ahead, which fits the 60 passed
			// to AddRemotePath.
			Assert.True(Files.GetNextSynchronizationTime() > DateTime.Now.AddMinutes(50));
		}
	}
}
