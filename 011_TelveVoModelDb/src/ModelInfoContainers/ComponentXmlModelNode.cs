using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using TelveVo.ModelDb.TypeLib;
using System.Net;
using System.Globalization;

namespace TelveVo.ModelDb.ModelInfoContainers
{
   /// <summary>
   /// Handles extraction of model information from syncronization metadata XML.
   /// </summary>
   internal class ComponentXmlModelNode : ModelInfoContainer
   {
      #region methods

      /// <summary>
      /// Constructor.
      /// </summary>
      /// <param name="node">XmlNode corresponding to a remote model file</param>
      /// <param name="rootUrl">Used for resolving model file url against possible relative url</param>
      /// <param name="helpers">Reference to helper methods helpers</param>
      public ComponentXmlModelNode(XmlNode node, string rootUrl, Helpers helpers)
         : base(helpers)
      {
         // Remote entries are never local or packages; both flags stay false for this type.
         this.local = false;
         this.package = false;

         PopulateAttributes(node, rootUrl);
      }


      /// <summary>
      /// Extracts attributes from an XmlNode and creates a hash map out of the values.
      /// </summary>
      /// <param name="node"></param>
      private void PopulateAttributes(XmlNode node, string rootUrl)
      {
         this.attributes = new Dictionary<string, string>();

         foreach (XmlNode child in node.ChildNodes)
         {
            if (child.Name.Equals("name"))
            {
               this.attributes["name"] = child.InnerText;
            }
            else if (child.Name.Equals("vcid"))
            {
               // An empty vcid is left out, because the presence of "vcid" in the attributes
               // signals a component.
               if (child.InnerText != null && child.InnerText.Length > 0)
               {
                  this.attributes["vcid"] = child.InnerText;
               }
            }
            else if (child.Name.Equals("revision"))
            {
               this.attributes["revision"] = child.InnerText;
            }
            else if (child.Name.Equals("type"))
            {
               this.attributes["type"] = child.InnerText;
            }
            else if (child.Name.Equals("model_type"))
            {
               // Make this the central place to convert categoryIds to they can be compared.
               if (child.InnerText.ToLower(CultureInfo.InvariantCulture).Trim().Equals("layout")
                   || child.InnerText.ToLower(CultureInfo.InvariantCulture).Trim().Equals("layouts"))
               {
                  this.categoryId = CategoryId.Layout;
               }
               else if (child.InnerText.ToLower(CultureInfo.InvariantCulture).Trim().Equals("component")
                     || child.InnerText.ToLower(CultureInfo.InvariantCulture).Trim().Equals("components"))
               {
                  this.categoryId = CategoryId.Component;
               }
               else if (child.InnerText.Replace(" ", "").ToLower(CultureInfo.InvariantCulture).Trim().Equals("componentpackage")
                     || child.InnerText.Replace(" ", "").ToLower(CultureInfo.InvariantCulture).Trim().Equals("componentpackages"))
               {
                  this.categoryId = CategoryId.ComponentPackage;
               }
               else
               {
                  // All other categories are handled as General
                  this.categoryId = CategoryId.Other;
               }
            }
            else if (child.Name.Equals("file"))
            {
               this.url = child.InnerText;
               // Relative file and image paths are resolved against rootUrl, so Url is the URL
               // stored for the model and a later synchronization finds it again.
               if (helpers.IsUrlRelative(this.url))
               {
                  this.url = helpers.CombineUrls(rootUrl, this.url);
               }
               this.attributes["url"] = this.url;
            }
            else if (child.Name.Equals("image"))
            {
               this.imageUrl = child.InnerText;
               if (helpers.IsUrlRelative(this.imageUrl))
               {
                  this.imageUrl = helpers.CombineUrls(rootUrl, this.imageUrl);
               }
            }
            else if (child.Name.Equals("date_modified"))
            {
               DateTime d;
               // An unparsable date leaves Modified null, and "modified" is then left out of the
               // attributes.
               if (DateTime.TryParse(child.InnerText, out d))
               {
                  this.dateModified = d;
               }
            }
            else
            {
               // Assume xml element name is lower case 2nd..end letters from column names
               string attributeName = child.Name;
               if (attributeName.Length > 1)
               {
                  // Capitalises the first letter, so "color" becomes "Color"; single-letter names
                  // stay as they are.
                  attributeName = attributeName.Substring(0, 1).ToUpper(CultureInfo.InvariantCulture) + attributeName.Substring(1);
               }

               string attributeValue = child.InnerText;

               // The actual difference in column names and xml tags
               if (attributeName.ToLower(CultureInfo.InvariantCulture).Equals("max_payload"))
               {
                  // These two tags differ from the column names by more than the capital letter,
                  // so they are mapped explicitly.
                  attributeName = "max_payload";
               }
               else if (attributeName.ToLower(CultureInfo.InvariantCulture).Equals("author"))
               {
                  attributeName = "author_company";
               }

               if (attributeName.Length > 0 && attributeValue.Length > 0)
               {
                  // Add throws ArgumentException if the same tag occurs twice in one node.
                  this.attributes.Add(attributeName, attributeValue);
               }
            }
         }

         // These don't normally exist in the remote model Xml, 
         // but it is convenient to treat local and remote models this way.
         this.attributes["filename"] = helpers.GetFileNameFromUrl(this.url);
         // No creation or access time exists remotely, so the current local time stands in for
         // both.
         this.attributes["created"] = helpers.GetSqlDateTimeString(DateTime.Now);
         if (this.dateModified.HasValue)
         {
            this.attributes["modified"] = helpers.GetSqlDateTimeString(this.dateModified.Value);
         }
         this.attributes["accessed"] = helpers.GetSqlDateTimeString(DateTime.Now);
      }

