using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace TelveVo.Radical.Properties
{
    /// <summary>
    /// Base class for viewmodels using a hierarchy structured like a tree.
    /// This tree has the following characteristics:
    /// - Nodes are lazyLoaded on demand, to optimize memory usage and startup time.
    /// - Indexes from rows are calculated up and down the tree hierarchy, because
    /// all nodes may be expanded at the same time (for instance when expanding a node that has already been loaded).
    /// </summary>
    class PropertyTreeViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Each node keeps only its offset inside its parent; RowIndex sums these offsets up to the
        /// root.
        /// </summary>
        private ObservableCollection<PropertyTreeViewModel> children;
        private bool isExpanded;
        private PropertyTreeViewModel parent;
        private int localRowIndex;
        /// <summary>
        /// Rows shown by this node and its expanded descendants, counting its own row, so never
        /// below 1.
        /// </summary>
        private int visibleCount;
        private bool customHeight;

        /// <summary>
        /// Only the root overrides these; every other node walks up through its parents to reach
        /// it.
        /// </summary>
        protected virtual Dispatcher Dispatcher { get { return parent.Dispatcher; } }
        protected virtual bool AllowPropertyEdit { get { return parent.AllowPropertyEdit; } }

        /// <summary>
        /// Index of row from root property.
        /// </summary>
        public int RowIndex
        {
            get
            {
                int index = localRowIndex;
                if (index == -1)
                {
                    // -1 means the node has not been indexed yet, so no absolute row is computed
                    // for it.
                    return -1;
                }
                if (parent != null)
                {
                    index += parent.RowIndex;
                }
                return index;
            }
        }
        /// <summary>
        /// Index of property in parent.
        /// </summary>
        private int LocalRowIndex
        {
            get { return this.localRowIndex; }
            set
            {
                this.localRowIndex = value;
                OnPropertyChanged("LocalRowIndex");
                OnPropertyChanged("RowIndex");
            }
        }

        /// <summary>
        /// Total number of lines in the tree, starting from this node.
        /// </summary>
        private int VisibleCount
        {
            get { return this.visibleCount; }
        }

        /// <summary>
        /// Initialize a new instance of PropertyTreeViewModel class.
        /// </summary>
        /// <param name="parent">Parent node.</param>
        /// <param name="lazyLoad">True to load children on first expansion.</param>
        protected PropertyTreeViewModel(PropertyTreeViewModel parent, bool lazyLoad)
        {
            this.parent = parent;
            this.children = new ObservableCollection<PropertyTreeViewModel>();
            this.visibleCount = 1;
            this.localRowIndex = -1;
            this.customHeight = false;
            if (lazyLoad)
            {
                this.children.Add(Dummy);
            }
            this.children.CollectionChanged += children_CollectionChanged;
        }

        /// <summary>
        /// Update row indexes of visible nodes.
        /// </summary>
        private void ReindexChildren(int start)
        {
            // The first child sits at offset 1, directly under this node's own row.
            int index = 1;
            if (!ChildrenLoaded)
            {
                return;
            }
            // Indexing resumes after the previous child, so children before start keep their
            // offsets.
            if (start > 0)
            {
                PropertyTreeViewModel child = children[start - 1];
                index = child.LocalRowIndex + child.VisibleCount;
            }
            for (int i = start; i < children.Count; i++)
            {
                children[i].LocalRowIndex = index;
                index += children[i].VisibleCount;
            }
            // A collapsed node shows only its own row, even though its children keep their
            // offsets.
            int newCount = isExpanded ? index : 1;
            if (visibleCount != newCount)
            {
                visibleCount = newCount;
                OnPropertyChanged("VisibleCount");
            }
        }
        private void ReindexChildren()
        {
            ReindexChildren(0);
        }

        /// <summary>
        /// Update indexes when a child is modified.
        /// </summary>
        private void children_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            System.Collections.Specialized.NotifyCollectionChangedAction action = System.Collections.Specialized.NotifyCollectionChangedAction.Reset;
            int oldItemCount = 0;
            int newItemCount = 0;
            int oldLocalIndex = -1;
            int newLocalIndex = -1;
            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    // Offsets are refreshed before reading them, so the new item's offset below is
                    // already current.
                    ReindexChildren(e.NewStartingIndex);
                    newItemCount = e.NewItems.Cast<PropertyTreeViewModel>().Sum(c => c.VisibleCount);
                    newLocalIndex = children[e.NewStartingIndex].LocalRowIndex;
                    action = System.Collections.Specialized.NotifyCollectionChangedAction.Add;
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                    // The offset is read before reindexing, so it is the moved item's position
                    // before the move; after reindexing it is its new position.
                    oldLocalIndex = children[e.NewStartingIndex].LocalRowIndex;
                    ReindexChildren(Math.Min(e.NewStartingIndex, e.OldStartingIndex));
                    newLocalIndex = children[e.NewStartingIndex].LocalRowIndex;
                    oldItemCount = e.OldItems.Cast<PropertyTreeViewModel>().Sum(c => c.VisibleCount);
                    newItemCount = oldItemCount;
                    action = System.Collections.Specialized.NotifyCollectionChangedAction.Move;
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                    // Before reindexing, the removed rows start where the previous sibling's rows
                    // end; removing the first child falls back to offset 1.
                    if (e.OldStartingIndex > 0)
                    {
                        oldLocalIndex = children[e.OldStartingIndex - 1].LocalRowIndex + children[e.OldStartingIndex - 1].VisibleCount;
                    }
                    else
                    {
                        oldLocalIndex = 1;
                    }
                    ReindexChildren(e.OldStartingIndex);
                    oldItemCount = e.OldItems.Cast<PropertyTreeViewModel>().Sum(c => c.VisibleCount);
                    if (e.NewItems != null)
                    {
                        newItemCount = e.NewItems.Cast<PropertyTreeViewModel>().Sum(c => c.VisibleCount);
                    }
                    action = e.Action;
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                    ReindexChildren();
                    action = System.Collections.Specialized.NotifyCollectionChangedAction.Reset;
                    break;
            }
            // Notify outside world only if there is something to notify.
            if (IsExpanded)
            {
                // The row range only changes while expanded, and a move or remove of zero rows is
                // not reported.
                if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset || oldItemCount > 0 || newItemCount > 0)
                {
                    NotifyRowsChanged(action, oldItemCount, newItemCount, oldLocalIndex, newLocalIndex);
                }
            }
        }

        /// <summary>
        /// A shared placeholder child that makes an unloaded node look expandable; it is compared
        /// by reference.
        /// </summary>
        private static PropertyTreeViewModel Dummy = new PropertyTreeViewModel();

        /// <summary>
        /// Only used for Dummy; its parent is null, so it must never ask for Dispatcher or
        /// AllowPropertyEdit.
        /// </summary>
        private PropertyTreeViewModel()
        { }
        /// <summary>
        /// Child nodes.
        /// </summary>
        public ObservableCollection<PropertyTreeViewModel> Children { get { return children; } }
        /// <summary>
        /// Called at lazy load time to load children. Children collection should be filled or contain Dummy.
        /// </summary>
        protected virtual void LoadChildren()
        { }

        protected virtual void DetachItem()
        { }

        protected bool HasCustomHeight
        {
            get { return customHeight; }
            set
            {
                if (customHeight != value)
                {
                    customHeight = value;
                    OnPropertyChanged("HasCustomHeight");
                    OnPropertyChanged("HeightGroupName");
                }
            }
        }

        /// <summary>
        /// Removes references to TelveVo instances to release the wrapped VC objects.
        /// After calling this method, this instance is useless.
        /// </summary>
        public void DetachTree()
        {
            // Children are detached before the node itself, so the whole subtree releases its
            // objects.
            if (this.Children != null)
            {
                foreach (PropertyTreeViewModel child in this.Children)
                {
                    child.DetachTree();
                }
            }
            DetachItem();
        }

        /// <summary>
        /// Let know if the property is expanded on the UI.
        /// </summary>
        public bool IsExpanded
        {
            get { return isExpanded; }
            set
            {
                if (value != isExpanded)
                {
                    isExpanded = value;
                    if (isExpanded)
                    {
                        // Collapsed children keep their own counts, so re-expanding restores every
                        // row that was open below.
                        int childCount = Children.Sum((PropertyTreeViewModel c) => c.VisibleCount);
                        visibleCount = 1 + childCount;
                        if (childCount > 0)
                        {
                            OnPropertyChanged("VisibleCount");
                            // The new rows are reported from offset 1, right below this node's
                            // row.
                            NotifyRowsChanged(System.Collections.Specialized.NotifyCollectionChangedAction.Add, 0, childCount, -1, 1);
                        }
                    }
                    else if (visibleCount > 1)
                    {
                        int oldItemCount = visibleCount - 1;
                        visibleCount = 1;
                        NotifyRowsChanged(System.Collections.Specialized.NotifyCollectionChangedAction.Remove, oldItemCount, 0, 1, -1);
                        OnPropertyChanged("VisibleCount");
                    }
                    OnPropertyChanged("IsExpanded");
                }
                // Setting true again still runs this, so expanding a child also expands every
                // ancestor.
                if (isExpanded)
                {
                    if (parent != null)
                    {
                        parent.IsExpanded = true;
                    }
                    if (!ChildrenLoaded)
                    {
                        // The Dummy is removed before loading; LoadChildren is expected to fill
                        // the collection or put Dummy back.
                        children.Clear();
                        LoadChildren();
                    }
                }
            }
        }

        public virtual bool IsHeader
        {
            get
            {
                return this.IsExpanded && this.Children.Count > 0;
            }
        }

        /// <summary>
        /// Rows with the same height are grouped, to keep synchronized when this row's height changes.
        /// </summary>
        public string HeightGroupName
        {
            get
            {
                if (!customHeight)
                {
                    return "RowHeight";
                }
                // The hash code makes a separate group per row, so a custom-height row is not
                // resized along with others.
                return string.Format("Custom_{0}", Math.Abs(this.GetHashCode()));
            }
        }

        /// <summary>
        /// Returns count rows starting at offset index relative to this node; offset 0 is this node
        /// itself. For example, index 0 and count 3 give this node and its next two visible rows.
        /// </summary>
        public List<PropertyTreeViewModel> CollectRows(int index, int count)
        {
            List<PropertyTreeViewModel> rows = null;
            int countLeft;
            int currentIndex;
            if (index == 0)
            {
                rows = new List<PropertyTreeViewModel>();
                rows.Add(this);
                if (count == 1)
                {
                    return rows;
                }
                currentIndex = 1;
                countLeft = count - 1;
            }
            else
            {
                currentIndex = index;
                countLeft = count;
            }
            while (countLeft > 0)
            {
                // Picks the last child starting at or before currentIndex, which is the child
                // holding that row.
                PropertyTreeViewModel child = children.Last(c => c.LocalRowIndex <= currentIndex);
                int childIndex = child.IndexFromParent(currentIndex);
                int childCount;
                // If the request goes past this child's rows, only what it holds is taken and the
                // loop continues in the next sibling.
                if (child.LocalRowIndex + child.VisibleCount < currentIndex + countLeft)
                {
                    childCount = child.VisibleCount - childIndex;
                }
                else
                {
                    childCount = countLeft;
                }
                List<PropertyTreeViewModel> childRows = child.CollectRows(childIndex, childCount);
                currentIndex += childCount;
                countLeft -= childCount;
                if (rows == null)
                {
                    rows = childRows;
                }
                else
                {
                    rows.AddRange(childRows);
                }
            }
            if (rows == null)
            {
                rows = new List<PropertyTreeViewModel>();
            }
            return rows;
        }

        public bool ChildrenLoaded
        {
            get
            {
                // Unloaded means exactly one child and that child is Dummy; an empty collection
                // counts as loaded.
                return children.Count != 1 || children[0] != Dummy;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        protected int IndexToParent(int index)
        {
            // Negative values such as -1 mean "no index" and pass through unchanged.
            if (index < 0)
            {
                return index;
            }
            // Convert local index to parent's index
            return index + LocalRowIndex;
        }

        protected int IndexFromParent(int index)
        {
            if (index < 0)
            {
                return index;
            }
            // Convert parent's index to local index
            return index - LocalRowIndex;
        }

        /// <summary>
        /// Notify derivated class that rows changed.
        /// </summary>
        protected virtual void NotifyRowsChanged(System.Collections.Specialized.NotifyCollectionChangedAction action, int oldItemCount, int newItemCount, int oldLocalIndex, int newLocalIndex)
        {
            if (parent != null)
            {
                parent.NotifyChildRowsChanged(this, action, oldItemCount, newItemCount, oldLocalIndex, newLocalIndex);
            }
        }

        protected virtual void NotifyChildRowsChanged(PropertyTreeViewModel child, System.Collections.Specialized.NotifyCollectionChangedAction action, int oldItemCount, int newItemCount, int oldLocalIndex, int newLocalIndex)
        {
            // The parent reindexes from this child onward, because the child's count changed and
            // siblings below shift.
            int childIndex = children.IndexOf(child);
            ReindexChildren(childIndex);
            // The child's offsets are converted into this node's offsets as the change travels up
            // to the root. A collapsed node shows no rows of its children, so the change stops
            // there; expanding it reports them.
            if (IsExpanded)
            {
                NotifyRowsChanged(action, oldItemCount, newItemCount, child.IndexToParent(oldLocalIndex), child.IndexToParent(newLocalIndex));
            }
        }
    }
}
