using System;
using System.IO;
using Microsoft.Win32;
using TelveVo.ModelDb.TypeLib;

namespace EcatHost
{
    /// <summary>
    /// Writes the registry values that an installer writes, pointing at the folder that holds the
    /// built assemblies and the template modeldb.sdf.
    /// </summary>
    public static class InstallerValues
    {
        public static void Write(ProductVersion version, string binFolder, string modelsFolder)
        {
            string key = @"HKEY_LOCAL_MACHINE\SOFTWARE\TelveVo\" + version.InternalVersion;
            // The control loads the database type from "file|type" and resolves its dependencies
            // from EcatPath; the database copies its template from VcIndexerDir.
            Registry.SetValue(key, "DbAssembly", Path.Combine(binFolder, "TelveVo.ModelDb.dll") + "|TelveVo.ModelDb.Db");
            Registry.SetValue(key, "EcatPath", binFolder);
            Registry.SetValue(key, "VcIndexerDir", binFolder);
            if (modelsFolder != null)
            {
                // The eCat paths of the host: a name and the folder's URL.
                Registry.SetValue(key + @"\eCat\Paths", "Models", new Uri(modelsFolder).AbsoluteUri);
            }
        }
    }
}
