/*
 * Defines a parameterless exception that signals a path marked for deletion and adds no fields of
 * its own.
 */
namespace TelveVo.ModelDb.TypeLib
{
	using System;
	using System.Runtime.InteropServices;	

	#region PathMarkedForDeletionException

	[ComVisible( false )]
	public class PathMarkedForDeletionException : Exception
	{		
		///<summary>
		/// Default constructor
		///</summary>
		public PathMarkedForDeletionException()
		{
		}
	}

	#endregion
}
