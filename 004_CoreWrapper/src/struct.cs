namespace CoreWrapper {
	/// <summary>
	/// Copying this struct copies the pointers, not the data they point at.
	/// </summary>
	unsafe public struct VC_FACES {
		public double* dArray;
		public float* fArray;
		public byte* cArray;
		public ushort* sArray;
		public uint* iArray;
		public int flagvertices;
		public int flagindices;
		public int novertices;
		public int noindices;
	}
	unsafe public struct VC_BODY {
		public VC_FACES[] faces; //info about vertices, normals, textures, indices
		public double[,] vertices;
		public int[] polys;
		public VC_CF vccf; //contains data about color and texture
	}
}
