// Stand-ins for the host's components and nodes (the 3D host cannot be had here): a component has
// a name, a session id and a node whose root feature holds the feature tree.
namespace vcCOM.Scene
{
	public class Component : PropertyBag, IvcComponent
	{
		public readonly Node Node = new Node();

		public Component(string name, int sessionId)
			: base("Name", name, "SessionID", sessionId)
		{
		}

		/// <summary>Times rebuild() was asked for (there is no renderer to rebuild for).</summary>
		public int RebuildCount { get; private set; }

		public IvcNode RootNode
		{
			get { return Node; }
		}

		public void rebuild()
		{
			RebuildCount++;
		}
	}

	public class Node : IvcNode
	{
		public readonly Feature Root = new Feature("Transform");

		public IvcFeature RootFeature
		{
			get { return Root; }
		}
	}
}
