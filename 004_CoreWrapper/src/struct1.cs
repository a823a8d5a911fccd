/*
 * Appearance ids passed down the traversal, and the colour material createFaceGeometry builds.
 */
using Microsoft.VisualC;

namespace CoreWrapper {
	public struct CT_APPEARANCE {
		public uint material_id;
		/// <summary>
		/// Zero means no own colour, so getCurrentAppearance keeps the inherited id.
		/// </summary>
		public uint color_id;
	}
	unsafe public struct VC_CF {
		//from CF Function
		public int ct_error;
		public sbyte[] ct_message;
		public int namelength;
		public sbyte[] name;
		/// <summary>
		/// createFaceGeometry shares this array with ambient and diffmaterialnull.
		/// </summary>
		public byte[] diff;
		public byte[] ambient;
		public byte[] specular;
		public float shine;
		public float trans;
		public uint texture_id;
		//for checking null
		public bool flagmaterialnull;
		public byte[] diffmaterialnull;
	}
}
