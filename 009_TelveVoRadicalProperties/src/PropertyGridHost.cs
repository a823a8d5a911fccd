namespace TelveVo.Radical.Properties
{
	using System;
	using System.Runtime.InteropServices;
	using System.Windows;
	using System.Windows.Interop;
	using System.Windows.Media;
	using System.Windows.Threading;
	using vcCOM;
	using vcCOMgui;

	/// <summary>
	/// Host that provides a basic property manager interface to Radical.
	/// </summary>
	[ComVisible(true)]
	public class PropertyGridHost : IPropertyGrid, IWindowHost
	{
		private PropertyTabControl propertyTabControl;
		private HwndSource hwndSource;
		private IvcPropertyList2 baseList;

		/// <summary>
		/// The input packs red in the low byte and blue in bits 16-23, so 0x0000FF is pure red. The
		/// high byte is ignored and alpha is forced to opaque.
		/// </summary>
		private static Brush IntColorToBrush(int color)
		{
			return new SolidColorBrush(new Color() { B = (byte)((color & 0xff0000) >> 16), G = (byte)((color & 0xff00) >> 8), R = (byte)(color & 0xff), A = (byte)255 });
		}

		/// <summary>
		/// This is the inverse of IntColorToBrush. A gradient brush reports only its first stop,
		/// and any other brush, including null, reads as white. Alpha is dropped.
		/// </summary>
		private static int BrushToIntColor(Brush b)
		{
			Color c;

			var sb = b as SolidColorBrush;
			var gb = b as GradientBrush;
			if (sb != null)
			{
				c = sb.Color;
			}
			else if (gb != null)
			{
				c = gb.GradientStops[0].Color;
			}
			else
			{
				c = Colors.White;
			}

			return c.R | (c.G << 8) | (c.B << 16);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PropertyGridHost"/>.
		/// </summary>
		public PropertyGridHost()
		{
			this.propertyTabControl = new PropertyTabControl();
			// The host groups tabs by name prefix rather than by sublist properties.
			this.propertyTabControl.TabMode = PropertyTabControl.TabModes.FromPropertyNames;
			this.hwndSource = null;
			this.baseList = null;
		}

		#region IPropertyGrid members

		/// <summary>
		/// Gets or sets the underlying property list for display.
		/// </summary>
		public IvcPropertyList2 PropertyList
		{
			get { return this.baseList; }
			set
			{
				this.baseList = value;
				// A GUI list is shown only through its GuiPropertySubset, while baseList is kept
				// so the getter returns what the caller set.
				var list = this.baseList as IvcGuiPropertyList;
				if (list != null)
				{
					this.propertyTabControl.PropertyList = list.GuiPropertySubset;
				}
				else
				{
					this.propertyTabControl.PropertyList = this.baseList;
				}
			}
		}

		#endregion

		#region IWindowHost Members

		/// <summary>
		/// Gets a value determining whether the underlying windowed control has been attached to a parent
		/// window.
		/// </summary>
		public bool IsAttached
		{
			get { return this.hwndSource != null; }
		}
		
		/// <summary>
		/// Gets the <see cref="IntPtr"/> window handle that serves as the base window for the host control.
		/// </summary>
		public IntPtr ParentHandle
		{
			get
			{
				if (this.hwndSource == null)
				{
					return IntPtr.Zero;
				}
				else
				{
					return this.hwndSource.Handle;
				}
			}
		}
		
		/// <summary>
		/// Attaches the host control to another window.
		/// </summary>
		/// <param name="parentHandle">
		/// Parent window to attach to.
		/// </param>
		public void Attach(IntPtr parentHandle, int x, int y, int width, int height)
		{
			// Attaching again first disposes any earlier window, so at most one source exists at a
			// time.
			this.Detach();
			var param = new HwndSourceParameters();
			param.PositionX = x;
			param.PositionY = y;
			param.Width = width;
			param.Height = height;
			param.ParentWindow = parentHandle;
			// The window style is given as raw flag values.
			param.WindowStyle = 0x40000000 | 0x10000000;
			this.hwndSource = new HwndSource(param);
			// The same control instance becomes the root each time, so its tabs and settings
			// survive a detach and re-attach.
			this.hwndSource.RootVisual = this.propertyTabControl;
		}
		
		/// <summary>
		/// Detaches this instance from its parent window, if it is attached.
		/// </summary>
		public void Detach()
		{
			if (this.hwndSource != null)
			{
				// Only the window is disposed; the tab control is kept for a later Attach.
				this.hwndSource.Dispose();
				this.hwndSource = null;
			}
		}

		/// <summary>
		/// Invalidates the measurement of the hosted control so that its layout is updated.
		/// </summary>
		/// <param name="x">
		/// The x-coordinate of the upper left corner of the client area of the control.
		/// </param>
		/// <param name="y">
		/// The y-coordinate of the upper left corner of the client area of the control.
		/// </param>
		/// <param name="width">
		/// The width of the client area of the control.
		/// </param>
		/// <param name="height">
		/// The height of the client area of the control.
		/// </param>
		public void Move(int x, int y, int width, int height)
		{
			// The position and size arguments are not used; the call only asks WPF to measure the
			// layout again.
			this.propertyTabControl.InvalidateMeasure();
		}

		#endregion

		/// <summary>
		/// Gets or sets whether properties are editable or read-only.
		/// </summary>
		public bool AllowPropertyEdit
		{
			get { return this.propertyTabControl.AllowPropertyEdit; }
			set { this.propertyTabControl.AllowPropertyEdit = value; }
		}

		/// <summary>
		/// Gets or sets the background color of the control.
		/// </summary>
		public int PanelBackground
		{
			get { return BrushToIntColor(this.propertyTabControl.Background); }
			// The round trip is lossy: a gradient set on the control reads back as a single
			// colour.
			set { this.propertyTabControl.Background = IntColorToBrush(value); }
		}

		/// <summary>
		/// Gets or sets the background color of property editors.
		/// </summary>
		public int EditBackground
		{
			get { return BrushToIntColor(this.propertyTabControl.EditBackground); }
			set { this.propertyTabControl.EditBackground = IntColorToBrush(value); }
		}

		/// <summary>
		/// Gets or sets the background color of read-only property editors.
		/// </summary>
		public int ReadOnlyBackground
		{
			get { return BrushToIntColor(this.propertyTabControl.ReadOnlyBackground); }
			set { this.propertyTabControl.ReadOnlyBackground = IntColorToBrush(value); }
		}
	}
}
