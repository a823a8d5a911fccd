/*
 * Wraps one entry of a report's Data list for display and keeps its description text current. It
 * registers itself as a listener on the entry's property list. Any value change there asks the
 * owning ReportModel to rebuild the text, then raises PropertyChanged for Name so that bound views
 * refresh.
 */
using System;
using System.ComponentModel;

using System.Windows.Controls;
using System.Windows;
using Microsoft.Win32;
using vcCOM;

namespace Reporting
{
    [System.Runtime.InteropServices.ComVisibleAttribute(false)]
    class ReportItemModel : vcCOM.IvcPropertyListListener, INotifyPropertyChanged
    {
        /// <summary>
        /// A field is needed because addListener takes its argument by ref.
        /// </summary>
        private vcCOM.IvcPropertyListListener Listener;
        private ReportModel m_model;
        private vcCOM.IvcPropertyList2 m_item;
        private int m_index;
        private string m_name;

        public int Index
        {
            get { return m_index; }
        }

        public string Name
        {
            get { return m_name; }
        }

        public vcCOM.IvcPropertyList2 PropertyList
        {
            get { return m_item; }
        }

        public ReportItemModel(ReportModel model, vcCOM.IvcPropertyList2 item, int index, string name)
        {
            m_model = model;
            m_item = item;
            m_index = index;
            m_name = name;
            this.Listener = this;
            vcCOM.IvcEventPropertyList ms = m_item as vcCOM.IvcEventPropertyList;
            try
            {
                // If the entry lacks the event interface, ms is null; the resulting exception is
                // only logged, and the name will then never update.
                ms.addListener(ref Listener);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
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
        /// Rebuilds the name for any changed property, not only for those the description uses.
        /// </summary>
        public void notifyPropertyValueChanged(string name, object value)
        {
            m_name = m_model.BuildDescription(m_index, m_item);
            OnPropertyChanged("Name");
        }
        #endregion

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
    }
}
