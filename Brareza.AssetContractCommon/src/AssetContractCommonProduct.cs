/*
 * Declares a product solution whose licensing policies are built from a small concurrent-user XML
 * description that carries the product's license GUID.
 */
using System.Runtime.InteropServices;


using Brareza.NS;
using Brareza.NS.Licensing;

using Brareza.NS.Logging;
using Brareza.NS.StandardItems.Product;
using Brareza.NS.ItemManagement;
using Brareza.NS.Exceptions;
using Brareza.NS.Security;




using Brareza.AssetContractCommon.Utilities;


namespace Brareza.AssetContractCommon
{
	/// <summary>
	/// Summary description for ProductSolution.
	/// </summary>
	[System.Runtime.InteropServices.GuidAttribute("d83d3121-c58b-4482-ae16-b522bee70ef1")]
	public class AssetContractCommonProduct: Solution
	{


		/// <summary>
		/// Each read passes the text from GetLicensingXml to the base class's parser, so any change
		/// to the template shows up on the next read.
		/// </summary>
		override public Brareza.NS.Licensing.ILicensingPolicy[] LicensingPolicies
		{
			get{return CreateLicensingPoliciesFromBasicXml(GetLicensingXml());}
		}

		protected override string GetLicensingXml()
		{
			// The product GUID fills the {0} placeholder; the trial days, trial license count and
			// timeout seconds stay fixed in the template.
			return string.Format(
				 @"<xmlData style='concurrentUserBased'>
                    <licenseGuid>{0}</licenseGuid>
                    <allowedTrialDays>30</allowedTrialDays>
                    <allowedTrialLicenses>1</allowedTrialLicenses>
                    <timeoutSecs>300</timeoutSecs> 
                </xmlData>", AssetContractCommonConstants.CMDBProductGuid.ToString());
		}
	}
}
