// Stand-in for the old DotNetZip namespace Ionic.Utils.Zip: only the members TelveVo.ModelDb
// calls, handing on to the served DotNetZip package (namespace Ionic.Zip).
using System;
using System.IO;

namespace Ionic.Utils.Zip
{
	public class ZipFile : IDisposable
	{
		private readonly Ionic.Zip.ZipFile zip;

		private ZipFile(Ionic.Zip.ZipFile zip)
		{
			this.zip = zip;
		}

		public static ZipFile Read(string fileName)
		{
			return new ZipFile(Ionic.Zip.ZipFile.Read(fileName));
		}

		public string Name
		{
			get { return zip.Name; }
		}

		/// <summary>
		/// Writes the named entry's content to the stream; throws when there is no such entry.
		/// </summary>
		public void Extract(string entryName, Stream outputStream)
		{
			Ionic.Zip.ZipEntry entry = zip[entryName];
			if (entry == null)
			{
				throw new ArgumentException("No entry " + entryName + " in " + zip.Name);
			}
			entry.Extract(outputStream);
		}

		public void Dispose()
		{
			zip.Dispose();
		}
	}
}
