/*
 * Declares the COM-visible arguments naming a model URI with arrays of attribute names and values,
 * plus their delegate.
 */
using System;
using System.Runtime.InteropServices;

namespace TelveVo.EcatUi {
    namespace Events {
        [ComVisible(true), GuidAttribute("88CC883B-CFF2-4dd0-8C8E-BFC725C5744E")]
        public struct ModifyAttributeEventArgs {
            public string Uri;
            public string[] AttributeNames;
            public string[] AttributeValues;
        }
        public delegate void ModifyAttributeEventHandler(object sender, ModifyAttributeEventArgs e);
    }
}
