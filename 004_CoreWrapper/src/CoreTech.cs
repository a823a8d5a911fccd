using Microsoft.VisualC;


namespace CoreWrapper {
	public class CoreTech {
		unsafe public double* dArray = null; 
		unsafe public float* fArray = null;
		unsafe public byte* cArray = null;
		unsafe public ushort* sArray = null;
		unsafe public uint* iArray = null;
		public uint verticesno = 0;
		public uint indexno = 0;
		public int flagvertices = 0;
		public int flagindices = 0;
		/// <summary>
		/// Checks run in order and the first nonzero result wins, so a component matching several
		/// types gets the earliest code; 5 and 6 split on the handle check.
		/// </summary>
		public int Asktraverse(uint ctComponent) {
			return (int)(Module1.gf(ctComponent, CT_OBJECT_TYPE.cgtdrawableref)) != 0 ? 1 : // DRAWABLE
					(int)(Module1.gf(ctComponent, CT_OBJECT_TYPE.cgtbranch)) != 0 ? 2 : // BRANCH
					(int)(Module1.gf(ctComponent, CT_OBJECT_TYPE.cgtinstance)) != 0 ? 3 : // INSTANCE
					(int)(Module1.gf(ctComponent, CT_OBJECT_TYPE.cgtmarkupref)) != 0 ? 4 : // MARKUPREF
					((int)(Module1.gf(ctComponent, CT_OBJECT_TYPE.cgthandle)) == 0) ? 6 : 5;// UNKNOWN

		}
		public void KernelDown() {
			Module1.gk();
			Module1.gj();
		}
	}
}
