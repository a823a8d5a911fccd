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

		const int Chunk = 8;

		static sbyte[] Text(string text) {
			byte[] bytes = System.Text.Encoding.ASCII.GetBytes(text);
			sbyte[] result = new sbyte[bytes.Length];
			System.Buffer.BlockCopy(bytes, 0, result, 0, bytes.Length);
			return result;
		}
		/// <summary>
		/// The file's type token ("STEP", "SAT" ...) in vc_message, or vc_error set and the kernel's
		/// message.
		/// </summary>
		public VC_OF AskFile(string file, string schemaPath) {
			string type;
			VC_OF result = new VC_OF();
			result.vc_error = Module1.AskFileType(file, out type);
			result.vc_message = Text(type);
			return result;
		}
		/// <summary>
		/// Loads the file; vc_object_id is the root component.
		/// </summary>
		public VC_OF OpenFile(string file, double tesselation) {
			uint root;
			string message;
			VC_OF result = new VC_OF();
			result.vc_error = Module1.LoadFile(file, out root, out message);
			result.vc_message = Text(message);
			result.vc_object_id = root;
			return result;
		}
		/// <summary>
		/// The children of a component from index start on, at most Chunk of them, followed by 0;
		/// flag is 1 on the last chunk, counter is where the next chunk starts.
		/// </summary>
		public VC_TH traverseHierechy(uint ctComponent, CT_APPEARANCE appearance, int start) {
			VC_TH result = new VC_TH();
			result.vc_object_id = ctComponent;
			result.vc_appearence = appearance;
			uint[] children = Module1.GetChildren(ctComponent);
			if (children == null) {
				result.ct_error = 1;
				result.ct_message = Text("Not a component: " + ctComponent);
				result.flag = 1;
				result.vc_TH = new uint[] { 0 };
				return result;
			}
			int count = System.Math.Max(0, System.Math.Min(Chunk, children.Length - start));
			result.ct_message = Text("");
			result.vc_TH = new uint[count + 1];
			System.Array.Copy(children, start < children.Length ? start : 0, result.vc_TH, 0, count);
			result.counter = start + count;
			result.flag = result.counter >= children.Length ? 1 : 0;
			return result;
		}
		public uint AskChild(uint ctComponent) {
			return Module1.GetChild(ctComponent);
		}
		/// <summary>
		/// The appearance with the object's own colour, where it has one.
		/// </summary>
		public CT_APPEARANCE getCurrentAppearance(uint ctObject, CT_APPEARANCE appearance) {
			uint color = Module1.GetColor(ctObject);
			if (color != 0)
				appearance.color_id = color;
			return appearance;
		}
		public VC_Char getCTObjectName(uint ctObject) {
			VC_Char result = new VC_Char();
			result.text = Text(Module1.GetName(ctObject));
			result.length = result.text.Length;
			return result;
		}
		/// <summary>
		/// The instance's matrix as the host's transform expression: "Mat(" 16 numbers, column by
		/// column, ")".
		/// </summary>
		public VC_Char fetchAndSetTransform(uint ctObject) {
			double[] m = Module1.GetTransform(ctObject);
			string[] numbers = new string[m.Length];
			for (int i = 0; i < m.Length; i++)
				numbers[i] = m[i].ToString("R", System.Globalization.CultureInfo.InvariantCulture);
			VC_Char result = new VC_Char();
			result.text = Text("Mat(" + string.Join(",", numbers) + ")");
			result.length = result.text.Length;
			return result;
		}
		/// <summary>
		/// A body as the host's polygon set: vertices [3, n] and polygons (3, a, b, c)..., with its
		/// colour in vccf.
		/// </summary>
		public VC_BODY createGeometryOpt(uint ctObject, CT_APPEARANCE appearance, bool catiaV5) {
			double[] points;
			int[] triangles;
			Module1.GetMesh(ctObject, out points, out triangles);
			VC_BODY result = new VC_BODY();
			result.faces = new VC_FACES[0];
			result.vertices = new double[3, points.Length / 3];
			for (int i = 0; i < points.Length; i++)
				result.vertices[i % 3, i / 3] = points[i];
			result.polys = new int[triangles.Length / 3 * 4];
			for (int i = 0; i < triangles.Length / 3; i++) {
				result.polys[i * 4] = 3;
				System.Array.Copy(triangles, i * 3, result.polys, i * 4 + 1, 3);
			}
			result.vccf = createFaceGeometry(ctObject, appearance);
			return result;
		}
		/// <summary>
		/// The colour of an object (its own, else the inherited one, else grey) as a material named
		/// after it. The kernel has no materials, so flagmaterialnull is set.
		/// </summary>
		public VC_CF createFaceGeometry(uint ctObject, CT_APPEARANCE appearance) {
			byte[] rgb = Module1.GetColorValue(getCurrentAppearance(ctObject, appearance).color_id) ?? new byte[] { 128, 128, 128 };
			VC_CF result = new VC_CF();
			result.ct_message = Text("");
			result.name = Text("Color_" + rgb[0] + "_" + rgb[1] + "_" + rgb[2]);
			result.namelength = result.name.Length;
			result.diff = rgb;
			result.ambient = rgb;
			result.specular = new byte[3];
			result.flagmaterialnull = true;
			result.diffmaterialnull = rgb;
			return result;
		}
		/// <summary>
		/// A curve's points from index start on, at most Chunk of them, in vertice [3, k];
		/// flagvertices is 1 on the last chunk, novertices is where the next chunk starts.
		/// </summary>
		public VC_VP AskCurve(uint ctObject, int start) {
			double[] points = Module1.GetPolyline(ctObject);
			int count = System.Math.Max(0, System.Math.Min(Chunk, points.Length / 3 - start));
			VC_VP result = new VC_VP();
			result.vertice = new double[3, count];
			for (int i = 0; i < count * 3; i++)
				result.vertice[i % 3, i / 3] = points[start * 3 + i];
			result.totvertices = count;
			result.novertices = start + count;
			result.flagvertices = result.novertices >= points.Length / 3 ? 1 : 0;
			result.polys = new int[0];
			return result;
		}
		/// <summary>
		/// The faces of a body: the stand-in kernel keeps a body's mesh whole, so the body is its one face.
		/// </summary>
		public VC_CG createGeometry(uint ctObject, CT_APPEARANCE appearance, int start) {
			VC_CG result = new VC_CG();
			result.vc_appearence = appearance;
			result.vc_childs = start == 0 ? new uint[] { ctObject, 0 } : new uint[] { 0 };
			result.counter = 1;
			result.flag = 1;
			return result;
		}
		/// <summary>
		/// Puts a face's vertices (dArray, doubles) and triangle indices (iArray) where the caller reads them.
		/// </summary>
		unsafe public void createVP(uint ctFace) {
			double[] points;
			int[] triangles;
			Module1.GetMesh(ctFace, out points, out triangles);
			dArray = (double*)System.Runtime.InteropServices.Marshal.AllocHGlobal(points.Length * sizeof(double) + 1);
			iArray = (uint*)System.Runtime.InteropServices.Marshal.AllocHGlobal(triangles.Length * sizeof(uint) + 1);
			for (int i = 0; i < points.Length; i++)
				dArray[i] = points[i];
			for (int i = 0; i < triangles.Length; i++)
				iArray[i] = (uint)triangles[i];
			verticesno = (uint)(points.Length / 3);
			indexno = (uint)triangles.Length;
			flagvertices = 0;
			flagindices = 2;
		}
	}
}
