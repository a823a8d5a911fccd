using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using TelveVo.ModelDb.TypeLib;
using Microsoft.Win32;

namespace TelveVo.ModelDb.ModelInfoContainers
{
    /// <summary>
    /// Base class for all types of model files (or non-model files) the ModelDb can index.
    /// </summary>
    /// <remarks>
    /// Classes inheriting this class are here assumed to be files to be fed into models 
    /// and thereby able to be stored in the db
    /// 
    /// ModelInfoContainers are local to the PC, and not part of any networking. They are
    /// therefore not an elegant solution for networking (WEB Architecture), but embody
    /// all info necessary to search for stuff and present the stuff. In this respect 
    /// they are full-fledged. All classes for handling network files are simply egocentic
    /// views of the actual data. 
    /// </remarks>
    internal abstract class ModelInfoContainer
    {
        /// <summary>
        /// Shared helper functions used by subclasses for logging, date and URL conversion.
        /// </summary>
        protected Helpers helpers;
        Image image;
        /// <summary>
        /// Filled lazily by Attributes. It is never reset here, so a new object is needed to see
        /// file changes.
        /// </summary>
        Dictionary<string, string> _attributes;

        /// <summary>
        /// Whether the object is stored locally, not in some network share. 
        /// </summary>
        public abstract bool Local { get; }

        /// <summary>
        /// Whether the object represents a package or a single file
        /// </summary>
        public abstract bool Package { get; }


        /// <summary>
        /// The/some category of the model.
        /// </summary>
        /// <remarks>
        /// There are more restrictive classes extending this class for each category.
        /// </remarks>
        public abstract CategoryId CategoryId { get; }

        /// <summary>
        /// Get model attibutes from the data source
        /// </summary>
        /// <remarks>
        /// This get a dictionary of all metadata attributes associated with the model. 
        /// This method is called each time the model info is refreshed, normally each time
        /// the file is changed. 
        /// 
        /// It is recommended that subclasses cache the returned data to avoid this overhead
        /// if data has not been changed. 
        /// </remarks>
        /// <returns>All attributes</returns>
        protected abstract Dictionary<string, string> GetAttributes();

        /// <summary>
        /// The name of the model
        /// </summary>
        /// <remarks>
        /// Exception: If no name available, an empty string is returned.
        /// </remarks>
        public virtual string Name
        {
            get 
            {
                string name;
                // Reading Attributes runs GetAttributes on first use, so this getter can touch the
                // file system.
                if (Attributes.ContainsKey("name"))
                {
                    name = Attributes["name"];
                }
                else
                {
                    name = "";
                }

                return name;
            }// get
        }// Name


        /// <summary>
        /// The hyperlink of the model
        /// </summary>
        /// <remarks>
        /// Exception: If no url available, an empty string is returned.
        /// </remarks>
        public virtual string Url
        {
            get
            {
                string url;
                if (Attributes.ContainsKey("url"))
                {
                    url = Attributes["url"];
                }
                else
                {
                    url = "";
                }

                return url;
            }// get
        }// url


        /// <summary>
        /// The revision number for this model, if any.
        /// </summary>
        /// <remarks>
        /// Exception: If no number available, 0 is returned.
        /// </remarks>
        public virtual int Revision
        {
            get 
            { 
                int revision;
                if (Attributes.ContainsKey("revision"))
                {
                    // A non-numeric revision gives 0, the same as a missing one.
                    if (!Int32.TryParse(Attributes["revision"], out revision))
                    {
                        revision = 0;
                    }
                }
                else
                {
                    revision = 0;
                }
                return revision;
            }// get
        }// Revision


        /// <summary>
        /// The type of the model. Valid values are defined in the database creation script (ModelDbBuilder).
        /// </summary>
        /// <remarks>
        /// Exception. If no type available, "General" is returned. 
        /// </remarks>
        public string Type
        {
            get
            {
                string type;
                if (!Attributes.ContainsKey("type"))
                {
                    type = "General";
                }
                else
                {
                    type = Attributes["type"];
                }

                return type;
            }// get
        }// Type


        /// <summary>
        /// Image to go in GUI 
        /// </summary>
        /// <remarks>
        /// This is set by the subclasses (at startup) to have a nice image presenting the model in the GUI 
        /// </remarks>
        protected Image Image
        {
            get { return image; }
            set { image = value; }
        }// Image


        /// <summary>
        /// Get image data for storage in database
        /// </summary>
        /// <remarks>
        /// This method returns null if no image is available
        /// </remarks>
        public virtual byte[] ImageData
        {
            get 
            {
                byte[] imageData=null;
                if (image != null)
                {
                    MemoryStream memStream = new MemoryStream();
                    // Re-encodes as PNG on every read, so each call returns a new array.
                    image.Save(memStream, System.Drawing.Imaging.ImageFormat.Png);
                    memStream.Seek(0, SeekOrigin.Begin);
                    BinaryReader reader = new BinaryReader(memStream);
                    imageData = reader.ReadBytes((int)memStream.Length);
                    // Closing the reader also closes memStream.
                    reader.Close();
                }

                return imageData;
            }// get
        }// ImageData


        /// <summary>
        /// Associative pairs of all model attributes, indexed by name.
        /// </summary>
        /// <remarks>
        /// These attributes corresponds n:n to the attributes stored in the ModelDb
        /// </remarks>
        public Dictionary<string, string> Attributes
        {
            get 
            {
                // GetAttributes runs from this getter, not the constructor. If it throws,
                // _attributes stays null and the next access tries again.
                if (_attributes == null)
                {
                    _attributes = GetAttributes();
                }
                return _attributes; 
            }// get
        }// Attributes


        /// <summary>
        /// Constructor for base class
        /// </summary>
        /// <param name="helpers">
        /// Shared helper functions
        /// </param>
        public ModelInfoContainer(Helpers helpers)
        {
            image = null;
            _attributes = null;
            this.helpers = helpers;
        }// ctor
    }// class ModelInfoContainer
}// namespace
