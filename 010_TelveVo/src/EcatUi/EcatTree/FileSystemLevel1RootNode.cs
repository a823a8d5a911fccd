/*
 * Mirrors a directory tree on disk as nested folder nodes and rebuilds it after the directory
 * structure changes. A file system watcher on the root path counts directory create, delete and
 * rename events. A one-second UI timer lowers that count by one per tick and, when it reaches
 * zero, marks the node for update. A later tick repopulates only while the global watcher-library
 * update flag is set and no processing is flagged, running Populate on the tree's thread. Populate
 * clears the whole subtree and rebuilds it recursively from the node's URL value.
 */
using System.IO;
using System.Windows.Forms;
using System;
using TelveVo.ModelDb.TypeLib;
using TelveVo.WatcherLibrary;

namespace TelveVo.EcatUi.EcatTree
{
    class FileSystemLevel1RootNode : PopulableIdTreeNode
    {
        string path;
        FileSystemWatcher watcher;

        /// <summary>
        /// Pending change count from watcher events; each tick removes one, so a burst of N events
        /// delays the update flag by N ticks.
        /// </summary>
        int flagRefresh;
        bool flagUpdate;
        /// <summary>
        /// Static, so every instance shares it: while it is true, no instance refreshes, and each
        /// new instance's constructor resets it to false.
        /// </summary>
        public static bool flagProcessing;

        public override string SortText
        {
            get
            {
                return this.Text;
            }
        }

        Timer timerUpdate = new Timer();

        public FileSystemLevel1RootNode(string text, string path, EcatTree ecatTree)
            : base(text, ecatTree)
        {
            this.path = path;

            // When the path does not exist no watcher is created and changes are never seen,
            // though the timer still runs.
            if (Directory.Exists(path))
            {
                watcher = new FileSystemWatcher(path);
	            // Only directory name changes are watched; file changes raise no events.
	            watcher.NotifyFilter = NotifyFilters.DirectoryName;
	            watcher.IncludeSubdirectories = true;
	            watcher.Created += new FileSystemEventHandler(watcher_Created);
	            watcher.Deleted += new FileSystemEventHandler(watcher_Deleted);
	            watcher.Renamed += new RenamedEventHandler(watcher_Renamed);
	            watcher.EnableRaisingEvents = true;
            }
            else
            {
                watcher = null;
            }

            flagRefresh = 0;
            flagUpdate = false;
            flagProcessing = false;
            timerUpdate.Tick += new EventHandler(TimerEventProcessor);
            timerUpdate.Interval = 1000;
            timerUpdate.Start();
        }

        private void watcher_Renamed(object sender, RenamedEventArgs e)
        {
            flagRefresh++;
        }

        private void watcher_Deleted(object sender, FileSystemEventArgs e)
        {
            flagRefresh++;
        }

        private void watcher_Created(object sender, FileSystemEventArgs e)
        {
            flagRefresh++;
        }

        private void TimerEventProcessor(Object myObject, EventArgs myEventArgs)
        {
            // Stopping here and re-enabling at the end restarts the one-second interval only after
            // this tick's work, including any Populate, has finished.
            timerUpdate.Stop();

            // Check for update in every second.
            if (WatcherLibrary.WatcherLibrary.flagUpdate && flagUpdate && !flagProcessing)
            {
                // flagUpdate is cleared even when Refresh skips Populate because the tree has no
                // window handle, so that update is dropped until new events arrive.
                Refresh();
                flagUpdate = false;
            }
            else
            {
                // Check if there is refresh flag
                if (flagRefresh > 0)
                {
                    // Decrease counter.
                    flagRefresh--;
                    // If no refresh flags, set refresh flag to true to show that update should be done.
                    if (flagRefresh == 0)
                    {
                        // Example: two events leave flagRefresh at 2; the next two ticks lower it
                        // to 1 and then 0, the second tick sets this flag, and the refresh can
                        // happen on the third tick.
                        flagUpdate = true;
                    }
                }
            }
                
            timerUpdate.Enabled = true;
        }

        private void Refresh()
        {
            if (ecatTree.IsHandleCreated)
            {
                // Invoke runs Populate synchronously on the thread that owns the tree control; it
                // cannot be used before the handle exists, so nothing is done then.
                ecatTree.Invoke(new VoidDelegate(Populate));
            }
        }

        /// <summary>
        /// The watcher's events are turned off before it is disposed, and the timer is stopped and
        /// its handler detached before it is disposed, so both event sources are shut down before
        /// the base disposal runs.
        /// </summary>
        public override void Dispose()
        {
            if (watcher != null)
            {
                watcher.EnableRaisingEvents = false;
                watcher.Dispose();
            }
            timerUpdate.Stop();
            timerUpdate.Tick -= new EventHandler(TimerEventProcessor);
            timerUpdate.Dispose();
            base.Dispose();
        }

        private void PopulateFileSystemNode(IdTreeNode node, HelperInterface helpers)
        {
            if (node != null)
            {
                PopulableIdTreeNode populable = node as PopulableIdTreeNode;
                if (populable != null)
                {
                    // Populable nodes are cleared through ClearAndDisposeChildNodes; other nodes
                    // only have their child collection cleared.
                    populable.ClearAndDisposeChildNodes();
                }
                else
                {
                    node.Nodes.Clear();
                }
                string url = node.Value;
                // Node values hold URLs, so each one is converted to a local path for the
                // directory listing, and each child path is converted back to a URL for the
                // child's value.
                string localPath = helpers.UrlToPath(url);
                if (Directory.Exists(localPath))
                {
                    string[] childDirs = null;
                    try
                    {
                        // Any error while listing, such as denied access, leaves childDirs null
                        // and this node without children instead of failing the whole rebuild.
                        childDirs = Directory.GetDirectories(localPath);
                    }
                    catch (Exception)
                    {
                    }
                    if (childDirs != null)
                    {
                        foreach (string childDir in childDirs)
                        {
                            string text = Path.GetFileName(childDir);
                            string childUrl = helpers.PathToUrl(childDir);
                            IdTreeNode childNode = new IdTreeNode(text);
                            childNode.Value = childUrl;
                            childNode.ImageIndex = (int)EcatTree.ShellImageId.ClosedFolder;
                            childNode.SelectedImageIndex = (int)EcatTree.ShellImageId.OpenFolder;
                            node.Nodes.Add(childNode);
                            // AddId runs after the child is added, so RootNode is read with the
                            // child already in the tree.
                            childNode.AddId(childNode.RootNode.Id);
                            // The recursion descends into every subdirectory right away, so one
                            // Populate rebuilds the entire tree below the root.
                            PopulateFileSystemNode(childNode, helpers);
                        }
                    }
                }
            }
        }

        public override void Populate()
        {
            PopulateFileSystemNode(this, ecatTree.helpers);
        }
    }
}
