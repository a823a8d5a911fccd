using System;
using System.Collections.Generic;
using Microsoft.Win32;
using System.Runtime.Serialization;
using System.Windows.Forms;

namespace TelveVo.EcatUi{
    /// <summary>
	/// A struct that stores important information about the view state of the ECAT control.
	/// This contains the selection states of the tree/lists, the selected primary/secondary groupings and the state of the list display.
	/// This does not store the saved settings of which columns are visible and the column order.  That information is in an ECAT setting.
	/// </summary>
	[Serializable]
    internal struct EcatViewState {
        public string Filter;
        public List<string> VisibleRootNodes;
        public List<string> OpenNodes;
        public string PrimaryGrouping;
        public string SecondaryGrouping;
        public View ModelView;
        public string SelectedEcatTreeNode;
        /// <summary>
        /// Display order of the list columns, one index per column.
        /// </summary>
        public List<int> columnDisplayIndices;
        /// <summary>
        /// OptionalField lets state saved before this field existed still deserialize, leaving it
        /// false.
        /// </summary>
        [OptionalField]
        public bool clearFilterOnFolderChange;
    }
}
