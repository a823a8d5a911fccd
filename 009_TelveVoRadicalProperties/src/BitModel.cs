namespace TelveVo.Radical.Properties
{
	using System.ComponentModel;
	using System.Windows.Media;

	/// <summary>
	/// Represents a single bit in a BitPattern value.
	/// </summary>
	internal class BitModel : INotifyPropertyChanged
	{
		/// <summary>
		/// Static, so every bit shares the same two brushes for its set and unset look.
		/// </summary>
		private static Brush set = new LinearGradientBrush(Color.FromRgb(0x60, 0x60, 0x60), Colors.Black, 90.0);
		private static Brush unset = new LinearGradientBrush(Colors.LightGray, Colors.White, 90.0);

		private BitPatternPropertyModel owner;
		private int bit;
		private bool currentValue;

		/// <summary>
		/// Initializes a new instance of the <see cref="BitModel"/>.
		/// </summary>
		/// <param name="owner">
		/// The parent <see cref="BitPatternPropertyModel"/>.
		/// </param>
		/// <param name="bit">
		/// The bit that this <see cref="BitModel"/> accounts for.
		/// </param>
		public BitModel(BitPatternPropertyModel owner, int bit)
		{
			this.owner = owner;
			this.bit = bit;
			// The bit is a mask, not an index: with bit 4 and an owner value of 6, this starts as
			// true. The owner's value must be an int or the cast throws.
			this.currentValue = (((int)owner.Value & bit) != 0);
			// This subscription is never removed, so the owner keeps this model alive for as long
			// as the owner lives.
			this.owner.PropertyChanged += new PropertyChangedEventHandler(this.owner_PropertyChanged);
		}

		/// <summary>
		/// Gets or sets the value.
		/// </summary>
		public bool Value
		{
			get
			{
				return this.currentValue;
			}

			set
			{
				this.currentValue = value;
				// Clear the mask, then put it back only if set. With owner 7 and bit 2, false
				// gives 7 & ~2 = 5 and true gives 5 | 2 = 7. All other bits keep their value.
				int newValue = (int)this.owner.Value & ~this.bit;
				if (this.currentValue)
				{
					newValue |= this.bit;
				}

				// The setter raises nothing itself; the owner's "Value" change comes back through
				// owner_PropertyChanged, which re-reads the bit and notifies bindings.
				this.owner.Value = newValue;
			}
		}

		/// <summary>
		/// Gets the appropriate color for the current value.
		/// </summary>
		public Brush BitColor
		{
			get
			{
				if (!this.Value)
				{
					return unset;
				}
				else
				{
					return set;
				}
			}
		}

		/// <summary>
		/// Handles the PropertyChanged event of the owner control.  Causes the
		/// display of this <see cref="BitModel"/> to also update itself.
		/// </summary>
		/// <param name="sender">
		/// The object that originated the event.
		/// </param>
		/// <param name="e">
		/// The <see cref="PropertyChangedEventArgs"/> instance containing information about the event.
		/// </param>
		private void owner_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == "Value")
			{
				// Re-read from the owner so edits made through other bits or elsewhere show here
				// too. BitColor depends on Value, so both are raised.
				this.currentValue = (((int)this.owner.Value & this.bit) != 0);
				this.OnPropertyChanged("Value");
				this.OnPropertyChanged("BitColor");
			}
		}

		#region INotifyPropertyChanged Members

		/// <summary>
		/// Occurs when a property value changes.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Handles the change of a property value.  Fires the appropriate event.
		/// </summary>
		/// <param name="propertyName">
		/// Name of the property.
		/// </param>
		private void OnPropertyChanged(string propertyName)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		#endregion
	}
}
