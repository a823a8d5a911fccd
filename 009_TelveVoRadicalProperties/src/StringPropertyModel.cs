namespace TelveVo.Radical.Properties
{
	/// <summary>
	/// Represents a String value that may have more than one line of text.
	/// </summary>
	internal class StringPropertyModel : CompositePropertyModel
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="StringPropertyModel"/>.
		/// </summary>
		/// <param name="parent">
		/// Parent of this <see cref="StringPropertyModel"/>.
		/// </param>
		/// <param name="property">
		/// The underlying VC IvcProperty.
		/// </param>
		public StringPropertyModel(PropertyTreeViewModel parent, vcCOM.IvcProperty property)
			: base(parent, property)
		{
		}

		/// <summary>
		/// Loads the child nodes of this control.
		/// </summary>
		protected override void LoadChildren()
		{
			// The only child is one text editor bound to this property's value.
			this.Children.Add(new TextEditorModel(this));
		}

		/// <summary>
		/// Gets a textual representation of the value of this property.
		/// </summary>
		public override string StringValue
		{
			// The cast fails on a non-string value, and a null value makes Characters and Lines
			// throw.
			get { return (string)this.Value; }
		}

		/// <summary>
		/// Gets the number of characters in the string.
		/// </summary>
		public int Characters
		{
			get { return this.StringValue.Length; }
		}

		/// <summary>
		/// Gets the number of newline-delimited lines in the string.
		/// </summary>
		public int Lines
		{
			// The count is the number of '\n' plus one, so "" gives 1 and "a\nb\n" gives 3. A
			// "\r\n" pair counts once, because only '\n' splits.
			get { return this.StringValue.Split('\n').Length; }
		}

		/// <summary>
		/// Gets a string summarizing what is contained in a property (such as the number of
		/// items in a list).
		/// </summary>
		public override string Summary
		{
			// Lines comes before Characters to match the order of the two placeholders in the
			// resource.
			get { return string.Format(Properties.Resources.LongStringSummary, this.Lines, this.Characters); }
		}

		/// <summary>
		/// Raises the <see cref="PropertyModel.ValueChanged"/> event.
		/// </summary>
		protected override void OnValueChanged()
		{
			base.OnValueChanged();
			// Every one of these is derived from Value, so each must be raised again or bindings
			// keep showing stale counts.
			this.OnPropertyChanged("StringValue");
			this.OnPropertyChanged("Characters");
			this.OnPropertyChanged("Lines");
			this.OnPropertyChanged("Summary");
		}
	}
}
