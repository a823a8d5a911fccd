// Stand-in for the host application object (the 3D host cannot be had here): an in-memory scene of
// components and materials, a command table, and the progress and simulation-time properties.
// There is no renderer: render() and refresh() only count. Its add-on licensor refuses every
// licence.
using System;
using System.Collections.Generic;
using System.Linq;

namespace vcCOM.Scene
{
	public class Application : PropertyBag, IvcApplication2, IvcAddonLicensor
	{
		public readonly List<Component> Components = new List<Component>();
		public readonly List<Material> Materials = new List<Material>();
		public readonly Dictionary<string, IvcCommand> Commands = new Dictionary<string, IvcCommand>();
		public readonly Node Root = new Node();
		private int nextSessionId = 1;

		public Application()
			: base("ProgressStatus", "", "ProgressValue", 0.0, "SimTime", 0.0)
		{
		}

		/// <summary>Times render() or refresh() was asked for.</summary>
		public int RenderCount { get; private set; }

		/// <summary>No licence is granted here: always null.</summary>
		public IvcAddonLicense ActivateAndRequestLicense(string Feature, string Version, string Description, string LicenseString, string Path, string Availability, ref string Code)
		{
			return null;
		}

		public int CommandCount
		{
			get { return Commands.Count; }
		}

		public string getCommandName(int Index)
		{
			return Commands.Keys.ElementAt(Index);
		}

		public IvcCommand getCommand(string Name)
		{
			IvcCommand command;
			return Commands.TryGetValue(Name, out command) ? command : null;
		}

		public void clear()
		{
			Components.Clear();
			Materials.Clear();
		}

		public void load(string Uri)
		{
			throw new NotSupportedException("The stand-in host loads no layouts");
		}

		public void save(string Uri)
		{
			throw new NotSupportedException("The stand-in host saves no layouts");
		}

		public IvcNode RootNode
		{
			get { return Root; }
		}

		public IvcComponent createComponent(string Name)
		{
			Component component = new Component(Name, nextSessionId++);
			Components.Add(component);
			return component;
		}

		public int ComponentCount
		{
			get { return Components.Count; }
		}

		public IvcComponent getComponent(int Index)
		{
			return Components[Index];
		}

		public IvcComponent findComponent(string Name)
		{
			return Components.FirstOrDefault(c => (string)c.getProperty("Name") == Name);
		}

		public int FeatureTypeCount
		{
			get { return Feature.Types.Length; }
		}

		public string getFeatureType(int Index)
		{
			return Feature.Types[Index];
		}

		public int BehaviourTypeCount
		{
			get { return 0; }
		}

		public string getBehaviourType(int Index)
		{
			throw new ArgumentOutOfRangeException("Index");
		}

		public void render()
		{
			RenderCount++;
		}

		public void refresh()
		{
			RenderCount++;
		}

		public IvcCollisionDetector createCollisionDetector()
		{
			throw new NotSupportedException("The stand-in host has no collision detection");
		}

		public int SelectionCount
		{
			get { return 0; }
		}

		public IvcSelection getSelection(int Index)
		{
			throw new ArgumentOutOfRangeException("Index");
		}

		public IvcSelection findSelection(string Name)
		{
			return null;
		}

		public int MaterialCount
		{
			get { return Materials.Count; }
		}

		public IvcMaterial getMaterial(int Index)
		{
			return Materials[Index];
		}

		public IvcMaterial createMaterial(string Name)
		{
			Material material = new Material(Name);
			Materials.Add(material);
			return material;
		}

		public void deleteMaterial(string Name)
		{
			Materials.RemoveAll(m => (string)m.getProperty("Name") == Name);
		}

		public IvcMaterial findMaterial(string Name)
		{
			return Materials.FirstOrDefault(m => (string)m.getProperty("Name") == Name);
		}

		public void addClient(ref IvcClient Client)
		{
		}

		public void removeClient(ref IvcClient Client)
		{
		}
	}
}
