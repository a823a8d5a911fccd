/*
 * Builds a bindable list of a report's data entries, one ReportItemModel per entry of the report's
 * Data list, each carrying a readable description. The model listens to the report itself and
 * rebuilds the whole list when Data changes. Each item listens to its own entry and asks
 * BuildDescription for fresh text. Model supplies the PropertyChanged plumbing and the Values
 * collection that views bind to, and ReportModel adds two view settings that raise change notices
 * when set.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;

using System.Windows.Controls;
using System.Windows;
using Microsoft.Win32;
using vcCOM;


using Syncfusion.Windows.Forms.Chart;

using TelveVo.Radical;
using TelveVo.Radical.Reports;

namespace Reporting
{
    /// <summary>
    /// Base for models bound by WPF views: it raises PropertyChanged by name and exposes the items
    /// as an ObservableCollection, so additions and removals reach bindings as well.
    /// </summary>
    [global::System.Runtime.InteropServices.ComVisibleAttribute(false)]
    abstract class Model: INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
        #endregion

        public abstract ObservableCollection<ReportItemModel> Values
        {
            get;
        }
    }

    class ReportModel: Model, vcCOM.IvcPropertyListListener
    {
        private string name;
        private vcCOM.IvcPropertyListListener Listener;
        private vcCOM.IvcPropertyList2 report;
        /// <summary>
        /// The Data list property, kept so BuildDescription can look up which template each entry
        /// was made from.
        /// </summary>
        private vcCOM.IvcPropertyListListProperty scheme_property;
        private int propertyPaneImageIndex = 1;
        private ObservableCollection<ReportItemModel> Items;
        private System.Windows.Visibility gantt_option_visibility = System.Windows.Visibility.Collapsed;

        public ReportModel(string name, vcCOM.IvcPropertyList2 rep)
        {
            this.name = name;
            this.report = rep;
            this.scheme_property = (vcCOM.IvcPropertyListListProperty)rep.getPropertyObject("Data");
            Items = new ObservableCollection<ReportItemModel>();
            BuildList();
            this.Listener = this;
            vcCOM.IvcEventPropertyList ms = rep as vcCOM.IvcEventPropertyList;
            try
            {
                ms.addListener(ref Listener);
            }
            catch(Exception ex)
            {
                Console.WriteLine(ex.ToString());
            }
        }


        /// <summary>
        /// Chooses the text by the name of the template the entry was made from; any template not
        /// handled below returns its own name.
        /// </summary>
        public string BuildDescription(int i, vcCOM.IvcPropertyList2 item)
        {
            vcCOM.IvcPropertyListTemplate template = this.scheme_property.GetTemplateFromValue(item);
            switch (template.Name)
            {
                case "ReportComponentProperty":
                    vcCOM.IvcProperty sname_obj = item.getPropertyObject("Property");
                    if (sname_obj == null)
                        return "Undefined (Component Property)";
                    string sname = (string)sname_obj.Value;
                    // Text before the first "::" is the component and the rest is the property:
                    // "Robot::Speed" gives "Robot" Property "Speed", and "A::B::C" splits into A
                    // and B::C.
                    int sindex = sname.IndexOf("::");
                    if (sindex == -1)
                    {
                        sname = "Undefined (Component Property)";
                    }
                    else
                    {
                        //Write what a property assigned...
                        string s1 = sname.Substring(0, sindex);
                        string s2 = sname.Substring(sindex + 2);
                        sname = string.Concat(new string[] { "\"", s1, "\" Property \"", s2, "\"" });
                    }
                    return sname;
                case "ReportComponentState":
                    vcCOM.IvcProperty cname_obj = item.getPropertyObject("Component");
                    if (cname_obj == null)
                        return "Undefined (Component State)";
                    string cname = (string)cname_obj.Value;
                    string description;
                    // An empty component name is reported as undefined.
                    if (cname == "")
                        description = "Undefined (Component State)";
                    else
                        description = "\"" + cname + "\" State";
                    return description;
                case "ReportAllComponentsProperty":
                    string scname = "";
                    vcCOM.IvcProperty scname_obj = item.getPropertyObject("Property");
                    if (scname_obj == null)
                        return "Undefined (property at all components)";
                    string scname_r = (string)scname_obj.Value;
                    int scname_i = scname_r.IndexOf("::");
                    if (scname_i == -1)
                        scname = "Undefined (property at all components)";
                    else
                    {
                        vcCOM.IvcProperty scdisplay_obj = item.getPropertyObject("DisplayMode");
                        // DisplayMode picks the wording: 1 per component, 2 sum, 3 average, and
                        // any other mode leaves the text empty. For example, "Robot::Speed" with
                        // mode 3 gives "Speed" All Components Average.
                        int scdisplay = (int)scdisplay_obj.Value;
                        string cname1 = scname_r.Substring(0, scname_i);
                        string ppname1 = scname_r.Substring(scname_i + 2);

                        if (scdisplay == 1)
                            scname = "\"" + ppname1 + "\" At All Components";
                        if (scdisplay == 2)
                            scname = "\"" + ppname1 + "\" All Components Sum";
                        if (scdisplay == 3)
                            scname = "\"" + ppname1 + "\" All Components Average";
                    }
                    return scname;
                case "ReportGanttPartFlow":
                    vcCOM.IvcProperty gcname_obj = item.getPropertyObject("Component");
                    if (gcname_obj == null)
                        return "Undefined (gantt)";
                    string gcname = (string)gcname_obj.Value;
                    string gdescription;
                    // Unlike the state case, an empty component here reads "No property assigned"
                    // rather than undefined.
                    if (gcname == "")
                        gdescription = "No property assigned";
                    else
                        gdescription = "\"" + gcname + "\" As Gantt Input/Output";
                    return gdescription;
            }

            return template.Name;
        }

        /// <summary>
        /// Clears and refills Items in place rather than replacing the collection, so views bound
        /// to Values see the change; each item's index is its position in Data at the time of the
        /// rebuild.
        /// </summary>
        private void BuildList()
        {
            this.Items.Clear();
            vcCOM.IvcPropertyListListProperty Data = (vcCOM.IvcPropertyListListProperty)report.getPropertyObject("Data");

            for (int i = 0; i < Data.ValueCount; i++)
            {
                vcCOM.IvcPropertyList2 ldata = (vcCOM.IvcPropertyList2)Data.GetExtendedValueAt(i);
                string description = BuildDescription(i, ldata);
                ReportItemModel item = new ReportItemModel(this, ldata, i, description);
                this.Items.Add(item);
            }
        }

        public override ObservableCollection<ReportItemModel> Values
        {
            get { return this.Items; }
        }

        /// <summary>
        /// Starts at 1, and the setter raises PropertyChanged even when the value is unchanged.
        /// </summary>
        public int PropertyPaneImageIndex
        {
            get
            {
                return this.propertyPaneImageIndex;
            }
            set
            {
                this.propertyPaneImageIndex = value;
                this.OnPropertyChanged("PropertyPaneImageIndex");
            }
        }

        /// <summary>
        /// Starts collapsed; like the image index, setting it always notifies bindings.
        /// </summary>
        public System.Windows.Visibility GanttOptionVisibility
        {
            get
            {
                return this.gantt_option_visibility;
            }
            set
            {
                this.gantt_option_visibility = value;
                this.OnPropertyChanged("GanttOptionVisibility");
            }
        }

        #region IvcPropertyListListener Members

        public void notifyPropertyCreated(string name)
        {

        }

        public void notifyPropertyDeleted(string name)
        {
            
        }

        /// <summary>
        /// Only a change to Data rebuilds the list, creating new item models for every entry.
        /// </summary>
        public void notifyPropertyValueChanged(string name, object value)
        {
            if (name == "Data")
            {
                BuildList();
            }
        }
        #endregion
    }
}
