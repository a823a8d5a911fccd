using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Threading;
using TelveVo.ModelDb.TypeLib;

namespace TelveVo.ModelDb.ModelInfoContainers
{
   /// <summary>
   /// Handles extraction of model information from .vcm files
   /// </summary>
   internal class VcmFile : ModelInfoContainer
   {
      #region methods

      /// <summary>
      /// Constructor.
      /// </summary>
      /// <param name="fileName">The file name of the VCM file</param>
      /// <param name="helpers">Reference to helper methods helpers</param>
      public VcmFile(string fileName, Helpers helpers)
         : base(helpers)
      {
         // Only the file name is stored here; the url and the package flag are set while
         // attributes are read, so Url stays null until then.
         this.fileName = fileName;
         this.local = true;
         this.package = false;
      }

      #endregion

      #region local storage

      private string fileName;
      private string url;
      private bool local;
      private bool package;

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
      /// Category id of the model. CategoryId.Component when the model has a "vcid" attribute, otherwise CategoryId.Layout
      /// </summary>
      public override CategoryId CategoryId
      {
         // Derived from the parsed attributes on every call, so the category follows whatever the
         // attribute map currently holds.
         get { return (Attributes.ContainsKey("vcid") ? CategoryId.Component : CategoryId.Layout); }
      }

      /// <summary>
      /// Indicates whether model file is package 
      /// </summary>
      public override bool Package
      {
         get { return package; }
      }

      #endregion

