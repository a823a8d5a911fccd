/*
 * Shows model search results from a database in an owner-drawn, virtual-mode list view and lets
 * the user sort, select, drag, open and act on them. QueueSearch runs on the UI thread and stores
 * the latest search parameters under needSearchLock, queueing a thread-pool work item only when
 * none is pending. SearchThread runs the query, restarts when newer parameters arrived meanwhile,
 * and posts the result back to SearchCompleted, which rebuilds the item array and column headers
 * through UpdateListView. The items live in modelListItemsArray under modelListItemsArrayLock;
 * RetrieveVirtualItem and GetItemAtIndex read from it, and column clicks sort it in place. Layout
 * and component items show thumbnails read from the database and kept in a least-recently-used
 * cache of up to 1000 images, while other items show file-system icons. Init must run before
 * anything else, because it creates the image lists, sorter and resource manager and subscribes
 * every event handler.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Diagnostics;
using System.Windows.Forms;
using System.Web;
using System.Text;
using TelveVo.ModelDb.TypeLib;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Text.RegularExpressions;
using System.Reflection;
using TelveVo.EcatUi.FileSystemImageList;
using TelveVo.EcatUi.ListViewEx;
using TelveVo.EcatUi.ListViewSorter;
using TelveVo.EcatUi.Events;

namespace TelveVo.EcatUi
{
    /// <summary>
    /// Its search state is shared between the UI thread and one thread-pool thread, and the item
    /// array is shared between the sorting, selection and virtual-item callbacks.
    /// </summary>
    class ModelListView : ListViewEx.ListViewEx
    {
        /// <summary>
        /// Passes every constructor argument unchanged to the base event arguments and adds no
        /// members of its own.
        /// </summary>
        private class DrawListViewColumnHeaderEventArgsEx 
            : DrawListViewColumnHeaderEventArgs
        {
            public DrawListViewColumnHeaderEventArgsEx ( 
                Graphics graphics, 
                Rectangle bounds, 
                int columnIndex, 
                ColumnHeader header, 
                ListViewItemStates state, 
                Color foreColor, 
                Color backColor, 
                Font font )
                : base ( graphics, bounds, columnIndex, header, state, foreColor, backColor, font )
            {
            }
        }
        /// <summary>
        /// Matches an underscore, one or more digits and an underscore at the very end of a
        /// caption; UpdateListView strips it, so "Size_1_" and "Size_2_" both become the header
        /// "Size".
        /// </summary>
        internal static readonly Regex colIndex = new Regex ( "_[0-9]+_$" );

        EcatUserControl    ecatUc;
        /// <summary>
        /// Set under cacheLock by ClearImageCache when it is called off the UI thread, so that only
        /// one DoClearImageCache is posted until that call runs and resets the flag.
        /// </summary>
        private bool                    cacheClearRequested;
        private ContextMenuStrip        cmModels;
        /// <summary>
        /// True while SearchThread holds a search in flight; CancelSearch clears it so the finished
        /// result is not posted to SearchCompleted.
        /// </summary>
        private bool                    continueSearching;
        /// <summary>
        /// Filled from the current headers by the getter and applied by UpdateListView when it
        /// rebuilds columns, but only if its count equals the new column count.
        /// </summary>
        private List<int>               columnDisplayIndices = new List<int> ();
        /// <summary>
        /// Cell text saved when editing begins; lvModels_SubItemEndEditing compares the edit box
        /// text against it to detect a change.
        /// </summary>
        private string                  editedItemOriginalValue;
        private FileSystemImageList.FileSystemImageList fileSystemImageList;
        private Image                   hasProblemsImage;
        /// <summary>
        /// Model id to decoded thumbnail; it is kept in step with imageSequence and
        /// imageSequenceMap, which GetImage and DoClearImageCache always update together.
        /// </summary>
        private Dictionary<int, Image>  imageCache = new Dictionary<int, Image> ();
        private ImageList               imageListModel;
        private ImageList               imageListModelLarge;
        /// <summary>
        /// Model ids in least-recently-used order, oldest at index 0, which is the entry GetImage
        /// evicts first.
        /// </summary>
        private List<int>               imageSequence = new List<int> ();
        /// <summary>
        /// Model id to the position it had in imageSequence when last added; GetImage uses only its
        /// keys to tell whether an id is in the sequence.
        /// </summary>
        private Dictionary<int, int>    imageSequenceMap = new Dictionary<int, int> ();
        /// <summary>
        /// Model id to the first item with that id in the current results; LoadImage uses it to
        /// point that item at a newly loaded image key.
        /// </summary>
        private Dictionary<int, ModelListViewItem> 
                                        listViewItemLookup = new Dictionary<int, ModelListViewItem> ();
        private Dictionary<int, string> modelList = new Dictionary<int, string> ();
        private Dictionary<int, string> modelList2 = new Dictionary<int, string> ();
        /// <summary>
        /// Current search results indexed by RealIndex; UpdateListView replaces the whole array,
        /// and slots after an early stop stay null, so readers must check for null.
        /// </summary>
        private ModelListViewItem[]     modelListItemsArray;
        private ListViewColumnSorter    modelListViewColumnSorter;
        private bool                    needSearch;
        /// <summary>
        /// Either a one-element array holding only the search text, or twelve values in the order
        /// QueueSearch builds them and GetModelDataTableBySearch casts them.
        /// </summary>
        private object[]                nextSearch;
        /// <summary>
        /// Created by QueueSearch and finished and cleared by SearchCompleted or CancelSearch;
        /// SearchCompleted uses its presence to tell that the search was not cancelled.
        /// </summary>
        private ProgressContext         searchProgress;
        /// <summary>
        /// True from the moment QueueSearch queues a work item until SearchThread finishes, so a
        /// search requested meanwhile is picked up by the running thread instead of a second one.
        /// </summary>
        private bool                    searchQueued;

        private System.Resources.ResourceManager resourceManager;
        private System.Windows.Forms.TextBox tbxLvModelsEdit;
        private int                     selectedItemCount;
        /// <summary>
        /// Set only while exactly one item is selected, so that the next selection change can
        /// refresh its tooltip and repaint it.
        /// </summary>
        private ModelListViewItem       soleSelectedItem;
        /// <summary>
        /// Suppresses SelectionChanged while SelectAll adds indices one at a time; it is called
        /// once afterwards.
        /// </summary>
        private bool                    updatingSelection;
        private string                  clickedColumnName;
        /// <summary>
        /// Item under the mouse pointer; DrawItem_New paints the problem marker only on this item.
        /// </summary>
        private ModelListViewItem       hooveredItem;

        /// <summary>
        /// GetImage evicts the oldest thumbnail once this many model ids are tracked.
        /// </summary>
        private const int               maxImageCacheSize = 1000;
        /// <summary>
        /// Upper bound on the length of modelListItemsArray, however many rows a search returns.
        /// </summary>
        private const int               maxModelListViewItems = 1000000;

        // Locking primitives to sync access to cache size and model list
        private object                  cacheLock = new object ();
        /// <summary>
        /// Guards modelListItemsArray and the RealIndex values of its items during replacement,
        /// sorting, selection and virtual-item lookup.
        /// </summary>
        private object                  modelListItemsArrayLock = new object ();
        /// <summary>
        /// Guards needSearch, nextSearch, searchQueued and continueSearching, which QueueSearch,
        /// CancelSearch and SearchThread touch from different threads.
        /// </summary>
        private object                  needSearchLock = new object ();

        public ModelListView ()
        {
        }

        // Gives API access to Database object
        public EcatDbInterface Db
        {
            // ecatUc is set only by Init, so reading this property earlier throws a
            // NullReferenceException.
            get
            {
                return ecatUc.Db;
            }
        }

        // Gives API access to Column Display Indeces
        public List<int> ColumnDisplayIndices
        {
            // Rebuilds the stored list from the current headers on every read, so the caller gets
            // the same list instance that UpdateListView later applies; with three columns where
            // the first is shown last, it returns for example [2, 0, 1].
            get
            {
                columnDisplayIndices.Clear ();
                foreach ( ColumnHeader header in Columns )
                {
                    columnDisplayIndices.Add ( header.DisplayIndex );
                }
                return columnDisplayIndices;
            }
            // A null value is ignored, so this setter never makes the field null.
            set
            {
                if ( value != null )
                {
                    columnDisplayIndices = value;
                }
            }
        }

        // Gives API access to currently selected Model Id
        public int CurrentModelId
        {
            get
            {
                // Stays -1 when nothing is selected or the selected item is not a
                // ModelListViewItem.
                int modelId = -1;

                ModelListViewItem selectedItem = GetSelectedItem () as ModelListViewItem;
                if ( selectedItem != null )
                {
                    modelId = selectedItem.Id;
                }

                return modelId;
            }
        }

        // Gives API access to maximum amount of ModelListViewItems
        public int MaxModelListViewItems
        {
            get
            {
                return maxModelListViewItems;
            }
        }

        // Gives API access to needSearch status
        public bool NeedSearch
        {
            get
            {
                bool ret;

                // Read under the lock because SearchThread clears the flag from a thread-pool
                // thread.
                lock ( needSearchLock )
                {
                    ret = needSearch;
                }

                return ret;
            }
            set
            {
                // Setting true starts a search with the owner control's current filter values;
                // setting false drops any pending search and hides its progress.
                if ( value )
                {
                    QueueSearch ();
                }
                else
                {
                    CancelSearch ();
                }
            }
        }

        private void CancelSearch ()
        {
            // Clearing nextSearch and needSearch means a SearchThread that has not yet taken the
            // parameters exits, and clearing continueSearching means one already running posts
            // nothing; searchQueued is left for SearchThread to reset.
            lock ( needSearchLock )
            {
                if ( continueSearching )
                {
                    continueSearching = false;
                }

                needSearch = false;
                nextSearch = null;
            }

            // Finishing the progress here also makes SearchCompleted skip its own finish and
            // column refresh if a result still arrives.
            if ( searchProgress != null )
            {
                searchProgress.Finish ();
                searchProgress = null;
            }
        }

        private void DoClearImageCache()
        {
            // All three cache structures are emptied together so GetImage never finds an id in one
            // but not the others.
            imageCache.Clear();
            imageSequence.Clear();
            imageSequenceMap.Clear();

            // Resets the request flag under cacheLock so that a later ClearImageCache from another
            // thread can post a new clear.
            lock (cacheLock)
            {
                if (!cacheClearRequested)
                    return;

                cacheClearRequested = false;
            }
        }

        #region Owner drawing and virtual items
        private void DrawColumnHeader_New ( object sender, DrawListViewColumnHeaderEventArgs e )
        {
            // Header drawing is left entirely to the control.
            e.DrawDefault = true;
        }

        private void DrawItem_New ( object sender, DrawListViewItemEventArgs e )
        {
            // Default drawing stays on and the thumbnail or icon is painted over the item's bounds
            // afterwards.
            e.DrawDefault = true;

            if ( e.Item is ModelListViewItem item )
            {
                Rectangle bounds = e.Bounds;

                // In LargeIcon view the image is centred horizontally at the top of the item
                // bounds; in the other views it sits at the item's top-left corner.
                if ( View == View.LargeIcon )
                {
                    bounds.Width    = LargeImageList.ImageSize.Width;
                    // For an item 100 pixels wide and a 64-pixel large image, X becomes Left +
                    // (100 - 64) / 2 = Left + 18.
                    bounds.X        = bounds.Left + (e.Bounds.Width - bounds.Width) / 2;
                    bounds.Height   = LargeImageList.ImageSize.Height;

                    Image img = GetImage ( item, true );
                    if ( img != null )
                    {
                        e.Graphics.DrawImage ( img, bounds );
                    }
                    // The marker is drawn at its own size over the top-left corner of the image
                    // rectangle, and only for the hovered item that reports problems.
                    if ( item.HasProblems && item == hooveredItem )
                    {
                        bounds.Width    = hasProblemsImage.Width;
                        bounds.Height   = hasProblemsImage.Height;
                        e.Graphics.DrawImage ( hasProblemsImage, bounds );
                    }

                    img = null;
                }
                else
                {
                    // Uses the small image list size, 32 by 32 once Init has run.
                    bounds.Width    = SmallImageList.ImageSize.Width;
                    bounds.Height   = SmallImageList.ImageSize.Height;

                    Image img = GetImage ( item, false );
                    if ( img != null )
                    {
                        e.Graphics.DrawImage ( img, bounds );
                    }
                    if ( item.HasProblems && item == hooveredItem )
                    {
                        bounds.Width    = hasProblemsImage.Width;
                        bounds.Height   = hasProblemsImage.Height;
                        e.Graphics.DrawImage ( hasProblemsImage, bounds );
                    }

                    img = null;
                }
            }
        }

        /// <summary>
        /// Items outside the Layout and Component categories get a file-system icon found from
        /// their URL's local path; layout and component items get a thumbnail, first from the cache
        /// and otherwise from the database, and every thumbnail access moves the id to the newest
        /// end of the LRU sequence.
        /// </summary>
        private Image GetImage ( ModelListViewItem item, bool large )
        {
            Image img;

            // First see if it is the type of file for which
            // we can show a thumbnail image
            if ( item.CategoryId != CategoryId.Layout 
                && item.CategoryId != CategoryId.Component )
            {
                // It is not a thumbnail type file, so get an icon from fileSystemImageList
                int iconIndex = fileSystemImageList.GetTheFileIconIndex ( ecatUc.helpers.UrlToPath( item.Url ) );
                // The same icon index is valid in both lists because fileSystemImageList provides
                // both of them.
                if ( large )
                {
                    img = LargeImageList.Images[iconIndex];
                }
                else
                {
                    img = SmallImageList.Images[iconIndex];
                }
            }
            else if ( imageCache.ContainsKey ( item.Id ) )
            {
                // The image is in the cache, so use it
                img = imageCache[item.Id];

                // Update the image cache LRU sequence
                if ( imageSequenceMap.ContainsKey ( item.Id ) )
                {
                    // Remove the image from its old place in the image cache LRU sequence
                    imageSequence.Remove ( item.Id );
                }

                // Image is now the most recently used one, so update LRU sequence accordingly
                imageSequenceMap[item.Id] = imageSequence.Count;
                // Appending puts the id at the newest end, after Remove took it out of its older
                // position.
                imageSequence.Add ( item.Id );
            }
            else
            {
                // The image is not in cache, so read it
                byte[] byteImage = Db.GetImage ( item.Id );
                // A null byte array from the database means the model has no stored image, so a
                // placeholder from the image lists is cached for it instead.
                if ( byteImage != null )
                {
                    // We got bytes from database showing that there is an image for this model
                    using ( MemoryStream imageStream = new MemoryStream ( byteImage, 0, byteImage.Length ) )
                    {
                        imageStream.Write ( byteImage, 0, byteImage.Length );
                        img = Image.FromStream ( imageStream, true );
                        imageStream.Close ();
                        imageStream.Dispose ();
                    }
                }
                else
                {
                    // There is no image for this model
                    if ( large )
                    {
                        img = SmallImageList.Images["no_image.png"];
                    }
                    else
                    {
                        img = LargeImageList.Images["no_image.png"];
                    }
                }

                // Update the image cache LRU sequence

                if ( imageSequence.Count >= maxImageCacheSize )
                {
                    // When 1000 ids are tracked, the id at index 0 is dropped from all three
                    // structures before the new one is added, so the count stays at 1000.
                    int indexOfLeastRecentlyUsedImage = imageSequence[0];
                    imageCache.Remove ( indexOfLeastRecentlyUsedImage );
                    imageSequenceMap.Remove ( indexOfLeastRecentlyUsedImage );
                    imageSequence.RemoveAt ( 0 );
                }

                // Put image in cache and update the image cache LRU sequence
                imageCache[item.Id] = img;
                // The new id is recorded with its position before being appended, so a sequence of
                // 1000 entries gives it position 1000 before the append and index 999 after the
                // eviction above.
                imageSequenceMap[item.Id] = imageSequence.Count;
                imageSequence.Add ( item.Id );
            }

            return img;
        }

        /// <summary>
        /// Runs on the thread-pool thread and returns null when the database is not initialized. It
        /// locks the Db object so queries are serialized with any other code that locks it.
        /// </summary>
        private DataTable GetModelDataTableBySearch ( object[] data )
        {
            DataTable dt = null;
            lock ( Db )
            {
                if ( Db.IsInitialized )
                {
                    // A one-element array means search everything: the text is searched across
                    // every category for the current user, with no attribute, list or path filter.
                    if ( data.Length == 1 )
                    {
                        dt = Db.GetModelsDataTable ( (string)data[0], true, true, true, true, null, null, -1, null, -1, ecatUc.UserId, true, true ); 
                    }
                    else
                    {
                        // The casts are positional, so the array must be built in the exact order
                        // QueueSearch uses; a different order or length fails with an invalid cast
                        // or index exception.
                        dt = Db.GetModelsDataTable ( (string)data[0], (bool)data[1], (bool)data[2], (bool)data[3], (bool)data[4], (int[])data[5], 
                            (string[])data[6], (int)data[7], (string)data[8], (int)data[9], ecatUc.UserId, (bool)data[10], (bool)data[11] );
                    }
                }
            }
            return dt;
        }

        private void InitializeComponent ()
        {
        }

        /// <summary>
        /// Adds the image under the model id's string key to both the small and large lists, or the
        /// "no_image.png" placeholder when no data is given, then points the current item with that
        /// id at the key.
        /// </summary>
        private void LoadImage( int modelId, byte[] imageData )
        {
            String imageKey = modelId.ToString ();
            if ( imageData != null )
            {
                MemoryStream imageStream = new MemoryStream( imageData, 0, imageData.Length );
                try
                {
                    imageStream.Write( imageData, 0, imageData.Length );
                    Image img = Image.FromStream( imageStream, true );
                    imageListModel.Images.Add ( imageKey, img );
                    imageListModelLarge.Images.Add ( imageKey, img );
                    imageStream.Close();
                    imageStream.Dispose();
                }
                finally
                {
                    if ( imageStream != null )
                    {
                        imageStream.Dispose();
                    }
                }
            }
            else
            {
                Image img = imageListModel.Images["no_image.png"];
                imageListModel.Images.Add ( modelId.ToString (), img );
                img = imageListModelLarge.Images["no_image.png"];
                imageListModelLarge.Images.Add ( modelId.ToString (), img );
            }

            // Only models in the current result set are in the lookup; images for other models
            // stay in the lists and are found by key when those models appear again.
            if ( listViewItemLookup.ContainsKey ( modelId ) )
            {
                listViewItemLookup[modelId].ImageKey = imageKey;
            }
        }

        private void LoadImage( int modelId )
        {
            // The key check means a model's image is read from the database only once for the
            // lifetime of the image lists.
            if ( SmallImageList != null && ! SmallImageList.Images.Keys.Contains ( modelId.ToString () ) )
            {
                byte[] imageData = Db.GetImage ( modelId );

                if ( imageData != null )
                {
                    LoadImage ( modelId, imageData );
                }
                else
                {
                    LoadImage ( modelId, null );
                }
            } 
        }

        private void lvModels_Click ( object sender, EventArgs e )
        {
           
        }

        // Handles the event when user clicks on a column header
        private void lvModels_ColumnClick ( object sender, ColumnClickEventArgs e )
        {
            // Clicking the sorted column again toggles its order, and clicking a different column
            // sorts it ascending; a virtual list has no built-in sorting, so in that mode the item
            // array itself is sorted.
            if ( modelListViewColumnSorter != null )
            {
                if ( e.Column == modelListViewColumnSorter.SortColumn )
                {
                    // Reversing the sort order
                    if ( modelListViewColumnSorter.Order == SortOrder.Ascending )
                    {
                        modelListViewColumnSorter.Order = SortOrder.Descending;
                    }
                    else
                    {
                        modelListViewColumnSorter.Order = SortOrder.Ascending;
                    }
                }
                else
                {
                    // Sorting a new column using ascending order
                    modelListViewColumnSorter.SortColumn = e.Column;
                    modelListViewColumnSorter.Order = SortOrder.Ascending;
                }

                if ( ! VirtualMode )
                {
                    // No virtual, sorting automtically done by ListView's sorter
                    ListViewItemSorter = modelListViewColumnSorter;
                    // The sorter is set only for this Sort call and cleared afterwards, so that
                    // adding items later does not re-sort them.
                    Sort ();

                    // Just remove the sorter so that the ListView's sorting won't interfere
                    ListViewItemSorter = null;
                }
                else
                {
                    // The lock keeps UpdateListView and the virtual-item callbacks from seeing the
                    // array half sorted.
                    lock ( modelListItemsArrayLock )
                    {
                        Array.Sort ( modelListItemsArray, modelListViewColumnSorter );

                        // Update the real indices in items
                        for ( int i = 0; i < modelListItemsArray.Length; i++ )
                        {
                            // RealIndex must equal the array position, because SelectAll and
                            // selection indices use it to address items.
                            modelListItemsArray[i].RealIndex = i;
                        }
                    }
                    // Forces the control to fetch every visible item again through
                    // RetrieveVirtualItem, now in the new order.
                    Invalidate ();
                }
            }
        }

        private void lvModels_DragLeave ( object sender, EventArgs e )
        {
        }

        private void lvModels_DragOver ( object sender, DragEventArgs e )
        {
        }

        private void lvModels_ItemDrag ( object sender, ItemDragEventArgs e )
        {
            // A drag starts only from a model item with a non-empty URL; it then carries the ids
            // and URLs of every selected model item.
            if ( e.Item is ModelListViewItem item )
            {
                string itemUrl = item.Url;
                if ( itemUrl != null && itemUrl.Length > 0 )
                {
                    List<int> modelIds = new List<int>();
                    foreach ( ListViewItem lvItem in GetSelectedItems() )
                    {
                        if ( lvItem is ModelListViewItem selectedItem )
                        {
                            modelIds.Add( selectedItem.Id );
                        }
                    }
                    // Both loops walk the same selection and skip the same non-model items, so
                    // modelUrls[k] belongs to modelIds[k].
                    string[] modelUrls = new string[modelIds.Count];
                    int ii = 0;
                    foreach ( ListViewItem lvItem in GetSelectedItems() )
                    {
                        if ( lvItem is ModelListViewItem selectedItem )
                        {
                            modelUrls[ii++] = selectedItem.Url;
                        }
                    }
                    // The dragged item's first cell text is passed as the name, together with the
                    // selection's ids and URLs; both move and link are allowed and the result is
                    // not used.
                    DataObject dataObject = DragDropHelper.GetModelDataObject( itemUrl, item.SubItems[0].Text, modelIds, modelUrls );
                    DragDropEffects dde = DoDragDrop( dataObject, DragDropEffects.Move | DragDropEffects.Link );
                }
            }
        }

        private void SelectionChanged ()
        {
            // Skipped while SelectAll is adding indices; SelectAll calls this once when it is
            // done.
            if ( updatingSelection )
            {
                return;
            }

            // The previously sole selected item is refreshed and repainted first, so anything
            // shown for it as the sole selection is updated.
            if ( soleSelectedItem != null )
            {
                soleSelectedItem.UpdateToolTip ();
                Invalidate ( soleSelectedItem.GetBounds ( ItemBoundsPortion.ItemOnly ) );
            }

            ICollection selection = GetSelectedItems ();
            if ( selection != null )
            {
                selectedItemCount = selection.Count;

                // With exactly one selected item its problem state is refreshed, and it is
                // repainted only when UpdateToolTip reports a change.
                if ( selection.Count == 1 )
                {
                    if ( GetSelectedItem () is ModelListViewItem item )
                    {
                        soleSelectedItem = item;
                        item.UpdateProblems ();

                        if ( item.UpdateToolTip () )
                        {
                            Invalidate ( item.GetBounds ( ItemBoundsPortion.ItemOnly ) );
                        }
                    }
                }
                else
                {
                    soleSelectedItem = null;
                }
            }
            else
            {
                selectedItemCount = 0;
                soleSelectedItem = null;
            }
        }

        private void lvModels_SelectedIndexChanged ( object sender, EventArgs e )
        {
            SelectionChanged ();
        }

        private void lvModels_VirtualItemsSelectionRangeChanged ( object sender,
            ListViewVirtualItemsSelectionRangeChangedEventArgs e )
        {

            SelectionChanged ();
        }

        public override void SelectAll ()
        {
            updatingSelection = true;
            // The lock keeps the array from being replaced or re-sorted while its RealIndex values
            // are added to the selection.
            lock ( modelListItemsArrayLock )
            {
                SelectedIndices.Clear ();
                // Slots left null by an early stop in UpdateListView are skipped.
                foreach ( ModelListViewItem item in modelListItemsArray )
                {
                    if ( item != null && item.RealIndex >= 0 )
                    {
                        item.Selected = true;
                        SelectedIndices.Add ( item.RealIndex );
                    }
                }
            }
            updatingSelection = false;
            SelectionChanged();
        }

        private void lvModels_KeyDown ( object sender, KeyEventArgs e )
        {
            // Ctrl+A selects all items through the overridden SelectAll.
            if ( e.Control && e.KeyCode == Keys.A )
            {
                SelectAll();
            }
        }

        private void lvModels_MouseClick ( object sender, MouseEventArgs e )
        {
            // This handler is subscribed to both MouseClick and MouseDoubleClick; only a left
            // click with a click count of two opens the selected items.
            if ( e.Clicks == 2 && e.Button == MouseButtons.Left )
            {
                IEnumerable items = GetSelectedItems();
                if ( items != null )
                {
                    foreach ( ListViewItem item in items )
                    {
                        ModelListViewItem selectedItem = item as ModelListViewItem;
                        // A non-model item becomes null here, and OpenItem ignores null.
                        OpenItem( selectedItem );
                    }
                }
            }
        }

        private void lvModels_MouseDown ( object sender, MouseEventArgs e )
        {
        }

        private void lvModels_MouseUp ( object sender, MouseEventArgs e )
        {
            if ( e.Button == MouseButtons.Right )
            {
                // Menu entries are shown or hidden for the current selection before the menu opens
                // at the pointer.
                SetVisibleContextMenuItems();
                cmModels.Show( this, e.X, e.Y );
            }
        }

        private void lvModels_Scroll ( object sender, EventArgs e )
        {
        }

        private void lvModels_SubItemBeginEditing ( object sender, SubItemEventArgs e )
        {
            // The text is saved before editing so the end-edit handler can tell whether the value
            // changed.
            editedItemOriginalValue = e.Item.Text;
        }

        private void lvModels_SubItemClicked ( object sender, SubItemEventArgs e )
        {
            try
            {
                // An out-of-range column index throws and is ignored, leaving the previously
                // clicked column name in place.
                clickedColumnName = Columns[e.SubItem].Name;
            }
            catch ( Exception )
            {
            }
        }

        private void lvModels_SubItemEndEditing ( object sender, SubItemEndEditingEventArgs e )
        {
            // Nothing happens when the edited text equals the text saved at the start of the edit.
            if ( !tbxLvModelsEdit.Text.Equals( editedItemOriginalValue ) )
            {   // Edit to model attribute has been made

                ModelListViewItem item = e.Item as ModelListViewItem;
                if ( item != null )
                {
                    int modelId = item.Id;
                    string attrName = Columns[e.SubItem].Text;
                    string attrValue = tbxLvModelsEdit.Text;
                }
            }
        }

        private void OpenItem ( ModelListViewItem item ) 
        {
            // The category ids for "Other" and "ComponentPackage" are looked up from the database
            // by name on every call; items in any other category are loaded as simulation models
            // and their file is checked for consistency.
            if ( item != null )
            {
                if ( item.CategoryId == Db.GetCategoryId ( "Other" ) )
                {
                    if ( item.Url != null && item.Url.Length > 0 )
                    {
                        // Only "Other" items with a non-empty URL are handed to an external
                        // process.
                        Ecathelpers.StartProcess ( item.Url );
                    }
                }
                else if ( item.CategoryId == Db.GetCategoryId ( "ComponentPackage" ) )
                {
                    InstallComponentPackageEventArgs pkgargs = new InstallComponentPackageEventArgs();
                    pkgargs.Uri = item.Url;
                    ecatUc.OnInstallComponentPackage( pkgargs );
                }
                else
                {
                    string str = item.Url;
                    SimulationModelLoadEventArgs eventArgs1 = new SimulationModelLoadEventArgs( str );
                    ecatUc.OnSimulationModelLoad( eventArgs1 );
                    ecatUc.CheckFileConsistency( item.Url, true );
                }

            }

        }

        private void QueueSearch ()
        {
            // Does nothing before Init has set ecatUc or before the window handle exists, since
            // SearchThread needs the handle to post its result back with BeginInvoke.
            if ( ecatUc == null || ! this.IsHandleCreated )
            {
                return;
            }

            object[] localNextSearch;
            if ( ecatUc.SearchAllChecked )
            {
                // With "search all" checked only the text is sent, and GetModelDataTableBySearch
                // fills in the remaining filters itself.
                localNextSearch = new object[] { ecatUc.SearchText };
            }
            else
            {
                // Order matters: index 0 is the text, 1 to 4 are the category flags, 5 and 6 the
                // attribute ids and values, 7 the model list id, 8 and 9 the URL path and path id,
                // 10 and 11 the local and remote flags.
                localNextSearch = new object[] 
                    { 
                        ecatUc.SearchText,
                        ecatUc.IncludeComponents,
                        ecatUc.IncludeLayouts,
                        ecatUc.IncludeOtherFiles,
                        ecatUc.IncludeComponentPackages,
                        ecatUc.AttributeIds,
                        ecatUc.AttributeValues,
                        ecatUc.ModelListId,
                        ecatUc.CurrentUrlPath,
                        ecatUc.CurrentPathId,
                        ecatUc.IncludeLocal,
                        ecatUc.IncludeRemote,
                    };
            }

            // A search already in progress keeps its progress context, which is updated rather
            // than replaced.
            if ( searchProgress == null )
            {
                searchProgress = new ProgressContext ();
            }
            searchProgress.Set ( 0.5, "Searching models" );

            lock (needSearchLock)
            {
                // The newest parameters overwrite any that were not yet taken, so with several
                // quick calls only the last one is searched.
                needSearch = true;
                nextSearch = localNextSearch;
                // A new work item is queued only when none is pending or running; otherwise the
                // running SearchThread sees needSearch and picks up these parameters.
                if ( ! searchQueued )
                {
                    ThreadPool.QueueUserWorkItem( new WaitCallback( SearchThread ) );
                    searchQueued = true;
                }
            }
        }

        private void RetrieveVirtualItem_New ( object sender, RetrieveVirtualItemEventArgs e )
        {
            ListViewItem item = null;
            try
            {
                // Any exception, such as an index beyond the array or an array not yet created, is
                // swallowed and a placeholder is returned instead.
                lock ( modelListItemsArrayLock )
                {
                    item = modelListItemsArray[e.ItemIndex];
                    if ( item != null )
                    {
                        // An item built for a different column layout is replaced by a
                        // placeholder, so the control never gets a cell count that does not match
                        // its columns.
                        if ( item.SubItems.Count != Columns.Count )
                        {
                            item = null;
                        }
                    }
                }
            }
            catch ( Exception ) { }

            if ( item == null )
            {
                // The placeholder shows "-" in each column, which happens for slots left null when
                // UpdateListView stopped early.
                item = new ListViewItem ();
                for ( int i = 0; i < Columns.Count; i++ )
                {
                    item.SubItems.Add ( "-" );
                }
            }

            e.Item = item;
        }

        private delegate void ClearCacheDelegate ();

        private delegate void SearchCompletedDelegate ( DataTable dt );

        /// <summary>
        /// Runs on the UI thread via BeginInvoke from SearchThread; a null table only updates the
        /// status with a count of zero.
        /// </summary>
        private void SearchCompleted ( DataTable dt )
        {
            if ( dt != null )
            {
                // This will prevent the tooltip from flickering when UpdateListView() updates it
                ShowItemToolTips = false;
                ecatUc.ToolTip.SetToolTip( this, "" );
                ShowItemToolTips = true;

                UpdateListView ( dt );
                // The status shows the full row count of the table, which can exceed the number of
                // items listed when the array was capped or filled only partly.
                ecatUc.ShowStatusGbModelsStatus ( dt.Rows.Count, true );
            }
            else
            {
                ecatUc.ShowStatusGbModelsStatus ( 0, false );
            }

            // The progress is finished and column widths refreshed only when the search was not
            // cancelled in the meantime.
            if ( searchProgress != null )
            {
                searchProgress.Finish ();
                searchProgress = null;

                RefreshColumnWidths ();
            }
        }

        /// <summary>
        /// Takes the pending parameters under the lock, or exits and clears searchQueued when a
        /// cancel removed them first. After each query it checks again: if newer parameters arrived
        /// while it ran, the result is discarded and the query runs again. For example, typing "a",
        /// "ab" and "abc" quickly runs "a", then runs "abc" only, because "ab" was overwritten
        /// before it was taken.
        /// </summary>
        private void SearchThread(object state)
        {
            object[] localNextSearch = null;

            lock ( needSearchLock )
            {
                if ( needSearch && nextSearch != null )
                {
                    localNextSearch = nextSearch;
                    nextSearch = null;
                    needSearch = false;
                    continueSearching = true;
                }
                else
                {
                    searchQueued = false;
                }
            }

            if ( localNextSearch != null )
            {
                while ( true )
                {
                    DataTable dt = null;
                    dt = GetModelDataTableBySearch ( localNextSearch );

                    lock ( needSearchLock )
                    {
                        if ( needSearch && nextSearch != null )
                        {
                            // The finished result is thrown away, since a newer search makes it
                            // stale, and the loop queries again with the newer parameters.
                            localNextSearch = nextSearch;
                            needSearch = false;
                            continue;
                        }

                        // SearchCompleted touches controls and must run on the UI thread. It
                        // is posted only when this is a pool thread and the handle still
                        // exists; CancelSearch clears continueSearching so that a cancelled
                        // search shows nothing. A null result, from an invalid filter or a
                        // database that is not initialized, is posted too.
                        if ( continueSearching && IsHandleCreated && InvokeRequired )
                        {
                            // The table is wrapped in an object array so BeginInvoke passes it as
                            // the single argument of SearchCompleted.
                            SearchCompletedDelegate deleg = new SearchCompletedDelegate( SearchCompleted );
                            object[] myarr = { dt };
                            BeginInvoke( deleg, myarr );
                        }

                        // searchQueued is cleared in the same lock as the final check, so a
                        // QueueSearch after this point always queues a fresh work item instead of
                        // relying on this thread.
                        searchQueued = false;
                        continueSearching = false;
                    }
                    break;
                }
            }
        }

        internal void OpenSelectedItemFolder()
        {
            // Opens the folder that holds the selected item's file when its URL maps to a local
            // path and that folder exists; a failure to start the folder window is ignored.
            ModelListViewItem item = GetSelectedItem() as ModelListViewItem;
            if ( item != null )
            {
                string url = item.Url;
                string urlPath = ecatUc.helpers.UrlToPath(url);
                if ( urlPath != null )
                {
                    string folderPath = Path.GetDirectoryName(urlPath);
                    if ( Directory.Exists(folderPath) )
                    {
                        try
                        {
                            Process.Start(folderPath);
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }

        private void SetVisibleContextMenuItems()
        {
            // Every entry is hidden first and then made visible according to the selection, so
            // entries from an earlier selection never stay shown.
            ModelListViewItem currentItem = GetSelectedItem() as ModelListViewItem;
            cmModels.Items["openFolderInExplorerToolStripMenuItem"].Visible     = false;
            cmModels.Items["openToolStripMenuItem"].Visible                     = false;
            cmModels.Items["removeFromModelListToolStripMenuItem"].Visible      = false;
            cmModels.Items["viewRevisionsToolStripMenuItem"].Visible            = false;
            cmModels.Items["deleteModelToolStripMenuItem"].Visible              = false;
            cmModels.Items["modifyAttributesToolStripMenuItem"].Visible         = false;
            bool anyVcmFiles = false;
            bool anyFileModels = false;
            if ( SelectedIndices.Count > 0 )
            {
                cmModels.Items["openToolStripMenuItem"].Visible                 = true;
                // Removing from a model list is offered only for a positive, non-default list id
                // while "search all" is unchecked.
                if ( ecatUc.ModelListId > 0 && !ecatUc.SearchAllChecked 
                    && ecatUc.DefaultModelListId == DefaultModelList.NonDefault )
                {
                    cmModels.Items["removeFromModelListToolStripMenuItem"].Visible
                                                                                = true;
                }

                // Go through selected items
                foreach ( ListViewItem lvItem in GetSelectedItems() )
                {
                    ModelListViewItem item = lvItem as ModelListViewItem;
                    if ( item != null )
                    {
                        try
                        {
                            if ( item.Url != null && item.Url.ToLower( CultureInfo.InvariantCulture ).StartsWith( "file:///" ) )
                            {
                                anyFileModels   = true;

                                if ( ecatUc.helpers.IsVcmFile(item.Url) )
                                {
                                    // We found at least one VCM file
                                    anyVcmFiles = true;

                                    // No need to go through others
                                    break;
                                }
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }

                if ( anyFileModels )
                {
                    // There was at least one file model in selection
                    cmModels.Items["deleteModelToolStripMenuItem"].Visible      = true;
                }

                if ( anyVcmFiles )
                {
                    // There was at least one VCM file in selection
                    cmModels.Items["modifyAttributesToolStripMenuItem"].Visible = true;
                }
            }

            // The folder and revisions entries need exactly one selected item.
            if ( this.SelectedIndices.Count == 1 )
            {
                if ( anyFileModels )
                {
                    // Exactly one item was selected and it was a file model
                    cmModels.Items["openFolderInExplorerToolStripMenuItem"].Visible = true;
                }

                if ( currentItem.HasProblems )
                {
                    cmModels.Items["viewRevisionsToolStripMenuItem"].Visible = true;
                }
                else
                {
                    cmModels.Items["viewRevisionsToolStripMenuItem"].Visible = true;
                }
            }
        }

        protected override void Dispose ( bool disposing )
        {
            // Cancelling after disposal clears the pending search state and finishes the progress;
            // SearchThread checks IsHandleCreated before posting, so a query still running posts
            // nothing once the handle is gone.
            base.Dispose ( disposing );
            CancelSearch ();
        }

        protected override ListViewItem GetItemAtIndex ( int i )
        {
            ListViewItem item;

            // The slot can be null for positions left empty when UpdateListView stopped early.
            lock ( modelListItemsArrayLock )
            {
                item = modelListItemsArray[i];
            }

            return item;
        }
        #endregion

        #region Public Methods
        internal void ClearImageCache()
        {
            // Does nothing before the handle exists. From another thread the clear is posted to
            // the UI thread, at most once until it has run; on the UI thread it runs at once.
            if (IsHandleCreated)
            {
                if (InvokeRequired)
                {
                    lock (cacheLock)
                    {
                        if (cacheClearRequested)
                            return;

                        cacheClearRequested = true;
                    }

                    BeginInvoke(new ClearCacheDelegate(DoClearImageCache));
                }
                else
                {
                    DoClearImageCache();
                }
            }
        }

        internal void OpenSelectedItems()
        {
            // Opens each selected item the same way a double-click does.
            IEnumerable items = GetSelectedItems();
            if (items != null)
            {
                // open all selected files and URLs
                foreach (ListViewItem item in items)
                {
                    ModelListViewItem selectedItem = item as ModelListViewItem;
                    OpenItem(selectedItem);
                }
            }
        }

        public void UpdateListView ( DataTable modelSearchTable )
        {
            // Runs on the UI thread; a null table leaves the list unchanged.
            if ( modelSearchTable == null )
            {
                return;
            }

            lock ( modelListItemsArrayLock )
            {
                // The lookup is rebuilt for the new results under the same lock that replaces the
                // array.
                listViewItemLookup.Clear ();

                int modelListIndex = 0;
                // The array is as long as the row count up to the cap, so 2500 rows give 2500
                // slots and 1500000 rows give 1000000.
                modelListItemsArray = new ModelListViewItem[Math.Min ( modelSearchTable.Rows.Count,
                    MaxModelListViewItems )];

                foreach ( DataRow row in modelSearchTable.Rows )
                {
                    ModelListViewItem item = new ModelListViewItem ( ecatUc, row, modelSearchTable.Columns );
                    // Models whose image is already in the small list show it at once; the others
                    // show the "loading" hourglass added by Init.
                    if ( SmallImageList != null )
                    {
                        string modelId = item.Id.ToString();
                        if ( SmallImageList.Images.Keys.Contains ( modelId ) )
                        {
                            item.ImageKey = modelId;
                        }
                        else
                        {
                            item.ImageKey = "loading";
                        }
                    }
                    item.RealIndex = modelListIndex;

                    modelListItemsArray[modelListIndex] = item;
                    // When two rows share a model id, the lookup keeps the first item.
                    if ( !listViewItemLookup.ContainsKey ( item.Id ) )
                    {
                        listViewItemLookup.Add ( item.Id, item );
                    }

                    modelListIndex++;

                    // Filling stops when the array is full or a newer search is pending; in the
                    // second case the remaining slots stay null until that search replaces the
                    // array.
                    if ( modelListIndex >= modelListItemsArray.Length || needSearch )
                    {
                        break;
                    }

                }

                bool createNewColumnHeaders = false;

                // The control is hidden while items and columns change and shown again at the end,
                // so no half-built state is painted.
                Visible = false;

                // A virtual list takes its items from the array through VirtualListSize below;
                // Items.Clear () throws in virtual mode on Mono.
                if ( !VirtualMode )
                {
                    Items.Clear ();
                }

                if ( Columns.Count > modelSearchTable.Columns.Count )
                {
                    // New search returned less columns than there are now,
                    // so reset column headers
                    createNewColumnHeaders = true;
                }
                else
                {
                    // Check if the column headers are different
                    foreach ( DataColumn column in modelSearchTable.Columns )
                    {
                        // Captions starting with "_" are data columns that never become headers,
                        // so they are left out of the comparison.
                        if ( !column.Caption.StartsWith ( "_" ) )
                        {
                            string columnname = colIndex.Replace ( column.Caption, "" );
                            // Headers are added with the stripped caption as their key, which is
                            // what ContainsKey checks here.
                            if ( !Columns.ContainsKey ( columnname ) )
                            {
                                createNewColumnHeaders = true;
                                break;
                            }
                        }
                    }
                }

                // Update column headers if necessary
                if ( createNewColumnHeaders )
                {
                    // Example: captions "Name", "_Id", "Size_1_", "Size_2_" and "Modified" give
                    // the headers Name, Size and Modified, with the first, object and date
                    // comparers in that order.
                    Columns.Clear ();

                    Dictionary<string, int> names = new Dictionary<string, int>();
                    List<string> actualNames = new List<string>();
                    List<ListViewColumnSorter.CompareDelegate> comparers = new List<ListViewColumnSorter.CompareDelegate>();
                    bool firstColumn = true;

                    foreach ( DataColumn column in modelSearchTable.Columns )
                    {
                        if ( !column.Caption.StartsWith ( "_" ) )
                        {
                            string columnname = colIndex.Replace ( column.Caption, "" );
                            // Captions that strip to the same name produce a single header and a
                            // single comparer, so comparers stay aligned with Columns by index.
                            if ( !names.ContainsKey ( columnname ) )
                            {
                                names.Add ( columnname, actualNames.Count );
                                actualNames.Add ( columnname );
                                if ( firstColumn )
                                {
                                    comparers.Add ( modelListViewColumnSorter.FirstObjectComparison );
                                    firstColumn = false;
                                }
                                else
                                {
                                    if ( columnname == "Modified" )
                                    {
                                        comparers.Add ( modelListViewColumnSorter.DateComparison );
                                    }
                                    else
                                    {
                                        comparers.Add ( modelListViewColumnSorter.ObjectComparison );
                                    }
                                }
                            }
                        }
                    }

                    foreach ( string columnName in actualNames )
                    {
                        // The stripped name is the header key, and the header text comes from the
                        // resource manager looked up by that name.
                        Columns.Add ( columnName, resourceManager.GetString( columnName ) );
                    }

                    // A stored display order is applied only when it has exactly one entry per new
                    // column; otherwise the columns keep their default order.
                    if ( columnDisplayIndices != null )
                    {
                        if ( columnDisplayIndices.Count == actualNames.Count )
                        {
                            for ( int i = 0; i < columnDisplayIndices.Count; i++ )
                            {
                                Columns[i].DisplayIndex = columnDisplayIndices[i];
                            }
                        }
                    }

                    // The comparers are replaced together with the columns so the sorter's column
                    // index picks the matching comparer.
                    modelListViewColumnSorter.Comparers = comparers;
                }

                if ( !VirtualMode )
                {
                    // Virtual mode not on, sorting with Sort()

                    ListViewItemSorter = null;

                    BeginUpdate ();
                    // In non-virtual mode items are added inside BeginUpdate and EndUpdate, and
                    // adding stops once a newer search is pending.
                    for ( int i = 0; i < modelListItemsArray.Length && !needSearch; i++ )
                    {
                        Items.Add ( modelListItemsArray[i] );

                        if ( needSearch )
                        {
                            break;
                        }
                    }
                    EndUpdate ();

                    RefreshColumnWidths ();
                }
                else
                {
                    // Virtual mode is on, sorting with Array.Sort() above
                    try
                    {
                        // Setting the size makes the control fetch items through
                        // RetrieveVirtualItem; when it throws ArgumentOutOfRangeException, the
                        // fallback scrolls to the top and any error there is ignored.
                        VirtualListSize = modelListItemsArray.Length;
                    }
                    catch ( ArgumentOutOfRangeException )
                    {
                        // Known issue in .NET 2.0, see:
                        // http://support.microsoft.com/default.aspx?scid=kb;EN-US;822906

                        // Just scroll up
                        try
                        {
                            this.TopItem = Items[0];
                        }
                        catch ( Exception ) { }
                    }
                }

                Visible = true;
            }
        }

        #endregion

        #region Setup and view
        public override void SetView ( View view )
        {
            // Only forwards to the base view change; column widths are refreshed by the string
            // overload after it.
            base.SetView(view);
        }

        public void Init ( EcatUserControl ecatUc, EcatDbInterface db, ContextMenuStrip cmModels,
            TextBox tbxLvModelsEdit )
        {
            // Must run once, before searches or drawing, because it creates the image lists,
            // sorter and resource manager and subscribes the handlers; a second call would
            // subscribe every handler twice.
            OwnerDraw = true;

            this.tbxLvModelsEdit = tbxLvModelsEdit;
            resourceManager = new DefaultingResourceManager("TelveVo.EcatUi.AttributeNames",
                Assembly.GetExecutingAssembly());

            this.cmModels = cmModels;
            this.ecatUc = ecatUc;
            this.Sorting = SortOrder.Ascending;
            AutoArrange = true;
            DoubleClickActivation = false;
            LargeImageList = imageListModelLarge;
            SmallImageList = imageListModel;

            modelListViewColumnSorter = new ListViewColumnSorter();

            // Virtual mode means items come from modelListItemsArray through
            // RetrieveVirtualItem_New rather than the Items collection.
            VirtualMode = true;
            AllowColumnReorder = true;

            CheckForIllegalCrossThreadCalls = true;

            // Small images are 32 by 32 and large ones 64 by 64; the lists from this object
            // replace whatever the two fields held before.
            fileSystemImageList = new FileSystemImageList.FileSystemImageList( new Size( 32, 32 ), new Size( 64, 64 ) );
            imageListModel = fileSystemImageList.SmallImageList;
            SmallImageList = imageListModel;
            imageListModelLarge = fileSystemImageList.LargeImageList;
            LargeImageList = imageListModelLarge;
            // The "no_image.png" and "loading" keys added here are looked up by name in GetImage,
            // LoadImage and UpdateListView.
            imageListModel.Images.Add ( "no_image.png", Ecathelpers.LoadImage ( "no_image_32.png" ) );
            imageListModel.Images.Add ( "loading", Ecathelpers.LoadImage ( "hourglass.png" ) );
            imageListModelLarge.Images.Add ( "no_image.png", Ecathelpers.LoadImage ( "no_image_64.png" ) );
            imageListModelLarge.Images.Add ( "loading", Ecathelpers.LoadImage ( "hourglass.png" ) );

            hasProblemsImage = Ecathelpers.LoadImage ( "redlight2.png" );

            ShowItemToolTips = true;
            DrawItem += new DrawListViewItemEventHandler( DrawItem_New );
            DrawColumnHeader += new DrawListViewColumnHeaderEventHandler( DrawColumnHeader_New );
            RetrieveVirtualItem += new RetrieveVirtualItemEventHandler( RetrieveVirtualItem_New );
            ColumnReordered += new ColumnReorderedEventHandler( lvModels_ColumnReordered );

            VisibleItemsChanged += new VisibleItemsChangedEventHandler( lvModels_Scroll );
            SubItemClicked += new SubItemEventHandler( lvModels_SubItemClicked );
            
            MouseClick += new MouseEventHandler( lvModels_MouseClick );
            MouseDoubleClick += new MouseEventHandler(lvModels_MouseClick);
            DragOver += new DragEventHandler( lvModels_DragOver );
            MouseUp += new MouseEventHandler( lvModels_MouseUp );
            DragLeave += new EventHandler( lvModels_DragLeave );
            ColumnClick += new ColumnClickEventHandler( lvModels_ColumnClick );
            SubItemBeginEditing += new SubItemEventHandler( lvModels_SubItemBeginEditing );
            ItemDrag += new ItemDragEventHandler( lvModels_ItemDrag );
            SubItemEndEditing += new SubItemEndEditingEventHandler( lvModels_SubItemEndEditing );
            MouseDown += new MouseEventHandler( lvModels_MouseDown );
            Click += new EventHandler( lvModels_Click );
            KeyDown += new KeyEventHandler( lvModels_KeyDown );
            VirtualItemsSelectionRangeChanged += new ListViewVirtualItemsSelectionRangeChangedEventHandler( lvModels_VirtualItemsSelectionRangeChanged );
            SelectedIndexChanged += new EventHandler( lvModels_SelectedIndexChanged );
            ItemActivate += new EventHandler( ModelListView_ItemActivate );
            MouseMove += new MouseEventHandler( ModelListView_MouseMove );
            MouseLeave += new EventHandler(ModelListView_MouseLeave);
        }

        private void ModelListView_MouseLeave ( object sender, EventArgs e )
        {
            // Mouse button is no longer over
            if ( hooveredItem != null )
            {
                // The pointer has left the control, so the last hovered item is cleared and
                // repainted to remove its problem marker.
                ModelListViewItem prevItem = hooveredItem;
                hooveredItem = null;

                // Redraw the previously marked item because it may have had
                // image shown

                Invalidate( prevItem.GetBounds( ItemBoundsPortion.ItemOnly ) );
            }
        }

        private void ModelListView_MouseMove ( object sender, MouseEventArgs e )
        {
            // Work is done only when the item under the pointer changes, so moving within one item
            // repaints nothing.
            ModelListViewItem item = GetItemAt ( e.X, e.Y ) as ModelListViewItem;

            if ( hooveredItem != item )
            {
                // The item hovered has changed

                if ( hooveredItem != null )
                {
                    // Redraw the previously marked item
                    ModelListViewItem prevItem = hooveredItem;
                    // The old item is cleared before it is repainted, so DrawItem_New no longer
                    // draws its marker.
                    hooveredItem = null;
                    Invalidate( prevItem.GetBounds( ItemBoundsPortion.ItemOnly ) );
                }

                hooveredItem = GetItemAt ( e.X, e.Y ) as ModelListViewItem;

                if ( hooveredItem != null )
                {
                    // Check if the new item has problems to show such marking

                    hooveredItem.UpdateProblems ();
                    // The new item's problem state and tooltip are refreshed before it is
                    // repainted, so the marker reflects its current problems.
                    hooveredItem.UpdateToolTip ();

                    Invalidate( hooveredItem.GetBounds( ItemBoundsPortion.ItemOnly ) );

                }
            }
        }

        private void ModelListView_ItemActivate( object sender, EventArgs e )
        {
        }

        private void lvModels_ColumnReordered ( object sender, ColumnReorderedEventArgs e )
        {
            // Neither the first displayed column nor a column dropped into position 0 may move, so
            // the first column always stays first.
            if ( e.NewDisplayIndex == 0 || e.OldDisplayIndex == 0 )
            {
                e.Cancel = true;
                return;
            }
            e.Cancel = false;
        }

        public void RefreshColumnWidths ()
        {
            // In List and SmallIcon views only the first column is used: it gets 250 pixels and
            // the rest get 0. Other views size the columns through SizeBySettingColumnWidths.
            if ( View == View.List || View == View.SmallIcon )
            {
                int w = 250;

                bool first = true;
                // if list or small icons, set width to 250px
                foreach ( ColumnHeader ch in Columns )
                {
                    if ( first )
                    {
                        ch.Width = w;
                        first = false;
                    }
                    else
                    {
                        // don't show other columns
                        ch.Width = 0;
                    }
                }

            }
            else
            {
                SizeBySettingColumnWidths ();
            }


            // Update repaints the invalidated areas at once so the new widths show immediately.
            Update ();
        }

        // Set the appropriate radio button to set the new view when user changes it
        internal void SetView ( string str,
            ContextMenuStrip cmViewModels, ToolStripItemCollection viewItems )
        {
            // Checks the menu entry whose text equals str and switches the view to match, unchecks
            // every other entry, and mirrors each check state onto the entry with the matching
            // name in viewItems.
            BeginUpdate ();
            foreach ( ToolStripMenuItem tsmi in cmViewModels.Items )
            {
                if ( str == tsmi.Text )
                {
                    ToolStripMenuItem subitem = null;

                    tsmi.Checked = true;
                    // The menu text picks both the view and the name of the matching entry in
                    // viewItems.
                    if ( tsmi.Text.Equals( EcatUc.MenuItemSmallIcons ) )
                    {
                        subitem = viewItems ["smallIconsToolStripMenuItem"] as ToolStripMenuItem;
                        SetView ( View.SmallIcon );
                    }
                    else if ( tsmi.Text.Equals( EcatUc.MenuItemLargeIcons ) )
                    {
                        subitem = viewItems ["largeIconsToolStripMenuItem"] as ToolStripMenuItem;
                        SetView ( View.LargeIcon );
                    }
                    else if ( tsmi.Text.Equals( EcatUc.MenuItemList ) )
                    {
                        subitem = viewItems ["listToolStripMenuItem"] as ToolStripMenuItem;
                        SetView ( View.List );
                    }
                    else if ( tsmi.Text.Equals( EcatUc.MenuItemDetails ) )
                    {
                        subitem = viewItems ["detailsToolStripMenuItem"] as ToolStripMenuItem;
                        SetView ( View.Details );
                    }

                    if ( subitem != null )
                    {
                        subitem.Checked = true;
                    }
                }
                else
                {
                    ToolStripMenuItem subitem = null;

                    // Entries that do not match are unchecked along with their counterparts, so
                    // only the chosen view stays checked.
                    tsmi.Checked = false;
                    if ( tsmi.Text.Equals( EcatUc.MenuItemSmallIcons ) )
                    {
                        subitem = viewItems ["smallIconsToolStripMenuItem"] as ToolStripMenuItem;
                    }
                    else if ( tsmi.Text.Equals( EcatUc.MenuItemLargeIcons ) )
                    {
                        subitem = viewItems ["largeIconsToolStripMenuItem"] as ToolStripMenuItem;
                    }
                    else if ( tsmi.Text.Equals( EcatUc.MenuItemList ) )
                    {
                        subitem = viewItems ["listToolStripMenuItem"] as ToolStripMenuItem;
                    }
                    else if ( tsmi.Text.Equals( EcatUc.MenuItemDetails ) )
                    {
                        subitem = viewItems ["detailsToolStripMenuItem"] as ToolStripMenuItem;
                    }

                    if ( subitem != null )
                    {
                        subitem.Checked = false;
                    }
                }
            }

            // Widths are refreshed after the view change because List and SmallIcon use different
            // column widths than the other views.
            RefreshColumnWidths ();
            this.EndUpdate ();
        }
        #endregion
    }
}
