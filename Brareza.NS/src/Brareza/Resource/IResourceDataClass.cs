using System.Runtime.InteropServices;
using System.Collections;
using Brareza.NS.ItemManagement;

namespace Brareza.Resource
{
	/// <summary>
	/// Any provider must implement this interface.
	/// </summary>
	[Guid("8FD19D20-312F-46aa-9C43-042AC7E44C3B")]
	public interface IResourceDataClass : IItem
	{
		/// <summary>
		/// Return table object.
		/// </summary>
		/// <param name="resourceGuid"></param>
		IResourceDataTable GetResourceTable( System.Guid resourceGuid );
       /// <summary>
       /// Options are passed as a Hashtable.
       /// </summary>
       DataClassPresentation GetDataClassPresentation(Hashtable args);
	}
}
