/*
 * Result of traverseHierechy: one chunk of a component's child ids.
 */
using Microsoft.VisualC;
namespace CoreWrapper {
	unsafe public struct VC_TH {
		//from TH Function
		public int ct_error;
		public sbyte[] ct_message;
		public uint vc_object_id;
		public CT_APPEARANCE vc_appearence;
		public int flag;
		public int counter;
		/// <summary>
		/// At most eight ids, then 0; just {0} when ct_error is 1.
		/// </summary>
		public uint[] vc_TH;
	}
}
