using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;

namespace TelveVo.EcatUi
{
    /// <summary>
    /// Small helpers of the control: its embedded images and icons (Resources/*, manifest names
    /// TelveVo.EcatUi.Resources.&lt;file name&gt;), number and prefix checks, and opening a URL
    /// with the shell.
    /// </summary>
    static class Ecathelpers
    {
        private const string ResourcePrefix = "TelveVo.EcatUi.Resources.";

        private static Stream GetResourceStream(string name)
        {
            Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(ResourcePrefix + name);
            if (stream == null)
            {
                throw new ArgumentException("No embedded image " + name);
            }
            return stream;
        }

        /// <summary>
        /// The stream stays open with the image, which an animated gif needs for its frames.
        /// </summary>
        public static Image LoadImage(string name)
        {
            return Image.FromStream(GetResourceStream(name));
        }

        /// <summary>
        /// The image of the .ico file that best fits the size.
        /// </summary>
        public static Icon LoadIcon(string name, Size size)
        {
            using (Stream stream = GetResourceStream(name))
            {
                return new Icon(stream, size);
            }
        }

        /// <summary>
        /// True for digits only, surrounding white space allowed: " 42 " is whole, "4.2", "-4" and
        /// "" are not.
        /// </summary>
        public static bool IsWholeNumber(string s)
        {
            if (s == null)
            {
                return false;
            }
            string trimmed = s.Trim();
            if (trimmed.Length == 0)
            {
                return false;
            }
            foreach (char c in trimmed)
            {
                if (c < '0' || c > '9')
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Opens the URL or file with its shell handler; nothing happens when there is none.
        /// </summary>
        public static void StartProcess(string url)
        {
            try
            {
                Process.Start(url);
            }
            catch (Win32Exception)
            {
            }
            catch (FileNotFoundException)
            {
            }
        }

        /// <summary>
        /// The start that all the URLs share, up to and including its last '/', so that what is
        /// left of each is a whole relative path: "http://h/lib/a/x.vcm" and "http://h/lib/ab.vcm"
        /// give "http://h/lib/". Gives "" for an empty list or when no '/' is shared.
        /// </summary>
        public static string CommonStartingSubstring(List<string> strings)
        {
            if (strings == null || strings.Count == 0)
            {
                return "";
            }
            string common = strings[0];
            foreach (string s in strings)
            {
                int length = 0;
                while (length < common.Length && length < s.Length && common[length] == s[length])
                {
                    length++;
                }
                common = common.Substring(0, length);
            }
            return common.Substring(0, common.LastIndexOf('/') + 1);
        }
    }
}
