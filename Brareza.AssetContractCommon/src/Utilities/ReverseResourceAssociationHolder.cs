using System;
using Brareza.Common;


namespace Brareza.AssetContractCommon.Utilities
{
	/// <summary>
	/// ReverseResourceAssociationHolder holds the necessary information for a Reverse Resource Association.
	/// </summary>
	public class ReverseResourceAssociationHolder
	{
		#region Member variables
		/// <summary>
		/// The ResourceAssociationTypeGuid property holds the ResourceAssociationType Guid which will be associated with the Reverse Resource.
		/// </summary>
		private Guid m_resourceAssociationTypeGuid;

		/// <summary>
		/// The ChildAssociationGuid property holds a single Guid of the associated resource with which the parent resources will be associated
		/// </summary>
		private Guid m_childAssociationGuid;

		/// <summary>
		/// The m_ReverseResourceAssociationGuids property will hold the collecton of parent Guids which will be associated with the child Resource.
		/// </summary>
		private GuidCollection  m_reverseResourceAssociationGuids;
		#endregion

		#region Public Methods
		public Guid ResourceAssociationTypeGuid
		{
			get{ return m_resourceAssociationTypeGuid;}
			set{ m_resourceAssociationTypeGuid = value;}
		}

		public Guid ChildResourceAssociationGuid
		{
			get{ return m_childAssociationGuid;}
			set{ m_childAssociationGuid = value;}
		}

		/// <summary>
		/// An empty collection means the child's current parents of this type are deleted. A null
		/// collection is not handled.
		/// </summary>
		public GuidCollection  ParentResourceAssociationGuids
		{
			get{ return m_reverseResourceAssociationGuids;}
			set{ m_reverseResourceAssociationGuids = value;}
		}
		#endregion
	}
}
