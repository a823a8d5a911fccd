/*
 * Builds the root of a property tree from a host property list and keeps a flat row list in step
 * with the visible nodes. CreatePropertyModel picks a model class for each property from its type,
 * domain and GUI subtype hint. The constructor adds the children sorted by display-order hint.
 * Changes to the tree come through NotifyRowsChanged, which updates the row list. Create and
 * delete events from the host list may come on other threads and are sent to the dispatcher before
 * the children change.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using vcCOM;

namespace TelveVo.Radical.Properties
{
	internal class TopLevelPropertyListModel : PropertyTreeViewModel, vcCOM.IvcPropertyListListener
	{
		/// <summary>
		/// The tests run in order and the first match wins. The result is null for property-list
		/// properties when showPropertyLists is false, and callers skip null.
		/// </summary>
		public static PropertyTreeViewModel CreatePropertyModel(PropertyTreeViewModel parent, vcCOM.IvcProperty property, bool showPropertyLists)
		{
			string type = (string)property.getProperty("Type");
			string domainType = (string)property.getProperty("DomainType");
			vcCOMgui.IvcGuiProperty guiProperty = property as vcCOMgui.IvcGuiProperty;
			vcCOM.IvcListProperty listProperty = property as vcCOM.IvcListProperty;
			string subType;
			if (guiProperty != null)
			{
				object sub = guiProperty.GetHint("Subtype");
				subType = sub == null ? "" : (string)sub;
			}
			else
				subType = "";
			// List properties are checked before the type string, so a list of any element type
			// gets a list model.
			if (listProperty != null)
			{
				vcCOM.IvcPropertyListListProperty listListProperty = listProperty as vcCOM.IvcPropertyListListProperty;
				if (listListProperty != null)
					return new PropertyListListPropertyModel(parent, listListProperty);
				else
					return new ListPropertyModel(parent, listProperty);
			}
			else if (type == "PropertyList")
			{
				return showPropertyLists ? new PropertyListPropertyModel(parent, property) : null;
			}
			else if (type == "Boolean")
			{
				return new BooleanPropertyModel(parent, property);
			}
			else if (type == "Button")
			{
				return new ButtonPropertyModel(parent, property);
			}
			else if (type == "Vector")
			{
				// A vector with subtype hint "rgbaValue" is edited as a color. Other vectors are
				// edited per component.
				if (subType == "rgbaValue")
					return new ColorPropertyModel(parent, property);
				else
					return new VectorPropertyModel(parent, property);
			}
			else if (type == "Matrix")
			{
				return new MatrixPropertyModel(parent, property);
			}
			else if (type == "Bitmap")
			{
				return new BitmapPropertyModel(parent, property);
			}
			else if (type == "Ref<Material>")
			{
				return new MaterialPropertyModel(parent, property);
			}
			else if (type == "Ref<Component>")
			{
				return new ComponentDomainPropertyModel(parent, property);
			}
			else if (type == "Ref<Property>")
			{
				return new PropertyDomainPropertyModel(parent, property);
			}
			else if (type.StartsWith("Enumeration"))
			{
				return new EnumerationPropertyModel(parent, property);
			}
			else if (domainType == "Set")
			{
				// Reached only when no earlier type test matched, so for example an enumeration or
				// a material reference with a set domain keeps its own model.
				return new BasicSetDomainPropertyModel(parent, property);
			}
			else if (type == "String" && (subType == "pythonScript" || subType == "longText"))
			{
				// A string with any other subtype, or none, falls through to the plain model.
				return new StringPropertyModel(parent, property);
			}
			else if (type == "Integer" && subType.StartsWith("bitPattern:"))
			{
				return new BitPatternPropertyModel(parent, property);
			}
			else
			{
				// Fallback for every type not matched above, including plain strings and integers
				// without a bit-pattern hint.
				return new PropertyModel(parent, property);
			}
		}

		public static PropertyTreeViewModel CreatePropertyModel(PropertyTreeViewModel parent, vcCOM.IvcProperty property)
		{
			return CreatePropertyModel(parent, property, true);
		}

		private vcCOM.IvcPropertyList2 properties;
		private bool showPropertyLists;
		private bool allowPropertyEdit;

		private ObservableCollection<PropertyTreeViewModel> rows;

		private System.Windows.Threading.Dispatcher dispatcher;
		
		public TopLevelPropertyListModel(System.Windows.Threading.Dispatcher dispatcher, vcCOM.IvcPropertyList2 properties, bool showPropertyLists, bool allowPropertyEdit)
			: base(null, false)
		{
			this.properties = properties;
			this.dispatcher = dispatcher;
			this.showPropertyLists = showPropertyLists;
			this.allowPropertyEdit = allowPropertyEdit;
			this.rows = new ObservableCollection<PropertyTreeViewModel>();

			// A null list gives no children. The "is" test below is also false for null, so no
			// listener is added.
			int propCount = 0;
			if (properties != null)
				propCount = properties.PropertyCount;
			this.IsExpanded = true;

			List<int> childDisplayOrders = new List<int>();

			for (int index = 0; index < propCount; index++)
			{
				string name = properties.getPropertyName(index);
				vcCOM.IvcProperty property = properties.getPropertyObject(name);

				// Properties without a DisplayOrder hint get -1 and sort before any hinted
				// property with a higher order.
				int displayOrder = -1;

				if (property is vcCOMgui.IvcGuiProperty)
				{
					object rawOrder = ((vcCOMgui.IvcGuiProperty)property).GetHint("DisplayOrder");
					if (rawOrder != null)
						displayOrder = (int)rawOrder;
				}

				// The insertion keeps the children sorted by display order; equal orders go after
				// the last equal one, so they keep the host's order.
				int targetIndex = childDisplayOrders.BinarySearch(displayOrder);
				if (targetIndex < 0)
					targetIndex = ~targetIndex;
				while (targetIndex < childDisplayOrders.Count && childDisplayOrders[targetIndex] == displayOrder)
					targetIndex++;
				// The position is worked out before the model is built, and a null model records
				// no order, so later inserts stay consistent.
				PropertyTreeViewModel model = CreatePropertyModel(this, property, showPropertyLists);
				if (model != null)
				{
					Children.Insert(targetIndex, model);
					childDisplayOrders.Insert(targetIndex, displayOrder);
				}
			}

			// Added after the sorted properties, so the add row stays last.
			if (AllowPropertyEdit && properties != null && properties.CanCreateProperties)
				Children.Add(new AddPropertyModel(this, properties));

			if (properties is vcCOM.IvcEventPropertyList)
			{
				vcCOM.IvcPropertyListListener listListener = this;
				((vcCOM.IvcEventPropertyList)properties).addListener(ref listListener);
			}
		}

		/// <summary>
		/// Adds the node and then, only if it is expanded, its descendants depth-first, matching
		/// the top-to-bottom order on screen.
		/// </summary>
		private void ReadRowsFromNode(PropertyTreeViewModel node)
		{
			rows.Add(node);
			if (node.IsExpanded)
			{
				foreach (PropertyTreeViewModel child in node.Children)
					ReadRowsFromNode(child);
			}
		}

		public ObservableCollection<PropertyTreeViewModel> Rows
		{
			get { return rows; }
		}

		/// <summary>
		/// The root itself is not a row. Rows begin with its children.
		/// </summary>
		private void RebuildRowList()
		{
			rows.Clear();
			foreach (PropertyTreeViewModel child in Children)
				ReadRowsFromNode(child);
		}

		/// <summary>
		/// Both local indexes are turned into positions in the flat row list before any change is
		/// made.
		/// </summary>
		protected override void NotifyRowsChanged(NotifyCollectionChangedAction action, int oldItemCount, int newItemCount, int oldLocalIndex, int newLocalIndex)
		{
			int oldParentIndex = IndexToParent(oldLocalIndex);
			int newParentIndex = IndexToParent(newLocalIndex);
			switch (action)
			{
				case NotifyCollectionChangedAction.Add:
					{
						// Reversing the rows and inserting each at the same index leaves them in
						// their original order: [a, b] reversed to [b, a] and inserted at i gives
						// a, b.
						List<PropertyTreeViewModel> changedRows = CollectRows(newLocalIndex, newItemCount);
						changedRows.Reverse();
						foreach (PropertyTreeViewModel row in changedRows)
							rows.Insert(newParentIndex, row);
					}
					break;
				case NotifyCollectionChangedAction.Move:
					if (oldParentIndex < newParentIndex)
					{
						// When moving forward, the item at the old index shifts down each time, so
						// the same source index is used again; each row goes to the last index of
						// the block's new place.
						for (int index = 0; index < oldItemCount; index++)
							rows.Move(oldParentIndex, newParentIndex + oldItemCount - 1);
					}
					else
					{
						// Moving backward keeps the block's order by stepping both indexes: a
						// block of two at 5 moving to 1 goes 5 to 1, then 6 to 2.
						for (int index = 0; index < oldItemCount; index++)
							rows.Move(oldParentIndex++, newParentIndex++);
					}
					break;
				case NotifyCollectionChangedAction.Remove:
					// Removing at one index repeatedly takes out a run of rows, since later rows
					// shift down after each removal.
					for (int index = 0; index < oldItemCount; index++)
						rows.RemoveAt(oldParentIndex);
					break;
				case NotifyCollectionChangedAction.Replace:
					for (int index = 0; index < oldItemCount; index++)
						rows.RemoveAt(oldParentIndex);
					{
						// The new rows are collected from the old local index, where the
						// replacements now sit.
						List<PropertyTreeViewModel> changedRows = CollectRows(oldLocalIndex, newItemCount);
						changedRows.Reverse();
						foreach (PropertyTreeViewModel row in changedRows)
							rows.Insert(oldParentIndex, row);
					}
					break;
				case NotifyCollectionChangedAction.Reset:
					RebuildRowList();
					break;
			}
		}

		#region IvcPropertyListListener Members

		public void notifyPropertyCreated(string Name)
		{
			// Calls on the UI thread run at once. Calls from other threads are queued and run
			// later, without waiting.
			if (Dispatcher.CheckAccess())
				doPropertyCreated(Name);
			else
				Dispatcher.BeginInvoke(DispatcherPriority.Normal, new PropertyListChangeHandler(doPropertyCreated), Name);
		}

		public void notifyPropertyDeleted(string Name)
		{
			if (Dispatcher.CheckAccess())
				doPropertyDeleted(Name);
			else
				Dispatcher.BeginInvoke(DispatcherPriority.Normal, new PropertyListChangeHandler(doPropertyDeleted), Name);
		}

		public void notifyPropertyValueChanged(string Name, object Value)
		{
			
		}

		#endregion

		private delegate void PropertyListChangeHandler(string Name);

		/// <summary>
		/// New properties are added at the end and are not placed by display order.
		/// </summary>
		private void doPropertyCreated(string Name)
		{
			var newProperty = properties.getPropertyObject(Name);
			var newObject = CreatePropertyModel(this, newProperty, showPropertyLists);
			if (newObject != null)
				Children.Add(newObject);
		}

		private void doPropertyDeleted(string Name)
		{
			// Only PropertyModel children are searched. When no child matches the name, nothing
			// happens.
			PropertyModel removedPropertyModel = Children.OfType<PropertyModel>().FirstOrDefault(pm => pm.Name == Name);
			if (removedPropertyModel != null)
			{
				removedPropertyModel.DetachTree();
				Children.Remove(removedPropertyModel);
			}
		}

		protected override void DetachItem()
		{
			base.DetachItem();
			// A COMException while unsubscribing is ignored, so detaching always finishes and the
			// list reference is dropped.
			try
			{
				if (properties is vcCOM.IvcEventPropertyList)
				{
					vcCOM.IvcPropertyListListener listListener = this;
					((vcCOM.IvcEventPropertyList)properties).removeListener(ref listListener);
				}
			}
			catch (COMException) { }
			this.properties = null;

		}

		protected override System.Windows.Threading.Dispatcher Dispatcher
		{
			get { return dispatcher; }
		}

		protected override bool AllowPropertyEdit
		{
			get { return allowPropertyEdit; }
		}
	}
}
