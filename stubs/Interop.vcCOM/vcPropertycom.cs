// Stand-in for the host's type library, property part (vcPropertycom): only what the repo calls.
namespace vcPropertycom
{
	/// <summary>
	/// Axis of a chart. The reporting charts pass YAxis as the index of a Gantt row's end-time column
	/// (name, start, end), so its value is 2.
	/// </summary>
	public enum AxisType
	{
		YAxis = 2
	}
}
