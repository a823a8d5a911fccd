/*
 * Result of createGeometry: the appearance and face ids, ending in 0.
 */
using Microsoft.VisualC;
namespace CoreWrapper {
		unsafe public struct VC_CG {
			public CT_APPEARANCE vc_appearence;//appearance_(material or color)
			public int flag;
			public int counter;
			public uint[] vc_childs;
		}
}
