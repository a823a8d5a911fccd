using System;
using System.IO;


namespace TelveVo.ModelDb
{
    /// <summary>
    /// ZipWrapper class for handling zip files with the DotNetZip library
    /// </summary>
    internal class DotNetZipWrapper : ZipWrapper
    {
        /// <summary>
        /// Null until Open succeeds. A failed Open leaves any earlier value in place.
        /// </summary>
        Ionic.Utils.Zip.ZipFile zipFile;

        /// <summary>
        /// ctor
        /// </summary>
        public DotNetZipWrapper(Helpers helpers)
            : base(helpers)
        {
        }// ctor


        /// <summary>
        /// Open a model package
        /// </summary>
        /// <returns>True if the file could be opened, otherwise false</returns>
        internal override bool Open(string fileName)
        {
            bool opened;

            // Any read failure is logged and reported as false, never thrown.
            try
            {
                this.zipFile = Ionic.Utils.Zip.ZipFile.Read(fileName);
                opened = true;
            }
            catch (Exception e)
            {
                helpers.LogError("DotNetZipWrapper.ZipWrapper(\"" + fileName + "\")", e);
                opened = false;
            }

            return opened;
        }// Open



        /// <summary>
        /// Extract an entry out of a zip file to a string
        /// </summary>
        internal override string GetEntryContentAsString(string entryName)
        {
            string entryContent=null;
            Stream entryStream=null;

            try
            {
                entryStream = new MemoryStream();

                // The whole entry is buffered in memory. Without a successful Open this throws,
                // and the catch below returns null.
                this.zipFile.Extract(entryName, entryStream);

                // Reset the steam position to the beginning
                entryStream.Seek(0, SeekOrigin.Begin);
                // Decodes with StreamReader's default UTF-8, or by a byte order mark if present.
                // Closing entryStream in finally releases the reader's stream.
                StreamReader streamReader = new StreamReader(entryStream);

                entryContent = streamReader.ReadToEnd();
            }
            catch (Exception e)
            {
                helpers.LogError(e);
            }
            finally
            {
                if (entryStream != null)
                {
                    entryStream.Close();
                }
            }
            return entryContent;
        }// GetEntryContentAsString


        /// <summary>
        /// Get an entry embedded in a zip file
        /// </summary>
        internal override Stream GetEntryContentAsStream(string entryName)
        {
            Stream entryContent = null;

            try
            {
                // The caller owns the returned stream, positioned at 0. On failure null is
                // returned.
                entryContent = new MemoryStream();
                this.zipFile.Extract(entryName, entryContent);

                // Reset the steam position to the beginning
                entryContent.Seek(0, SeekOrigin.Begin);
            }
            catch (Exception e)
            {
                entryContent = null;

                // Adds file and entry names to the log only when both can be read.
                if (zipFile != null && entryName != null)
                {
                    helpers.LogError("DotNetZipWrapper.ZipWrapper(File=\"" + zipFile.Name + "\", entryName=\"" + entryName + "\" ) ", e);
                }
                else
                {
                    helpers.LogError(e);
                }

            }

            return entryContent;
        }// GetEntryContentAsStream 



        /// <summary>
        /// Close file
        /// </summary>
        internal override void Close()
        {
            // Errors from Dispose are swallowed, so Close never throws. zipFile is not cleared.
            if (zipFile != null)
            {
                try
                {
                    zipFile.Dispose();
                }
                catch (Exception)
                {
                    // Ignore
                }
            }
        }// Close

    }// class DotNetZipWrapper
}// namespace
