/*
 * Models a property that refers to a material. The property's "Domain" gives a two-column table of
 * names and material objects, which becomes a name-to-MaterialModel map. The current value, a
 * name, selects the entry, and each value change also raises "Material".
 */
using System.Collections.Generic;
using System.Linq;

namespace TelveVo.Radical.Properties
{
	internal class MaterialPropertyModel : PropertyModel
	{
		private Dictionary<string, MaterialModel> allowedMaterials;

		public MaterialPropertyModel(PropertyTreeViewModel parent, vcCOM.IvcProperty property)
			: base(parent, property)
		{
			object[,] domain = (object[,])Property.getProperty("Domain");
			int length = domain.GetLength(0);
			allowedMaterials = new Dictionary<string, MaterialModel>();
			for (int index = 0; index < length; index++)
				allowedMaterials.Add((string)domain[index, 0], new MaterialModel((vcCOM.IvcMaterial)domain[index, 1]));
		}

		public MaterialModel Material
		{
			get
			{
				string name = (string)Value;
				// An empty name is looked up under the null-pointer label, so the domain is
				// expected to list that label.
				if (name == "")
					name = Properties.Resources.NullPointerLabel;
				return allowedMaterials[name];
			}
			set
			{
				// The material object is written, not its name.
				Value = value.Material;
			}
		}

		public MaterialModel[] AllowedMaterials
		{
			get { return allowedMaterials.Values.ToArray(); }
		}

		protected override void DetachItem()
		{
			base.DetachItem();

			foreach (var mm in allowedMaterials.Values)
				mm.Detach();
			allowedMaterials.Clear();
		}

		protected override void OnValueChanged()
		{
			base.OnValueChanged();
			OnPropertyChanged("Material");
		}
	}
}
