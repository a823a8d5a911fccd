namespace TelveVo.Radical.Properties
{
	using System.ComponentModel;

	/// <summary>
	/// A model representing a text editor.
	/// </summary>
	internal class TextEditorModel : PropertyEditorModel
	{
		/// <summary>
		/// Gets or sets the @Text attribute of the text editor.
		/// </summary>
		public string Text
		{
			get { return (string)this.Owner.Value; }
			// Writes go straight to the owner. Text is raised again only when the owner reports
			// that Value changed.
			set { this.Owner.Value = value; }
		}

		public bool IsReadOnly { get { return this.Owner.IsReadOnly; } }

		/// <summary>
		/// Initializes a new instance of the <see cref="TextEditorModel"/>.
		/// </summary>
		/// <param name="property">
		/// Property that this <see cref="TextEditorModel"/> belongs to.
		/// </param>
		public TextEditorModel(PropertyModel property)
			: base(property)
		{
			// This handler is never unsubscribed, so the editor lives as long as its owner.
			this.Owner.PropertyChanged += new PropertyChangedEventHandler(this.Owner_PropertyChanged);
		}

		/// <summary>
		/// Handles the PropertyChanged event of the Owner control.
		/// </summary>
		/// <param name="sender">
		/// The source of the event.
		/// </param>
		/// <param name="e">
		/// The <see cref="PropertyChangedEventArgs"/> instance containing the event data.
		/// </param>
		private void Owner_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Value")
			{
				// Text only mirrors the owner's Value, so a Value change is the only trigger
				// needed.
				this.OnPropertyChanged("Text");
			}
		}
	}
}
