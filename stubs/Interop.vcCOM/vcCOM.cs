// Stand-in for the host application's type library (vcCOM): only the interfaces and members that
// this repo calls or implements. The host itself (3D application, COM server) cannot be had here.
namespace vcCOM
{
	public interface IvcPropertyList
	{
		int PropertyCount { get; }
		string getPropertyName(int Index);
		object getProperty(string Name);
		void setProperty(string Name, object Value);
		bool CanCreateProperties { get; }
		bool canDeleteProperty(string Name);
		bool canSetProperty(string Name);
		void createProperty(string Name, object Value);
		void deleteProperty(string Name);
	}

	public interface IvcPropertyList2 : IvcPropertyList
	{
		IvcProperty getPropertyObject(string Name);
		IvcProperty createPropertyOfType(string Type, string Name, object Value);
		object getExtendedProperty(string Name);
	}

	public interface IvcProperty : IvcPropertyList
	{
		object Value { get; set; }
		object ExtendedValue { get; }
		IvcPropertyList PropertyList { get; }
	}

	public interface IvcEventProperty : IvcProperty
	{
		void addListener(ref IvcEventPropertyListener listener);
		void removeListener(ref IvcEventPropertyListener listener);
	}

	public interface IvcEventPropertyListener
	{
		void notifySetupChanged(ref IvcProperty Property);
		void notifyValueChanged(ref IvcProperty Property, object Value);
	}

	public interface IvcEventPropertyList
	{
		bool addListener(ref IvcPropertyListListener listener);
		bool removeListener(ref IvcPropertyListListener listener);
	}

	public interface IvcPropertyListListener
	{
		void notifyPropertyCreated(string Name);
		void notifyPropertyDeleted(string Name);
		void notifyPropertyValueChanged(string Name, object Value);
	}

	public interface IvcListProperty : IvcProperty
	{
		int ValueCount { get; }
	}

	public interface IvcPropertyListListProperty : IvcListProperty
	{
		object GetExtendedValueAt(int Index);
		IvcPropertyListTemplate GetTemplateFromValue(object Value);
		object AddValueFromTemplate(string TemplateName);
		void DeleteValueAt(int Index);
		object Templates { get; }
		bool SupportsGenericValues { get; }
	}

	public interface IvcPropertyListTemplate
	{
		string Name { get; }
		bool CanInstanceCreateProperties { get; }
	}

	public interface IvcCommand : IvcPropertyList
	{
		void execute();
	}

	/// <summary>Values of a report's "ChartType" property.</summary>
	public enum PropertyChartTypeValues
	{
		CHART_TYPE_LINE = 1,
		CHART_TYPE_PIE = 2,
		CHART_TYPE_BAR = 3,
		CHART_TYPE_GANTT = 4
	}

	public interface IvcApplication : IvcPropertyList
	{
		new int PropertyCount { get; }
		new string getPropertyName(int Index);
		new object getProperty(string Name);
		new void setProperty(string Name, object Value);
		new bool CanCreateProperties { get; }
		new bool canDeleteProperty(string Name);
		new bool canSetProperty(string Name);
		new void createProperty(string Name, object Value);
		new void deleteProperty(string Name);
		int CommandCount { get; }
		string getCommandName(int Index);
		void clear();
		void load(string Uri);
		void save(string Uri);
		IvcNode RootNode { get; }
		IvcComponent createComponent(string Name);
		int ComponentCount { get; }
		IvcComponent getComponent(int Index);
		int FeatureTypeCount { get; }
		string getFeatureType(int Index);
		int BehaviourTypeCount { get; }
		string getBehaviourType(int Index);
		IvcCommand getCommand(string Name);
		void render();
		void refresh();
		IvcCollisionDetector createCollisionDetector();
		int SelectionCount { get; }
		IvcSelection getSelection(int Index);
		IvcSelection findSelection(string Name);
		IvcComponent findComponent(string Name);
		int MaterialCount { get; }
		IvcMaterial getMaterial(int Index);
		IvcMaterial createMaterial(string Name);
		void deleteMaterial(string Name);
		IvcMaterial findMaterial(string Name);
		void addClient(ref IvcClient Client);
		void removeClient(ref IvcClient Client);
	}

