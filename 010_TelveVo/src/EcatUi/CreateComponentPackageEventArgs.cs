/*
 * Declares the COM-visible arguments and delegate for a request to build a package from a list of
 * component URIs.
 */
using System.Runtime.InteropServices;
 
namespace TelveVo.EcatUi {
    namespace Events {
            #region CreateComponentPackage
            [ComVisible(true), GuidAttribute("47ABEF11-A9FE-4b54-9C29-8496E39B02C2")]
            public struct CreateComponentPackageEventArgs {
                public string TargetUri;
                public string[] ComponentURIList;
                public string[] TargetPathList;
                public bool Succeeded;
            }
            /// <summary>
            /// The struct is passed by ref, so a handler's writes, such as Succeeded, reach the
            /// caller.
            /// </summary>
            public delegate void CreateComponentPackageEventHandler(object sender, ref CreateComponentPackageEventArgs e);
        #endregion
    }
}
