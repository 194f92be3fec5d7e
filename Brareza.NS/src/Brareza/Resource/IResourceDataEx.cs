/*
 * Extends resource data with lookups of parent or child associations by their association type
 * guid.
 */
namespace Brareza.Resource
{
	/// <summary>
	/// Summary description for IResourceData2.
	/// </summary>
	public interface IResourceDataEx : IResourceData
	{
		IResourceAssociations	GetParentResourceAssociations( System.Guid guidResourceAssociationType );
		IResourceAssociations	GetChildResourceAssociations( System.Guid guidResourceAssociationType );
	}
}
