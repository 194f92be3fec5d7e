using System;
using System.Collections;


namespace Brareza.AssetContractCommon
{
	/// <summary>
	/// Summary description for AssetContractSummary.
	/// </summary>
	public class AssetContractSummary
	{
		//used to hold the summary lookup values
		Hashtable m_summaryLookups = new Hashtable();

		public AssetContractSummary()
		{
		}

		/// <summary>
		/// The address is the same for every call; resourceGuid and args are not read and may be
		/// null.
		/// </summary>
		public string GetSummaryPageUrl(Guid resourceGuid, Hashtable args)
		{
			return "/Brareza/AssetContractCommon/Summary/AssetSummaryPortalPageDispatcher.aspx";
		}
	}
}
