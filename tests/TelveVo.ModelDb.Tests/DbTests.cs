using System;
using System.Data;
using System.IO;
using TelveVo.ModelDb;
using TelveVo.ModelDb.TypeLib;
using Xunit;

namespace TelveVo.ModelDb.Tests
{
	public class DbTests : IClassFixture<ModelDbFixture>
	{
		private readonly ModelDbFixture f;
		private readonly Db db;

		public DbTests(ModelDbFixture fixture)
		{
			f = fixture;
			db = fixture.Db;
		}

		[Fact]
		public void StartCopiesTheTemplateAndAddsTheProductVersion()
		{
			Assert.True(db.IsInitialized);
			Assert.True(File.Exists(Path.Combine(f.DataFolder, "modeldb.sdf")));
			DataTable versions = db.GetProductVersions();
			Assert.Single(versions.Select("versionmajor = 9 and versionminor = 411"));
		}
	}
}
