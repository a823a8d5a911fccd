/*
 * Exports model rows from the database into a "components" XML document and imports such a
 * document back. Save turns each row of the models table into a vcm_component element whose
 * children are named after the table's columns. Load walks those elements and matches each one to
 * an existing model by URL under the given root path. It adds or updates a model only when that
 * model is new, lacks a date, or is newer in the XML. Both methods use the Db and helpers passed
 * to the constructor.
 */
using System;
using System.Collections.Generic;
using System.IO;
using TelveVo.ModelDb.TypeLib;
using System.Xml;
using System.Data;
using System.Data.Common;
using System.Web.Util;
using System.Net;
using TelveVo.ModelDb.ModelInfoContainers;
using System.Runtime.InteropServices;
using System.Data.SqlServerCe;
using System.Data.SqlClient;
using System.Web;
using Ionic.Utils.Zip;
using System.Management;

#pragma warning disable 1591

namespace TelveVo.ModelDb
{
	#region internal classes

	[System.Runtime.InteropServices.ComVisible(false)]
	class ComponentXml
	{
		private Db db;
		private Helpers helpers;

		internal ComponentXml(Db db)
		{
			this.db = db;
			this.helpers = db.helpers;
		}

		internal bool SaveToFile(List<int> rootPathIds, string fileName)
		{
			bool bRes;
			// FileMode.Create overwrites any existing file of that name.
			FileStream outStream = new FileStream(fileName, FileMode.Create, FileAccess.Write);
			bRes = Save(rootPathIds, outStream);
			outStream.Flush();
			outStream.Close();
			outStream.Dispose();
			return bRes;
		}

		internal bool Save(List<int> rootPathIds, Stream outStream)
		{
			DataTable models = db.ModelDb.GetModels(rootPathIds);

			XmlDocument doc = new XmlDocument();

			// Write down the XML declaration
			XmlDeclaration xmldecl = doc.CreateXmlDeclaration("1.0", "utf-8", null);

			// Create the root element
			XmlElement models_tag = doc.CreateElement("components");
			doc.InsertBefore(xmldecl, doc.DocumentElement);
			doc.AppendChild(models_tag);

			if (models != null)
			{
				// The image column holds a byte array, so it is written as Base64 rather than
				// through ToString.
				int colNoImage = models.Columns["image"].Ordinal;
				foreach (DataRow row in models.Rows)
				{
					// First prepend the MODEL tag to the root tag
					XmlElement element_model = doc.CreateElement("vcm_component");
					// Prepending reverses the row order, so rows A, B, C come out as C, B, A.
					doc.DocumentElement.PrependChild(element_model);
					foreach (DataColumn column in models.Columns)
					{
						string colName = column.ColumnName;
						int colNo = column.Ordinal;
						XmlElement element_temp = doc.CreateElement(colName);
						// A DBNull value leaves an empty element.
						string valueStr = "";
						if (row[column] != DBNull.Value)
						{
							if (colNo == colNoImage)
							{
								valueStr = Convert.ToBase64String((byte[])row[column]);
							}
							else
							{
								valueStr = row[column].ToString();
							}
						}
						XmlText txt = doc.CreateTextNode(valueStr);
						element_temp.AppendChild(txt);
						element_model.AppendChild(element_temp);
					}
				}
			}
			doc.Save(outStream);
			// The result is true whenever no exception escapes.
			return true;
		}

		internal bool Load(int rootPathId, Stream inStream, bool loadImages, WebClient wc, Dictionary<int, string> rootPathModels, ref bool abort)
		{
			bool valid = true;

			string rootUrl = db.GetPathUrlById(rootPathId);

			bool bDel = false;
			// A WebClient from the caller is reused and left open; only one created here is
			// disposed at the end.
			if (wc == null)
			{
				wc = new WebClient();
				bDel = true;
			}

			XmlDocument doc = new XmlDocument();
			// With no resolver, external DTDs and entities are not fetched during parsing.
			doc.XmlResolver = null;
			try
			{
				doc.Load(inStream);
				valid = true;
			}
			catch (XmlException e)
			{
				// Malformed XML is logged, and the method returns false without touching the
				// database.
				helpers.LogError(e);
				valid = false;
			}

			if (valid)
			{
				XmlNode models = null;
				// Only the first components element is read, and each of its child nodes is
				// treated as one component.
				models = doc.GetElementsByTagName("components")[0];
				XmlNodeList modelList = models.ChildNodes;
				foreach (XmlNode modelNode in modelList)
				{
					ComponentXmlModelNode model = new ComponentXmlModelNode(modelNode, rootUrl, helpers);

					int id = db.ModelDb.GetModelIdByUrl(model.Url, rootPathId);

					DateTime? existingModelDateModifedInDb = null;

					if (id > 0)
					{
						existingModelDateModifedInDb = db.ModelDb.GetModelDateModified(id);

						if (rootPathModels.ContainsKey(id))
						{
							rootPathModels[id] = null;	// mark for no delete
						}
					}

					// Skip the component if it exists already in the database and is not older
					if (existingModelDateModifedInDb.HasValue && model.Modified.HasValue && existingModelDateModifedInDb >= model.Modified.Value)
					{
					}
					else
					{
						// This branch runs when the model is new, when either date is missing, or
						// when the stored date is earlier than the one in the XML.
						if (loadImages)
						{
							model.LoadImage(wc, db.ProductKey);
						}

						try
						{
							db.ModelDb.AddOrUpdateModel(rootPathId, model, ref id);
						}
						catch (PathMarkedForDeletionException)
						{
							// A root path marked for deletion ends the import at once and makes
							// the method return false.
							valid = false;
							break;
						}						
					}

					// The ref abort flag is checked after each component, so the caller can stop
					// the loop, which then reports false.
					if (abort)
					{
						valid = false;
						break;
					}
				}
			}

			if (bDel) wc.Dispose();

			return valid;
		}

	}

	#endregion
}

#pragma warning restore 1591