      /// <summary>
      /// Attempts to load image data the Xml instructs usage of and create an image out of it.
      /// </summary>
      /// <param name="wc">An instance of WebClient. If null a new WebClient instance is created</param>
      /// <param name="productKey">The product key used as parameter value in Http request</param>
      public void LoadImage(WebClient wc, string productKey)
      {
         if (this.imageUrl != null)
         {
            // The product key is sent as the "pkey" query parameter on every image request.
            string url = helpers.AppendQueryParameterToUrl(this.imageUrl, "pkey", productKey);
            try
            {
               bool dispose = false;
               if (wc == null)
               {
                  // Only a WebClient created here is disposed; one passed in by the caller is left
                  // open for reuse.
                  wc = new WebClient();
                  dispose = true;
               }
               this.imageData = wc.DownloadData(url);
               if (dispose)
               {
                  wc.Dispose();
                  wc = null;
               }
            }
            catch (WebException ex)
            {
               // On a failed download the image data is cleared, so no stale thumbnail remains.
               helpers.LogError("Thumbnail image (" + this.imageUrl + ") for component " + this.url, ex);
               this.imageData = null;
            }
            catch (NotSupportedException ex)
            {
               helpers.LogError(ex);
               this.imageData = null;
            }
         }
      }

      #endregion

      #region local storage

      private string imageUrl;
      private string url;
      private bool local;
      private CategoryId categoryId;
      private DateTime? dateModified = null;
      private bool package;
      private byte[] imageData;
      private Dictionary<string, string> attributes;

      #endregion

      #region local properties

      /// <summary>
      /// File path of the model file.
      /// </summary>
      public override string Url
      {
         get { return url; }
      }

      /// <summary>
      /// Indicates whether model information is local to user. (Created by user and file exists)
      /// </summary>
      public override bool Local
      {
         get { return local; }
      }

      /// <summary>
      /// Category id of the model. 
      /// </summary>
      public override CategoryId CategoryId
      {
         get { return categoryId; }
      }

      /// <summary>
      /// Modified date value for model file. Used as key in database updates.
      /// </summary>
      public DateTime? Modified
      {
         get { return dateModified; }
      }

      /// <summary>
      /// Indicates whether model file is package 
      /// </summary>
      public override bool Package
      {
         get { return package; }
      }

      /// <summary>
      /// Model file thumbnail image data for model image. Used in database updates.
      /// </summary>
      public override byte[] ImageData
      {
         get { return imageData; }
      }

      #endregion

      #region other methods

      /// <summary>
      /// Gets model attributes for a given model.
      /// </summary>
      /// <returns>Attirbute values in a string-to-string map</returns>
      protected override Dictionary<string, string> GetAttributes()
      {
         return attributes;
      }

      #endregion
   }
}
