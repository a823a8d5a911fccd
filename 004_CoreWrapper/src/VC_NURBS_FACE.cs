/*
 * Arrays for a NURBS face: u and v knot values and multiplicities, control hull and weights.
 */
namespace CoreWrapper {
	unsafe public struct VC_NURBS_FACE {
		public double[] uknot_val_array;
		public double[] vknot_val_array;
		public uint[] uknot_mul_array;
		public uint[] vknot_mul_array;
		public double[] ctrlhull_array;
		public double[] ctrlhull_array_weight;
	}
}
