/*
 * Holds one scan as a map from file path to last write time, and compares two scans to find files
 * that were added, removed, or whose time differs at whole-second resolution.
 */
using System;
using System.Collections.Generic;

namespace TelveVo.WatcherLibrary
{
// ```````````````````````````````````````````````````````````````````````````````````````````````````
internal class ScanResult : Dictionary<String, DateTime>
{
    // _______________________________________________________________________________________________
    public static List<string> TouchedFiles(Dictionary<String, DateTime> oldImage, Dictionary<String, DateTime> newImage)
    {
        List<string> touchedFiles = null;

        Dictionary<String, bool> touchedFilesDict = new Dictionary<string, bool>();

        foreach (string fn in oldImage.Keys)
        {
            if (newImage.ContainsKey(fn))
            {
                DateTime dtNewLocal = newImage[fn];
                // Times are compared as text formatted to the second. For example, 10:00:00.400
                // and 10:00:00.900 give the same string, so the file is not reported.
                if (dtNewLocal.ToString("yyyy'-'MM'-'dd' 'HH':'mm':'ss").Equals(oldImage[fn].ToString("yyyy'-'MM'-'dd HH':'mm':'ss")))
                {
                    continue;
                }
            }
            // Reached when the file is missing from the new scan or its time changed. The
            // dictionary keeps each name only once.
            touchedFilesDict[fn] = true;
        }

        foreach (string fn in newImage.Keys)
        {
            if (!oldImage.ContainsKey(fn))
            {
                touchedFilesDict[fn] = true;
            }
        }

        touchedFiles = new List<string>(touchedFilesDict.Keys);

        return touchedFiles;
    }
}
}
