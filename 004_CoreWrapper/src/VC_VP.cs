/*
 * AskCurve returns one chunk of curve points here.
 */
using Microsoft.VisualC;
namespace CoreWrapper {
	unsafe public struct VC_VP {
		public int flagvertices;
		public int totvertices;
		public int novertices;
		/// <summary>
		/// Indexed [axis, point]: flat x0,y0,z0,x1 map to [0,0],[1,0],[2,0],[0,1].
		/// </summary>
		public double[,] vertice;

		public int flagpolys;
		public int nopolys;
		public int totpolys;
		public int[] polys;
	}
}
