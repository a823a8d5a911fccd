/*
 * ASCII text as signed bytes; length equals text.Length, with no terminating zero.
 */
namespace CoreWrapper {
	public struct VC_Char {
		public int length;
		public sbyte[] text;
	}
}
