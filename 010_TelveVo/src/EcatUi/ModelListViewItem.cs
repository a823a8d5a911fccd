/*
 * Builds one list view row for a model from a DataRow. Visible columns become the item text and
 * subitems. Underscore-prefixed columns supply the database id and category, and well-known
 * attributes form the tool tip. The URL is queried on first read. Problems and the tool tip
 * refresh through UpdateProblems and then UpdateToolTip.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using System.Windows.Forms;
using TelveVo.ModelDb.TypeLib;

namespace TelveVo.EcatUi {
    class ModelListViewItem : ListViewItem {

        private int id;                     // Id in ECAT database tables
        private CategoryId categoryId;
        private string fileName;
        public bool HasProblems { get { return hasProblems; } set {hasProblems = value;} }
        public int Id { get { return id; } set { id = value; } }
        public CategoryId CategoryId { get { return categoryId; } set { categoryId = value; } }
        public string FileName { get { return fileName; } set { fileName = value; } }
        /// <summary>
        /// Queried by id only on first read and cached after that. A null result is queried again
        /// on the next read, and the setter can prefill the value.
        /// </summary>
        public string Url{ get {
            if (url == null)
                url = ecatUc.Db.GetModelUrl(id);
            return url;
        } set { url = value; } }

        private EcatUserControl ecatUc;
        private DataRow dr;
        private bool hasProblems;
        internal int RealIndex;
        private string basicToolTipText;
        private string url;

        #region UpdateProblems
        /// <summary>
        /// Queries the database on every call and caches the answer; call this before
        /// UpdateToolTip.
        /// </summary>
        public bool UpdateProblems() {
            hasProblems = ecatUc.Db.ModelHasProblems(id);
            return hasProblems;
        }
        #endregion

        #region UpdateToolTip
        /// <summary>
        /// Appends the conflict line to the cached basic text when HasProblems is set. It returns
        /// true only if the text changed, so a repeated call with the same flag returns false.
        /// </summary>
        public bool UpdateToolTip() {
            bool retVal;
            string oldToolTipText = this.ToolTipText;
            if (HasProblems) {
                ToolTipText = basicToolTipText + Environment.NewLine + EcatUc.ToolTipModelConflict;
            } else {
                ToolTipText = basicToolTipText;
            }
            if (oldToolTipText != ToolTipText)
                retVal = true;
            else
                retVal = false;

            return retVal;
        }
        #endregion

        #region ModelListViewItem
        /// <summary>
        /// The row must contain _Id_0_, _CategoryId_0_, File Name_0_ and every column that
        /// BuildToolTip reads; a missing name throws.
        /// </summary>
        public ModelListViewItem(EcatUserControl ecatUc, DataRow dr, DataColumnCollection columns) {
            id = -1;
            this.dr = dr;
            this.ecatUc = ecatUc;

            bool first = true;
            // mapping from model attribute column names to listview subitem indexes
            Dictionary<string, int> subItemIndex = new Dictionary<string, int>();
            foreach (DataColumn column in columns) {
                // Underscore-prefixed columns are hidden data, read by name after the loop.
                if (column.Caption.StartsWith("_"))
                    continue;
                // Extract the part of the column name that corresponds to attribute name, if there are multiple
                // column names mapping to same attribute, last part is just discarded, so attribute NAME_0
                // is in first column and NAME_1 in the second column
                string columnName = ModelListView.colIndex.Replace(column.Caption, "");
                object value = dr[column.Ordinal];
                // A repeated attribute overwrites the earlier cell only when its value is
                // non-empty, and DBNull prints as empty. For example, if Name is "A" and a later
                // Name is "" or null, Text stays "A".
                if (subItemIndex.ContainsKey(columnName)) {
                    int index = subItemIndex[columnName];
                    if (value.ToString() != "") {
                        if (index < 0)
                            Text = value.ToString();
                        else
                            SubItems[index].Text = value.ToString();
                    }
                    continue;
                }
                // The first visible column becomes Text, recorded as -1 so that repeats write
                // Text.
                if (first) {
                    first = false;
                    Text = value.ToString();
                    subItemIndex.Add(columnName, -1);
                } else {
                    // SubItems already holds the item text at position 0, so the first extra
                    // column lands at index 1.
                    subItemIndex.Add(columnName, SubItems.Count);
                    SubItems.Add(value.ToString());
                }
            }
            // These casts require int-typed columns.
            id = (int)dr["_Id_0_"];
            Name = id.ToString();
            categoryId = (CategoryId)(int)dr["_CategoryId_0_"];
            fileName = (dr["File Name_0_"] != DBNull.Value) ? (string)dr["File Name_0_"] : "";

            // The item starts with the image keyed "loading" and no problems flagged.
            ImageIndex = -1;
            ImageKey = "loading";
            hasProblems = false;

            // Build and set tool tip text for the item
            BuildToolTip(dr);
        }
        #endregion

        #region BuildToolTip
        /// <summary>
        /// The tool tip starts with the name. The description follows only if it is non-empty and
        /// differs from the name, then comes one labelled line per non-empty attribute. For
        /// example, name and description both "Gripper" with Type "Tool" gives two lines:
        /// "Gripper", then the Type label, ": " and "Tool".
        /// </summary>
        private void BuildToolTip(DataRow dr) {
            StringBuilder toolTip = new StringBuilder();
            string name = ecatUc.helpers.DefaultString(dr["Name_0_"], "");
            string desc = ecatUc.helpers.DefaultString(dr["Description_0_"], "");
            toolTip.Append(name);
            if (desc.Length > 0 && !name.Equals(desc))
                toolTip.Append(System.Environment.NewLine + desc);
            // Add relevant "well-known" attribute values to the tool tip
            string type = ecatUc.helpers.DefaultString(dr["Type_0_"], "");
            if (type.Length > 0)
                toolTip.Append(System.Environment.NewLine + AttributeNames.Type + ": " + type);
            string industry = ecatUc.helpers.DefaultString(dr["Industry_0_"], "");
            if (industry.Length > 0)
                toolTip.Append(System.Environment.NewLine + AttributeNames.Industry + ": " + industry);
            string manufacturer = ecatUc.helpers.DefaultString(dr["Manufacturer_0_"], "");
            if (manufacturer.Length > 0)
                toolTip.Append(System.Environment.NewLine + AttributeNames.Manufacturer + ": " + manufacturer);
            string load = ecatUc.helpers.DefaultString(dr["Max Payload_0_"], "");
            if (load.Length > 0)
                toolTip.Append(System.Environment.NewLine + AttributeNames.Max_Payload + ": " + load);
            string company = ecatUc.helpers.DefaultString(dr["Author Company_0_"], "");
            if (company.Length > 0)
                toolTip.Append(System.Environment.NewLine + AttributeNames.Author_Company + ": " + company);
            string revision = ecatUc.helpers.DefaultString(dr["Revision_0_"], "");
            if (revision.Length > 0)
                toolTip.Append(System.Environment.NewLine + AttributeNames.Revision + ": " + revision);

            // Kept so that UpdateToolTip can add or drop the conflict line without rereading the
            // row.
            basicToolTipText = toolTip.ToString();
            this.ToolTipText = basicToolTipText;
        }
        #endregion
    }
}
