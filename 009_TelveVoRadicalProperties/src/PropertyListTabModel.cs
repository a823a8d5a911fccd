using System.ComponentModel;

namespace TelveVo.Radical.Properties
{
    internal class PropertyListTabModel : INotifyPropertyChanged
    {
        private CompositePropertyList propertyList;
        private string caption;
        private bool containsMainProperties;
        private bool showSubProperties;

        /// <summary>
        /// Notifies even when the value is unchanged.
        /// </summary>
        public string Caption { get { return caption; } set { caption = value; OnPropertyChanged("Caption"); } }

        public CompositePropertyList Properties { get { return propertyList; } }

        /// <summary>
        /// Tell if the list of properties contains the main properties.
        /// </summary>
        public bool ContainsMainProperties { get { return containsMainProperties; } set { containsMainProperties = value; OnPropertyChanged("ContainsMainProperties"); } }

        /// <summary>
        /// Tell if this section contains child properties (element's properties).
        /// If false, this is a composite view and sub properties are base properties.
        /// </summary>
        public bool ShowSubProperties { get { return showSubProperties; } set { showSubProperties = value; OnPropertyChanged("ShowSubProperties"); } }

        /// <summary>
        /// Empties the shared list so the property models it holds are no longer referenced from
        /// this tab.
        /// </summary>
        public void Detach()
        {
            this.propertyList.Clear();
        }

        public PropertyListTabModel(string caption)
        {
            this.caption = caption;
            this.propertyList = new CompositePropertyList();
            this.containsMainProperties = false;
            // A new tab shows element sub-properties and is not the main section until told so.
            this.showSubProperties = true;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
