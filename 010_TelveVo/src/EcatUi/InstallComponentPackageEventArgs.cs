/*
 * Declares the COM-visible arguments for installing a package from a URI. Its ref delegate lets a
 * handler report the installed count and URIs.
 */
using System;
using System.Runtime.InteropServices;

namespace TelveVo.EcatUi {
    namespace Events {
        #region InstallComponentPackage
        [ComVisible(true), GuidAttribute("0F5EE391-6A66-43c0-9E94-99ECF5FECD66")]
        public struct InstallComponentPackageEventArgs {
            public string Uri;
            public Int64 NumberOfComponentInstalled;
            public string[] InstalledComponentUris;
        }

        public delegate void InstallComponentPackageEventHandler(object sender, ref InstallComponentPackageEventArgs e);
        #endregion
    }
}
