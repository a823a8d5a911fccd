namespace TelveVo.Radical.Properties
{
	/// <summary>
	/// A model representing a picture viewer/loader.
	/// </summary>
	internal class PictureViewerModel : PropertyEditorModel
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="PictureViewerModel"/>.
		/// </summary>
		/// <param name="property">
		/// A <see cref="PropertyModel"/> instance describing a Radical Bitmap object.
		/// </param>
		public PictureViewerModel(BitmapPropertyModel property)
			: base(property)
		{
		}

		/// <summary>
		/// Gets the current picture.
		/// </summary>
		public object Picture
		{
			// The constructor accepts only a BitmapPropertyModel, so this cast holds. Each read
			// goes to the owner, so nothing goes stale.
			get { return ((BitmapPropertyModel)this.Owner).Picture; }
		}

		/// <summary>
		/// Gets the URI of the current picture.
		/// </summary>
		public string Uri
		{
			get { return ((BitmapPropertyModel)this.Owner).Uri; }
		}
	}
}
