namespace TelveVo.Radical.Properties.Properties
{
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class Resources
    {
		private static global::System.Resources.ResourceManager resourceMan;
		private static global::System.Globalization.CultureInfo resourceCulture;
		[global::System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
		internal Resources()
		{
		}
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public static global::System.Resources.ResourceManager ResourceManager
		{
			get
			{
				if ((resourceMan == null))
				{
					global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("TelveVo.Radical.Properties.Properties.Resources", typeof(Resources).Assembly);
					resourceMan = temp;
				}
				return resourceMan;
			}
		}
		
		[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
		public static global::System.Globalization.CultureInfo Culture
		{
			get
			{
				return resourceCulture;
			}
			set
			{
				resourceCulture = value;
			}
		}

		/// <summary>
		///   Looks up a localized string similar to New List Item....
		/// </summary>
		public static string AddItemMenuLabel
		{
			get { return ResourceManager.GetString("AddItemMenuLabel", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to New Property....
		/// </summary>
		public static string AddPropertyMenuLabel
		{
			get { return ResourceManager.GetString("AddPropertyMenuLabel", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Cancel.
		/// </summary>
		public static string CancelCaption
		{
			get { return ResourceManager.GetString("CancelCaption", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Create Property.
		/// </summary>
		public static string CreatePropertyDialogTitle
		{
			get { return ResourceManager.GetString("CreatePropertyDialogTitle", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to (Custom Selection).
		/// </summary>
		public static string CustomSchemeItemLabel
		{
			get { return ResourceManager.GetString("CustomSchemeItemLabel", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Domain.
		/// </summary>
		public static string DomainHeader
		{
			get { return ResourceManager.GetString("DomainHeader", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to (None).
		/// </summary>
		public static string EmptySchemeItemSummary
		{
			get { return ResourceManager.GetString("EmptySchemeItemSummary", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to This list does not support removing items..
		/// </summary>
		public static string ErrorCannotDeleteItemsFromReadOnlyList
		{
			get { return ResourceManager.GetString("ErrorCannotDeleteItemsFromReadOnlyList", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to This property cannot be deleted..
		/// </summary>
		public static string ErrorCannotDeleteProperty
		{
			get { return ResourceManager.GetString("ErrorCannotDeleteProperty", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Deletion of Property Parts is not yet supported..
		/// </summary>
		public static string ErrorCannotDeletePropertyPart
		{
			get { return ResourceManager.GetString("ErrorCannotDeletePropertyPart", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to Error deleting property..
		/// </summary>
		public static string ErrorPropertyNotFound
		{
			get { return ResourceManager.GetString("ErrorPropertyNotFound", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to General.
		/// </summary>
		public static string GeneralTabCaption
		{
			get { return ResourceManager.GetString("GeneralTabCaption", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to {0} item(s).
		/// </summary>
		public static string GenericSchemeItemSummary
		{
			get { return ResourceManager.GetString("GenericSchemeItemSummary", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to {0} item(s).
		/// </summary>
		public static string ListPropertySummary
		{
			get { return ResourceManager.GetString("ListPropertySummary", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to {0} line(s), {1} character(s).
		/// </summary>
		public static string LongStringSummary
		{
			get { return ResourceManager.GetString("LongStringSummary", resourceCulture); }
		}
		
		/// <summary>
		///   Looks up a localized string similar to Name.
		/// </summary>
		public static string NameLabel
		{
			get { return ResourceManager.GetString("NameLabel", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to (Null)
		/// </summary>
		public static string NullPointerLabel
		{
			get { return ResourceManager.GetString("NullPointerLabel", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to OK.
		/// </summary>
		public static string OkCaption
		{
			get { return ResourceManager.GetString("OkCaption", resourceCulture); }
		}

		/// <summary>
		///   Looks up a localized string similar to {0} item(s).
		/// </summary>
		public static string PropertyListPropertySummary
		{
			get { return ResourceManager.GetString("PropertyListPropertySummary", resourceCulture); }
		}
	}
}
