// Stand-ins for the host's features and geometry (the 3D host cannot be had here): Transform
// features (Name, Expression) and Geometry features (Name, PositionMatrix) in a tree; a Geometry
// feature's container holds polygon sets and line sets, each naming its material.
using System;
using System.Collections.Generic;

namespace vcCOM.Scene
{
	public class Feature : PropertyBag, IvcFeature
	{
		public static readonly string[] Types = { "Transform", "Geometry" };
		public readonly List<Feature> Children = new List<Feature>();

		public Feature(string type)
			: base("Name", type, "Expression", "")
		{
			Type = type;
		}

		protected Feature(string type, params object[] namesAndValues)
			: base(namesAndValues)
		{
			Type = type;
		}

		public string Type { get; private set; }

		public IvcFeature createFeature(string Type)
		{
			Feature feature;
			if (Type == "Transform")
				feature = new Feature(Type);
			else if (Type == "Geometry")
				feature = new GeometryFeature();
			else
				throw new ArgumentException("Unknown feature type " + Type);
			Children.Add(feature);
			return feature;
		}
	}

	public class GeometryFeature : Feature, IvcGeometryFeature
	{
		public readonly GeometryContainer Container = new GeometryContainer();

		public GeometryFeature()
			: base("Geometry", "Name", "Geometry", "PositionMatrix", new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 })
		{
		}

		public IvcGeometryContainer Geometry
		{
			get { return Container; }
		}
	}

	public class GeometryContainer : vcCOMgeo.IvcGeometryContainer3
	{
		public readonly List<PropertyBag> Primitives = new List<PropertyBag>();

		public IvcPrimitive createPolygonSet()
		{
			PolygonSet set = new PolygonSet();
			Primitives.Add(set);
			return set;
		}

		public IvcPrimitive createCompactLineSet()
		{
			CompactLineSet set = new CompactLineSet();
			Primitives.Add(set);
			return set;
		}
	}

	public class PolygonSet : PropertyBag, vcCOMgeo.IvcFastPolygonSet
	{
		public PolygonSet()
			: base("Material", "")
		{
			Points = new double[3, 0];
			Polygons = new int[0];
		}

		/// <summary>Positions [3, n]: x, y, z of each point.</summary>
		public double[,] Points { get; private set; }

		/// <summary>Each polygon as its point count followed by its point indices.</summary>
		public int[] Polygons { get; private set; }

		public void setAllPointPositions(double[,] Positions, bool Update)
		{
			if (Positions.GetLength(0) != 3)
				throw new ArgumentException("Positions must be [3, n]");
			Points = (double[,])Positions.Clone();
		}

		public void setAllPolygons(int[] Polygons, bool Update)
		{
			for (int i = 0; i < Polygons.Length; i += Polygons[i] + 1)
				for (int j = 1; j <= Polygons[i]; j++)
					if (i + j >= Polygons.Length || Polygons[i + j] < 0 || Polygons[i + j] >= Points.GetLength(1))
						throw new ArgumentException("Polygon names a missing point");
			this.Polygons = (int[])Polygons.Clone();
		}
	}

	public class CompactLineSet : PropertyBag, vcCOMgeo.IvcFastCompactLineSet
	{
		/// <summary>Each line as x, y, z of its points.</summary>
		public readonly List<double[]> Lines = new List<double[]>();

		public CompactLineSet()
			: base("Material", "")
		{
		}

		public void addLine(double[] Points)
		{
			if (Points.Length % 3 != 0)
				throw new ArgumentException("Points must be x, y, z triples");
			Lines.Add((double[])Points.Clone());
		}
	}

	public class Material : PropertyBag, IvcMaterial
	{
		public Material(string name)
			: base("Name", name, "Ambient", new double[3], "Diffuse", new double[3], "Specular", new double[3], "Shininess", 0.0, "Opacity", 1.0)
		{
		}
	}
}
