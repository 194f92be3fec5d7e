using System;
using System.Runtime.InteropServices;
using Brareza.AssetContractCommon.Types;
using Brareza.NS.Exceptions;
using Brareza.NS.ItemManagement;
using Brareza.NS.ResourceManagement;
using Brareza.NS.Security;
using Brareza.AssetContractCommon.ResourceTypeDefinition.General.DataAccessLayer;

namespace Brareza.AssetContractCommon.ResourceTypeDefinition.General
{
	/// <summary>
	///Computer type object
	/// </summary>
	[Guid("7a49bd6c-7eba-4003-a86c-10a49351957d" )]
	[Serializable]
	public class ComputerTypeItem: DataCenterTypeItem
	{
		public ComputerTypeItem()
		{
			ResourceTypeGuid = new Guid( "4c94c174-795b-4df1-b6e8-d6f1a9b1017d" );
		}

		/// <summary>
		/// Reads the computerTypeBase table and determines if this resource type is a server type.
		/// </summary>
		public bool IsServerType
		{
			get
			{
				int isServer = GeneralDAL.Instance.spCMDB_ComputerType_IsServer(Guid);
				return isServer == 1;
			}
		}
	}

}
