/*
 * Result of AskFile and OpenFile: error code, ASCII message, root component id.
 */
using Microsoft.VisualC;
namespace CoreWrapper {
	unsafe public struct VC_OF {
		public int vc_error;
		public sbyte[] vc_message;
		public uint vc_object_id;
		public CT_APPEARANCE vc_appearence;
	}
}
