/*
 * Declares the COM-visible contract for managing named attributes and types within categories. It
 * covers adding, removing, hiding and listing them, and reading attribute values or a model's
 * attributes by URL.
 */
namespace TelveVo.ModelDb.TypeLib
{
	using System;
	using System.Runtime.InteropServices;

	[ComVisible(true),
	 Guid("E990648A-8D5A-4cd6-8A47-17C921FA1199")]
	public interface AttributeInterface
	{
		bool AddAttribute(string attributeName, string typeName, string categoryName);	
		
		bool RemoveAttribute(string attributeName);
		
		bool SetAttributeHidden(string attributeName, bool hidden);
				
		string[] GetAttributes(string typeName, string categoryName, bool onlyNonHidden);
		string[] GetAttributeValues(string typeName, string categoryName, string attributeName);
		string[,] GetModelAttributes( string url );
		
		bool AddType(string typeName, string category);

		bool RemoveType(string typeName, string category);

		bool SetTypeHidden(string typeName, string category, bool hidden);
		 		
		string[] GetTypes(string category, bool onlyNonHidden);		

		/// <summary>
		/// Dispose is declared directly because this interface does not extend IDisposable.
		/// </summary>
		void Dispose();
	}
}
