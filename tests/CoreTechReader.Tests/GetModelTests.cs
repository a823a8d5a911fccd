/*
 * Tests the reading of a small robot model, written as text to a per-test temporary folder, into
 * the Application object model. The refusal tests call CoreTechObject.getModel and check the
 * returned message and that no components or materials were built. The other tests call
 * ReaderCT.OpenFile through Import, which passes a collapsed flag and a format code. They then
 * walk the feature tree of the one component built: transforms, geometry, polygon sets, a line set
 * and the materials. Collapsed 0 keeps one Transform feature per instance, while 1 gives Geometry
 * features whose lower levels are multiplied into the points.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using CoreReader.Classes;
using CoreTechReader;
using vcCOM.Scene;
using Xunit;

namespace CoreTechReader.Tests
{
	// One class: the kernel stand-in holds one model at a time, so these tests don't run in parallel.
	public class GetModelTests : IDisposable
	{
		// A robot: a red base, an arm moved 10 along x whose part holds a tool (turned 90 degrees
		// about z and raised 5) and a blue link; the tool's part holds a tip and a screw moved 2
		// along x; a path curve.
		private const string Model = @"
component Robot
  body Base 200 0 0
    v 0 0 0
    v 1 0 0
    v 0 1 0
    f 0 1 2
  end
  instance Arm 1 0 0 0  0 1 0 0  0 0 1 0  10 0 0 1
    component ArmPart
      instance Tool 0 1 0 0  -1 0 0 0  0 0 1 0  0 0 5 1
        component ToolPart
          body Tip
            v 1 0 0
            v 0 1 0
            v 0 0 1
            f 0 1 2
          end
          instance Screw 1 0 0 0  0 1 0 0  0 0 1 0  2 0 0 1
            component ScrewPart
              body Head
                v 1 0 0
                v 0 0 0
                v 0 1 0
                f 0 1 2
              end
            end
        end
      body Link 0 0 255
        v 0 0 0
        v 0 0 1
        v 1 0 1
        f 0 1 2
      end
    end
  curve Path
    p 0 0 0
    p 1 1 1
  end
end
";
		/// <summary>
		/// Each test gets its own folder because xUnit builds a new class instance per test;
		/// Dispose deletes it with everything written there.
		/// </summary>
		private readonly string dir = Path.Combine(Path.GetTempPath(), "CoreTechReader.Tests." + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// A fresh Application per test, so the components and materials asserted on come from that
		/// test alone.
		/// </summary>
		private readonly Application app = new Application();

		public GetModelTests()
		{
			Directory.CreateDirectory(dir);
		}

		public void Dispose()
		{
			Directory.Delete(dir, true);
		}

		private string Write(string name, string text)
		{
			string path = Path.Combine(dir, name);
			File.WriteAllText(path, text);
			return path;
		}

		/// <summary>Starts behind the licence check, as AskFile does once a licence is granted.</summary>
		private string Import(int collapsed, string code = "0ctr_step")
		{
			ReaderCT reader = new ReaderCT();
			typeof(ReaderCT).GetField("vcApp", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(reader, app);
			return reader.OpenFile(Write("Robot.stp", Model), collapsed, code);
		}

		/// <summary>
		/// Single throws when no child or more than one child has the name, so every lookup also
		/// checks that sibling names are unique.
		/// </summary>
		private static Feature Child(Feature parent, string name)
		{
			return parent.Children.Single(f => (string)f.getProperty("Name") == name);
		}

		/// <summary>
		/// The index counts the container's primitives in order; the cast throws if that primitive
		/// is not a PolygonSet.
		/// </summary>
		private static PolygonSet Polygons(GeometryFeature feature, int index)
		{
			return (PolygonSet)feature.Container.Primitives[index];
		}

		/// <summary>
		/// Points is read as three rows (x, y, z) with one column per vertex, so this gives vertex
		/// i as x, y, z.
		/// </summary>
		private static double[] Point(PolygonSet set, int i)
		{
			return new[] { set.Points[0, i], set.Points[1, i], set.Points[2, i] };
		}

		[Fact]
		public void RefusedLicenceReturnsMessageAndBuildsNothing()
		{
			string result = new CoreTechObject().getModel(app, Write("Robot.stp", Model), "file:///schemas/", 0, 0.1);

			Assert.Equal("1No license for geometry file format: ctr_step", result);
			Assert.Empty(app.Components);
			Assert.Empty(app.Materials);
		}

		[Fact]
		public void UnknownFileTypeIsRefused()
		{
			string result = new CoreTechObject().getModel(app, Write("Robot.txt", Model), "file:///schemas/", 0, 0.1);

			Assert.Equal("1Unknown file format: Robot.txt", result);
			Assert.Empty(app.Components);
		}

		[Fact]
		public void NestedImportBuildsTransformTree()
		{
			Assert.Equal("0ctr_step1", Import(0));

			Component robot = app.Components.Single();
			Assert.Equal("Robot", robot.getProperty("Name"));
			Assert.Equal(1, robot.RebuildCount);
			Feature root = robot.Node.Root;
			Assert.Equal(new[] { "Base", "Arm", "Path" }, root.Children.Select(f => (string)f.getProperty("Name")));

			Feature arm = Child(root, "Arm");
			Assert.Equal("Transform", arm.Type);
			// The sixteen numbers of the instance line come back in the same order, the last four
			// holding the move of 10 along x.
			Assert.Equal("Mat(1,0,0,0,0,1,0,0,0,0,1,0,10,0,0,1)", arm.getProperty("Expression"));
			Feature tool = Child(arm, "Tool");
			Assert.Equal("Mat(0,1,0,0,-1,0,0,0,0,0,1,0,0,0,5,1)", tool.getProperty("Expression"));
			PolygonSet head = Polygons((GeometryFeature)Child(Child(tool, "Screw"), "Head"), 0);
			Assert.Equal(new double[] { 1, 0, 0 }, Point(head, 0));
			// The vertex count comes ahead of the indices, so the one triangle f 0 1 2 gives 3, 0,
			// 1, 2.
			Assert.Equal(new[] { 3, 0, 1, 2 }, head.Polygons);
			// Head's body line gives no colour, and its polygons get the grey Color_128_128_128.
			Assert.Equal("Color_128_128_128", head.getProperty("Material"));

			PolygonSet link = Polygons((GeometryFeature)Child(arm, "Link"), 0);
			Assert.Equal("Color_0_0_255", link.getProperty("Material"));
			Material blue = app.Materials.Single(m => (string)m.getProperty("Name") == "Color_0_0_255");
			Assert.Equal(new[] { 0, 0, 1.5 }, (double[])blue.getProperty("Diffuse"));

			CompactLineSet path = (CompactLineSet)((GeometryFeature)Child(root, "Path")).Container.Primitives.Single();
			// A two-point curve gives one line of six numbers: the first point's x, y, z, then the
			// second's.
			Assert.Equal(new double[] { 0, 0, 0, 1, 1, 1 }, path.Lines.Single());
			// Three materials: the red base, the blue link and the grey one for the bodies without
			// a colour.
			Assert.Equal(3, app.Materials.Count);
		}

		[Fact]
		public void VdaImportPadsItsSevenCharacterCode()
		{
			Assert.Equal("1No license for geometry file format: ctr_vda", new CoreTechObject().getModel(app, Write("Robot.vda", Model), "file:///schemas/", 0, 0.1));
			// ctr_vda has seven characters and comes back padded with X to eight, the length of
			// ctr_step.
			Assert.Equal("0ctr_vdaX1", Import(0, "0ctr_vda"));
		}

		[Fact]
		public void FlattenedImportPlacesGeometryWithPositionMatrices()
		{
			Assert.Equal("0ctr_step1", Import(1));

			Feature root = app.Components.Single().Node.Root;
			Assert.Equal(new[] { "Base", "Arm", "Path" }, root.Children.Select(f => (string)f.getProperty("Name")));
			Assert.All(root.Children, f => Assert.Equal("Geometry", f.Type));
			GeometryFeature arm = (GeometryFeature)Child(root, "Arm");
			// Flattened, the arm keeps its instance matrix as a PositionMatrix on a Geometry
			// feature instead of becoming a Transform.
			Assert.Equal(new double[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 10, 0, 0, 1 }, (double[])arm.getProperty("PositionMatrix"));

			// Below the arm, each body is moved by the instances between it and the arm: the tip by
			// the tool, the head by the tool after the screw; the link stays in the arm's frame.
			Assert.Equal(3, arm.Container.Primitives.Count);
			// Tip vertex (1, 0, 0) through the tool matrix: x = 1·0 = 0, y = 1·1 = 1, z = 0 + 5 =
			// 5; vertex (0, 0, 1) likewise gives (0, 0, 6).
			Assert.Equal(new double[] { 0, 1, 5 }, Point(Polygons(arm, 0), 0));
			Assert.Equal(new double[] { 0, 0, 6 }, Point(Polygons(arm, 0), 2));
			// Head vertex (1, 0, 0) is first moved by the screw to (3, 0, 0), then the tool turns
			// and raises it to (0, 3, 5).
			Assert.Equal(new double[] { 0, 3, 5 }, Point(Polygons(arm, 1), 0));
			// The link's vertex (0, 0, 1) is unchanged because no instance lies between the link
			// and the arm.
			Assert.Equal(new double[] { 0, 0, 1 }, Point(Polygons(arm, 2), 1));
			Assert.Equal("Color_0_0_255", Polygons(arm, 2).getProperty("Material"));
		}
	}
}
