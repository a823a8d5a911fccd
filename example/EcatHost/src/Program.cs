using System;
using System.IO;
using System.Windows.Forms;
using TelveVo.ModelDb.TypeLib;

namespace EcatHost
{
    /// <summary>
    /// Starts the host window. The optional argument is the folder of models to catalogue.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            ProductVersion version = new ProductVersion(3, 4, 0, "2010", "TelveVo", "English", "unassigned");
            string modelsFolder = args.Length > 0 ? Path.GetFullPath(args[0]) : null;
            InstallerValues.Write(version, AppDomain.CurrentDomain.BaseDirectory, modelsFolder);

            Application.EnableVisualStyles();
            Application.Run(new HostForm(version));
        }
    }
}
