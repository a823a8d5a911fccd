/*
 * Declares a delegate for visible-item change notifications using plain EventArgs.
 */
using System;

namespace TelveVo.EcatUi{
namespace ListViewEx {
        public delegate void VisibleItemsChangedEventHandler(object sender, EventArgs e);
    }
}
