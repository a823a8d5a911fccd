using System;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Text;
using Microsoft.Win32;
using TelveVo.ModelDb;
using TelveVo.ModelDb.TypeLib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TelveVo.ModelDb.Tests
{
	/// <summary>
	/// Sets the machine up as the installer would, in a registry and folders of its own: Mono's
	/// registry in a temp folder (MONO_REGISTRY_PATH, set before the first registry access), the
	/// value VcIndexerDir naming the folder of the built template modeldb.sdf, and a product
	/// version no other test uses, so the database lands in its own public data folder.
	/// </summary>
	public sealed class ModelDbFixture : IDisposable
	{
		public static readonly ProductVersion Version = new ProductVersion(9, 411, 0, "2099", "TelveVoModelDbTests", "English", "unassigned");
		public const string RegistryKey = @"HKEY_LOCAL_MACHINE\Software\TelveVo\9.411";

		public readonly string Root = Path.Combine(Path.GetTempPath(), "TelveVo.ModelDb.Tests-" + Guid.NewGuid().ToString("N"));
		public readonly string DataFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "TelveVo", "9.411");
		public readonly string DocumentsFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "TelveVoModelDbTests");
		public readonly Db Db;

		public ModelDbFixture()
		{
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
			Registry.SetValue(RegistryKey, "VcIndexerDir", Path.GetDirectoryName(new Uri(typeof(Db).Assembly.CodeBase).LocalPath));
			Registry.SetValue(RegistryKey + @"\eCat\WebSites", "Vendor Site", "http://vendor.example/");
			Cleanup();
			Db = new Db(Version);
			Db.InitializeUser();
		}

		public string NewFolder(string name)
		{
			string dir = Path.Combine(Root, name);
			Directory.CreateDirectory(dir);
			return dir;
		}

		/// <summary>
		/// A model package: a zip holding component.dat, and icon.tga when given.
		/// </summary>
		public static void WriteVcm(string file, string componentDat, byte[] icon)
		{
			using (ZipArchive zip = ZipFile.Open(file, ZipArchiveMode.Create))
			{
				using (StreamWriter w = new StreamWriter(zip.CreateEntry("component.dat").Open(), new UTF8Encoding(false)))
				{
					w.Write(componentDat);
				}
				if (icon != null)
				{
					using (Stream s = zip.CreateEntry("icon.tga").Open())
					{
						s.Write(icon, 0, icon.Length);
					}
				}
			}
		}

		/// <summary>
		/// An uncompressed 24-bit Targa image of 2x2 pixels, rows bottom-up: red, red; white, red.
		/// The top-left colour (white) is the one the catalogue makes transparent.
		/// </summary>
		public static byte[] Tga()
		{
			byte[] tga = new byte[18 + 12];
			tga[2] = 2;
			tga[12] = 2;
			tga[14] = 2;
			tga[16] = 24;
			byte[] pixels = { 0, 0, 255, 0, 0, 255, 255, 255, 255, 0, 0, 255 };
			pixels.CopyTo(tga, 18);
			return tga;
		}

		private void Cleanup()
		{
			foreach (string dir in new string[] { DataFolder, DocumentsFolder })
			{
				if (Directory.Exists(dir))
				{
					Directory.Delete(dir, true);
				}
			}
		}

		public void Dispose()
		{
			Db.Dispose();
			Cleanup();
			Directory.Delete(Root, true);
		}
	}
}