      #region helpers
      /// <summary>
      /// Gets model attributes for a given model.
      /// </summary>
      /// <returns>Attirbute values in a string-to-string map</returns>
      protected override Dictionary<string, string> GetAttributes()
      {
         Dictionary<string, string> attributes = null;
         DotNetZipWrapper vcz = new DotNetZipWrapper(helpers);
         string utfContent = null;

         bool fileOpened = false;
         bool fileExists = true;
         // Up to 10 attempts 500 ms apart, about 5 seconds in all, so a file still being written
         // or locked can be opened once it is released.
         for (int tryCount = 0; tryCount < 10; tryCount++)
         {
            // A missing file ends the retries at once and leads to a null result instead of
            // placeholder attributes.
            if (!File.Exists(this.fileName))
            {
               fileOpened = false;
               fileExists = false;
               helpers.LogError("VcmFile.GetAttributes(), File does not exist: " + this.fileName, true);
               break;
            }
            if (vcz.Open(this.fileName))
            {
               fileOpened = true;
               break;
            }
            Thread.Sleep(500);
            fileOpened = false;
         }

         if (fileOpened)
         {
            utfContent = vcz.GetEntryContentAsString("component.dat");
         }

         if (utfContent != null)
         {
            // Model file has zip - it must be VC5 model

            utfContent = utfContent.Replace("\\\n", "");
            attributes = GetAttributesFromContent(utfContent);

            // File system values are written after parsing, so they replace any "filename",
            // "created", "modified", "accessed" or "url" found in the content.
            attributes["filename"] = Path.GetFileName(this.fileName);
            attributes["created"] = helpers.GetSqlDateTimeString(System.IO.File.GetCreationTime(this.fileName));
            attributes["modified"] = helpers.GetSqlDateTimeString(System.IO.File.GetLastWriteTime(this.fileName));
            attributes["accessed"] = helpers.GetSqlDateTimeString(System.IO.File.GetLastAccessTime(this.fileName));

            this.url = helpers.PathToUrl(fileName);
            attributes["url"] = url;

            if (!attributes.ContainsKey("type"))
            {
               // Models that declare no type still get "General", so the type is never missing for
               // a parsed model.
               attributes["type"] = "General";
            }

            // Create thumbnail
            if (attributes.ContainsKey("icon"))
            {
               string imagePath = attributes["icon"];

               // VC8 may have components with no .tga, but we assume .tga is normal
               if (imagePath != "")
               {
                  // The icon path is looked up as an entry inside the same archive, so the archive
                  // must still be open here; it is closed only after the thumbnail is read.
                  Stream imageStream = vcz.GetEntryContentAsStream(imagePath);

                  if (imageStream != null)
                  {
                     try
                     {
                        // The extension is checked case-insensitively, so "ICON.TGA" is also
                        // decoded as Targa.
                        if (attributes["icon"].ToLower(CultureInfo.InvariantCulture).EndsWith(".tga"))
                        {
                           // Targa file
                           base.Image = Targa.GetImage(imageStream);
                        }
                        else
                        {
                           // Assume .jpg or .bmp?
                           base.Image = System.Drawing.Image.FromStream(imageStream);
                        }
                     }
                     catch (ArgumentException ex)
                     {
                        // An unreadable image is logged and skipped; the model keeps its
                        // attributes without a thumbnail.
                        helpers.LogError("VcmFile.GetAttributes, image loading. ", ex);
                     }
                  }
               }
            }
         }
         else if (fileExists)
         {
            // If content does not parse probably it's VC4 model.
            // Returning attributes eventhough not found from the file
            // allows adding those components to Database.
            attributes = new Dictionary<string, string>();

            try
            {
               attributes["filename"] = Path.GetFileName(this.fileName);

               DateTime value;
               // File times earlier than 1900-01-01 are raised to that date before being written
               // as SQL date strings.
               DateTime minSqlDateTimeValue = new DateTime(1900, 01, 01);

               value = System.IO.File.GetCreationTime(this.fileName);
               if (value < minSqlDateTimeValue)
                  value = minSqlDateTimeValue;
               attributes["created"] = helpers.GetSqlDateTimeString(value);

               value = System.IO.File.GetLastWriteTime(this.fileName);
               if (value < minSqlDateTimeValue)
                  value = minSqlDateTimeValue;
               attributes["modified"] = helpers.GetSqlDateTimeString(value);

               value = System.IO.File.GetLastAccessTime(this.fileName);
               if (value < minSqlDateTimeValue)
                  value = minSqlDateTimeValue;
               attributes["accessed"] = helpers.GetSqlDateTimeString(value);

               this.url = helpers.PathToUrl(this.fileName);
               attributes["url"] = url;

               // With no readable contents, the name falls back to the file name without extension
               // and the revision to "1".
               attributes["name"] = Path.GetFileNameWithoutExtension(this.fileName);
               attributes["revision"] = "1";
            }
            catch (ArgumentException ex)
            {
               helpers.LogError("VcmFile.GetAttributes, !openOk, fileExists", ex);
            }
         }
         else
         {
            attributes = null;
         }
         // Closed on every path, including when the archive never opened.
         vcz.Close();

         return attributes;
      }


