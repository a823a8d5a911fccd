/*
 * A resource manager that returns the lookup key instead of null for a missing string.
 */
using System.Resources;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace TelveVo
{
	[ComVisible(false)]
	public class DefaultingResourceManager : System.Resources.ResourceManager
	{
		public DefaultingResourceManager(string baseName, Assembly assembly)
			: base(baseName, assembly)
		{
			// ctor
		}

		public override string GetString(string name)
		{
			string result = base.GetString(name);
			// When a resource is missing, the requested name itself is used as the displayed text.
			if ( result == null )
			{
				result = name;
			}// if

			return result;
		}// GetString
	}// class DefaultingResourceManager
}
