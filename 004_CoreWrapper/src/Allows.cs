/*
 * Holds one integer array, allowsext, in a value type.
 */
namespace CoreWrapper {
	public struct Allows {
		public int[] allowsext;
	}
}
