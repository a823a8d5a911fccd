/*
 * Shows a four-component vector property as a node with X, Y, Z and W children. Each child reads
 * and writes one element of the property's double array, and the node's summary shows all four
 * components.
 */
namespace TelveVo.Radical.Properties
{
	internal class VectorPropertyModel : CompositePropertyModel
	{
		/// <summary>
		/// Each member's number is the index of its element in the value array.
		/// </summary>
		private enum VectorPart { X = 0, Y = 1, Z = 2, W = 3 };

		private class VectorPartModel : PropertyPartModel
		{
			private VectorPart part;

			public VectorPartModel(VectorPropertyModel property, VectorPart part)
				: base(property)
			{
				this.part = part;
			}

			public override string Name
			{
				get { return part.ToString(); }
			}

			public override object Value
			{
				get
				{
					double[] raw = (double[])Property.Value;
					return raw[(int)part];
				}
				set
				{
					double v = (double)value;
					// The whole array is read, one element is changed, and the array is written
					// back, so a single component edit sends the full vector to the property.
					double[] raw = (double[])Property.Value;
					raw[(int)part] = v;
					Property.Value = raw;
				}
			}

			protected override void OnPropertyValueChanged()
			{
				base.OnPropertyValueChanged();
				// Raises "Value" so the component row refreshes whenever the parent property's
				// value changes.
				OnPropertyChanged("Value");
			}
		}


		public override string StringValue
		{
			get
			{
				// The array is expected to hold at least four elements.
				double[] value = (double[])Value;
				return string.Format("(X:{0}, Y:{1}, Z:{2}, W:{3})", value[0], value[1], value[2], value[3]);
			}
		}

		protected override void LoadChildren()
		{
			Children.Add(new VectorPartModel(this, VectorPart.X));
			Children.Add(new VectorPartModel(this, VectorPart.Y));
			Children.Add(new VectorPartModel(this, VectorPart.Z));
			Children.Add(new VectorPartModel(this, VectorPart.W));
		}

		public VectorPropertyModel(PropertyTreeViewModel parent, vcCOM.IvcProperty property)
			: base(parent, property)
		{
			
		}
	}
}
