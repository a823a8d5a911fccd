// Stand-in for the native CAD kernel behind 004 CoreWrapper. The real kernel reads CAD formats
// (STEP, IGES, CATIA ...) and cannot be had here. This plain stand-in gives the file type from the
// extension and reads, whatever the extension, a small plain-text model: a tree of components
// holding tessellated bodies, polylines and instances (a transform and one child component).
//
//   component <name>
//     body <name> [r g b]        v x y z ... f i j k ... (triangles, 0-based)   end
//     curve <name> [r g b]       p x y z ...                                   end
//     instance <name> <16 numbers: columns N, O, A, P of the matrix>
//       component <name> ... end
//   end
//
// Objects get ids 1, 2, ... (0 is none); one model is loaded at a time, as in the kernel.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

/// <summary>Object types the kernel can be asked about.</summary>
public enum CT_OBJECT_TYPE
{
	cgtdrawableref,
	cgtbranch,
	cgtinstance,
	cgtmarkupref,
	cgthandle
}

public static class Module1
{
	private class KernelObject
	{
		public string Kind;
		public string Name;
		public uint Color;
		public List<uint> Children = new List<uint>();
		public uint Child;
		public double[] Transform;
		public List<double> Points = new List<double>();
		public List<int> Triangles = new List<int>();
	}

	private static readonly Dictionary<string, string> FileTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
	{
		{ ".sat", "SAT" }, { ".stp", "STEP" }, { ".step", "STEP" }, { ".igs", "IGES" }, { ".iges", "IGES" },
		{ ".jt", "JT" }, { ".x_t", "XT" }, { ".sldprt", "SLDPRT" }, { ".sldasm", "SLDASM" },
		{ ".catpart", "CATPART" }, { ".catproduct", "CATPRODUCT" }, { ".cgr", "CGR" },
		{ ".ipt", "INVPRT" }, { ".iam", "INVASM" }, { ".vda", "VDA" }, { ".wrl", "VRML" }, { ".stl", "STL" }
	};

	private static List<KernelObject> objects = new List<KernelObject>();
	private static List<byte[]> colors = new List<byte[]>();

	/// <summary>0 when the file's type is known (type holds its token), else 1 and the message.</summary>
	public static int AskFileType(string file, out string type)
	{
		if (!File.Exists(file))
		{
			type = "File not found: " + file;
			return 1;
		}
		if (!FileTypes.TryGetValue(Path.GetExtension(file), out type))
		{
			type = "Unknown file format: " + Path.GetFileName(file);
			return 1;
		}
		return 0;
	}

