/*
 * Declares the COM-visible arguments naming a context command and the model URI and VCID it
 * targets, plus their delegate.
 */
using System.Runtime.InteropServices;

namespace TelveVo.EcatUi
{
    namespace Events
    {
        #region RunModelContextCommand
        [ComVisible(true), GuidAttribute("E352A9BA-0542-47bc-B868-EA9EEAA901DD")]
        public struct RunModelContextCommandEventArgs
        {
            public string CommandName;
			public string ModelUri;
			public string ModelVcid;
		}

        public delegate void RunModelContextCommandEventHandler(object sender, RunModelContextCommandEventArgs e);
        #endregion
    }
}
