using System.IO;

namespace TelveVo.ModelDb
{
    /// <summary>
    /// Utility class for unzipping data
    /// </summary>
    /// <remarks>
    /// This class is an abstract class to enable other zip packages than the
    /// one provided with .NET to work transparently
    /// </remarks>
    internal abstract class ZipWrapper
    {
        protected Helpers helpers;

        /// <summary>
        /// Open a zip file
        /// </summary>
        internal abstract bool Open(string fileName);


        /// <summary>
        /// Open must succeed before entries are read. DotNetZipWrapper returns null for any entry
        /// it cannot extract.
        /// </summary>
        internal abstract string GetEntryContentAsString(string entryName);


        internal abstract Stream GetEntryContentAsStream(string entryName);


        internal abstract void Close();


        public ZipWrapper(Helpers helpers)
        {
            this.helpers = helpers;
        }// ctor
    }// class ZipWrapper
}// namespace
