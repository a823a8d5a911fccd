namespace TelveVo.Radical.Properties
{
	using System.Collections.ObjectModel;
	using System.ComponentModel;

	/// <summary>
	/// Keeps track of the tabs in a <see cref="PropertyTabControl"/> control.
	/// </summary>
	internal class TopLevelPropertyTabModel : INotifyPropertyChanged
	{
		/// <summary>
		/// This collection is never replaced, because the tab control binds to it; callers clear
		/// and refill it instead.
		/// </summary>
		private ObservableCollection<PropertyListTabModel> tabs;

		/// <summary>
		/// Initializes a new instance of the <see cref="TopLevelPropertyTabModel"/>.
		/// </summary>
		public TopLevelPropertyTabModel()
		{
			this.tabs = new ObservableCollection<PropertyListTabModel>();
		}

		/// <summary>
		/// Gets the tab list for the control.
		/// </summary>
		public ObservableCollection<PropertyListTabModel> Tabs
		{
			get { return this.tabs; }
		}

		/// <summary>
		/// Detaches all child controls.
		/// </summary>
		public void Detach()
		{
			// Callers run this before clearing Tabs, so every old tab is detached before it is
			// dropped.
			foreach (PropertyListTabModel list in this.tabs)
			{
				list.Detach();
			}
		}

		#region INotifyPropertyChanged Members

		/// <summary>
		/// Occurs when a property value changes.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raises the <see cref="PropertyChanged"/> event.
		/// </summary>
		/// <param name="propertyName">
		/// The name of the property whose value changed.
		/// </param>
		protected void OnPropertyChanged(string propertyName)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		#endregion
	}
}