	/// <summary>Loads the model, replacing the one loaded before: 0 and the root component's id, or 1 and the message.</summary>
	public static int LoadFile(string file, out uint root, out string message)
	{
		gk();
		root = 0;
		message = "";
		try
		{
			Queue<string[]> lines = new Queue<string[]>();
			foreach (string line in File.ReadAllLines(file))
			{
				string text = line.Split('#')[0].Trim();
				if (text.Length > 0)
					lines.Enqueue(text.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries));
			}
			root = ReadComponent(lines);
			if (lines.Count > 0)
				throw new FormatException("Text after the root component");
			return 0;
		}
		catch (Exception e)
		{
			gk();
			root = 0;
			message = "Cannot read " + Path.GetFileName(file) + ": " + e.Message;
			return 1;
		}
	}

	private static uint Add(KernelObject o)
	{
		objects.Add(o);
		return (uint)objects.Count;
	}

	private static string[] Next(Queue<string[]> lines, string keyword)
	{
		if (lines.Count == 0)
			throw new FormatException("Missing " + keyword);
		string[] words = lines.Dequeue();
		if (keyword != null && words[0] != keyword)
			throw new FormatException("Expected " + keyword + ", found " + words[0]);
		return words;
	}

	private static double[] Numbers(string[] words, int first, int count)
	{
		if (words.Length != first + count)
			throw new FormatException(words[0] + " takes " + count + " numbers");
		double[] values = new double[count];
		for (int i = 0; i < count; i++)
			values[i] = double.Parse(words[first + i], CultureInfo.InvariantCulture);
		return values;
	}

	private static uint ReadComponent(Queue<string[]> lines)
	{
		string[] head = Next(lines, "component");
		KernelObject component = new KernelObject { Kind = "component", Name = head.Length > 1 ? head[1] : "" };
		uint id = Add(component);
		for (string[] words = Next(lines, null); words[0] != "end"; words = Next(lines, null))
		{
			KernelObject child = new KernelObject { Kind = words[0], Name = words.Length > 1 ? words[1] : "" };
			if (words[0] == "instance")
			{
				child.Transform = Numbers(words, 2, 16);
				component.Children.Add(Add(child));
				child.Child = ReadComponent(lines);
				continue;
			}
			if (words[0] != "body" && words[0] != "curve")
				throw new FormatException("Unknown object " + words[0]);
			if (words.Length == 5)
			{
				double[] rgb = Numbers(words, 2, 3);
				colors.Add(new byte[] { (byte)rgb[0], (byte)rgb[1], (byte)rgb[2] });
				child.Color = (uint)colors.Count;
			}
			component.Children.Add(Add(child));
			for (string[] item = Next(lines, null); item[0] != "end"; item = Next(lines, null))
			{
				if (item[0] == (child.Kind == "body" ? "v" : "p"))
					child.Points.AddRange(Numbers(item, 1, 3));
				else if (item[0] == "f" && child.Kind == "body")
				{
					foreach (double index in Numbers(item, 1, 3))
					{
						if (index < 0 || index * 3 >= child.Points.Count)
							throw new FormatException("Face of " + child.Name + " names a missing vertex");
						child.Triangles.Add((int)index);
					}
				}
				else
					throw new FormatException("Unknown item " + item[0] + " in " + child.Name);
			}
		}
		return id;
	}

	private static KernelObject Get(uint id)
	{
		return id >= 1 && id <= objects.Count ? objects[(int)id - 1] : null;
	}

	/// <summary>Nonzero when the object is of the type: instances answer to cgtdrawableref, bodies to
	/// cgtbranch, curves to cgtinstance; every loaded object is a cgthandle.</summary>
	public static int gf(uint id, CT_OBJECT_TYPE type)
	{
		KernelObject o = Get(id);
		if (o == null)
			return 0;
		switch (type)
		{
			case CT_OBJECT_TYPE.cgtdrawableref: return o.Kind == "instance" ? 1 : 0;
			case CT_OBJECT_TYPE.cgtbranch: return o.Kind == "body" ? 1 : 0;
			case CT_OBJECT_TYPE.cgtinstance: return o.Kind == "curve" ? 1 : 0;
			case CT_OBJECT_TYPE.cgthandle: return 1;
			default: return 0;
		}
	}

	/// <summary>Unloads the model.</summary>
	public static void gk()
	{
		objects.Clear();
	}

	/// <summary>Ends the kernel session: drops the colour table too.</summary>
	public static void gj()
	{
		colors.Clear();
	}

	/// <summary>The children of a component, or null for any other object.</summary>
	public static uint[] GetChildren(uint id)
	{
		KernelObject o = Get(id);
		return o != null && o.Kind == "component" ? o.Children.ToArray() : null;
	}

	/// <summary>The component an instance places, or 0.</summary>
	public static uint GetChild(uint id)
	{
		KernelObject o = Get(id);
		return o != null ? o.Child : 0;
	}

	public static string GetName(uint id)
	{
		KernelObject o = Get(id);
		return o != null ? o.Name : "";
	}

	/// <summary>An instance's matrix as 16 numbers, column by column (N, O, A, P); identity for others.</summary>
	public static double[] GetTransform(uint id)
	{
		KernelObject o = Get(id);
		if (o != null && o.Transform != null)
			return (double[])o.Transform.Clone();
		return new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };
	}

	/// <summary>The object's own colour id, 0 when it has none.</summary>
	public static uint GetColor(uint id)
	{
		KernelObject o = Get(id);
		return o != null ? o.Color : 0;
	}

	/// <summary>The red, green and blue of a colour id, or null.</summary>
	public static byte[] GetColorValue(uint colorId)
	{
		return colorId >= 1 && colorId <= colors.Count ? (byte[])colors[(int)colorId - 1].Clone() : null;
	}

	/// <summary>A body's vertices (x, y, z, ...) and triangles (3 vertex indices each).</summary>
	public static void GetMesh(uint id, out double[] vertices, out int[] triangles)
	{
		KernelObject o = Get(id);
		vertices = o != null && o.Kind == "body" ? o.Points.ToArray() : new double[0];
		triangles = o != null && o.Kind == "body" ? o.Triangles.ToArray() : new int[0];
	}

	/// <summary>A curve's points (x, y, z, ...).</summary>
	public static double[] GetPolyline(uint id)
	{
		KernelObject o = Get(id);
		return o != null && o.Kind == "curve" ? o.Points.ToArray() : new double[0];
	}
}
