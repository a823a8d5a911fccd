/*
 * A generic file wrapper that reports its category as a component package and takes its attributes
 * unchanged from the base class.
 */
using System.Collections.Generic;
using TelveVo.ModelDb.TypeLib;

#pragma warning disable 1591

namespace TelveVo.ModelDb.ModelInfoContainers
{
	class VcpFile : GenericFile
	{
		public VcpFile(string fileName, Helpers helpers)
			: base(fileName, helpers)
		{
		}

		public override CategoryId CategoryId
		{
			get { return CategoryId.ComponentPackage; }
		}

		protected override Dictionary<string, string> GetAttributes()
		{
			return base.GetAttributes();
		}
	}
}
