#pragma warning disable 1591

namespace vc3DCreate
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    /// <summary>
    /// ComImport plus this Guid makes new vcc3DCreateClass() create the COM class registered under
    /// that identifier, and creation throws a COMException if it is not registered.
    /// ComSourceInterfaces names Ivcc3DCreateEvents as the outgoing event interface, in the
    /// double-null-terminated form the string constructor needs, so events on
    /// Ivcc3DCreateEvents_Event can be hooked with += on an instance. ClassInterfaceType.None means
    /// no class interface is generated, so COM clients see only the listed interfaces.
    /// </summary>
    [ComImport()]
    [Guid("BB800FC2-8754-4BB2-A2FC-A37D8EAB12A7")]
    [ComSourceInterfaces("vc3DCreate.Ivcc3DCreateEvents\0\0")]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ClassInterface(ClassInterfaceType.None)]
    public class vcc3DCreateClass : Ivcc3DCreate, vcc3DCreate, Ivcc3DCreateEvents_Event, vcCOM.IvcApplication, vcCOM.IvcPropertyList, vcCOM.IvcApplication2, vcCOM.Ivc3DWindow, vcCOM.IvcLayerManager, vcCOMecat.IvcECat, vcCOMecat.IvcECatConfig
    {
        
        /// <summary>
        /// The COM property PropertyCount: the runtime forwards its getter to the COM object. The
        /// other read-only properties below follow the same pattern.
        /// </summary>
        public virtual extern int PropertyCount
        {
            // An InternalCall extern has no managed body, and because these signatures do not use
            // PreserveSig, a failing HRESULT from the COM object comes back as an exception rather
            // than as a return value.
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// Used with PropertyCount to enumerate the property names that the name-taking members
        /// below accept as keys. This class does not check Index, so the COM object decides what
        /// happens when it is out of range.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string getPropertyName([In()] int Index);
        
        /// <summary>
        /// The value comes back as a VARIANT (UnmanagedType.Struct) converted to a boxed object, so
        /// callers must cast or convert it to the type they expect.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object getProperty([In()] [MarshalAs(UnmanagedType.BStr)] string Name);
        
        /// <summary>
        /// Value goes out as a VARIANT, so the boxed type the caller passes decides the variant
        /// type the COM object receives: an int becomes a 4-byte integer variant and a double
        /// becomes an 8-byte real.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void setProperty([In()] [MarshalAs(UnmanagedType.BStr)] string Name, [In()] [MarshalAs(UnmanagedType.Struct)] object Value);
        
        /// <summary>
        /// Reports whether the list accepts new names through createProperty. This class does not
        /// enforce it; any refusal comes from the COM object.
        /// </summary>
        public virtual extern bool CanCreateProperties
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        /// <summary>
        /// The query counterpart of deleteProperty for a single name, just as canSetProperty is for
        /// setProperty.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern bool canDeleteProperty([In()] [MarshalAs(UnmanagedType.BStr)] string Name);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern bool canSetProperty([In()] [MarshalAs(UnmanagedType.BStr)] string Name);
        
        /// <summary>
        /// Adds a property under Name with an initial VARIANT value, using the same
        /// boxing-to-variant rule as setProperty.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void createProperty([In()] [MarshalAs(UnmanagedType.BStr)] string Name, [In()] [MarshalAs(UnmanagedType.Struct)] object Value);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void deleteProperty([In()] [MarshalAs(UnmanagedType.BStr)] string Name);
        
        /// <summary>
        /// CommandCount and getCommandName enumerate command names by index, while getCommand takes
        /// a name string and returns the command object.
        /// </summary>
        public virtual extern int CommandCount
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string getCommandName([In()] int Index);
        
        /// <summary>
        /// Nothing is cached in this class. After clear or load, any counts or objects read earlier
        /// are stale snapshots and must be fetched again from the COM object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void clear();
        
        /// <summary>
        /// Uri is passed as a BSTR and resolved entirely by the COM object. A load that fails
        /// surfaces as an exception.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void load([In()] [MarshalAs(UnmanagedType.BStr)] string Uri);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void save([In()] [MarshalAs(UnmanagedType.BStr)] string Uri);
        
        /// <summary>
        /// The node arrives as a COM interface pointer wrapped in a runtime callable wrapper, which
        /// keeps the underlying object referenced for as long as the wrapper is reachable.
        /// </summary>
        public virtual extern vcCOM.IvcNode RootNode
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        
        /// <summary>
        /// Name is the only input, and the new component comes back as an interface wrapper.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern vcCOM.IvcComponent createComponent([In()] [MarshalAs(UnmanagedType.BStr)] string Name);
        
        /// <summary>
        /// Components can be reached in two ways: by index through ComponentCount and getComponent,
        /// or by name through findComponent.
        /// </summary>
        public virtual extern int ComponentCount
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern vcCOM.IvcComponent getComponent([In()] int Index);

        /// <summary>
        /// FeatureTypeCount with getFeatureType, and BehaviourTypeCount with getBehaviourType, each
        /// enumerate a list of plain type-name strings by index.
        /// </summary>
        public virtual extern int FeatureTypeCount
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string getFeatureType([In()] int Index);
        
        public virtual extern int BehaviourTypeCount
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string getBehaviourType([In()] int Index);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern vcCOM.IvcCommand getCommand([In()] [MarshalAs(UnmanagedType.BStr)] string Name);
        
        /// <summary>
        /// render and refresh take no input and return nothing; any effect they have is visible
        /// only on the COM side.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void render();
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void refresh();
        
        /// <summary>
        /// No argument is passed. The returned interface wrapper is the caller's to hold for as
        /// long as it needs the detector.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern vcCOM.IvcCollisionDetector createCollisionDetector();
        
        /// <summary>
        /// Selections follow the same access pattern as components: by index through SelectionCount
        /// and getSelection, or by name through findSelection.
        /// </summary>
        public virtual extern int SelectionCount
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern vcCOM.IvcSelection getSelection([In()] int Index);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern vcCOM.IvcSelection findSelection([In()] [MarshalAs(UnmanagedType.BStr)] string Name);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern vcCOM.IvcComponent findComponent([In()] [MarshalAs(UnmanagedType.BStr)] string Name);
        
        /// <summary>
        /// Materials are reachable by index through MaterialCount and getMaterial, or by name
        /// through findMaterial. createMaterial and deleteMaterial also key on the name.
        /// </summary>
        public virtual extern int MaterialCount
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern vcCOM.IvcMaterial getMaterial([In()] int Index);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern vcCOM.IvcMaterial createMaterial([In()] [MarshalAs(UnmanagedType.BStr)] string Name);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void deleteMaterial([In()] [MarshalAs(UnmanagedType.BStr)] string Name);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern vcCOM.IvcMaterial findMaterial([In()] [MarshalAs(UnmanagedType.BStr)] string Name);
        
        /// <summary>
        /// Client is declared ref with [In], so the runtime passes a pointer to the interface
        /// pointer and does not copy a value back. Callers must pass a variable, not an expression.
        /// removeClient has the same shape.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void addClient([In()] [MarshalAs(UnmanagedType.Interface)] ref vcCOM.IvcClient Client);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void removeClient([In()] [MarshalAs(UnmanagedType.Interface)] ref vcCOM.IvcClient Client);

        /// <summary>
        /// These explicit implementations bind calls made through an IvcPropertyList reference to
        /// that interface's own slots on the COM object, instead of letting the public members
        /// above satisfy them. They are only reachable through a cast to IvcPropertyList.
        /// </summary>
        extern int vcCOM.IvcPropertyList.PropertyCount
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        extern string vcCOM.IvcPropertyList.getPropertyName([In()] int Index);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        extern object vcCOM.IvcPropertyList.getProperty([In()] [MarshalAs(UnmanagedType.BStr)] string Name);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        extern void vcCOM.IvcPropertyList.setProperty([In()] [MarshalAs(UnmanagedType.BStr)] string Name, [In()] [MarshalAs(UnmanagedType.Struct)] object Value);

        extern bool vcCOM.IvcPropertyList.CanCreateProperties
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        extern bool vcCOM.IvcPropertyList.canDeleteProperty([In()] [MarshalAs(UnmanagedType.BStr)] string Name);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        extern bool vcCOM.IvcPropertyList.canSetProperty([In()] [MarshalAs(UnmanagedType.BStr)] string Name);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        extern void vcCOM.IvcPropertyList.createProperty([In()] [MarshalAs(UnmanagedType.BStr)] string Name, [In()] [MarshalAs(UnmanagedType.Struct)] object Value);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        extern void vcCOM.IvcPropertyList.deleteProperty([In()] [MarshalAs(UnmanagedType.BStr)] string Name);

        /// <summary>
        /// The same explicit binding applies to IvcApplication2, covering both its property-list
        /// members and its application members, so calls through an IvcApplication2 reference use
        /// that interface's slots.
        /// </summary>
        extern int vcCOM.IvcApplication2.PropertyCount
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        extern string vcCOM.IvcApplication2.getPropertyName([In()] int Index);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        extern object vcCOM.IvcApplication2.getProperty([In()] [MarshalAs(UnmanagedType.BStr)] string Name);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        extern void vcCOM.IvcApplication2.setProperty([In()] [MarshalAs(UnmanagedType.BStr)] string Name, [In()] [MarshalAs(UnmanagedType.Struct)] object Value);

        extern bool vcCOM.IvcApplication2.CanCreateProperties
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        extern bool vcCOM.IvcApplication2.canDeleteProperty([In()] [MarshalAs(UnmanagedType.BStr)] string Name);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        extern bool vcCOM.IvcApplication2.canSetProperty([In()] [MarshalAs(UnmanagedType.BStr)] string Name);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        extern void vcCOM.IvcApplication2.createProperty([In()] [MarshalAs(UnmanagedType.BStr)] string Name, [In()] [MarshalAs(UnmanagedType.Struct)] object Value);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        extern void vcCOM.IvcApplication2.deleteProperty([In()] [MarshalAs(UnmanagedType.BStr)] string Name);

        /// <summary>
        /// The command, document, component, selection, material and client members below repeat
        /// the public ones with identical marshaling. Only the interface they dispatch through
        /// differs.
        /// </summary>
        extern int vcCOM.IvcApplication2.CommandCount
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        extern string vcCOM.IvcApplication2.getCommandName([In()] int Index);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        extern void vcCOM.IvcApplication2.clear();
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        extern void vcCOM.IvcApplication2.load([In()] [MarshalAs(UnmanagedType.BStr)] string Uri);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        extern void vcCOM.IvcApplication2.save([In()] [MarshalAs(UnmanagedType.BStr)] string Uri);

        extern vcCOM.IvcNode vcCOM.IvcApplication2.RootNode
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        extern vcCOM.IvcComponent vcCOM.IvcApplication2.createComponent([In()] [MarshalAs(UnmanagedType.BStr)] string Name);

        extern int vcCOM.IvcApplication2.ComponentCount
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        extern vcCOM.IvcComponent vcCOM.IvcApplication2.getComponent([In()] int Index);

        extern int vcCOM.IvcApplication2.FeatureTypeCount
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        extern string vcCOM.IvcApplication2.getFeatureType([In()] int Index);

        extern int vcCOM.IvcApplication2.BehaviourTypeCount
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        extern string vcCOM.IvcApplication2.getBehaviourType([In()] int Index);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        extern vcCOM.IvcCommand vcCOM.IvcApplication2.getCommand([In()] [MarshalAs(UnmanagedType.BStr)] string Name);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        extern void vcCOM.IvcApplication2.render();
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        extern void vcCOM.IvcApplication2.refresh();
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        extern vcCOM.IvcCollisionDetector vcCOM.IvcApplication2.createCollisionDetector();

        extern int vcCOM.IvcApplication2.SelectionCount
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        extern vcCOM.IvcSelection vcCOM.IvcApplication2.getSelection([In()] int Index);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        extern vcCOM.IvcSelection vcCOM.IvcApplication2.findSelection([In()] [MarshalAs(UnmanagedType.BStr)] string Name);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        extern vcCOM.IvcComponent vcCOM.IvcApplication2.findComponent([In()] [MarshalAs(UnmanagedType.BStr)] string Name);

        extern int vcCOM.IvcApplication2.MaterialCount
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        extern vcCOM.IvcMaterial vcCOM.IvcApplication2.getMaterial([In()] int Index);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        extern vcCOM.IvcMaterial vcCOM.IvcApplication2.createMaterial([In()] [MarshalAs(UnmanagedType.BStr)] string Name);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        extern void vcCOM.IvcApplication2.deleteMaterial([In()] [MarshalAs(UnmanagedType.BStr)] string Name);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        extern vcCOM.IvcMaterial vcCOM.IvcApplication2.findMaterial([In()] [MarshalAs(UnmanagedType.BStr)] string Name);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        extern void vcCOM.IvcApplication2.addClient([In()] [MarshalAs(UnmanagedType.Interface)] ref vcCOM.IvcClient Client);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        extern void vcCOM.IvcApplication2.removeClient([In()] [MarshalAs(UnmanagedType.Interface)] ref vcCOM.IvcClient Client);
        
        /// <summary>
        /// Layout items can be reached by index through LayoutItemCount and getLayoutItem, or by
        /// name through findLayoutItem. Each item is returned as an IvcPropertyList, so its
        /// settings are read and written with getProperty and setProperty on that list.
        /// </summary>
        public virtual extern int LayoutItemCount
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern vcCOM.IvcPropertyList getLayoutItem([In()] int itemIndex);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern vcCOM.IvcPropertyList findLayoutItem([In()] [MarshalAs(UnmanagedType.BStr)] string itemName);
        
        /// <summary>
        /// Unlike the other create methods in this class, this one takes a type string (itemType)
        /// rather than a name.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern vcCOM.IvcPropertyList createLayoutItem([In()] [MarshalAs(UnmanagedType.BStr)] string itemType);
        
        /// <summary>
        /// The item is passed by ref, which means a pointer to the interface pointer. The caller
        /// must supply a variable holding the wrapper obtained from getLayoutItem, findLayoutItem
        /// or createLayoutItem.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void destroyLayoutItem([In()] [MarshalAs(UnmanagedType.Interface)] ref vcCOM.IvcPropertyList layoutItem);
        
        /// <summary>
        /// Nothing is cached, so each read of CurrentView asks the COM object again. setCurrentView
        /// takes a view object rather than a name, so a name has to go through findView or getView
        /// first.
        /// </summary>
        public virtual extern vcCOM.IvcView CurrentView
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            [return: MarshalAs(UnmanagedType.Interface)]
            get;
        }

        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void setCurrentView([In()] [MarshalAs(UnmanagedType.Interface)] vcCOM.IvcView View);
        
        public virtual extern int ViewCount
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern vcCOM.IvcView getView([In()] int Index);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern vcCOM.IvcView findView([In()] [MarshalAs(UnmanagedType.BStr)] string Name);
        
        /// <summary>
        /// Views are created by name but deleted by object: deleteView needs the IvcView wrapper,
        /// not the string.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern vcCOM.IvcView createView([In()] [MarshalAs(UnmanagedType.BStr)] string Name);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void deleteView([In()] [MarshalAs(UnmanagedType.Interface)] vcCOM.IvcView View);
        
        /// <summary>
        /// Takes two integer cursor coordinates plus two VARIANT inputs, and returns a VARIANT
        /// converted to object, so the caller has to convert the result itself.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object getCursorInPlane([In()] int CursorX, [In()] int CursorY, [In()] [MarshalAs(UnmanagedType.Struct)] object PlaneOrigin, [In()] [MarshalAs(UnmanagedType.Struct)] object PlaneDirection);
        
        /// <summary>
        /// The bool result comes back alongside three out values. Because these are [Out] out
        /// parameters, nothing is sent in for them and the runtime only copies the results back.
        /// HitMatrix arrives as a VARIANT-converted object that callers must cast.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern bool getCursorOnGeometry([In()] int CursorX, [In()] int CursorY, [In()] [MarshalAs(UnmanagedType.Interface)] vcCOM.IvcNode Node, [In()] int GeometryType, [In()] int Threshold, [Out()] [MarshalAs(UnmanagedType.Interface)] out vcCOM.IvcPrimitive HitPrimitive, [Out()] [MarshalAs(UnmanagedType.Interface)] out vcCOM.IvcNode HitNode, [Out()] [MarshalAs(UnmanagedType.Struct)] out object HitMatrix);
        
        /// <summary>
        /// Works in the opposite direction from the cursor-to-position methods: it takes a VARIANT
        /// position in and gives two integer cursor coordinates out.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void getPositionCursor([In()] [MarshalAs(UnmanagedType.Struct)] object WorldPosition, out int CursorX, out int CursorY);
        
        /// <summary>
        /// Takes only a cursor X and Y with no plane arguments, and returns a VARIANT-converted
        /// object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object getCursorOnViewPlane([In()] int CursorX, [In()] int CursorY);
        
        /// <summary>
        /// The out parameters are ordered CursorY then CursorX, the reverse of the X, Y order used
        /// everywhere else. A positional call such as getCursor(out a, out b) puts Y into a. Named
        /// arguments (CursorX: x, CursorY: y) avoid mixing them up.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void getCursor(out int CursorY, out int CursorX);
        
        /// <summary>
        /// Follows the same hit-test shape as getCursorOnGeometry: a bool result, with the hit
        /// handle returned as an IvcPropertyList and its matrix as an object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern bool getCursorOnHandle([In()] int CursorX, [In()] int CursorY, [In()] int Threshold, [Out()] [MarshalAs(UnmanagedType.Interface)] out vcCOM.IvcPropertyList HitHandle, [Out()] [MarshalAs(UnmanagedType.Struct)] out object HitMatrix);

        /// <summary>
        /// Layers are reached by index through LayerCount and getLayer, or by name through
        /// findLayer. removeLayer returns a bool, unlike deleteMaterial and deleteProperty, which
        /// return nothing.
        /// </summary>
        public virtual extern int LayerCount
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern vcCOM.IvcLayer getLayer([In()] int Index);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern vcCOM.IvcLayer findLayer([In()] [MarshalAs(UnmanagedType.BStr)] string Name);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.Interface)]
        public virtual extern vcCOM.IvcLayer createLayer([In()] [MarshalAs(UnmanagedType.BStr)] string Name);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern bool removeLayer([In()] [MarshalAs(UnmanagedType.BStr)] string Name);
        
        /// <summary>
        /// getUriFromVcid and getVcidFromUri convert between the two string forms, one in each
        /// direction. Both take and return BSTR strings.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string getUriFromVcid([In()] [MarshalAs(UnmanagedType.BStr)] string Vcid);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string getVcidFromUri([In()] [MarshalAs(UnmanagedType.BStr)] string Uri);
        
        /// <summary>
        /// Takes two strings, ECatPath and RelativePath, and returns a single URI string.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [return: MarshalAs(UnmanagedType.BStr)]
        public virtual extern string getUriFromECatPath([In()] [MarshalAs(UnmanagedType.BStr)] string ECatPath, [In()] [MarshalAs(UnmanagedType.BStr)] string RelativePath);

        /// <summary>
        /// Returns a managed Array whose element type is not fixed by this declaration, so callers
        /// must cast its elements.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern Array getECatPathFromUri([In()] [MarshalAs(UnmanagedType.BStr)] string Uri);

        /// <summary>
        /// Each read of LocalECatPaths or RemoteECatPaths is a separate COM call that returns an
        /// Array, and nothing is cached here.
        /// </summary>
        public virtual extern Array LocalECatPaths
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        public virtual extern Array RemoteECatPaths
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        /// <summary>
        /// A read-only int from the COM object. addLocalPath and updateLocalPath each take a UserId
        /// of the same int type.
        /// </summary>
        public virtual extern int CurrentUserId
        {
            [MethodImpl(MethodImplOptions.InternalCall)]
            get;
        }

        /// <summary>
        /// Looks a path up by its integer pathId. translateName is passed straight through as a
        /// bool.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern Array getECatPath([In()] int pathId, [In()] bool translateName);

        /// <summary>
        /// Returns an int, while updateLocalPath and removeLocalPath identify an entry by an int
        /// pathId and report success as a bool.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern int addLocalPath([In()] [MarshalAs(UnmanagedType.BStr)] string Name, [In()] [MarshalAs(UnmanagedType.BStr)] string Path, [In()] [MarshalAs(UnmanagedType.BStr)] string SearchFilter, [In()] int UserId);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern bool updateLocalPath([In()] int pathId, [In()] [MarshalAs(UnmanagedType.BStr)] string Name, [In()] [MarshalAs(UnmanagedType.BStr)] string Path, [In()] [MarshalAs(UnmanagedType.BStr)] string SearchFilter, [In()] int UserId);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern bool removeLocalPath([In()] int pathId);
        
        /// <summary>
        /// Follows the same add, update and remove pattern for remote entries, taking a Uri and an
        /// integer SynchronizationInterval instead of a local Path, SearchFilter and UserId.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern int addRemotePath([In()] [MarshalAs(UnmanagedType.BStr)] string Name, [In()] [MarshalAs(UnmanagedType.BStr)] string Uri, [In()] int SynchronizationInterval);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern bool updateRemotePath([In()] int pathId, [In()] [MarshalAs(UnmanagedType.BStr)] string Name, [In()] [MarshalAs(UnmanagedType.BStr)] string Uri, [In()] int SynchronizationInterval);
        
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern bool removeRemotePath([In()] int pathId);

        /// <summary>
        /// Takes no input and returns nothing; its effect is only on the COM side.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern void notifyECatConfigChanged();

        /// <summary>
        /// Three bools select which paths are listed and whether names are translated. The result
        /// is an Array whose element type callers must cast.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        public virtual extern Array getECatPathList([In()] bool AllUsers, [In()] bool IncludeRemotePaths, [In()] bool TranslateNames);
    }
}
