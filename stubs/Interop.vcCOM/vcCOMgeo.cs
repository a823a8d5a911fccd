// Stand-in for the host's type library, geometry part (vcCOMgeo): only what the CAD importer calls.
namespace vcCOMgeo
{
	using vcCOM;

	public interface IvcGeometryContainer3 : IvcGeometryContainer
	{
		IvcPrimitive createCompactLineSet();
	}

	public interface IvcFastPolygonSet : IvcPrimitive
	{
		void setAllPointPositions(double[,] Positions, bool Update);
		void setAllPolygons(int[] Polygons, bool Update);
	}

	public interface IvcFastCompactLineSet : IvcPrimitive
	{
		void addLine(double[] Points);
	}
}
