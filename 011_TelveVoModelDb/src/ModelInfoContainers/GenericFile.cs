using System.Collections.Generic;
using System.IO;
using TelveVo.ModelDb.TypeLib;

namespace TelveVo.ModelDb.ModelInfoContainers
{
    /// <summary>
    /// Class for items that are to be handled as regular files. 
    /// </summary>
    /// <remarks>
    /// Use as an alternative to vcd or vcp files. 
    /// </remarks>
    internal class GenericFile : ModelInfoContainer
    {
        string url;
        bool local;
        bool package;
        string fileName;

        public override string Url
        {
            get { return url; }
        }// Url


        public override bool Local
        {
            get { return local; }
        }// Local


        /// <summary>
        /// The category is fixed, whatever the file's content.
        /// </summary>
        public override TelveVo.ModelDb.TypeLib.CategoryId CategoryId
        {
            get { return CategoryId.Other; }
        }// CategoryId


        public override bool Package
        {
            get { return package; }
        }// Package


        /// <summary>
        /// Always treated as a local single file, never as a package.
        /// </summary>
        public GenericFile(string fileName, Helpers helpers) : base(helpers)
        {
            this.fileName = fileName;
            this.url = helpers.PathToUrl(fileName);
            this.local = true;
            this.package = false;
        }// ctor


        /// <summary>
        /// Timestamps are read once, on first access to Attributes, and cached by the base class.
        /// </summary>
        protected override Dictionary<string, string> GetAttributes()
        {
            // Get default tags
            Dictionary<string, string> attributes = new Dictionary<string, string>();

            // Add Name
            attributes["name"] = Path.GetFileNameWithoutExtension(fileName);

            // Add extension
            attributes["filename"] = Path.GetFileName(fileName);

            // Add other attributes
            attributes["created"] = helpers.GetSqlDateTimeString(File.GetCreationTime(fileName));
            attributes["modified"] = helpers.GetSqlDateTimeString(File.GetLastWriteTime(fileName));
            attributes["accessed"] = helpers.GetSqlDateTimeString(File.GetLastAccessTime(fileName));

            // Set the URL -> used to update model database
            attributes["url"] = url;

            // Add revision
            attributes["revision"] = "1";

            return attributes;
        }// GetAttributes
    }// class GenericFile
}// namespace
