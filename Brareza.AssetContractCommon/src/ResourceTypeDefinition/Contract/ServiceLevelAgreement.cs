using System;
using System.Runtime.InteropServices;
using Brareza.NS.ItemManagement;
using Brareza.NS.Exceptions;
using Brareza.NS.ResourceManagement;
using Brareza.NS;
using Brareza.AssetContractCommon.ResourceTypeDefinition.Contract;

namespace Brareza.AssetContractCommon.ResourceTypeDefinition.Contract
{
    /// <summary>
    /// Class that defines Service Level Agreements.
    /// </summary>
    [Guid("5C518641-6A8A-4cfc-9647-9333C40E35BC"), Serializable]
	public class ServiceLevelAgreement : BasicContract
	{
		/// <summary>
		/// Creates Service Level Agreement.
		/// </summary>
		public ServiceLevelAgreement()
		{
			//This call is required when creating a brand new Service Level Agreement object.
			ResourceTypeGuid = ContractConstants.constServiceLevelAgreementTypeGuid;
		}
    }
}
