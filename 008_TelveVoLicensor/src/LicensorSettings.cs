/*
 * XML-serialisable settings: whether to use a license server, its name and port, and the installed
 * license strings, written as LicenseCode items inside an InstalledLicenses element.
 */
using System.Xml.Serialization;

namespace TelveVo.Licensor
{
	[XmlRootAttribute]
	public sealed class LicensorSettings
	{
		private bool useLicenseServer;
		private string licenseServerName;
		private int licenseServerPort;
		private string[] installedLicenses;

		/// <summary>
		/// Written as an attribute of the root element, while the other values are child elements.
		/// </summary>
		[XmlAttributeAttribute]
		public bool UseLicenseServer
		{
			get { return this.useLicenseServer; }
			set { this.useLicenseServer = value; }
		}

		[XmlElementAttribute]
		public string LicenseServerName
		{
			get { return this.licenseServerName; }
			set { this.licenseServerName = value; }
		}

		[XmlElementAttribute]
		public int LicenseServerPort
		{
			get { return this.licenseServerPort; }
			set { this.licenseServerPort = value; }
		}

		[XmlArrayAttribute]
		[XmlArrayItemAttribute(typeof(string), ElementName = "LicenseCode")]
		public string[] InstalledLicenses
		{
			get { return this.installedLicenses; }
			set { this.installedLicenses = value; }
		}
	}
}
