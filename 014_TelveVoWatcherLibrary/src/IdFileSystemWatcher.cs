/*
 * Extends FileSystemWatcher with an integer id and a semicolon-separated pattern list. Setting
 * Extensions rebuilds both the pattern array and the suffix list that IncludesFile checks, so
 * IncludesFile reflects only the last assignment; before any assignment it returns false for every
 * file.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;

namespace TelveVo.WatcherLibrary
{
    [DesignerCategory("Code")]
    class IdFileSystemWatcher : FileSystemWatcher
    {
        private int id;
        public int Id {
            get {
                return id;
            }
            set {
                id = value;
            }
        }

        private string[] searchPatterns;
        public string[] SearchPatterns {
            get {
                return searchPatterns;
            }
        }

        private string extensions;
        public string Extensions {
            get {
                return extensions;
            }
            set {
                extensions = value;

                List<string> patterns = new List<string>();
                includeAllFiles = false;
                listExtensions.Clear();

                // Entries are trimmed; an empty entry, such as after a trailing ';', still yields
                // an empty suffix, which matches every path.
                var exts = extensions.Split(";".ToCharArray());
                foreach (var ext in exts)
                {
                    string myext = ext.Trim();

                    patterns.Add(myext);

                    if (myext.Equals("*.*"))
                    {
                        includeAllFiles = true;
                    }

                    // Stars are stripped to form a suffix, so "*.TXT" becomes ".TXT".
                    listExtensions.Add(myext.Replace("*", ""));
                }

                searchPatterns = patterns.ToArray();
            }

        }

        bool includeAllFiles;
        List<string> listExtensions = new List<string>();
        public bool IncludesFile(string file) {
            bool result;
            // With "*.*" listed, a path matches only if it names an existing file, so directories
            // and deleted files give false.
            if (includeAllFiles) {
                result = File.Exists(file);
            }
            else {
                result = false;
                foreach (string ext in listExtensions) {
                    // The suffix test ignores case: "a.txt" matches ".TXT".
                    if (file.EndsWith(ext, StringComparison.OrdinalIgnoreCase)) {
                        result = true;
                        break;
                    }
                }
            }
            return result;
        }
    }
}
