/*
 * Records one file change as a value: its path, change type, a root id and a tick, all set by the
 * constructor.
 */
using System.IO;

namespace TelveVo.WatcherLibrary
{
    struct FileTouch
    {
        public int RootId;
        public long Tick;
        public WatcherChangeTypes ChangeType;
        public string Path;

        public FileTouch(string path, int rootId, long tick, WatcherChangeTypes changeType)
        {
            RootId = rootId;
            Tick = tick;
            ChangeType = changeType;
            Path = path;
        }
    }
}
