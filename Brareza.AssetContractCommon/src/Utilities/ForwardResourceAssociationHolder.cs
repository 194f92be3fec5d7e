using System;
using Brareza.Common;

namespace Brareza.AssetContractCommon.Utilities
{
	/// <summary>
	/// ForwardResourceAssociationHolder is a class which holds the necessary information to Forward Resource Association object.
	/// </summary>
	public class ForwardResourceAssociationHolder
	{
		#region Member variables
		/// <summary>
		/// The ResourceAssociationTypeGuid property holds the ResourceAssociationType Guid which will be associated with the Forward Resource.
		/// </summary>
		private Guid m_resourceAssociationTypeGuid;

		/// <summary>
		/// The ParentAssociationGuid property holds the Guid of the parent Resource with which the child will be associated
		/// </summary>
		private Guid m_parentAssociationGuid;

		/// <summary>
		/// The m_ForwardResourceAssociationGuids property will hold the collecton of Child Guids which will be associated with the Forward Resource.
		/// </summary>
		private GuidCollection  m_forwardResourceAssociationGuids;
		#endregion

		#region Constructor
		public ForwardResourceAssociationHolder()
		{
		}
		#endregion

		#region Public Methods
		public System.Guid ResourceAssociationTypeGuid
		{
			get{ return m_resourceAssociationTypeGuid;}
			set{ m_resourceAssociationTypeGuid = value;}
		}

		public System.Guid ParentAssociationGuid
		{
			get{ return m_parentAssociationGuid;}
			set{ m_parentAssociationGuid = value;}
		}

		/// <summary>
		/// This may be null. GenerateResourceAssociations reads Count without checking for null.
		/// </summary>
		public GuidCollection  ChildResourceAssociationGuids
		{
			get{ return m_forwardResourceAssociationGuids;}
			set{ m_forwardResourceAssociationGuids = value;}
		}
		#endregion
	}
}
