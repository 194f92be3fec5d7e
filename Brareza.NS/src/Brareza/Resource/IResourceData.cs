using Brareza.NS.ItemManagement;

namespace Brareza.Resource
{
	/// <summary>
	/// Summary description for ICmUnitCollection.
	/// </summary>
	public interface IResourceData
	{
		/// <summary>
		/// Access all user defined tables
		/// </summary>
		/// <value>ResourceDataTableCollection</value>
		/// <permission>Allowed by all</permission>
		ResourceDataTableCollection		Tables					{ get;}

		/// <summary>
		/// Returns a collection of all the data class items.
		/// </summary>
		/// <value>ItemCollection</value>
		/// <permission>Allowed by all</permission>
		ItemCollection					ResourceDataClasses		{ get;}

		/// <summary>
		/// Child associations for any resource types the resource may implement.
		/// </summary>
		/// <value>ResourceAssociationsCollection</value>
		/// <permission>Allowed by all</permission>		
		ResourceAssociationsCollection	ParentResourceAssociations	{ get;}

		/// <summary>
		/// Parent associations for any resource types the resource may implement.
		/// </summary>
		/// <value>ResourceAssociationsCollection</value>
		/// <permission>Allowed by all</permission>
		ResourceAssociationsCollection	ChildResourceAssociations	{ get;}
	}
}
