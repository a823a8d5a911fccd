namespace TelveVo.Radical.Properties
{
	using System;
	using System.Windows;
	using System.Windows.Interop;
	using vcCOM;
	using vcCOMgui;

	/// <summary>
	/// Manages a property that can contain IvcGuiBitmap data.
	/// </summary>
	internal class BitmapPropertyModel : PropertyModel
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="BitmapPropertyModel"/>.
		/// </summary>
		/// <param name="parent">
		/// Parent of this <see cref="BitmapPropertyModel"/>.
		/// </param>
		/// <param name="property">
		/// The underlying VC IvcProperty.
		/// </param>
		public BitmapPropertyModel(PropertyTreeViewModel parent, IvcProperty property)
			: base(parent, property)
		{
			// A viewer child exists only while a picture is present.
			this.initChild();
		}

		private void initChild()
		{
			// Cleared first, so repeated calls from OnValueChanged never leave two viewers.
			this.Children.Clear();
			object value = this.Picture;
			if (value != null)
			{
				this.Children.Add(new PictureViewerModel(this));
			}
		}

		/// <summary>
		/// Gets the current picture.
		/// </summary>
		public object Picture
		{
			get
			{
				object ret = null;
				try
				{
					ret = this.Property.ExtendedValue;
				}
				catch (System.Runtime.InteropServices.COMException e)
				{
					// Only this one COM error code is read as "no picture"; any other COM error
					// propagates to the caller.
					if (e.ErrorCode == -2147418113)
					{
						ret = null;
					}
					else
					{
						throw;
					}
				}

				return ret;
			}
		}

		/// <summary>
		/// Gets the URI of the current picture.
		/// </summary>
		public string Uri
		{
			// The URI comes from the plain Value, while the picture comes from ExtendedValue.
			get { return (string)this.Property.Value; }
		}

		/// <summary>
		/// Raises the <see cref="PropertyModel.ValueChanged"/> event.
		/// </summary>
		protected override void OnValueChanged()
		{
			base.OnValueChanged();
			// Children are rebuilt before the events are raised, so the viewer appears or
			// disappears along with the picture.
			this.initChild();
			this.OnPropertyChanged("Picture");
			this.OnPropertyChanged("Uri");
		}
	}
}