	public interface IvcApplication2 : IvcApplication
	{
		new int PropertyCount { get; }
		new string getPropertyName(int Index);
		new object getProperty(string Name);
		new void setProperty(string Name, object Value);
		new bool CanCreateProperties { get; }
		new bool canDeleteProperty(string Name);
		new bool canSetProperty(string Name);
		new void createProperty(string Name, object Value);
		new void deleteProperty(string Name);
		new int CommandCount { get; }
		new string getCommandName(int Index);
		new void clear();
		new void load(string Uri);
		new void save(string Uri);
		new IvcNode RootNode { get; }
		new IvcComponent createComponent(string Name);
		new int ComponentCount { get; }
		new IvcComponent getComponent(int Index);
		new int FeatureTypeCount { get; }
		new string getFeatureType(int Index);
		new int BehaviourTypeCount { get; }
		new string getBehaviourType(int Index);
		new IvcCommand getCommand(string Name);
		new void render();
		new void refresh();
		new IvcCollisionDetector createCollisionDetector();
		new int SelectionCount { get; }
		new IvcSelection getSelection(int Index);
		new IvcSelection findSelection(string Name);
		new IvcComponent findComponent(string Name);
		new int MaterialCount { get; }
		new IvcMaterial getMaterial(int Index);
		new IvcMaterial createMaterial(string Name);
		new void deleteMaterial(string Name);
		new IvcMaterial findMaterial(string Name);
		new void addClient(ref IvcClient Client);
		new void removeClient(ref IvcClient Client);
	}

	public interface Ivc3DWindow
	{
		int LayoutItemCount { get; }
		IvcPropertyList getLayoutItem(int itemIndex);
		IvcPropertyList findLayoutItem(string itemName);
		IvcPropertyList createLayoutItem(string itemType);
		void destroyLayoutItem(ref IvcPropertyList layoutItem);
		IvcView CurrentView { get; }
		void setCurrentView(IvcView View);
		int ViewCount { get; }
		IvcView getView(int Index);
		IvcView findView(string Name);
		IvcView createView(string Name);
		void deleteView(IvcView View);
		object getCursorInPlane(int CursorX, int CursorY, object PlaneOrigin, object PlaneDirection);
		bool getCursorOnGeometry(int CursorX, int CursorY, IvcNode Node, int GeometryType, int Threshold, out IvcPrimitive HitPrimitive, out IvcNode HitNode, out object HitMatrix);
		void getPositionCursor(object WorldPosition, out int CursorX, out int CursorY);
		object getCursorOnViewPlane(int CursorX, int CursorY);
		void getCursor(out int CursorY, out int CursorX);
		bool getCursorOnHandle(int CursorX, int CursorY, int Threshold, out IvcPropertyList HitHandle, out object HitMatrix);
	}

	public interface IvcLayerManager
	{
		int LayerCount { get; }
		IvcLayer getLayer(int Index);
		IvcLayer findLayer(string Name);
		IvcLayer createLayer(string Name);
		bool removeLayer(string Name);
	}

	/// <summary>The application object as an embeddable control hands it out.</summary>
	public interface IvcApplicationControl
	{
		IvcApplication Application { get; }
	}

	/// <summary>Source (event) interface of the host's controls; the repo handles no event of it.</summary>
	[System.Runtime.InteropServices.Guid("54CC84EC-A5B6-41AD-9ADD-F5A9624B7DEC")]
	public interface IvcApplicationControlEvents
	{
	}

	public interface IvcComponent : IvcPropertyList
	{
		IvcNode RootNode { get; }
		void rebuild();
	}

	public interface IvcNode
	{
		IvcFeature RootFeature { get; }
	}

	public interface IvcFeature : IvcPropertyList
	{
		IvcFeature createFeature(string Type);
	}

	public interface IvcGeometryFeature : IvcFeature
	{
		IvcGeometryContainer Geometry { get; }
	}

	public interface IvcGeometryContainer
	{
		IvcPrimitive createPolygonSet();
	}

	public interface IvcPrimitive : IvcPropertyList
	{
	}

	public interface IvcMaterial : IvcPropertyList
	{
	}

	public interface IvcAddonLicensor
	{
		IvcAddonLicense ActivateAndRequestLicense(string Feature, string Version, string Description, string LicenseString, string Path, string Availability, ref string Code);
	}

	public interface IvcAddonLicense
	{
	}

	public interface IvcCollisionDetector
	{
	}

	public interface IvcSelection
	{
	}

	public interface IvcClient
	{
	}

	public interface IvcView
	{
	}

	public interface IvcLayer
	{
	}
}