      /// <summary>
      /// Extracts attributes from component configuration data in dot-notation
      /// </summary>
      /// <param name="content">Component configuration data</param>
      /// <returns>Attirbute values in a string-to-string map</returns>
      private Dictionary<string, string> GetAttributesFromContent(string content)
      {
         Dictionary<string, string> contents = new Dictionary<string, string>();

         List<string> tagnames = new List<string>();
         // The initial empty entry keeps tagnames[0] valid at the top level, so Count == 1 means
         // no block is open.
         tagnames.Add(""); // To avoid empty list!

         string keywordKey = null;
         bool keywordFound = false;
         bool keywordsHandled = false;
         bool firstItemHandled = false;
         bool writeItemAttributes = false;
         bool itemHandled = false;

         string[] lines = content.Split('\n');
         foreach (string line in lines)
         {
            string parsedLine = helpers.UnescapeBackslashX(line);
            // Splits on the first space only, so a value may itself contain spaces.
            string[] tag = parsedLine.Trim().Split(" ".ToCharArray(), 2);

            if (tag.Length == 1)
            {
               // Tagname only. If it is separate, it is a <name> tag
               // with no <value> tag.
               string tagName = tag[0];

               if (tagName.Equals("{"))
               {
                  // tagnames[0] holds the last bare tag name seen before this brace, which names
                  // the block being opened.
                  if (tagnames[0].Equals("KeywordMap"))
                  {
                     keywordsHandled = true;
                  }
                  else if (tagnames[0].Equals("Item"))
                  {
                     if (!firstItemHandled)
                     {
                        writeItemAttributes = true;
                     }
                     itemHandled = true;
                  }
                  // Opening a block pushes a fresh slot; closing pops it, so tagnames[1] at a "}"
                  // is the name of the block being closed.
                  tagnames.Insert(0, "");
               }
               else if (tagName.Equals("}"))
               {
                  // An unmatched "}" at top level has no tagnames[1] and throws
                  // ArgumentOutOfRangeException.
                  if (tagnames[1].Equals("KeywordMap"))
                  {
                     keywordsHandled = false;
                  }
                  else if (!firstItemHandled && tagnames[1].Equals("Item"))
                  {
                     writeItemAttributes = false;
                     itemHandled = false;
                     firstItemHandled = true;
                  }
                  tagnames.RemoveAt(0);
               }
               else if (tagName != "")
               {
                  tagnames[0] = tagName;
               }
            }
            else if (tag.Length == 2)
            {
               // Name and value pair: <name> <value>
               string name = tag[0].ToLower(CultureInfo.InvariantCulture);
               // All double quotes are removed, including any inside the value.
               string value = tag[1].Replace("\"", "");

               if (tagnames.Count == 1)
               {
                  // Top-level "keywords" are used only if no KeywordMap key has been seen before
                  // this line, so KeywordMap entries take precedence.
                  if (name.Equals("keywords"))
                  {
                     // Add all keywords found in this model.
                     // Prefixed keywords are handled here

                     if (!keywordFound)
                     {
                        string[] keywords = value.Split(' ');
                        foreach (string keyword in keywords)
                        {
                           // Splits on the first underscore only: "vendor_Acme_Ltd" gives key
                           // "vendor" and value "Acme Ltd".
                           string[] category = keyword.Split("_".ToCharArray(), 2);

                           if (category.Length >= 2)
                           {
                              // Keyword, this is ASCII only, so ToLower is ok
                              string categoryNameLower = category[0].ToLower(CultureInfo.InvariantCulture);

                              // If it already exist, don't override with empty value
                              if (!contents.ContainsKey(categoryNameLower))
                              {
                                 string categoryValue = category[1].Replace("_", " ");
                                 // If it already exist, only override with non-empty value
                                 if (!contents.ContainsKey(categoryNameLower) || categoryValue.Length > 0)
                                 {
                                    contents[categoryNameLower] = categoryValue;
                                 }
                              }
                           }
                        }
                     }
                  }
                  else if (!contents.ContainsKey(name))
                  {
                     // If it already exist, don't override with empty value
                     if ((!contents.ContainsKey(name) || value.Length > 0))
                     {
                        contents[name] = value;
                     }
                  }
               }
               else if (keywordsHandled)
               {
                  if (name.Equals("key"))
                  {
                     // Each "value" is stored under the most recent "key"; a value before any key
                     // is dropped.
                     keywordKey = value.ToLower(CultureInfo.InvariantCulture);
                     keywordFound = true;
                  }
                  else if (name.Equals("value"))
                  {
                     // Unlike top-level entries, a KeywordMap value replaces an earlier one unless
                     // it is empty.
                     if ((keywordKey != null) && (!contents.ContainsKey(keywordKey) || value.Length > 0))
                     {
                        contents[keywordKey] = value;
                     }
                  }
               }
               else if (writeItemAttributes)
               {
                  if (!contents.ContainsKey(name) || value.Length > 0)
                  {
                     contents[name] = value;
                  }
               }
               // else nothing handled in this block, continue to next line

               // VC5: Detect package by checking for package.dat 
               if (itemHandled && name.Equals("uri") && value.ToLower(CultureInfo.InvariantCulture).Equals("package.dat"))
               {
                  this.package = true;
               }
            }
         }
         return contents;
      }

      #endregion
   }
}
