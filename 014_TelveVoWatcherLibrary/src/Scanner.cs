/*
 * Builds a ScanResult for a directory tree so that ScanResult.TouchedFiles can compare it with an
 * earlier one. It asks the helper for matching file names, reads each file's last write time and
 * records it with milliseconds removed.
 */
using System;
using System.Collections.Generic;
using System.IO;

using TelveVo.ModelDb.TypeLib;     // ModelDbIO


namespace TelveVo.WatcherLibrary
{
// ```````````````````````````````````````````````````````````````````````````````````````````````````
internal class Scanner
{
    private HelperInterface helpers;

    // _______________________________________________________________________________________________
    public Scanner(HelperInterface helpers)
    {
        this.helpers = helpers;
    }

    // _______________________________________________________________________________________________
    public ScanResult Scan(string path, string[] searchPatterns)
    {
        ScanResult scanResult = new ScanResult();

        List<string> fileNames = helpers.GetFiles(path, true, searchPatterns);

        foreach (string fileName in fileNames)
        {
            // DateTime.MinValue marks a file that vanished or whose time could not be read. Such
            // files are left out of the result instead of failing the scan.
            DateTime lastWriteTime = DateTime.MinValue;
            if (File.Exists(fileName))
            {
                try
                {
                    lastWriteTime = System.IO.File.GetLastWriteTime(fileName);
                    // For example, 12:00:05.734 becomes 12:00:05.000.
                    lastWriteTime = lastWriteTime.AddMilliseconds(-lastWriteTime.Millisecond);                      // Result of object serialization to remote computer drops milliseconds
                }
                catch (Exception)
                {
                }
            }

            if (lastWriteTime != DateTime.MinValue)
            {
                scanResult[fileName] = lastWriteTime;
            }
        }

        return scanResult;
    }
}
}
